using UnityEngine;

namespace Bowser.GameIntegration
{
    /// <summary>
    /// Turns this object about its vertical axis towards the local player's head, like a turret,
    /// at most turnSpeed degrees per second.
    /// </summary>
    public class TurretLookAt : MonoBehaviour
    {
        public float turnSpeed = 180f;
        public float yawOffset;

        private void Update()
        {
            Camera camera = Camera.main;
            if (camera == null) return;
            Vector3 toPlayer = camera.transform.position - transform.position;
            toPlayer.y = 0f;
            if (toPlayer.sqrMagnitude < 1e-6f) return;
            float targetYaw = Quaternion.LookRotation(toPlayer.normalized, Vector3.up).eulerAngles.y + yawOffset;
            Vector3 euler = transform.eulerAngles;
            euler.y = Mathf.MoveTowardsAngle(euler.y, targetYaw, turnSpeed * Time.deltaTime);
            transform.eulerAngles = euler;
        }
    }
}
