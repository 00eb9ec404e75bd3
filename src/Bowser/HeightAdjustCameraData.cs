/*
 * Inspector-set holder for the transform that height adjustment moves.
 */
namespace Bowser
{
    using UnityEngine;

    public class HeightAdjustCameraData : MonoBehaviour
    {
        public Transform offsetTransform;
    }
}
