/*
 * Runs a shared painting room in which each table slot has its own canvas, tools, palette, fill
 * bucket, eye dropper and miniature shelf. The constructor splits the per-slot scene data into
 * per-type lists, builds the handlers in dependency order and subscribes to ownership, seating,
 * door, blocking and network events. Tick advances every handler in a fixed order. Entering the
 * room sets up each occupied slot and asks its owner for their painting state, which comes back as
 * patch catch-up messages. Claiming or switching a local canvas resets it to the default colour,
 * broadcasts a fill, then loads the saved texture and sends low-fidelity data. Leaving saves the
 * texture, releases the slot and clears every queue.
 */
using Bowser;
using Bowser.Core;
using Bowser.Interaction;
using Bowser.SeatSystem;
using Photon.Pun;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Bowser.PaintingRoom
{
    /// <summary>
    /// Acts as the listener for slot ownership and for local seating, and as the remote canvas
    /// manager that the network handler calls when another player creates or switches a canvas.
    /// </summary>
    public class PaintingRoomManager : IRemotePlayerCanvasManager,
        ILocalSlotsOwnershipListener,
        IRemoteSlotsOwnershipListener,
        ILocalSeatedListener
    {
        /// <summary>
        /// Every slot lookup, seat count and abandon call in this class uses this single seating
        /// group, so the number of canvases equals the seat count of group 0.
        /// </summary>
        private const int SEATING_GROUP = 0;

        private PaintingRoomData data;
        private LocalPlayer localPlayer;
        private IPlayerManager playerManager;
        private Fade fade;
        private IPaintingRoomTracking tracking;
        private MovementManager movement;

        /// <summary>
        /// One entry per canvasNetworkData element, in the same order, so index i is table slot i's
        /// colour; the same instances are shared by the tool, palette, fill, eye dropper and table
        /// slot handlers.
        /// </summary>
        private List<SyncedSlotColor> syncedSlotColors = new List<SyncedSlotColor>();
        private HapticsHelper hapticsHelper;
        private CanvasNetworkHandler canvasNetworkHandler;

        // Painting 
        private PaintingManager paintingManager;
        private PaintingToolsHandler paintingToolsHandler;

        // Palette
        private PaletteToolHandler paletteToolHandler;

        // Slot Ownership 
        private SlotOwnershipManager slotOwnershipManager;

        private CanvasHandler canvasHandler;
        private TextureUpdateManager textureUpdateManager;
        private TexturePersistenceManager texturePersistenceManager;
        private ColorManager colorManager;
        private CanvasSpawner canvasSpawner;
        private MiniatureShelfHandler miniatureShelfHandler;
        private TableSlotHandler tableSlotHandler;
        private DebugMenu debugMenu;
        private FillBucketHandler fillBucketHandler;
        private EyeDropperHandler eyeDropperHandler;
        private HistoryManager historyManager;
        private HeightAdjustHandleHandler heightAdjustHandleHandler;
        private HeightAdjustCameraManager heightAdjustCameraManager;
        private SeatingSlotHandler slotChairHandler;
        private Settings settings;
        private BlockManager blockManager;
        private ModelScaleHandler modelScaleHandler;
        private PaintingFeedbackManager paintingFeedbackManager;
        private RecentColorsManager recentColorsManager;
        /// <summary>
        /// True from GoToPaintingRoom until ExitPaintingRoom; remote slot claims only build slot
        /// visuals while it is set, because entering the room sets up every occupied slot anyway.
        /// </summary>
        private bool localPlayerInPaintingRoom = false;
        private List<MiniatureShelfData> miniaturesShelves;

        public PaintingRoomManager(PaintingRoomData data,
            Settings settings,
            HeightAdjustCameraManager heightAdjustCameraManager,
            LocalPlayer localPlayer,
            MovementManager movement,
            Fade fade,
            IPaintingRoomTracking tracking,
            ISeatingTriggerHandler seatTriggerHandler,
            ISeatTracking seatTracking,
            DoorTriggerHandler doorTriggerHandler,
            PlayerManager playerManager,
            GrabbableHandler grabbableHandler,
            CameraManager cameraManager,
            DebugMenu debugMenu,
            BlockManager blockManager,
            NetworkHeartbeatManager networkHeartbeatManager,
            PointerData leftPointer,
            PointerData rightPointer)
        {
            this.data = data;
            this.heightAdjustCameraManager = heightAdjustCameraManager;
            this.playerManager = playerManager;
            this.localPlayer = localPlayer;
            this.fade = fade;
            this.tracking = tracking;
            this.movement = movement;
            this.debugMenu = debugMenu;
            this.settings = settings;
            this.blockManager = blockManager;

            hapticsHelper = new HapticsHelper();

            // Assigns this view's messages to the paint interest group, so they only reach clients
            // subscribed through SetRoomInterestGroupActive.
            data.photonView.Group = (int)NetworkInterestGroup.PaintingRoomPaint;

            // Runs before any handler receives canvasSizeData, so resolution and patch values are
            // ready when HistoryManager and the others read them.
            data.canvasSizeData.SetupValues();

            // This local list shadows the field of the same name; it holds the same instances as
            // the field, but typed as ISyncedSlotColor, and only PaintingManager receives it.
            var syncedSlotColors = new List<ISyncedSlotColor>(data.canvasNetworkData.Length);
            // Built first because the ownership manager and the canvas count both depend on it;
            // this is passed in so the seating callbacks below are invoked.
            slotChairHandler = new SeatingSlotHandler(data.slotChairHandlerData,
                grabbableHandler,
                movement,
                cameraManager,  
                seatTriggerHandler,
                localPlayer,
                seatTracking,
                this);

            slotOwnershipManager = new SlotOwnershipManager(
                                        data.SlotOwnershipManagerData,
                                        playerManager,
                                        slotChairHandler);

            // Registering for both local and remote events lets this class react to its own claims
            // and to claims made by other players.
            slotOwnershipManager.AddLocalSlotOwnershipListener(this);
            slotOwnershipManager.AddRemoteSlotOwnershipListener(this);

            colorManager = new ColorManager(data.colorData);

            // Allocates one canvas slot per seat in group 0.
            canvasHandler = new CanvasHandler(
                data.canvasSizeData, 
                colorManager, 
                slotChairHandler.GetSeatsCount(SEATING_GROUP));

            // Receives this as the remote canvas manager, so CreateCanvasForRemotePlayer and
            // SwitchCanvasForRemotePlayer below are driven from network data.
            canvasNetworkHandler = new CanvasNetworkHandler(
                data.networkSyncData,
                data.canvasNetworkData,
                data.canvasSizeData,
                canvasHandler,
                this);

            for (int i = 0; i < data.canvasNetworkData.Length; i++)
            {
                // Index i is added to the field and to the local list together, so both lists hold
                // the same SyncedSlotColor for slot i.
                this.syncedSlotColors.Add(new SyncedSlotColor(data.canvasNetworkData[i]));
                syncedSlotColors.Add(this.syncedSlotColors[i]);
            }

            List<ToolData> paintingTools = new List<ToolData>();
            List<PaletteToolData> paletteTools = new List<PaletteToolData>();
            miniaturesShelves = new List<MiniatureShelfData>();
            List<GrabbableData> canvasBaseGrabbables = new List<GrabbableData>();
            List<FillBucketData> fillBucketsData = new List<FillBucketData>();
            List<FillBucketData> paintThinnersData = new List<FillBucketData>();
            List<EyeDropperData> eyeDroppersData = new List<EyeDropperData>();
            List<HeightAdjustHandleData> heightAdjustHandles = new List<HeightAdjustHandleData>();
            List<ModelBaseData> modelBasesData = new List<ModelBaseData>();

            // One pass per table slot; every single-object list gains exactly one entry per slot,
            // so list index equals slot index. Painting tools can be several per slot, so each is
            // tagged with its slot number instead.
            for (int i = 0; i < data.tableSlots.Length; i++)
            {
                var tableSlot = data.tableSlots[i];

                foreach (ToolData toolData in tableSlot.paintingTools)
                {
                    paintingTools.Add(toolData);
                    // Puts each tool's network view in the paint interest group, matching the room
                    // view at construction.
                    toolData.grabbable.photonView.Group = (int)NetworkInterestGroup.PaintingRoomPaint;
                    toolData.slot = i;
                }

                paletteTools.Add(tableSlot.paletteTool);

                paintThinnersData.Add(tableSlot.paintThinner);

                miniaturesShelves.Add(tableSlot.miniatureShelf);

                canvasBaseGrabbables.Add(tableSlot.modelBase.grabbable);
                fillBucketsData.Add(tableSlot.fillBucketData);
                eyeDroppersData.Add(tableSlot.eyeDropperData);
                heightAdjustHandles.Add(tableSlot.heightAdjustHandleData);
                modelBasesData.Add(tableSlot.modelBase);
                tableSlot.paletteTool.grabbable.photonView.Group = (int)NetworkInterestGroup.PaintingRoomPaint;
            }

            canvasSpawner = new CanvasSpawner(data.canvasSpawnerData, modelBasesData, canvasHandler);
            // SwitchCanvasForLocalPlayer is handed over as the callback to run when the local
            // player picks a different miniature.
            miniatureShelfHandler = new MiniatureShelfHandler(miniaturesShelves, data.canvasSpawnerData.modelPrefabs, canvasBaseGrabbables,
                grabbableHandler, localPlayer, SwitchCanvasForLocalPlayer, tracking);
            paintingToolsHandler = new PaintingToolsHandler(paintingTools, grabbableHandler, colorManager, localPlayer, this.syncedSlotColors);

            // History is sized from the canvas resolution and patch layout so undo can restore
            // individual patches.
            historyManager = new HistoryManager(paintingToolsHandler, canvasHandler, colorManager, 
                data.canvasSizeData.canvasResolution, data.canvasSizeData.patchCount, data.canvasSizeData.patchPixelCount);

            recentColorsManager = new RecentColorsManager(colorManager);

            fillBucketHandler = new FillBucketHandler(fillBucketsData, paintThinnersData,
                canvasHandler, canvasNetworkHandler,
                paintingToolsHandler, colorManager, historyManager, this.syncedSlotColors, 
                recentColorsManager, tracking);
            eyeDropperHandler = new EyeDropperHandler(eyeDroppersData, colorManager, canvasHandler,
                hapticsHelper, data.canvasSizeData, data.managerData, this.syncedSlotColors, localPlayer);


            paletteToolHandler = new PaletteToolHandler(paletteTools,
                                paintingToolsHandler,
                                colorManager,
                                grabbableHandler,
                                historyManager, 
                                localPlayer, 
                                this.syncedSlotColors,                        
                                recentColorsManager,
                                tracking,
                                leftPointer,
                                rightPointer);

            // The local actor number is read once here and passed by value to TableSlotHandler.
            tableSlotHandler = new TableSlotHandler(data.tableSlots, canvasSpawner, paletteToolHandler, paintingToolsHandler,
                canvasHandler, miniatureShelfHandler, grabbableHandler, playerManager.LocalPlayerActorNumber,
                fillBucketHandler, colorManager, this.syncedSlotColors);
            textureUpdateManager = new TextureUpdateManager(data.textureUpdateData, data.canvasSizeData, canvasHandler);
            texturePersistenceManager = new TexturePersistenceManager(colorManager, data.canvasSizeData, canvasHandler, data.canvasSpawnerData.modelPrefabs.Length);
            
            paintingManager = new PaintingManager(
                data.managerData,
                data.canvasSizeData,
                paintingToolsHandler,
                canvasHandler,
                colorManager,
                historyManager,
                syncedSlotColors,
                recentColorsManager);

            heightAdjustHandleHandler = new HeightAdjustHandleHandler(heightAdjustHandles, grabbableHandler, settings);
            
            modelScaleHandler = new ModelScaleHandler(modelBasesData, data.modelScaleData);

            paintingFeedbackManager = new PaintingFeedbackManager(data.paintingFeedbackData, paintingToolsHandler, hapticsHelper);

            // These events from data route incoming painting room messages and unload to the
            // handlers further down this class.
            data.OnPlayerExitPaintingRoom += OnPlayerExitPaintingRoom;
            data.OnPlayerRequestLocalPaintingState += OnPlayerRequestLocalPaintingState;
            data.OnReceivePlayerPaintingPatchCatchup += OnReceivePlayerPaintingPatchCatchup;
            data.OnReceivePlayerPaintingCompressedPatchCatchup += OnReceivePlayerPaintingCompressedPatchCatchup;
            data.onUnload += OnUnload;

            playerManager.OnRemotePlayerLeftRoom += OnRemotePlayerLeftNetworkRoom;

            // Entering and leaving the room are triggered only by these two door triggers and by
            // direct calls.
            doorTriggerHandler.AddInstance(data.enterTrigger, () => GoToPaintingRoom());
            doorTriggerHandler.AddInstance(data.exitTrigger, () => ExitPaintingRoom());
            
            // Blocking in either direction hides or shows the affected player's slot locally.
            blockManager.OnLocalPlayerBlockedByChanged += OnLocalPlayerBlockedByChanged;
            blockManager.OnPlayerBlockedByLocalPlayerUpdate += LocalPlayerBlocked;

            // Applies the serialized distance-grab flag to all slot objects and miniatures at
            // startup.
            SetPaintingRoomDistanceGrabEnabled(data.paintingRoomDistanceGrabEnabled);

            // The slot ownership view is registered as master-owned with the heartbeat manager.
            networkHeartbeatManager.RegisterMasterOwnedPhotonView(data.SlotOwnershipManagerData.photonView);
        }

        /// <summary>
        /// All entries are added under the class name, which is also the group that Stop clears.
        /// </summary>
        public void AddDebugging(DebugMenu debugMenu)
        {
            string group = this.GetType().Name;

            debugMenu.AddTextBox(group, "Painting Room", "");

            debugMenu.AddButton(group, "Abandon Slot", () =>
            {
                int localPlayerSlot = slotOwnershipManager.GetLocalPlayerSlot();
                // A negative slot means the local player owns none, so the button does nothing.
                if (localPlayerSlot >= 0)
                {
                    slotOwnershipManager.OnAbandonSeatButtonPressed(SEATING_GROUP, localPlayerSlot);
                }
            });

            // Switch Canvas
            debugMenu.AddButton(group, "Switch Canvas", () =>
            {
                int localPlayerSlot = slotOwnershipManager.GetLocalPlayerSlot();
                if (localPlayerSlot >= 0)
                {
                    var canvasData = canvasHandler.GetCanvasForSlot(localPlayerSlot);
                    if (canvasData != null)
                    {
                        // Cycles through the model prefabs: with 3 prefabs, canvas id 2 becomes (2
                        // + 1) % 3 = 0.
                        int canvasIndex = (canvasData.id + 1) % data.canvasSpawnerData.modelPrefabs.Length;
                        SwitchCanvasForLocalPlayer(localPlayerSlot, canvasIndex);
                    }
                }
            });


            // Brush Test 
            if (data.debugPaintBrushMoveTest != null)
            {
                data.debugPaintBrushMoveTest.Setup(paintingToolsHandler, this.syncedSlotColors);
            }

        }


        /// <summary>
        /// Stores the flag in data so the toggle can invert it, then applies it to every object
        /// belonging to each slot and to every shelf miniature.
        /// </summary>
        private void SetPaintingRoomDistanceGrabEnabled(bool enable)
        {
            data.paintingRoomDistanceGrabEnabled = enable;

            foreach (var tableSlot in data.tableSlots)
            {
                foreach (var tableSlotObject in tableSlot.objectsBelongingToSlot)
                {
                    tableSlotObject.grabbable.distanceGrabEnabled = data.paintingRoomDistanceGrabEnabled;
                }

                foreach (var miniature in tableSlot.miniatureShelf.miniatures)
                {
                    miniature.grabTrigger.distanceGrabEnabled = data.paintingRoomDistanceGrabEnabled;
                }
            }
        }

        /// <summary>
        /// Called when the local player blocks or unblocks the target; that player's slot is hidden
        /// while blocked and shown again when unblocked. If the target owns no slot, nothing
        /// changes.
        /// </summary>
        private void LocalPlayerBlocked(int targetPlayerActorNumber, bool blocked)
        {
            int slot = slotOwnershipManager.GetSlotForPlayer(SEATING_GROUP, targetPlayerActorNumber);
            if (slot != SlotOwnershipManager.FREE_SLOT)
            {
                tableSlotHandler.ShowSlotLocally(slot, !blocked);
            }
        }

        /// <summary>
        /// The set of players who block the local player changed, so visibility is recomputed for
        /// every slot: free slots are shown, and occupied slots are hidden when a block exists in
        /// either direction.
        /// </summary>
        private void OnLocalPlayerBlockedByChanged()
        {
            slotOwnershipManager.ForEachSlot(SEATING_GROUP, (int slotIndex, int slotActorNumber) =>
                {
                    bool shown = true;
                    if (slotActorNumber != SlotOwnershipManager.FREE_SLOT)
                    {
                        shown = !HasBlockedOrIsBlockedBy(slotActorNumber);
                    }
                    tableSlotHandler.ShowSlotLocally(slotIndex, shown);
                });
        }


        /// <summary>
        /// Runs each handler once per call in this fixed order; painting and feedback run after
        /// tools, palettes and buckets have updated.
        /// </summary>
        public void Tick()
        {
            paintingToolsHandler.Tick();
            eyeDropperHandler.Tick();
            heightAdjustHandleHandler.Tick();
            paletteToolHandler.Tick();
            texturePersistenceManager.Tick();
            textureUpdateManager.Tick();
            canvasNetworkHandler.Tick();
            fillBucketHandler.Tick();
            paintingManager.Tick();
            slotChairHandler.Tick();
            modelScaleHandler.Tick();
            paintingFeedbackManager.Tick();
        }

        /// <summary>
        /// Shuts down each handler and data, removes this class's debug entries and stops every
        /// synced slot colour.
        /// </summary>
        public void Stop()
        {
            slotOwnershipManager.Stop();
            paletteToolHandler.Stop();
            canvasHandler.Stop();
            modelScaleHandler.Stop();
            debugMenu.ClearDebugElementsFrom(this.GetType().Name);
            fillBucketHandler.Stop();
            canvasNetworkHandler.Stop();
            tableSlotHandler.Stop();
            data.Stop();
            slotChairHandler.Stop();

            foreach (var slotColor in syncedSlotColors)
            {
                slotColor.Stop();
            }
        }

        /// <summary>
        /// Sets the in-room flag and joins the paint interest group before setting up slots, then
        /// handles every slot in group 0. Teleport, music transition and tracking, which records
        /// the number of free slots, run inside the fade callback.
        /// </summary>
        public void GoToPaintingRoom()
        {
            localPlayerInPaintingRoom = true;
            localPlayer.DropAllGrabbables();
            canvasNetworkHandler.SetRoomInterestGroupActive(isActive: true);
            slotOwnershipManager.ForEachSlot(SEATING_GROUP, SetupStateForSlot);

            fade.FadeInOut(Fade.Priority.Game, () =>
            {
                movement.TeleportCameraTo(data.spawnPoint.position, data.spawnPoint.rotation);

                Bowser.GameIntegration.BowserMotherbrainTriggerHandler.OnPlayergoingToPaintingRoom(data.musicTransform, data.spawnPoint.position);

                tracking.TrackGoingToPaintingRoom(slotOwnershipManager.NumberOfFreeSlots(SEATING_GROUP));
            });
        }

        /// <summary>
        /// Broadcasts the exit first, then saves the active canvas before slots and canvas
        /// instances are removed, so the saved texture is the one last painted. All local queues
        /// are cleared and the interest group is left before the fade teleports the camera out.
        /// </summary>
        public void ExitPaintingRoom()
        {
            SendLocalPlayerExitPaintingRoom();
            texturePersistenceManager.Save(canvasHandler.ActiveCanvas);
            localPlayer.DropAllGrabbables();
            slotOwnershipManager.RelinquishLocalSlot();

            tableSlotHandler.CleanupAllSlots();
            canvasHandler.RemoveAllInstancesAndSlots();
            textureUpdateManager.RemoveAllJobs();

            canvasNetworkHandler.ClearAllLocalSendQueues();
            canvasNetworkHandler.ClearAllLocalCatchupQueues();
            canvasNetworkHandler.SetRoomInterestGroupActive(isActive: false);
            localPlayerInPaintingRoom = false;

            fade.FadeInOut(Fade.Priority.Game, () =>
            {
                tracking.TrackingLeavingPaintingRoom();
                movement.TeleportCameraTo(data.exitPoint.position, data.exitPoint.rotation);
                Bowser.GameIntegration.BowserMotherbrainTriggerHandler.OnPlayerLeavingPaintingRoom(data.musicTransform, data.exitPoint.position);
            });
        }

        /// <summary>
        /// Callback for ForEachSlot: a free slot is cleared; an occupied slot is built for its
        /// owner, hidden if either side blocks the other, and that owner alone receives a request
        /// for their current painting state.
        /// </summary>
        private void SetupStateForSlot(int slotIndex, int slotOwnerActorNumber)
        {
            if (slotOwnerActorNumber == SlotOwnershipManager.FREE_SLOT)
            {
                tableSlotHandler.CleanupSlot(slotIndex);
            }
            else
            {
                tableSlotHandler.SetupForRemotePlayer(slotIndex,
                    HasBlockedOrIsBlockedBy(slotOwnerActorNumber));
                var requestSendToPlayer = PhotonNetwork.CurrentRoom.GetPlayer(slotOwnerActorNumber);
                data.photonView.RPC("BowserPlayerRequestLocalPaintingState",
                    requestSendToPlayer );
            }
        }

        /// <summary>
        /// Returns true if the local player has blocked the player or is blocked by them.
        /// </summary>
        private bool HasBlockedOrIsBlockedBy(int actorNumber)
        {
            var playerId = playerManager.GetPlayerId(actorNumber);
            var hasBlocked = blockManager.HasLocalPlayerBlockedPlayer(playerId);
            var blockedBy = blockManager.IsLocalPlayerBlockedByPlayer(playerId);
            return hasBlocked || blockedBy;
        }

        /// <summary>
        /// Takes network ownership of the slot's canvas, builds the local slot and shows the
        /// current canvas on the shelf, then clears undo history. The texture is reset to the
        /// default colour and the fill is broadcast so other clients reset too. The saved texture
        /// is then loaded asynchronously.
        /// </summary>
        void ILocalSlotsOwnershipListener.OnSlotClaimedForLocalPlayer(int groupIndex, int slotIndex)
        {
            canvasNetworkHandler.RequestOwnership(slotIndex);

            tableSlotHandler.SetupForLocalPlayer(slotIndex);

            miniatureShelfHandler.SetActiveCanvas(slotIndex, canvasHandler.GetCanvasForSlot(slotIndex).id, scaleUpCanvas: false,
                texturePersistenceManager.Load);

            historyManager.ClearHistory();

            var activeCanvas = canvasHandler.ActiveCanvas;
            textureUpdateManager.UpdateFullTexture(colorManager.GetColor(colorManager.GetDefaultColor()), activeCanvas.canvasTexture);
            canvasNetworkHandler.SendFill(slotIndex, colorManager.GetDefaultColor());

            // The player needs both the texture and the map to be in sync in order to have 
            // the low fidelity texture be representative of the correct canvas
            texturePersistenceManager.Load(activeCanvas, (_, canvasId, texture2D) =>
            {
                // The load can finish after the player has moved to another canvas; only a result
                // for the still-active canvas is sent and applied.
                if (canvasId == activeCanvas.id)
                {
                    canvasNetworkHandler.SendLowFidelityData(slotIndex);
                    textureUpdateManager.UpdateFullTexture(texture2D, activeCanvas.canvasTexture);
                }
            });
        }

        /// <summary>
        /// Saves the outgoing canvas before switching, then drops pending local texture jobs and
        /// the send and catch-up queues so data for the old canvas is not applied to the new one.
        /// Afterwards it follows the same reset, fill broadcast and load steps as claiming a slot.
        /// </summary>
        private void SwitchCanvasForLocalPlayer(int slotIndex, int canvasIndex)
        {
            texturePersistenceManager.Save(canvasHandler.ActiveCanvas);

            miniatureShelfHandler.SetActiveCanvas(slotIndex, canvasIndex, false, texturePersistenceManager.Load);

            textureUpdateManager.RemoveAllJobsForSlotFromQueue(slotIndex, TextureUpdateManager.QueueType.Local);

            canvasNetworkHandler.ClearAllLocalSendQueues();
            canvasNetworkHandler.ClearAllLocalCatchupQueues();

            tableSlotHandler.SwitchCanvas(slotIndex, canvasIndex, locallyOwned: true);

            historyManager.ClearHistory();

            var activeCanvas = canvasHandler.ActiveCanvas;
            textureUpdateManager.UpdateFullTexture(colorManager.GetColor(colorManager.GetDefaultColor()), activeCanvas.canvasTexture);

            canvasNetworkHandler.SendFill(slotIndex, data.colorData.defaultColorIndex);

            // The player needs both the texture and the map to be in sync in order to have 
            // the low fidelity texture be representative of the correct canvas
            texturePersistenceManager.Load(activeCanvas, (_, canvasId, texture2D) =>
            {
                if (canvasId == activeCanvas.id)
                {
                    canvasNetworkHandler.SendLowFidelityData(slotIndex);
                    textureUpdateManager.UpdateFullTexture(texture2D, activeCanvas.canvasTexture);
                }
            });
        }


        /// <summary>
        /// Saves the active canvas before the slot is cleared, then drops its local texture jobs
        /// and all local network queues.
        /// </summary>
        void ILocalSlotsOwnershipListener.OnSlotRemovedForLocalPlayer(int groupIndex, int slotIndex)
        {
            texturePersistenceManager.Save(canvasHandler.ActiveCanvas);
            tableSlotHandler.CleanupSlot(slotIndex);

            textureUpdateManager.RemoveAllJobsForSlotFromQueue(slotIndex, TextureUpdateManager.QueueType.Local);

            canvasNetworkHandler.ClearAllLocalSendQueues();
            canvasNetworkHandler.ClearAllLocalCatchupQueues();
        }

        void IRemoteSlotsOwnershipListener.OnSlotClaimedForRemotePlayer(int groupIndex, int slotIndex, int actorNumber)
        {
            // Outside the room nothing is built; GoToPaintingRoom sets up occupied slots on entry.
            if (localPlayerInPaintingRoom)
            {
                tableSlotHandler.SetupForRemotePlayer(slotIndex, HasBlockedOrIsBlockedBy(actorNumber));
            }
        }

        void IRemoteSlotsOwnershipListener.OnSlotRemovedForRemotePlayer(int groupIndex, int slotIndex, int playerActorNumber)
        {
            CleanupSlotForPlayer(playerActorNumber, slotIndex);
        }

        /// <summary>
        /// Builds a remote player's new canvas filled with the default colour. The shelf is updated
        /// with no load callback, because remote content arrives over the network.
        /// </summary>
        public void CreateCanvasForRemotePlayer(int slotIndex, int canvasIndex)
        {
            tableSlotHandler.CreateNewCanvas(slotIndex, canvasIndex);
            canvasHandler.FillCanvas(slotIndex, data.colorData.defaultColorIndex);
            miniatureShelfHandler.SetActiveCanvas(slotIndex, canvasIndex, false, null);
        }

        /// <summary>
        /// Pending remote texture jobs for the slot are dropped first so updates for the old canvas
        /// are not applied to the new one; the new canvas then starts at the default colour.
        /// </summary>
        public void SwitchCanvasForRemotePlayer(int slotIndex, int canvasIndex)
        {
            textureUpdateManager.RemoveAllJobsForSlotFromQueue(slotIndex, TextureUpdateManager.QueueType.Remote);

            tableSlotHandler.SwitchCanvas(slotIndex, canvasIndex, locallyOwned: false);
            miniatureShelfHandler.SetActiveCanvas(slotIndex, canvasIndex, true, null);

            canvasHandler.FillCanvas(slotIndex, data.colorData.defaultColorIndex);
        }

        private void OnRemotePlayerLeftNetworkRoom(int actorNumber)
        {
            // The player may own no slot; CleanupSlotForPlayer then returns early.
            int slot = slotOwnershipManager.GetSlotForPlayer(SEATING_GROUP, actorNumber);
            CleanupAfterRemotePlayer(actorNumber, slot);
        }

        /// <summary>
        /// If the local player owns a slot, patch messages queued for the departing player are
        /// discarded before their slot is cleared.
        /// </summary>
        private void CleanupAfterRemotePlayer(int remotePlayerNumber, int slotIndex)
        {
            BowserLog.Log($"CleanupAfterRemotePlayer. number=" +
                $"{remotePlayerNumber}, slot={slotIndex}", this);
            int localPlayerSlot = slotOwnershipManager.GetLocalPlayerSlot();
            if (localPlayerSlot != SlotOwnershipManager.FREE_SLOT)
            {
                canvasNetworkHandler.ClearSlotPatchMessagesForPlayer(localPlayerSlot, remotePlayerNumber);
            }

            CleanupSlotForPlayer(remotePlayerNumber, slotIndex);
        }

        private void CleanupSlotForPlayer(int playerNumber, int slotIndex)
        {
            // FREE_SLOT marks a player with no slot, so there is nothing to clear.
            if (slotIndex == SlotOwnershipManager.FREE_SLOT)
                return;

            tableSlotHandler.CleanupSlot(slotIndex);
            textureUpdateManager.RemoveAllJobsForSlotFromQueue(slotIndex, TextureUpdateManager.QueueType.Remote);
        }

        /// <summary>
        /// Answers a state request by queuing the local slot's patches for the requesting player;
        /// if the local player owns no slot, no reply is queued.
        /// </summary>
        public void OnPlayerRequestLocalPaintingState(int sender)
        {
            int localPlayerSlot = slotOwnershipManager.GetSlotForPlayer(SEATING_GROUP, playerManager.LocalPlayerActorNumber);
            if (localPlayerSlot != SlotOwnershipManager.FREE_SLOT)
            {
                canvasNetworkHandler.QueueSlotPatchMessagesForPlayer(localPlayerSlot, sender);
            }
        }

        private void SendLocalPlayerExitPaintingRoom()
        {
            // Sent to all clients, so every client that receives it clears the sender's slot
            // through OnPlayerExitPaintingRoom.
            data.photonView.RPC("BowserPlayerExitPaintingRoom", RpcTarget.All);
        }

        public void OnPlayerExitPaintingRoom(int sender)
        {
            int slot = slotOwnershipManager.GetSlotForPlayer(SEATING_GROUP, sender);
            CleanupAfterRemotePlayer(sender, slot);
        }

        /// <summary>
        /// Uncompressed catch-up patches are dropped with a warning unless the sender owns a slot
        /// and that slot has a canvas; otherwise the colour indices are copied into the patch
        /// identified by patchId.
        /// </summary>
        public void OnReceivePlayerPaintingPatchCatchup(int sender, UncompressedPatchNetworkMessage patchMessage)
        {
            int slot = slotOwnershipManager.GetSlotForPlayer(SEATING_GROUP, sender);
            if (slot == SlotOwnershipManager.FREE_SLOT)
            {
                BowserLog.LogWarning($"Received patch message for {sender} but they have no slot.", this);
                return;
            }

            if (canvasHandler.GetCanvasForSlot(slot) == null)
            {
                BowserLog.LogWarning($"Received patch message for {sender} but they have no canvas data setup.", this);
                return;
            }

            canvasHandler.CopyPatchDataToCanvas(slot, patchMessage.patchId, patchMessage.colorIndices);
        }

        /// <summary>
        /// Same checks as the uncompressed path; the repeated-colour encoding is expanded into
        /// colour indices before being copied into the patch.
        /// </summary>
        public void OnReceivePlayerPaintingCompressedPatchCatchup(int sender, RepeatedColorsCompressedPatchNetworkMessage compressedPatchMessage)
        {
            int slot = slotOwnershipManager.GetSlotForPlayer(SEATING_GROUP, sender);
            if (slot == SlotOwnershipManager.FREE_SLOT)
            {
                BowserLog.LogWarning($"Received patch message for {sender} but they have no slot.", this);
                return;
            }

            if (canvasHandler.GetCanvasForSlot(slot) == null)
            {
                BowserLog.LogWarning($"Received patch message for {sender} but they have no canvas data setup.", this);
                return;
            }

            var colorIndices = canvasNetworkHandler.UncompressPatchMessage(compressedPatchMessage);
            canvasHandler.CopyPatchDataToCanvas(slot, compressedPatchMessage.patchId, colorIndices);
        }

        void ILocalSeatedListener.OnLocallySatDown(int groupIndex, int slotIndex)
        {
            // Refreshes the camera height offset adjustment 
            settings.seatedHeightAdjustment.SetValue(settings.seatedHeightAdjustment.value);
            // Height handles can only be grabbed while seated.
            heightAdjustHandleHandler.SetHandlesGrabbable(true);
        }

        void ILocalSeatedListener.OnLocallyStoodUp(int groupIndex, int slotIndex)
        {
            // Standing up resets the camera height offset to 0 and disables the handles.
            heightAdjustCameraManager.OnHeightAdjustChanged(0);
            heightAdjustHandleHandler.SetHandlesGrabbable(false);
        }

        void ILocalSeatedListener.OnLocallyWillSitDown(int groupIndex, int slotIndex)
        {
        }

        void ILocalSeatedListener.OnLocallyWillStandUp(int groupIndex, int slotIndex)
        {
        }

        void ILocalSeatedListener.OnWillChangeSeats(int toGroupIndex, int toSlotIndex)
        {
        }

        public void TogglePaintingRoomDistanceGrab()
        {
            // Inverts the current flag and reapplies it to all slot objects and miniatures.
            SetPaintingRoomDistanceGrabEnabled(!data.paintingRoomDistanceGrabEnabled);
        }

        public void OnUnload()
        {
            Debug.Log("OnUnload PaintingRoomManager");
        }
    }
}
