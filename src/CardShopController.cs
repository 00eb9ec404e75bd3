/*
 * Runs the card shop for the local player's heroes. It fills a view with generated cards, turns
 * buy, sell, save and ready clicks into serializable events, and keeps the party display in step
 * with how many heroes each player has confirmed. InjectContext must run before ShowShop, and the
 * inventory-change handler ShowShop adds is removed by HideShop. PrepareShop sets the buying hero
 * (pieceID) and builds its card row from a seeded generator. PreparePreview only changes which of
 * the player's heroes is displayed. readyCountsByPlayerId decides the next hero to shop for and
 * which party slots still show as shopping.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Cards;
using Boardgame.LevelLoading;
using static Boardgame.LevelSequence;
using Boardgame.NonVR;
using Boardgame.PlayerData;
using Boardgame.SerializableEvents;
using Prototyping;
using UnityEngine;
using Random = UnityEngine.Random;

public class CardShopController
{
  private const string LOG_TAG = "CardShopController";

  /// <summary>
  /// Number of party display slots UpdateShoppingStates fills; slots past the heroes it counted are
  /// set to an empty piece that is still shopping.
  /// </summary>
  private const int MAX_HERO_COUNT = 4;
  protected CardShopViewBase view;
  private PlayerDataController playerDataController;
  private SerializableEventQueue serializableEventQueue;
  private AvatarController avatarController;
  private LevelManager levelManager;
  private CardShopConfigurationContainer cardShopConfiguration;
  
  private GameContext gameContext;

  private ICardShopInfoProvider cardShopInfoProvider;

  /// <summary>
  /// Created once in the constructor, so ShowShop adds and HideShop removes this same delegate on
  /// the static Piece.OnInventoryChanged event.
  /// </summary>
  private readonly Piece.CallbackPieceId pieceInventoryChangedDelegate;

  private readonly List<int> readiedPieces = new List<int>();

  /// <summary>
  /// Network ID of the hero that buys and sells; PrepareShop and the ready flow set it.
  /// </summary>
  private int pieceID;
  /// <summary>
  /// Network ID of the hero whose inventory is displayed; it equals pieceID when the player is not
  /// looking at another hero.
  /// </summary>
  private int previewedPieceID;
  /// <summary>
  /// Position in GetSkirmishPlayerPieces of the piece now shopping in skirmish; ShowShop resets it
  /// to 0 and each ready click moves it forward.
  /// </summary>
  private int skirmishPlayerIndex;

  /// <summary>
  /// Last card count and gold pushed to the view, so UpdateCustomerInventory can skip updates when
  /// nothing changed.
  /// </summary>
  private PieceInventoryInfo prevInventory;

  private GameStateMachine gameStateMachine;

  /// <summary>
  /// Seconds between a buy click and sending the buy event, during which the card plays its despawn
  /// effect.
  /// </summary>
  private float cardDespawnTime = 1.2f;
  /// <summary>
  /// Number of buy callbacks still pending; the ready and preview buttons only come back once it
  /// reaches zero.
  /// </summary>
  private int leanTweenCounter;

  /// <summary>
  /// True only for a valid, different hero: pieceID 12 with previewedPieceID 15 gives true, while
  /// previewedPieceID -1 or 12 gives false.
  /// </summary>
  private bool IsPreviewing => previewedPieceID != pieceID && previewedPieceID >= 0;

  public int SkirmishPieces => gameContext.pieceAndTurnController.GetSkirmishPlayerPieces().Count;
  /// <summary>
  /// In skirmish the piece comes from skirmishPlayerIndex, and an index past the end gives null;
  /// otherwise pieceID is looked up among all pieces.
  /// </summary>
  public Piece MyPiece
  {
    get
    {
      if (GameHub.GameModeSkirmish)
      {
        var skirmishPieces = gameContext.pieceAndTurnController.GetSkirmishPlayerPieces();
        if (skirmishPlayerIndex >= skirmishPieces.Count)
        {
          return null;
        }

        return skirmishPieces[skirmishPlayerIndex];
      }

      gameContext.pieceAndTurnController.TryGetPiece(pieceID, out Piece piece, PieceAndTurnController.SearchPiece.All);

      return piece;
    }
  }

  /// <summary>
  /// Set once the player has confirmed all heroes, so that UpdateHeroPreviewButtons stops
  /// rebuilding the previous and next arrows; PrepareShop clears it.
  /// </summary>
  protected bool lockNavigateCardHandsButtons;

  /// <summary>
  /// Count of confirmed heroes per player. UpdateShoppingStates only walks the keys stored here.
  /// </summary>
  private readonly Dictionary<PlayerId, int> readyCountsByPlayerId = new Dictionary<PlayerId, int>();

  /// <summary>
  /// Only players with at least MaxHeroesPerPlayerForGameMode pieces get an entry, or every
  /// connected player in skirmish, so other players get no per-hero shopping state until
  /// IncrementReadyToExit adds them.
  /// </summary>
  public void ResetPlayersReadyToExitCount()
  {
    readyCountsByPlayerId.Clear();
    readiedPieces.Clear();
    foreach (PlayerId playerId in PlayerHub.GetConnectedPlayerIds())
    {
      if (gameContext.pieceAndTurnController.GetPlayerPieces(playerId).Count >=
          GameHub.MaxHeroesPerPlayerForGameMode || GameHub.GameModeSkirmish)
      {
        readyCountsByPlayerId.Add(playerId, 0);
      }
    }
  }

  /// <summary>
  /// Hooks the view onto a static event; RemoveCallbacks is the only place that unhooks it.
  /// </summary>
  public CardShopController(CardShopViewBase view)
  {
    this.view = view;
    pieceInventoryChangedDelegate = OnPieceInventoryChanged;
    MotherbrainGlobalVars.OnControllerTrackingTypeChanged += view.UpdateMenuPositionOnControlTypeChange;
  }

  /// <summary>
  /// Fills the fields that ShowShop and card generation read, so it has to run first. Each call
  /// builds a new CardShopInfoProvider, which starts with an empty purchased-card list.
  /// </summary>
  public void InjectContext(GameContext gameContext)
  {
    this.gameContext = gameContext;

    playerDataController = gameContext.playerDataController;
    serializableEventQueue = gameContext.serializableEventQueue;
    avatarController = gameContext.avatarController;
    cardShopInfoProvider = new CardShopInfoProvider(gameContext.cardCategoryProvider, gameContext.gameDataAPI);
    levelManager = gameContext.levelManager;
    cardShopConfiguration = gameContext.commonRegistry.cardShopConfiguration;

    view.InjectContext(gameContext);
  }

  /// <summary>
  /// Raised for every piece's inventory change; only a change to the buying hero refreshes the
  /// view. The refresh reads MyPiece, which in skirmish resolves by index rather than by pieceID.
  /// </summary>
  protected virtual void OnPieceInventoryChanged(int pieceID)
  {
    if (this.pieceID == pieceID)
    {
      Piece piece = MyPiece;
      if (piece != null)
      {
        UpdateCustomerInventory(piece.inventory, false);
      }
    }
  }

  /// <summary>
  /// Pushes card and gold changes to the view. The card list is pushed even while another hero is
  /// previewed, but gold is not. A gold change made during a preview leaves
  /// prevInventory.GoldAmount at its old value, so it shows up at the next call made outside a
  /// preview. Example: the last count is 3 cards and 50 gold, and the new count is 3 cards and 40
  /// gold; without forceUpdate only the funds are pushed.
  /// </summary>
  private void UpdateCustomerInventory(Inventory inventory, bool forceUpdate)
  {
    List<Inventory.Item> inventoryItems = inventory.Items;
    int cardCount = inventoryItems.Count;
    int goldAmount = inventory.GoldAmount;

    if (forceUpdate || cardCount != prevInventory.CardCount)
    {
        prevInventory.CardCount = cardCount;
        view.UpdateCustomerItems(inventoryItems, inventory.MaxNumberOfCards);
    }

    if (forceUpdate || goldAmount != prevInventory.GoldAmount)
    {
      if (!IsPreviewing)
      {
          prevInventory.GoldAmount = goldAmount;
          view.UpdateCustomerFunds(goldAmount);
      } 
    }
  }

  /// <summary>
  /// Resets the ready counts and the skirmish index, orients the avatar, configures the view and
  /// wires its callbacks. It then picks the first hero to shop for, prepares that hero's shop and
  /// preview, and subscribes to inventory changes.
  /// </summary>
  public virtual void ShowShop(GameStateMachine gameStateMachine)
  {
    this.gameStateMachine = gameStateMachine;
    skirmishPlayerIndex = 0;
    leanTweenCounter = 0;
    gameContext.cardHandController.ResetActiveHandOverride();
    ResetPlayersReadyToExitCount();
    if (avatarController != null)
    {
      if (BaseARController.shared.IsAREnabledAndOnPlane())
      {
          avatarController.RotateBoardToFacePlayerKeepingTheRelativePosition(PlayerHub.MyPlayerSlot);
      }
      else
      {
          avatarController.ResetAvatarPositionRotationScaleTilt(PlayerHub.MyPlayerSlot);
      }

      view.UpdateViewToPlayerOffset();
    }

    CardShopConfiguration cardShopConfig = cardShopConfiguration.GetCardShopConfiguration(levelManager.GetCurrentGameType());

    view.PrepareCardShopForAdventure(cardShopConfig);
    
    view.SetReadyButtonClickedCallback(OnReadyToExitButtonClicked);
    view.SetSaveButtonClickedCallback(OnSaveButtonClicked);
    
    //In Skirmish, we pick the next registered player in the fixed spawning order for the shop preview, rather than the last spawned
    Piece piece = null;
    if (GameHub.GameModeSkirmish)
    {
      // Takes the skirmish piece at the index that was just reset to 0.
      piece = gameContext.pieceAndTurnController.GetSkirmishPlayerPieces()[skirmishPlayerIndex];
    }
    else
    {
      // Outside skirmish the player's first hero in spawn order shops first; with no heroes, no
      // shop is prepared, but the subscription and party refresh below still run.
      List<Piece> players = gameContext.pieceAndTurnController.GetPlayerPiecesSortedBySpawnOrder(PlayerHub.MyPlayerID);
      if (players.Count > 0)
      {
        piece = players[0];
      }
    }

    // This takes the old pieceID. PreparePreview below replaces it with the new hero after
    // PrepareShop has updated pieceID, provided that piece belongs to the local player.
    previewedPieceID = pieceID;
    if (piece != null)
    {
      PrepareShop(piece);
      PreparePreview(pieceID);
    }
    
    // Every ShowShop adds the handler again, so each call needs a matching HideShop; otherwise
    // inventory changes are handled more than once.
    Piece.OnInventoryChanged += pieceInventoryChangedDelegate;
      RefreshPartyDisplay();
  }

  /// <summary>
  /// Makes the given piece the buying hero. It points the card hand at that hero, generates its
  /// shop row, restores the floor's purchased-card marks and shows its inventory and model.
  /// </summary>
  protected virtual void PrepareShop(Piece piece)
  {
    lockNavigateCardHandsButtons = false;
    pieceID = piece.networkID;
    gameContext.cardHandController.OverrideActiveHand(pieceID);
    gameContext.cardHandController.DisableTurnMarker();
    var heroClass = piece.boardPieceId;
    bool isFirstPlayerPiece = true;

    var pieces = gameContext.pieceAndTurnController.GetAllPlayerPieces();
    // A piece counts as first unless some player piece has a smaller PlayerSpawnedIndex. With
    // indices 0, 1 and 2 only the piece at 0 qualifies, and a tie still counts as first.
    foreach (var playerPiece in pieces)
    {
      if (piece.PlayerSpawnedIndex > playerPiece.Item2.PlayerSpawnedIndex)
      {
        isFirstPlayerPiece = false;
        break;
      }
    }

    // Reads the first four bytes of the UTF-8 device identifier as an int; BitConverter.ToInt32
    // needs at least four bytes there.
    int deviceSeed = BitConverter.ToInt32(Encoding.UTF8.GetBytes(SystemInfo.deviceUniqueIdentifier), 0);
    // Mixes the floor index times 200, the game ID, the device value and the account ID hash,
    // reduced modulo int.MaxValue, so the same floor, game, device and account always give the
    // same base seed.
    int seed = (GameHub.CurrentFloorIndex * 200 + (int)GameHub.GameID + (deviceSeed + playerDataController.GetAccountID().GetHashCode() % int.MaxValue)) % int.MaxValue;
    if (gameContext.pieceAndTurnController.TryGetPlayerIdFromPieceId(pieceID, out PlayerId ownerId))
    {
      int pieceIndex = gameContext.pieceAndTurnController.GetPlayerPieces(ownerId).IndexOf(piece);
      // Each hero of an owner shifts the seed by its index in that owner's piece list times 4711,
      // so a second hero (index 1) gets seed + 4711 and a different card row.
      seed += pieceIndex * 4711;
    }

    var shopCards = GetShopCards(heroClass, isFirstPlayerPiece, Utils.Rnd.Factory(seed));
    RefreshPartyDisplay();
    // Purchased indices for this floor go to the info provider before view.Show so the view can
    // mark those slots.
    cardShopInfoProvider.SetCurrentPurchasedCards(piece.GetPurchasedCardIndices(GameHub.CurrentFloorIndex));
    view.Show(shopCards, cardShopInfoProvider);
    view.SetCardBuyButtonClickedCallback(OnCardBuyButtonClicked);

    // Forced, so that this hero's cards and gold are shown even when the counts match the previous
    // hero's.
    UpdateCustomerInventory(piece.inventory, true);
    
    view.SetCardSellButtonClickedCallback(OnCardSellButtonClicked);
    
    view.UpdateCustomerPiece(piece, gameContext.pieceAndTurnController);
  }

  /// <summary>
  /// Displays another of the local player's heroes without changing who buys. Unknown IDs and
  /// pieces owned by other players are ignored and leave the preview as it was. The view also calls
  /// this from the hero arrows.
  /// </summary>
  protected virtual void PreparePreview(int previewPieceId)
  {
    if (gameContext.pieceAndTurnController.TryGetPiece(previewPieceId, out var piece, PieceAndTurnController.SearchPiece.All)
        && gameContext.pieceAndTurnController.TryGetPlayerIdFromPieceId(previewPieceId, out PlayerId playerID)
        && playerID == PlayerHub.MyPlayerID)
    {
      previewedPieceID = piece.networkID;
      view.SetIsPreview(IsPreviewing);
      UpdateCustomerInventory(piece.inventory, true);
      view.UpdatePreviewedPiece(piece, gameContext.pieceAndTurnController);
      RefreshPartyDisplay();
    }
  }

  /// <summary>
  /// Puts the ready-state UI back and zeroes the confirmation counts. If the game is in
  /// ShoppingState it re-prepares the shop for the player's active piece; the preview then targets
  /// pieceID, which is either that piece or the previous one.
  /// </summary>
  public void ResetOnReadyButtonToExit()
  {
      view.SetReadyButtonVisible(true);
      view.SetWaitingForOtherPlayersMessageVisible(false);
      view.InitializePlayerInfos(PlayerHub.GetSlotForPlayer(PlayerHub.MyPlayerID));
      view.SetCardSlotsVisibility(true);
      ResetPlayersReadyToExitCount();
      if (gameStateMachine != null && gameStateMachine.GetCurrentGameState() == GameStates.ShoppingState)
      {
          Piece piece = gameContext.pieceAndTurnController.GetActivePieceForPlayer(PlayerHub.MyPlayerID);
          if (piece != null)
          {
            PrepareShop(piece);
          }
      }
      PreparePreview(pieceID);
      RefreshPartyDisplay();
  }
  
  /// <summary>
  /// Clicks on unavailable or preview slots, or with a full inventory, are ignored. Otherwise the
  /// buy waits cardDespawnTime and the conditions are checked again, because the inventory may
  /// change meanwhile. buyingPiece is captured at click time, so switching heroes during the delay
  /// still buys for the hero that clicked.
  /// </summary>
  protected void OnCardBuyButtonClicked(CardShopCardSlotBase cardSlot)
  {
      var buyingPiece = MyPiece;

      //do not allow players to buy with no free space
      if (!cardSlot.IsCardAvailableToPlayer || cardSlot.IsPreview || buyingPiece.inventory.Items.Count >= buyingPiece.inventory.MaxNumberOfCards)
          return;
      
      view.TriggerCardBuyVFX(cardSlot);
      MotherbrainAudio.OnCardBought(GetMerchantVOTransform(), UnityEngine.Random.Range(0, int.MaxValue));

      cardSlot.SetButtonEnabled(false);
      cardSlot.IsSelectable = false;
      
      view.SetReadyButtonEnabled(false);
      view.SetPreviewHeroButtonsEnabled(false);

      // Two quick buys raise this to 2; the first callback lowers it to 1 and the buttons stay
      // off, and the second lowers it to 0 and turns them back on.
      leanTweenCounter++;
      LeanTween.delayedCall(cardDespawnTime, () =>
      {
          if (cardSlot.isActiveAndEnabled && cardSlot.IsCardAvailableToPlayer &&
              buyingPiece.inventory.Items.Count < buyingPiece.inventory.MaxNumberOfCards)
          {
              SerializableEvent eventData = SerializableEvent.CreateBuyCard(
                  cardSlot.CardAbilityKey,
                  cardSlot.cost,
                  buyingPiece.networkID, cardSlot.Index);
              RG.Log(LOG_TAG, "cardButton clicked. Sending buy card event");
              serializableEventQueue.SendEventRequest(eventData);
              // The slot is consumed only when the event is sent; if the checks fail, the slot
              // only becomes selectable again.
              cardSlot.SetCardConsumed(true);
          }
          else
          {
              cardSlot.IsSelectable = true;
          }

          leanTweenCounter--;
          bool canShoppingBeDone = leanTweenCounter == 0;
          view.SetReadyButtonEnabled(canShoppingBeDone);
          view.SetPreviewHeroButtonsEnabled(canShoppingBeDone);
      });
  }

  /// <summary>
  /// Sells for pieceID, the buying hero, even while another hero is previewed, and marks the slot
  /// consumed right away without any delay.
  /// </summary>
  protected void OnCardSellButtonClicked(ICardShopCardSlot cardSlot)
  {
    if (!cardSlot.IsCardAvailableToPlayer || cardSlot.IsPreview) return;

    cardSlot.SetCardConsumed(true);
    SellCard(cardSlot.CardAbilityKey);
  }

  private void OnReadyToExitButtonClicked()
  {
    view.SetCardSlotsVisibility(false);
    PlayerId playerID = PlayerHub.MyPlayerID;
    // Built before pieceID may move on below, so the event names the hero that was just confirmed.
    SerializableEvent eventData = SerializableEvent.CreateReadyToExitShop(playerID, readyCountsByPlayerId, pieceID);

    if (GameHub.GameModeSkirmish)
    {
      //if there's another skirmish piece to shop
      if (skirmishPlayerIndex < SkirmishPieces - 1) 
      {
        skirmishPlayerIndex++;
        Piece newPiece = gameContext.pieceAndTurnController.GetSkirmishPlayerPieces()[skirmishPlayerIndex];
        pieceID = newPiece.networkID;
        PrepareShop(newPiece);
        PreparePreview(pieceID);
        gameContext.cardHandController.OverridePieceInventory(gameContext.pieceAndTurnController.GetSkirmishPlayerPieces()[skirmishPlayerIndex].networkID);
        view.SetReadyButtonEnabled(false);
        view.SetPreviewHeroButtonsEnabled(false);
        // Keeps the ready and preview buttons off for one second after switching heroes.
        LeanTween.delayedCall(1f, () =>
        {
          view.SetReadyButtonEnabled(true);
          view.SetPreviewHeroButtonsEnabled(true);
        });
      }
      else
      {
        view.SetReadyButtonVisible(false);
        view.playerPartyView.SetActiveSlot(-1);
      }
    }
    else if (GameHub.ControlType == ControlType.TwoHeroes)
    {
      int numHeroesForControlType = GameHub.NumHeroesForControlType;
      int pieceIdCountCurrentPlayer = gameContext.pieceAndTurnController.GetPlayerPieces(playerID).Count;
      // Counts this click together with the confirmations already recorded; this method never
      // raises the stored count, which only IncrementReadyToExit does.
      int readyCount = 1 + readyCountsByPlayerId.GetValueOrDefault(playerID);
      
      // Example: 2 pieces, 2 heroes for the control type and no earlier confirmations give
      // readyCount 1, so the shop moves to the second hero. Once 1 confirmation is recorded,
      // readyCount is 2 and the player waits for the others.
      if (readyCount < pieceIdCountCurrentPlayer && readyCount < numHeroesForControlType)
      {
        lockNavigateCardHandsButtons = false;
        
        List<Piece> playerPieces = gameContext.pieceAndTurnController.GetPlayerPiecesSortedBySpawnOrder(playerID);

        // Equals readyCount, which is the index of the next unconfirmed hero in spawn order.
        int index = 1 + readyCountsByPlayerId.GetValueOrDefault(playerID); 
        Piece nextPiece = playerPieces[index];
        pieceID = nextPiece.networkID;
        
        PrepareShop(nextPiece);
        PreparePreview(pieceID);
        gameContext.cardHandController.OverridePieceInventory(pieceID);
        RG.Log(LOG_TAG,
          $"Player (ID: {playerID}) confirmed one of multiple heroes. Next hero is {nextPiece.boardPieceId}");
        view.SetReadyButtonEnabled(false);
        view.SetPreviewHeroButtonsEnabled(false);
        LeanTween.delayedCall(1f, () =>
        {
          view.SetReadyButtonEnabled(true);
          view.SetPreviewHeroButtonsEnabled(true);
        });
      }
      else
      {
        view.SetReadyButtonVisible(false);
        view.playerPartyView.SetActiveSlot(-1);
        view.SetWaitingForOtherPlayersMessageVisible(true);
        HideNavigatePiecesCardsButtons();
      }
    }
    else
    {
      // In every other mode one confirmation ends this player's shopping.
      view.SetReadyButtonVisible(false);
      view.playerPartyView.SetActiveSlot(-1);
      view.SetWaitingForOtherPlayersMessageVisible(true);
      HideNavigatePiecesCardsButtons();
    }

    RG.Log(LOG_TAG,
      $"readyToExitButton clicked. Sending ready to exit event for player ({playerID}, pieceID ({pieceID}), confirmed ({readyCountsByPlayerId.GetValueOrDefault(playerID)}))");
    serializableEventQueue.SendEventRequest(eventData);
  }

  /// <summary>
  /// On non-VR platforms or in PVP, the slot is the piece's position in the flat player-piece list,
  /// or -1 if it is missing. Otherwise the slot is grouped by the owner's player slot and the
  /// piece's index within that player.
  /// </summary>
  private int GetDisplaySlotForPieceID(int pieceID)
  {
    if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform || GameHub.GetGameMode == GameHub.GameMode.PVP)
    {
        List<Piece> allPieces = gameContext.pieceAndTurnController.GetPlayerPieces();
        for (int i = 0, iMax = allPieces.Count; i < iMax; ++i)
        {
            if (allPieces[i].networkID == pieceID)
            {
                return i;
            }
        }

        return -1;
    }

    gameContext.pieceAndTurnController.TryGetPlayerSlotFromPieceId(pieceID, out int playerSlot);
    gameContext.pieceAndTurnController.TryGetPlayerPieceIndexFromPieceId(pieceID, out int playerPieceIndex);
    return PlayerHub.GetGroupedDisplaySlotForPlayerPiece(playerSlot, playerPieceIndex);
  }

  /// <summary>
  /// Saves the run into the chosen slot, closes the save menu, then leaves the room through the
  /// stored state machine.
  /// </summary>
  private void OnSaveButtonClicked(int saveSlot)
  {
    gameContext.saveGameManagerHolder.instance.SaveToSlot(
      gameContext.gameStateMachine.RoomSession.DemeoAchievements,
      saveSlot);
    view.HideSaveMenu();
    gameStateMachine.LeaveRoom(false);
  }

  public void ShowSellPrice(DataKeys.AbilityKey abilityKey)
  {
    int sellValue = cardShopInfoProvider.GetCardSellValue(abilityKey);
    view.SetDraggedCardSellPrice(sellValue);
  }

  public void HideSellPrice()
  {
    // A value of 0 clears the price shown for a dragged card.
    view.SetDraggedCardSellPrice(0);
  }

  /// <summary>
  /// The sell value comes from the card config, or 0 when no config is found; the event credits
  /// pieceID.
  /// </summary>
  public void SellCard(DataKeys.AbilityKey abilityKey)
  {
    int sellValue = cardShopInfoProvider.GetCardSellValue(abilityKey);
    SerializableEvent eventData = SerializableEvent.CreateSellCard(abilityKey, sellValue, pieceID);
    serializableEventQueue.SendEventRequest(eventData);
  }

  /// <summary>
  /// Returns one entry per configured slot, in slot order. Overrides for the current floor replace
  /// their slot, and those marked firstPlayerPieceOnly only apply to the first hero. Two overrides
  /// for the same slot on one floor make Dictionary.Add throw.
  /// </summary>
  public CardShopEntry[] GetShopCards(DataKeys.BoardPieceId heroClass, bool isFirstPlayerPiece, Utils.IRnd random)
  {
    var configuration = cardShopConfiguration.GetCardShopConfiguration(levelManager.GetCurrentGameType());
    var cardShopEntries = new List<CardShopEntry>();
    
    var overridesInCurrentFloor = new Dictionary<int, DataKeys.AbilityKey>();
    var floorNumber = gameContext.levelManager.CurrentFloorIndex();
    foreach (var overrideData in configuration.specialCardOverrides)
    {
      if ((int)overrideData.floorNumber != floorNumber) 
        continue;

      if (!overrideData.firstPlayerPieceOnly || isFirstPlayerPiece)
      {
        overridesInCurrentFloor.Add(overrideData.overrideCardSlotNumber, overrideData.card);
      }
    }

    for (var i = 0; i < configuration.cards.Length; i++)
    {
      CardShopConfiguration.CardSlot card = configuration.cards[i];
      if (overridesInCurrentFloor.ContainsKey(i))
      {
        var forcedCard = GetCard(overridesInCurrentFloor[i]);
        cardShopEntries.Add(forcedCard);
        continue;
      }

      // Generated slots are re-rolled up to 10 times. Each candidate passes with chance 0.5 to the
      // power of its existing copies, and forced cards count as copies. Example: a card already
      // present twice passes only on a roll below 0.25. After 10 failures the last candidate is
      // kept anyway.
      var attempts = 10;
      var shopCard = new CardShopEntry();
      for (int attempt = 0; attempt < attempts; ++attempt)
      {
        shopCard = GenerateCardFromCardSlot(card, heroClass, random);
        var dupeCount = 0;
        foreach(var c in cardShopEntries) 
        { 
          if(c.card == shopCard.card)
          {
            dupeCount++;
          }
        }

        // The first generation is pass-through, the chance then halves for every duplicate.
        var passThroughRoll = random.Value;
        var passThroughChance = Mathf.Pow(0.5f, dupeCount);
        if (passThroughRoll < passThroughChance)
        {
          Debug.Log($"GetShopCards: {shopCard.card} generated with {dupeCount} dupes (passed {passThroughRoll} < {passThroughChance})");
          break;
        }
        Debug.Log($"GetShopCards: {shopCard.card} failed to pass coinflip with {dupeCount} dupes (failed {passThroughRoll} < {passThroughChance})");
      }
      cardShopEntries.Add(shopCard);
    }
    return cardShopEntries.ToArray();
  }

  /// <summary>
  /// Maps a slot type to a card. Random slots use the weighted pickers, and fixed slots always
  /// return the named card. For TorchOrAntidote55, a roll below 55 gives Torch and 55 or more gives
  /// Antitoxin. Unhandled slot types throw.
  /// </summary>
  public CardShopEntry GenerateCardFromCardSlot(CardShopConfiguration.CardSlot entry, DataKeys.BoardPieceId heroClass, Utils.IRnd random)
  {
    switch (entry)
    {
      case CardShopConfiguration.CardSlot.Class:
        return GetClassCard(heroClass, random);
      case CardShopConfiguration.CardSlot.Neutral:
        return GetNeutralCardExceptPotions(random);
      case CardShopConfiguration.CardSlot.Potion:
        return GetPotionCard(random);
      case CardShopConfiguration.CardSlot.HealthPotion:
        return GetCard(DataKeys.AbilityKey.HealingPotion);
      case CardShopConfiguration.CardSlot.Barricade:
        return GetCard(DataKeys.AbilityKey.Barricade);
      case CardShopConfiguration.CardSlot.Torch:
        return GetCard(DataKeys.AbilityKey.Torch);
      case CardShopConfiguration.CardSlot.Antidote:
        return GetCard(DataKeys.AbilityKey.Antitoxin);
      case CardShopConfiguration.CardSlot.WaterBottle:
        return GetCard(DataKeys.AbilityKey.WaterBottle);
      case CardShopConfiguration.CardSlot.TorchOrAntidote55:
        return GetCard(random.Range(0, 100) < 55 ? DataKeys.AbilityKey.Torch : DataKeys.AbilityKey.Antitoxin);
    }

    throw new Exception($"Card shop card entry type {entry} is not handled in CardShopController.GetShopCards");
  }

  /// <summary>
  /// Draws from the class's cards without the replenishable ones, and throws when that set is
  /// empty.
  /// </summary>
  public CardShopEntry GetClassCard(DataKeys.BoardPieceId heroClass, Utils.IRnd random)
  {
    var classCards = playerDataController.GetClassCards(heroClass, PlayerDataController.ClassCardFilter.ExcludeReplenishable);

    if (classCards.Count == 0)
      throw new Exception("Cannot get any class cards for the shop. None are unlocked. Something wrong in the config?");
    
    CardShopEntry card = GetCardWithRarity(classCards, random);
    return card;
  }

  public CardShopEntry GetPotionCard(Utils.IRnd random)
  {
    // Only potions that pass the shop rarity filter for the current floor and level type are
    // drawn.
    var neutralCards = playerDataController.GetAllNeutralCards(PlayerDataController.NeutralCardFilter.ExcludeNonPotions, PlayerDataController.RarityFilter.Shop, levelManager.CurrentFloorIndex(), levelManager.GetCurrentLevelType());

    if (neutralCards.Count == 0)
      throw new Exception("Cannot get any potion cards for the shop. None are unlocked. Something wrong in the config?");
    
    CardShopEntry card = GetCardWithRarity(neutralCards, random);
    return card;
  }

  public CardShopEntry GetNeutralCardExceptPotions(Utils.IRnd random)
  {
    // Same filters as GetPotionCard, except that potions are excluded instead.
    List<CardConfigData> neutralCards = playerDataController.GetAllNeutralCards(PlayerDataController.NeutralCardFilter.ExcludePotions, PlayerDataController.RarityFilter.Shop, levelManager.CurrentFloorIndex(), levelManager.GetCurrentLevelType());

    if (neutralCards.Count == 0)
      throw new Exception("Cannot get any neutral cards for the shop. None are unlocked. Something wrong in the config?");

    CardShopEntry card = GetCardWithRarity(neutralCards, random);
    return card;
  }

  /// <summary>
  /// Weighted pick by ShopRarity. Each card owns the range from the running counter to counter +
  /// rarity. Example: rarities 5, 3 and 2 give a total of 10, and value 6 falls in the second
  /// card's range of 5 to 7.
  /// </summary>
  public CardShopEntry GetCardWithRarity(List<CardConfigData> cards, Utils.IRnd random)
  {
    //Find the sum of rarites
    int totalShopRarity = 0;
    foreach (var listCardConfig in cards)
    {
      totalShopRarity += listCardConfig.ShopRarity;
    }

    int value = random.Range(0, totalShopRarity);
    int counter = 0;

    // Find value first
    foreach (var card in cards)
    {
      if (value >= counter && value < counter + card.ShopRarity)
      {
        return new CardShopEntry {card = card.Card, cost = card.CostInShop, isAvailable = true};
      }
      counter += card.ShopRarity;
    }
    
      // Reached only when the drawn value lies outside every card's range.
      throw new Exception(
        $"GetCardWithRarity had totalShopRarity {totalShopRarity} but only counted up to {counter}");
  }

  /// <summary>
  /// Builds an entry from the card's config, with its shop cost and marked available.
  /// </summary>
  public CardShopEntry GetCard(DataKeys.AbilityKey abilityKey)
  {
    var cardConfigData = playerDataController.GetCardConfigByAbilityKey(abilityKey);
    return new CardShopEntry
    {
      card = cardConfigData.Card,
      cost = cardConfigData.CostInShop,
      isAvailable = true
    };
  }

  /// <summary>
  /// A player missing from the dictionary starts at 0 and gets 1; the party display is then
  /// refreshed.
  /// </summary>
  public void IncrementReadyToExit(PlayerId playerId)
  {
    readyCountsByPlayerId.TryGetValue(playerId, out int count);
    readyCountsByPlayerId[playerId] = count + 1;
      RefreshPartyDisplay();
  }

  /// <summary>
  /// For each tracked player, the first readyCount pieces are shown as done and the rest as
  /// shopping; with 2 pieces and readyCount 1, piece 0 is done and piece 1 is shopping. Slots from
  /// the count of pieces walked up to MAX_HERO_COUNT are then filled with an empty piece, -1, that
  /// is still shopping.
  /// </summary>
  private void UpdateShoppingStates()
  {
    int count = 0;
    foreach (KeyValuePair<PlayerId, int> readyCounts in readyCountsByPlayerId)
    {
      PlayerId playerId = readyCounts.Key;
      if (playerId == PlayerId.Invalid)
        continue;
      List<Piece> pieces = gameContext.pieceAndTurnController.GetPlayerPieces(playerId);
      int readyCount = readyCounts.Value;
      for (int i = 0, iMax = pieces.Count; i < iMax; ++i)
      {
        bool isShopping = i >= readyCount;

        int pieceID = pieces[i].networkID;
        int displaySlot = GetDisplaySlotForPieceID(pieceID);
        if (displaySlot >= 0)
        {
          view.SetPlayerDisplaySlotIsShopping(displaySlot, pieceID, isShopping);
        }
        else
        {
          RG.LogError("INVALID DISPLAY SLOT FOUND!");
        }

        count++;
      }
    }

    for (int i = count; i < MAX_HERO_COUNT; ++i)
    {
      view.SetPlayerDisplaySlotIsShopping(i, -1, true);
    }
  }

  public Transform GetCardSellTransform()
  {
    return view.GetSellCardSlotTransform();
  }

  public Transform GetMerchantVOTransform()
  {
    // Merchant voice audio plays from the non-VR camera on non-VR platforms and from the view
    // otherwise.
    return MotherbrainGlobalVars.IsRunningOnNonVRPlatform
      ? NonVRCameraAudio.Transform
      : view.transform;
  }

  /// <summary>
  /// Undoes ShowShop: restores the turn marker and active hand, hides the view and drops the
  /// inventory handler.
  /// </summary>
  public void HideShop()
  {
    gameContext.cardHandController.EnableTurnMarker();
    gameContext.cardHandController.ResetActiveHandOverride();
    view.Hide();
    Piece.OnInventoryChanged -= pieceInventoryChangedDelegate;
  }

  /// <summary>
  /// Rebuilds the player infos, then the hero arrows, the party and the shopping states, in that
  /// order. If forceInstantUpdate is set, the view then applies them immediately.
  /// </summary>
  public void RefreshPartyDisplay(bool forceInstantUpdate = false)
  {
    if (view == null) return;

    view.InitializePlayerInfos(PlayerHub.GetSlotForPlayer(PlayerHub.MyPlayerID));
    UpdateHeroPreviewButtons();
    UpdatePlayerParty();
    UpdateShoppingStates();
    if (forceInstantUpdate)
    {
      view.ForceImmediatePlayerUpdates();
    }
  }

  /// <summary>
  /// Finds the displayed hero's index, falling back to the buying hero. The next arrow wraps around
  /// and needs two or more heroes, while the previous arrow needs three or more. Example: with 3
  /// heroes and index 0, next is 1 and previous is 2. When neither hero is found, next is 0 and
  /// previous stays unset.
  /// </summary>
  private void UpdateHeroPreviewButtons()
  {
    if (lockNavigateCardHandsButtons)
    {
      RG.LogWarn("Player is ready so the card hand preview should stay hidden");
      return;
    }

    view.SetupDirectPlayerPieceSelectionButtons(gameContext.pieceAndTurnController);

    List<Piece> pieces = gameContext.pieceAndTurnController.GetPlayerPieces(PlayerHub.MyPlayerID);
    int numPieces = pieces.Count;
    int previewIndex = -1;
    int mainHandIndex = -1;
    for (int i = 0; i < numPieces; ++i)
    {
      int networkID = pieces[i].networkID;
      if (networkID == previewedPieceID)
        previewIndex = i;

      if (networkID == pieceID)
        mainHandIndex = i;
    }

    if (previewIndex < 0)
    {
      previewIndex = mainHandIndex;
    }

    int nextPieceIndex = -1;
    int previousPieceIndex = -1;
    if (pieces.Count > 1)
    {
      nextPieceIndex = previewIndex >= pieces.Count ? -1 : previewIndex == pieces.Count - 1 ? 0 : previewIndex + 1;
    }

    if (pieces.Count > 2)
    {
      previousPieceIndex = previewIndex < 0 ? -1 : previewIndex == 0 ? pieces.Count - 1 : previewIndex - 1;
    }

    Piece previousPiece = previousPieceIndex > -1 ? pieces[previousPieceIndex] : null;
    view.SetupPreviousPlayerPieceSelectionButton(previousPiece, gameContext.pieceAndTurnController);

    Piece nextPiece = nextPieceIndex > -1 ? pieces[nextPieceIndex] : null;
    view.SetupNextPlayerPieceSelectionButton(nextPiece, gameContext.pieceAndTurnController);

    view.SetPreviewHeroButtonClickCallback(PreparePreview);
  }

  /// <summary>
  /// Locks the arrows so that later refreshes leave them hidden, until PrepareShop unlocks them.
  /// </summary>
  private void HideNavigatePiecesCardsButtons()
  {
    lockNavigateCardHandsButtons = true;
    view.SetupPreviousPlayerPieceSelectionButton(null, gameContext.pieceAndTurnController);
    view.SetupNextPlayerPieceSelectionButton(null, gameContext.pieceAndTurnController);
  }

  /// <summary>
  /// Skirmish marks the current skirmish piece as active, and VR outside skirmish uses the grouped
  /// layout. Non-VR lists every resolvable piece in order, and the active slot is the local
  /// player's first unconfirmed hero. Example: local pieces at list positions 1 and 3 with one
  /// confirmation give active slot 3.
  /// </summary>
  private void UpdatePlayerParty()
  {
    if (GameHub.GameModeSkirmish)
    {
      List<Piece> skirmishPieces = gameContext.pieceAndTurnController.GetSkirmishPlayerPieces();
      view.playerPartyView.SetupAllPlayerInfosSkirmish(skirmishPlayerIndex, skirmishPieces); 
      view.playerPartyView.SetActiveSlot(skirmishPlayerIndex);
    }
    
    else if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
    {
      int displaySlotIndex = 0;
      List<PlayerId> connectedPlayerIds = PlayerHub.GetConnectedPlayerIds();
      var playerPieceCounts = new Dictionary<PlayerId, int>();
      for (int i = 0, iMax = connectedPlayerIds.Count; i < iMax; ++i)
      {
        playerPieceCounts.Add(connectedPlayerIds[i], 0);
      }

      List<Piece> allPieces = gameContext.pieceAndTurnController.GetPlayerPieces();
      int myPiecesDisplayed = 0;
      int activePlayerSlot = -1;
      for (int i = 0, iMax = allPieces.Count; i < iMax; ++i)
      {
        Piece piece = allPieces[i];
        if (!gameContext.pieceAndTurnController.TryGetPlayerIdFromPieceId(piece.networkID, out PlayerId playerID))
        {
          continue;
        }

        if (!gameContext.pieceAndTurnController.TryGetPlayerSlotFromPieceId(piece.networkID, out int playerPieceSlot))
        {
          continue;
        }
        if (playerID == PlayerHub.MyPlayerID)
        {
          if (myPiecesDisplayed == readyCountsByPlayerId.GetValueOrDefault(PlayerHub.MyPlayerID))
          {
            activePlayerSlot = i;
          }
          myPiecesDisplayed++;
        }

        string playerName = PlayerHub.GetFilteredPlayerNickName(playerID);
        view.playerPartyView.ShowPlayerInfo(displaySlotIndex, playerPieceSlot, playerName, false, piece.boardPieceId, piece.networkID, playerPieceCounts[playerID]);
        playerPieceCounts[playerID]++;
        displaySlotIndex++;
      }

      view.playerPartyView.SetActiveSlot(activePlayerSlot);

      //Backfill the remaining display slots with null pieces when there are less than 2 heroes per player in the shop
      for (int i = 0, iMax = connectedPlayerIds.Count; i < iMax; ++i)
      {
        PlayerId playerID = connectedPlayerIds[i];
        string playerName = PlayerHub.GetFilteredPlayerNickName(playerID);
        int lessHeroesThanHeroControlCount = GameHub.NumHeroesForControlType - playerPieceCounts[playerID];
        for (int pieceCount = 0; pieceCount < lessHeroesThanHeroControlCount; ++pieceCount)
        {
          view.playerPartyView.ShowPlayerInfo(displaySlotIndex, PlayerHub.GetSlotForPlayer(playerID), playerName, false, DataKeys.BoardPieceId.None, -2, playerPieceCounts[playerID]);
          playerPieceCounts[playerID]++;
          displaySlotIndex++;
        }
      }
    }
    else
    {
      view.playerPartyView.SetupAllPlayerInfosGrouped();
    }
  }

  /// <summary>
  /// Unhooks the static event subscribed in the constructor.
  /// </summary>
  public void RemoveCallbacks()
  {
    MotherbrainGlobalVars.OnControllerTrackingTypeChanged -= view.UpdateMenuPositionOnControlTypeChange;
  }

  /// <summary>
  /// Value type held directly in prevInventory, so its fields can be changed in place; both counts
  /// start at zero.
  /// </summary>
  private struct PieceInventoryInfo
  {
    public int CardCount;
    public int GoldAmount;
  }
  /// <summary>
  /// Supplies card categories and sell values to the view, and holds the purchased-card indices
  /// that PrepareShop sets. GetCurrentPurchasedCards returns that same list instance.
  /// </summary>
  private class CardShopInfoProvider : ICardShopInfoProvider
  {
    private readonly ICardCategoryProvider cardCategoryProvider;
    private readonly GameDataAPI gameDataAPI;
    
    private List<int> purchasedCards = new List<int>();

    public CardShopInfoProvider(ICardCategoryProvider cardCategoryProvider, GameDataAPI gameDataAPI)
    {
      this.cardCategoryProvider = cardCategoryProvider;
      this.gameDataAPI = gameDataAPI;
    }

    public CardCategory GetCardCategory(DataKeys.AbilityKey abilityKey)
    {
      return cardCategoryProvider.GetCardCategory(abilityKey);
    }
    
    public int GetCardSellValue(DataKeys.AbilityKey abilityKey)
    {
      // Looks the card up in the current config; a missing card is logged and sells for 0.
      bool foundConfig = gameDataAPI.FindCardConfig(MotherbrainGlobalVars.CurrentConfig, abilityKey, out CardConfigData intrinsicAbilityConfig);
      if (!foundConfig)
      {
        Debug.Log($"Cannot find cardCost for card {abilityKey}, defaulting to 0");
        return 0;
      }
      return intrinsicAbilityConfig.SellValue;
    }

    public List<int> GetCurrentPurchasedCards()
    {
      return purchasedCards;
    }
    public void SetCurrentPurchasedCards(List<int> purchasedCards)
    {
      this.purchasedCards = purchasedCards;
    }
  }
}
