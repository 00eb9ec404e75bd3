using UnityEngine;

namespace Bowser
{
    /// <summary>
    /// Turns this object (a name tag or popup) to face the local player's camera every frame, or a
    /// given target while overrideTarget is set.
    /// </summary>
    public class FaceLocalPlayer : MonoBehaviour
    {
        public bool overrideTarget;
        public Transform lookAtTarget;
        public bool keepUpright = true;

        private void LateUpdate()
        {
            Transform target = overrideTarget ? lookAtTarget : (Camera.main != null ? Camera.main.transform : null);
            if (target == null) return;
            Vector3 away = transform.position - target.position;
            if (keepUpright) away.y = 0f;
            if (away.sqrMagnitude < 1e-6f) return;
            transform.rotation = Quaternion.LookRotation(away.normalized, Vector3.up);
        }
    }
}
