/*
 * Drives trading with the level merchant on each client. At interaction start it takes the
 * merchant's stored request and four-card offer. If the merchant has none, it first generates them
 * from the callback's seed by rarity-weighted draws, then mirrors them into a MerchantTradeState
 * that the UI and DeserializeFrom read. Dropping the requested card finalizes the trade over the
 * network; the finalize callback consumes that card from the trader, and each client asks for the
 * offer card at its own pieces' index. Cancel, finalize and disconnects clear the mirrored state,
 * hide the UI and turn off card trading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Boardgame.BoardEntities;
using Utils;

namespace Boardgame {
    /// <summary>
    /// Per-session copy of the offer; SerializeTo writes the request and then four offer slots,
    /// matching the read order in MerchantTradeController.DeserializeFrom.
    /// </summary>
    public class MerchantTradeState : IGameStateSerializable {
        public DataKeys.AbilityKey currentRequest;
        public DataKeys.AbilityKey[] currentOffer;
        private const int maxPlayerCount = 4;

        public MerchantTradeState() {
            ClearState();
        }

        /// <summary>
        /// Assigns a new array rather than clearing in place, so an offer array shared with a
        /// merchant's state keeps its cards.
        /// </summary>
        public void ClearState() {
            currentRequest = DataKeys.AbilityKey.Invalid;
            currentOffer = new DataKeys.AbilityKey[] { DataKeys.AbilityKey.Invalid, DataKeys.AbilityKey.Invalid, DataKeys.AbilityKey.Invalid, DataKeys.AbilityKey.Invalid };
        }

        public void SerializeTo(GameStateBinaryWriter writer) {
            writer.Write((int) currentRequest);
            for (int i = 0; i < maxPlayerCount; i++) {
                writer.Write((int) currentOffer[i]);
            }
        }
    }

    public class MerchantTradeController : StartupBehaviour {
        private readonly MerchantTradeState merchantTradeState = new MerchantTradeState();

        private NPCController npcController = null;
        private MerchantTradeUIBase merchantTradeUI;
        private const int maxPlayerCount = 4;

        /// <summary>
        /// True only while an interaction runs with a level merchant.
        /// </summary>
        private bool TradeActive { get => npcController.InteractionActive && npcController.CurrentInteractingNPCType == NPCType.LevelMerchant; }

        public override void Init() {
            npcController = this.gameContext.npcController;

            npcController.npcInteractionStartCallback += OnNPCInteractionStartCallback;
            npcController.npcInteractionFinalizeCallback += OnNPCInteractionFinalizeCallback;
            npcController.npcInteractionCancelCallback += OnNPCInteractionCancelCallback;
            npcController.npcTradeCardGrabbed += OnCardGrabbed;
            npcController.npcTradeCardReleased += OnCardReleased;
            npcController.npcTradeCardCompleted += OnTradeComplete;
            npcController.vrCameraTilted += OnVRCameraTilted;
            npcController.localPlayerDisconnects += OnLocalPlayerDisconnects;
            npcController.remoteInteractingPlayerDisconnects += OnRemoteInteractingPlayerDisconnects;
            npcController.playerCountChanged += OnPlayerCountChanged;

            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform) {
                merchantTradeUI = gameContext.nonVr.nonVrGameHud.GetNonVrMerchantTradeUI();
            }else {
                merchantTradeUI = gameObject.AddComponent<MerchantTradeUI>();
            }

            // The UI gets only the network cancel action; finalizing is triggered from
            // OnTradeComplete.
            merchantTradeUI.Init(gameContext, npcController.NetworkNPCCancelInteractionEvent);
            merchantTradeUI.Hide(false);
        }

        public override void InternalSetup() { }

        private void OnNPCInteractionStartCallback(NPCInteractionCallbackData data) {
            if (data.interactingNPCType != NPCType.LevelMerchant)
                return;


            LevelMerchant merchant = data.interactingNPCPiece.GetLevelMerchant();
            LevelMerchantState state = (LevelMerchantState) merchant.GetNPCState();
            state.playerInteractingId = data.currentInteractingPlayerId;
            // A new trade is generated only while the merchant's request is still Invalid. Cancel
            // clears only this controller's copy, so a merchant keeps its generated trade.
            if (state.currentRequest == DataKeys.AbilityKey.Invalid) {
                // Both draws use the same randomSeed in separate generators, so every client with
                // that seed and the same card config gets the same request and offer.
                merchant.SetTradeOffer(GenerateRequestedCard(data.randomSeed), GenerateOfferedCards(data.randomSeed));
            }

            merchantTradeState.currentRequest = state.currentRequest;
            // Shares the merchant's offer array by reference rather than copying it.
            merchantTradeState.currentOffer = state.currentOffer;
            
            if (PlayerHub.MyPlayerID == data.currentInteractingPlayerId) {
                gameContext.cardHandController.EnableTradingCards(merchantTradeUI.GetCardTradeTransform());
            }

            MotherbrainAudio.OnLevelMerchantStartTrade(merchant.MyPiece.GameObject.transform);

            merchantTradeUI.OnTradeInteractionStarted(merchantTradeState.currentRequest, merchantTradeState.currentOffer, merchant, data.currentInteractingPlayerId);
        }

        private void OnNPCInteractionFinalizeCallback(NPCInteractionCallbackData data) {
            if (data.interactingNPCType != NPCType.LevelMerchant)
                return;

            // Throws if the trading piece is missing, since the card consumption below needs it.
            if (!gameContext.pieceAndTurnController.TryGetPiece(data.currentInteractingPlayerPieceId, out Piece tradingPiece, PieceAndTurnController.SearchPiece.All)) {
                throw new Exception("Failed to get trading piece from piece ID when finalizing merchant trade!");
            }

            //All clients will subtract the played card even if they aren't the one interacting
            tradingPiece.TryConsumeAbility(GetCurrentRequestedCard());

            //All clients hand out the reward cards, but clients whose pieces don't have the corresponding requested card ignore the event
            List<Piece> allPlayerPieces = gameContext.pieceAndTurnController.GetPlayerPieces();
            // Offer slot i goes to the player piece at index i, and only the client that owns that
            // piece sends its add-card event.
            for (int i = 0; i < allPlayerPieces.Count; ++i) {
                Piece playerPiece = allPlayerPieces[i];
                if (gameContext.pieceAndTurnController.PieceBelongsToMe(playerPiece.networkID)) {
                    //Give reward
                    gameContext.serializableEventQueue.SendEventRequest(SerializableEvents.SerializableEvent.CreateAddCardToPiece(GetMerchantTradeState().currentOffer[i], playerPiece.networkID, false, MotherTracker.Context.MerchantTrade));
                }
            }

            // Must come after the loop, because the loop reads currentOffer through
            // GetMerchantTradeState and ClearState resets it to Invalid.
            ClearTradeOffer();
        }

        private void OnNPCInteractionCancelCallback(NPCInteractionCallbackData data) {
            if (data.interactingNPCType != NPCType.LevelMerchant)
                return;

            ClearTradeOffer();
        }

        private void OnVRCameraTilted(float tiltAngle) {
            merchantTradeUI.OnVRCameraTilted(tiltAngle);
        }

        private void OnLocalPlayerDisconnects() {
            ClearTradeOffer();
        }

        private void OnRemoteInteractingPlayerDisconnects() {
            ClearTradeOffer();
        }

        private void ClearTradeOffer() {
            this.gameContext.cardHandController.DisableTradingCards();
            merchantTradeState.ClearState();
            merchantTradeUI.Hide(true);
        }

        /// <summary>
        /// False whenever no merchant interaction is active, whatever the card.
        /// </summary>
        public bool IsRequestedCard(DataKeys.AbilityKey abilityAttemptedToTrade) {
            return TradeActive && abilityAttemptedToTrade == merchantTradeState.currentRequest;
        }

        public DataKeys.AbilityKey GetCurrentRequestedCard() {
            return merchantTradeState.currentRequest;
        }

        public DataKeys.AbilityKey[] GetCurrentOfferedCards() {
            return merchantTradeState.currentOffer;
        }

        /// <summary>
        /// These check only the interacting NPC type, not whether an interaction is active.
        /// </summary>
        private void OnCardGrabbed(DataKeys.AbilityKey abilityKey) {
            if (npcController.CurrentInteractingNPCType != NPCType.LevelMerchant) return;
            merchantTradeUI.OnHeldCardChanged(abilityKey);
        }

        private void OnCardReleased(DataKeys.AbilityKey abilityKey) {
            if (npcController.CurrentInteractingNPCType != NPCType.LevelMerchant) return;
            merchantTradeUI.OnHeldCardChanged(DataKeys.AbilityKey.Invalid);
        }

        private void OnTradeComplete(NPCInteractionTradeCallbackData data) {
            if (data.interactingNPCType != NPCType.LevelMerchant)
                return;

            //We're always the interacting player here
            npcController.NetworkNPCFinalizeInteractionEvent();
        }

        public MerchantTradeState GetMerchantTradeState() { return merchantTradeState; }

        private void OnPlayerCountChanged() {
            // Rearranges the offered cards in the UI when the player count changes.
            merchantTradeUI.ArrangeOfferedCards();
        }

        /// <summary>
        /// Weighted draw without replacement. Each slot picks a random point from Range(0, total)
        /// and takes the card whose cumulative rarity span contains it, then removes that card and
        /// its weight. For example, with rarities A 1, B 3, C 6 (total 10) and point 2, A spans 0
        /// to 1 and B spans 1 to 4, so B is chosen and the total drops to 7 over A and C. A slot
        /// stays Invalid if no span contains the point.
        /// </summary>
        public DataKeys.AbilityKey[] GenerateOfferedCards(int randomSeed) {
            DataKeys.AbilityKey[] result = new DataKeys.AbilityKey[maxPlayerCount];

            IRnd iRnd = Rnd.Factory(randomSeed);
            // Works on a copy, so the removals below leave the config list intact.
            List<CardConfigData> offerCards = new List<CardConfigData>(gameContext.playerDataController.GetAllMerchantOfferCards());
            int totalRarityPoints = 0;
            foreach (CardConfigData cardConfig in offerCards) {
                totalRarityPoints += cardConfig.MerchantOfferRarity;
            }

            for (int i = 0; i < result.Length; ++i) {
                result[i] = DataKeys.AbilityKey.Invalid;

                //Can't put any of the same card key in each slot
                int randomRarityPoint = iRnd.Range(0, totalRarityPoints);
                int count = 0;
                for (int i2 = 0; i2 < offerCards.Count; ++i2) {
                    if (count <= randomRarityPoint && randomRarityPoint < count + offerCards[i2].MerchantOfferRarity) {
                        result[i] = offerCards[i2].Card;

                        totalRarityPoints -= offerCards[i2].MerchantOfferRarity;
                        offerCards.RemoveAt(i2);
                        break;
                    }

                    count += offerCards[i2].MerchantOfferRarity;
                }
            }

            return result;
        }

        /// <summary>
        /// Same cumulative-rarity pick as the offer, done once over the request cards with nothing
        /// removed; it returns Invalid if no span contains the point.
        /// </summary>
        public DataKeys.AbilityKey GenerateRequestedCard(int randomSeed) {
            DataKeys.AbilityKey result = DataKeys.AbilityKey.Invalid;

            IRnd iRnd = Rnd.Factory(randomSeed);
            CardConfigData[] requestCards = gameContext.playerDataController.GetAllMerchantRequestCards();
            int totalRarityPoints = 0;
            foreach (CardConfigData cardConfig in requestCards) {
                totalRarityPoints += cardConfig.MerchantRequestRarity;
            }

            int randomRarityPoint = iRnd.Range(0, totalRarityPoints);
            int count = 0;
            foreach (CardConfigData cardConfig in requestCards) {
                if (count <= randomRarityPoint && randomRarityPoint < count + cardConfig.MerchantRequestRarity) {
                    result = cardConfig.Card;
                    break;
                }

                count += cardConfig.MerchantRequestRarity;
            }

            return result;
        }


        /// <summary>
        /// Reads the request and four offer slots in SerializeTo's order, writing the offer into
        /// the existing array. It then rebuilds the UI if a merchant trade is active, or hides it
        /// otherwise.
        /// </summary>
        public void DeserializeFrom(BinaryReader reader) {
            merchantTradeState.currentRequest = (DataKeys.AbilityKey) reader.ReadInt32();
            for (int i = 0; i < maxPlayerCount; i++) {
                merchantTradeState.currentOffer[i] = (DataKeys.AbilityKey) reader.ReadInt32();
            }

            if (TradeActive) {
                merchantTradeUI.OnTradeInteractionStarted(merchantTradeState.currentRequest, merchantTradeState.currentOffer, (LevelMerchant) npcController.CurrentInteractingNPC, npcController.CurrentInteractingPlayerId);
            } else {
                merchantTradeUI.Hide(false);
            }
        }

        /// <summary>
        /// Removes every subscription made in Init.
        /// </summary>
        void OnDestroy() {
            if (npcController != null) {
                npcController.npcInteractionStartCallback -= OnNPCInteractionStartCallback;
                npcController.npcInteractionCancelCallback -= OnNPCInteractionCancelCallback;
                npcController.npcInteractionFinalizeCallback -= OnNPCInteractionFinalizeCallback;
                npcController.vrCameraTilted -= OnVRCameraTilted;
                npcController.localPlayerDisconnects -= OnLocalPlayerDisconnects;
                npcController.remoteInteractingPlayerDisconnects -= OnRemoteInteractingPlayerDisconnects;
                npcController.playerCountChanged -= OnPlayerCountChanged;
                npcController.npcTradeCardGrabbed -= OnCardGrabbed;
                npcController.npcTradeCardReleased -= OnCardReleased;
                npcController.npcTradeCardCompleted -= OnTradeComplete;
            }
        }
    }
}
