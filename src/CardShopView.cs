/*
 * Runs the VR card shop display. InitializeCardSlots gives every slot a card, buy button, cost
 * sign, coin particles and can't-afford sign once. PrepareCardShopForAdventure then reads column
 * spacing and the sell slot index from the configuration, and Show lays the offered cards out in a
 * grid facing the player. UpdateCustomerFunds marks each slot affordable against the customer's
 * gold. A save menu previews metadata for one save slot at a time, and the saveSlot field it keeps
 * is also what the save button passes on when clicked.
 */
using System;
using System.Collections.Generic;
using Boardgame;
using Boardgame.BoardEntities;
using static Boardgame.BoardEntities.Inventory;
using Boardgame.Cards;
using Fidelity.Localization;
using Fidelity.Singleton;
using Photon.Pun;
using Prototyping;
using TMPro;
using UnityEngine;

public class CardShopView : CardShopViewBase {
    public TMP_Text moneySignText;
    public GameObject costSignPrefab;
    public GameObject cantAffordPrefab;
    public GameObject cardBuyButton;
    public GameObject cardBuyParticles;
    public GameObject shopBackground;
    public GameObject shopHeader;
    public CardShopCardSlot[] cardSlots;
    public ClickableButton readyToExitButton;
    
    [SerializeField] private LocalizedText sellPriceLocalizedText;
    [SerializeField] private GameObject sellCardBoxText;
    
    /// <summary>
    /// Set by InjectContext; ShowSaveMenu and ShowSaveDataForSlot read it, so injection must happen
    /// before the save menu opens.
    /// </summary>
    private SaveGameManager saveGameManager;
    /// <summary>
    /// Cast from the base's playerPartyView in SubclassAwake; every party display call in this
    /// class goes through it.
    /// </summary>
    private VrPlayerPartyShopView vrPlayerPartyShopView;
    [SerializeField] private Animator saveMenuNotice;
    [SerializeField] private ClickableButton showSaveMenuButton;
    [SerializeField] private ClickableButton dismissSaveMenuButton;
    [SerializeField] private ClickableButton saveButton;
    [SerializeField] private GameObject saveNavigationButtonsParent;
    [SerializeField] private ClickableButton navigateSaveSlotLeftButton;
    [SerializeField] private ClickableButton navigateSaveSlotRightButton;
    [SerializeField] private Animator saveMenuAnimation;
    [SerializeField] private LocalizedText saveSlotText;
    /// <summary>
    /// Slot currently previewed in the save menu; navigation changes it and the save button's
    /// callback reads it at click time.
    /// </summary>
    private int saveSlot;
    [SerializeField] private LocalizedText saveMetadataAdventure;
    [SerializeField] private LocalizedText saveMetadataFloor;
    [SerializeField] private LocalizedText saveMetadataPlayTime;
    [SerializeField] private LocalizedText saveMetadataControlTitle;
    [SerializeField] private LocalizedText saveMetadataControlText;
    [SerializeField] private GameObject[] savePlayerNameplate;
    [SerializeField] private LocalizedText[] saveMetadataPlayerNickname;
    [SerializeField] private TMP_Text[] saveMetadataPlayerNicknameText;
    [SerializeField] private LocalizedText[] saveMetadataHeroPiece;
    [SerializeField] private LocalizedText[] saveMetadataHeroGold;
    /// <summary>
    /// Drop point for selling dragged cards; PrepareCardShopForAdventure reparents it under the
    /// sell slot and GetSellCardSlotTransform hands it out.
    /// </summary>
    public Transform cardSellTransform;
    [SerializeField]
    private float yOffset;

    [SerializeField] private float rowSpacing;
    [SerializeField] private float costSignOffsetY;
    [SerializeField] private float scale;
    [SerializeField] private float buyButtonScale;
    [SerializeField] private float cardScale;
    
    /// <summary>
    /// Default only; PrepareCardShopForAdventure overwrites it from the configuration before
    /// layout.
    /// </summary>
    private float variableColumnSpacing = 2.5f;
    /// <summary>
    /// Index of the slot that shows no card and hosts the sell drop point; pricing and card setup
    /// skip it.
    /// </summary>
    private int variableSellCardSlot = 5;
    /// <summary>
    /// Horizontal direction from the camera toward the shop, set by UpdateViewToPlayerOffset and
    /// used as the shop's facing.
    /// </summary>
    private Vector3 forwardOffset;
    /// <summary>
    /// Zero unless hand tracking is in use; then it is forwardOffset times -9, e.g. forwardOffset
    /// (0,0,1) gives (0,0,-9), pulling the shop nine units back toward the camera side.
    /// </summary>
    private Vector3 xzOffset = Vector3.zero;
    private const float xzOffsetScale = -9f;
    
    public override void InjectContext(GameContext gameContext) {
        saveGameManager = gameContext.saveGameManagerHolder.instance;
    }

    /// <summary>
    /// Button ids 0 to 4 are taken here, and the save button later uses 5.
    /// </summary>
    protected override void SubclassAwake() {
        vrPlayerPartyShopView = playerPartyView as VrPlayerPartyShopView;
        vrPlayerPartyShopView.SetAllPlayersAsShopping();
        vrPlayerPartyShopView.HideAllPlayerInfos();
        // The empty handler is replaced by SetReadyButtonClickedCallback, which overwrites
        // clickCallback.
        readyToExitButton.InitButton(0, "", () => { }, false);
        readyToExitButton.gameObject.SetActive(false);
        showSaveMenuButton.InitButton(1, "", ShowSaveMenu, false);
        dismissSaveMenuButton.InitButton(2, "", HideSaveMenu, false);
        navigateSaveSlotLeftButton.InitButton(3, "", NavigateSaveDown, false);
        navigateSaveSlotRightButton.InitButton(4, "", NavigateSaveUp, false);
    }

    /// <summary>
    /// Opens the save menu on the game's current slot, or on the default skirmish slot when there
    /// is none.
    /// </summary>
    private void ShowSaveMenu() {
        saveMenuAnimation.gameObject.SetActive(true);
        saveMenuNotice.gameObject.SetActive(true);
        saveMenuAnimation.SetBool("ShowSettings", true);
        saveMenuNotice.SetBool("Enabled", true);
        showSaveMenuButton.gameObject.SetActive(false);
        saveSlot = saveGameManager.currentSlot;

        // A current slot of -1 means no slot is bound yet, so the player may browse slots;
        // otherwise navigation is hidden and saving stays on the current slot.
        if (saveSlot == -1) {
            saveNavigationButtonsParent.SetActive(true);
            saveSlot = SaveGameManager.GetDefaultSaveSlot(GameHub.GameModeSkirmish);
        } else {
            saveNavigationButtonsParent.SetActive(false);
        }
        
        ShowSaveDataForSlot(saveSlot);
    }

    /// <summary>
    /// Starts the animator back toward idle; the objects are only deactivated once
    /// CloseAfterAnimation sees the idle state.
    /// </summary>
    public override void HideSaveMenu() {
        saveMenuAnimation.SetBool("BackToIdle", true);
        saveMenuNotice.SetBool("Enabled", false);
        StartCoroutine(CloseAfterAnimation());
    }
    
    /// <summary>
    /// Polls layer 0 every frame until its state carries the Idle tag; if that state is never
    /// reached the menu objects stay active.
    /// </summary>
    private System.Collections.IEnumerator CloseAfterAnimation() {
        while (!saveMenuAnimation.GetCurrentAnimatorStateInfo(0).IsTag("Idle"))
            yield return null;
        saveMenuNotice.gameObject.SetActive(false);
        saveMenuAnimation.gameObject.SetActive(false);
        showSaveMenuButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Fills the save preview for one slot: title by adventure, then play time, floor and control
    /// type, then up to four player nameplates.
    /// </summary>
    private void ShowSaveDataForSlot(int slot) {
        saveSlotText.ShowRawText("#" + SaveGameManager.GetUserFacingSaveSlot(slot));
        
        var save = saveGameManager.GetSaveAtSlot(saveSlot);
        // A slot with no save falls back to SaveFileMetaDataCollector.Empty.
        var data = save?.GetMetaDataFromSaveFile() ?? SaveFileMetaDataCollector.Empty;
        switch (data.gameConfig) {
            // An empty slot clears every text and hides the control title; other configs set only
            // the title here, and the rest is filled below.
            case GameConfigType.None:
                saveMetadataAdventure.ShowString("Ui/saveFile/empty");
                saveMetadataFloor.ShowRawText("");
                saveMetadataPlayTime.ShowRawText("");
                saveMetadataControlTitle.gameObject.SetActive(false);
                saveMetadataControlText.ShowRawText("");
                break;
            case GameConfigType.Elven:
                saveMetadataAdventure.ShowString("Lore/adventure/blackSarcophagus/title");
                break;
            case GameConfigType.Sewers:
                saveMetadataAdventure.ShowString("Lore/adventure/ratKing/title");
                break;
            case GameConfigType.Forest:
                saveMetadataAdventure.ShowString("Lore/adventure/rootsOfEvil/title");
                break;
            // An unknown config gets a blank title but still receives play time, floor and control
            // text below, since it is not None.
            default:
                saveMetadataAdventure.ShowRawText("");
                break;
        }
    
        if (data.gameConfig != GameConfigType.None) {
            // Integer duration split into hours and leftover minutes: 7500 gives hours 2 and
            // minutes 7500/60 - 120 = 5.
            int hours = (int) Math.Floor(data.totalGameDuration / 3600f);
            int minutes = (data.totalGameDuration / 60) - (hours*60);
        
            saveMetadataPlayTime.ShowRawText(string.Format(Singleton<Locale>.Instance.GetString("Ui/saveFile/playTime"), hours, minutes));

            // Floors and shops alternate, so a shop shares the floor of the level before it.
            int floor = data.currentLevelIndex / 2 + 1;
            // E.g. level index 3 gives 3/2 + 1 = 2, the same floor as index 2.
            saveMetadataFloor.ShowRawText(string.Format(Singleton<Locale>.Instance.GetString("Ui/saveFile/floor"), floor));
            saveMetadataControlTitle.gameObject.SetActive(true);
            // The label key is built from the control type's enum name.
            saveMetadataControlText.ShowRawText(string.Format(Singleton<Locale>.Instance.GetString($"Ui/mainMenu/play/hostGame/{data.controlType}Label")));
        }
    
        // Null player metadata counts as zero players, so all four nameplates are blanked.
        var playerCount = data.playerMetaData?.Length ?? 0;
        var slottedPlayersByNickname = new Dictionary<string, List<int>>();
        var isDoublesControlScheme = data.controlType == LevelSequence.ControlType.TwoHeroes;
        // The four nameplate arrays are indexed 0 to 3; rows past playerCount are hidden and
        // cleared.
        for (int i = 0, playerMax = 4; i < playerMax; i++) {
            if (data.playerMetaData != null && i < playerCount) {
                var nickname = data.playerMetaData[i].nickname;
                
                // Keep track of how many of each player exist, so that we may color any duplicates to distinguish them
                if (!slottedPlayersByNickname.TryAdd(nickname, new List<int> {
                    slottedPlayersByNickname.Count
                })) 
                    slottedPlayersByNickname[nickname].Add(slottedPlayersByNickname.Count);
                
                var heroPieceId = data.playerMetaData[i].pieceId;
                var heroTitle = Localization.MotherbrainLocalization.GetHeroTitle(heroPieceId);

                // The list's first entry is the nickname's order of first appearance among
                // distinct names, and each repeat appends the distinct count at that moment. For
                // nicknames A, B, A, the third row gets list [0, 2]: first index 0, one duplicate.
                var slotIndices = slottedPlayersByNickname[nickname];
                var firstSlotIndex = slotIndices[0];
                var totalDuplicates = slotIndices.Count - 1; // Tell us how many total slots with this nickname we know of
                                
                // Doubles colouring uses both the first index and the duplicate count, while
                // singles uses only the first index, so repeated nicknames share a colour in
                // singles.
                savePlayerNameplate[i].SetActive(true);
                saveMetadataPlayerNickname[i].ShowRawText(data.playerMetaData[i].nickname);

                // Color the name depending on if it's singles or doubles
                saveMetadataPlayerNicknameText[i].color = isDoublesControlScheme 
                    ? CommonRegistry.Instance.colorConfigs.GetColorForDoublesPlayerSlot(firstSlotIndex, totalDuplicates) 
                    : CommonRegistry.Instance.colorConfigs.GetColorForSinglesPlayerSlot(firstSlotIndex);

                saveMetadataHeroPiece[i].ShowString(heroTitle);

                // Gold is shown after the sprite-0 icon.
                saveMetadataHeroGold[i].ShowRawText(string.Format(Singleton<Locale>.Instance.GetString("<sprite=0> {0}"), data.playerMetaData[i].gold));
            } else {
                savePlayerNameplate[i].SetActive(false);
                saveMetadataPlayerNickname[i].ShowRawText("");
                saveMetadataHeroPiece[i].ShowRawText("");
                saveMetadataHeroGold[i].ShowRawText("");
            }
        }
    }
    
    /// <summary>
    /// SaveGameManager picks the neighbouring skirmish slot, then the preview is refreshed for it.
    /// </summary>
    private void NavigateSaveDown() {
        var gameModeSkirmish = GameHub.GameModeSkirmish;
        saveSlot = SaveGameManager.GetPreviousSaveSlot(saveSlot, gameModeSkirmish);
        ShowSaveDataForSlot(saveSlot);
    }
        
    private void NavigateSaveUp() {
        var gameModeSkirmish = GameHub.GameModeSkirmish;
        saveSlot = SaveGameManager.GetNextSaveSlot(saveSlot, gameModeSkirmish);
        ShowSaveDataForSlot(saveSlot);
    }
    
    /// <summary>
    /// Applies per-adventure layout settings and deactivates every slot until Show decides which to
    /// display.
    /// </summary>
    public override void PrepareCardShopForAdventure(CardShopConfiguration cardShopConfiguration) {
        base.PrepareCardShopForAdventure(cardShopConfiguration);
        variableColumnSpacing = cardShopConfiguration.columnSpacing;
        variableSellCardSlot = cardShopConfiguration.sellCardSlot;
        for (int index = 0, len = cardSlots.Length; index < len; index++) {
            var cardSlot = cardSlots[index];
            var cardSlotTransform = cardSlot.transform;

            // Only the matching index receives the sell drop point; if sellCardSlot is outside the
            // slot range, the drop point is not moved.
            if (index == variableSellCardSlot) {
                cardSellTransform.parent = cardSlotTransform;
                cardSellTransform.localPosition = Vector3.zero;
            }
            
            // The sell slot keeps its card object but hides it.
            cardSlot.SetCardVisible(!(index == variableSellCardSlot));
            cardSlot.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Each child is instantiated with worldPositionStays true and then has its local position
    /// reset, so it sits on its slot's origin.
    /// </summary>
    protected override void InitializeCardSlots() {
        for (int index = 0, len = cardSlots.Length; index < len; index++) {
            var cardSlot = cardSlots[index];
            var cardSlotTransform = cardSlot.transform;
            Card card = CreateCard(cardSlotTransform);
            cardSlot.SetCard(card);
            CardShopBuyButton buyButton = CreateBuyButton(cardSlotTransform);
            cardSlot.SetBuyButton(buyButton);
            CardShopCostSign costSign = CreateCostSign(cardSlotTransform);
            cardSlot.costSign = costSign;
            GameObject coinParticles = CreateCoinParticles(cardSlotTransform);
            cardSlot.coinParticles = coinParticles;
            GameObject cantAffordSign = CreateCantAffordGo(cardSlotTransform);
            cardSlot.cantAffordSign = cantAffordSign;
            cardSlot.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A slot can be shown only while populated, so the default false hides all of them.
    /// </summary>
    public override void SetCardSlotsVisibility(bool state = false) {
        foreach (var cardSlot in cardSlots) {
            cardSlot.SetActive(state && cardSlot.IsPopulated);
        }
    }

    /// <summary>
    /// Particles use half the card scale.
    /// </summary>
    private GameObject CreateCoinParticles(Transform parent) {
        GameObject go = Instantiate(cardBuyParticles, parent, true);
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = new Vector3(cardScale / 2, cardScale / 2, cardScale / 2);
        return go;
    }

    /// <summary>
    /// Offset -0.05 along the slot's local z, the same as the buy button.
    /// </summary>
    private GameObject CreateCantAffordGo(Transform parent) {
        GameObject go = Instantiate(cantAffordPrefab, parent, true);
        go.transform.localPosition = new Vector3(0, 0, -0.05f);
        return go;
    }

    private CardShopCostSign CreateCostSign(Transform parent) {
        GameObject go = Instantiate(costSignPrefab, parent, true);
        go.transform.localPosition = Vector3.zero;
        return go.GetComponent<CardShopCostSign>();
    }

    /// <summary>
    /// Places a scaled card prefab on the slot and lets Card.BuildShopCard wrap it.
    /// </summary>
    private Card CreateCard(Transform parent) {
        var go = Instantiate(CommonRegistry.Instance.cardPrefab, parent, true);
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = new Vector3(cardScale, cardScale, cardScale);
        return Card.BuildShopCard(go);
    }

    /// <summary>
    /// The button is scaled before SetParent, which keeps world scale by default, so its final
    /// local scale is adjusted against the slot's scale.
    /// </summary>
    private CardShopBuyButton CreateBuyButton(Transform parent) {
        CardShopBuyButton buyButton = Instantiate(cardBuyButton).GetComponent<CardShopBuyButton>();
        Transform buyButtonTransform = buyButton.transform;
        buyButtonTransform.localScale = new Vector3(buyButtonScale, buyButtonScale, buyButtonScale);
        buyButtonTransform.SetParent(parent);
        buyButtonTransform.localPosition = new Vector3(0, 0, -0.05f);
        // Registered with an empty handler; SetCardBuyButtonClickedCallback later assigns the real
        // one through the slot.
        buyButton.clickableButton.InitButton(0, "", () => { }, false);
        buyButton.SetButtonVisible(false);
        return buyButton;
    }

    /// <summary>
    /// Positions and orients the whole shop, then walks the slots in order, placing them row by row
    /// and filling each with the next offered card.
    /// </summary>
    protected override void Show(CardShopEntry[] buyableCards, ICardShopInfoProvider cardShopInfoProvider, CardShopConfiguration cardShopConfiguration, int buyableCardsPerRow) {
        this.transform.position = new Vector3(xzOffset.x, yOffset, xzOffset.z);
        this.transform.forward = forwardOffset;
        this.transform.localScale = new Vector3(scale, scale, scale);
        
        var tempColumnIndex = cardShopConfiguration.insertTempColumnAt;
        // Rows are centred on x = 0: with 4 cards per row and spacing 2.5, start is -5 and columns
        // land at -5, -2.5, 0 and 2.5.
        Vector3 start = new Vector3(-(buyableCardsPerRow / 2f) * variableColumnSpacing, 0, 0);
        int row = 0;
        int column = 0;
        int index = 0;

        List<int> currentPurchasedCards = cardShopInfoProvider.GetCurrentPurchasedCards();
        for (int i = 0; i < cardSlots.Length; i++) {
            // A slot whose index is in the purchased list is left empty but still consumes its
            // entry in buyableCards, so later cards keep their original slots.
            bool populated = index < buyableCards.Length && !currentPurchasedCards.Contains(i);
            CardShopCardSlot currentCardSlot = cardSlots[i];
            currentCardSlot.Index = i;

            var columnIndex = column;
            if (populated) {
                // Columns at or past insertTempColumnAt shift one place right: with
                // insertTempColumnAt 2, columns 0 and 1 stay and 2 and 3 move to 3 and 4, leaving
                // a gap at 2.
                if (column >= tempColumnIndex) {
                    // The card sell spot is in the middle of the card row, so we put the last
                    // available row next to it
                    columnIndex += 1;
                }
                
                currentCardSlot.gameObject.SetActive(true);
                float x = start.x + variableColumnSpacing * (columnIndex);
                float y = row * rowSpacing;
                currentCardSlot.gameObject.transform.localPosition = new Vector3(x, y, 0);

                // The sell slot is positioned like the others but gets no card and does not
                // advance index.
                if (i != variableSellCardSlot) {
                    //set card
                    currentCardSlot.card.GameObject.SetActive(true);
                    var card = buyableCards[index].card;
                    currentCardSlot.card.SetAbility(new Item { abilityKey = buyableCards[index].card }, cardShopInfoProvider.GetCardCategory(card), null);
                    // Shop cards cannot be grabbed while they are on offer.
                    currentCardSlot.card.Grabbable.isGrabbable = false;
                    currentCardSlot.SetCardConsumed(false);
                    currentCardSlot.SetButtonEnabled(true);
                    // set cost sign
                    currentCardSlot.costSign.transform.localPosition = new Vector3(0, costSignOffsetY, 0);
                    currentCardSlot.costSign.text.text = $"<sprite=0> {buyableCards[index].cost}";
                    currentCardSlot.cost = buyableCards[index].cost;
                
                    currentCardSlot.SetCardPrice(buyableCards[index].cost);
                    // Moves to the next offered card only after a card slot has been filled.
                    index++;
                
                    currentCardSlot.gameObject.transform.localScale = new Vector3(scale, scale, scale);
                }
                
                currentCardSlot.SetPopulated(true);
            } else {
                currentCardSlot.SetActive(false);
                currentCardSlot.SetPopulated(false);
                index++;
            }
            
            // Every slot advances the column, empty ones included, so purchased cards leave gaps
            // in the grid.
            column++;
            if (column >= buyableCardsPerRow) {
                column = 0;
                row++;
            }
        }
        
        readyToExitButton.gameObject.SetActive(true);
        saveMenuAnimation.gameObject.SetActive(false);
        // The save menu button is offered only to the master client, or to anyone when not
        // connected to Photon.
        showSaveMenuButton.gameObject.SetActive(PhotonNetwork.IsMasterClient | !PhotonNetwork.IsConnected);
        
        vrPlayerPartyShopView.SetAllPlayersAsShopping();
        gameObject.SetActive(true);
    }
    
    /// <summary>
    /// Hides the ready button, all player infos and the shop object.
    /// </summary>
    public override void Hide() {
        readyToExitButton.gameObject.SetActive(false);
        vrPlayerPartyShopView.HideAllPlayerInfos();
        gameObject.SetActive(false);
    }
    
    /// <summary>
    /// All player infos are hidden whatever customerSlot is passed.
    /// </summary>
    public override void InitializePlayerInfos(int customerSlot) {
        vrPlayerPartyShopView.HideAllPlayerInfos();
    }

    public override void SetupDirectPlayerPieceSelectionButtons(PieceAndTurnController pieceAndTurnController) {
        // can not choose
    }
    
    public override void SetupPreviousPlayerPieceSelectionButton(Piece previousPiece, PieceAndTurnController pieceAndTurnController) {
        // can not choose
    }

    public override void SetupNextPlayerPieceSelectionButton(Piece nextPiece, PieceAndTurnController pieceAndTurnController) {
       // can not choose
    }

    /// <summary>
    /// Flattens the camera-to-shop vector onto the horizontal plane so the shop turns only around
    /// the vertical axis.
    /// </summary>
    public override void UpdateViewToPlayerOffset() {
        var centerPosition = RG.ActiveCamera.transform.position - transform.position;
        centerPosition.y = 0;

        forwardOffset = -centerPosition.normalized;
        // Show and UpdateMenuPositionOnControlTypeChange read these two values, so this must run
        // before them to take effect.
        xzOffset = MotherbrainGlobalVars.IsUsingHandTracking() ? forwardOffset * xzOffsetScale : Vector3.zero;
    }

    /// <summary>
    /// Cancels any running tween on the shop before tweening over one second to the new spot and
    /// facing, so overlapping tweens do not fight.
    /// </summary>
    public override void UpdateMenuPositionOnControlTypeChange() {
        UpdateViewToPlayerOffset();
        LeanTween.cancel(gameObject);
        LeanTween.move(gameObject, new Vector3(xzOffset.x, yOffset, xzOffset.z), 1.0f).setEaseOutCubic();
        var rot = Quaternion.LookRotation(forwardOffset, Vector3.up).eulerAngles;
        LeanTween.rotate(gameObject, rot, 1.0f).setEaseOutCubic();
    }
    
    /// <summary>
    /// Only the item count is used; the items themselves are ignored.
    /// </summary>
    public override void UpdateCustomerItems(IReadOnlyList<Item> inventoryItems, int maxItemsInInventory) {
        UpdateCardCount(inventoryItems.Count, maxItemsInInventory);
    }
    
    /// <summary>
    /// The max colour applies only when the count equals the maximum exactly.
    /// </summary>
    private void UpdateCardCount(int numCards, int maxCardCount) {
	    bool isMax = numCards == maxCardCount;
        cardsInHandLocalizedText.SetTemplateArgument(0, numCards);
        cardsInHandLocalizedText.SetTemplateArgument(1, maxCardCount);
        cardsInHandText.color = isMax ? cardsInHandMaxColor : defaultCardsInHandTextColor;
    }

    /// <summary>
    /// A slot counts as affordable when its cost is at most the gold held, e.g. cost 5 with gold 5
    /// is available; the sell slot is skipped because it has no cost.
    /// </summary>
    public override void UpdateCustomerFunds(int currentGold) {
	    UpdateMoneySign(currentGold);
        for(int index = 0; index < cardSlots.Length; index++) {
            var cardSlot = cardSlots[index];
            if (index != variableSellCardSlot) {
                cardSlot.SetCardAvailableToPlayer(cardSlot.cost <= currentGold);
            }
        }
    }

    public override void UpdateCustomerPiece(Piece customerPiece, PieceAndTurnController pieceAndTurnController) {
        // nothing to do here
    }
    
    public override void UpdatePreviewedPiece(Piece customerPiece, PieceAndTurnController pieceAndTurnController) {
        // nothing to do here
    }

    /// <summary>
    /// The slot must be a CardShopCardSlot; the cast throws InvalidCastException otherwise.
    /// </summary>
    public override void TriggerCardBuyVFX(CardShopCardSlotBase cardSlot) {
        ((CardShopCardSlot)cardSlot).TriggerBuyVFX();
    }

    /// <summary>
    /// The same callback goes to every slot, the sell slot included.
    /// </summary>
    public override void SetCardBuyButtonClickedCallback(Action<CardShopCardSlotBase> onCardBuyButtonClicked) {
        for (int i = 0, len = cardSlots.Length; i < len; i++) {
            cardSlots[i].SetButtonClickedCallback(onCardBuyButtonClicked);
        }
    }

    public override void SetCardSellButtonClickedCallback(Action<ICardShopCardSlot> onCardSellButtonClicked) {
        // Sell is handled by dragging, cannot be done manually
    }

    public override void SetPreviewHeroButtonClickCallback(Action<int> onShowHeroClicked) {
        // Not used
    }

    public override void SetPlayerDisplaySlotIsShopping(int slot, int pieceId, bool isShopping) {
        vrPlayerPartyShopView.SetPlayerIsShopping(slot, isShopping);
    }
 
    public override void ForceImmediatePlayerUpdates() {
        // do nothing
    }

    public override Transform GetSellCardSlotTransform() {
        return cardSellTransform;
    }

    /// <summary>
    /// A price of 0 or less hides the price text and shows the box text instead.
    /// </summary>
    public override void SetDraggedCardSellPrice(int sellPrice) {
        var canBeSold = sellPrice > 0;
        sellPriceLocalizedText.SetTemplateArgument(0, $"\n<sprite=0> {sellPrice}");
        sellPriceLocalizedText.gameObject.SetActive(canBeSold);
        sellCardBoxText.SetActive(!canBeSold);
    }
    
    public override void SetIsPreview(bool state) {
        // do nothing
    }
    
    public override void SetReadyButtonClickedCallback(Action onReadyButtonClicked) {
        readyToExitButton.clickCallback = onReadyButtonClicked;
    }

    /// <summary>
    /// The lambda reads saveSlot when clicked, so browsing to another slot before clicking changes
    /// which slot is saved.
    /// </summary>
    public override void SetSaveButtonClickedCallback(Action<int> onSaveButtonClicked) {
        saveButton.InitButton(5, "", () => { onSaveButtonClicked(saveSlot); }, false);
    }

    /// <summary>
    /// Only the button component is toggled; its GameObject stays visible.
    /// </summary>
    public override void SetReadyButtonEnabled(bool readyButtonEnabled) {
        readyToExitButton.enabled = readyButtonEnabled;
    }
    
    public override void SetReadyButtonVisible(bool readyButtonVisible) {
        readyToExitButton.gameObject.SetActive(readyButtonVisible);
    }

    public override void SetPreviewHeroButtonsEnabled(bool previewButtonsEnabled) {
        // Unused here
    }
    
    public override void SetWaitingForOtherPlayersMessageVisible(bool waitingForOtherPlayersMessageVisible) {
        // Unused here
    }
    
    /// <summary>
    /// Shows the gold amount after the sprite-0 icon.
    /// </summary>
    private void UpdateMoneySign(int currentGold) {
        moneySignText.text = $"<sprite=0> {currentGold}";
    }
}
