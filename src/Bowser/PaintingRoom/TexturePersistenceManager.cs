/*
 * Saves and loads painting canvases as files of colour-index bytes, one file per model type under
 * persistentDataPath, laid out patch after patch. Tick writes the active canvas's dirty patches,
 * or the whole canvas, without awaiting. The shared task field makes each new write wait until the
 * previous one completes. Load builds a Texture2D from the file and caches it with the raw patches
 * per canvas id. Any write drops that id's cache entry, so the next load reads the file again.
 */
using System;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Threading.Tasks;
using UnityEngine;

namespace Bowser.PaintingRoom
{
    public class TexturePersistenceManager
    {
        /// <summary>
        /// Holds a loaded texture and the raw patch bytes it was built from, so a repeat load can
        /// skip the file.
        /// </summary>
        private class Cache
        {
            public Texture2D texture2D;

            public byte[][] patches;

            public Cache(int patchCount)
            {
                patches = new byte[patchCount][];
            }
        }

        CanvasSizeData canvasSizeData;
        CanvasHandler canvasHandler;
        ColorManager colorManager;

        /// <summary>
        /// Indexed by canvas id, so ids must be in the range 0 to canvasCount minus 1.
        /// </summary>
        private Cache[] textureCache;
        private Task task;
        private bool stopping;

        byte[] newFileContent;

        public TexturePersistenceManager(ColorManager colorManager, CanvasSizeData canvasSizeData, CanvasHandler canvasHandler, int canvasCount)
        {
            this.colorManager = colorManager;
            this.canvasHandler = canvasHandler;
            this.canvasSizeData = canvasSizeData;

            textureCache = new Cache[canvasCount];

            // A block of default-colour bytes, written into a file that is still empty so the
            // first load reads default colour.
            newFileContent = new byte[1024 * 1024];
            Array.Fill<byte>(newFileContent, colorManager.GetDefaultColor());
        }

        public void Tick()
        {
            var canvas = canvasHandler.ActiveCanvas;

            // Nothing is saved while the canvas is missing or still loading.
            if (canvas == null || !canvas.isLoaded)
            {
                return;
            }

            // Simple principal is we continually save the dirty pieces
            if (canvas.dirtyCanvasFullSave && (task == null || task.IsCompleted))
            {
                canvas.dirtyCanvasFullSave = false;
                ProcessSavingFullTexture(canvas); // usefull because of eraser patches covering 4 zone
            }

            if (canvas.HasDirtySavePatches)
            { 
                // Each call runs synchronously up to its first await. A patch whose write is
                // skipped because another write is pending keeps its flag and is retried on a
                // later tick.
                for (var i = 0; i < canvas.dirtyPatchesSave.Length; i++)
                {
                    if (canvas.dirtyPatchesSave[i])
                    {
                        ProcessSavingPatch(i, canvas);
                    }
                }
            }
        }

        /// <summary>
        /// Writes all patches from the start of the file, and only when no cache entry exists for
        /// this canvas id.
        /// </summary>
        public void Save(CanvasData canvas)
        {
            if (canvas == null || textureCache[canvas.id] != null)
            {
                return;
            }

            var fileName = GetFileName(canvas.modelType);
            using (var fileStream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read | FileShare.Write))
            {
                fileStream.Seek(0, SeekOrigin.Begin);
                foreach (var patch in canvas.patchCanvasData)
                {
                    fileStream.Write(patch, 0, patch.Length);
                }

                textureCache[canvas.id] = null;
            }
        }

        public void Load(CanvasData canvasData, Action<bool, int, Texture2D> onComplete)
        {
            Load(canvasData.id, canvasData.modelType, onComplete);
        }

        /// <summary>
        /// The first callback argument is false on a cache hit and true after a file read.
        /// ActiveCanvas must not be null, because its id is read.
        /// </summary>
        public void Load(int canvasDataId, PaintingModelType modelType, Action<bool, int, Texture2D> onComplete)
        {
            if (textureCache[canvasDataId] != null)
            {
                // Only the active canvas is given the cached patches for syncing and marked
                // loaded.
                if (canvasHandler.ActiveCanvas.id == canvasDataId)
                {
                    canvasHandler.InitializeCanvasDataForSyncing(textureCache[canvasDataId].patches);
                    canvasHandler.ActiveCanvas.isLoaded = true;
                }
                onComplete(false, canvasDataId, textureCache[canvasDataId].texture2D);
                return;
            }

            LoadFullTexture(canvasDataId, modelType, onComplete);
        }

        private void LoadFullTexture(int canvasDataId, PaintingModelType modelType, Action<bool, int, Texture2D> onComplete)
        {
            var canvas = canvasHandler.ActiveCanvas;

            var initCanvasData = canvasDataId == canvasHandler.ActiveCanvas.id;
            // So there isn't any mid loading canvas actions since LoadFullTexture is sometimes called multiple times before finishing itself.
            if (initCanvasData)
            {
                canvas.isLoaded = false;
            }

            var cache = new Cache(canvasSizeData.patchCount);
            using (var fileStream = new FileStream(GetFileName(modelType), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read | FileShare.Write))
            {
                // A new or empty file is seeded with default colour before reading.
                if (fileStream.Length == 0)
                {
                    fileStream.Write(newFileContent, 0, newFileContent.Length);
                }

                var texture = new Texture2D(canvasSizeData.canvasResolution, canvasSizeData.canvasResolution, TextureFormat.RGB24, true);
                var colors = new Color32[canvasSizeData.patchPixelCount];

                // Rewinds, because the seed write leaves the position at the end.
                fileStream.Seek(0, SeekOrigin.Begin);
                for (var i = 0; i < canvasSizeData.patchCount; i++)
                {
                    cache.patches[i] = new byte[canvasSizeData.patchPixelCount];
                    // A read at end of file gives a default-colour patch.
                    if (fileStream.Read(cache.patches[i], 0, canvasSizeData.patchPixelCount) == 0)
                    {
                        Array.Fill<byte>(cache.patches[i], colorManager.GetDefaultColor());                      
                    }
                    // The colors buffer is reused for every patch, and SetPixels32 needs it to
                    // hold at least patchResolution squared entries. Example: with patchResolution
                    // 64, patch (2,1) fills the 64 by 64 block starting at pixel (128,64).
                    colorManager.GetPatchColors(cache.patches[i], colors);
                    canvasSizeData.GetPatchXYWithIndex(i, out var x ,out var y);


                    texture.SetPixels32(
                        x * canvasSizeData.patchResolution, 
                        y * canvasSizeData.patchResolution, 
                        canvasSizeData.patchResolution, 
                        canvasSizeData.patchResolution, 
                        colors);

                    if (initCanvasData)
                    {
                        // The patch index is cast to byte, so the indices stay distinct only up to
                        // 256 patches.
                        canvasHandler.InitializeCanvasDataForSyncing((byte)i, cache.patches[i], colors);
                    }
                }

                // Builds mipmaps and drops the CPU copy of the pixels, so the texture cannot be
                // read back; the cached byte patches remain the editable data.
                texture.Apply(true, true);

                onComplete(true, canvasDataId, texture);
                // The texture is cached only after onComplete has run.
                cache.texture2D = texture;

                textureCache[canvasDataId] = cache;
                if (canvas)
                {
                    canvas.isLoaded = true;
                }
            }
        }

        /// <summary>
        /// Clears the patch's dirty flag before writing, so a change made during the write marks it
        /// dirty again. The bytes are taken from the active canvas. Example: with 4096 bytes per
        /// patch, patch 3 is written at offset 12288.
        /// </summary>
        private async Task ProcessSavingPatch(int patchIndex, CanvasData canvasData)
        {
            if (task != null && !task.IsCompleted)
            {
                return;
            }
            
            canvasData.dirtyPatchesSave[patchIndex] = false;

            // The stream is disposed asynchronously when the method ends, after the awaited write.
            await using var fileStream = new FileStream(GetFileName(canvasData.modelType), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read | FileShare.Write);
            fileStream.Seek(patchIndex * canvasSizeData.patchPixelCount, SeekOrigin.Begin);
            var data = canvasHandler.ActiveCanvas.patchCanvasData[patchIndex];

            // Stored in the shared field so that Tick and the other save method wait for this
            // write.
            task = fileStream.WriteAsync(data, 0, canvasSizeData.patchPixelCount);
            textureCache[canvasData.id] = null;

            await task;

            if (task.IsFaulted)
            {
                BowserLog.LogError($"[{ this.GetType().Name}] Error when saving painting patch {task.Exception}");
            }
        }

        private async Task ProcessSavingFullTexture(CanvasData canvasData)
        {
            if (task != null && !task.IsCompleted)
            {
                return;
            }

            await using var fileStream = new FileStream(GetFileName(canvasData.modelType), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read | FileShare.Write);
            fileStream.Seek(0, SeekOrigin.Begin);
            foreach (var patch in canvasData.patchCanvasData)
            {
                // Writes each patch in order without awaiting between them; task ends up holding
                // the last write, which is what the guard checks.
                task = fileStream.WriteAsync(patch, 0, patch.Length);
            }

            // Null only if no write has ever been made, for example when the canvas has no
            // patches.
            if (task != null)
            {
                await task;

                if (task.IsFaulted)
                {
                    BowserLog.LogError($"[{ this.GetType().Name}] Error when saving full painting texture {task.Exception}");
                }
            }

            textureCache[canvasData.id] = null;
        }

        /// <summary>
        /// The name depends only on the model type, so canvases of the same model type share one
        /// file.
        /// </summary>
        private static string GetFileName(PaintingModelType modelType)
        {
            return $"{Application.persistentDataPath}/PaintingRoom_{modelType.ToString()}.txt";
        }
    }
}
