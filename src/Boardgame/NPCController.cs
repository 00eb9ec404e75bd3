/*
 * Tracks the single current NPC interaction (which player, which of that player's pieces, which
 * NPC) and announces each stage of it through events that NPC-specific controllers subscribe to.
 * StartInteraction fills the shared NPCControllerState and raises the start event.
 * ProgressInteraction, FinalizeInteraction, CancelInteraction and OnTradeCompleted read that state
 * to build their event data. Finalize and cancel both end in OnEndInteraction, which clears the
 * state and restores highlights and input. Outgoing requests are sent as serializable events keyed
 * by the stored player piece id. Interaction buttons are recomputed whenever the event queue
 * empties: on the desktop HUD, or on each NPC in VR.
 */
using Boardgame;
using DataKeys;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.SerializableEvents;
using System;
using System.IO;
using Boardgame.NonVR;
using Fidelity.Singleton;

namespace Boardgame
{
    using global::Utils;

    public class NPCController : StartupBehaviour
    {
        public event Action<NPCInteractionCallbackData> npcInteractionStartCallback;
        public event Action<NPCInteractionCallbackData> npcInteractionFinalizeCallback;
        public event Action<NPCInteractionCallbackData> npcInteractionCancelCallback;
        public event Action<NPCInteractionCallbackData> npcInteractionProgressCallback;
        public event Action<AbilityKey> npcTradeCardGrabbed;
        public event Action<AbilityKey> npcTradeCardReleased;
        public event Action<NPCInteractionTradeCallbackData> npcTradeCardCompleted;
        public event Action<float> vrCameraTilted;
        
        public event Action localPlayerDisconnects;
        public event Action remoteInteractingPlayerDisconnects;
        public event Action playerCountChanged;

        /// <summary>
        /// The one shared record of the current interaction. Every property below reads it, and
        /// ClearState resets it when an interaction ends or the interacting player disconnects.
        /// </summary>
        private readonly NPCControllerState npcControllerState = new NPCControllerState();
        /// <summary>
        /// True only while a player id other than PlayerId.Invalid is stored, as StartInteraction
        /// or DeserializeFrom set it.
        /// </summary>
        public bool InteractionActive => npcControllerState.currentInteractingPlayerId != PlayerId.Invalid;
        /// <summary>
        /// Unlike CardTradesEnabled, this does not check for a missing NPC, so use it only while an
        /// NPC is stored.
        /// </summary>
        public NPCType CurrentInteractingNPCType => npcControllerState.currentInteractingNPC.MyPiece.GetNPCType();
        public NPC CurrentInteractingNPC => npcControllerState.currentInteractingNPC;
        public PlayerId CurrentInteractingPlayerId => npcControllerState.currentInteractingPlayerId;
        public int CurrentInteractingPlayerPieceId => npcControllerState.currentInteractingPlayerPieceId;
        /// <summary>
        /// A stored piece id of -1 means no interacting piece; the network request methods send
        /// nothing in that case.
        /// </summary>
        public bool HasInteractingPlayerPieceId => npcControllerState.currentInteractingPlayerPieceId != -1;
        /// <summary>
        /// True only when an NPC is stored and the stored player is this client.
        /// </summary>
        public bool IsMyPieceInteractingWithNPC => CurrentInteractingNPC != null && CurrentInteractingPlayerId == PlayerHub.MyPlayerID;
        public NPCControllerState NPCControllerState => npcControllerState;

        /// <summary>
        /// Only LevelMerchant and Beggar NPCs take cards. With no NPC stored this returns false
        /// instead of failing, which lets StartInteraction choose the desktop input context safely.
        /// </summary>
        public bool CardTradesEnabled
        {
            get
            {
                if(npcControllerState.currentInteractingNPC == null)
                {
                    return false;
                }

                NPCType npcType = npcControllerState.currentInteractingNPC.MyPiece.GetNPCType();
                return npcType == NPCType.LevelMerchant || npcType == NPCType.Beggar;
            }
        }

        #region Startup
        
        public bool GetPlayerIsCurrentlyInteracting(PlayerId playerId) => npcControllerState.currentInteractingPlayerId == playerId;

        /// <summary>
        /// Hooks RefreshNPCInteractionButtons to the queue-emptied event, so buttons are recomputed
        /// after each batch of events has been applied. OnDestroy removes this handler.
        /// </summary>
        public override void Init()
        {
            gameContext.serializableEventQueue.serializableEventQueueEmptied += RefreshNPCInteractionButtons;

            //disable the interaction buttons initially, on the HUD if desktop, otherwise on the NPCs
            DisableNPCInteractionButtons();
        }

        public override void InternalSetup() { }

        #endregion

        /// <summary>
        /// Desktop has one HUD button, hidden here with BoardPieceId.None as its target. VR has one
        /// button per NPC, so each NPC's button is switched off.
        /// </summary>
        public void DisableNPCInteractionButtons()
        {
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                gameContext.nonVr.nonVrGameHud.SetNPCInteractionButtonActive(false, BoardPieceId.None);
            }
            else
            {
                foreach(NPC npc in gameContext.pieceAndTurnController.GetAllNPCs())
                {
                    npc.SetInteractionButtonActive(false);
                }
            }
        }

        /// <summary>
        /// Leaves the buttons untouched when there is no current piece (id -1), the piece cannot be
        /// found, it belongs to another player, or it cannot act this turn. Otherwise it recomputes
        /// them from the current piece's minimum grid tile.
        /// </summary>
        public void RefreshNPCInteractionButtons()
        {
            int currentPlayerPieceId = gameContext.pieceAndTurnController.CurrentPieceId;
            if(currentPlayerPieceId == -1)
            {
                return;
            }

            Piece currentPiece = gameContext.pieceAndTurnController.GetPiece(currentPlayerPieceId, PieceAndTurnController.SearchPiece.All);
            if(currentPiece == null ||
                !gameContext.pieceAndTurnController.PieceBelongsToMe(currentPlayerPieceId) ||
                currentPiece.CannotDoActionsThisTurn())
            {
                return;
            }

            NPC[] allNpcs = gameContext.pieceAndTurnController.GetAllNPCs();
            // A dead piece still gets past the checks above, so every button is turned off instead
            // of being left as it was.
            bool isDead = currentPiece.IsDead();
            var minTile = currentPiece.gridPos.min;

            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                //from the NPCs that are in range, display a button for the one with the shortest distance
                bool sellswordsInRange = false;
                // Stays None when the piece is dead or no NPC qualifies, so the HUD receives
                // (false, None).
                BoardPieceId closestNPCBoardPieceId = BoardPieceId.None;
                if (!isDead)
                {
                    int closestNPCDistance = int.MaxValue;
                    for (int i = 0; i < allNpcs.Length; i++)
                    {
                        NPC npc = allNpcs[i];
                        // The desktop path needs CanInteract as well as range; the VR branch below
                        // checks range alone.
                        if (npc.TileIsInInteractionRange(minTile) && npc.CanInteract)
                        {
                            sellswordsInRange = true;
                            var npcMinTile = npc.MyPiece.gridPos.min;
                            // Chessboard distance is the larger of the x and y gaps: (2,3) to
                            // (5,4) gives 3. Because the comparison is strict, the NPC earlier in
                            // the array wins a tie.
                            var npcDist = IntPoint2D.ChessboardDistance(minTile, npcMinTile);
                            if(npcDist < closestNPCDistance)
                            {
                                closestNPCDistance = npcDist;
                                closestNPCBoardPieceId = npc.MyPiece.boardPieceId;
                            }
                        }
                    }
                }

                gameContext.nonVr.nonVrGameHud.SetNPCInteractionButtonActive(sellswordsInRange, closestNPCBoardPieceId);
            }
            else
            {
                //for each npc, show the interaction button on it if in range
                for(int i = 0; i < allNpcs.Length; i++)
                {
                    NPC npc = allNpcs[i];
                    // In VR, each NPC's button is on exactly when the piece is alive and its
                    // minimum tile is in that NPC's range.
                    npc.SetInteractionButtonActive(!isDead && npc.TileIsInInteractionRange(minTile));
                }
            }
        }

        /// <summary>
        /// Records the interaction in the controller state and in the NPC's own state, then raises
        /// the start event. randomSeed is passed through unchanged so subscribers can seed their
        /// choices from it; the sellsword controller picks its text variant this way.
        /// </summary>
        public void StartInteraction(PlayerId currentInteractingPlayerId, int currentInteractingPlayerPieceId, NPC npc, int randomSeed)
        {
            npcControllerState.currentInteractingPlayerId = currentInteractingPlayerId;
            npcControllerState.currentInteractingPlayerPieceId = currentInteractingPlayerPieceId;
            npcControllerState.currentInteractingNPC = npc;
            npc.GetNPCState().playerInteractingId = currentInteractingPlayerId;

            // Clears existing tile highlights. OnEndInteraction later refreshes the NPC, move and
            // shockwave outlines.
            gameContext.tileHighlightController.ClearAllHighlights();

            //only queue players to enter the level if they are not interacting with an NPC
            gameContext.pieceAndTurnController.TurnQueueInteractingWithNPCs = true;

            // Only the interacting client hides its buttons; other clients keep theirs.
            if (PlayerHub.MyPlayerID == currentInteractingPlayerId)
            {
                DisableNPCInteractionButtons();
            }

            Piece interactingNpcPiece = npc.MyPiece;
            NPCInteractionCallbackData data = new NPCInteractionCallbackData(
                interactingNpcPiece.GetNPCType(),
                interactingNpcPiece,
                currentInteractingPlayerId,
                NPCControllerState.currentInteractingPlayerPieceId,
                randomSeed,
                AbilityKey.Invalid
            );
            // Every subscriber receives this, and each one checks the NPC type in the data and
            // ignores types it does not handle.
            npcInteractionStartCallback?.Invoke(data);

            // Applies only to the interacting player on desktop. OnEndInteraction puts the context
            // back to default while it is still an NPC context.
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform && CurrentInteractingPlayerId == PlayerHub.MyPlayerID)
            {
                //allow gameplay controls when interacting with NPC for desktop so you can still zoom and move the camera
                GameplayContextType context = (CardTradesEnabled) ? GameplayContextType.NPCCards :
                GameplayContextType.NPCBasic;
                SingleInstanceBehavior<NonVrInput>.Instance.GameplayContext.SetCurrentContext(context);
            }
        }

        /// <summary>
        /// Uses the same choice as the desktop button refresh (in range, CanInteract, smallest
        /// chessboard distance, earliest on a tie). It starts the interaction through the NPC's
        /// StartInteractionByClickingButton rather than calling StartInteraction directly.
        /// </summary>
        public void StartInteractionWithClosestNPC()
        {
            var closestMinTile = gameContext.pieceAndTurnController.GetPiece(gameContext.pieceAndTurnController.CurrentPieceId, PieceAndTurnController.SearchPiece.All).gridPos.min;
            var allNpcs = gameContext.pieceAndTurnController.GetAllNPCs();
            NPC closestNpc = null;
            int closestNPCDistance = int.MaxValue;
            for (int i = 0; i < allNpcs.Length; i++)
            {
                NPC npc = allNpcs[i];
                if (npc.TileIsInInteractionRange(closestMinTile) && npc.CanInteract)
                {
                    var npcMinTile = npc.MyPiece.gridPos.min;
                    var npcDist = IntPoint2D.ChessboardDistance(closestMinTile, npcMinTile);
                    if (npcDist < closestNPCDistance)
                    {
                        closestNPCDistance = npcDist;
                        closestNpc = npc;
                    }
                }
            }
            if (closestNpc != null)
            {
                closestNpc.StartInteractionByClickingButton();
            }
            else
            {
                // Throws when no NPC is both in range and interactable, including when there are
                // no NPCs at all.
                throw new Exception("Trying to start an interaction with the closest NPC when none can be found within range!");
            }
        }

        /// <summary>
        /// Order matters here. The NPC hook runs first (sellswords and villagers set CanInteract
        /// false there). The event data is then built from the stored state, and only after that
        /// does OnEndInteraction clear it.
        /// </summary>
        public void FinalizeInteraction(int randomSeed)
        {
            Piece interactingNpcPiece = npcControllerState.currentInteractingNPC.MyPiece;

            CurrentInteractingNPC.OnInteractionFinalized();

            NPCInteractionCallbackData data = new NPCInteractionCallbackData(
                interactingNpcPiece.GetNPCType(),
                interactingNpcPiece,
                npcControllerState.currentInteractingPlayerId,
                NPCControllerState.currentInteractingPlayerPieceId,
                randomSeed,
                AbilityKey.Invalid
            );
            npcInteractionFinalizeCallback?.Invoke(data);
            OnEndInteraction();
        }

        /// <summary>
        /// Same shape as FinalizeInteraction. The sellsword and villager cancel hooks only play
        /// audio, so the NPC stays interactable afterwards.
        /// </summary>
        public void CancelInteraction(int randomSeed)
        {
            Piece interactingNpcPiece = npcControllerState.currentInteractingNPC.MyPiece;

            CurrentInteractingNPC.OnInteractionCancelled();

            NPCInteractionCallbackData data = new NPCInteractionCallbackData(
                interactingNpcPiece.GetNPCType(),
                interactingNpcPiece,
                npcControllerState.currentInteractingPlayerId,
                NPCControllerState.currentInteractingPlayerPieceId,
                randomSeed,
                AbilityKey.Invalid
            );
            npcInteractionCancelCallback?.Invoke(data);
            OnEndInteraction();
        }

        /// <summary>
        /// Progress the interaction with the NPC without finalizing or cancelling it.
        /// </summary>
        /// <param name="tradedCard">the ability card that was traded between the player and NPC as part of the interaction else AbilityKey.Invalid if a trade did not occur</param>
        public void ProgressInteraction(int randomSeed, AbilityKey tradedCard)
        {
            // Unlike finalize and cancel, the stored state is left as it is, so the interaction
            // stays active after the event.
            Piece interactingNpcPiece = npcControllerState.currentInteractingNPC.MyPiece;
            NPCInteractionCallbackData data = new NPCInteractionCallbackData(
                interactingNpcPiece.GetNPCType(),
                interactingNpcPiece,
                npcControllerState.currentInteractingPlayerId,
                NPCControllerState.currentInteractingPlayerPieceId,
                randomSeed,
                tradedCard
            );
            npcInteractionProgressCallback?.Invoke(data);
        }

        /// <summary>
        /// When the player starts to move a card towards an NPC to possibly trade it
        /// </summary>
        public void OnCardTradeCardGrabbed(AbilityKey cardGrabbed)
        {
            // Like the two forwarders below, this only relays to subscribers and changes no
            // controller state.
            npcTradeCardGrabbed?.Invoke(cardGrabbed);
        }

        /// <summary>
        /// When the player drops the card that was about to be traded
        /// </summary>
        public void OnTradeCardReleased(AbilityKey cardDropped)
        {
            npcTradeCardReleased?.Invoke(cardDropped);
        }

        /// <summary>
        /// When the VR camera has been tilted over a specified threshold
        /// </summary>
        public void OnVRCameraTilted(float tiltDegrees)
        {
            vrCameraTilted?.Invoke(tiltDegrees);
        }

        // When the trading of cards has been completed
        public void OnTradeCompleted(AbilityKey tradedCard)
        {
            // The trade event carries only the NPC type and the card, not the player. It still
            // needs a stored NPC to read the type from.
            Piece interactingNpcPiece = npcControllerState.currentInteractingNPC.MyPiece;
            NPCInteractionTradeCallbackData data = new NPCInteractionTradeCallbackData(interactingNpcPiece.GetNPCType(), tradedCard);
            npcTradeCardCompleted?.Invoke(data);
        }

        /// <summary>
        /// Sends a request only when an interacting piece id is stored; otherwise nothing happens.
        /// The same guard applies to the finalize and progress requests below.
        /// </summary>
        public void NetworkNPCCancelInteractionEvent()
        {
            if (HasInteractingPlayerPieceId)
            {
                SerializableEvent e = SerializableEvent.CreateNPCCancelInteraction(CurrentInteractingPlayerPieceId);
                SerializableEventQueue.GetInstance().SendEventRequest(e);
            }
        }

        public void NetworkNPCFinalizeInteractionEvent()
        {
            if (HasInteractingPlayerPieceId)
            {
                SerializableEvent e = SerializableEvent.CreateNPCFinalizeInteraction(CurrentInteractingPlayerPieceId);
                SerializableEventQueue.GetInstance().SendEventRequest(e);
            }
        }

        public void NetworkNPCProgressInteractionEvent(AbilityKey tradedCard)
        {
            if (HasInteractingPlayerPieceId)
            {
                SerializableEvent e = SerializableEvent.CreateNPCProgressInteraction(CurrentInteractingPlayerPieceId, tradedCard);
                SerializableEventQueue.GetInstance().SendEventRequest(e);
            }
        }

        /// <summary>
        /// Merchants defer to the merchant trade controller's requested card, and beggars accept
        /// any card. Any other type throws, so call this only while CardTradesEnabled is true.
        /// </summary>
        public bool IsValidCardTrade(AbilityKey card)
        {
            switch (CurrentInteractingNPCType)
            {
                case NPCType.LevelMerchant:
                    return gameContext.merchantTradeController.IsRequestedCard(card);
                case NPCType.Beggar:
                    return true;
                default:
                    throw new Exception($"Attempted to check if a card is valid for trade for interacted NPC Type {CurrentInteractingNPCType} which are unable to trade cards.");
            }
        }

        #region NPC Interaction Logic

        /// <summary>
        /// Resets the shared interaction state and refreshes what it affected: the turn queue flag,
        /// highlight outlines and desktop input context.
        /// </summary>
        private void OnEndInteraction()
        {
            gameContext.pieceAndTurnController.TurnQueueInteractingWithNPCs = false;

            // The piece must be fetched before ClearState, because the stored piece id is lost
            // once the state is cleared.
            Piece currentPiece = gameContext.pieceAndTurnController.GetPiece(CurrentInteractingPlayerPieceId, PieceAndTurnController.SearchPiece.All);
            npcControllerState.ClearState();

            gameContext.tileHighlightController.UpdateNPCInteractOutline();
            gameContext.tileHighlightController.UpdatePlayerMoveOutline(currentPiece);
            gameContext.tileHighlightController.UpdateElvenKingShockwaveHighLight();

            // Restores the default input context only if input is still in an NPC context, undoing
            // what StartInteraction set on desktop.
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform && NonVrInput.InNPCContext)
            {
                SingleInstanceBehavior<NonVrInput>.Instance.GameplayContext.SetContextToDefault();
            }
        }

        #endregion

        #region Player Connection Logic

        /// <summary>
        /// Clears the state and notifies subscribers, which for sellswords resets their UI. The
        /// turn queue flag is left as it is here.
        /// </summary>
        public void OnLocalPlayerDisconnects()
        {
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                //this is necessary for when returning to the title screen from the pause menu with photon
                DisableNPCInteractionButtons();
            }
            npcControllerState.ClearState();
            localPlayerDisconnects?.Invoke();
        }

        /// <summary>
        /// State is cleared only when the disconnected player was the one interacting. The
        /// player-count event is raised in every case.
        /// </summary>
        public void OnOtherPlayerDisconnects(PlayerId disconnectedPlayerId)
        {
            if (GetPlayerIsCurrentlyInteracting(disconnectedPlayerId))
            {
                gameContext.pieceAndTurnController.TurnQueueInteractingWithNPCs = false;
                npcControllerState.ClearState();
                remoteInteractingPlayerDisconnects?.Invoke();
            }

            OnPlayerCountChanged();
        }

        public void OnPlayerCountChanged()
        {
            playerCountChanged?.Invoke();
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Reads three Int32 values in fixed order: player id, player piece id, NPC piece network
        /// id. A network id of -1 restores no NPC.
        /// </summary>
        public void DeserializeFrom(BinaryReader reader)
        {
            npcControllerState.currentInteractingPlayerId = new PlayerId(reader.ReadInt32());
            npcControllerState.currentInteractingPlayerPieceId = reader.ReadInt32();

            int networkID = reader.ReadInt32();
            npcControllerState.currentInteractingNPC = (networkID == -1) ?
                null : gameContext.pieceAndTurnController.GetPiece(networkID, PieceAndTurnController.SearchPiece.All).MyNPC;

            // Sets the turn queue flag back on for an active interaction, but never switches it
            // off here.
            if (InteractionActive)
            {
                gameContext.pieceAndTurnController.TurnQueueInteractingWithNPCs = true;
            }
        }

        /// <summary>
        /// Removes the handler added in Init, and skips this when the context or its queue is no
        /// longer present.
        /// </summary>
        private void OnDestroy()
        {
            if (gameContext?.serializableEventQueue != null)
            {
                gameContext.serializableEventQueue.serializableEventQueueEmptied -= RefreshNPCInteractionButtons;
            }
        }
        #endregion
    }
}
