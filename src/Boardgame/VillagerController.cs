/*
 * Runs the villager side of NPC interactions on top of the shared NPC controller. Init subscribes
 * to the controller's start, cancel, finalize, camera-tilt and disconnect events, and picks the
 * UI: a non-VR HUD panel or a component added to this object. A start picks a seeded text variant,
 * stores it in the shared interaction state and shows the UI. Finalize queues a reward for each
 * locally owned player piece, then clears the state; cancel and both disconnects only clear it.
 * DeserializeFrom restores the variant and re-shows or hides the UI to match the controller's
 * current interaction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Boardgame.BoardEntities;
using Boardgame.SerializableEvents;
using DataKeys;
using UnityEngine;
using Utils;

namespace Boardgame
{
    public class VillagerController : StartupBehaviour
    {
        /// <summary>
        /// Floor 1 maps to the male villager, who rewards gold on finalize; floor 2 maps to the
        /// female villager, who rewards a healing potion; floor 3 has no villager.
        /// </summary>
        public static readonly BoardPieceId villagerFloor1 = BoardPieceId.VillagerMaleTown;
        public static readonly BoardPieceId villagerFloor2 = BoardPieceId.VillagerFemaleTown;
        public static readonly BoardPieceId villagerFloor3 = BoardPieceId.None;

        private readonly VillagerInteractionState interactionState = new VillagerInteractionState();

        private NPCController npcController;
        private VillagerInteractionUIBase interactionUI;

        /// <summary>
        /// True only while the controller is mid-interaction and that interaction is with a
        /// villager; DeserializeFrom uses it to decide whether to re-show the UI.
        /// </summary>
        private bool InteractionActive =>
            npcController.InteractionActive && npcController.CurrentInteractingNPCType == NPCType.Villager;

        public override void Init()
        {
            npcController = gameContext.npcController;
            npcController.npcInteractionStartCallback += OnNPCInteractionStartCallback;
            npcController.npcInteractionFinalizeCallback += OnNPCInteractionFinalizeCallback;
            npcController.npcInteractionCancelCallback += OnNPCInteractionCancelCallback;
            npcController.vrCameraTilted += OnVRCameraTilted;
            npcController.localPlayerDisconnects += OnLocalPlayerDisconnects;
            npcController.remoteInteractingPlayerDisconnects += OnRemoteInteractingPlayerDisconnects;

            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                interactionUI = gameContext.nonVr.nonVrGameHud.GetNonVrVillagerInteractionUI();
            }
            else
            {
                interactionUI = gameObject.AddComponent<VillagerInteractionUI>();
            }

            // The UI's cancel and finalize actions raise the controller's network events instead
            // of touching the interaction state here.
            interactionUI.Init(gameContext, () => npcController.NetworkNPCCancelInteractionEvent(),
                () => npcController.NetworkNPCFinalizeInteractionEvent());
            // The UI starts hidden until an interaction starts.
            interactionUI.Hide(false);
        }

        public override void InternalSetup()
        {
            // Nothing...
        }

        public VillagerInteractionState GetVillagerInteractionState()
        {
            return interactionState;
        }

        /// <summary>
        /// Shared by cancel, finalize and both disconnect handlers, so each of those exits resets
        /// the variant and hides the UI the same way.
        /// </summary>
        private void ClearInteractState()
        {
            interactionState.ClearState();
            interactionUI.Hide(true);
        }

        private void OnNPCInteractionStartCallback(NPCInteractionCallbackData data)
        {
            // The controller raises these callbacks for every NPC type, so each handler returns
            // early for anything that is not a villager.
            if (data.interactingNPCType != NPCType.Villager)
            {
                return;
            }

            var villager = data.interactingNPCPiece.GetVillager();
            var villagerState = (VillagerState)villager.GetNPCState();
            // Records on the villager's own state which player is interacting with it.
            villagerState.playerInteractingId = data.currentInteractingPlayerId;

            // The generator is built from the seed in the callback data, so the same seed always
            // gives the same variant. The stored variant is one more than the Range result, while
            // the audio call gets the unshifted value.
            var rnd = Rnd.Factory(data.randomSeed);
            interactionState.textVariant = rnd.Range(0, 5) + 1;
            MotherbrainAudio.OnVillagerStartInteraction(villager.MyPiece.GameObject.transform, villagerState.type, interactionState.textVariant - 1);

            interactionUI.OnInteractionStarted(interactionState.textVariant, villager, data.currentInteractingPlayerId);
        }

        private void OnNPCInteractionCancelCallback(NPCInteractionCallbackData data)
        {
            if (data.interactingNPCType != NPCType.Villager)
            {
                return;
            }

            ClearInteractState();
        }

        private void OnNPCInteractionFinalizeCallback(NPCInteractionCallbackData data)
        {
            if (data.interactingNPCType != NPCType.Villager)
            {
                return;
            }

            List<Piece> playerPieces = gameContext.pieceAndTurnController.GetPlayerPieces();

            // Every player piece is checked, but only pieces owned locally get a reward event
            // queued.
            for (var i = 0; i < playerPieces.Count; i++)
            {
                var piece = playerPieces[i];
                // Only grant rewards for pieces *we* own, since we're not running this code for any other piece
                if (gameContext.pieceAndTurnController.PieceBelongsToMe(piece.networkID))
                {
                    // The reward depends on the villager type: the female villager adds a healing
                    // potion card and the male villager adds 175 gold. Any other ID throws, which
                    // also skips the ClearInteractState call below.
                    switch (data.interactingNPCPiece.boardPieceId)
                    {
                        case BoardPieceId.VillagerFemaleTown:
                            gameContext.serializableEventQueue.SendEventRequest(
                                SerializableEvent.CreateAddCardToPiece(AbilityKey.HealingPotion, piece.networkID, false, MotherTracker.Context.VillagerReward));
                            break;
                        case BoardPieceId.VillagerMaleTown:
                            gameContext.serializableEventQueue.SendEventRequest(
                                SerializableEvent.CreateAddGoldToPiece(175, piece.networkID));
                            break;
                        default:
                            throw new Exception($"Invalid board piece ID {data.interactingNPCPiece.boardPieceId} when finalizing villager interaction!");
                    }
                }
            }

            // Runs only after all reward events have been queued.
            ClearInteractState();
        }

        private void OnLocalPlayerDisconnects()
        {
            ClearInteractState();
        }

        private void OnRemoteInteractingPlayerDisconnects()
        {
            ClearInteractState();
        }

        /// <summary>
        /// Passes the tilt angle to the UI unchanged.
        /// </summary>
        private void OnVRCameraTilted(float tiltAngle)
        {
            interactionUI.OnVRCameraTilted(tiltAngle);
        }

        /// <summary>
        /// Indexes 1 and 2 give villagers. Index 3 gives None through villagerFloor3, and any other
        /// index, for example 0 or 4, gives None through the default case.
        /// </summary>
        public BoardPieceId GetVillagerBasedOnFloor(int floorIndex)
        {
            switch (floorIndex)
            {
                case (1): return villagerFloor1;
                case (2): return villagerFloor2;
                case (3): return villagerFloor3;
                default: return BoardPieceId.None;
            }
        }

        /// <summary>
        /// Reads exactly one Int32, the text variant, so the reader must be positioned at it. The
        /// UI is then rebuilt from the controller's current villager and player, not from
        /// serialized data.
        /// </summary>
        public void DeserializeFrom(BinaryReader reader)
        {
            interactionState.textVariant = reader.ReadInt32();

            if (InteractionActive)
            {
                interactionUI.OnInteractionStarted(interactionState.textVariant,
                    (Villager)npcController.CurrentInteractingNPC,
                    npcController.CurrentInteractingPlayerId);
            }
            else
            {
                interactionUI.Hide(false);
            }
        }

        /// <summary>
        /// Removes the six handlers Init added. The null check covers destruction before Init ever
        /// ran.
        /// </summary>
        private void OnDestroy()
        {
            if (npcController != null)
            {
                npcController.npcInteractionStartCallback -= OnNPCInteractionStartCallback;
                npcController.npcInteractionCancelCallback -= OnNPCInteractionCancelCallback;
                npcController.npcInteractionFinalizeCallback -= OnNPCInteractionFinalizeCallback;
                npcController.vrCameraTilted -= OnVRCameraTilted;
                npcController.localPlayerDisconnects -= OnLocalPlayerDisconnects;
                npcController.remoteInteractingPlayerDisconnects -= OnRemoteInteractingPlayerDisconnects;
            }
        }
    }
}
