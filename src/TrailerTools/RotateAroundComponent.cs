/*
 * A plain data holder for a target transform and two flags, with no behaviour of its own.
 */
namespace TrailerTools
{
    using UnityEngine;

    public class RotateAroundComponent : MonoBehaviour
    {
        public Transform target = null;

        public bool prevState = false;

        public bool active = true;
    }
}
