/*
 * Runs the local player's side of the PVP shop round. For each of the player's pieces in turn, it
 * rolls shop cards and a rarity-weighted unit lineup, lets the player lock, buy and reshuffle
 * them, and sends each purchase and phase change as a serializable event. Lock flags and the
 * bought flags on the current entries stay index-aligned with the card and unit arrays, and a
 * shuffle replaces only unlocked positions. When every piece has finished shopping, the
 * place-units timer starts, and readying up ends the local round. Public SetPlayer methods record
 * every player's progress for the name tags, and on the master client they lead to the coin flip
 * and the match start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using Boardgame.Cards;
using Boardgame.LevelLoading;
using Boardgame.NonVR;
using Boardgame.SerializableEvents;
using Boardgame.PlayerData;
using DataKeys;
using Fidelity;
using Fidelity.Singleton;
using Photon.Pun;
using Prototyping;
using UnityEngine;
using Random = UnityEngine.Random;
using Networking = Boardgame.Networking;

public class PVPShopController
{
    private const string LOG_TAG = "CardShopController";

    /// <summary>
    /// Shuffles left for the current piece. ShowPlayerShop and TryReopenShop set it to the
    /// configured amount, and each shuffle click lowers it by one.
    /// </summary>
    public int mulliganCurrentAmount;
    
    //Player references
    private PVPShopViewBase view;
    private PlayerDataController playerDataController;
    private SerializableEventQueue serializableEventQueue;
    private AvatarController avatarController;
    private LevelManager levelManager;

    // Card Categories
    private readonly ICardCategoryProvider cardCategoryProvider;
    
    //State
    private int myPieceID;
    private int myFirstPieceID; // Piece ID of my first shopping/fighting piece on this round
    /// <summary>
    /// Pieces of the local player that are done shopping this round. GetMyCurrentShoppingPiece
    /// skips them, so adding a piece here moves shopping on to the next one.
    /// </summary>
    private List<Piece> finishedShoppingPieces = new List<Piece>();
    /// <summary>
    /// Every unit bought in the current shop view, kept for tracking. Unlike the bought flags, it
    /// survives shuffles, but ShowPlayerShop clears it when the next piece's shop opens.
    /// </summary>
    private List<BoardPieceId> allBoughtUnits = new List<BoardPieceId>();
    /// <summary>
    /// Players who pressed ready to exit. The master client compares its size with the
    /// non-spectator count to start the coin flip.
    /// </summary>
    private List<PlayerId> playersReadyToExit = new List<PlayerId>();
    /// <summary>
    /// Per player, how many of their pieces have finished shopping. A missing key reads as 0
    /// through TryGetValue, and the count drives the name-tag statuses.
    /// </summary>
    private Dictionary<PlayerId, int> playersFinishedShopping = new Dictionary<PlayerId, int>();
    
    // Settings
    private VoiceSettings voiceSettings;
    private readonly PieceAndTurnController pieceAndTurnController;
    private IPieceConfigProvider pieceConfigProvider;
    private PVPTimerController shopTimerController;
    private PVPTimerController placeUnitsTimerController;
    private ICardHandController cardHandController;
    private Networking.INetworkController networkController;
    private TileHighlightController tileHighlightController;

    // Values to orchestrate the visual shop behaviour
    private bool[] lockedCardState;
    /// <summary>
    /// Lock flags, parallel by index to currentBuyableUnits, as lockedCardState is to
    /// currentShopCards. A set flag keeps that slot through a shuffle.
    /// </summary>
    private bool[] lockedUnitsState;
    /// <summary>
    /// Cards currently offered to the shopping piece. Shuffles overwrite unlocked indices in place.
    /// </summary>
    private CardShopEntry[] currentShopCards;
    private List<BuyableUnitData> currentBuyableUnits;
    /// <summary>
    /// Each flag makes its match-start warning sound play once per placement phase.
    /// OnReadyToExitButtonClicked clears them.
    /// </summary>
    private bool playedMatchStartsWarning1, playedMatchStartsWarning2, playedMatchStartsWarning3;

    //Limited cards
    private CardShopEntry limitedShopCard;

    private PVPGameConfiguration pvpGameConfiguration;
    /// <summary>
    /// Gold cost of one shuffle, read from the configuration and passed to the view in the show
    /// container.
    /// </summary>
    public int mulliganCost => pvpGameConfiguration.mulliganCost;

    /// <summary>
    /// These counts size the lock arrays in the constructor. Changing them after construction
    /// leaves the arrays at the old length, while the shop helpers would use the new counts.
    /// </summary>
    public int numClassCards = 2;
    public int numNeutralCards = 3;
    public int numberOfUnits = 5;
    
    /// <summary>
    /// Returns the first of the local player's pieces, in GetPlayerPieces order, that is not yet in
    /// finishedShoppingPieces. It returns null once all have finished, which callers use to tell
    /// shopping from placing.
    /// </summary>
    private Piece GetMyCurrentShoppingPiece() => pieceAndTurnController
        .GetPlayerPieces(PlayerHub.MyPlayerID).FirstOrDefault(p => !finishedShoppingPieces.Contains(p));

    /// <summary>
    /// Stores the collaborators and hooks both timer controllers to their views. Timer expiry
    /// handlers are subscribed later, in ShowShop.
    /// </summary>
    public PVPShopController(
        PVPShopViewBase view, 
        PlayerDataController playerDataController,
        SerializableEventQueue serializableEventQueue,
        AvatarController avatarController,
        ICardCategoryProvider cardCategoryProvider,
        LevelManager levelManager,
        VoiceSettings voiceSettings,
        PieceAndTurnController pieceAndTurnController,
        IPieceConfigProvider pieceConfigProvider,
        PVPTimerController shopTimerController,
        PVPTimerController placeUnitsTimerController,
        ICardHandController cardHandController,
        Networking.INetworkController networkController,
        TileHighlightController tileHighlightController)
    {
        this.view = view;
        this.playerDataController = playerDataController;
        this.serializableEventQueue = serializableEventQueue;
        this.avatarController = avatarController;
        this.cardCategoryProvider = cardCategoryProvider;
        this.levelManager = levelManager;
        this.voiceSettings = voiceSettings;
        this.pieceAndTurnController = pieceAndTurnController;
        this.pieceConfigProvider = pieceConfigProvider;
        this.shopTimerController = shopTimerController;
        this.placeUnitsTimerController = placeUnitsTimerController;
        this.cardHandController = cardHandController;
        this.networkController = networkController;
        this.tileHighlightController = tileHighlightController;

        pvpGameConfiguration = PVPGameConfiguration.Instance;
        this.shopTimerController.RegisterView(view.shopTimerView);
        this.placeUnitsTimerController.RegisterView(view.placeUnitsTimerView);

        // With the defaults, the card lock array has 2 + 3 = 5 slots and the unit lock array has
        // 5.
        lockedCardState = new bool[numClassCards + numNeutralCards];
        lockedUnitsState = new bool[numberOfUnits];
    }

    public bool IsShopVisible {get; private set;}
    public bool IsLocallyMarkedAsReady {get; private set;}

    #region Shop Initialisation & Reset
    //This gets called at the start so that we do not deliver private 
    //data to all players when not needed aka cheat
    public void Reset()
    {
        // -1 marks that no piece has shopped yet this round, so ShowPlayerShop records the first
        // shopping piece's id.
        myFirstPieceID = -1;
        finishedShoppingPieces.Clear();
        playersReadyToExit.Clear();
        playersFinishedShopping.Clear();
        // Removing the timer handlers here pairs with the += in ShowShop, so calling Reset before
        // each ShowShop keeps a single subscription per timer.
        shopTimerController.TimerExpired -= OnDoneShoppingTimerExpired;
        placeUnitsTimerController.TimerExpired -= OnPlaceUnitsTimerExpired;
        UnsetLocalReady();
    }

    /// <summary>
    /// Spectators (Team.None) get the spectator view and no timers. Players get the expiry
    /// handlers, the shop timer, and the shop for their first unfinished piece.
    /// </summary>
    public void ShowShop()
    {
        var team = PlayerHub.GetPlayerTeam(PlayerHub.MyPlayerID);
        if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            SingleInstanceBehavior<NonVrInput>.Instance.GameplayContext.SetCurrentContext(GameplayContextType.PVPShop);
        if (team == Team.None)
        {
            view.ShowSpectatorShop();
            return;
        }
        
        // These handlers send a timed-out player down the same path as pressing done shopping or
        // ready to exit.
        shopTimerController.TimerExpired += OnDoneShoppingTimerExpired;
        placeUnitsTimerController.TimerExpired += OnPlaceUnitsTimerExpired;
        shopTimerController.StartTimer(pvpGameConfiguration.ShopTime);
        ShowPlayerShop();
    }

    public void UnsetLocalReady()
    {
        IsLocallyMarkedAsReady = false;
    }

    /// <summary>
    /// Reopens the shop only while the local player still has a piece that has not finished
    /// shopping. It clears the local ready mark and restores the full shuffle count first.
    /// </summary>
    public void TryReopenShop()
    {
        var isShopping = GetMyCurrentShoppingPiece() != null;
        if (isShopping)
        {
            UnsetLocalReady();
            mulliganCurrentAmount = pvpGameConfiguration.mulliganAmmount;
            view.UpdateMulliganButton(mulliganCurrentAmount, mulliganCurrentAmount > 0, false);
            ShowPlayerShop();
        }
    }

    /// <summary>
    /// Every slot becomes unlocked, so each newly shown piece starts with nothing locked.
    /// </summary>
    private void ResetLockedState()
    {
        for (int i = 0; i < lockedCardState.Length; i++)
            lockedCardState[i] = false;
        for (int i = 0; i < lockedUnitsState.Length; i++)
            lockedUnitsState[i] = false;
    }

    /// <summary>
    /// Builds one piece's shop: new cards, a new unit lineup, and cleared locks, then refreshes the
    /// view, name tags and highlights. It dereferences the current shopping piece, so it needs a
    /// piece that has not finished shopping.
    /// </summary>
    private void ShowPlayerShop()
    {
        ResetLockedState();

        allBoughtUnits.Clear();
        
        var containter = new PVPViewShowContainer()
        {
            mulliganAmmount = mulliganCurrentAmount,
            mulliganCost = mulliganCost,
            OnCardButtonClicked = OnCardButtonClicked,
            OnLockCardButtonClicked = OnLockCardButtonClicked,
            OnLockUnitButtonClicked = OnLockUnitButtonClicked,
            OnBuyUnitButtonClicked = OnBuyUnitButtonClicked,
            OnReadyToExitButtonClicked = OnReadyToExitButtonClicked,
            OnDoneShoppingButtonClicked = OnDoneShoppingButtonClicked,
            OnMulliganButtonClicked = OnMulliganButtonClicked
        };

        mulliganCurrentAmount = pvpGameConfiguration.mulliganAmmount;

        view.Show(containter);
        IsShopVisible = true;

        var playerPiece = GetMyCurrentShoppingPiece();
        // myPieceID follows the piece now shopping. Inventory events for any other piece only
        // refresh name tags.
        myPieceID = playerPiece.networkID;
        if(myFirstPieceID == -1)
        {
            myFirstPieceID = myPieceID;
        }
        var boardPieceId = playerPiece.boardPieceId;
        // The card helper receives the piece's board id along with the class and neutral counts.
        currentShopCards = PvpShopCardHelpers.GetShopCards(numClassCards, numNeutralCards, 
            boardPieceId, Utils.Rnd.NetworkUnsafeRandom(), playerDataController);
        // The hand shows this shopping piece's inventory until OnReadyToExitButtonClicked clears
        // the override with -1.
        cardHandController.OverridePieceInventory(myPieceID);
        cardHandController.OnInventoryUpdated(myPieceID);

        if (pvpGameConfiguration.IsLimitedShopCardEnabled)
        {
            limitedShopCard = PvpShopCardHelpers.GetLimitedShopCard(playerDataController, pvpGameConfiguration);
            view.UpdateLimitedCard(limitedShopCard, cardCategoryProvider);
        }
        else
        {
            view.HideLimitedCard();
        }

        // Rotate board to face player if we're in AR
        if (avatarController != null)
            view.RotateViewToPlayer();

        SetNameTagsFromPieces();
                
        // The lineup is rolled locally with no network event. Its length matches lockedUnitsState
        // only if every weighted roll lands on a unit.
        currentBuyableUnits = GetBuyableUnitsLineup(numberOfUnits, pieceConfigProvider);
        view.Refresh(currentShopCards, currentBuyableUnits, cardCategoryProvider, pieceConfigProvider);
        view.UpdateLockedState(lockedCardState, lockedUnitsState);
        
        UpdateInventoryVisuals();

        view.UpdateMulliganButton(mulliganCurrentAmount, mulliganCurrentAmount > 0, false);
        ToggleShoppingHighlights(playerPiece);

        RefreshNameTagViews();

        view.EnableBackgroundObjects();

        // Paired with the -= in HideShop. ShowPlayerShop runs once per piece, so any earlier
        // subscription is removed first to keep a single handler.
        Piece.OnInventoryChanged -= Piece_OnInventoryChanged;
        Piece.OnInventoryChanged += Piece_OnInventoryChanged;

        //Track that we entered the shop and what was in there.
        (List<BoardPieceId> sampledLockedUnits, List<BoardPieceId> sampledUnlockedUnits) = GetLockedUnits();
        (List<AbilityKey> sampledLockedCards, List<AbilityKey> sampledUnlockedCards) = GetLockedCards(); //This will count bought cards as not bought.
        List<BoardPieceId> boughtUnits = GetBoughtUnits();
        List<AbilityKey> boughtCards = GetBoughtCards();
        int unitGoldSpent = GetGoldSpentOnUnits();
        int cardGoldSpent = GetGoldSpentOnCards();
        
        // The second argument is the number of shuffles used: the configured amount minus the
        // amount left. For example, 3 - 1 = 2.
        MotherTracker.TrackShopAction(MotherTracker.ShopAction.Enter, pvpGameConfiguration.mulliganAmmount - mulliganCurrentAmount,
            GetMyCurrentShoppingPiece(),
            sampledLockedUnits, sampledUnlockedUnits, boughtUnits, //We don't know what the shop will shuffle to so this will always be the same as enter.

            sampledUnlockedUnits,  //Anything left when closing the shop was not bought.
            allBoughtUnits,        //All bought units in the round.
            unitGoldSpent,
            sampledLockedCards, sampledUnlockedCards, boughtCards,
            //Same as enter since the shop can only shuffle.
            sampledUnlockedCards, //Anything left when closing the shop was not bought.
            cardGoldSpent);
    }
    #endregion

    #region Tick
    
    /// <summary>
    /// Checks the place-units countdown against three thresholds. Each warning plays the first time
    /// the time left drops to or below its threshold, and its flag stops it from repeating.
    /// </summary>
    public void Tick()
    {
        if (placeUnitsTimerController.IsTimerRunning)
        {
            if (!playedMatchStartsWarning1 && placeUnitsTimerController.TimeLeft <= pvpGameConfiguration.MatchStartsWarning1)
            {
                playedMatchStartsWarning1 = true;
                // The audio call receives a random int from 0 up to int.MaxValue.
                MotherbrainAudio.PVPMatchStartsWarning1(UnityEngine.Random.Range(0, int.MaxValue));
            }
            if (!playedMatchStartsWarning2 && placeUnitsTimerController.TimeLeft <= pvpGameConfiguration.MatchStartsWarning2)
            {
                MotherbrainAudio.PVPMatchStartsWarning2(UnityEngine.Random.Range(0, int.MaxValue));
                playedMatchStartsWarning2 = true;
            }
            if (!playedMatchStartsWarning3 && placeUnitsTimerController.TimeLeft <= pvpGameConfiguration.MatchStartsWarning3)
            {
                MotherbrainAudio.PVPMatchStartsWarning3(UnityEngine.Random.Range(0, int.MaxValue));
                playedMatchStartsWarning3 = true;
            }
        }
    }

    #endregion //Tick

    #region State

    /// <summary>
    /// A player's pieces use consecutive display slots starting at the player's PVP slot. Only the
    /// slot holding highlightedPiece is highlighted, and spectators are skipped.
    /// </summary>
    private void ToggleShoppingHighlights(Piece highlightedPiece)
    {
        var connectedPlayers = PlayerHub.GetConnectedPlayerIds();
        for (int i = 0; i < connectedPlayers.Count; i++)
        {
            if(PlayerHub.GetPlayerTeam(connectedPlayers[i]) == Team.None)
                continue; //Don't set anything for spectators

            int playerSlot = PlayerHub.GetDisplaySlotForPvp(connectedPlayers[i]);

            List<Piece> pieces = pieceAndTurnController.GetPlayerPieces(connectedPlayers[i]);

            for (int p = 0; p < pieces.Count; p++)
            {
                view.TogglePlayerShoppingHighlight(playerSlot + p, highlightedPiece == pieces[p]); 
            }
        }
    }

    /// <summary>
    /// Recomputes every non-spectator piece's name-tag status from the ready list and the
    /// finished-shopping counts. This replaces any status set directly on a slot beforehand.
    /// </summary>
    public void RefreshNameTagViews()
    {
        List<PlayerId> allPlayers = PlayerHub.GetConnectedPlayerIds();
        for(int i = 0; i < allPlayers.Count; ++i)
        {
            if (PlayerHub.GetPlayerTeam(allPlayers[i]) == Team.None)
                continue; //Don't set anything for spectators

            int playerSlot = PlayerHub.GetDisplaySlotForPvp(allPlayers[i]);
            List<Piece> pieces = pieceAndTurnController.GetPlayerPieces(allPlayers[i]);
            bool readyToExit = playersReadyToExit.Contains(allPlayers[i]);
            // A player with no entry gets 0, so all their pieces read as shopping or waiting.
            playersFinishedShopping.TryGetValue(allPlayers[i], out int playerFinishedShopping);

            //Nametags can show different coloured text depending on the shop status of the shopping pieces
            for (int p = 0; p < pieces.Count; p++)
            {
                PVPShopViewBase.ShopStatus status =
                    GetShopStatusFromPieceIndex(readyToExit, playerFinishedShopping, p, pieces.Count);

                view.ChangeShopStatus(playerSlot + p, status);
            }
        }
    }

    /// <summary>
    /// Switch on the shop status of each of the player shopping coloured text
    /// </summary>
    static PVPShopViewBase.ShopStatus GetShopStatusFromPieceIndex(bool readyToExit, int finishedShoppingCount, int pieceIndex, int numPlayerPieces)
    {
        if (readyToExit)
            return PVPShopViewBase.ShopStatus.Ready;

        // If the finished shopping count equals the number of player pieces, this piece is placing its units. 
        // All other pieces must be waiting for their placement.
        if (finishedShoppingCount == numPlayerPieces)
            return PVPShopViewBase.ShopStatus.PlacingUnits;
        
        // Example with 2 pieces: a count of 0 gives piece 0 Shopping and piece 1 Waiting. A count
        // of 1 gives FinishedShopping and Shopping. A count of 2 shows both as PlacingUnits. Ready
        // overrides all of these.
        if (finishedShoppingCount > pieceIndex)
            return PVPShopViewBase.ShopStatus.FinishedShopping;
        if (finishedShoppingCount == pieceIndex)
            return PVPShopViewBase.ShopStatus.Shopping;
        return PVPShopViewBase.ShopStatus.Waiting;
    }
    
    /// <summary>
    /// Clears the lock on any card or unit that costs more than the shopping piece's current gold.
    /// For example, with 4 gold, a locked unit costing 5 is unlocked and will be replaced on the
    /// next shuffle. It needs a piece that is still shopping.
    /// </summary>
    private void UnlockNotAffordableCardsAndUnits()
    {
        int goldUsedInShop = GetMyCurrentShoppingPiece().GetGoldAmount(); //This assumes a player shopping piece.
    
        for (int i = 0; i < currentBuyableUnits.Count; i++)
        {
            if (currentBuyableUnits[i].cost > goldUsedInShop)
                lockedUnitsState[i] = false;
        }
    
        for (int i = 0; i < currentShopCards.Length; i++)
        {
            if (currentShopCards[i].cost > goldUsedInShop)
                lockedCardState[i] = false;
        }
    }
    
    #endregion

    #region LockButtonCallbacks

    /// <summary>
    /// The view supplies the slot index, which must be within the lock arrays. Each click toggles
    /// the lock, and the view is redrawn from both arrays.
    /// </summary>
    private void OnLockCardButtonClicked(int index)
    {
        lockedCardState[index] = !lockedCardState[index];
        view.UpdateLockedState(lockedCardState, lockedUnitsState);
    }

    private void OnLockUnitButtonClicked(int index)
    {
        lockedUnitsState[index] = !lockedUnitsState[index];
        view.UpdateLockedState(lockedCardState, lockedUnitsState);
    }
    #endregion //LockButtonCallbacks

    #region TimerExpired
    /// <summary>
    /// Both expiry handlers reuse the button handlers, so a timeout has the same effects as a
    /// click.
    /// </summary>
    private void OnDoneShoppingTimerExpired()
    {
        OnDoneShoppingButtonClicked();
    }
    
    private void OnPlaceUnitsTimerExpired()
    {
        OnReadyToExitButtonClicked();
    }
    
    #endregion

    #region Inventory
    /// <summary>
    /// Fires for any piece's inventory change, so name tags are always refreshed. Money, card count
    /// and affordability update only for the local shopping piece.
    /// </summary>
    private void Piece_OnInventoryChanged(int pieceId)
    {
        SetNameTagsFromPieces();
        RefreshNameTagViews();
        
        if (pieceId != myPieceID)
            return;
        
        UpdateInventoryVisuals();
    }

    /// <summary>
    /// Returns without changes once no piece is left to shop. Otherwise it pushes gold and card
    /// count to the view, unlocks what is now unaffordable, and redraws the locks. The unlock has
    /// to run before UpdateLockedState so the view shows it.
    /// </summary>
    public void UpdateInventoryVisuals()
    {
        Piece myPlayersPiece = GetMyCurrentShoppingPiece(); 
        
        if (myPlayersPiece == null)
            return;
        
        int goldUsedInShop = myPlayersPiece.GetGoldAmount();
        view.UpdateCanAfford(goldUsedInShop);
        view.UpdateCardCount(myPlayersPiece.inventory.Items.Count, myPlayersPiece.inventory.MaxNumberOfCards);
        view.UpdateMoneySign(goldUsedInShop);
        view.UpdateBuyEnemyButtons(goldUsedInShop);
        UnlockNotAffordableCardsAndUnits();
        view.UpdateLockedState(lockedCardState, lockedUnitsState);
    }
    #endregion

    #region Buyable Units
    /// <summary>
    /// One offered unit. Its bought flag is set only locally, in OnBuyUnitButtonClicked, and it
    /// feeds the bought-unit and gold-spent tallies.
    /// </summary>
    public class BuyableUnitData
    {
        public BoardPieceId boardPieceId;
        public int cost;
        public int shopRarity;
        public bool bought = false;
    }

    /// <summary>
    /// Bundles the shuffle counts and the click callbacks that ShowPlayerShop hands to the view.
    /// </summary>
    public struct PVPViewShowContainer
    {
        public int mulliganAmmount;
        public int mulliganCost;
        public Action<CardShopCardSlotBase> OnCardButtonClicked;
        public Action<int> OnLockCardButtonClicked;
        public Action<int> OnLockUnitButtonClicked;
        public Action<BoardPieceId, int> OnBuyUnitButtonClicked;
        public Action OnReadyToExitButtonClicked;
        public Action OnDoneShoppingButtonClicked;
        public Action OnMulliganButtonClicked;
    }

    /// <summary>
    /// Collects every BoardPieceId that has a PVP config marked CanBuyInPVP, with its cost and
    /// rarity weight, then draws numberOfUnits of them weighted by rarity.
    /// </summary>
    public static List<BuyableUnitData> GetBuyableUnitsLineup(int numberOfUnits, IPieceConfigProvider pieceConfigProvider)
    {
        var units = new List<BuyableUnitData>();
        var pieces = (BoardPieceId[]) Enum.GetValues(typeof(BoardPieceId));
        foreach (var piece in pieces)
            if (pieceConfigProvider.GetPieceConfig(piece, GameConfigType.PVP, out var pieceConfigData) &&
                pieceConfigData.CanBuyInPVP)
            {
                var unitData = new BuyableUnitData()
                {
                    boardPieceId = piece,
                    cost = pieceConfigData.PVPBuyCost,
                    shopRarity = pieceConfigData.PVPShopRarity
                };
                units.Add(unitData);
            }

        return GetUnitsWithRarity(numberOfUnits, units, Utils.Rnd.NetworkUnsafeRandom());
    }
    
    /// <summary>
    /// Weighted draw with replacement, so a unit can appear more than once. Each weight owns the
    /// interval from the running sum up to the sum plus its weight. With weights 3, 1 and 2, the
    /// total is 6: a roll of 0–2 picks the first unit, 3 the second, and 4–5 the third.
    /// </summary>
    public static List<BuyableUnitData> GetUnitsWithRarity(int numberOfUnits, List<BuyableUnitData> units, Utils.IRnd random)
    {
        var result = new List<BuyableUnitData>();
        int maxRarity = 0;
        foreach (var unit in units)
            maxRarity += unit.shopRarity;

        for (int u = 0; u < numberOfUnits; u++)
        {
            // A roll outside every interval adds nothing, which makes the result shorter. An empty
            // list, or all weights of zero, gives an empty result. A unit with weight zero is
            // never picked.
            int rarityRoll = random.Range(0, maxRarity);

            int shopRaritySum = 0; //The code here is a bit confusing but this is declaring a interval (shopShopRaritySum -> shopShopRaritySum + pieceConfig0.PVPShopRarity
            foreach (var unit in units)
            {
                // The interval is half-open, so a roll equal to the running sum plus the weight
                // belongs to the next unit.
                if (shopRaritySum <= rarityRoll  && rarityRoll < shopRaritySum + unit.shopRarity)
                {
                    //This is the random piece ID
                    result.Add(unit);
                    break; //Go on to the next unit since we just chose
                }
                else
                {
                    shopRaritySum += unit.shopRarity;
                }
            }
        }

        return result;
    }

    #endregion //Buyable Units
    
    #region OnReady

    /// <summary>
    /// Marks a player as ready and refreshes the name tags. Only the master client checks whether
    /// every non-spectator is ready, and if so, it sends the coin-flip event with a random starting
    /// team.
    /// </summary>
    public void SetPlayerAsReady(PlayerId playerId)
    {
        if (playersReadyToExit.Contains(playerId))
        {
            RG.LogError(LOG_TAG, "Cannot add playerId " + playerId + " to playersReadyToExit list twice");
            return;
        }

        // A player already present is not added again.
        playersReadyToExit.Add(playerId);
        
        RG.Log(LOG_TAG, $"Player {playerId} ready to exit. Number of players ready to exit: {playersReadyToExit.Count}");

        // The count is compared with ==, so the coin flip is sent once, when the last player is
        // added.
        if (networkController.IsMasterClient && playersReadyToExit.Count == PlayerHub.GetNumNonSpectatingPlayers())
        {
            // Unity's int Range excludes the upper bound, so the cast receives 1 or 2.
            var startingTeam = (Team) Random.Range(1, 3);
            serializableEventQueue.SendEventRequest(new SerializableEventPVPCoinFlipStartMatch(startingTeam));
        }
        
        RefreshNameTagViews();
    }

    /// <summary>
    /// Hides the shop and plays the coin flip. The team is stored first because OnCoinFlipDone
    /// reads it when the view calls back.
    /// </summary>
    public void AnimateCoinFlip(Team startingTeam)
    {
        view.Hide();

        this.startingTeam = startingTeam;
        view.ShowCoinFlip(startingTeam, OnCoinFlipDone);
    }

    private Team startingTeam;
        
    /// <summary>
    /// Every client runs the flip, but only the master client sends the match-start event, so the
    /// match starts once.
    /// </summary>
    private void OnCoinFlipDone()
    {
        if (PlayerHub.IsMasterClient(PlayerHub.MyPlayerID))
            serializableEventQueue.SendEventRequest(new SerializableEventStartPVPMatch(startingTeam));
    }

    /// <summary>
    /// Increments the player's finished count and marks the slot at the count before the increment.
    /// For example, the first finished piece marks playerSlot + 0. Spectators are not counted, and
    /// the refresh that follows may replace that status, for example with PlacingUnits.
    /// </summary>
    public void SetPlayerFinishedShopping(PlayerId playerId)
    {
        // Ignore spectator pieces
        if (PlayerHub.GetPlayerTeam(playerId) != Team.None)
        {
            playersFinishedShopping.TryGetValue(playerId, out int count);
            playersFinishedShopping[playerId] = count + 1;
            var playerSlot = PlayerHub.GetDisplaySlotForPvp(playerId);
            view.ChangeShopStatus(playerSlot + count, PVPShopViewBase.ShopStatus.FinishedShopping);
            RG.Log(LOG_TAG, $"Player {playerId} is placing units.");
        }

        RefreshNameTagViews();
    }

    /// <summary>
    /// The status comes from the counts, so a refresh is all this needs.
    /// </summary>
    public void SetPlayerIsPlacingUnits(PlayerId playerId)
    {
        RefreshNameTagViews();
    }

    public void UnsetPlayerSlotAsReady(int playerSlot)
    {
        PlayerId playerId = PlayerHub.GetPlayerFromSlot(playerSlot);
        UnsetPlayerAsReady(playerId);
    }

    /// <summary>
    /// Sets every non-spectator piece slot of the player back to Shopping and removes the player
    /// from the ready list. Removing a player who is not in the list has no effect. Name tags are
    /// not recomputed here.
    /// </summary>
    public void UnsetPlayerAsReady(PlayerId playerId)
    {
        var pieces = pieceAndTurnController.GetPlayerPieces(playerId);
        
        for (int p = 0; p < pieces.Count; p++)
        {
            if (PlayerHub.GetPlayerTeam(playerId) != Team.None)
            {
                var playerSlot = PlayerHub.GetDisplaySlotForPvp(playerId);
                var state = PVPShopViewBase.ShopStatus.Shopping;
            
                view.ChangeShopStatus(playerSlot + p, state);
            }
        }
        
        playersReadyToExit.Remove(playerId);
        
        RG.Log(LOG_TAG, $"Unsetting player {playerId} ready to exit. " +
                  $"Number of players ready to exit: {playersReadyToExit.Count}");
    }

    public bool IsPlayerReadyToExitShop(PlayerId playerId)
    {
        return playersReadyToExit.Contains(playerId);
    }

    #endregion //OnReady

    #region Visuals
    
    /// <summary>
    /// Writes each non-spectator piece's nickname, team colour and board piece to its display slot,
    /// using the same consecutive slot layout as the highlights.
    /// </summary>
    private void SetNameTagsFromPieces()
    {
        List<PlayerId> allPlayers =PlayerHub.GetConnectedPlayerIds();
        for(int i = 0; i < allPlayers.Count; ++i)
        {
            if(PlayerHub.GetPlayerTeam(allPlayers[i]) == Team.None)
                continue; //Don't set anything for spectators

            var playerSlot = PlayerHub.GetDisplaySlotForPvp(allPlayers[i]);
            var pieces = pieceAndTurnController.GetPlayerPieces(allPlayers[i]);
            for (int p = 0; p < pieces.Count; p++)
            {
                string name = PieceDataUtil.GetPlayerNickNameFromPiece(pieces[p], pieceAndTurnController);
                view.SetNameTag(playerSlot + p, name, TeamData.GetColor(pieces[p].Team), pieces[p].boardPieceId);
            }
        }
    }
    #endregion

    #region ShopCallbacks

    /// <summary>
    /// Buys a card for the current shopping piece. Unavailable cards and full inventories are
    /// ignored. The event carries the ability key, cost, piece id and slot index.
    /// </summary>
    private void OnCardButtonClicked(CardShopCardSlotBase cardSlot)
    {
        Piece myPlayersShoppingPiece = GetMyCurrentShoppingPiece();
        
        if (cardSlot.IsCardAvailableToPlayer == false || 
            myPlayersShoppingPiece.inventory.Items.Count >= myPlayersShoppingPiece.inventory.MaxNumberOfCards)
            return;
        
        var sendEvent = SerializableEvent.CreateBuyCard(cardSlot.CardAbilityKey, cardSlot.cost, myPlayersShoppingPiece.networkID, cardSlot.Index);
        RG.Log(LOG_TAG, "cardButton clicked. Sending buy card event");
        serializableEventQueue.SendEventRequest(sendEvent);

        MotherbrainAudio.OnCardBought(GetMerchantVOTransform(), UnityEngine.Random.Range(0, int.MaxValue));
            
        // The slot is disabled, unlocked and flagged as bought right away. This local state does
        // not wait for the buy event to be processed.
        cardSlot.SetCardAvailableToPlayer(false);
        cardSlot.SetButtonEnabled(false);
        lockedCardState[cardSlot.Index] = false;
        currentShopCards[cardSlot.Index].bought = true;
        view.UpdateLockedState(lockedCardState, lockedUnitsState);

        //Hide the cardslot in VR version
        if (!MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            cardSlot.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sends a unit purchase for the current shopping piece and records it in the bought flag and
    /// in allBoughtUnits. Affordability is not checked in this method.
    /// </summary>
    private void OnBuyUnitButtonClicked(BoardPieceId unit, int index)
    {
        Debug.Log($"Bought enemy {unit}");
        Piece myPlayersShoppingPiece = GetMyCurrentShoppingPiece();
        // This local variable, taken from GetInstance, shadows the injected queue field.
        SerializableEventQueue serializableEventQueue = SerializableEventQueue.GetInstance();
        serializableEventQueue.SendEventRequest(new SerializableEventBuyPVPUnit(unit, myPlayersShoppingPiece.networkID));
        MotherbrainAudio.OnCardBought(view.transform, UnityEngine.Random.Range(0, int.MaxValue));
        lockedUnitsState[index] = false;
        
        currentBuyableUnits[index].bought = true;
        allBoughtUnits.Add(currentBuyableUnits[index].boardPieceId);

        view.UpdateLockedState(lockedCardState, lockedUnitsState);
    }

    /// <summary>
    /// Each click first lowers the shuffle count and updates the button. The shuffle runs while the
    /// result is above -1. With 2 shuffles allowed, clicks leave 1 and then 0, and both shuffle;
    /// the button is disabled at 0.
    /// </summary>
    private void OnMulliganButtonClicked()
    {
        Piece myPlayersPiece = GetMyCurrentShoppingPiece();
        mulliganCurrentAmount--;
        view.UpdateMulliganButton(mulliganCurrentAmount, mulliganCurrentAmount > 0, true);

        if (mulliganCurrentAmount > -1)
        {
            view.UpdateMoneySign(myPlayersPiece.inventory.GoldAmount);
            (List<BoardPieceId> lockedUnitsBeforeShuffle, List<BoardPieceId> unlockedUnitsBeforeShuffle) = GetLockedUnits();
            (List<AbilityKey> lockedCardsBeforeShuffle, List<AbilityKey> unlockedCardsBeforeShuffle) = GetLockedCards(); //This will count bought cards as not bought.
            List<BoardPieceId> boughtUnits = GetBoughtUnits();
            List<AbilityKey> boughtCards = GetBoughtCards();
            int unitGoldSpent = GetGoldSpentOnUnits();
            int cardGoldSpent = GetGoldSpentOnCards();
            // Both refreshes overwrite only unlocked slots and return just the new entries, which
            // are what tracking reports as shuffled in.
            var newShopCards = RefreshCurrentCardsWithLock();
            var newBuyableUnits = RefreshBuyableUnitsWithLock();
            view.Refresh(currentShopCards, currentBuyableUnits, cardCategoryProvider, pieceConfigProvider);
            UnlockNotAffordableCardsAndUnits();
            view.UpdateLockedState(lockedCardState, lockedUnitsState);
            UpdateInventoryVisuals();

            MotherTracker.TrackShopAction(MotherTracker.ShopAction.Shuffle, pvpGameConfiguration.mulliganAmmount - mulliganCurrentAmount,
                GetMyCurrentShoppingPiece(),
                lockedUnitsBeforeShuffle, unlockedUnitsBeforeShuffle, boughtUnits,
                newBuyableUnits.Select(u => u.boardPieceId).ToList(),  //We don't know what will be shuffled into the shop
                allBoughtUnits,        //All bought units in the round.
                unitGoldSpent,
                lockedCardsBeforeShuffle, unlockedCardsBeforeShuffle, boughtCards,
                newShopCards.Select(u => u.card).ToList(), //We don't know what will be shuffled into the shop
                cardGoldSpent);
        }
    }

    /// <summary>
    /// Sums the cost of bought entries in the current lineup only. A bought slot is unlocked when
    /// bought, so a shuffle replaces it and its cost drops out of later sums.
    /// </summary>
    private int GetGoldSpentOnUnits()
    {
        int sum = 0;
        foreach (var unit in currentBuyableUnits)
        {
            if (unit.bought)
                sum += unit.cost;
        }

        return sum;
    }
    
    private int GetGoldSpentOnCards()
    {
        int sum = 0;
        foreach (var card in currentShopCards)
        {
            if (card.bought)
                sum += card.cost;
        }
        return sum;
    }
    
    private List<BoardPieceId> GetBoughtUnits()
    {
        var result = new List<BoardPieceId>();
        foreach (var unit in currentBuyableUnits)
        {
            if (unit.bought)
                result.Add(unit.boardPieceId);
        }
        return result;
    }

    private List<AbilityKey> GetBoughtCards()
    {
        var result = new List<AbilityKey>();
        foreach (var card in currentShopCards)
        {
            if (card.bought)
                result.Add(card.card);
        }
        return result;
    }

    /// <summary>
    /// Splits the cards into locked and unlocked lists. A locked slot is listed as locked even if
    /// bought. An unlocked bought slot appears in neither list.
    /// </summary>
    private (List<AbilityKey>, List<AbilityKey>) GetLockedCards()
    {
        var locked = new List<AbilityKey>();
        var notLocked = new List<AbilityKey>();
        
        for (int i = 0; i < currentShopCards.Length; i++)
        {
            if (lockedCardState[i])
            {
                locked.Add(currentShopCards[i].card);
            }
            else if(!currentShopCards[i].bought)
            {
                notLocked.Add(currentShopCards[i].card);
            }
        }

        return (locked, notLocked);
    }

    private (List<BoardPieceId>, List<BoardPieceId>) GetLockedUnits()
    {

        var locked = new List<BoardPieceId>();
        var notLocked = new List<BoardPieceId>();

        for (int i = 0; i < currentBuyableUnits.Count; i++)
        {
            if (lockedUnitsState[i])
            {
                locked.Add(currentBuyableUnits[i].boardPieceId);
            }
            else if(!currentBuyableUnits[i].bought)
            {
                notLocked.Add(currentBuyableUnits[i].boardPieceId);
            }
        }

        return (locked, notLocked);
    }

    /// <summary>
    /// Rolls a full new card set for the current piece and copies it only into unlocked indices, so
    /// locked cards keep their positions. The new set must have at least as many entries as
    /// lockedCardState.
    /// </summary>
    private List<CardShopEntry> RefreshCurrentCardsWithLock()
    {
        var refreshResult = new List<CardShopEntry>();
        var playerPiece = GetMyCurrentShoppingPiece();
        myPieceID = playerPiece.networkID;
        var boardPieceId = playerPiece.boardPieceId;
        var shuffledCards = PvpShopCardHelpers.GetShopCards(numClassCards, numNeutralCards, 
            boardPieceId, Utils.Rnd.NetworkUnsafeRandom(), playerDataController);

        for (int i = 0; i < lockedCardState.Length; i++)
        {
            if (!lockedCardState[i])
            {
                currentShopCards[i] = shuffledCards[i];
                refreshResult.Add(shuffledCards[i]);
            }
        }

        return refreshResult;
    }

    /// <summary>
    /// Same as the card refresh, for units. The new lineup needs an entry at every unlocked index
    /// of currentBuyableUnits.
    /// </summary>
    private List<BuyableUnitData> RefreshBuyableUnitsWithLock()
    {
        var newLineup = GetBuyableUnitsLineup(numberOfUnits, pieceConfigProvider);
        var refreshResult = new List<BuyableUnitData>();

        for (int i = 0; i < currentBuyableUnits.Count; i++)
        {
            if (!lockedUnitsState[i])
            {
                currentBuyableUnits[i] = newLineup[i];
                refreshResult.Add(newLineup[i]);
            }
        }

        return refreshResult;
    }

    /// <summary>
    /// Stops the shop timer, marks the current piece finished, and announces it. The shop then
    /// moves on to the next unfinished piece with a fresh timer, or, if none is left, into unit
    /// placement.
    /// </summary>
    private void OnDoneShoppingButtonClicked()
    {
        view.OnDoneShopping();
        shopTimerController.StopTimer(false);

        //Track and skip to the next piece that needs shopping
        Piece myCurrentPiece = GetMyCurrentShoppingPiece();
        finishedShoppingPieces.Add(myCurrentPiece);
        
        if (myCurrentPiece != null)
        {
            var sendEvent = SerializableEvent.CreateFinishedShopping(PlayerHub.MyPlayerID, myCurrentPiece.networkID);
            RG.Log(LOG_TAG, $"doneShoppingButton clicked. Sending CreateFinishedShopping event for my player ({PlayerHub.MyPlayerID}, pieceId: {myCurrentPiece.networkID})");
            serializableEventQueue.SendEventRequest(sendEvent);

            // Get next piece that has not finished shopping this round
            myCurrentPiece = GetMyCurrentShoppingPiece();
            
            // No piece is left to shop, so shuffling is disabled, the place-units timer starts,
            // and the placement event uses myPieceID, the last piece that shopped.
            if (myCurrentPiece == null)
            {
                // We are not shopping anymore, we just need to place our units in this turn.
                view.UpdateMulliganButton(mulliganCurrentAmount, false, false);
                placeUnitsTimerController.StartTimer(pvpGameConfiguration.PlaceUnitsTime);

                var isPlacingEvent = SerializableEvent.CreateIsPlacingUnits(PlayerHub.MyPlayerID, myPieceID);
                RG.Log(LOG_TAG, $"doneShoppingButton clicked. Sending isPlacingUnits event for my player ({PlayerHub.MyPlayerID})");
                serializableEventQueue.SendEventRequest(isPlacingEvent);
                tileHighlightController.SetPulsatingPlacingEffect(true);
            }
            else
            {
                // ShowPlayerShop then resets the shuffle count to the configured amount and
                // redraws the button for the next piece.
                view.UpdateMulliganButton(mulliganCurrentAmount, mulliganCurrentAmount > 0, false);
                ShowPlayerShop();
                shopTimerController.StartTimer(pvpGameConfiguration.ShopTime);
            }
        }
    }

    /// <summary>
    /// Records the final shop state, then ends the local round. It restores the shuffle count,
    /// returns the hand to the first piece's inventory, stops the place-units timer, clears the
    /// warning flags and placement pulse, and sends the ready event.
    /// </summary>
    private void OnReadyToExitButtonClicked()
    {
        Piece myPlayerPiece = GetMyCurrentShoppingPiece(); //We need a unit to get the playerID at the end
        (List<BoardPieceId> lockedUnitsBeforeShuffle, List<BoardPieceId> unlockedUnitsBeforeShuffle) = GetLockedUnits();
        (List<AbilityKey> lockedCardsBeforeShuffle, List<AbilityKey> unlockedCardsBeforeShuffle) = GetLockedCards(); //This will count bought cards as not bought.
        List<BoardPieceId> boughtUnits = GetBoughtUnits();
        List<AbilityKey> boughtCards = GetBoughtCards();
        int unitGoldSpent = GetGoldSpentOnUnits();
        int cardGoldSpent = GetGoldSpentOnCards();
        
        MotherTracker.TrackShopAction(MotherTracker.ShopAction.Ready, pvpGameConfiguration.mulliganAmmount - mulliganCurrentAmount,
            myPlayerPiece,
            lockedUnitsBeforeShuffle, unlockedUnitsBeforeShuffle, boughtUnits,
            new List<BoardPieceId>(),  // Ready, no shuffle happened.
            allBoughtUnits,        //All bought units in the round.
            unitGoldSpent,
            lockedCardsBeforeShuffle, unlockedCardsBeforeShuffle, boughtCards,
            new List<AbilityKey>(),  //Ready, no shuffle happened.
            cardGoldSpent);

        mulliganCurrentAmount = pvpGameConfiguration.mulliganAmmount;
        cardHandController.OverridePieceInventory(-1);
        // myFirstPieceID is set when the first piece's shop opened, so the hand ends the round on
        // that piece.
        cardHandController.OnInventoryUpdated(myFirstPieceID);
        IsShopVisible = false;
        IsLocallyMarkedAsReady = true;
        view.OnReadyToExit();
        placeUnitsTimerController.StopTimer(false);
        playedMatchStartsWarning1 = false;
        playedMatchStartsWarning2 = false;
        playedMatchStartsWarning3 = false;
        tileHighlightController.SetPulsatingPlacingEffect(false);
        PlayerId playerId = PlayerHub.MyPlayerID;
        // The payload maps this player to the number of entries in playersFinishedShopping, along
        // with myPieceID.
        var sendEvent = SerializableEvent.CreateReadyToExitShop(playerId, new Dictionary<PlayerId, int> { { playerId, playersFinishedShopping.Count } }, myPieceID);
        RG.Log(LOG_TAG, $"readyToExitButton clicked. Sending ready to exit event for my player ({playerId}, pieceId: {myPieceID})");
        serializableEventQueue.SendEventRequest(sendEvent);
    }
    #endregion //ShopCallbacks

    #region HelperMethods

    public Transform GetCardSellTransform()
    {
        return view.GetCardSellTransform();
    }

    /// <summary>
    /// Card-buy sounds play at the shop view's transform.
    /// </summary>
    public Transform GetMerchantVOTransform()
    {
        return view.transform;
    }

    /// <summary>
    /// Closes the shop for any role. It switches non-VR input back to the board context and drops
    /// the inventory subscription. For players, it also zeroes and stops both timers and removes
    /// the expiry handlers that ShowShop added; spectators never had them.
    /// </summary>
    public void HideShop()
    {
        if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            SingleInstanceBehavior<NonVrInput>.Instance.GameplayContext.SetCurrentContext(GameplayContextType.Board);
        
        view.Hide();
        IsShopVisible = false;
        Piece.OnInventoryChanged -= Piece_OnInventoryChanged;

        if (PlayerHub.GetPlayerTeam(PlayerHub.MyPlayerID) != Team.None)
        {
            shopTimerController.StopTimer(true, setTimeTo0: true);
            placeUnitsTimerController.StopTimer(true, setTimeTo0: true);
            shopTimerController.TimerExpired -= OnDoneShoppingTimerExpired;
            placeUnitsTimerController.TimerExpired -= OnPlaceUnitsTimerExpired;
        }

        tileHighlightController.SetPulsatingPlacingEffect(false);
        view.HideCoinFlip();
        view.gameObject.SetActive(false);
    }
    #endregion HelperMethods
}
