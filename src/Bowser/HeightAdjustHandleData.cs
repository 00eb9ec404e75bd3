/*
 * Inspector-set data for one height adjustment handle: its grabbable, the arrow visual shown while
 * it is held, and the clamp range for the adjustment.
 */
namespace Bowser
{
    using Bowser.Core;
    using UnityEngine;

    public class HeightAdjustHandleData : MonoBehaviour
    {
        public GrabbableData grabbable;
        public GameObject handleObject;
        public GameObject arrowsVisual;
        public Transform arrowsTransform;
        public float arrowsSideOffset = 0.083f;
        public float heightAdjustMin = -0.3f;
        public float heightAdjustMax = 0.3f;
    }
}
