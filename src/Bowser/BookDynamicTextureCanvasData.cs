using UnityEngine;

namespace Bowser
{
    /// <summary>
    /// A canvas for rendering book content onto a dynamic texture.
    /// The canvas is a gameObject with a camera, and a list of transforms to use as rendering slots.
    /// </summary>
    public class BookDynamicTextureCanvasData : MonoBehaviour
    {
        public Camera contentCamera;
        public RectTransform[] renderingSlots;

        /// <summary>
        /// One entry per rendering slot, holding the spread in that slot. Its length of 3 must be
        /// at least renderingSlots.Length, because slot indices come from index %
        /// renderingSlots.Length.
        /// </summary>
        [HideInInspector]
        public Transform[] currentPageSpreads = new Transform[3];
    }
}
