/*
 * Manages the pixel data, dirty flags and GPU resources of painting canvases and maps them to
 * player slots. A canvas is allocated once, on its first AddInstanceAtSlot, and stays in
 * allocatedCanvasDataSet until Stop destroys it, so removing it from a slot only unlinks it. Pixel
 * writes go into two parallel per-patch arrays: color indices, and the Color32 values resolved for
 * them through the ColorManager. They then raise per-patch draw, process and save flags for other
 * code to consume. Slot-based entry points warn and return when the slot is still empty, and the
 * syncing initializers write into ActiveCanvas, which must be set first.
 */
using Unity.Mathematics;
using UnityEngine;
using Random = UnityEngine.Random;
using System.Collections.Generic;
using System.Collections;
using Unity.Burst;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

namespace Bowser.PaintingRoom
{
    /// <summary>
    /// Keeps three views of canvases: an ordered list, a fixed slot array sized to maxPlayers, and
    /// the set of every canvas it has allocated resources for.
    /// </summary>
    public class CanvasHandler : ICanvasHandler
    {
        // All active canvas data objects.
        public List<CanvasData> canvasDataList;

        // Slots of currently active canvas data objects.
        private CanvasData[] canvasDataBySlot;

        // A helper class with the canvas size and patch data
        private CanvasSizeData canvasSizeData;

        // The paintingRoomColorsConfig is required to visualize index color data plus a reverse lookup for colors setting data
        private ColorManager colorManager;

        // The active canvas for the user/handler context
        public CanvasData ActiveCanvas { get; private set; }

        // All canvasData allocated by CanvasHandler
        private HashSet<CanvasData> allocatedCanvasDataSet;

        /// <summary>
        /// The slot array length is fixed at maxPlayers, and AddInstanceAtSlot and
        /// RemoveInstanceAtSlot index it without a range check, so their slot must lie in 0 to
        /// maxPlayers - 1.
        /// </summary>
        public CanvasHandler(CanvasSizeData canvasSizeData, ColorManager colorManager, int maxPlayers)
        {
            this.canvasSizeData = canvasSizeData;
            this.colorManager = colorManager;

            canvasDataBySlot = new CanvasData[maxPlayers];
            canvasDataList = new List<CanvasData>();
            allocatedCanvasDataSet = new HashSet<CanvasData>();
        }

        /// <summary>
        /// Allocation runs only on the first add, so a canvas re-added after removal keeps its
        /// pixel data and flags, while the material binding is redone every time. Adding the same
        /// canvas twice lists it twice.
        /// </summary>
        public void AddInstanceAtSlot(CanvasData canvasData, int slotIndex)
        {
            if (!canvasData.initiateCanvasComplete) {
                InitiateCanvas(canvasData);
            }
            
            SetupCanvas(canvasData);
            canvasDataList.Add(canvasData);
            canvasDataBySlot[slotIndex] = canvasData;
        }
        
        /// <summary>
        /// Only unlinks the canvas. Its textures and arrays stay allocated until Stop, and
        /// ActiveCanvas is not cleared even if it pointed here.
        /// </summary>
        public void RemoveInstanceAtSlot(CanvasData canvasData, int slotIndex) {
            canvasDataList.Remove(canvasData);
            canvasDataBySlot[slotIndex] = null;
        }

        public void SetActiveCanvas(CanvasData canvasData) {
            ActiveCanvas = canvasData;
        }

        public bool IsCanvasActive(CanvasData canvasData)
        {
            return ActiveCanvas == canvasData;
        }

        /// <summary>
        /// Reading Renderer.material gives the renderer its own material instance, which
        /// DestroyCanvas later destroys. Binding the render texture to _MainTex is what shows the
        /// canvas pixels.
        /// </summary>
        private void SetupCanvas(CanvasData canvasData)
        {
            // Updated canvas data material.
            canvasData.material = canvasData.canvasRenderer.material;
            canvasData.material.SetTexture("_MainTex", canvasData.canvasTexture);
        }

        /// <summary>
        /// Allocates a square render texture of canvasResolution with no depth buffer and automatic
        /// mipmaps. It also allocates one RGB24 patch texture per patch, without mipmaps, and an
        /// index array and a color array of patchPixelCount entries for each patch. Registering the
        /// canvas in allocatedCanvasDataSet is what lets Stop free all of this.
        /// </summary>
        private void InitiateCanvas(CanvasData canvasData) {
            canvasData.canvasTexture = new RenderTexture(canvasSizeData.canvasResolution, canvasSizeData.canvasResolution, 0, RenderTextureFormat.ARGB32, 10);
            canvasData.canvasTexture.name = "CanvasTexture " + canvasData.GetInstanceID();
            canvasData.canvasTexture.useMipMap = true;
            canvasData.canvasTexture.autoGenerateMips = true;

            canvasData.dirtyPatchesDraw = new bool[canvasSizeData.patchCount];
            canvasData.dirtyPatchesSave = new bool[canvasSizeData.patchCount];
            canvasData.dirtyPatchesProcess = new bool[canvasSizeData.patchCount];

            canvasData.patchCanvasData = new byte[canvasSizeData.patchCount][];
            canvasData.patchColorData = new Color32[canvasSizeData.patchCount][];
            canvasData.patchTextures = new Texture2D[canvasSizeData.patchCount];

            for( int i = 0; i < canvasSizeData.patchCount; i++) {
                canvasData.patchTextures[i] = new Texture2D(canvasSizeData.patchResolution, canvasSizeData.patchResolution, TextureFormat.RGB24, false, false);
            }

            for (int i = 0; i < canvasSizeData.patchCount; i++)
            {
                canvasData.patchCanvasData[i] = new byte[canvasSizeData.patchPixelCount];
                canvasData.patchColorData[i] = new Color32[canvasSizeData.patchPixelCount];
            }

            canvasData.initiateCanvasComplete = true;
            allocatedCanvasDataSet.Add(canvasData);
        }

        public void SetupCanvasPatchesWithTestColors(CanvasData canvasData)
        {
            // A test for rendering 256 patch colors
            for (int i = 0; i < canvasSizeData.patchCount; i++) {
                // The cast wraps past 255, so with more than 256 patches, patch 256 reuses color
                // index 0. Save flags are left untouched.
                byte number = (byte)i;
                
                Color32 color = colorManager.GetColor(number);
                for (int p = 0; p < canvasSizeData.patchPixelCount; p++) {
                    canvasData.patchCanvasData[i][p] = number;
                    canvasData.patchColorData[i][p] = color;
                }
                canvasData.dirtyPatchesDraw[i] = true;
                canvasData.dirtyPatchesProcess[i] = true;
            }
        }

        /// <summary>
        /// Unlike ClearDirtyPatches, this also drops the full-save request. Pixel data and the fill
        /// color stay as they are.
        /// </summary>
        public void ResetCanvas(CanvasData canvasData)
        {
            canvasData.dirtyCanvasFullSave = false;

            for (int index = 0; index < canvasSizeData.patchCount; index++)
            {
                canvasData.dirtyPatchesDraw[index] = false;
                canvasData.dirtyPatchesProcess[index] = false;
                canvasData.dirtyPatchesSave[index] = false;
            }
        }

        /// <summary>
        /// Leaves fillCanvasColorIndex and the flag arrays in place. Clearing
        /// initiateCanvasComplete makes a later AddInstanceAtSlot allocate everything again.
        /// </summary>
        private void DestroyCanvas(CanvasData canvasData) {
            canvasData.modelBaseData = null;
            Object.Destroy(canvasData.material);
            canvasData.material = null;

            Object.Destroy(canvasData.canvasTexture);
            canvasData.canvasTexture = null;

            if( canvasData.patchTextures != null) {
                for (int i = 0; i < canvasData.patchTextures.Length; i++) {
                    Object.Destroy(canvasData.patchTextures[i]);
                }
                canvasData.patchTextures = null;
            }

            canvasData.initiateCanvasComplete = false;

            canvasData.patchCanvasData = null;
            canvasData.patchColorData = null;
        }

        public bool SetPixel(CanvasData canvasData, int canvasX, int canvasY, byte colorIndex, Color32 color)
        {
            // Canvas coordinates are split into a patch and a row-major offset inside it. With
            // patchResolution 64, canvasX 130 and canvasY 70 give patchX 2, patchY 6 and index 6 *
            // 64 + 2 = 386.
            int patchIndex = canvasSizeData.GetPatchIndexWithCanvasXY(canvasX, canvasY);
            if (patchIndex != CanvasSizeData.NO_PATCH) {
                var patchX = canvasX % canvasSizeData.patchResolution;
                var patchY = canvasY % canvasSizeData.patchResolution;
                var index = patchY * canvasSizeData.patchResolution + patchX;
                
                // A change is judged by color index only. The Color32 is written either way, so a
                // new color under the same index updates the array but raises no flag.
                var isDirty = canvasData.patchCanvasData[patchIndex][index] != colorIndex;
              
                canvasData.patchCanvasData[patchIndex][index] = colorIndex;
                canvasData.patchColorData[patchIndex][index] = color;

                // OR-ing means a write that changes nothing never clears a flag set by an earlier
                // write.
                canvasData.dirtyPatchesSave[patchIndex] |= isDirty;
                canvasData.dirtyPatchesDraw[patchIndex] |= isDirty;
                canvasData.dirtyPatchesProcess[patchIndex] |= isDirty;

                return isDirty;
            }
            return false;
        }

        /// <summary>
        /// Uses the same mapping as SetPixel. It returns 0 both for a pixel holding index 0 and
        /// when the lookup gives NO_PATCH.
        /// </summary>
        public byte GetPixelColorIndex(CanvasData canvasData, int canvasX, int canvasY) {
            int patchIndex = canvasSizeData.GetPatchIndexWithCanvasXY(canvasX, canvasY);
            if (patchIndex != CanvasSizeData.NO_PATCH) {
                var patchX = canvasX % canvasSizeData.patchResolution;
                var patchY = canvasY % canvasSizeData.patchResolution;
                var index = patchY * canvasSizeData.patchResolution + patchX;
                
                return canvasData.patchCanvasData[patchIndex][index];
            }
            return 0;
        }

        public void ClearDirtyPatches(CanvasData canvasData) {
            for (var i = 0; i < canvasSizeData.patchCount; i++) {
                canvasData.dirtyPatchesSave[i] = false;
                canvasData.dirtyPatchesDraw[i] = false;
                canvasData.dirtyPatchesProcess[i] = false;
            }
        }

        public CanvasData GetCanvasForSlot(int slot)
        {
            if (slot < 0 || slot >= canvasDataBySlot.Length) {
                return null;
            }
            return canvasDataBySlot[slot];
        }

        /// <summary>
        /// Returns the first slot holding this canvas, or NO_CANVAS (-1). Passing null matches the
        /// first empty slot.
        /// </summary>
        public int GetSlotForCanvas(CanvasData canvasData) {
            for (int i = 0; i < canvasDataBySlot.Length; i++) {
                if (canvasDataBySlot[i] == canvasData) {
                    return i;
                }
            }
            return CanvasData.NO_CANVAS;
        }

        /// <summary>
        /// Data shorter than the patch overwrites only its prefix and leaves the rest of the patch
        /// unchanged. Only the draw flag is raised, so this copy queues no process or save work.
        /// </summary>
        public void CopyPatchDataToCanvas(int slot, byte patchId, byte[] colorIndices)
        {
            CanvasData canvasData = GetCanvasForSlot(slot);
            if (canvasData == null)
            {
                BowserLog.LogWarning($"CopyPatchDataToCanvas. Slot={slot}, patch={patchId} failed. There is no canvas in that slot. Are you too early? Queue up the results!", null);
                return;
            }

            // patchId is a byte and cannot be negative, so only its upper bound is checked, before
            // the patch is indexed.
            if (colorIndices == null || patchId >= canvasData.patchCanvasData.Length || colorIndices.Length > canvasData.patchCanvasData[patchId].Length)
            {
                BowserLog.LogWarning($"CopyPatchDataToCanvas. Slot={slot}, patch={patchId} failed. Patch id or data length is out of range.", null);
                return;
            }

            System.Array.Copy(colorIndices, canvasData.patchCanvasData[patchId], colorIndices.Length);
            for (int i = 0; i < colorIndices.Length; i++) {
                canvasData.patchColorData[patchId][i] = colorManager.GetColor(colorIndices[i]);
            }
            canvasData.dirtyPatchesDraw[patchId] = true;
        }

        /// <summary>
        /// Writes into ActiveCanvas, so SetActiveCanvas must have run first. Only the smaller of
        /// the two patch counts is copied, and a null or oversized entry is skipped with a warning
        /// while the loop goes on. Process and draw flags are raised; save flags stay as they were.
        /// </summary>
        public void InitializeCanvasDataForSyncing(byte[][] patches)
        {
            CanvasData activeCanvas = ActiveCanvas;
            int patchCount = Mathf.Min(patches.Length, activeCanvas.patchCanvasData.Length);
            for (int patchIndex = 0; patchIndex < patchCount; patchIndex++)
            {
                byte[] colorIndices = patches[patchIndex];
                if (colorIndices == null || colorIndices.Length > activeCanvas.patchCanvasData[patchIndex].Length)
                {
                    BowserLog.LogWarning($"InitializeCanvasDataForSyncing. Patch={patchIndex} failed. Data length is out of range.", null);
                    continue;
                }

                System.Array.Copy(colorIndices, activeCanvas.patchCanvasData[patchIndex], colorIndices.Length);
                for (int i = 0; i < colorIndices.Length; i++) {
                    activeCanvas.patchColorData[patchIndex][i] = colorManager.GetColor(colorIndices[i]);
                }

                activeCanvas.dirtyPatchesProcess[patchIndex] = true;
                activeCanvas.dirtyPatchesDraw[patchIndex] = true;
            }
        }

        /// <summary>
        /// Unlike the jagged-array overload, this takes colors as given instead of resolving them
        /// through the ColorManager. The two arrays are copied independently, so their lengths may
        /// differ, and any remainder of either patch array keeps its old values.
        /// </summary>
        public void InitializeCanvasDataForSyncing(byte patchId, byte[] colorIndices, Color32[] colors)
        {
            CanvasData activeCanvas = ActiveCanvas;
            if (colorIndices == null || colors == null || patchId >= activeCanvas.patchCanvasData.Length
                || colorIndices.Length > activeCanvas.patchCanvasData[patchId].Length
                || colors.Length > activeCanvas.patchColorData[patchId].Length)
            {
                BowserLog.LogWarning($"InitializeCanvasDataForSyncing. Patch={patchId} failed. Patch id or data length is out of range.", null);
                return;
            }
            System.Array.Copy(colorIndices, activeCanvas.patchCanvasData[patchId], colorIndices.Length);
            System.Array.Copy(colors, activeCanvas.patchColorData[patchId], colors.Length);
            activeCanvas.dirtyPatchesProcess[patchId] = true;
            activeCanvas.dirtyPatchesDraw[patchId] = true;
        }

        public void FillCanvas(int slot, byte colorIndex)
        {
            CanvasData canvasData = GetCanvasForSlot(slot);

            if (canvasData == null)
            {
                BowserLog.LogWarning($"FillCanvas. Slot={slot}, colorIndex={colorIndex} failed. There is no canvas in that slot. Are you too early? Queue up the results!", null);
                return;
            }
            FillCanvas(canvasData, colorIndex);
        }

        /// <summary>
        /// Sets every pixel to one color and records it as the fill color. It then requests a full
        /// save and clears all per-patch flags, since a full-save canvas saves its patches directly
        /// instead of through the patch save flags.
        /// </summary>
        public void FillCanvas(CanvasData canvasData, byte colorIndex)
        {
            if (canvasData == null) {
                BowserLog.LogWarning($"FillCanvas. colorIndex={colorIndex} failed. Canvas is null.", null);
                return;
            }
            var color = colorManager.GetColor(colorIndex);
            
            canvasData.fillCanvasColorIndex = colorIndex;
            canvasData.fillCanvasColor = color;
            canvasData.dirtyCanvasFullSave = true;

            for (int i = 0; i < canvasSizeData.patchCount; i++) { 
                System.Array.Fill(canvasData.patchCanvasData[i], colorIndex);
                System.Array.Fill(canvasData.patchColorData[i], color);

                canvasData.dirtyPatchesSave[i] = false;
                canvasData.dirtyPatchesDraw[i] = false;
                canvasData.dirtyPatchesProcess[i] = false;
            }
        }

        /// <summary>
        /// Paints each patch a single color taken from patchColors[i]. Entries past patchCount are
        /// ignored. Only draw flags are raised, and the fill color and save state are left
        /// unchanged.
        /// </summary>
        public void ApplyLowFidelityCanvas(int slot, byte[] patchColors)
        {
            CanvasData canvasData = GetCanvasForSlot(slot);

            if (canvasData == null)
            {
                BowserLog.LogWarning($"ApplyLowFidelityCanvas. Slot={slot},failed. There is no canvas in that slot. Are you too early? Queue up the results!", null);
                return;
            }

            if (patchColors == null || patchColors.Length < canvasSizeData.patchCount)
            {
                BowserLog.LogWarning($"ApplyLowFidelityCanvas. Slot={slot},failed. Patch color data is too short.", null);
                return;
            }

            for (int i = 0; i < canvasSizeData.patchCount; i++)
            {
                byte colorIndex = patchColors[i];
                Color32 color = colorManager.GetColor(colorIndex);

                System.Array.Fill(canvasData.patchCanvasData[i], colorIndex);
                System.Array.Fill(canvasData.patchColorData[i], color);

                canvasData.dirtyPatchesDraw[i] = true;
            }
        }

        /// <summary>
        /// Exactly patchPixelCount entries are copied from each of the first patchCount source
        /// patches, so both sources must be at least that large. All three flags are raised for
        /// every patch.
        /// </summary>
        public void SetAllPixels(CanvasData canvasData, byte[][] sourcePatchCanvasData, Color32[][] sourcePatchColorData) {
            for (int i = 0; i < canvasSizeData.patchCount; i++) {
                System.Array.Copy(sourcePatchCanvasData[i], canvasData.patchCanvasData[i], canvasSizeData.patchPixelCount);
                System.Array.Copy(sourcePatchColorData[i], canvasData.patchColorData[i], canvasSizeData.patchPixelCount);
                
                canvasData.dirtyPatchesSave[i] = true;
                canvasData.dirtyPatchesDraw[i] = true;
                canvasData.dirtyPatchesProcess[i] = true;
            }
        }

        /// <summary>
        /// Unlinks every canvas from the list and the slots without freeing anything. The
        /// allocations remain for Stop.
        /// </summary>
        public void RemoveAllInstancesAndSlots()
        {
            canvasDataList.Clear();
            for (int i = 0; i < canvasDataBySlot.Length; i++)
            {
                canvasDataBySlot[i] = null;
            }
        }

        /// <summary>
        /// Destroys every canvas ever allocated here, including those already removed from slots,
        /// then forgets them. canvasDataList and the slots are not cleared.
        /// </summary>
        public void Stop() {
            foreach (var canvasData in allocatedCanvasDataSet) {
                DestroyCanvas(canvasData);
            }
            allocatedCanvasDataSet.Clear();
        }
    }
}
