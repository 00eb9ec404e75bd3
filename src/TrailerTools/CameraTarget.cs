/*
 * Registers this transform as a camera target with the single TrailerToolsController instance on
 * Start, and removes it again when the object is destroyed.
 */
namespace TrailerTools
{
    using UnityEngine;

    public class CameraTarget : MonoBehaviour
    {
        private void Start()
        {
            Fidelity.Singleton.SingleInstanceBehavior<TrailerToolsController>.Instance.AddTarget(transform);
        }

        private void OnDestroy()
        {
            Fidelity.Singleton.SingleInstanceBehavior<TrailerToolsController>.Instance.RemoveTarget(transform);
        }
    }
}
