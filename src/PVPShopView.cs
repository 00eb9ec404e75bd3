/*
 * Drives the on-board PvP shop: a grid of buyable cards, a limited card, buy-unit buttons, player
 * name tags, the mulligan button and the coin flip that decides the starting team. Awake builds
 * the per-slot visuals once and leaves the view inactive; Refresh fills slots from shop data and
 * activates it; Show wires the controller's callbacks. Gold changes flow through UpdateCanAfford,
 * which re-evaluates both card slots and unit buttons. The flow then runs Show, OnDoneShopping,
 * OnReadyToExit and ShowCoinFlip, each swapping which buttons and texts are visible and setting
 * the global miniature grab mode.
 */
using System;
using System.Collections.Generic;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using static Boardgame.BoardEntities.Inventory;
using Boardgame.BoardPiece;
using Boardgame.Cards;
using DataKeys;
using Fidelity.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PVPShopView : PVPShopViewBase {
    /// <summary>
    /// Local x of cardSlotsRoot while the limited card is shown; the next field is used when it is
    /// hidden (see UpdateCardSlotsRootPosition).
    /// </summary>
    [SerializeField] private float cardSlotsRootPosition = 2.5f;
    [SerializeField] private float cardSlotsRootPositionNoLimitedCard = 1.25f;
    /// <summary>
    /// Columns per grid row in UpdateShopCards; also sets how far left the grid is shifted to
    /// center it.
    /// </summary>
    [SerializeField] private int cardsPerRow = 6;

    public GameObject costSignPrefab;
    public GameObject cantAffordPrefab;
    public GameObject cardBuyButton;
    public GameObject cardLockButton;
    public GameObject cardBuyParticles;
    public GameObject playerShopObjects;
    public GameObject spectatorShopObjects;
    public GameObject shopBackground;
    public GameObject shopHeader;
    public GameObject buyPromt;
    public GameObject coinFlipObject;
    private Animator coinFlipAnimator;
    /// <summary>
    /// Completion callback for the coin flip; Update invokes it once and then clears it.
    /// </summary>
    private Action coinFlipOnDone;
    /// <summary>
    /// Set by ShowCoinFlip and cleared only by Show, so Update polls the animator from the flip
    /// until the next Show.
    /// </summary>
    private bool coinFlipAnimationStarted;

    public ClickableButton mulliganButton;
    public MulliganButton mulliganButtonVisual;

    /// <summary>
    /// Built like the grid slots but without a lock button; it is shown and hidden through its
    /// parent object.
    /// </summary>
    [SerializeField] private CardShopCardSlot limitedCardSlot;
    public CardShopCardSlot[] cardSlots;
    [SerializeField] private ClickableButton readyToExitButton;
    [SerializeField] private ClickableButton doneShoppingButton;
    [SerializeField] private TextMeshPro placeUnitsAndHeroesText;
    [SerializeField] private TextMeshPro waitingForOtherPlayersToFinishText;

    public TextMeshPro moneySignText;
    public TextMeshPro cardsInHandText;

    [SerializeField] private LocalizedText cardsInHandLocalizedText;
    /// <summary>
    /// Captured in Awake so UpdateCardCount can restore the color after turning it red.
    /// </summary>
    private Color defaultCardsInHandTextColor;

    [SerializeField] private LocalizedText sellPriceLocalizedText;

    [SerializeField] private GameObject sellCardBoxText;

    [SerializeField] private GameObject moneySignGameObject;
    [SerializeField] private GameObject cardCounterGameObject;
    [SerializeField] private GameObject unitStandGameObject;


    [SerializeField] private Transform cardSlotsRoot;
    public List<BuyEnemyButton> buyEnemyButtons;

    public CardShopNameTag[] playerNameTags;
    /// <summary>
    /// Re-parented under each slot as InitializeCardSlot runs, so after Awake it sits under the
    /// limited slot, the last one initialized.
    /// </summary>
    public Transform cardSellTransform;

    [SerializeField] private float yOffset;
    [SerializeField] private float columnSpacing;
    [SerializeField] private float rowSpacing;
    [SerializeField] private float costSignOffsetY;
    [SerializeField] private float scale;
    [SerializeField] private float buyButtonScale;
    [SerializeField] private float cardScale;

    /// <summary>
    /// Builds every slot's card and controls once, gives each unit button its coin particles, hides
    /// all name tags and resets buttons to their start state. The view deactivates itself here and
    /// stays hidden until Refresh activates it.
    /// </summary>
    private void Awake() {
        for (int i = 0; i < cardSlots.Length; i++) {
            CardShopCardSlot cardSlot = cardSlots[i];
            InitializeCardSlot(cardSlot, true);
        }

        InitializeCardSlot(limitedCardSlot, false);

        for (int i = 0; i < buyEnemyButtons.Count; i++) {
            var button = buyEnemyButtons[i];
            var parent = button.transform;
            button.coinParticles = CreateCoinParticles(parent);
        }

        for (int i = 0; i < playerNameTags.Length; i++) {
            playerNameTags[i].gameObject.SetActive(false);
        }

        // Buttons start with an empty callback; Show replaces clickCallback with the controller's
        // handlers.
        readyToExitButton.InitButton(0, "", () => { }, false);
        readyToExitButton.gameObject.SetActive(false);

        doneShoppingButton.InitButton(0, "", () => { }, false);
        doneShoppingButton.gameObject.SetActive(true);

        placeUnitsAndHeroesText.gameObject.SetActive(false);

        defaultCardsInHandTextColor = cardsInHandText.color;

        gameObject.SetActive(false);

        coinFlipAnimator = coinFlipObject.GetComponent<Animator>();
    }

    /// <summary>
    /// Instantiates a card, buy button, optional lock button, cost sign, coin particles and
    /// can't-afford sign, all parented to the slot and centered on it, then hides the slot until
    /// SetupCardSlot activates it.
    /// </summary>
    private void InitializeCardSlot(CardShopCardSlot cardSlot, bool useLock = true) {
        var cardHolder = cardSlot.transform;
        var newCard = CreateCard(cardHolder);
        cardSlot.SetCard(newCard);
        //Hack to fix missing Visuals box collider
        var cardCollider = newCard.GameObject.GetComponent<BoxCollider>();
        if (cardCollider != null) {
            cardCollider.center = new Vector3(0, -.3f, 0.4f);
            cardCollider.size = new Vector3(1.3f, 3, 1);
        }
        
        var newBuyButton = CreateBuyButton(cardHolder);
        cardSlot.SetBuyButton(newBuyButton);

        if (useLock) {
            var newLockButton = CreateLockButton(cardHolder);
            cardSlot.SetLockButton(newLockButton);
        }

        var newCostSign = CreateCostSign(cardHolder);
        cardSlot.costSign = newCostSign;

        var coinParticles = CreateCoinParticles(cardHolder);
        cardSlot.coinParticles = coinParticles;

        var cantAffordGo = CreateCantAffordGo(cardHolder);
        cardSlot.cantAffordSign = cantAffordGo;

        cardSellTransform.parent = cardHolder;
        cardSellTransform.localPosition = Vector3.zero;

        cardSlot.gameObject.SetActive(false);
    }

    /// <summary>
    /// Finishes the coin flip: normalizedTime above 1 means layer 0's current state has played
    /// through once. Nulling the callback makes it fire a single time even though the flag stays
    /// set.
    /// </summary>
    private void Update() {
        if (coinFlipAnimationStarted) {
            if (1f <
                coinFlipAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime) {
                coinFlipOnDone?.Invoke();
                coinFlipOnDone = null;
            }
        }
    }

    /// <summary>
    /// The limited slot shares the buy callback with the grid slots but gets no lock callback, as
    /// it has no lock button.
    /// </summary>
    public void SetBuyCardButtonListeners(Action<CardShopCardSlotBase> onBuyCardButtonClicked) {
        for (int i = 0; i < cardSlots.Length; i++) {
            cardSlots[i].SetButtonClickedCallback(onBuyCardButtonClicked);
        }

        limitedCardSlot.SetButtonClickedCallback(onBuyCardButtonClicked);
    }

    public void SetLockCardButtonListeners(Action<int> onLockCardButtonClicked) {
        for (int i = 0; i < cardSlots.Length; i++) {
            cardSlots[i].SetLockButtonClickedCallback(onLockCardButtonClicked);
        }
    }


    /// <summary>
    /// Each click plays the button's coin particles, closes its lore board, reports the unit type
    /// and index, then hides the button. Assigning clickCallback replaces any earlier handler, so
    /// calling Show again does not stack handlers.
    /// </summary>
    public void SetBuyUnitButtonListener(Action<BoardPieceId, int> onBuyCardButtonClicked) {
        for (int i = 0; i < buyEnemyButtons.Count; i++) {
            var button = buyEnemyButtons[i];
            // Copied into a per-iteration local so each closure keeps its own index; capturing i
            // would give every button the final loop value.
            int shopUnitIndex = i;

            button.buyButton.clickCallback = () => {
                button.coinParticles.GetComponent<ParticleSystem>().Play();
                button.HideLoreBoard();
                onBuyCardButtonClicked.Invoke(button.enemyType, shopUnitIndex);
                button.gameObject.SetActive(false);
            };
        }
    }

    public void SetLockUnitButtonListener(Action<int> onLockCardButtonClicked) {
        for (int i = 0; i < buyEnemyButtons.Count; i++) {
            BuyEnemyButton button = buyEnemyButtons[i];
            int shopUnitIndex = i;

            button.lockButton.SetButtonClickedCallback(() => onLockCardButtonClicked.Invoke(shopUnitIndex));
        }
    }

    /// <summary>
    /// Particles are scaled to half the card scale; for example cardScale 0.4 gives 0.2 on each
    /// axis.
    /// </summary>
    private GameObject CreateCoinParticles(Transform parent) {
        GameObject coinParticlesGo = Instantiate(cardBuyParticles, parent, true);
        coinParticlesGo.transform.localPosition = Vector3.zero;
        coinParticlesGo.transform.localScale = new Vector3(cardScale / 2, cardScale / 2, cardScale / 2);
        return coinParticlesGo;
    }

    private GameObject CreateCantAffordGo(Transform parent) {
        var cantAffordGo = Instantiate(cantAffordPrefab);
        cantAffordGo.transform.parent = parent;
        // Pushed slightly toward negative z so it sits in front of the card at the slot origin.
        cantAffordGo.transform.localPosition = Vector3.zero + new Vector3(0, 0, -.05f);
        return cantAffordGo;
    }

    private CardShopCostSign CreateCostSign(Transform parent) {
        var newCostSign = Instantiate(costSignPrefab);
        newCostSign.transform.parent = parent;
        newCostSign.transform.localPosition = Vector3.zero;
        return newCostSign.GetComponent<CardShopCostSign>();
    }

    private Card CreateCard(Transform parent) {
        var newCard = Instantiate(CommonRegistry.Instance.cardPrefab);
        newCard.transform.parent = parent;
        newCard.transform.localPosition = Vector3.zero;
        newCard.transform.localScale = new Vector3(cardScale, cardScale, cardScale);
        return Card.BuildShopCard(newCard);
    }

    /// <summary>
    /// Scale is applied before SetParent, which keeps world scale, so the final local scale also
    /// depends on the slot's scale. The button sits 1.2 below the slot center and starts hidden
    /// with an empty callback.
    /// </summary>
    private CardShopBuyButton CreateBuyButton(Transform parent) {
        var newBuyButton = Instantiate(cardBuyButton).GetComponent<CardShopBuyButton>();
        newBuyButton.transform.localScale = new Vector3(buyButtonScale, buyButtonScale, buyButtonScale);
        newBuyButton.transform.SetParent(parent);
        newBuyButton.transform.localPosition = Vector3.zero + new Vector3(0, -1.2f, -0.09f);
        newBuyButton.clickableButton.InitButton(0, "", () => { }, false);
        newBuyButton.SetButtonVisible(false);
        return newBuyButton;
    }

    private CardShopLockButton CreateLockButton(Transform parent) {
        var newLockButton = Instantiate(cardLockButton).GetComponent<CardShopLockButton>();
        newLockButton.transform.localScale = new Vector3(buyButtonScale, buyButtonScale, buyButtonScale);
        newLockButton.transform.SetParent(parent);
        // Placed 1.6 below the slot center, under the buy button at 1.2.
        newLockButton.transform.localPosition = Vector3.zero + new Vector3(0, -1.6f, -0.09f);
        newLockButton.Init();
        newLockButton.SetButtonVisible(false);
        return newLockButton;
    }


    /// <summary>
    /// Places the view at world height yOffset with uniform scale, fills card slots and unit
    /// buttons from the new data, then activates the view.
    /// </summary>
    public override void Refresh(CardShopEntry[] entries, List<PVPShopController.BuyableUnitData> shopUnits,
        ICardCategoryProvider cardCategoryProvider, IPieceConfigProvider pieceConfigProvider) {
        transform.position = new Vector3(0, yOffset, 0);
        transform.localScale = new Vector3(scale, scale, scale);
        UpdateShopCards(entries, cardCategoryProvider);
        UpdateShopUnits(shopUnits, pieceConfigProvider);
        gameObject.SetActive(true);
    }

    public override void Show(PVPShopController.PVPViewShowContainer container) {
        playerShopObjects.SetActive(true);
        spectatorShopObjects.SetActive(false);

        // The mulligan button is only shown while at least one mulligan remains.
        UpdateMulliganButton(container.mulliganAmmount, container.mulliganAmmount > 0);
        SetBuyCardButtonListeners(container.OnCardButtonClicked);
        SetLockCardButtonListeners(container.OnLockCardButtonClicked);
        SetLockUnitButtonListener(container.OnLockUnitButtonClicked);
        SetBuyUnitButtonListener(container.OnBuyUnitButtonClicked);

        readyToExitButton.clickCallback = () => { container.OnReadyToExitButtonClicked(); };
        doneShoppingButton.clickCallback = () => { container.OnDoneShoppingButtonClicked(); };
        mulliganButton.clickCallback = () => { container.OnMulliganButtonClicked(); };

        doneShoppingButton.gameObject.SetActive(true);
        readyToExitButton.gameObject.SetActive(false);
        placeUnitsAndHeroesText.gameObject.SetActive(false);
        waitingForOtherPlayersToFinishText.gameObject.SetActive(false);
        // Clears the coin flip flag so Update stops polling until the next ShowCoinFlip.
        coinFlipAnimationStarted = false;
    }

    public override void OnDoneShopping() {
        mulliganButtonVisual.buttonVisuals.SetActive(false);
        readyToExitButton.gameObject.SetActive(true);
        placeUnitsAndHeroesText.gameObject.SetActive(true);
        doneShoppingButton.gameObject.SetActive(false);
        // Switches miniatures to the grabbing mode for placing units and heroes once shopping
        // ends.
        BaseGrabbableMiniature.grabMode = BaseGrabbableMiniature.GrabMode.PVPStartingPhaseGrabbing;
        DisableBackgroundObjects();
        HideCardSlots();
        HideEnemyButtons();
        HideEnemyButtons();
    }

    public override void OnReadyToExit() {
        readyToExitButton.gameObject.SetActive(false);
        placeUnitsAndHeroesText.gameObject.SetActive(false);
        waitingForOtherPlayersToFinishText.gameObject.SetActive(true);
        doneShoppingButton.gameObject.SetActive(false);
        // After the player is ready, miniatures can no longer be grabbed.
        BaseGrabbableMiniature.grabMode = BaseGrabbableMiniature.GrabMode.PVPStartingPhaseNoGrabbing;
    }

    public override void ShowCoinFlip(Team startingTeam, Action onDone) {
        coinFlipObject.SetActive(true);
        waitingForOtherPlayersToFinishText.gameObject.SetActive(false);

        // Team.One plays the blue flip and Team.Two the yellow one; any other value plays nothing,
        // but the flag and callback below are still set.
        switch (startingTeam) {
            case Team.One:
                coinFlipAnimator.Play("PVPCoinFlipAnimBlue");
                break;
            case Team.Two:
                coinFlipAnimator.Play("PVPCoinFlipAnimYellow");
                break;
        }

        coinFlipAnimationStarted = true;
        coinFlipOnDone = onDone;
    }

    public override void HideCoinFlip() {
        coinFlipObject.SetActive(false);
    }


    public override void ShowSpectatorShop() {
        playerShopObjects.SetActive(false);
        spectatorShopObjects.SetActive(true);
    }

    /// <summary>
    /// Zeroing y keeps the rotation to yaw only, so the view stays upright. Forward is set opposite
    /// the camera direction, pointing horizontally away from the active camera.
    /// </summary>
    public override void RotateViewToPlayer() {
        Vector3 lookNormal = Prototyping.RG.ActiveCamera.transform.position - transform.position;
        lookNormal.y = 0;

        transform.forward = -lookNormal;
    }

    /// <summary>
    /// nameTagSlot indexes playerNameTags directly and must be in range. The portrait falls back to
    /// unknownPortraitImage when no profile picture is found; CosmeticsArtConfig must already have
    /// been set through Init.
    /// </summary>
    public override void SetNameTag(int nameTagSlot, string nickname, Color color, BoardPieceId icon) {
        playerNameTags[nameTagSlot].SetPlayerName(nickname, false);
        playerNameTags[nameTagSlot].SetPlayerNameColor(color);
        playerNameTags[nameTagSlot].gameObject.SetActive(true);
        playerNameTags[nameTagSlot].portraitRenderer.sprite =
            CosmeticsArtConfig.GetProfilePicture(icon) ?? playerNameTags[nameTagSlot].unknownPortraitImage;
    }

    /// <summary>
    /// Slot i shows entries[i] and slots past the entry count are hidden. Cards fill rows left to
    /// right, and row moves up by rowSpacing after cardsPerRow cards. With cardsPerRow 6 and
    /// columnSpacing 1, centerOffset.x is -(3)*(0.5) = -1.5, so columns 0 to 5 land at x = -1.5 to
    /// 3.5.
    /// </summary>
    private void UpdateShopCards(CardShopEntry[] entries, ICardCategoryProvider cardCategoryProvider) {
        Vector3 centerOffset = new Vector3(-(cardsPerRow / 2f) * (columnSpacing / 2), 0f, 0f);
        int row = 0;
        int column = 0;
        int cardIndex = 0;
        for (int i = 0; i < cardSlots.Length; i++) {
            bool cardExists = cardIndex < entries.Length;
            var cardSlot = cardSlots[i];
            // Index is set on every slot, hidden or not, so it always matches the slot's array
            // position.
            cardSlot.Index = i;
            var centeredColumn = column;
            if (!cardExists) {
                cardSlot.gameObject.SetActive(false);
                cardIndex++;
            } else {
                // column resets at cardsPerRow, so this extra one-column shift only applies when
                // cardsPerRow is above 10.
                if (column >= 10) {
                    centeredColumn += 1;
                }

                var entry = entries[cardIndex];
                var category = cardCategoryProvider.GetCardCategory(entry.card);
                SetupCardSlot(cardSlot, entry, category);
                float x = centerOffset.x + columnSpacing * (centeredColumn);
                float y = row * rowSpacing;

                cardSlot.gameObject.transform.localPosition = new Vector3(x, y, 0);
                cardIndex++;
                column++;
                if (column >= cardsPerRow) {
                    column = 0;
                    row++;
                }
            }
        }
    }

    /// <summary>
    /// Reactivates and resets a slot, then shows the entry's card as an ungrabbable Item with the
    /// given category and enables its buy button. The cost goes to the sign text, the slot's cost
    /// field read by UpdateCanAfford, and SetCardPrice.
    /// </summary>
    private void SetupCardSlot(CardShopCardSlot cardSlot, CardShopEntry cardShopEntry, CardCategory cardCategory) {
        cardSlot.gameObject.SetActive(true);
        cardSlot.Reset();
        cardSlot.card.GameObject.SetActive(true);
        cardSlot.card.SetAbility(new Item() {
            abilityKey = cardShopEntry.card
        }, cardCategory, null);
        cardSlot.card.Grabbable.isGrabbable = false;
        cardSlot.SetButtonEnabled(true);

        cardSlot.costSign.transform.localPosition = new Vector3(0, costSignOffsetY, -.1f);
        cardSlot.costSign.text.text = $"<sprite=0> {cardShopEntry.cost}";
        cardSlot.cost = cardShopEntry.cost;
        cardSlot.SetCardPrice(cardShopEntry.cost);
        cardSlot.gameObject.transform.localScale = new Vector3(scale, scale, scale);
    }

    /// <summary>
    /// The limited card is always given the ChestCard category, and the grid is shifted to make
    /// room for it.
    /// </summary>
    public override void UpdateLimitedCard(CardShopEntry limitedShopCard, ICardCategoryProvider categoryProvider) {
        limitedCardSlot.transform.parent.gameObject.SetActive(true);
        SetupCardSlot(limitedCardSlot, limitedShopCard, CardCategory.ChestCard);
        UpdateCardSlotsRootPosition(isLimitedCardActive: true);
    }

    public override void HideLimitedCard() {
        limitedCardSlot.transform.parent.gameObject.SetActive(false);
        UpdateCardSlotsRootPosition(isLimitedCardActive: false);
    }

    /// <summary>
    /// Only x changes; the root's y and z stay as they were.
    /// </summary>
    private void UpdateCardSlotsRootPosition(bool isLimitedCardActive) {
        Transform cardSlotsRootTransform = cardSlotsRoot.transform;
        Vector3 currentLocalPosition = cardSlotsRootTransform.localPosition;
        currentLocalPosition.x = isLimitedCardActive ? cardSlotsRootPosition : cardSlotsRootPositionNoLimitedCard;
        cardSlotsRootTransform.localPosition = currentLocalPosition;
    }

    /// <summary>
    /// Buttons past the unit count are hidden. Each shown button gets its type, cost and stats from
    /// GetPieceStats and is re-enabled, since buying a unit disables and hides its button.
    /// </summary>
    private void UpdateShopUnits(List<PVPShopController.BuyableUnitData> shopUnits,
        IPieceConfigProvider pieceConfigProvider) {
        for (int i = 0; i < buyEnemyButtons.Count; i++) {
            BuyEnemyButton enemyButton = buyEnemyButtons[i];
            if (i < shopUnits.Count) {
                enemyButton.enemyType = shopUnits[i].boardPieceId;
                enemyButton.cost = shopUnits[i].cost;
                enemyButton.UpdateButton(GetPieceStats(shopUnits[i].boardPieceId, pieceConfigProvider));
                var cleb = enemyButton.GetComponent<ClickableButton>();
                enemyButton.gameObject.SetActive(true);
                cleb.ButtonDisabled = false;
                enemyButton.gameObject.SetActive(true);
            } else {
                enemyButton.gameObject.SetActive(false);
            }
        }
    }

    public override void UpdateMoneySign(int goldAmount) {
        moneySignText.text = $"<sprite=0> {goldAmount}";
    }

    /// <summary>
    /// A unit is affordable when its cost is at most the gold; for example cost 3 with 3 gold keeps
    /// the buy and lock buttons visible. Otherwise both are hidden and the can't-afford sign is
    /// shown.
    /// </summary>
    public override void UpdateBuyEnemyButtons(int availableGold) {
        for (int i = 0; i < buyEnemyButtons.Count; i++) {
            BuyEnemyButton enemyButton = buyEnemyButtons[i];
            var cleb = enemyButton.GetComponent<ClickableButton>();
            if (enemyButton.cost > availableGold) {
                cleb.ButtonDisabled = true;
                enemyButton.cantAffordSign.SetActive(true);
                enemyButton.lockButton.gameObject.SetActive(false);
                enemyButton.buyButton.gameObject.SetActive(false);
            } else {
                cleb.ButtonDisabled = false;
                enemyButton.cantAffordSign.SetActive(false);
                enemyButton.lockButton.gameObject.SetActive(true);
                enemyButton.buyButton.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Name tags are reset to the shopping sign and hidden, so they start clean for the next round.
    /// </summary>
    public override void Hide() {
        readyToExitButton.gameObject.SetActive(false);
        doneShoppingButton.gameObject.SetActive(false);

        for (int i = 0; i < playerNameTags.Length; i++) {
            playerNameTags[i].shoppingSign.SetActive(true);
            playerNameTags[i].readySign.SetActive(false);

            playerNameTags[i].gameObject.SetActive(false);
        }
    }

    public override void UpdateMulliganButton(int mulliganAmmount, bool showMulliganButton,
        bool wasPurchased = false) {
        mulliganButtonVisual.mulligansLeftText.text = mulliganAmmount + " left";

        // Coin particles play only when the update comes from a purchase.
        if (wasPurchased) {
            mulliganButtonVisual.coinParticleSystem.Play();
        }

        mulliganButtonVisual.buttonVisuals.SetActive(showMulliganButton);
    }

    public void HideCardSlots() {
        for (int i = 0; i < cardSlots.Length; i++) {
            cardSlots[i].gameObject.SetActive(false);
        }

        limitedCardSlot.transform.parent.gameObject.SetActive(false);
    }

    public void HideEnemyButtons() {
        for (int i = 0; i < buyEnemyButtons.Count; i++) {
            buyEnemyButtons[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Uses the cost stored by SetupCardSlot; a cost equal to the current gold counts as
    /// affordable.
    /// </summary>
    public override void UpdateCanAfford(int currentGold) {
        for (int i = 0; i < cardSlots.Length; i++) {
            var shopCard = cardSlots[i];
            shopCard.SetCardAvailableToPlayer(shopCard.cost <= currentGold);
        }

        limitedCardSlot.SetCardAvailableToPlayer(limitedCardSlot.cost <= currentGold);
        UpdateBuyEnemyButtons(currentGold);
    }

    public override void TogglePlayerShoppingHighlight(int slot, bool isShopping) {
        playerNameTags[slot].SetIsHighlighted(isShopping);
    }

    /// <summary>
    /// At most one sign is active; Waiting matches none, so no sign shows.
    /// </summary>
    public override void ChangeShopStatus(int slot,
        ShopStatus shopStatus) {
        playerNameTags[slot].shoppingSign.SetActive(shopStatus == ShopStatus.Shopping);
        playerNameTags[slot].finishedShoppingSign.SetActive(shopStatus == ShopStatus.FinishedShopping);
        playerNameTags[slot].placingUnitsSign.SetActive(shopStatus == ShopStatus.PlacingUnits);
        playerNameTags[slot].readySign.SetActive(shopStatus == ShopStatus.Ready);
    }

    public override void UpdateCardCount(int numCards, int maxCards) {
        cardsInHandLocalizedText.SetTemplateArgument(0, numCards);
        cardsInHandLocalizedText.SetTemplateArgument(1, maxCards);
        // Red only when the count exactly equals the maximum; any other count uses the color
        // captured in Awake.
        cardsInHandText.color = numCards == maxCards ? Color.red : defaultCardsInHandTextColor;
    }

    public void UpdateSellPrice(int sellPrice) {
        // The argument carries its own line break and coin sprite before the price.
        sellPriceLocalizedText.SetTemplateArgument(0, $"\n<sprite=0> {sellPrice}");
    }

    /// <summary>
    /// The price text and the sell box text are toggled opposite each other by this method and
    /// ShowSellPrice.
    /// </summary>
    public void HideSellPrice() {
        sellPriceLocalizedText.gameObject.SetActive(false);
        sellCardBoxText.SetActive(true);
    }

    public void ShowSellPrice() {
        sellPriceLocalizedText.gameObject.SetActive(true);
        sellCardBoxText.SetActive(false);
    }

    public override Transform GetCardSellTransform() {
        return cardSellTransform;
    }

    /// <summary>
    /// Slots or buttons past the end of an array are shown unlocked. The limited card slot is not
    /// touched.
    /// </summary>
    public override void UpdateLockedState(bool[] lockedCardState, bool[] lockedUnitsState) {
        for (int i = 0; i < cardSlots.Length; i++) {
            cardSlots[i].SetIsLocked(i < lockedCardState.Length && lockedCardState[i]);
        }

        for (int i = 0; i < buyEnemyButtons.Count; i++) {
            buyEnemyButtons[i].lockButton.SetIsLocked(i < lockedUnitsState.Length && lockedUnitsState[i]);
        }
    }

    public override void DisableBackgroundObjects() {
        shopBackground.SetActive(false);
        shopHeader.SetActive(false);

        moneySignGameObject.SetActive(false);
        cardCounterGameObject.SetActive(false);
        unitStandGameObject.SetActive(false);
    }

    public override void EnableBackgroundObjects() {
        shopBackground.SetActive(true);
        shopHeader.SetActive(true);

        moneySignGameObject.SetActive(true);
        cardCounterGameObject.SetActive(true);
        unitStandGameObject.SetActive(true);
    }
}
