/*
 * Runs the beggar NPC's trade on each client. It listens to NPCController events. When a trade
 * progresses, it checks the offered card against two fixed exchange tables, consumes the card from
 * the trading piece, and has the client that owns the piece request the reward card through the
 * serializable event queue. Dialogue string IDs and voice lines come from variants rolled from the
 * seed in the callback data. The variant, card and outcome are kept in a BeggarInteractionState so
 * DeserializeFrom can rebuild the same UI, and finalize, cancel and disconnects clear that state,
 * hide the UI and turn off card trading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Utils;
using Boardgame.BoardEntities;

namespace Boardgame {
    using DataKeys;
    /// <summary>
    /// Handles only NPCType.Beggar interactions; every npcController callback here returns early
    /// for other NPC types.
    /// </summary>
    public class BeggarController : StartupBehaviour {
        /// <summary>
        /// Cards that a beggar still allowing a normal trade accepts, mapped to the card it gives
        /// back; for example, trading in a Bone returns DetectEnemies.
        /// </summary>
        private static readonly Dictionary<AbilityKey, AbilityKey> normalTrades = new Dictionary<AbilityKey, AbilityKey> {
            {AbilityKey.Teleportation, AbilityKey.SpawnJeweledScarab},
            {AbilityKey.RepeatingBallista, AbilityKey.RevealPath},
            {AbilityKey.StrengthPotion, AbilityKey.DamageResistPotion},
            {AbilityKey.OilLamp, AbilityKey.LuckPotion},
            {AbilityKey.WaterBottle, AbilityKey.SwiftnessPotion},
            {AbilityKey.Bone, AbilityKey.DetectEnemies}
        };

        /// <summary>
        /// Accepted only while the beggar allows a special trade; this table shares no key with
        /// normalTrades, so a traded card matches at most one table.
        /// </summary>
        private static readonly Dictionary<AbilityKey, AbilityKey> specialTrades = new Dictionary<AbilityKey, AbilityKey> {
            {AbilityKey.Rejuvenation, AbilityKey.RalmasRevenge}
        };

        //Trade to dialog part 1
        private static readonly Dictionary<AbilityKey, string> tradeReactions = new Dictionary<AbilityKey, string> {
            {AbilityKey.Teleportation, "Ui/levelBeggar/GetCardTeleport0"},
            {AbilityKey.RepeatingBallista, "Ui/levelBeggar/GetCardBallista0"},
            {AbilityKey.StrengthPotion, "Ui/levelBeggar/GetCardPoS0"},
            {AbilityKey.OilLamp, "Ui/levelBeggar/GetCardOilLamp0"},
            {AbilityKey.WaterBottle, "Ui/levelBeggar/GetCardWater0"},
            {AbilityKey.Bone, "Ui/levelBeggar/GetCardBone0"},
            {AbilityKey.Rejuvenation, "Ui/levelBeggar/GetCardRejuvenation0"}
        };

        //Trade to dialog part 2
        private static readonly Dictionary<AbilityKey, string> rewardReactions = new Dictionary<AbilityKey, string> {
            {AbilityKey.Teleportation, "Ui/levelBeggar/GiveCardScarab0"},
            {AbilityKey.RepeatingBallista, "Ui/levelBeggar/GiveCardRevealPath0"},
            {AbilityKey.StrengthPotion, "Ui/levelBeggar/GiveCardFightSpirit0"},
            {AbilityKey.OilLamp, "Ui/levelBeggar/GiveCardPoL0"},
            {AbilityKey.WaterBottle, "Ui/levelBeggar/GiveCardPoSpeed0"},
            {AbilityKey.Bone, "Ui/levelBeggar/GiveCardDetect0"},
            {AbilityKey.Rejuvenation, "Ui/levelBeggar/GiveCardBossFight0"}
        };

        /// <summary>
        /// Stays null until Init sets it, which is why OnDestroy unsubscribes only when it is set.
        /// </summary>
        private NPCController npcController = null;
        /// <summary>
        /// Either the non-VR HUD panel or a component added to this object, chosen in Init by
        /// platform.
        /// </summary>
        private BeggarInteractionUIBase interactionUI;
        /// <summary>
        /// Id of the pending delayed voice-line call, or -1 when none is scheduled; CancelTween
        /// cancels it and resets it to -1.
        /// </summary>
        private int voiceTweenId = -1;

        /// <summary>
        /// Holds the rolled text variants, traded card and outcome; DeserializeFrom refills it, and
        /// GetBeggarInteractionState hands out this same instance.
        /// </summary>
        private readonly BeggarInteractionState interactionState = new BeggarInteractionState();
        /// <summary>
        /// True only while the NPC controller reports an active interaction and the NPC involved is
        /// a beggar.
        /// </summary>
        private bool InteractionActive { get => npcController.InteractionActive && npcController.CurrentInteractingNPCType == NPCType.Beggar; }

        public override void Init() {
            npcController = this.gameContext.npcController;

            // Each of these subscriptions is removed again in OnDestroy.
            npcController.npcInteractionStartCallback += OnNPCInteractionStartCallback;
            npcController.npcInteractionFinalizeCallback += OnNPCInteractionFinalizeCallback;
            npcController.npcInteractionCancelCallback += OnNPCInteractionCancelCallback;
            npcController.npcInteractionProgressCallback += OnNPCInteractionProgressCallback;
            npcController.npcTradeCardCompleted += OnTradeResolved;
            npcController.vrCameraTilted += OnVRCameraTilted;
            npcController.localPlayerDisconnects += OnLocalPlayerDisconnects;
            npcController.remoteInteractingPlayerDisconnects += OnRemoteInteractingPlayerDisconnects;

            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform) {
                interactionUI = gameContext.nonVr.nonVrGameHud.GetNonVrBeggarInteractionUI();
            } else {
                interactionUI = gameObject.AddComponent<BeggarInteractionUI>();
            }

            // The UI receives the controller's network cancel and finalize actions to invoke;
            // local state is cleared by the matching callbacks below.
            interactionUI.Init(gameContext, npcController.NetworkNPCCancelInteractionEvent, npcController.NetworkNPCFinalizeInteractionEvent);
            // Starts hidden, passing false for playAnimation.
            interactionUI.Hide(false);
        }

        public override void InternalSetup() { }

        public BeggarInteractionState GetBeggarInteractionState() {
            return interactionState;
        }

        /// <summary>
        /// Shared teardown for finalize, cancel and both disconnect paths: it turns off trade-card
        /// dragging, resets the stored state and hides the UI with its default animation.
        /// </summary>
        private void ClearInteractionState() {
            this.gameContext.cardHandController.DisableTradingCards();
            interactionState.ClearState();
            interactionUI.Hide();
        }

        private void OnNPCInteractionStartCallback(NPCInteractionCallbackData data) {
            if (data.interactingNPCType != NPCType.Beggar)
                return;

            // The variant comes only from the seed in the callback data, so every client given
            // that seed gets the same one. Adding one makes it 1-based for string IDs, and the
            // audio calls subtract one to get a 0-based index.
            IRnd rnd = Rnd.Factory(data.randomSeed);
            interactionState.textVariant = rnd.Range(0, 3) + 1;

            Beggar beggar = data.interactingNPCPiece.GetBeggar();
            interactionUI.OnInteractionStarted(beggar, data.currentInteractingPlayerId, interactionState.textVariant);
            MotherbrainAudio.OnBeggarStartInteraction(beggar.MyPiece.GameObject.transform, interactionState.textVariant - 1);

            // Only the interacting player's hand gets draggable trade cards, aimed at the UI's
            // trade slot.
            if (PlayerHub.MyPlayerID == data.currentInteractingPlayerId) {
                gameContext.cardHandController.EnableTradingCards(interactionUI.GetCardTradeTransform());
            }
        }

        private void OnNPCInteractionFinalizeCallback(NPCInteractionCallbackData data) {
            if (data.interactingNPCType != NPCType.Beggar)
                return;

            // Stops a pending follow-up voice line before the UI is torn down.
            CancelTween();
            ClearInteractionState();
        }

        private void OnNPCInteractionCancelCallback(NPCInteractionCallbackData data) {
            if (data.interactingNPCType != NPCType.Beggar)
                return;

            ClearInteractionState();
        }

        private void OnNPCInteractionProgressCallback(NPCInteractionCallbackData data) {
            if (data.interactingNPCType != NPCType.Beggar)
                return;

            // The cast relies on the beggar-type check above having passed.
            Beggar interactingBeggar = (Beggar) npcController.CurrentInteractingNPC;
            // A card counts only if the beggar still allows that kind of trade and the card is in
            // the matching table; for example, Rejuvenation offered to a beggar whose special
            // trade is unavailable is refused even though it is a known card.
            bool normalTrade = interactingBeggar.CanDoNormalTrade && normalTrades.ContainsKey(data.tradedCard);
            bool specialTrade = interactingBeggar.CanDoSpecialTrade && specialTrades.ContainsKey(data.tradedCard);
            bool tradeAccepted = normalTrade || specialTrade;

            // Recorded for DeserializeFrom, which rebuilds the progressed UI from these three
            // fields plus the text variants.
            interactionState.hasProgressedInteraction = true;
            interactionState.currentTradedCard = data.tradedCard;
            interactionState.tradeAccepted = tradeAccepted;

            if (tradeAccepted) {
                // Every client that runs this consumes the traded card from the interacting piece,
                // so the piece must be found; otherwise this throws.
                if (!gameContext.pieceAndTurnController.TryGetPiece(data.currentInteractingPlayerPieceId, out Piece tradingPiece, PieceAndTurnController.SearchPiece.All)) {
                    throw new Exception("Failed to get trading piece from piece ID when finalizing beggar trade!");
                }

                tradingPiece.TryConsumeAbility(data.tradedCard);
                // Only the client that owns the piece requests the reward, so the add-card event
                // comes from that client alone.
                if (gameContext.pieceAndTurnController.PieceBelongsToMe(data.currentInteractingPlayerPieceId)) {
                    Piece currentPlayerPiece = gameContext.pieceAndTurnController.GetPiece(data.currentInteractingPlayerPieceId, PieceAndTurnController.SearchPiece.All);
                    var reward = specialTrade ? specialTrades[data.tradedCard] : normalTrades[data.tradedCard];
                    gameContext.serializableEventQueue.SendEventRequest(SerializableEvents.SerializableEvent.CreateAddCardToPiece(reward, currentPlayerPiece.networkID, false, MotherTracker.Context.BeggarTrade));
                }

                // Reports to the beggar which kind of trade was completed.
                if (specialTrade) {
                    interactingBeggar.OnSpecialTradeCompleted();
                } else {
                    interactingBeggar.OnNormalTradeCompleted();
                }
            }

            // A new generator from the same seed rerolls textVariant and then draws
            // textVariantAdditionalText second; swapping the two draws would change which variant
            // each one gets.
            IRnd rnd = Rnd.Factory(data.randomSeed);
            interactionState.textVariant = rnd.Range(0, 3) + 1;
            interactionState.textVariantAdditionalText = rnd.Range(0, 3) + 1;
            // For example, an accepted Teleportation with textVariant 2 and additional variant 3
            // yields the IDs GetCardTeleport02 and GiveCardScarab03.
            string[] stringIDtext = GetResponseToTrade(data.tradedCard, tradeAccepted, interactionState.textVariant, interactionState.textVariantAdditionalText);

            // The reward shown comes from GetTradeReward, which reads only the tables, so a
            // refused known card still passes its table reward and an unlisted card passes
            // AbilityKey.Invalid.
            interactionUI.OnInteractionProgress(data.currentInteractingPlayerId, GetTradeReward(data.tradedCard), stringIDtext, tradeAccepted);

            if (tradeAccepted) {
                // If the first voice line returns true with a delay, the follow-up line is
                // scheduled 0.1 s after that delay; its id is kept so finalize or a disconnect can
                // cancel it.
                if (MotherbrainAudio.OnBeggarTradeAccepted(interactingBeggar.MyPiece.GameObject.transform, data.tradedCard, interactionState.textVariant - 1, out float delay)) {
                    //Play the voice line with some delay
                    voiceTweenId = LeanTween.delayedCall(delay + 0.1f, () => {
                        MotherbrainAudio.OnBeggarTradeAcceptedContinued(interactingBeggar.MyPiece.GameObject.transform, data.tradedCard, interactionState.textVariantAdditionalText - 1);
                    }).id;
                }
            } else {
                //The player tried to trade an invalid card for this beggar
                if (specialTrades.ContainsKey(data.tradedCard)) { //The card was a special tade, but they can't trade for it
                    MotherbrainAudio.OnBeggarInvalidTradeInteractionNoSpecialTrades(interactingBeggar.MyPiece.GameObject.transform, interactionState.textVariant - 1);
                } else if (normalTrades.ContainsKey(data.tradedCard)) { //The card was a normal trade, but they can't trade for it
                    MotherbrainAudio.OnBeggarInvalidTradeInteractionNoNormalTrades(interactingBeggar.MyPiece.GameObject.transform, interactionState.textVariant - 1);
                } else { //The card attempted was invalid in every way
                    MotherbrainAudio.OnBeggarInvalidTradeInteraction(interactingBeggar.MyPiece.GameObject.transform, interactionState.textVariant - 1);
                }
            }
        }

        /// <summary>
        /// Builds dialogue string IDs by appending a 1-based variant to a base ID. An accepted
        /// trade gives two lines, the beggar taking the card and then giving the reward; a refusal
        /// gives one line, chosen by whether the card is a special, normal or unlisted trade card.
        /// Accepted cards are always keys of one of the trade tables, so both reaction lookups find
        /// an entry.
        /// </summary>
        private string[] GetResponseToTrade(AbilityKey tradedCard, bool tradeAccepted, int textVariant, int textVariantAdditionalText) {
            if (tradeAccepted)
                return new string[] { tradeReactions[tradedCard] + textVariant, rewardReactions[tradedCard] + textVariantAdditionalText };
            else if (specialTrades.ContainsKey(tradedCard))
                return new string[] { "Ui/levelBeggar/RefuseSpecialTrade0" + textVariant };
            else if (normalTrades.ContainsKey(tradedCard))
                return new string[] { "Ui/levelBeggar/RefuseNormalTrade0" + textVariant };
            else
                return new string[] { "Ui/levelBeggar/RefuseCardOverall0" + textVariant };
        }
        
        /// <summary>
        /// Turns a completed card drop on the beggar into a networked progress event; the trade
        /// itself is resolved in OnNPCInteractionProgressCallback.
        /// </summary>
        private void OnTradeResolved(NPCInteractionTradeCallbackData data) {
            if (data.interactingNPCType != NPCType.Beggar)
                return;

            npcController.NetworkNPCProgressInteractionEvent(data.tradedCard);
        }

        private void OnVRCameraTilted(float angle) {
            interactionUI.OnVRCameraTilted(angle);
        }

        /// <summary>
        /// Both disconnect paths clear the state and cancel any pending voice line, with no
        /// NPC-type check.
        /// </summary>
        private void OnLocalPlayerDisconnects() {
            ClearInteractionState();
            CancelTween();
        }

        private void OnRemoteInteractingPlayerDisconnects() {
            ClearInteractionState();
            CancelTween();
        }

        /// <summary>
        /// Reads two booleans and then three 32-bit ints in this fixed order, so whatever writes
        /// this state must use the same order. The UI is then rebuilt with the stored variant. If a
        /// card was already traded, it is shown progressed, with the response strings regenerated
        /// from the stored card, outcome and variants.
        /// </summary>
        public void DeserializeFrom(BinaryReader reader) {
            interactionState.hasProgressedInteraction = reader.ReadBoolean();
            interactionState.tradeAccepted = reader.ReadBoolean();
            interactionState.currentTradedCard = (AbilityKey) reader.ReadInt32();
            interactionState.textVariant = reader.ReadInt32();
            interactionState.textVariantAdditionalText = reader.ReadInt32();

            if (InteractionActive) {
                Beggar beggar = (Beggar) npcController.CurrentInteractingNPC;
                interactionUI.OnInteractionStarted(beggar, npcController.CurrentInteractingPlayerId, interactionState.textVariant);

                if (interactionState.hasProgressedInteraction) {
                    interactionUI.OnInteractionProgress(npcController.CurrentInteractingPlayerId, GetTradeReward(interactionState.currentTradedCard), GetResponseToTrade(interactionState.currentTradedCard, interactionState.tradeAccepted, interactionState.textVariant, interactionState.textVariantAdditionalText), interactionState.tradeAccepted);
                }
            } else {
                // No beggar interaction is running, so the UI is hidden without animation.
                interactionUI.Hide(false);
            }
        }

        /// <summary>
        /// Checks normal trades first, then special trades; a card in neither table maps to
        /// AbilityKey.Invalid.
        /// </summary>
        private AbilityKey GetTradeReward(AbilityKey cardToTrade) {
            if (normalTrades.ContainsKey(cardToTrade))
                return normalTrades[cardToTrade];
            else if (specialTrades.ContainsKey(cardToTrade))
                return specialTrades[cardToTrade];
            else
                return AbilityKey.Invalid;
        }

        private void CancelTween() {
            if (voiceTweenId != -1) {
                LeanTween.cancel(voiceTweenId);
                voiceTweenId = -1;
            }
        }

        /// <summary>
        /// Mirrors every subscription made in Init and cancels any pending voice line.
        /// </summary>
        void OnDestroy() {
            if (npcController != null) {
                npcController.npcInteractionStartCallback -= OnNPCInteractionStartCallback;
                npcController.npcInteractionCancelCallback -= OnNPCInteractionCancelCallback;
                npcController.npcInteractionFinalizeCallback -= OnNPCInteractionFinalizeCallback;
                npcController.npcInteractionProgressCallback -= OnNPCInteractionProgressCallback;
                npcController.vrCameraTilted -= OnVRCameraTilted;
                npcController.localPlayerDisconnects -= OnLocalPlayerDisconnects;
                npcController.remoteInteractingPlayerDisconnects -= OnRemoteInteractingPlayerDisconnects;
                npcController.npcTradeCardCompleted -= OnTradeResolved;
            }

            CancelTween();
        }
    }
}
