/*
 * Screen-space view of a trade with the beggar, driven through the BeggarInteractionUIBase
 * overrides. Init wires the exit and confirm buttons to the cancel and finalize actions it is
 * given. OnInteractionStarted lays the panel out and shows controls depending on whether the local
 * player is the one trading. OnInteractionProgress then replaces the dialogue and, once the trade
 * is accepted, shows the reward as an ability card. TryAccept and TryClose let input code press
 * the confirm or exit button without a pointer.
 */
using Boardgame.Audio;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Cards;
using Boardgame.Networking;
using DG.Tweening;
using Fidelity.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.NonVR.Ui
{
    public class NonVrBeggarInteractionUI : BeggarInteractionUIBase
    {
        [SerializeField] private RectTransform traderAnchor = null;
        [SerializeField] private RectTransform nonTraderAnchor = null;

        [SerializeField] private RectTransform root = null;
        [SerializeField] private LocalizedText dialogue = null;
        [SerializeField] private GameObject requestCorner = null;
        
        [SerializeField] NonVrButton exitButton = null;
        [SerializeField] NonVrButton confirmButton = null;

        [SerializeField] private GameObject receievedCardGO = null;
        [SerializeField] private Card2DGUI receivedCardGUI = null;
        private Image fadeBG;

        public override void Init(GameContext gameContext, System.Action cancelInteraction, System.Action finalizeInteraction) 
        {
            // The dim background is the Image on this same object; Init must run before
            // OnInteractionStarted, which reads it.
            fadeBG = gameObject.GetComponent<Image>();
            
            // Callbacks are added with +=, so each Init call adds another subscriber and a click
            // then runs every one of them.
            exitButton.clickCallback += cancelInteraction;
            confirmButton.clickCallback += finalizeInteraction;
            
            receievedCardGO.SetActive(false);
        }
        
        public override void OnInteractionStarted(Beggar beggar, PlayerId currentTradingPlayerId, int textVariant)
        {
            // Only the trading player gets the dim background, exit button and request corner;
            // other players see just the dialogue in the non-trader layout.
            bool isTrader = PlayerHub.MyPlayerID == currentTradingPlayerId;

            // The key is built by appending textVariant, e.g. variant 2 gives
            // "Ui/levelBeggar/TradeInfo02".
            dialogue.ShowString("Ui/levelBeggar/TradeInfo0" + textVariant);
            fadeBG.enabled = isTrader;
            // Copies position, anchors, pivot, size and scale from the chosen placeholder rect, so
            // the panel takes the full layout authored for that role.
            root.anchoredPosition = isTrader ? traderAnchor.anchoredPosition : nonTraderAnchor.anchoredPosition;
            root.anchorMin = isTrader ?  traderAnchor.anchorMin : nonTraderAnchor.anchorMin;
            root.anchorMax = isTrader ?  traderAnchor.anchorMax : nonTraderAnchor.anchorMax;
            root.pivot = isTrader ?  traderAnchor.pivot : nonTraderAnchor.pivot;
            root.sizeDelta = isTrader ?  traderAnchor.sizeDelta : nonTraderAnchor.sizeDelta;
            root.localScale = isTrader ?  traderAnchor.localScale : nonTraderAnchor.localScale;
            
            
            gameObject.SetActive(true);
            exitButton.gameObject.SetActive(isTrader);
            requestCorner.SetActive(isTrader);
            // Confirm and the reward card stay hidden until OnInteractionProgress reports an
            // accepted trade.
            confirmButton.gameObject.SetActive(false);
            receievedCardGO.SetActive(false);

            // The confirm highlight is on only when the current input is a gamepad.
            SetAcceptButtonHighlight(NonVrInput.IsGamepad);
        }

        public override void Hide(bool playAnimation = true)
        {
            gameObject.SetActive(false);
        }
        
        public override void OnInteractionProgress(PlayerId currentTradingPlayerId, DataKeys.AbilityKey reward, string[] stringID, bool tradeAccepted)
        {
            bool showRequest = PlayerHub.MyPlayerID == currentTradingPlayerId;

            // The trader is offered exit only until the trade is accepted; after that, confirm
            // takes its place.
            exitButton.gameObject.SetActive(showRequest && !tradeAccepted);

            // Confirm is shown for every input; with a gamepad the accept goes through
            // TryAccept and the highlight set in OnInteractionStarted.
            bool showConfirm = showRequest && tradeAccepted;

            confirmButton.gameObject.SetActive(showConfirm);
            requestCorner.SetActive(!tradeAccepted && showRequest);
            string dialogueText = string.Empty;
            // Joins the localized lines with newlines, e.g. ids for "A" and "B" give "A\nB"; an
            // empty array leaves the text empty.
            for (var i = 0; i < stringID.Length; i++)
            {
                if (i > 0)
                {
                    dialogueText += "\n" + Locale.Instance.GetString(stringID[i]);
                }
                else
                {
                    dialogueText = Locale.Instance.GetString(stringID[i]);
                }
            }
            
            dialogue.ShowRawText(dialogueText);
            
            if (tradeAccepted)
            {
                // Wraps the reward ability as a non-replenishable chest card so Card2DGUI can
                // render it like any ability card.
                CardUIModel cardUIModel = new CardUIModel
                {
                    isReplenishable = false,
                    isReplenishing = false,
                    isDisabled = false,
                    ability = AbilityFactory.GetAbility(reward),
                    cardCategory = CardCategory.ChestCard
                };
                
                receivedCardGUI.RenderAsAbility(cardUIModel);
            }

            receievedCardGO.SetActive(tradeAccepted);
        }
        
        public override Transform GetCardTradeTransform()
        {
            return null; //no 3d card to move.
        }

        /// <summary>
        /// Camera tilt has no effect on this flat screen view.
        /// </summary>
        public override void OnVRCameraTilted(float tiltAngle)
        {
        }
        
        #region UI

        /// <summary>
        /// Presses confirm only when it is active, but returns true either way, so the input counts
        /// as handled even before the trade is accepted.
        /// </summary>
        public override bool TryAccept()
        {
            if (confirmButton.isActiveAndEnabled)
            {
                confirmButton.clickCallback?.Invoke();
            }

            return true;
        }

        /// <summary>
        /// Invokes the exit callback whether or not the exit button is shown, including after
        /// acceptance when it is hidden.
        /// </summary>
        public override bool TryClose()
        {
            exitButton.clickCallback?.Invoke();
            
            return true;
        }

        /// <summary>
        /// Drives the confirm button's Animator "Selected" bool directly.
        /// </summary>
        public override void SetAcceptButtonHighlight(bool isHighlighted)
        {
            confirmButton.animator.SetBool("Selected", isHighlighted);
        }
        
        #endregion
    }
}
