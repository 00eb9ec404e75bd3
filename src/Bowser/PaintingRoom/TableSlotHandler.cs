/*
 * Coordinates the table slots of the painting room. It shows, claims and tears down a slot's
 * tools, canvas and colour as the local player or remote players take or leave it. The constructor
 * resets every slot, registers ownership listeners and caches each slot's renderers.
 * SetupForLocalPlayer and CleanupSlot are paired through localPlayerSlot, which names the slot the
 * local player holds or is NO_SLOT. Canvases are kept per slot in canvasHandler and spawned by
 * canvasSpawner. syncedSlotColors is indexed by slot and must have an entry for every table slot.
 */
using Bowser.Core;
using System.Collections.Generic;
using UnityEngine;

namespace Bowser.PaintingRoom
{
    public class TableSlotHandler
    {
        /// <summary>
        /// Marks that the local player holds no slot.
        /// </summary>
        private const int NO_SLOT = -1;
        
        TableSlotData[] tableSlots;
        CanvasSpawner canvasSpawner;
        PaletteToolHandler paletteToolHandler;
        PaintingToolsHandler paintingToolsHandler;
        CanvasHandler canvasHandler;
        MiniatureShelfHandler miniatureShelfHandler;
        FillBucketHandler fillBucketHandler;
        GrabbableHandler grabbableHandler;
        ColorManager colorManager;
        List<SyncedSlotColor> syncedSlotColors;
        int localPlayerActorNumber;
        int localPlayerSlot = NO_SLOT;
        List<Renderer>[] allSlotRenderers;

        public TableSlotHandler(TableSlotData[] tableSlots,
            CanvasSpawner canvasSpawner,
            PaletteToolHandler paletteToolHandler,
            PaintingToolsHandler paintingToolsHandler,
            CanvasHandler canvasHandler,
            MiniatureShelfHandler miniatureShelfHandler,
            GrabbableHandler grabbableHandler,
            int localPlayerActorNumber,
            FillBucketHandler fillBucketHandler,
            ColorManager colorManager,
            List<SyncedSlotColor> syncedSlotColors)
        {
            this.tableSlots = tableSlots;
            this.canvasSpawner = canvasSpawner;
            this.paletteToolHandler = paletteToolHandler;
            this.paintingToolsHandler = paintingToolsHandler;
            this.canvasHandler = canvasHandler;
            this.miniatureShelfHandler = miniatureShelfHandler;
            this.grabbableHandler = grabbableHandler;
            this.localPlayerActorNumber = localPlayerActorNumber;
            this.fillBucketHandler = fillBucketHandler;
            this.colorManager = colorManager;
            this.syncedSlotColors = syncedSlotColors;

            allSlotRenderers = new List<Renderer>[tableSlots.Length];
            for (var i = 0; i < tableSlots.Length; i++)
            {
                var allSlotBelongings = new List<TableSlotObject>();
                var tableSlot = tableSlots[i];

                // Runs before objectsBelongingToSlot is assigned. localPlayerSlot is still NO_SLOT
                // at this point, so the branch that iterates that list is skipped. The call only
                // resets the colour, despawns any canvas and deactivates the slot.
                CleanupSlot(i);

                // Only painting tools, the palette, the model base and the eye dropper are tracked
                // for ownership and respawn. Fill buckets, the shelf, the thinner and the height
                // handle are not.
                allSlotBelongings.AddRange(tableSlot.paintingTools);
                allSlotBelongings.Add(tableSlot.paletteTool);
                allSlotBelongings.Add(tableSlot.modelBase);
                allSlotBelongings.Add(tableSlot.eyeDropperData);

                foreach (var x in allSlotBelongings)
                {
                    x.RegisterOwnerChangeListener(OnObjectBelongingToSlotChangedOwner);
                }
                tableSlot.objectsBelongingToSlot = allSlotBelongings;

                // The model base is registered but cannot be grabbed locally until
                // SetupForLocalPlayer enables it.
                var canvasSlot = tableSlot.modelBase.grabbable;
                grabbableHandler.RegisterGrabbableInstance(canvasSlot);
                canvasSlot.localGrabbingEnabled = false;

                allSlotRenderers[i] = new List<Renderer>();
                // Includes inactive children, so renderers under currently hidden objects are
                // toggled as well. The list is cached once, so renderers added later are not
                // covered.
                allSlotRenderers[i].AddRange(tableSlot.gameObject.GetComponentsInChildren<Renderer>(true));
            }
        }

        /// <summary>
        /// Nulls the shelf and fill bucket handlers, so methods that use them must not run after
        /// Stop.
        /// </summary>
        public void Stop()
        {
            foreach (var tableSlot in tableSlots)
            {
                tableSlot.Stop();
            }

            miniatureShelfHandler = null;
            fillBucketHandler = null;
        }

        /// <summary>
        /// Ownership usually reaches the local actor through the RequestOwnership call in
        /// SetupForLocalPlayer; respawning then resets the object to its slot.
        /// </summary>
        private void OnObjectBelongingToSlotChangedOwner(int newOwner, GrabbableData objectBelongingToSlot)
        {
            if (newOwner == localPlayerActorNumber)
            {
                grabbableHandler.Respawn(objectBelongingToSlot);
            }
        }

        public void SetupForLocalPlayer(int slotIndex)
        {
            var tableSlot = tableSlots[slotIndex];

            // Request ownership and/or reset grabbable
            foreach (var slotBelonging in tableSlot.objectsBelongingToSlot)
            {
                var belongingGrabbable = slotBelonging.grabbable;
                // Objects already owned are reset at once. Any other object is reset later by
                // OnObjectBelongingToSlotChangedOwner, once ownership arrives.
                if (belongingGrabbable.photonView.IsMine)
                {
                    grabbableHandler.Respawn(belongingGrabbable);
                }
                else
                {
                    belongingGrabbable.photonView.RequestOwnership();
                }
            }

            // The local player starts on a random canvas, which becomes the active canvas.
            var newCanvasId = canvasSpawner.GetRandomCanvasIndex();
            var newCanvas = CreateNewCanvas(slotIndex, newCanvasId);
            canvasHandler.SetActiveCanvas(newCanvas);

            tableSlot.gameObject.SetActive(true);
            paletteToolHandler.SetActivePaletteTool(tableSlot.paletteTool);

            miniatureShelfHandler.SetActiveShelf(slotIndex, true);
            fillBucketHandler.SetActiveFillBuckets(slotIndex);
            foreach (var tool in tableSlot.paintingTools)
            {
                paintingToolsHandler.EnableTool(tool);
            }

            tableSlot.modelBase.grabbable.localGrabbingEnabled = true;

            // Set last so that a later CleanupSlot for this index takes the local teardown branch.
            localPlayerSlot = slotIndex;
        }

        /// <summary>
        /// The old canvas's dirty patches are cleared and it is unregistered and despawned before
        /// the new canvas is made for the same slot. Only the owner makes the new canvas active.
        /// </summary>
        public void SwitchCanvas(int slotIndex, int newCanvasIndex, bool locallyOwned)
        {
            var oldCanvasData = canvasHandler.GetCanvasForSlot(slotIndex);
            canvasHandler.ClearDirtyPatches(oldCanvasData);
            canvasHandler.RemoveInstanceAtSlot(oldCanvasData, slotIndex);
            canvasSpawner.DespawnCanvas(oldCanvasData);
            fillBucketHandler.OnCanvasSwitched();
            var newCanvasData = CreateNewCanvas(slotIndex, newCanvasIndex);

            if (locallyOwned)
            {
                canvasHandler.SetActiveCanvas(newCanvasData);
            }
        }

        public void SetupForRemotePlayer(int index, bool hideDueToBlock)
        {
            tableSlots[index].gameObject.SetActive(true);
            // The slot object stays active even when hidden; only its renderers are switched off.
            ShowSlotLocally(index, !hideDueToBlock);

            miniatureShelfHandler.ShowStaticMiniaturesAtSlot(index);
        }

        public void ShowSlotLocally(int index, bool show)
        {
            var renderers = allSlotRenderers[index];
            for (var i = renderers.Count - 1; i >= 0; i--)
            {
                renderers[i].enabled = show;
            }
        }

        /// <summary>
        /// Resets a slot to unused. The local branch undoes SetupForLocalPlayer, and the colour
        /// reset, canvas despawn and deactivation happen for every slot.
        /// </summary>
        public void CleanupSlot(int slotIndex)
        {
            var tableSlot = tableSlots[slotIndex];

            if (slotIndex == localPlayerSlot)
            {
                paletteToolHandler.RemoveActivePaletteTool();
                fillBucketHandler.RemoveActiveFillBuckets(); 
                paintingToolsHandler.DisableAllTools();
                miniatureShelfHandler.SetActiveShelf(slotIndex, false);
                tableSlot.modelBase.grabbable.localGrabbingEnabled = false;

                canvasHandler.SetActiveCanvas(null);

                // Cleared before respawning the owned objects, so the slot is already released
                // while they reset.
                localPlayerSlot = NO_SLOT;

                foreach (var tableSlotObject in tableSlot.objectsBelongingToSlot)
                {
                    var grabbable = tableSlotObject.grabbable;
                    if (grabbable.photonView.IsMine)
                    {
                        grabbableHandler.Respawn(grabbable);
                    }
                }
            }

            // reset color
            syncedSlotColors[slotIndex].SetNewColor(colorManager.GetInitialColor());

            var canvasData = canvasHandler.GetCanvasForSlot(slotIndex);
            // Slots without a canvas, such as during construction, skip the despawn.
            if (canvasData != null)
            {
                canvasHandler.RemoveInstanceAtSlot(canvasData, slotIndex);
                canvasSpawner.DespawnCanvas(canvasData);
            }

            tableSlot.gameObject.SetActive(false);
        }

        public void CleanupAllSlots()
        {
            for (var i = 0; i < tableSlots.Length; i++)
            {
                CleanupSlot(i);
            }
        }

        /// <summary>
        /// Spawns the canvas on the slot's model base and registers it for the slot. Making it
        /// active is left to the caller.
        /// </summary>
        public CanvasData CreateNewCanvas(int slotIndex, int canvasId)
        {
            var tableSlot = tableSlots[slotIndex];
            var newCanvas = canvasSpawner.SpawnCanvas(canvasId, tableSlot.modelBase);

            canvasHandler.AddInstanceAtSlot(newCanvas, slotIndex);

            return newCanvas;
        }
    }
}
