/*
 * Holds the canvas resolution and derives a grid of 64-pixel square patches from it. It converts
 * between canvas pixels, patch coordinates, patch indices and texture offsets. SetupValues must
 * run before anything else, because the derived fields start at zero.
 */
using UnityEngine;

namespace Bowser.PaintingRoom {
    public class CanvasSizeData : MonoBehaviour {
        public const int NO_PATCH = -1;
        public int canvasResolution;
        [HideInInspector] public int patchResolution;
        [HideInInspector] public int patchSubdivisionCount;
        [HideInInspector] public int patchCount;
        [HideInInspector] public int patchPixelCount;

        public void SetupValues() {
            patchResolution = 64; 
            // Integer division. For example, 512 gives 8 patches per side, 64 patches and 4096
            // pixels per patch.
            patchSubdivisionCount = canvasResolution / patchResolution;
            patchCount = patchSubdivisionCount * patchSubdivisionCount;
            patchPixelCount = patchResolution * patchResolution;
        }

        /// <summary>
        /// At 512, pixel (130, 70) lies in patch (2, 1), whose index is 1*8+2 = 10. Points outside
        /// the canvas return -1.
        /// </summary>
        public int GetPatchIndexWithCanvasXY(int canvasX, int canvasY) {
            if (canvasX < 0 || canvasY < 0 || canvasX >= canvasResolution || canvasY >= canvasResolution)
                return -1;
            int patchX = canvasX / patchResolution;
            int patchY = canvasY / patchResolution;
            return GetPatchIndexWithPatchXY(patchX, patchY);
        }
        public int GetPatchIndexWithPatchXY(int patchX, int patchY) {
            return patchY * patchSubdivisionCount + patchX;
        }
        public void GetPatchXYWithIndex(int patchIndex, out int patchX, out int patchY) {
            patchX = patchIndex % patchSubdivisionCount;
            patchY = patchIndex / patchSubdivisionCount;
        }

        /// <summary>
        /// The offset is the patch's corner in 0–1 texture space, and the scale is one patch's
        /// share of that space.
        /// </summary>
        public Vector4 GetPatchTextureOffsetAndScale(int patchX, int patchY) {
            var scale = 1.0f / patchSubdivisionCount;
            return new Vector4(patchX * scale, patchY * scale, scale, scale);
        }
    }
}
