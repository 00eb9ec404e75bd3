/*
 * Runs the client side of a lore dispenser interaction. It listens to NPC controller events and
 * picks a text variant from the random seed carried in the callback data. It then drives the
 * platform-specific interaction UI and the start audio. Cancel, finalize and a disconnect by
 * either the local or the interacting remote player all reset the variant and hide the UI. The
 * variant is also written into the game state and read back; on read, the UI is reopened or hidden
 * depending on whether a lore dispenser interaction is active.
 */
using Boardgame;
using Boardgame.BoardEntities;
using UnityEngine;
using DataKeys;
using System;
using System.IO;

namespace Boardgame
{
    public class LoreDispenserInteractionState : IGameStateSerializable
    {
        /// <summary>
        /// This is the 1-based index of the chosen lore text; -1 means no interaction has set one.
        /// </summary>
        public int textVariant;

        public LoreDispenserInteractionState()
        {
            ClearState();
        }

        public void ClearState()
        {
            textVariant = -1;
        }

        public void SerializeTo(GameStateBinaryWriter writer)
        {
            writer.Write(textVariant);
        }
    }

    public class LoreDispenserController : StartupBehaviour
    {
        private readonly LoreDispenserInteractionState interactionState = new LoreDispenserInteractionState();
        private NPCController npcController;
        private LoreDispenserInteractionUIBase interactionUI;

        /// <summary>
        /// True only while the NPC controller reports an interaction and the interacting NPC type
        /// is a lore dispenser.
        /// </summary>
        private bool InteractionActive => npcController.InteractionActive && npcController.CurrentInteractingNPCType == NPCType.LoreDispenser;

        public override void Init()
        {
            npcController = gameContext.npcController;

            // subscribe to various interaction callbacks
            npcController.npcInteractionStartCallback += OnNPCInteractionStartCallback;
            npcController.npcInteractionFinalizeCallback += OnNPCInteractionFinalizeCallback;
            npcController.npcInteractionCancelCallback += OnNPCInteractionCancelCallback;
            npcController.vrCameraTilted += OnVRCameraTilted;
            npcController.localPlayerDisconnects += OnLocalPlayerDisconnects;
            npcController.remoteInteractingPlayerDisconnects += OnRemoteInteractingPlayerDisconnects;

            // Non-VR platforms reuse an interaction UI fetched from the HUD, while VR attaches a
            // new UI component to this object.
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                interactionUI = gameContext.nonVr.nonVrGameHud.GetNonVrLoreDispenserInteractionUI();
            }
            else
            {
                interactionUI = gameObject.AddComponent<LoreDispenserInteractionUI>();
            }

            // The UI gets the network cancel event as its cancel action, then starts hidden.
            interactionUI.Init(gameContext, npcController.NetworkNPCCancelInteractionEvent);
            interactionUI.Hide(false);
        }

        public override void InternalSetup()
        {
        }

        public LoreDispenserInteractionState GetLoreDispenserInteractionState()
        {
            return interactionState;
        }

        /// <summary>
        /// Every cancel, finalize and disconnect path goes through here.
        /// </summary>
        private void ClearInteractState()
        {
            interactionState.ClearState();
            interactionUI.Hide();
        }

        private void OnNPCInteractionStartCallback(NPCInteractionCallbackData data)
        {
            if (data.interactingNPCType != NPCType.LoreDispenser)
            {
                return;
            }

            LoreDispenser loreDispenser = data.interactingNPCPiece.GetLoreDispenser();

            /// Create a random number based on a random number (set by the server) to have the same random number accross all clients
            LoreDispenserState npcState = (LoreDispenserState)loreDispenser.GetNPCState();
            npcState.playerInteractingId = data.currentInteractingPlayerId;
            // Seeding with data.randomSeed gives every client the same sequence, so all of them
            // pick the same variant.
            global::Utils.IRnd rnd = global::Utils.Rnd.Factory(data.randomSeed);

            int textVariantCount;
            // Only the black sarcophagus dispenser has a known variant count. Any other piece type
            // ends the callback with an exception before the UI or audio is touched.
            if (loreDispenser.MyPiece.boardPieceId == BoardPieceId.LoreDispenserBlackSarcophagusCleepto)
                textVariantCount = 5;
            else
                throw new Exception($"Trying to fetch text variant count for assumed lore dispenser piece with invalid piece type {loreDispenser.MyPiece.boardPieceId}");

            // The stored variant is shifted to be 1-based. If the generator returns 2, textVariant
            // becomes 3, and the audio call below receives 2.
            interactionState.textVariant = rnd.Range(0, textVariantCount) + 1;

            MotherbrainAudio.OnLoreDispenserStartInteraction(loreDispenser.MyPiece.GameObject.transform, npcState.type, interactionState.textVariant - 1);

            interactionUI.OnInteractionStarted(interactionState.textVariant, loreDispenser, data.currentInteractingPlayerId);
        }

        private void OnNPCInteractionCancelCallback(NPCInteractionCallbackData data)
        {
            if (data.interactingNPCType != NPCType.LoreDispenser)
            {
                return;
            }

            ClearInteractState();
        }

        private void OnNPCInteractionFinalizeCallback(NPCInteractionCallbackData data)
        {
            if (data.interactingNPCType != NPCType.LoreDispenser)
            {
                return;
            }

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

        private void OnVRCameraTilted(float tiltAngle)
        {
            interactionUI.OnVRCameraTilted(tiltAngle);
        }

        /// <summary>
        /// Reads the single Int32 that SerializeTo writes. It then rebuilds the UI from the NPC
        /// controller's current interaction rather than from callback data.
        /// </summary>
        public void DeserializeFrom(BinaryReader reader)
        {
            interactionState.textVariant = reader.ReadInt32();

            if (InteractionActive)
            {
                interactionUI.OnInteractionStarted(
                    interactionState.textVariant,
                    (LoreDispenser)npcController.CurrentInteractingNPC,
                    npcController.CurrentInteractingPlayerId);
            }
            else
            {
                interactionUI.Hide(false);
            }
        }

        private void OnDestroy()
        {
            // This is null if Init never ran, and then there is nothing to unsubscribe.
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
