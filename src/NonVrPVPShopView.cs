/*
 * Drives the desktop PVP shop screen. It swaps canvases, HUD corners and camera focus when the
 * shop opens or closes. It fills card slots, the limited card and unit buttons from controller
 * data, and routes their clicks to callbacks supplied in Show. Every frame, Update hit-tests the
 * mouse to show the monster info board, the hovered slot's buy button and an enlarged close-up
 * card. The close-up card runs a small state machine, so hover changes during a slide are queued
 * instead of breaking the running tween.
 */
using System;
using Boardgame;
using System.Collections.Generic;
using DataKeys;
using Boardgame.NonVR.CameraControl;
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using Boardgame.Cards;
using Boardgame.LevelLoading;
using Boardgame.NonVR;
using Boardgame.NonVR.CardShop;
using Boardgame.NonVR.Ui;
using Fidelity;
using Fidelity.Localization;
using Fidelity.VectorExtensions;
using Prototyping;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;

public class NonVrPVPShopView : PVPShopViewBase
{
    /// <summary>
    /// Read by both close-up animations: where the card rests when shown, and the offset added to
    /// that position to hide it.
    /// </summary>
    private readonly struct CloseUpCardConfig
    {
        public readonly Vector3 targetPosition;
        public readonly Vector3 hideOffset;

        public CloseUpCardConfig(Vector3 targetPosition, Vector3 hideOffset) {
            this.targetPosition = targetPosition;
            this.hideOffset = hideOffset;
        }
    }
    
    [SerializeField] private NonVrButton mulliganButton = null;
    [SerializeField] private NonVrButton readyToExitButton = null;
    [SerializeField] private NonVrButton doneShoppingButton = null;
    [SerializeField] private TextMeshProUGUI placeUnitsAndHeroesText = null;
    [SerializeField] private NonVrButton hideShowButton = null;
    [SerializeField] private GameObject cardShopElements = null;
    [SerializeField] private TextMeshProUGUI moneySign = null;
    [SerializeField] private TextMeshProUGUI cardsInHandText = null;
    
    [Header("User Settings")]
    public NonVrUserSettingsController userSettings;
    
    [SerializeField] private NonVrCardShopCustomerCard closeUpCard = null;
    [SerializeField] private NonVRMonsterInfoBoard nonVRMonsterInfoBoard = null;
    
    /// <summary>
    /// Both are set by other code. Show dereferences both and Hide uses the camera system, so they
    /// must be assigned before the shop opens.
    /// </summary>
    [NonSerialized] public DesktopCameraBehaviorSystem desktopCameraBehaviorSystem;
    [NonSerialized] public LevelManager levelManager = null;

    /// <summary>
    /// Captured in Awake so that UpdateCardCount can restore the colour after showing red.
    /// </summary>
    private Color defaultCardsInHandTextColor;

    [SerializeField] private NonVrCardShopCardSlot[] cardSlots = null;
    /// <summary>
    /// The slot whose buy button is currently visible. SetHoveredBuyableCardSlot keeps at most one
    /// such button shown.
    /// </summary>
    private NonVrCardShopCardSlot hoveredBuyableCardSlot = null;
    [SerializeField] private NonVrCardShopCardSlot limitedCardSlot = null;
    private NonVrPVPShopView.CloseUpCardState closeUpCardState;
    
    private enum CardAnimationState
    {
        CardNotShown,
        CardAnimatingIn,
        CardShown,
        CardAnimatingOut,
    }

    /// <summary>
    /// lastRequestedCard filters the identical requests Update sends every frame. pendingCard is
    /// the card that should be on screen when the running tween ends, or null for none.
    /// </summary>
    private struct CloseUpCardState
    {
        public CardAnimationState animationState;
        public ICardShopCardSlot lastRequestedCard;
        public ICardShopCardSlot pendingCard;
    }
    
    /// <summary>
    /// Lazy, so the card's resting localPosition is read once, on the first animation and before
    /// any tween has moved it. Every later slide uses that cached value instead of wherever the
    /// card was left.
    /// </summary>
    private Lazy<CloseUpCardConfig> closeUpCardConfig;
    private ICardCategoryProvider cardShopInfoProvider;
    private Rect customerCardsRect;
    private NonVrHudView hudView;
    private IPieceConfigProvider pieceConfigProvider;
    /// <summary>
    /// Collected in Awake, inactive children included, so hidden buttons can be refilled later.
    /// Their order is the index used by lock states, shop units and buy callbacks.
    /// </summary>
    private NonVrMonsterButton[] buyEnemyButtons;

    private void Awake() {
        defaultCardsInHandTextColor = cardsInHandText.color;
        
        for (int i = 0; i < cardSlots.Length; i++) {
            cardSlots[i].Initialize();
        }

        limitedCardSlot.Initialize();
        buyEnemyButtons = gameObject.GetComponentsInChildren<NonVrMonsterButton>(includeInactive: true);

        closeUpCardConfig = new Lazy<CloseUpCardConfig>(GetCloseUpCardConfig, false);

        closeUpCard.Initialize();
        // Hidden until the first hover slides it in.
        closeUpCard.SetActive(false);
        
        // Flips the shop panel on each click. Show turns the panel back on, and OnDoneShopping
        // hides both the panel and this button.
        hideShowButton.clickCallback = () => cardShopElements.gameObject.SetActive(!cardShopElements.gameObject.activeInHierarchy);
        
        // Relies on the HudFront view being available when Awake runs. Show and Hide toggle
        // corners of this HUD.
        var hudFrontCanvas = GlobalCanvasSystem.GetView(NonVrCanvasId.HudFront);
        hudView = hudFrontCanvas.GetComponent<NonVrHudView>();
    }

    private CloseUpCardConfig GetCloseUpCardConfig() {
        var targetPosition = closeUpCard.transform.localPosition;
        // The hidden spot is 180 units left of the resting one, so the card slides in from the
        // left. For example, a resting x of 400 gives a hidden x of 220.
        var hideOffset = new Vector3(-180f, 0f, 0f);
        return new CloseUpCardConfig(targetPosition, hideOffset);
    }

    public override Transform GetCardSellTransform() {
        return transform; // selling is not possible in non-VR
    }
    
    public override void UpdateLockedState(bool[] lockedCardState, bool[] lockedUnitsState) {
        for (int i = 0; i < cardSlots.Length; i++) {
            // Lock arrays shorter than the slot list leave the extra slots unlocked. For example,
            // 5 slots and a 3-element array leave slots 3 and 4 unlocked.
            cardSlots[i].SetIsLocked(i < lockedCardState.Length && lockedCardState[i]);
        }

        for (int i = 0; i < buyEnemyButtons.Length; i++) {
            buyEnemyButtons[i].lockButton.SetIsLocked(i < lockedUnitsState.Length && lockedUnitsState[i]);
        }
    }

    /// <summary>
    /// Reverses Show: back to the playing state with the scoreboard visible, PVP camera focus
    /// restored and the HUD corners that Show hid shown again.
    /// </summary>
    public override void Hide() {
        GlobalCanvasSystem.SetState(NonVrCanvasState.Playing);
        GlobalCanvasSystem.EnableView(true, NonVrCanvasId.PVPScoreBoard);
        GlobalCanvasSystem.EnableView(false, NonVrCanvasId.PVPShop);
        
        desktopCameraBehaviorSystem.EnablePVPFocusMode();
        hudView.SetTopLeftActive(true);
        hudView.SetBottomRightActive(true);
    }

    public override void TogglePlayerShoppingHighlight(int slot, bool isShopping) {
    }

    public override void ShowCoinFlip(Team startingTeam, Action onDone) {
        // The callback runs at once, so the caller's sequence continues without waiting.
        onDone?.Invoke(); // no animation for this atm
    }

    public override void HideCoinFlip() {
        // no animation for this atm
    }

    public override void ChangeShopStatus(int slot, ShopStatus shopStatus) {
    }

    public override void Refresh(CardShopEntry[] entries, List<PVPShopController.BuyableUnitData> shopUnits, ICardCategoryProvider cardCategoryProvider, IPieceConfigProvider pieceConfigProvider) {
        // Stored for the monster info lookups that Update makes on every frame.
        this.pieceConfigProvider = pieceConfigProvider;
        UpdateShopCards(entries, cardCategoryProvider);
        UpdateShopUnits(shopUnits);
    }

    public override void RotateViewToPlayer() {
    }

    public override void SetNameTag(int nameTagSlot, string nickname, Color color, BoardPieceId icon) {
    }

    /// <summary>
    /// Opens the shop. It switches canvases, hides HUD corners, fixes the camera on the local
    /// team's spawner, clears hover state and wires every button to the container's callbacks.
    /// </summary>
    public override void Show(PVPShopController.PVPViewShowContainer container) {
        GlobalCanvasSystem.SetState(NonVrCanvasState.PVPShop);
        GlobalCanvasSystem.EnableView(false, NonVrCanvasId.PVPScoreBoard);
        GlobalCanvasSystem.EnableView(true, NonVrCanvasId.PVPShop);
        
        hudView.SetTopLeftActive(false);
        hudView.SetBottomRightActive(false);
        
        // The spawner of the local player's team supplies the focus tile, yaw and distance for the
        // fixed camera.
        PVPUnitSpawner pvpUnitSpawner = levelManager.GetPVPUnitSpawner(PlayerHub.GetPlayerTeam(PlayerHub.MyPlayerID));
        desktopCameraBehaviorSystem.cameraBehaviorFocus.SetFocusFreeTargetMode();
        desktopCameraBehaviorSystem.SetFixedFocusOnTile(pvpUnitSpawner.focusTile, pvpUnitSpawner.yawAngle, pvpUnitSpawner.distance);
        
        hoveredBuyableCardSlot = null;
        // An empty rect contains no point, so the customer-card lookup in Update finds nothing
        // while it stays zero.
        customerCardsRect = Rect.zero;
        cardShopElements.gameObject.SetActive(true);
        readyToExitButton.gameObject.SetActive(true);
        hideShowButton.gameObject.SetActive(true);
        SetBuyCardButtonListeners(container.OnCardButtonClicked);
        SetLockCardButtonListeners(container.OnLockCardButtonClicked);
        SetBuyUnitButtonListener(container.OnBuyUnitButtonClicked);
        SetLockUnitButtonListeners(container.OnLockUnitButtonClicked);

        readyToExitButton.clickCallback = () => {
            container.OnReadyToExitButtonClicked();
        };
        doneShoppingButton.clickCallback = () => {
            container.OnDoneShoppingButtonClicked();
        };
        // The shop opens in the shopping step with only Done Shopping shown. OnDoneShopping and
        // OnReadyToExit later swap these controls back and forth.
        readyToExitButton.gameObject.SetActive(false);
        doneShoppingButton.gameObject.SetActive(true);
        placeUnitsAndHeroesText.gameObject.SetActive(false);

        mulliganButton.clickCallback = () => {
            container.OnMulliganButtonClicked();
        };
    }
    
    /// <summary>
    /// Moves to the placement step. It shows Ready and the placement hint, hides the shop panel and
    /// its toggle, and lets miniatures be grabbed.
    /// </summary>
    public override void OnDoneShopping() {
        readyToExitButton.gameObject.SetActive(true);
        placeUnitsAndHeroesText.gameObject.SetActive(true);
        doneShoppingButton.gameObject.SetActive(false);
        BaseGrabbableMiniature.grabMode = BaseGrabbableMiniature.GrabMode.PVPStartingPhaseGrabbing;
        cardShopElements.gameObject.SetActive(false);
        hideShowButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns from ready to the placement step: Done Shopping comes back and grabbing is switched
    /// off, while the shop panel stays hidden.
    /// </summary>
    public override void OnReadyToExit() {
        readyToExitButton.gameObject.SetActive(false);
        placeUnitsAndHeroesText.gameObject.SetActive(false);
        doneShoppingButton.gameObject.SetActive(true);
        BaseGrabbableMiniature.grabMode = BaseGrabbableMiniature.GrabMode.PVPStartingPhaseNoGrabbing;
    }

    public override void ShowSpectatorShop() {
        GlobalCanvasSystem.SetState(NonVrCanvasState.Playing);
        desktopCameraBehaviorSystem.EnablePVPSpectatorMode();
        GlobalCanvasSystem.EnableView(false, NonVrCanvasId.PVPScoreBoard);
        GlobalCanvasSystem.EnableView(false, NonVrCanvasId.PVPShop);
    }
    
    public override void UpdateBuyEnemyButtons(int myGoldAmount) {
        for (int i = 0; i < buyEnemyButtons.Length; i++) {
            NonVrMonsterButton monsterButton = buyEnemyButtons[i];
            // Equal gold counts as affordable: 3 gold and a price of 3 enable both buttons, while
            // 2 gold disables them.
            bool canAfford = myGoldAmount >= monsterButton.price;
            monsterButton.buyButton.interactable = canAfford;
            monsterButton.buyButton.SetBool(NonVrButton.Trigger.Disabled, !canAfford);
            monsterButton.lockButton.button.interactable = canAfford;
            monsterButton.lockButton.button.SetBool(NonVrButton.Trigger.Disabled, !canAfford);
        }
    }
    
    public override void UpdateCanAfford(int myGoldAmount) {
        for (int i = 0; i < cardSlots.Length; i++) {
            NonVrCardShopCardSlot nonVrCardShopCardSlot = cardSlots[i];
            // Only unaffordable slots are changed here, and a slot already unavailable stays so.
            // With 4 gold, a slot costing 5 is disabled and one costing 4 is left untouched.
            if (nonVrCardShopCardSlot.cost > myGoldAmount) {
                nonVrCardShopCardSlot.SetCardAvailableToPlayer(false);
            }
        }

        // The limited slot stays available only if it already was and is also affordable.
        limitedCardSlot.SetCardAvailableToPlayer(limitedCardSlot.cost <= myGoldAmount && limitedCardSlot.IsCardAvailableToPlayer);
        
        UpdateBuyEnemyButtons(myGoldAmount);
    }

    public override void UpdateCardCount(int myCardCount, int maxCards) {
        var cardsInHandLocalizedText = cardsInHandText.GetComponent<LocalizedText>();
        cardsInHandLocalizedText.SetTemplateArgument(0, myCardCount);
        cardsInHandLocalizedText.SetTemplateArgument(1, maxCards);
        // Red marks a full hand, for example 10 of 10. Every other count uses the colour captured
        // in Awake.
        cardsInHandText.color = myCardCount == maxCards ? Color.red : defaultCardsInHandTextColor;
    }
    
    public override void UpdateMoneySign(int gold) {
        // The TextMeshPro sprite tag draws sprite index 0 before the amount.
        moneySign.text = $"<sprite=0> {gold}";
    }
    
    public override void UpdateMulliganButton(int mulliganAmmount, bool showMulliganButton, bool wasPurchased)
    {
        mulliganButton.enabled = showMulliganButton;
        mulliganButton.gameObject.SetActive(showMulliganButton);
        // Every text under the button, inactive ones included, receives the same label.
        var texts = mulliganButton.GetComponentsInChildren<TextMeshProUGUI>(true);
        foreach (var text in texts) {
            text.text = $"Shuffle ({mulliganAmmount}/3)";
        }
    }

    private void UpdateShopCards(CardShopEntry[] entries, ICardCategoryProvider cardCategoryProvider) {
        cardShopInfoProvider = cardCategoryProvider;
        // entryIndex advances with i on every pass, so slot i shows entries[i] and slots past the
        // end are hidden. With 5 slots and 3 entries, slots 0–2 are filled and 3–4 are inactive.
        int entryIndex = 0;

        for (int i = 0; i < cardSlots.Length; i++) {
            bool hasEntry = entryIndex < entries.Length;
            NonVrCardShopCardSlot cardSlot = cardSlots[i];
            cardSlot.Index = i;
            
            if (!hasEntry) {
                cardSlot.SetActive(false);
                entryIndex++;
                continue;
            }
            
            cardSlot.SetActive(true);
            // Each filled slot is reset to an affordable, unconsumed card whose buy button stays
            // hidden until hovered.
            cardSlot.SetCardAbility(entries[entryIndex].card, cardCategoryProvider);
            cardSlot.SetCardAvailableToPlayer(true);
            cardSlot.SetCardPrice(entries[entryIndex].cost);
            cardSlot.SetCardConsumed(false);
            cardSlot.SetCardVisible(true);
            cardSlot.SetButtonVisible(false);
            entryIndex++;
        }

        if (limitedCardSlot != null) {
            limitedCardSlot.Index = 0;
        }
    }
    
    /// <summary>
    /// One buy callback serves both the regular slots and the limited slot, and each slot's
    /// GameObject is activated as it is wired.
    /// </summary>
    public void SetBuyCardButtonListeners(Action<CardShopCardSlotBase> onBuyCardButtonClicked) {
        for (int i = 0; i < cardSlots.Length; i++) {
            cardSlots[i].gameObject.SetActive(true);
            cardSlots[i].SetButtonClickedCallback(onBuyCardButtonClicked);
        }

        if (limitedCardSlot != null) {
            limitedCardSlot.gameObject.SetActive(true);
            limitedCardSlot.SetButtonClickedCallback(onBuyCardButtonClicked);
        }
    }
    
    private void SetLockCardButtonListeners(Action<int> onLockCardButtonClicked) {
        for (var i = 0; i < cardSlots.Length; i++) {
            cardSlots[i].SetLockButtonClickedCallback(onLockCardButtonClicked);
        }
    }

    /// <summary>
    /// Runs every frame from the mouse position. The info board shows while the mouse is over a
    /// unit's image, a buyable slot takes priority over the customer strip, and the outcome,
    /// possibly null, drives the close-up card.
    /// </summary>
    private void Update() {
        Vector3 mousePosition = NonVrInput.MousePosition;
        NonVrMonsterButton nonVrMonsterButton = GetNonVrMonsterButtontAtPosition(mousePosition);
        nonVRMonsterInfoBoard.Show(nonVrMonsterButton != null);
        if (nonVrMonsterButton) {
            nonVRMonsterInfoBoard.UpdateLoreText(GetPieceStats(nonVrMonsterButton.enemyType, pieceConfigProvider));
        }
        NonVrCardShopCardSlot buyableCardSlot = GetBuyableCardSlotAtPosition(mousePosition);
        // -1 means no customer card. The strip is tested only when no buyable slot is under the
        // mouse.
        int customerCardIndex = (buyableCardSlot == null ? GetCustomerCardIndexAtPosition(mousePosition) : -1);
        
        SetHoveredBuyableCardSlot(buyableCardSlot);

        // A buyable slot is used directly. Otherwise 999 maps to the limited slot, index 2 picks
        // cardSlots[2], and -1 yields null, which starts hiding the close-up card.
        ICardShopCardSlot cardSlot = buyableCardSlot != null ? buyableCardSlot : (customerCardIndex != -1 ? (customerCardIndex != 999 ? cardSlots[customerCardIndex] : limitedCardSlot) : null);
        SetCloseUpCard(cardSlot);
    }

    private void SetBuyUnitButtonListener(Action<BoardPieceId, int> onBuyUnitButtonClicked) {
        for (int i = 0; i < buyEnemyButtons.Length; i++) {
            NonVrMonsterButton button = buyEnemyButtons[i];
            // Copied on each pass so every lambda keeps its own index, because a C# for-loop
            // variable is shared by all closures created in the loop.
            int index = i;
            button.buyButton.clickCallback = () => {
                onBuyUnitButtonClicked(button.enemyType, index);
                // The unit's button hides itself right after the purchase callback.
                button.Hide();
            };
        }
    }
    
    private void SetLockUnitButtonListeners(Action<int> onLockUnitButtonClicked) {
        for (var i = 0; i < buyEnemyButtons.Length; i++) {
            NonVrMonsterButton button = buyEnemyButtons[i];
            int index = i;
            button.lockButton.SetButtonClickedCallback(() => {
                onLockUnitButtonClicked(index);
            });
        }
    }

    private void UpdateShopUnits(List<PVPShopController.BuyableUnitData> shopUnits) {
        for (int i = 0; i < buyEnemyButtons.Length; i++) {
            NonVrMonsterButton button = buyEnemyButtons[i];
            // Buttons beyond the unit count are hidden: 4 buttons and 2 units leave buttons 2 and
            // 3 inactive. The stored price is what UpdateBuyEnemyButtons compares against.
            if (i < shopUnits.Count) {
                button.price = shopUnits[i].cost;
                button.buyButton.gameObject.SetActive(true);
                button.enemyType = shopUnits[i].boardPieceId;
                button.UpdateButton(i);
                button.GetComponentInChildren<NonVrCardShopButton>().SetPriceLabel(shopUnits[i].cost);
                button.gameObject.SetActive(true);
            }
            else {
                button.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Never interrupts a running tween. A request during a slide only overwrites pendingCard,
    /// which the tween's completion handler reads. Repeats of the last request, as Update sends
    /// every frame, return early.
    /// </summary>
    private void SetCloseUpCard(ICardShopCardSlot cardSlot) {
        if (cardSlot == closeUpCardState.lastRequestedCard) {
            return;
        }

        closeUpCardState.lastRequestedCard = cardSlot;

        switch (closeUpCardState.animationState) {
            case CardAnimationState.CardNotShown:
                if (cardSlot != null) {
                    AnimateInCloseUpCard(cardSlot);
                }

                break;
            case CardAnimationState.CardAnimatingIn:
                // When the slide-in ends, AnimateInCloseUpCard sees pendingCard differ from the
                // card it showed and slides it out.
                closeUpCardState.pendingCard = cardSlot;
                break;
            case CardAnimationState.CardShown:
                // The slide-out's completion then shows pendingCard, or leaves nothing shown if it
                // is null.
                closeUpCardState.pendingCard = cardSlot;
                AnimateOutCloseUpCard();
                break;
            case CardAnimationState.CardAnimatingOut:
                // Only the last card requested during the slide-out is shown afterwards.
                closeUpCardState.pendingCard = cardSlot;
                break;
            default:
                throw new System.ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Slides the card from its resting place to the hidden offset over 0.1 s. On completion it
    /// either settles in CardNotShown or chains straight into showing the queued card.
    /// </summary>
    private void AnimateOutCloseUpCard() {
        CloseUpCardConfig cardConfig = closeUpCardConfig.Value;
        Vector3 fromPosition = cardConfig.targetPosition;
        Vector3 toPosition = fromPosition + cardConfig.hideOffset;
        Transform closeUpCardTransform = closeUpCard.transform;

        closeUpCardState.animationState = CardAnimationState.CardAnimatingOut;
        LeanTween.value(closeUpCard.gameObject, 0f, 1f, 0.1f)
            .setEase(LeanTweenType.easeOutQuad)
            .setOnUpdate(t => closeUpCardTransform.localPosition = Vector3.LerpUnclamped(fromPosition, toPosition, t))
            .setOnComplete(() =>
            {
                // The queue is read before it is cleared, and AnimateInCloseUpCard sets it again
                // for the card it shows.
                ICardShopCardSlot cardSlot = closeUpCardState.pendingCard;
                closeUpCard.SetActive(false);
                closeUpCardState.pendingCard = null;

                if (cardSlot == null) {
                    closeUpCardState.animationState = CardAnimationState.CardNotShown;
                    return;
                }

                AnimateInCloseUpCard(cardSlot);
            });
    }

    /// <summary>
    /// Returns the index of the active slot nearest the mouse along x, 999 for the limited slot, or
    /// -1 when the point is outside customerCardsRect.
    /// </summary>
    private int GetCustomerCardIndexAtPosition(Vector3 screenPosition) {
        Camera activeCamera = RG.ActiveCamera;
        int result = -1;

        // A null camera makes Unity treat the point as on a Screen Space Overlay canvas. The
        // active camera only supplies the z value.
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform, screenPosition.WithZ(activeCamera.nearClipPlane), null, out Vector2 localPoint)) {
            if (customerCardsRect.Contains(localPoint)) {
                float nearestPosition = float.MaxValue;

                NonVrCardShopCardSlot limitedCard = limitedCardSlot;
                // The limited card is measured first, so a regular slot replaces 999 only when it
                // is strictly nearer, and ties keep the limited card.
                if (limitedCard.isActiveAndEnabled) {
                    float distance = Mathf.Abs(limitedCard.transform.position.x - screenPosition.x);

                    if (distance < nearestPosition) {
                        result = 999;
                        nearestPosition = distance;
                    }
                }
                
                for (int i = 0, iMax = cardSlots.Length; i < iMax; i++) {
                    NonVrCardShopCardSlot cardSlot = cardSlots[i];
                    if (!cardSlot.isActiveAndEnabled) {
                        // Stops at the first inactive slot, treating it as the end, since
                        // UpdateShopCards fills slots from the front.
                        break;
                    }
                    
                    float distance = Mathf.Abs(cardSlot.transform.position.x - screenPosition.x);

                    if (distance < nearestPosition) {
                        result = i;
                        nearestPosition = distance;
                    }
                }
            }
        }
        
        return result;
    }

    private NonVrCardShopCardSlot GetBuyableCardSlotAtPosition(Vector3 screenPosition) {
        // The limited slot is tested first, so it wins where it overlaps a regular slot. Otherwise
        // the first regular slot containing the point is returned.
        if (limitedCardSlot.ContainsScreenPoint(screenPosition, null)) {
            return limitedCardSlot;
        }

        for (int i = 0, iMax = cardSlots.Length; i < iMax; i++) {
            NonVrCardShopCardSlot cardSlot = cardSlots[i];
            if (cardSlot.ContainsScreenPoint(screenPosition, null)) {
                return cardSlot;
            }
        }

        return null;
    }
    
     private NonVrMonsterButton GetNonVrMonsterButtontAtPosition(Vector3 screenPosition) {
        for (int i = 0, iMax = buyEnemyButtons.Length; i < iMax; i++) {
            NonVrMonsterButton button = buyEnemyButtons[i];
            // The first unit image containing the point wins.
            if (RectTransformUtility.RectangleContainsScreenPoint(buyEnemyButtons[i].monsterImage.rectTransform, screenPosition)) {
                return button;
            }
        }

        return null;
    }

    private void SetHoveredBuyableCardSlot(NonVrCardShopCardSlot value) {
        // Only the hovered slot shows its buy button, and only while its card is available. The
        // previously hovered slot's button is hidden.
        if (value == hoveredBuyableCardSlot) {
            return;
        }

        if (hoveredBuyableCardSlot != null) {
            hoveredBuyableCardSlot.SetButtonVisible(false);
        }

        if (value != null) {
            value.SetButtonVisible(value.IsCardAvailableToPlayer);
        }

        hoveredBuyableCardSlot = value;
    }

    /// <summary>
    /// Slides the card from the hidden offset to its resting place over 0.15 s with an overshooting
    /// ease. The card is activated and given the requested ability when the tween starts.
    /// </summary>
    private void AnimateInCloseUpCard(ICardShopCardSlot cardSlot)
    {
        CloseUpCardConfig cardConfig = closeUpCardConfig.Value;
        Vector3 toPosition = cardConfig.targetPosition;
        Vector3 fromPosition = toPosition + cardConfig.hideOffset;
        Transform closeUpCardTransform = closeUpCard.transform;

        // Marks this card as the expected one so that completion can detect a newer request.
        closeUpCardState.pendingCard = cardSlot;
        closeUpCardState.animationState = CardAnimationState.CardAnimatingIn;
        LeanTween.value(closeUpCard.gameObject, 0f, 1f, 0.15f)
            .setEase(LeanTweenType.easeOutBack)
            .setOnStart(() =>
            {
                closeUpCard.SetActive(true);
                closeUpCard.SetCardAbility(cardSlot.CardAbilityKey, cardShopInfoProvider);
            })
            .setOnUpdate(t => closeUpCardTransform.localPosition = Vector3.LerpUnclamped(fromPosition, toPosition, t))
            .setOnComplete(() =>
            {
                // A different card, or null, was requested during the slide-in, so the card slides
                // out and the out tween's completion shows the pending card.
                if (closeUpCardState.pendingCard != cardSlot) {
                    AnimateOutCloseUpCard();
                    return;
                }

                closeUpCardState.animationState = CardAnimationState.CardShown;
            });
    }
    
     public override void UpdateLimitedCard(CardShopEntry limitedShopCard, ICardCategoryProvider categoryProvider) {
        // Resets the limited slot the same way UpdateShopCards resets a regular slot.
        limitedCardSlot.SetActive(true);
        limitedCardSlot.SetCardAbility(limitedShopCard.card, categoryProvider);
        limitedCardSlot.SetCardAvailableToPlayer(true);
        limitedCardSlot.SetCardPrice(limitedShopCard.cost);
        limitedCardSlot.SetCardConsumed(false);
        limitedCardSlot.SetCardVisible(true);
        limitedCardSlot.SetButtonVisible(false);
    }
     
     public override void HideLimitedCard() {
        limitedCardSlot.SetActive(false);
     }
}
