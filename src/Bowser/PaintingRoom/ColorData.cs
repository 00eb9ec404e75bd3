using System.Collections.Generic;
using UnityEngine;

namespace Bowser.PaintingRoom {

    public class ColorData : MonoBehaviour {
        public byte defaultColorIndex = 0xF8;
        public byte initialColorIndex = 0x6A;
        public byte whiteColorIndex = 15;

        public PaletteType defaultPalette;
        
        public Color32[] colors = new Color32[] { new Color32(0xff, 0xff, 0xff, 0xff) };

        //  There is a limit of 256 colors per palette
        public int[] fullPalette = {};
        public int[] smallPalette = {};
        
        //  Do not edit
        public Dictionary<PaletteType, int[]> palettes;
        void Awake () {
            palettes = new Dictionary<PaletteType, int[]>()
            {
                { PaletteType.FullPalette, fullPalette },
                { PaletteType.SmallPalette, smallPalette }
            };
        }
    }
}
