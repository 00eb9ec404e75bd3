/*
 * The non-VR card shop screen. It lays out the buyable cards in a grid and the player's hand as a
 * centred row, and each frame it works out which card is under the pointer. The hovered card is
 * raised or scaled, and a close-up copy slides in and out through a small state machine that
 * queues requests arriving mid-animation instead of overlapping them. The overrides are driven
 * from CardShopViewBase. Show stores the info provider that UpdateCustomerItems later needs.
 * RearrangeCustomerCards computes the hand bounds that the hover test reads. Helpers let gamepad
 * navigation query the grid by column and row.
 */
using System;
using System.Collections.Generic;
using Boardgame.BoardEntities;
using static Boardgame.BoardEntities.Inventory;
using Boardgame.BoardPiece;
using Boardgame.NonVR.DemoVersion;
using Boardgame.NonVR.Save;
using Boardgame.NonVR.Ui;
using Boardgame.Networking;
using Fidelity;
using Fidelity.VectorExtensions;
using Prototyping;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.NonVR.CardShop
{
    /// <summary>
    /// Hover and close-up state is held in fields and changed only by the hover setters and the
    /// tween callbacks. Those setters do nothing until Show sets isShowing.
    /// </summary>
    public class NonVrCardShopView : CardShopViewBase
    {
        [Header("Controllers")]
        [SerializeField] public NonVrSaveViewController saveViewController;
        [SerializeField] public NonVrAnimatedQueryDialogController leaveGameDialogController;

        [Header("General")]
        [SerializeField] private GameObject cardShopElements;
        [SerializeField] private NonVrPlayerPortrait activePortrait;
        [SerializeField] private TMP_Text activeHeroName;
        [SerializeField] private GameObject waitingForOtherPlayersMessage;
        [SerializeField] public DefaultSelection popupDefaultSelector;
        [SerializeField] public ShowOnlyInGamepadMode shopControlPrompt;

        [Header("Buttons")]
        [SerializeField] public NonVrButton showLeaveGameDialogButton;
        [SerializeField] public NonVrButton showSaveViewButton;
        [SerializeField] public NonVrButton showDemoCompleteViewButton;
        [SerializeField] public NonVrButton readyToExitButton;
        [SerializeField] public SelectPlayerPieceButton previousPieceSelectButton;
        [SerializeField] public SelectPlayerPieceButton nextPieceSelectButton;

        [Header("Cards")]
        [SerializeField] private NonVrCardShopCustomerCard closeUpCard;
        /// <summary>
        /// Cell size is used both for the buy grid and for spacing cards in the hand.
        /// </summary>
        [SerializeField] private Vector2 cardSlotSize;
        /// <summary>
        /// Horizontal gap between the outermost hand card edge and each piece-select button.
        /// </summary>
        [SerializeField] private float cardPieceButtonOffset;
        [SerializeField] private GridLayoutGroup buyCardGrid;
        /// <summary>
        /// Fixed pool of shop slots. Slots beyond the number of entries are deactivated, not
        /// destroyed.
        /// </summary>
        [SerializeField] private NonVrCardShopCardSlot[] buyCardSlots;
        /// <summary>
        /// Instantiated on demand by EnsureCustomerCards. The hand pool grows but is never shrunk.
        /// </summary>
        [SerializeField] private GameObject customerCardPrefab;
        [SerializeField] private RectTransform customerCardsContainerRectTransform;
        [SerializeField] private NonVrGoldView customerGoldView;

        [Header("Tween Settings")]
        [SerializeField] private LeanTweenType sellCardInTweenType = LeanTweenType.linear;
        [SerializeField] private float sellCardInTweenDuration = 1f;
        [SerializeField] private LeanTweenType sellCardOutTweenType = LeanTweenType.linear;
        [SerializeField] private float sellCardOutTweenDuration = 1f;
        /// <summary>
        /// The close-up pairs set the time of the close-up card's slide in and slide out.
        /// </summary>
        [SerializeField] private LeanTweenType closeUpCardInTweenType = LeanTweenType.linear;
        [SerializeField] private float closeUpCardInTweenDuration = 1f;
        [SerializeField] private LeanTweenType closeUpCardOutTweenType = LeanTweenType.linear;
        [SerializeField] private float closeUpCardOutTweenDuration = 1f;

        [Header("Coin Effects")]
        [SerializeField] private ParticleSystem coinParticles;
        /// <summary>
        /// Detached from this hierarchy at initialisation and kept across scene loads. Its active
        /// state follows this view's enable state.
        /// </summary>
        [SerializeField] private GameObject coinParticlesSetupParent;
        [SerializeField] private GameObject coinParticlesImage;

        [Header("Demo")]
        [SerializeField] private GameObject demoCompleteInfoText;
        [SerializeField] private NonVrDemoCompleteView demoCompleteView;

        private GameStateMachine gameStateMachine;
        private INetworkController networkController;

        private ICardShopInfoProvider cardShopInfoProvider;

        /// <summary>
        /// Pooled hand cards. Only the first CardsInHand entries are populated; the rest are
        /// inactive.
        /// </summary>
        private List<NonVrCardShopCustomerCard> customerCards = new List<NonVrCardShopCustomerCard>();
        /// <summary>
        /// Bounds of the populated hand cards in this view's local space.
        /// GetCustomerCardIndexAtPosition rejects points outside it, and it is zero when the hand
        /// is empty.
        /// </summary>
        private Rect customerCardsRect;
        private NonVrCardShopCardSlot hoveredBuyableCardSlot;
        /// <summary>
        /// -1 means no hand card is hovered.
        /// </summary>
        private int hoveredCustomerCardIndex = -1;
        /// <summary>
        /// Grid dimensions are set in Show and used by the coordinate lookups for gamepad
        /// navigation.
        /// </summary>
        private int shopCardsColumns = 1;
        private int shopCardsRows = 1;
        private bool isCardsInHandMax;

        /// <summary>
        /// Lazy, so the close-up card's resting local position is read on its first animation
        /// rather than when the object is created.
        /// </summary>
        private Lazy<CloseUpCardConfig> closeUpCardConfig;
        /// <summary>
        /// The default value is CardNotShown with no requested or pending card. Show resets it to
        /// this.
        /// </summary>
        private CloseUpCardState closeUpCardState;

        private CosmeticsArtConfig cosmeticsArtConfig;
        private bool isShowing;
        /// <summary>
        /// Number of populated hand cards. It bounds GetHandCardAtIndex.
        /// </summary>
        private int cardsInHandCount;

        public NonVrPlayerPartyView NonVrPlayerPartyView => (NonVrPlayerPartyView) playerPartyView;

        public bool IsLeaveDialogOpen => leaveGameDialogController.IsDialogVisible;

        public bool IsSaveDialogOpen => saveViewController.isActiveAndEnabled;

        public int ShopCardsColumns => shopCardsColumns;

        public int ShopCardsRows => shopCardsRows;

        public int CardsInHand => cardsInHandCount;

        public bool DoesCardHandHaveSpace => !isCardsInHandMax;

        public bool InGamepadMode { get; set; }

        /// <summary>
        /// Button index reported by the leave dialog that means the player confirmed leaving.
        /// </summary>
        private const int LeaveGameDialogConfirmButtonIndex = 0;

        /// <summary>
        /// Must run before Show, which reads networkController to decide which buttons the host and
        /// clients see.
        /// </summary>
        public override void InjectContext(GameContext gameContext)
        {
            gameStateMachine = gameContext.gameStateMachine;
            networkController = gameContext.networkController;


            cosmeticsArtConfig = CommonRegistry.Instance.cosmeticsArtConfigRegistry;

            // The save view depends on the save manager, the state machine and the piece
            // controller, all taken from the same context.
            saveViewController.Initialize(gameContext.saveGameManagerHolder, gameContext.gameStateMachine, gameContext.pieceAndTurnController);

            NonVrPlayerPartyView.Initialize(gameContext);
        }

        /// <summary>
        /// Captures the close-up configuration lazily and sets the view to its idle look: ready
        /// button hidden, every player unchecked, demo text and button hidden. It then wires the
        /// leave and save buttons.
        /// </summary>
        protected override void SubclassAwake()
        {
            closeUpCardConfig = new Lazy<CloseUpCardConfig>(GetCloseUpCardConfig, false);
            SetReadyButtonVisible(false);
            SetAllPlayersAsShopping();
            demoCompleteInfoText.SetActive(false);
            showDemoCompleteViewButton.gameObject.SetActive(false);

            showLeaveGameDialogButton.clickCallback = OnShowLeaveGameDialogButtonClicked;
            showSaveViewButton.clickCallback = OnShowSaveViewButtonClicked;
        }

        /// <summary>
        /// While the save view, leave dialog or demo-complete view is open, the pointer is treated
        /// as being at the screen origin, so cards stop reacting to the real mouse. Buy slots win
        /// over hand cards. In gamepad mode the hit test still runs, but its result is discarded so
        /// gamepad selection is not overridden.
        /// </summary>
        private void Update()
        {
            var mousePosition = !saveViewController.IsSaveViewVisible && !leaveGameDialogController.IsDialogVisible && !demoCompleteView.IsVisible
                ? NonVrInput.MousePosition
                : Vector3.zero;
            var hoveredBuyableSlot = GetBuyableCardSlotAtPosition(mousePosition);
            var hoveredCustomerCardIndex = hoveredBuyableSlot == null
                ? GetCustomerCardIndexAtPosition(mousePosition)
                : -1;

            // The hovered buy slot becomes the close-up target. Otherwise the hovered hand card
            // does, and null hides the close-up.
            var targetCard = hoveredBuyableSlot != null
                ? (ICardShopCardSlot) hoveredBuyableSlot
                : hoveredCustomerCardIndex != -1
                    ? customerCards[hoveredCustomerCardIndex]
                    : null;
            
            if (!InGamepadMode)
            {
                SetHoveredBuyableCardSlot(hoveredBuyableSlot);
                SetHoveredCustomerCardIndex(hoveredCustomerCardIndex);
                SetCloseUpCard(targetCard);
            }
        }

        /// <summary>
        /// Returns the first slot in array order whose area contains the point, or null when none
        /// does.
        /// </summary>
        private NonVrCardShopCardSlot GetBuyableCardSlotAtPosition(Vector3 screenPosition)
        {
            var count = buyCardSlots.Length;
            for (var i = 0; i < count; i++)
            {
                var cardSlot = buyCardSlots[i];
                if (cardSlot.ContainsScreenPoint(screenPosition, null))
                {
                    return cardSlot;
                }
            }

            return null;
        }

        /// <summary>
        /// Only the horizontal distance matters once the point is inside the hand bounds. For
        /// example, with the pointer at x 500 and active cards at 420, 480 and 540, the distances
        /// are 80, 20 and 40, so index 1 wins. On equal distances the earlier index is kept.
        /// Returns -1 when the point is outside customerCardsRect or the conversion fails.
        /// </summary>
        private int GetCustomerCardIndexAtPosition(Vector3 screenPosition)
        {
            var canvasCamera = RG.ActiveCamera;
            var hoveredCardIndex = -1;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                transform as RectTransform,
                screenPosition.WithZ(canvasCamera.nearClipPlane),
                null,
                out var localPositionInContainer) && customerCardsRect.Contains(localPositionInContainer))
            {
                var closestDistance = float.MaxValue;
                var count = customerCards.Count;
                for (var i = 0; i < count; i++)
                {
                    var customerCard = customerCards[i];
                    // Populated cards come first in the pool, so the first inactive card marks the
                    // end of the hand.
                    if(!customerCard.isActiveAndEnabled)
                    {
                        //if this one is inactive, then we've found the end of the list of cards in the hand.
                        break;
                    }
                    var distance = Mathf.Abs(customerCard.transform.position.x - screenPosition.x);
                    if (distance < closestDistance)
                    {
                        hoveredCardIndex = i;
                        closestDistance = distance;
                    }
                }
            }

            return hoveredCardIndex;
        }

        /// <summary>
        /// The resting position is wherever the close-up card sits in the layout. The hidden
        /// position is 180 local units to its left.
        /// </summary>
        private CloseUpCardConfig GetCloseUpCardConfig()
        {
            var targetPosition = closeUpCard.transform.localPosition;
            var hideOffset = new Vector3(-180, 0, 0);
            return new CloseUpCardConfig(targetPosition, hideOffset);
        }

        private void OnShowLeaveGameDialogButtonClicked()
        {
            leaveGameDialogController.ShowDialog(LeaveGameDialogResultHandler);
        }

        /// <summary>
        /// Any button other than confirm simply closes the dialog with no further action.
        /// </summary>
        private void LeaveGameDialogResultHandler(int clickedButtonIndex, NonVrButton clickedButton)
        {
            if (clickedButtonIndex != LeaveGameDialogConfirmButtonIndex) return;
            LeaveGame();
        }

        private void OnShowSaveViewButtonClicked()
        {
            saveViewController.ShowSaveView();
        }

        private void OnShowDemoCompleteViewButtonClicked()
        {
        }

        private void OnDemoCompleteLeaveGameButtonClicked()
        {
        }

        /// <summary>
        /// Subscribes before requesting the loading screen so that leaving the room waits until the
        /// loading screen has finished appearing.
        /// </summary>
        private void LeaveGame()
        {
            GlobalCanvasSystem.GetCanvasData(NonVrCanvasId.Loading).showAnimationComplete += OnShowedNonVRLoadingScreen;
            GlobalCanvasSystem.SetLoadingState(false);
        }

        private void OnShowedNonVRLoadingScreen()
        {
            // Unsubscribes first so later showings of the loading screen do not leave the room
            // again.
            GlobalCanvasSystem.GetCanvasData(NonVrCanvasId.Loading).showAnimationComplete -= OnShowedNonVRLoadingScreen;

            gameStateMachine.LeaveRoom(true);
        }

        /// <summary>
        /// Slide endpoints for the close-up card: targetPosition is where it rests, and
        /// targetPosition plus hideOffset is where it hides.
        /// </summary>
        private readonly struct CloseUpCardConfig
        {
            public readonly Vector3 targetPosition;
            public readonly Vector3 hideOffset;

            public CloseUpCardConfig(Vector3 targetPosition, Vector3 hideOffset)
            {
                this.targetPosition = targetPosition;
                this.hideOffset = hideOffset;
            }
        }

        /// <summary>
        /// The cycle runs NotShown to AnimatingIn to Shown to AnimatingOut and back to NotShown.
        /// Alternatively, AnimatingOut can go straight to AnimatingIn when another card is pending.
        /// </summary>
        private enum CardAnimationState
        {
            CardNotShown,
            CardAnimatingIn,
            CardShown,
            CardAnimatingOut
        }

        /// <summary>
        /// lastRequestedCard filters out repeated requests. pendingCard is the card that should be
        /// showing once the current animation ends, and null means none.
        /// </summary>
        private struct CloseUpCardState
        {
            public CardAnimationState animationState;
            public ICardShopCardSlot lastRequestedCard;
            public ICardShopCardSlot pendingCard;
        }

        /// <summary>
        /// Example: showing nothing, a request for A slides A in. If B is requested during that
        /// slide, B becomes pending. When A's slide ends, pending is not A, so A slides out and the
        /// out-completion slides B in. If A is then requested again before the slide ends, pending
        /// is A again and A simply stays shown. A null request while shown slides out to NotShown.
        /// </summary>
        public void SetCloseUpCard(ICardShopCardSlot cardSlot)
        {
            if (cardSlot == closeUpCardState.lastRequestedCard) return;
            closeUpCardState.lastRequestedCard = cardSlot;

            switch (closeUpCardState.animationState)
            {
                case CardAnimationState.CardNotShown:
                    if (cardSlot != null)
                    {
                        AnimateInCloseUpCard(cardSlot);
                    }
                    break;
                case CardAnimationState.CardAnimatingIn:
                    closeUpCardState.pendingCard = cardSlot;
                    break;
                case CardAnimationState.CardShown:
                    closeUpCardState.pendingCard = cardSlot;
                    AnimateOutCloseUpCard();
                    break;
                case CardAnimationState.CardAnimatingOut:
                    closeUpCardState.pendingCard = cardSlot;
                    break;
                default:
                    // The enum has only four states, so this is reached only with a value cast
                    // from outside it.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Records the card as pending so the completion callback can tell whether another request
        /// arrived meanwhile. The card's content is set on tween start, so the close-up only
        /// becomes active when the slide actually begins.
        /// </summary>
        private void AnimateInCloseUpCard(ICardShopCardSlot cardSlot)
        {
            var closeUpConfig = closeUpCardConfig.Value;

            var toPosition = closeUpConfig.targetPosition;
            var fromPosition = toPosition + closeUpConfig.hideOffset;

            var closeUpCardTransform = closeUpCard.transform;

            closeUpCardState.pendingCard = cardSlot;
            closeUpCardState.animationState = CardAnimationState.CardAnimatingIn;
            LeanTween.value(closeUpCard.gameObject, 0f, 1f, closeUpCardInTweenDuration)
                     .setEase(closeUpCardInTweenType)
                     .setOnStart(() =>
                     {
                         closeUpCard.SetActive(true);
                         closeUpCard.SetCardAbility(cardSlot.CardAbilityKey, cardShopInfoProvider);
                     })
                     .setOnUpdate((t) => {
                         // LerpUnclamped allows eases that overshoot 0 to 1 to move past the
                         // resting position.
                         closeUpCardTransform.localPosition = Vector3.LerpUnclamped(fromPosition, toPosition, t);
                     })
                     .setOnComplete(() =>
                     {
                         // A different pending card, including null, means the request changed
                         // mid-slide, so the card leaves immediately instead of settling.
                         if (closeUpCardState.pendingCard != cardSlot)
                         {
                             AnimateOutCloseUpCard();
                         }
                         else
                         {
                             closeUpCardState.animationState = CardAnimationState.CardShown;
                         }
                     });
        }

        /// <summary>
        /// Slides from the resting position to the hidden one. The completion callback either stops
        /// at NotShown or chains straight into the pending card's slide-in.
        /// </summary>
        private void AnimateOutCloseUpCard()
        {
            var closeUpConfig = closeUpCardConfig.Value;
            
            var fromPosition = closeUpConfig.targetPosition;
            var toPosition = fromPosition + closeUpConfig.hideOffset;
            var closeUpCardTransform = closeUpCard.transform;
            
            closeUpCardState.animationState = CardAnimationState.CardAnimatingOut;

            LeanTween.value(closeUpCard.gameObject, 0f, 1f, closeUpCardOutTweenDuration)
                     .setEase(closeUpCardOutTweenType)
                     .setOnUpdate((t) =>
                     {
                         closeUpCardTransform.localPosition = Vector3.LerpUnclamped(fromPosition, toPosition, t);
                     })
                     .setOnComplete(() =>
                     {
                         // Read before clearing, because AnimateInCloseUpCard sets pendingCard
                         // again for the next card.
                         var pendingCard = closeUpCardState.pendingCard;
                         closeUpCard.SetActive(false);
                         closeUpCardState.pendingCard = null;
                         if (pendingCard == null)
                         {
                             closeUpCardState.animationState = CardAnimationState.CardNotShown;
                         }
                         else
                         {
                             AnimateInCloseUpCard(pendingCard);
                         }
                     });
        }

        /// <summary>
        /// Does nothing while the shop is hidden or when the slot is already hovered. The previous
        /// slot loses its button and highlight and scales back to 1. The new slot scales to 1.1 and
        /// shows its buy button only when the card is available and the hand has room. The hovered
        /// slot also becomes the UI's current selection so the gamepad and pointer stay in step.
        /// </summary>
        public void SetHoveredBuyableCardSlot(NonVrCardShopCardSlot value)
        {
            if (!isShowing) return;
            if (value == hoveredBuyableCardSlot) return;

            if (hoveredBuyableCardSlot != null)
            {
                hoveredBuyableCardSlot.SetButtonVisible(false);
                hoveredBuyableCardSlot.SetButtonHighlightState(false);
                AnimateShopCardScale(hoveredBuyableCardSlot, 1f).setTime(sellCardInTweenDuration).setEase(sellCardInTweenType);
            }

            if (value != null)
            {
                var cardAffordable = value.IsCardAvailableToPlayer && DoesCardHandHaveSpace;
                value.SetButtonVisible(cardAffordable);
                const float ShopCardHoverScale = 1.1f;
                AnimateShopCardScale(value, ShopCardHoverScale).setTime(sellCardInTweenDuration).setEase(sellCardInTweenType);
            }

            hoveredBuyableCardSlot = value;
            if (hoveredBuyableCardSlot != null)
            {
                NonVrUiUtils.SetCurrentSelectedObject(hoveredBuyableCardSlot.gameObject);
            }
            else
            {
                NonVrUiUtils.ClearCurrentSelectedObject();
            }
        }

        /// <summary>
        /// Cancels any running tween on the card, with completion callbacks still invoked, before
        /// starting the scale tween. Depth stays at 1. The one-second duration is only a default
        /// that callers replace through setTime.
        /// </summary>
        private static LTDescr AnimateShopCardScale(NonVrCardShopCardSlot shopCard, float scaleFactor)
        {
            var cardGameObject = shopCard.gameObject;
            var cardTransform = cardGameObject.transform;
            var scale = new Vector3(scaleFactor, scaleFactor, 1f);
            LeanTween.cancel(cardGameObject, true);
            const float tweenDuration = 1;
            var tween = LeanTween.scale(cardGameObject, scale, tweenDuration);

            return tween;
        }

        /// <summary>
        /// value must be -1 or a valid index into customerCards. With forceShow the same index is
        /// raised again, for example to restore the highlight. When nothing was hovered, depth is
        /// reordered at once. Otherwise the old card lowers first and the reorder runs when that
        /// lowering completes.
        /// </summary>
        public void SetHoveredCustomerCardIndex(int value, bool forceShow = false)
        {
            if (!isShowing) return;
            if (value == hoveredCustomerCardIndex && !forceShow) return;

            if (hoveredCustomerCardIndex == -1)
            {
                FixCustomerCardDepthOrdering(customerCards, value);
            }
            else
            {
                AnimateCustomerCardLower(customerCards,
                    hoveredCustomerCardIndex,
                    value).setTime(sellCardOutTweenDuration).setEase(sellCardOutTweenType);
                var handCard = GetHandCardAtIndex(hoveredCustomerCardIndex);
                if (handCard != null)
                {
                    handCard.SetButtonHighlightState(false);
                }
            }

            if (value != -1)
            {
                var customerCard = customerCards[value];

                const float raisedDistance = 20f;
                const float raisedScaleFactor = 1.25f;
                AnimateCustomerCardRaise(customerCard,
                    raisedDistance,
                    raisedScaleFactor).setTime(sellCardInTweenDuration).setEase(sellCardInTweenType).addOnComplete(() =>
                {
                    // The highlight appears only in gamepad mode, after the raise finishes.
                    customerCard.SetButtonHighlightState(InGamepadMode);
                });

                if (customerCard != null)
                {
                    NonVrUiUtils.SetCurrentSelectedObject(customerCard.gameObject);
                }
                else
                {
                    NonVrUiUtils.ClearCurrentSelectedObject();
                }
            }

            // Stored last so the lowering branch above still sees the previously hovered index.
            hoveredCustomerCardIndex = value;
        }

        /// <summary>
        /// Sets the card's local y to raisedDistance outright rather than adding it, and keeps its
        /// x. The card moves to last sibling when the tween starts so it draws over its neighbours.
        /// Its button appears only once the raise completes.
        /// </summary>
        private static LTDescr AnimateCustomerCardRaise(NonVrCardShopCustomerCard customerCard,
            float raisedDistance,
            float raisedScaleFactor)
        {
            var cardGameObject = customerCard.gameObject;
            var customerCardTransform = cardGameObject.transform;
            var localScaledPose = customerCardTransform.GetLocalScaledPose();
            localScaledPose.position = localScaledPose.position.WithY(raisedDistance);
            localScaledPose.scale = new Vector3(raisedScaleFactor, raisedScaleFactor, 1f);
            LeanTween.cancel(cardGameObject, true);
            return LeanTweenUtils.TweenLocalScaledPose(cardGameObject, localScaledPose, 1f, LeanTweenType.linear)
                                 .addOnStart(() =>
                                 {
                                     customerCardTransform.SetAsLastSibling();
                                 })
                                 .addOnComplete(() =>
                                 {
                                     customerCard.SetButtonVisible(true);
                                 });
        }

        /// <summary>
        /// Returns the card to y 0 and unit scale and hides its button at once. Depth reordering
        /// waits for completion so the card stays on top while it drops.
        /// </summary>
        private static LTDescr AnimateCustomerCardLower(IReadOnlyList<NonVrCardShopCustomerCard> customerCards,
            int loweredCardIndex,
            int nextRaisedCardIndex)
        {
            var loweredCard = customerCards[loweredCardIndex];
            var cardGameObject = loweredCard.gameObject;
            var customerCardTransform = cardGameObject.transform;
            var localScaledPose = customerCardTransform.GetLocalScaledPose();
            localScaledPose.position = localScaledPose.position.WithY(0f);
            localScaledPose.scale = Vector3.one;
            LeanTween.cancel(cardGameObject, true);
            loweredCard.SetButtonVisible(false);
            return LeanTweenUtils.TweenLocalScaledPose(cardGameObject, localScaledPose, 1f, LeanTweenType.linear)
                                 .addOnComplete(() =>
                                 {
                                     FixCustomerCardDepthOrdering(customerCards, nextRaisedCardIndex);
                                 });
        }

        /// <summary>
        /// Walking from the last index to the first and moving each card to the front leaves them
        /// in index order, with later cards drawn over earlier ones. The raised card is skipped and
        /// so ends up after them all. Example with cards 0 to 3 and raised index 2: the order
        /// becomes 0, 1, 3, 2, so card 2 is drawn on top. With -1, every card is reordered to 0, 1,
        /// 2, 3.
        /// </summary>
        private static void FixCustomerCardDepthOrdering(IReadOnlyList<NonVrCardShopCustomerCard> customerCards, int nextRaisedCardIndex)
        {
            for (var i = customerCards.Count - 1; i >= 0; i--)
            {
                if (i != nextRaisedCardIndex)
                {
                    customerCards[i].transform.SetAsFirstSibling();
                }
            }
        }
        
        public void ForceChangeCustomerCardDepthOrdering(int frontCardIndex)
        {
            FixCustomerCardDepthOrdering(customerCards, frontCardIndex);
        }

        /// <summary>
        /// Card slots start hidden for a new adventure until something calls
        /// SetCardSlotsVisibility(true).
        /// </summary>
        public override void PrepareCardShopForAdventure(CardShopConfiguration cardShopConfiguration)
        {
            base.PrepareCardShopForAdventure(cardShopConfiguration);

            SetCardSlotsVisibility(false);
        }

        /// <summary>
        /// Refused with a warning while character selection is still the active canvas state. The
        /// leave button is offered only to clients and the save button only to the host. Hover and
        /// close-up state are reset so stale references from a previous visit are not reused.
        /// Example: 7 cards at 3 per row gives ceil(2.33) = 3 rows.
        /// </summary>
        protected override void Show(CardShopEntry[] buyableCards, ICardShopInfoProvider cardShopInfoProvider, CardShopConfiguration cardShopConfiguration, int buyableCardsPerRow)
        {
            if (GlobalCanvasSystem.CurrentState == NonVrCanvasState.CharacterSelection)
            {
                RG.LogWarn(GetType().Name, "Shop can't be open while character selection view is still active in 2d");
                return;
            }

            this.cardShopInfoProvider = cardShopInfoProvider;
            GlobalCanvasSystem.SetState(NonVrCanvasState.Shop);
            cardShopElements.SetActive(true);

            demoCompleteView.IsVisible = false;
            leaveGameDialogController.ResetToHidden();
            showLeaveGameDialogButton.gameObject.SetActive(!networkController.IsMasterClient);
            showSaveViewButton.gameObject.SetActive(networkController.IsMasterClient);
            readyToExitButton.gameObject.SetActive(true);
            waitingForOtherPlayersMessage.SetActive(false);
            hoveredBuyableCardSlot = null;
            hoveredCustomerCardIndex = -1;
            closeUpCardState = default;

            shopCardsColumns = buyableCardsPerRow;
            shopCardsRows = Mathf.CeilToInt((float) buyableCards.Length / buyableCardsPerRow);

            PopulateCardGrid(buyCardGrid, buyCardSlots, cardSlotSize, buyableCardsPerRow, buyableCards, cardShopInfoProvider);
            // Set last, so the hover setters ignore input until the grid is populated.
            isShowing = true;
        }

        /// <summary>
        /// Moves the coin image onto the bought slot before playing the particles there.
        /// SetReadyButtonEnabled(true) deactivates the image again.
        /// </summary>
        public override void TriggerCardBuyVFX(CardShopCardSlotBase cardSlot)
        {
            coinParticlesImage.transform.position = cardSlot.transform.position;
            coinParticlesImage.SetActive(true);
            coinParticles.Play();
        }

        public override void SetCardBuyButtonClickedCallback(Action<CardShopCardSlotBase> onCardBuyButtonClicked)
        {
            for (int i = 0, count = buyCardSlots.Length; i < count; ++i)
            {
                var slot = buyCardSlots[i];
                slot.SetButtonClickedCallback(onCardBuyButtonClicked);
            }
        }

        public override void SetCardSellButtonClickedCallback(Action<ICardShopCardSlot> onCardSellButtonClicked)
        {
            foreach (var customerCard in customerCards)
            {
                customerCard.SetButtonClickedCallback(onCardSellButtonClicked);
            }
        }

        /// <summary>
        /// Builds one entry per inventory item at the same index, priced at its sell value.
        /// Replenishable items are marked unavailable.
        /// </summary>
        private static CardShopEntry[] GetSellableCards(IReadOnlyList<Item> inventoryItems,
            ICardShopInfoProvider cardShopInfoProvider)
        {
            var itemCount = inventoryItems.Count;
            var cards = new CardShopEntry[itemCount];
            for (var i = 0; i < itemCount; i++)
            {
                var item = inventoryItems[i];
                var ability = item.abilityKey;
                cards[i] = new CardShopEntry()
                {
                    card = ability,
                    cost = cardShopInfoProvider.GetCardSellValue(ability),
                    isAvailable = !item.IsReplenishable
                };
            }

            return cards;
        }

        /// <summary>
        /// Spreads the cells so a full row spans the grid's width. Example: a grid 900 wide with
        /// four 200-wide cells leaves 100, split over 3 gaps, which gives a spacing of about 33.3.
        /// </summary>
        private static void PopulateCardGrid(GridLayoutGroup cardGrid, IReadOnlyList<NonVrCardShopCardSlot> cardSlots, 
            Vector2 cardSlotSize, int cardsPerRow, CardShopEntry[] entries, ICardShopInfoProvider cardInfoProvider)
        {
            float cardGridWidth = cardGrid.transform.AsRectTransform().rect.width;
            float totalSlotWidth = cardSlotSize.x * cardsPerRow;
            float newSpacingWidth = (cardGridWidth - totalSlotWidth) / (cardsPerRow - 1);
            cardGrid.cellSize = cardSlotSize;
            cardGrid.spacing = cardGrid.spacing.WithX(newSpacingWidth);

            PopulateCardSlots(cardSlots, entries, cardInfoProvider, false);
        }

        /// <summary>
        /// Assigns each slot its index, then handles three cases. A slot with no entry is
        /// deactivated. A shop slot whose index is in the purchased set stays active but hidden and
        /// unpopulated, which keeps the grid positions stable. Otherwise the slot is filled and
        /// shown with its button hidden. The purchased check applies only to shop slots, never to
        /// the hand.
        /// </summary>
        private static void PopulateCardSlots(IReadOnlyList<ICardShopCardSlot> cardSlots, CardShopEntry[] entries, ICardShopInfoProvider cardInfoProvider, bool isCardHand)
        {
            var currentPurchasedCards = cardInfoProvider.GetCurrentPurchasedCards();
            var slotCount = cardSlots.Count;
            var numEntries = entries.Length;
            for (int slotIndex = 0; slotIndex < slotCount; slotIndex++)
            {
                var cardSlot = cardSlots[slotIndex];
                cardSlot.Index = slotIndex;

                var hasValidEntry = slotIndex < numEntries;
                var isCardConsumed = !isCardHand && currentPurchasedCards.Contains(slotIndex);

                if (!hasValidEntry)
                {
                    cardSlot.SetActive(false);
                    cardSlot.SetPopulated(false);
                }
                else if (isCardConsumed)
                {
                    cardSlot.SetPopulated(false);
                    cardSlot.SetCardVisible(false);
                }
                else
                {
                    ref var currentEntry = ref entries[slotIndex];
                    cardSlot.SetActive(true);
                    cardSlot.SetCardAbility(currentEntry.card, cardInfoProvider);
                    cardSlot.SetCardAvailableToPlayer(IsCardAvailableToPlayer(currentEntry.isAvailable));
                    cardSlot.SetCardPrice(currentEntry.cost);
                    cardSlot.SetCardConsumed(false);
                    cardSlot.SetCardVisible(true);
                    cardSlot.SetButtonVisible(false);
                    cardSlot.SetPopulated(true);
                }
            }
        }

        private static bool IsCardAvailableToPlayer(bool isAvailable) => isAvailable;

        /// <summary>
        /// Slots are stored row-major. Example: with 4 columns, column 2 and row 1 give index 6. A
        /// coordinate counts only if the slot there is displayed, so bought or empty positions are
        /// skipped.
        /// </summary>
        public bool TryGetShopSlotAtCoordinate(int column, int row, out NonVrCardShopCardSlot slot)
        {
            if (column >= 0 && column < ShopCardsColumns && row >= 0 && row < shopCardsRows)
            {
                int index = column + row * ShopCardsColumns;
                if (index >= 0 && index < buyCardSlots.Length)
                {
                    var candidateSlot = buyCardSlots[index];
                    if (candidateSlot.IsDisplayed)
                    {
                        slot = candidateSlot;
                        return true;
                    }
                }
            }

            slot = null;
            return false;
        }

        /// <summary>
        /// Checks the columns strictly beyond startColumn in the given direction. A direction of 0
        /// finds nothing. On failure nextColumn is left at startColumn.
        /// </summary>
        public bool TryGetNextValidShopColumn(int startColumn, int row, int checkDirection, out int nextColumn)
        {
            if (checkDirection != 0)
            {
                for (int column = startColumn + checkDirection; column >= 0 && column < ShopCardsColumns; column += checkDirection)
                {
                    if (TryGetShopSlotAtCoordinate(column, row, out var nextSlot))
                    {
                        nextColumn = column;
                        return true;
                    }
                }
            }

            nextColumn = startColumn;
            return false;
        }

        /// <summary>
        /// Starting at -1 makes column 0 the first column checked.
        /// </summary>
        public bool TryGetFirstValidShopColumn(int row, out int firstValidColumn)
        {
            if (TryGetNextValidShopColumn(-1, row, 1, out var nextColumn))
            {
                firstValidColumn = nextColumn;
                return true;
            }

            firstValidColumn = -1;
            return false;
        }

        /// <summary>
        /// Starting one past the last column makes the last column the first one checked.
        /// </summary>
        public bool TryGetLastValidShopColumn(int row, out int lastValidColumn)
        {
            if (TryGetNextValidShopColumn(ShopCardsColumns, row, -1, out var nextColumn))
            {
                lastValidColumn = nextColumn;
                return true;
            }

            lastValidColumn = -1;
            return false;
        }

        /// <summary>
        /// Checks startColumn, then alternates one step in firstCheckDirection and one step against
        /// it, widening each round. Example: start 2 with 5 columns checks 2, 3, 1, 4, 0. At equal
        /// distance the firstCheckDirection side wins. A direction of 0 is treated as 1.
        /// </summary>
        public bool TryGetNearestValidShopColumn(int startColumn, int row, int firstCheckDirection, out int nearestColumn)
        {
            if (firstCheckDirection == 0)
            {
                firstCheckDirection = 1;
            }

            int maxColumnSearchCount = Mathf.Max(startColumn + 1, ShopCardsColumns - startColumn);
            for (int i = 0; i < maxColumnSearchCount; i++)
            {
                int nextRightColumn = startColumn + i * firstCheckDirection;
                if (TryGetShopSlotAtCoordinate(nextRightColumn, row, out var nextRightSlot))
                {
                    nearestColumn = nextRightColumn;
                    return true;
                }

                int nextLeftColumn = startColumn - i * firstCheckDirection;
                if (i != 0 && TryGetShopSlotAtCoordinate(nextLeftColumn, row, out var nextLeftSlot))
                {
                    nearestColumn = nextLeftColumn;
                    return true;
                }
            }

            nearestColumn = startColumn;
            return false;
        }

        /// <summary>
        /// True when at least one shop slot is displayed, that is, not bought and within the
        /// entries.
        /// </summary>
        public bool AreAnyShopCardsAvailable()
        {
            for (int i = 0, count = buyCardSlots.Length; i < count; i++)
            {
                var cardSlot = buyCardSlots[i];
                if (cardSlot.IsDisplayed)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Resets the player checkmarks so the next visit starts with everyone shopping.
        /// </summary>
        public override void Hide()
        {
            readyToExitButton.gameObject.SetActive(false);
            isShowing = false;
            SetAllPlayersAsShopping();
            // Passing false here mirrors LeaveGame: the loading screen is shown without hints.
            GlobalCanvasSystem.SetLoadingState(false);
        }

        /// <summary>
        /// Every shop slot and the close-up card are initialised and left inactive until Show
        /// populates them.
        /// </summary>
        protected override void InitializeCardSlots()
        {
            for (int i = 0, count = buyCardSlots.Length; i < count; ++i)
            {
                var slot = buyCardSlots[i];
                slot.Initialize();
                slot.SetActive(false);
            }

            closeUpCard.Initialize();
            closeUpCard.SetActive(false);

            SetupCoinsAnimationParent();
        }

        /// <summary>
        /// DontDestroyOnLoad applies to root objects, hence the detach first. Scale is reset to one
        /// after the world-position-preserving detach. Once detached the parent is null, so this
        /// runs only once.
        /// </summary>
        private void SetupCoinsAnimationParent()
        {
            if (coinParticlesSetupParent.transform.parent != null)
            {
                coinParticlesSetupParent.transform.SetParent(null, true);
                coinParticlesSetupParent.transform.localScale = Vector3.one;
                DontDestroyOnLoad(coinParticlesSetupParent);
            }
        }

        /// <summary>
        /// The existence check covers the case where the effects object has already been destroyed.
        /// </summary>
        private bool EnableCoinParticlesSetup
        {
            set
            {
                if (coinParticlesSetupParent)
                {
                    coinParticlesSetupParent.SetActive(value);
                }
            }
        }

        private void OnEnable() => EnableCoinParticlesSetup = true;

        private void OnDisable() => EnableCoinParticlesSetup = false;

        /// <summary>
        /// With true, only populated slots show their card. With false, every card is hidden.
        /// </summary>
        public override void SetCardSlotsVisibility(bool state = false)
        {
            foreach (var buyCardSlot in buyCardSlots)
            {
                buyCardSlot.SetCardVisible(state && buyCardSlot.IsPopulated);
            }

            foreach (var customerCard in customerCards)
                customerCard.SetCardVisible(state && customerCard.IsPopulated);
        }

        public override void UpdateViewToPlayerOffset()
        {
        }

        public override void UpdateMenuPositionOnControlTypeChange()
        {
        }

        /// <summary>
        /// Needs cardShopInfoProvider from Show to price the sell entries. The pool is sized to
        /// max(items, capacity). Example: 3 items with capacity 5 gives 5 cards, of which 3 are
        /// populated and 2 deactivated. Layout, hover bounds and the count text are then refreshed.
        /// </summary>
        public override void UpdateCustomerItems(IReadOnlyList<Item> inventoryItems, int maxItemsInInventory)
        {
            var sellableCards = GetSellableCards(inventoryItems, cardShopInfoProvider);
            var numCards = inventoryItems.Count;
            var requiredCustomerCardCount = Mathf.Max(numCards, maxItemsInInventory);
            EnsureCustomerCards(requiredCustomerCardCount);
            PopulateCardSlots(customerCards, sellableCards, cardShopInfoProvider, true);
            RearrangeCustomerCards(numCards, maxItemsInInventory);
            UpdateHandCardCount(numCards, maxItemsInInventory);
        }

        private void EnsureCustomerCards(int customerCardCapacity)
        {
            while (customerCards.Count < customerCardCapacity)
            {
                var customerCardObject = Instantiate(customerCardPrefab, customerCardsContainerRectTransform);
                var cardSlot = customerCardObject.GetComponent<NonVrCardShopCustomerCard>();
                cardSlot.Initialize();
                customerCardObject.SetActive(false);
                customerCards.Add(cardSlot);
            }
        }

        /// <summary>
        /// Spacing moves from cell width plus 30 at an empty hand toward full-spread spacing at a
        /// full hand. Example: container 1000, cell 200, capacity 5 gives a full spread of 800 / 4
        /// = 200. With 3 cards, occupancy is 0.6 and spacing is lerp(230, 200, 0.6) = 212. The
        /// positions are -212, 0 and 212, centred on the container.
        /// </summary>
        private void RearrangeCustomerCards(int numCards, int maxItemsInInventory)
        {
            var cardSlotWidth = cardSlotSize.x;
            var customerCardContainerWidth = customerCardsContainerRectTransform.rect.width;
            var customerCardContainerAvailableWidth 
                = maxItemsInInventory > 1 
                    ? customerCardContainerWidth - cardSlotWidth
                    : customerCardContainerWidth;
            var maxCustomerCardSpacing = maxItemsInInventory > 1 ? customerCardContainerAvailableWidth / (maxItemsInInventory - 1) : customerCardContainerAvailableWidth;
            var customerCardInventoryOccupancy = (float)numCards / maxItemsInInventory;
            const float customerCardMinSpacingOverlap = 30f;
            var customerCardXSpacing = Mathf.Lerp(cardSlotWidth + customerCardMinSpacingOverlap, maxCustomerCardSpacing, customerCardInventoryOccupancy);
            var startingX = customerCardXSpacing * 0.5f;
            var startingOffset = (numCards * customerCardXSpacing) * 0.5f;
            var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            var cornerBuffer = new Vector3[4];
            for (var i = 0; i < numCards; i++)
            {
                var customerCardRectTransform = (RectTransform) customerCards[i].transform;
                var positionX = i * customerCardXSpacing + startingX - startingOffset;
                customerCardRectTransform.localPosition = new Vector3(positionX, 0, 0);
                customerCardRectTransform.localScale = Vector3.one;
                // Bounds come only from the first and last cards, since the row is laid out left
                // to right.
                if (i != 0 && i != numCards - 1) continue;
                customerCardRectTransform.GetWorldCorners(cornerBuffer);
                foreach (var corner in cornerBuffer)
                {
                    min = Vector3.Min(min, corner);
                    max = Vector3.Max(max, corner);
                }
            }

            // An empty hand gives a zero rect so no hand card can be hovered. The piece buttons
            // are left where they were.
            if (numCards == 0)
            {
                customerCardsRect = Rect.zero;
                return;
            }
            else
            {
                // The world-space bounds are converted into this view's local space, the same
                // space the hover test converts the pointer into.
                var localSpace = transform as RectTransform;
                var localCorner1 = localSpace.InverseTransformPoint(min);
                var localCorner2 = localSpace.InverseTransformPoint(max);
                customerCardsRect = Rect.MinMaxRect(localCorner1.x, localCorner1.y, localCorner2.x, localCorner2.y);
            }

            // Each button's parent is moved to the button's own height and depth, with x placed
            // just outside the hand's outer edge.
            var posPreviousPieceSelectButton = previousPieceSelectButton.transform.position;
            posPreviousPieceSelectButton.x = min.x - cardPieceButtonOffset;
            previousPieceSelectButton.transform.parent.position = posPreviousPieceSelectButton;

            var posNextPieceSelectButton = nextPieceSelectButton.transform.position;
            posNextPieceSelectButton.x = max.x + cardPieceButtonOffset;
            nextPieceSelectButton.transform.parent.position = posNextPieceSelectButton;

        }

        /// <summary>
        /// Full only when the count equals the capacity exactly. The colour goes to the localised
        /// text as a "#RRGGBB" string in the third argument.
        /// </summary>
        private void UpdateHandCardCount(int numCards, int maxCardCount)
        {
            isCardsInHandMax = numCards == maxCardCount;
            var color = "#" + ColorUtility.ToHtmlStringRGB(isCardsInHandMax ? cardsInHandMaxColor : defaultCardsInHandTextColor);
            cardsInHandLocalizedText.SetTemplateArgument(0, numCards);
            cardsInHandLocalizedText.SetTemplateArgument(1, maxCardCount);
            cardsInHandLocalizedText.SetTemplateArgument(2, color);
            cardsInHandCount = numCards;
        }

        /// <summary>
        /// Bounded by the populated count rather than the pool size, so inactive pooled cards
        /// return null.
        /// </summary>
        public NonVrCardShopCustomerCard GetHandCardAtIndex(int index)
        {
            if (index < 0 || index >= cardsInHandCount) return null;
            return customerCards[index];
        }

        /// <summary>
        /// Availability follows only whether the price fits the current gold, replacing what
        /// PopulateCardSlots set from the entry.
        /// </summary>
        public override void UpdateCustomerFunds(int currentGold)
        {
            customerGoldView.GoldAmount = currentGold;

            for (int i = 0, count = buyCardSlots.Length; i < count; ++i)
            {
                var slot = buyCardSlots[i];
                slot.SetCardAvailableToPlayer(IsCardAvailableToPlayer(slot.cost <= currentGold));
            }
        }

        /// <summary>
        /// Skipped when no art configuration was found during InjectContext.
        /// </summary>
        public override void UpdateCustomerPiece(Piece customerPiece, PieceAndTurnController pieceAndTurnController)
        {
            if (cosmeticsArtConfig != null)
            {
                var newPortraitSetting = PortraitSetting.GetForPiece(customerPiece, pieceAndTurnController, cosmeticsArtConfig);
                activePortrait.SetPortrait(newPortraitSetting, cosmeticsArtConfig);
            }
        }

        /// <summary>
        /// Does nothing unless the piece maps to a player piece index. Skirmish shows the piece's
        /// own name. Otherwise the player's nickname is used, and when that player has several
        /// pieces a 1-based spawn-order suffix is added, for example "Name - 2" for the second.
        /// </summary>
        public override void UpdatePreviewedPiece(Piece customerPiece, PieceAndTurnController pieceAndTurnController)
        {
            var pieceID = customerPiece.networkID;
            if (pieceAndTurnController.TryGetPlayerPieceIndexFromPieceId(pieceID, out var pieceIndex))
            {
                string heroName;
                if (GameHub.GameModeSkirmish)
                {
                    heroName = PieceDataUtil.GetPieceName(customerPiece, pieceAndTurnController);
                }
                else
                {
                    heroName = PlayerHub.GetFilteredPlayerNickName(PlayerHub.MyPlayerID);

                    //Adjust name for multiple heroes
                    var pieces = pieceAndTurnController.GetPlayerPiecesSortedBySpawnOrder(PlayerHub.MyPlayerID);
                    var pieceCount = pieces.Count;
                    if (pieceCount > 1) //only appears for multi-hero
                    {
                        for (var i = 0; i < pieceCount; i++)
                        {
                            if (pieces[i].networkID == pieceID)
                            {
                                heroName += string.Format(" - {0}", i + 1);
                                break;
                            }
                        }
                    }
                }
                
                // The colour depends on both the local player's slot and the piece index, so each
                // hero of one player can get its own colour.
                activeHeroName.color = CommonRegistry.Instance.colorConfigs.GetColorForPlayerSlot(PlayerHub.MyPlayerSlot, pieceIndex);
                activeHeroName.text = heroName;
            }
        }

        public override void SetReadyButtonClickedCallback(Action onReadyButtonClicked)
        {
            // Ready to exit is for quit in non VR
            readyToExitButton.clickCallback = onReadyButtonClicked;
        }

        public override void SetSaveButtonClickedCallback(Action<int> onSaveButtonClicked)
        {
        }

        public override void SetPreviewHeroButtonClickCallback(Action<int> onShowHeroClicked)
        {
            previousPieceSelectButton.SetButtonClickedCallback(onShowHeroClicked);
            nextPieceSelectButton.SetButtonClickedCallback(onShowHeroClicked);
        }

        public override void SetReadyButtonEnabled(bool readyButtonEnabled)
        {
            if (readyButtonEnabled)
            {
                //To stop the counting animation upon opening the door upon leaving
                coinParticlesImage.SetActive(false);
            }

            readyToExitButton.interactable = readyButtonEnabled;
        }

        /// <summary>
        /// A missing network controller counts as not host, so this also works when called before
        /// InjectContext.
        /// </summary>
        public override void SetReadyButtonVisible(bool readyButtonVisible)
        {
            readyToExitButton.gameObject.SetActive(readyButtonVisible);
            var isMultiplayerHost = networkController != null && networkController.IsMasterClient;
            showSaveViewButton.gameObject.SetActive(isMultiplayerHost);
        }

        public override void SetPreviewHeroButtonsEnabled(bool previewButtonsEnabled)
        {
            previousPieceSelectButton.interactable = previewButtonsEnabled;
            nextPieceSelectButton.interactable = previewButtonsEnabled;
        }

        public override void SetWaitingForOtherPlayersMessageVisible(bool waitingForOtherPlayersMessageVisible)
        {
            waitingForOtherPlayersMessage.SetActive(waitingForOtherPlayersMessageVisible);
        }

        /// <summary>
        /// Hides every info panel after setting the local index. Panels are shown again by later
        /// updates.
        /// </summary>
        public override void InitializePlayerInfos(int customerSlot)
        {
            NonVrPlayerPartyView.SetClientPlayerIndex(customerSlot);
            NonVrPlayerPartyView.HideAllPlayerInfos();
        }

        public override void SetupDirectPlayerPieceSelectionButtons(PieceAndTurnController pieceAndTurnController)
        {
        }

        /// <summary>
        /// The -1 and 1 passed by these two methods tell the buttons which way they step through
        /// the pieces.
        /// </summary>
        public override void SetupPreviousPlayerPieceSelectionButton(Piece previousPiece, PieceAndTurnController pieceAndTurnController)
        {
            previousPieceSelectButton.SetPieceAndPortrait(
                previousPiece,
                pieceAndTurnController,
                cosmeticsArtConfig, -1);
        }

        public override void SetupNextPlayerPieceSelectionButton(Piece nextPiece, PieceAndTurnController pieceAndTurnController)
        {
            nextPieceSelectButton.SetPieceAndPortrait(
                nextPiece,
                pieceAndTurnController,
                cosmeticsArtConfig, 1);
        }

        /// <summary>
        /// A checkmark means the player has finished shopping, hence the inverted flag.
        /// </summary>
        public override void SetPlayerDisplaySlotIsShopping(int slot, int pieceId, bool isShopping)
        {
            NonVrPlayerPartyView.SetDisplaySlotIsChecked(slot, !isShopping);
        }

        /// <summary>
        /// Clearing every checkmark marks all players as still shopping.
        /// </summary>
        private void SetAllPlayersAsShopping()
        {
            NonVrPlayerPartyView.UncheckAllPlayers();
        }

        public override void ForceImmediatePlayerUpdates()
        {
            NonVrPlayerPartyView.ApplyPortraitUpdates();
        }

        public override Transform GetSellCardSlotTransform()
        {
            return null;
        }

        public override void SetDraggedCardSellPrice(int sellPrice)
        {
        }

        /// <summary>
        /// Preview mode is applied to every shop slot and every pooled hand card, including
        /// inactive ones.
        /// </summary>
        public override void SetIsPreview(bool state)
        {
            for (int i = 0, count = buyCardSlots.Length; i < count; ++i)
            {
                buyCardSlots[i].SetIsPreview(state);
            }

            for (int i = 0, count = customerCards.Count; i < count; ++i)
            {
                customerCards[i].SetIsPreview(state);
            }
        }
    }
}
