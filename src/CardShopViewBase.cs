/*
 * Defines an abstract card shop view component: subclasses supply every display and callback hook,
 * and the base handles startup and the shop configuration. On Awake it builds the card slots,
 * records the hand-count text's starting color, runs the subclass setup hook and then deactivates
 * its GameObject, so the shop starts hidden. PrepareCardShopForAdventure stores the configuration
 * and its cards-per-row value. The two-argument Show forwards the buyable cards with those stored
 * values to the subclass's Show, so preparation is expected before showing.
 */
using System;
using System.Collections.Generic;
using Boardgame;
using Boardgame.BoardEntities;
using static Boardgame.BoardEntities.Inventory;
using Fidelity.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public abstract class CardShopViewBase : MonoBehaviour
{ 
  public BasePlayerPartyView playerPartyView;
  
  [SerializeField]
  protected TMP_Text cardsInHandText;
  [SerializeField]
  protected Color cardsInHandMaxColor = Color.red;
  [SerializeField]
  protected LocalizedText cardsInHandLocalizedText;

  /// <summary>
  /// Set from cardsInHandText in Awake, so it holds the color the text had before any runtime
  /// change.
  /// </summary>
  protected Color defaultCardsInHandTextColor;

  public abstract void InjectContext(GameContext gameContext);
  protected abstract void Show(CardShopEntry[] buyableCards, ICardShopInfoProvider cardShopInfoProvider, CardShopConfiguration cardShopConfiguration, int buyableCardsPerRow);
  public abstract void Hide();

  protected abstract void InitializeCardSlots();
  public abstract void SetCardSlotsVisibility(bool state = false);

  public abstract void UpdateViewToPlayerOffset();
  public abstract void UpdateMenuPositionOnControlTypeChange();

  public abstract void UpdateCustomerItems(IReadOnlyList<Item> inventoryItems, int maxItemsInInventory);

  public abstract void UpdateCustomerFunds(int currentGold);

  public abstract void UpdateCustomerPiece(Piece customerPiece, PieceAndTurnController pieceAndTurnController);

  public abstract void UpdatePreviewedPiece(Piece previewedPiece, PieceAndTurnController pieceAndTurnController);

  public abstract void TriggerCardBuyVFX(CardShopCardSlotBase cardSlot);

  public abstract void SetCardBuyButtonClickedCallback(Action<CardShopCardSlotBase> onCardBuyButtonClicked);
  public abstract void SetCardSellButtonClickedCallback(Action<ICardShopCardSlot> onCardSellButtonClicked);
  public abstract void SetReadyButtonClickedCallback(Action onReadyButtonClicked);
  public abstract void SetPreviewHeroButtonClickCallback(Action<int> onShowHeroClicked);

  public abstract void SetReadyButtonEnabled(bool readyButtonEnabled);
  public abstract void SetReadyButtonVisible(bool readyButtonVisible);
  public abstract void SetPreviewHeroButtonsEnabled(bool previewButtonsEnabled);

  public abstract void SetWaitingForOtherPlayersMessageVisible(bool waitingForOtherPlayersMessageVisible);

  public abstract void InitializePlayerInfos(int customerSlot);
  public abstract void SetPlayerDisplaySlotIsShopping(int slot, int pieceId, bool isShopping);
  public abstract void SetupDirectPlayerPieceSelectionButtons(PieceAndTurnController pieceAndTurnController);
  public abstract void SetupPreviousPlayerPieceSelectionButton(Piece previousPiece, PieceAndTurnController pieceAndTurnController);
  public abstract void SetupNextPlayerPieceSelectionButton(Piece nextPiece, PieceAndTurnController pieceAndTurnController);
  public abstract void ForceImmediatePlayerUpdates();

  public abstract Transform GetSellCardSlotTransform();

  public abstract void SetDraggedCardSellPrice(int sellPrice);

  public abstract void SetIsPreview(bool state);

  /// <summary>
  /// Called from Awake after the card slots exist and the default text color is recorded, and
  /// before the object is deactivated.
  /// </summary>
  protected virtual void SubclassAwake() { }
  public virtual void HideSaveMenu() { }
  public virtual void SetSaveButtonClickedCallback(Action<int> onSaveButtonClicked) { } 

  private CardShopConfiguration cardShopConfiguration;
  /// <summary>
  /// Cards per row passed to Show; it stays 6 until PrepareCardShopForAdventure copies the
  /// configuration's cardsPerRow.
  /// </summary>
  private int variableCardsPerRow = 6;

  private void Awake()
  {
    // Slots are built before SubclassAwake runs, so subclass setup can rely on them.
    InitializeCardSlots();

    defaultCardsInHandTextColor = cardsInHandText.color;

    SubclassAwake();
    // Deactivating here leaves the shop hidden until something activates it again.
    gameObject.SetActive(false);
  }

  public virtual void PrepareCardShopForAdventure(CardShopConfiguration cardShopConfiguration)
  {
    this.cardShopConfiguration = cardShopConfiguration;
    variableCardsPerRow = this.cardShopConfiguration.cardsPerRow;
  }

  public void Show(CardShopEntry[] buyableCards, ICardShopInfoProvider cardShopInfoProvider)
  {
    // Without a prior PrepareCardShopForAdventure call, the stored configuration is null and the
    // row count is the default 6.
    Show(buyableCards, cardShopInfoProvider, cardShopConfiguration, variableCardsPerRow);
  }
}
