/*
 * Wraps ColorData to turn byte indices into colors and to map between palette positions and global
 * color indices.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Bowser.PaintingRoom {

    public class ColorManager : IColorManager {
        private ColorData data;

        public ColorManager(ColorData data) {
            this.data = data;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Color32 GetColor(byte colorIndex) {
            return data.colors[colorIndex];
        }
        /// <summary>
        /// output must be at least as long as colorIndex, and each byte indexes colorData.colors
        /// directly.
        /// </summary>
        public void GetPatchColors(byte[] colorIndex, Color32[] output) {
            for (int i = 0; i < colorIndex.Length; i++) {
                var index = colorIndex[i];
                output[i] = GetColor(index);
            }
        }
        public byte GetWhiteColorIndex() {
            return data.whiteColorIndex;
        }
        public byte GetDefaultColor() {
            return data.defaultColorIndex;
        }
        public byte GetInitialColor() {
            return data.initialColorIndex;
        }
        /// <summary>
        /// The default palette maps positions to themselves. Any other palette returns the position
        /// holding colorIndex, or -1 if it is absent. Non-default palettes need ColorData's Awake
        /// to have built the palettes dictionary.
        /// </summary>
        public int GetPaletteColorIndex(PaletteType paletteToolType, int colorIndex) {
            if(paletteToolType == data.defaultPalette) {
                return colorIndex;
            }
            return Array.IndexOf(data.palettes[paletteToolType], colorIndex);
        }
        /// <summary>
        /// Out-of-range positions fall back to the white color index.
        /// </summary>
        public int GetColorIndex(PaletteType type, int paletteIndex) {
            if (paletteIndex >= 0 && data.palettes[type].Length > paletteIndex) {
                return data.palettes[type][paletteIndex];
            }
            return data.whiteColorIndex;
        }
    }
}
