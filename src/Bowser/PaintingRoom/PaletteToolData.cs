/*
 * Holds the references and haptic settings of a palette tool placed in a table slot: colour grids,
 * recent-colour slots, undo, redo and toggle buttons, and the default palette type.
 */
namespace Bowser.PaintingRoom
{
    using System;
    using System.Collections.Generic;
    using Bowser;
    using Bowser.Interaction;
    using UnityEngine;

    public class PaletteToolData : TableSlotObject
    {
        [Header("References")] 
        public PhotonObservableProxy photonObservableProxy;
        public Selectable3D togglePaletteButton;
        public PaletteColorsSetData[] paletteColorSets;
        public PaletteToolRecentColorData[] recentColorSlots;
        public Selectable3D undoButton;
        public Selectable3D redoButton;
        [Header("Settings")]
        public PaletteType defaultPalette = PaletteType.SmallPalette;
        /// <summary>
        /// Amplitude and duration pairs for selecting and hovering a colour, with hover weaker by
        /// default.
        /// </summary>
        public float colorSelectHapticsAmplitude = 0.2f;
        public float colorSelectHapticsDuration = 0.1f;
        public float colorHoverHapticsAmplitude = 0.12f;
        public float colorHoverHapticsDuration = 0.1f;
        
        /// <summary>
        /// Runtime state, not serialized: the shown colour set, recent colours keyed by collider,
        /// buttons keyed by int, each tool's last pressed button, and per-hand trigger and hover
        /// state. These are null, zero or false until assigned.
        /// </summary>
        [NonSerialized] public PaletteColorsSetData activeColorSet;
        [NonSerialized] public Dictionary<Collider, PaletteToolRecentColorData> recentColorLookup;
        [NonSerialized] public int slotIndex;
        [NonSerialized] public Dictionary<int, Selectable3D> buttonLookup;
        [NonSerialized] public Dictionary<ToolData, Selectable3D> lastButtonPressedByTool;

        [NonSerialized] public Collider[] colliders;
        [NonSerialized] public bool didPressLeftTrigger;
        [NonSerialized] public bool didPressRightTrigger;

        [NonSerialized] public PaletteToolRecentColorData leftRecentColorHover;
        [NonSerialized] public PaletteToolRecentColorData rightRecentColorHover;
    }
}
