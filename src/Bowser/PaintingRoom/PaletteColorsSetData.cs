/*
 * Describes one palette colour grid: its scene objects, pointer hover markers and a grid of
 * colorsAmountHorizontal by colorsAmountVertical cells, 16 by 16 by default.
 */
namespace Bowser.PaintingRoom
{
    using System;
    using UnityEngine;
    using UnityEngine.Serialization;

    public class PaletteColorsSetData : MonoBehaviour
    {
        [Header("References")]
        public PaletteType type;
        public GameObject colorPlaneObject;
        public Renderer colorPlaneRenderer;
        public Collider colorPlaneCollider;
        public Transform selectedColorHighlight;
        [Header("Hover")]
        public Transform leftPointerHover;
        public Transform rightPointerHover;

        public int colorsAmountHorizontal = 16;
        public int colorsAmountVertical = 16;

        /// <summary>
        /// Runtime cell size and selection, not serialized; the selection starts at -1.
        /// </summary>
        [NonSerialized] public float heightPerColor;
        [NonSerialized] public float lengthPerColor;
        [NonSerialized] public int selectedPaletteColor = -1;
    }
}
