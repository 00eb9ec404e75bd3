/*
 * Shows the merchant trade panel outside VR: the card the merchant asks for, each player's offered
 * card, and a portrait and color for each player. The offered-card slots form four fixed groups of
 * 1, 2, 3 and 4 slots, starting at indexes 0, 1, 3 and 6 (ten slots in all), and one group is
 * picked by the current number of players. Init must run first because it stores the game context
 * and the fade background that the other methods use. OnTradeInteractionStarted then chooses which
 * group is shown, moves the panel to the trader or non-trader layout and renders the cards. Hide
 * and TryClose end the interaction.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Cards;
using Boardgame.NonVR.Cards;

namespace Boardgame.NonVR.Ui
{
    public class NonVrMerchantTradeUI : MerchantTradeUIBase
    {
        /// <summary>
        /// Ten slots because the four player-count groups hold 1 + 2 + 3 + 4 entries, and every
        /// array below is indexed the same way.
        /// </summary>
        [SerializeField] public Transform[] cardSlotOfferedAnchor = new Transform[10];
        [SerializeField] private NonVRCardHandCard[] cardOffered = new NonVRCardHandCard[10];
        [SerializeField] private Card2DGUI[] cardsOfferedGUISortedByPlayerID = new Card2DGUI[10];

        /// <summary>
        /// The portrait and color images use the same ten-slot grouping as the offered cards.
        /// </summary>
        [SerializeField] private Image[] playerIcon = new Image[10];
        [SerializeField] private Image[] playerIconColor = new Image[10];

        GameContext gameContext;
        private Image fadeBG;
        [SerializeField] private RectTransform traderAnchor;
        [SerializeField] private RectTransform nonTraderAnchor;
        [SerializeField] private RectTransform root;

        [SerializeField] private NonVrButton exitButton;
        [SerializeField] private NonVrMerchantTradeCardSlot tradeCardSlot;
        [SerializeField] private Card2DGUI cardRequestedGUI;
        [SerializeField] private NonVRCardHandCard cardRequested;

        public override void Init(GameContext gameContext, Action cancelTrade)
        {
            this.gameContext = gameContext;
            // The fade background is the Image on this same GameObject, and only the trading
            // player sees it.
            fadeBG = gameObject.GetComponent<Image>();

            tradeCardSlot.Initialize();

            cardRequestedGUI.gameObject.SetActive(true);
            cardRequested.gameObject.SetActive(true);

            for (int i = 0; i < cardOffered.Length; i++) {
                cardOffered[i].gameObject.SetActive(false);
            }

            // Colors the icons of every group by player slot. For example, i = 2 gives a start of
            // 3, so entries 3, 4 and 5 get the colors for slots 0, 1 and 2.
            for (int i = 0; i < 4; i++) {
                int idx = -1;
                switch (i) {
                    case 0:
                        idx = 0;
                        break;
                    case 1:
                        idx = 1;
                        break;
                    case 2:
                        idx = 3;
                        break;
                    case 3:
                        idx = 6;
                        break;
                }

                for (int j = 0; j < i + 1; j++) {
                    playerIconColor[j + idx].color = CommonRegistry.Instance.colorConfigs.GetColorForPlayerSlot(j);
                }
            }
            
            // cancelTrade runs when the exit button is clicked and also when TryClose invokes the
            // same callback.
            exitButton.clickCallback += cancelTrade;

        }

        public override void OnTradeInteractionStarted(DataKeys.AbilityKey requestedCard, DataKeys.AbilityKey[] offeredCards, LevelMerchant merchant, PlayerId currentTradingPlayerId)
        {
            // Picks the visible group before the panel is shown, so the icons match the current
            // players.
            ArrangeOfferedCards();
            var isCurrentPlayer = PlayerHub.MyPlayerID == currentTradingPlayerId;

            fadeBG.enabled = isCurrentPlayer;

            exitButton.gameObject.SetActive(isCurrentPlayer);

            // Copies every layout property from one of two template rects. The trading player gets
            // the trader layout, the fade background and the exit button; the other players get
            // the non-trader layout without them.
            root.anchoredPosition = isCurrentPlayer ? traderAnchor.anchoredPosition : nonTraderAnchor.anchoredPosition;
            root.anchorMin = isCurrentPlayer ? traderAnchor.anchorMin : nonTraderAnchor.anchorMin;
            root.anchorMax = isCurrentPlayer ? traderAnchor.anchorMax : nonTraderAnchor.anchorMax;
            root.pivot = isCurrentPlayer ? traderAnchor.pivot : nonTraderAnchor.pivot;
            root.sizeDelta = isCurrentPlayer ? traderAnchor.sizeDelta : nonTraderAnchor.sizeDelta;
            root.localScale = isCurrentPlayer ? traderAnchor.localScale : nonTraderAnchor.localScale;

            gameObject.SetActive(true);

            // One model is shared by the trade slot and the requested-card display, so both show
            // the same ability.
            var model = CreateMockCardUIModel(requestedCard);

            tradeCardSlot.SetRequestedCard(model);
            cardRequestedGUI.RenderAsAbility(model);

            // Uses the same layout as Init with starts 0, 1, 3 and 6: slot j of each group shows
            // offered card j, so offeredCards needs at least four entries.
            for (int i = 0; i < 4; i++) {
                int idx = -1;
                switch (i) {
                    case 0:
                        idx = 0;
                        break;
                    case 1:
                        idx = 1;
                        break;
                    case 2:
                        idx = 3;
                        break;
                    case 3:
                        idx = 6;
                        break;
                }

                for (int j = 0; j < i + 1; j++) {
                    cardsOfferedGUISortedByPlayerID[j + idx].RenderAsAbility(CreateMockCardUIModel(offeredCards[j]));
                }
            }
        }

        public override void Hide(bool playAnimation = true)
        {
            gameObject.SetActive(false);
        }

        public override void OnHeldCardChanged(DataKeys.AbilityKey cardHeld)
        {
            bool isValidCard = gameContext.merchantTradeController.IsRequestedCard(cardHeld);
        }

        public override Transform GetCardTradeTransform()
        {
            return null;
        }

        public override void ArrangeOfferedCards()
        {
            // The player count picks the group: 1 → 0, 2 → 1, 3 → 3, 4 → 6. For example, with 3
            // players slots 3, 4 and 5 are active and all other slots are hidden. With no players,
            // startIdx stays -1 and every slot is hidden.
            var playerPieces = gameContext.pieceAndTurnController.GetPlayerPieces();
            var count = playerPieces.Count;

            var startIdx = -1;
            switch (count) {
                case 1:
                    startIdx = 0;
                    break;
                case 2:
                    startIdx = 1;
                    break;
                case 3:
                    startIdx = 3;
                    break;
                case 4:
                    startIdx = 6;
                    break;
            }

            for (int i = 0, hideAllUntil = cardOffered.Length; i < hideAllUntil; i++) {
                cardOffered[i].gameObject.SetActive(i>= startIdx && i < startIdx + count);
            }

            for (int i = 0; i < count; i++) {
                // Player i fills slot startIdx + i with its portrait.
                playerIcon[i+startIdx].sprite = GetPortrait(playerPieces[i].boardPieceId);
                // The color comes from both the player slot and the piece index found from the
                // piece's network ID. It replaces the slot-only color that Init set for the
                // visible group.
                gameContext.pieceAndTurnController.TryGetPlayerSlotFromPieceId(playerPieces[i].networkID, out var slot);
                gameContext.pieceAndTurnController.TryGetPlayerPieceIndexFromPieceId(playerPieces[i].networkID, out var index);
                playerIconColor[i+startIdx].color = CommonRegistry.Instance.colorConfigs.GetColorForPlayerSlot(slot, index);
            }
        }
        private Sprite GetPortrait(DataKeys.BoardPieceId boardPieceId)
        {
            return gameContext.commonRegistry.cosmeticsArtConfigRegistry.GetProfilePicture(boardPieceId);
        }
        /// <summary>
        /// Builds a display-only chest-card model that is not replenishable and not disabled, from
        /// the ability for the given key. It is used for both the requested card and the offered
        /// cards.
        /// </summary>
        private static CardUIModel CreateMockCardUIModel(DataKeys.AbilityKey abilityKey)
        {
            return new CardUIModel()
            {
                isReplenishable = false, 
                isReplenishing = false, 
                isDisabled = false, 
                ability = AbilityFactory.GetAbility(abilityKey), 
                cardCategory = CardCategory.ChestCard
            };
        }
        /// <summary>
        /// There is no camera tilt outside VR, so this does nothing.
        /// </summary>
        public override void OnVRCameraTilted(float tiltAngle)
        {
        }

        /// <summary>
        /// Closing works like pressing the exit button: every subscriber, including the cancelTrade
        /// from Init, runs. It reports success whether or not a callback is attached.
        /// </summary>
        public override bool TryClose()
        {
            exitButton.clickCallback?.Invoke();
            return true;
        }
    }
}
