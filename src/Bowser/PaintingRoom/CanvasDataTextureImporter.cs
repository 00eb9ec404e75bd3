/*
 * Converts a texture into palette indices for a canvas in two editor button steps. ImportTexture
 * matches each pixel to the closest colorData color and stores the results in the serialized
 * nearestColors and nearestColorIndices arrays. ApplyTexture must run afterwards. It writes those
 * stored values into canvasData patch by patch and flags the touched patches for redraw and the
 * canvas for a full save.
 */
using System.Collections.Generic;
using System.Linq;
using InspectorToolkit;
using UnityEngine;

namespace Bowser.PaintingRoom {
    public class CanvasDataTextureImporter : MonoBehaviour {
        public Texture2D texture;

        public CanvasData canvasData;
        public CanvasSizeData canvasSizeData;
        public ColorData colorData;

        /// <summary>
        /// Unity does not serialize Dictionary, so the input-to-nearest color mapping found during
        /// import is copied into this list to keep it visible in the inspector.
        /// </summary>
        public List<KeyValuePairColor32> keyAndValuePairs;

        public Color32[] nearestColors;
        public byte[] nearestColorIndices;

        [ButtonMethod(ButtonMethodDrawOrder.AfterInspector)]
        public void ImportTexture () {
            Color32[] inputColors = texture.GetPixels32();
            Debug.Log($"Import @ {texture.width} x {texture.height}. PixelCount = {inputColors.Length}");

            nearestColors = new Color32[inputColors.Length];
            nearestColorIndices = new byte[inputColors.Length];
            Dictionary<Color32, Color32> foundNearestColors = new Dictionary<Color32, Color32>();
            for (int i = 0; i < inputColors.Length; i++) {
                // Each distinct input color is searched against the palette only once, and
                // repeated pixels reuse the cached match.
                if (!foundNearestColors.TryGetValue(inputColors[i], out Color32 nearestColor)) {
                    // OrderBy is a stable sort, so when distances tie the earliest palette entry
                    // wins.
                    nearestColor = colorData.colors.OrderBy((n) => RGBDiff(n, inputColors[i])).FirstOrDefault();
                    foundNearestColors[inputColors[i]] = nearestColor;
                }
                nearestColors[i] = nearestColor;
                nearestColorIndices[i] = (byte)System.Array.IndexOf<Color32>(colorData.colors, nearestColors[i]);
            }

            keyAndValuePairs = new List<KeyValuePairColor32>();
            foreach (KeyValuePair<Color32, Color32> pair in foundNearestColors) {
                keyAndValuePairs.Add(new KeyValuePairColor32 {
                    key = pair.Key,
                    value = pair.Value
                });
            }
        }

        [ButtonMethod(ButtonMethodDrawOrder.AfterInspector)]
        public void ApplyTexture() {
            var LookUp = new Dictionary<Color32, Color32> ();
            foreach(var entry in keyAndValuePairs) {
                LookUp[entry.key] = entry.value;
            }

            for (int x = 0; x < canvasSizeData.canvasResolution; x++) {
                for (int y = 0; y < canvasSizeData.canvasResolution; y++) {
                    // GetPixels32 lays pixels out row by row, so the inner y variable is the
                    // column and x is the row. For example, at resolution 512, x=2 and y=5 read
                    // element 5 + 2*512 = 1029.
                    int nearestColorsIndex = y + x * canvasSizeData.canvasResolution;
                    int patchIndex = canvasSizeData.GetPatchIndexWithCanvasXY(y, x);
                    int patchX = y % canvasSizeData.patchResolution;
                    int patchY = x % canvasSizeData.patchResolution;
                    int patchPixelIndex = patchY * canvasSizeData.patchResolution + patchX;

                    var colorIndex = nearestColorIndices[nearestColorsIndex];
                    var realColor = nearestColors[nearestColorsIndex];
                    if (patchIndex < 0 || patchIndex >= canvasData.patchCanvasData.Length || patchPixelIndex < 0 || patchPixelIndex >= canvasSizeData.patchPixelCount) {
                        Debug.Log($"canvasData.patchCanvasData[{patchIndex}][{patchPixelIndex}] is out of range for x,y({y},{x})");
                        continue;
                    }

                    canvasData.patchCanvasData[patchIndex][patchPixelIndex] = colorIndex;
                    canvasData.patchColorData[patchIndex][patchPixelIndex] = realColor;
                    canvasData.dirtyPatchesDraw[patchIndex] = true;
                }
            }
            canvasData.dirtyCanvasFullSave = true;
        }

        /// <summary>
        /// Alpha is ignored, and the Euclidean distance is truncated to a whole number, so colors
        /// less than one unit apart compare equal. For example, (10,0,0) against (13,4,0) gives
        /// sqrt(9+16) = 5.
        /// </summary>
        public float RGBDiff(Color32 c1, Color32 c2) {
            return (int)(Mathf.Sqrt(Mathf.Pow(c1.r - c2.r, 2) + Mathf.Pow(c1.g - c2.g, 2) + Mathf.Pow(c1.b - c2.b, 2)));
        }

        [System.Serializable]
        public struct KeyValuePairColor32 {
            public Color32 key;
            public Color32 value;
        }
    }
}
