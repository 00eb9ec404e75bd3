/*
 * Runs the local player's card hand. It listens to static piece, turn and inventory events, and
 * whenever the hand is open it re-shows it from the tracked piece's inventory, sorted into
 * category groups. GetDisplayToShow and ShouldClose report whether the hand should open or close,
 * from the VR wrist pose and button state or from the C key on flat screens. Grabbing a card hands
 * out one shared action card with range callbacks, and on release the drop is resolved in a fixed
 * order: trash, use, sell, trade, then put back. Init must run first because it creates the view
 * and the action card that most other methods use.
 */
using System;
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using static Boardgame.BoardEntities.Inventory;
using Boardgame.Cards;
using Prototyping;
using Boardgame;
using DataKeys;
using Boardgame.NonVR;
using Boardgame.SerializableEvents;
using UnityEngine;

public class CardHandController : StartupBehaviour, ICardHandController
{
    /// <summary>
    /// Holds inventory items in four lists, each kept sorted by ability key, and exposes them as
    /// one flat index range ordered consumables, abilities, replenishables, then high-priority
    /// items. Init must be called before use, because a default struct has null lists and every
    /// member would throw.
    /// </summary>
    public struct SortedCardHandItems
    {
        private List<Item> consumables;
        private List<Item> abilities;
        private List<Item> replenishables;
        private List<Item> highSortingPriority;

        /// <summary>
        /// Total across all four lists, which is the valid upper bound (exclusive) for
        /// GetInventoryItem.
        /// </summary>
        public int Count { get { return (consumables.Count + abilities.Count + replenishables.Count + highSortingPriority.Count); } }

        public void Init()
        {
            consumables = new List<Item>();
            abilities = new List<Item>();
            replenishables = new List<Item>();
            highSortingPriority = new List<Item>();
        }

        /// <summary>
        /// Picks the first category that matches. Sorting priority beats everything, then abilities
        /// that cost no action point, then replenishable items, otherwise the abilities list. The
        /// list is re-sorted after every add, so the order items arrive in does not affect the
        /// result.
        /// </summary>
        public void AddAbility(Item inventoryItem)
        {
            Ability ability = AbilityFactory.GetAbility(inventoryItem.abilityKey);

            if (ability.hasCardHandSortingPriority)
            {
                highSortingPriority.Add(inventoryItem);
                highSortingPriority.Sort((Item key1, Item key2) => { return key1.abilityKey.CompareTo(key2.abilityKey); });
            }
            else if (!ability.costActionPoint)
            {
                consumables.Add(inventoryItem);
                consumables.Sort((Item key1, Item key2) => { return key1.abilityKey.CompareTo(key2.abilityKey); });
            }
            else if (inventoryItem.IsReplenishable)
            {
                replenishables.Add(inventoryItem);
                replenishables.Sort((Item key1, Item key2) => { return key1.abilityKey.CompareTo(key2.abilityKey); });
            }
            else
            {
                abilities.Add(inventoryItem);
                abilities.Sort((Item key1, Item key2) => { return key1.abilityKey.CompareTo(key2.abilityKey); });
            }
        }

        /// <summary>
        /// Walks the cumulative list ends to map a flat index. Example: 2 consumables, 3 abilities,
        /// 1 replenishable and 1 priority item give ends 2, 5, 6 and 7. So i=5 returns
        /// replenishables[0], i=6 returns highSortingPriority[0], and i=7 throws.
        /// </summary>
        public Item GetInventoryItem(int i)
        {
            int consumablesEnd = consumables.Count;
            int abilitiesEnd = consumablesEnd + abilities.Count;
            int replenishablesEnd = abilitiesEnd + replenishables.Count;
            int priorityEnd = replenishablesEnd + highSortingPriority.Count;

            if (i < consumablesEnd)
            {
                return consumables[i];
            }
            else if (i < abilitiesEnd)
            {
                return abilities[i - consumablesEnd];
            }
            else if (i < replenishablesEnd)
            {
                return replenishables[i - abilitiesEnd];
            }
            else if (i < priorityEnd)
            {
                return highSortingPriority[i - replenishablesEnd];
            }
            else
            {
                throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// True at the first index of the abilities group and at the first index of the
        /// replenishables group, where a gap separates categories. Example: 2 consumables and 3
        /// abilities give true for i=2 and i=5. Index 0 never gets a gap, which also covers an
        /// empty consumables list.
        /// </summary>
        public bool EmptySlotToLeftOfCard(int i)
        {
            if(i == 0)
            {
                return false;
            }

            return i == consumables.Count || i == (consumables.Count + abilities.Count);
        }

        /// <summary>
        /// Counts non-empty groups, with replenishables and priority items treated as one group,
        /// and returns the gaps between them. Example: 2 consumables, 0 abilities and 1
        /// replenishable give 2 groups and 1 space. All empty gives max(0, -1) = 0.
        /// </summary>
        public int GetNumberOfSpacesBetweenCategories()
        {
            int groups = (consumables.Count > 0 ? 1 : 0) + (abilities.Count > 0 ? 1 : 0) + ((replenishables.Count + highSortingPriority.Count) > 0 ? 1 : 0);
            return Mathf.Max(0, groups - 1);
        }
    }

    public float radius = 11.5f;
    public float angle = 6.1f;
    public float zOffset = 0.2f;

    /// <summary>
    /// Optional extra check set for onboarding. When it is null, IsValidDrop accepts any drop the
    /// card itself reports as valid.
    /// </summary>
    private Func<GrabbableActionableCardBase.DropCardInfo, bool> dropCardFilter;
    /// <summary>
    /// When true, ActionCardInTrashRange always returns false, so nothing is trashed and no mana
    /// preview is shown.
    /// </summary>
    private bool trashCardShowWithX = false;
    private bool trashingCardsEnabled = true;
    private CardHandView cardHandView;
    private Transform cameraTransform;
    private Card actionCard;
    private CardHandView.Display currentCardHandDisplay = CardHandView.Display.None;

    /// <summary>
    /// -1 means no override. Otherwise the hand shows this piece's inventory instead of the
    /// player's active piece.
    /// </summary>
    private int overridePieceId = -1;
    /// <summary>
    /// -1 means the turn controller's current piece decides which hand counts as active.
    /// </summary>
    private int overrideActivePieceId = -1;
    /// <summary>
    /// Piece whose inventory the hand last tracked. Tick refreshes the hand when this changes, and
    /// GetDisplayToShow and OnGrabCard look it up.
    /// </summary>
    private int cardHandOwnerPieceId = -1;

    /// <summary>
    /// Distances are compared squared in IsInRange, so 2f means within 2 units (4 squared).
    /// </summary>
    private const float putCardBackInHandDistance = 2f;
    private const float sellCardsDropDistance = 2f;
    private const float tradeCardsDropDistance = 2f;

    private const float trashCardsDropDistance = 1f;

    private bool canSellCards = false;
    private bool canPlayCards = true;
    private bool isActiveHand = false;
    private bool isMarkerEnabled = true;

    /// <summary>
    /// Each bit is a separate lock owner. Any set bit makes GetDisplayToShow return None.
    /// </summary>
    private int lockStateMask = 0;

    public bool IsLocked { get { return lockStateMask != 0; } }

    private Transform sellTransform;
    private Transform tradeCardTransform;
    private NPCController npcController;
    private ICardCategoryProvider cardCategoryProvider;
    private AvatarController avatarController;
    private CardShopController cardShopController;
    private Boardgame.UserAdjustableSettings.UserSettingsController userSettingsController;
    /// <summary>
    /// Keeps a menu callback given before Init creates the view. Init applies it and then clears
    /// it.
    /// </summary>
    private Action menuButtonCallbackBuffer;

    public int CardsInHandCount {
        get {
            return 0;
        }
    }
    
    public override void InternalSetup()
    {

    }

    /// <summary>
    /// Subscribes to static turn and inventory events and caches controllers from gameContext. It
    /// then instantiates the hand view and the shared action card and leaves the view hidden. Setup
    /// later reparents the view to the main camera once a piece exists.
    /// </summary>
    public override void Init()
    {
        PieceAndTurnController.OnMyPieceSpawned += OnHasPiece;
        PieceAndTurnController.OnMyPieceRemovedFromTurnQueue += Setup;
        PieceAndTurnController.OnNewTurn += OnNewturn;

        cardCategoryProvider = gameContext.cardCategoryProvider;
        avatarController = gameContext.avatarController;
        cardShopController = gameContext.cardShopController;
        userSettingsController = gameContext.userSettingsController;
        npcController = gameContext.npcController;

        // Re-shows an open hand after each board action so cards reflect the new inventory and
        // turn. Showing with the same display uses no animation unless the tracked piece changed.
        gameContext.serializableEventQueue.BoardgameActionFinished += (_) =>
        {
            if (CardhandIsOpen())
            {
                Show(currentCardHandDisplay);
            }
        };

        var localPlayerCardHand = Instantiate(Boardgame.PrefabRegistries.PrefabRegistry.Instance.cardHandViewPrefab);
        cardHandView = localPlayerCardHand.GetComponent<CardHandView>();
        cardHandView.Initialize(cameraTransform, OnGrabCard, cardCategoryProvider);

        Piece.OnInventoryChanged += OnInventoryUpdated;

        var actionCardGo = Instantiate(CommonRegistry.Instance.cardPrefab);
        actionCard = Card.BuildActionCard<GrabbableActionableCard>(actionCardGo, gameContext);
                
        // Applies a trashing flag set before Init. Setup reapplies it later along with the stored
        // X flag.
        cardHandView.EnableTrashingCard(trashingCardsEnabled, false);

        //power bar
        gameContext.pieceAndTurnController.CardPowder.OnPowderChanged += OnPowderChanged;
        cardHandView.UpdateManaLevel(gameContext.pieceAndTurnController.CardPowder.GetPowderBarValue());

        cardHandView.showHandMenuButton.clickCallback = menuButtonCallbackBuffer;
        menuButtonCallbackBuffer = null;

        cardHandView.Hide();
    }

    /// <summary>
    /// The view is null before Init, so the callback is buffered and the last one given wins.
    /// </summary>
    public void SetMenuButtonCallback(Action callback)
    {
        if (cardHandView != null)
        {
            cardHandView.showHandMenuButton.clickCallback = callback;
        }
        else
        {
            menuButtonCallbackBuffer = callback;
        }
    }

    private void OnPowderChanged(float value)
    {
        cardHandView.UpdateManaLevel(value);
    }

    /// <summary>
    /// Previews how much the power bar would rise if this card were trashed, based on the card's
    /// energy and the number of player pieces.
    /// </summary>
    private void PreviewCardManaLevel(AbilityKey abilityKey)
    {
        CardConfigData cardConfigAbility = gameContext.playerDataController.GetCardConfigByAbilityKey(abilityKey);
        float manaIncreaseValue = gameContext.pieceAndTurnController.CardPowder.GetPowderIncreaseValueFromTrashedCard(cardConfigAbility.CardEnergy, gameContext.pieceAndTurnController.GetNumberOfPlayerPieces());
        cardHandView.ShowManaPreview(manaIncreaseValue);
    }

    public void SetOnboardingDropCardFilter(Func<GrabbableActionableCardBase.DropCardInfo, bool> filter)
    {
        dropCardFilter = filter;
    }

    /// <summary>
    /// The flags are stored so Setup can reapply them. The view update is skipped when the view
    /// does not exist yet.
    /// </summary>
    public void SetEnableTrashingCards(bool allowed, bool showWithX = false)
    {
        trashingCardsEnabled = allowed;
        trashCardShowWithX = showWithX;
        cardHandView?.EnableTrashingCard(allowed, showWithX);
    }

	public bool CardhandIsOpen () {
        return currentCardHandDisplay != CardHandView.Display.None;
    }
    public bool LeftCardhandIsOpen ()
    {
        return currentCardHandDisplay == CardHandView.Display.LeftHand;
    }
    public bool RightCardhandIsOpen ()
    {
        return currentCardHandDisplay == CardHandView.Display.RightHand;
    }

    /// <summary>
    /// These events are static, so they must be removed here or they would keep invoking this
    /// destroyed object.
    /// </summary>
    private void OnDestroy()
    {
        PieceAndTurnController.OnMyPieceSpawned -= OnHasPiece;
        PieceAndTurnController.OnNewTurn -= OnNewturn;
        PieceAndTurnController.OnMyPieceRemovedFromTurnQueue -= Setup;
        gameContext.pieceAndTurnController.CardPowder.OnPowderChanged -= OnPowderChanged;
        Piece.OnInventoryChanged -= OnInventoryUpdated;
    }

    private void OnHasPiece()
    {
        Setup();
    }

    public void EnablePlayingCards()
    {
        canPlayCards = true;
    }

    public void DisablePlayingCards()
    {
        canPlayCards = false;
    }

    public void EnableSellingCards (Transform sellCardTransform)
    {
        canSellCards = true;
        sellTransform = sellCardTransform;
    }

    /// <summary>
    /// Trading reuses the play flag. Enabling trading turns playing off and disabling trading turns
    /// it back on, whatever it was before. The trade transform is kept after disabling.
    /// </summary>
    public void EnableTradingCards (Transform tradeCardTransform)
    {
        DisablePlayingCards();
        this.tradeCardTransform = tradeCardTransform;
    }

    public void DisableSellingCards ()
    {
        canSellCards = false;
    }

    public void DisableTradingCards ()
    {
        EnablePlayingCards();
    }

    public void CancelCardGrab()
    {
    }

    /// <summary>
    /// Runs when my piece spawns and when my piece leaves the turn queue. It clears the hero
    /// override, attaches the view to the main camera, refreshes the mana bar and rebuilds one hero
    /// button per piece in spawn order.
    /// </summary>
    private void Setup()
    {
        cameraTransform = Camera.main.transform;
        overridePieceId = -1;
        cardHandView.Reparent(cameraTransform);

        cardHandView.UpdateManaLevel(gameContext.pieceAndTurnController.CardPowder.GetPowderBarValue());

        List<Piece> sortedPlayerPieces = gameContext.pieceAndTurnController.GetPlayerPiecesSortedBySpawnOrder(PlayerHub.MyPlayerID);
        cardHandView.SetUpHeroSelectionButtons(sortedPlayerPieces, gameContext); // setup hero selection buttons for every piece in order of spawn.
        cardHandView.EnableTrashingCard(trashingCardsEnabled, trashCardShowWithX);
    }

    /// <summary>
    /// Used by hero buttons to point the hand at another piece. The hand is refreshed immediately
    /// if it is open, and Tick also sees the new owner id.
    /// </summary>
    public void OverridePieceInventory(int pieceIdToTrack)
    {
        overridePieceId = pieceIdToTrack;
        OnInventoryUpdated(pieceIdToTrack);
    }

    /// <summary>
    /// With an override set, this returns that piece (searched among all pieces) or null if it no
    /// longer exists. It never falls back to the active piece.
    /// </summary>
    private Piece GetActiveOrOverridePieceForPlayer(PlayerId playerId)
    {
        if(overridePieceId != -1)
        {
            if(gameContext.pieceAndTurnController.TryGetPiece(overridePieceId, out Piece overridePiece, PieceAndTurnController.SearchPiece.All))
            {
                return overridePiece;
            }

            return null;
        }

        return gameContext.pieceAndTurnController.GetActivePieceForPlayer(playerId);
    }

    /// <summary>
    /// The piece id is not checked; any inventory change re-shows an open hand with its current
    /// display.
    /// </summary>
    public void OnInventoryUpdated(int pieceId)
    {
        if (CardhandIsOpen())
        {
            Show(currentCardHandDisplay);
        }
    }

    /// <summary>
    /// When one of my pieces starts a turn, the hero override is dropped so the hand follows the
    /// active piece again.
    /// </summary>
    public void OnNewturn (int pieceId)
    {
        if (gameContext.pieceAndTurnController.PieceBelongsToMe(pieceId))
        {
            overridePieceId = -1;
        }
    }

    /// <summary>
    /// Does nothing while the local player has no pieces, including ticking the view. It refreshes
    /// the hand when the tracked piece changes and closes the hand and action card when that piece
    /// is missing or dead. It keeps the action card's scale matched to the hand view.
    /// </summary>
    public void Tick()
    {
        if (!gameContext.pieceAndTurnController.PlayerHasPieces(PlayerHub.MyPlayerID))
        {
            return;
        }

        Piece currentActivePieceForPlayer = GetActiveOrOverridePieceForPlayer(PlayerHub.MyPlayerID);
        int currentPieceId = (currentActivePieceForPlayer != null) ? currentActivePieceForPlayer.networkID : -1;

        if (cardHandOwnerPieceId != currentPieceId)
        {
            cardHandOwnerPieceId = currentPieceId;
            OnInventoryUpdated(cardHandOwnerPieceId);
        }

        if (currentActivePieceForPlayer != null)
        {
            currentActivePieceForPlayer.IsDead();
        }

        if (CardhandIsOpen())
        {
            if (currentActivePieceForPlayer == null || currentActivePieceForPlayer.IsDead())
            {
                HideCardHandAndCardInHand();
                return;
            }
        }

        cardHandView.Tick();
        actionCard.Transform.localScale = cardHandView.transform.localScale;
    }

    /// <summary>
    /// The camera display closes on release of C unless a modal text input is open. In VR, the hand
    /// closes when the dot product of the wrist's side axis with the avatar's up vector drops below
    /// 0.6. The side axis is right for the left hand and negated right for the right hand. Example:
    /// a dot of 0.9 keeps it open, while 0.5 closes it.
    /// </summary>
    public bool ShouldClose()
    {
        if (currentCardHandDisplay == CardHandView.Display.Camera)
        {
                if (UnityEngine.Input.GetKeyUp(KeyCode.C) && !RG.HasModalTextInput)
                {
                    return true;
                }

                return false;
        }

        int slot = PlayerHub.MyPlayerSlot;
        Transform leftHandTransform = avatarController.GetLeftHand(slot);
        Transform rightHandTransform = avatarController.GetRightHand(slot);
        Vector3 upVector = gameContext.avatarController.GetUpVectorForAvatar(slot);

        float wristUpThreshold = 0.6f;
        if (currentCardHandDisplay == CardHandView.Display.LeftHand)
            return (wristUpThreshold > Vector3.Dot(leftHandTransform.right, upVector));
        else
            return wristUpThreshold > Vector3.Dot(-rightHandTransform.right, upVector);
    }
	/// <summary>
	/// Returns None without a room session, when the owner piece is missing or dead, or while
	/// locked. In VR, a hand opens when its wrist is turned up past 0.6 and it is neither gripping
	/// nor pointing. The left hand is checked first, so it wins when both qualify. On flat screens,
	/// releasing C opens the camera display.
	/// </summary>
	public CardHandView.Display GetDisplayToShow () {
        if(!gameContext.gameStateMachine.HasRoomSession())
        {
            return CardHandView.Display.None;
        }

        gameContext.pieceAndTurnController.TryGetPiece(cardHandOwnerPieceId, out Piece piece, PieceAndTurnController.SearchPiece.All);

        bool hasPlayersPiece = piece != null && !piece.IsDead();

        if(hasPlayersPiece && !IsLocked)
        {
            if (RG.VrMode)
            {
                int slot = PlayerHub.MyPlayerSlot;
                Transform leftHandTransform = avatarController.GetLeftHand(slot); 
                Transform rightHandTransform = avatarController.GetRightHand(slot);
                Vector3 upVector = gameContext.avatarController.GetUpVectorForAvatar(slot);
                bool leftWatchDisplay = Vector3.Dot(leftHandTransform.right, upVector) > 0.6f;                
                bool leftGrabbing = RG.GetButton(Button.LeftGrip, ButtonPhase.Holding);
                bool leftPointing = RG.GetButton(Button.LeftIndex, ButtonPhase.Holding);
                bool rightWatchDisplay = Vector3.Dot(-rightHandTransform.right, upVector) > 0.6f;
                bool rightGrabbing = RG.GetButton(Button.RightGrip, ButtonPhase.Holding);
                bool rightPointing = RG.GetButton(Button.RightIndex, ButtonPhase.Holding);
                
                // With hand tracking, grab and pinch poses count as gripping and the rock pose
                // counts as pointing, in addition to controller buttons.
                if(MotherbrainGlobalVars.IsUsingHandTracking())
                {
                    leftGrabbing |= (gameContext.handTrackingController.IsGrabbingLeft() || gameContext.handTrackingController.IsPinchLeft());
                    leftPointing |= (gameContext.handTrackingController.IsRockPoseLeft());
                    rightGrabbing |= (gameContext.handTrackingController.IsGrabbingRight() || gameContext.handTrackingController.IsPinchRight());
                    rightPointing |= (gameContext.handTrackingController.IsRockPoseRight());
                }
                                
                if (!leftGrabbing && !leftPointing && leftWatchDisplay)
                {
                    return CardHandView.Display.LeftHand;
                }

                if (!rightGrabbing && !rightPointing && rightWatchDisplay)
                {
                    return CardHandView.Display.RightHand;
                }
            }
            else
            {
                if (UnityEngine.Input.GetKeyUp(KeyCode.C) && !RG.HasModalTextInput)
                {
                    return CardHandView.Display.Camera;
                }
            }
        }

        return CardHandView.Display.None;
    }

    /// <summary>
    /// Restores the laser beam on both hands, since Show turns off the beam of whichever hand holds
    /// the cards.
    /// </summary>
    public void HideCardHand()
    {
        currentCardHandDisplay = CardHandView.Display.None;
        cardHandView.Hide();
        HandTracking handTracking = RG.GetHandTracking();
        handTracking.GetHandInstance(HandType.Left)?.SetLaserBeam(true);
        handTracking.GetHandInstance(HandType.Right)?.SetLaserBeam(true);
    }

    /// <summary>
    /// The action card is hidden and disabled even when the hand is already closed.
    /// </summary>
    public void HideCardHandAndCardInHand()
    {
        if(currentCardHandDisplay != CardHandView.Display.None)
        {
            HideCardHand();
        }
        actionCard.DisableGrabbableActionCard();
        actionCard.Show(false);
        HandTracking handTracking = RG.GetHandTracking();
        handTracking.GetHandInstance(HandType.Left)?.SetLaserBeam(true);
        handTracking.GetHandInstance(HandType.Right)?.SetLaserBeam(true);
    }

	/// <summary>
	/// The turn marker is updated first, even if no piece is tracked. It shows only when the
	/// current turn piece is mine, it is my turn, its index is found and markers are enabled. The
	/// animation is Fan when opening from closed, Flip when switching to a different piece while
	/// open, and None otherwise.
	/// </summary>
	public void Show (CardHandView.Display display) {
        Piece piece = GetActiveOrOverridePieceForPlayer(PlayerHub.MyPlayerID);
        Piece activePieceForPlayer = gameContext.pieceAndTurnController.CurrentPiece;

        int pieceIndex = -1;
        if (activePieceForPlayer != null && gameContext.pieceAndTurnController.IsMyPieceAndMyTurn(activePieceForPlayer.networkID) && gameContext.pieceAndTurnController.TryGetPlayerPieceIndexFromPieceId(activePieceForPlayer.networkID, out pieceIndex) && isMarkerEnabled)
            cardHandView.SetHeroInTurnMarker(pieceIndex);
        else
        {
            cardHandView.HideHeroInTurnMarker();
        }

        if (piece == null)
        {
            return;
        }

        CardHandView.CardHandAnimation handAnimation = CardHandView.CardHandAnimation.None;
        if (currentCardHandDisplay == CardHandView.Display.None)
        {
            handAnimation = CardHandView.CardHandAnimation.Fan;
        }
        else if (!cardHandView.IsViewingPiece(piece.networkID))
        {
            handAnimation = CardHandView.CardHandAnimation.Flip;
        }

        // Set before the view is shown, so CardhandIsOpen reports the new display from here on.
        currentCardHandDisplay = display;

        // The inventory is re-sorted from scratch on every Show.
        var sortedItems = GetSortedItems(piece);
        isActiveHand = IsCurrentActiveHand(piece.networkID);
        cardHandView.Show(display, sortedItems, handAnimation, piece, GameHub.IsOnboarding, isActiveHand);

        if (display == CardHandView.Display.LeftHand)
        {
            RG.GetHandTracking().GetHandInstance(HandType.Left)?.SetLaserBeam(false);
        }
        else if (display == CardHandView.Display.RightHand)
        {
            RG.GetHandTracking().GetHandInstance(HandType.Right)?.SetLaserBeam(false);
        }
    }

    private SortedCardHandItems GetSortedItems(Piece piece)
    {
        var sortedItems = new SortedCardHandItems();
        sortedItems.Init();
        for (int i = 0; i < piece.inventory.Items.Count; i++)
        {
            sortedItems.AddAbility(piece.inventory.Items[i]);
        }

        return sortedItems;
    }

    public Card GetActionCard()
    {
        return actionCard;
    }

    /// <summary>
    /// The view calls this on grab. It returns the shared action card's grabbable, or null so that
    /// nothing is grabbed when the owner piece cannot be found.
    /// </summary>
    private Grabbable OnGrabCard(Card card)
    {
        gameContext.pieceAndTurnController.TryGetPiece(cardHandOwnerPieceId, out Piece piece, PieceAndTurnController.SearchPiece.All);

        if (piece == null)
        {
            // Player is dead
            return null;
        }

        cardHandView.SetGrabbedCardIndex(card.indexInHand);

        AbilityKey abilityKey = card.GetAbility();

        // The range callbacks read the action card's live position, so drag feedback follows the
        // card while it is held.
        actionCard.GrabbableActionCard.isInPutBackRange = ActionCardInPutbackRange;
        actionCard.GrabbableActionCard.isInSellRange = ActionCardInSellRange;
        actionCard.GrabbableActionCard.isInTradeRange = ActionCardInTradeRange;
        actionCard.GrabbableActionCard.isTrashable = IsTrashable;
        actionCard.GrabbableActionCard.isInTrashRange = ActionCardInTrashRange;
        actionCard.GrabbableActionCard.cardInHand = cardHandView.GetCardByIndex(card.indexInHand);

        if (canSellCards)
        {
            cardShopController.ShowSellPrice(abilityKey);
        }

        if(npcController.CardTradesEnabled)
        {
            npcController.OnCardTradeCardGrabbed(abilityKey);
        }

        if (canPlayCards)
        {
            actionCard.GrabbableActionCard.EnableInteractionIndication();
        }
        else
        {
            actionCard.GrabbableActionCard.DisableInteractionIndication();
        }

        // The mana preview is only shown when a drop could actually trash this card.
        if (trashingCardsEnabled && IsTrashable(card) && !trashCardShowWithX)
        {
            PreviewCardManaLevel(abilityKey);
        }

        int pieceId = piece.networkID;
        // Release handler. Trash is checked first, so a trashable card in trash range is trashed
        // even over a valid target. Then come use, sell and trade. Otherwise the card returns to
        // the hand if released near it or after an invalid drop. A valid drop that cannot be
        // played and is away from the hand takes no branch.
        actionCard.OnActionCardGrab(pieceId, card, (dropInfo) =>
        {
            // The action card is hidden before any outcome is decided.
            actionCard.GrabbableActionCard.cardInHand.ShowAsPutbackInHand(false);
            actionCard.Show(false);

            bool shouldPutCardBackInHand = ShouldPutCardBackInHand();
            bool isValidDrop = IsValidDrop(dropInfo);

            cardHandView.HideManaPreview();
            if (canSellCards)
            {
                cardShopController.HideSellPrice();
            }
            
            if(npcController.CardTradesEnabled)
            {
                npcController.OnTradeCardReleased(card.GetAbility());
            }

            if (ShouldTrashCard(card))
            {
                TrashCard(abilityKey, pieceId);
            }
            else if (ShouldUseAbility(isValidDrop, shouldPutCardBackInHand))
            {
                UseAbility(abilityKey, pieceId, dropInfo);
            }

            else if (ShouldSellCard(card))
            {
                SellCard(abilityKey);
            }
            else if (ShouldTradeCard(card))
            {
                TradeCard(abilityKey);
            }

            else
            {
                if (shouldPutCardBackInHand)
                {
                    PutBackCardInHand();
                }
                else if (!isValidDrop)
                {
                    PutBackCardInHandAfterInvalidDrop();
                }
            }
            // Clears the grabbed slot after every outcome.
            cardHandView.SetGrabbedCardIndex(-1);
        });

        return actionCard.Grabbable;
    }

    /// <summary>
    /// A drop must be valid for the card itself and must also pass the onboarding filter when one
    /// is set.
    /// </summary>
    private bool IsValidDrop(GrabbableActionableCardBase.DropCardInfo dropInfo)
    {
        return dropInfo.validDrop && (dropCardFilter?.Invoke(dropInfo) ?? true);
    }

    /// <summary>
    /// Releasing near the card's slot in the hand overrides a valid target, so the card goes back
    /// instead of being played.
    /// </summary>
    private bool ShouldUseAbility(bool validDrop, bool shouldPutCardBackInHand)
    {
        return validDrop
            && !shouldPutCardBackInHand
            && canPlayCards;
    }

    private void UseAbility(AbilityKey abilityKey, int pieceId, GrabbableActionableCardBase.DropCardInfo dropInfo)
    {
        var useAbilityRequest = SerializableEvent.CreateUseAbility(
            pieceId,
            abilityKey,
            dropInfo.targetTile,
            dropInfo.toInteractFrom.min
        );

        useAbilityRequest.playedFromCard = true;
        gameContext.serializableEventQueue.SendEventRequest(useAbilityRequest);
    }

    /// <summary>
    /// Only the hand of the piece whose turn it is can sell, and replenishable cards are never sold
    /// or traded.
    /// </summary>
    private bool ShouldSellCard(Card card)
    {
        return canSellCards
            && isActiveHand
            && !card.IsReplenishable
            && ActionCardInSellRange();
    }

    private bool ShouldTradeCard(Card card)
    {
        return npcController.IsMyPieceInteractingWithNPC
               && npcController.CardTradesEnabled
               && !card.IsReplenishable
               && tradeCardTransform.gameObject.activeSelf
               && ActionCardInTradeRange()
               && npcController.IsValidCardTrade(card.GetAbility());
    }

    private void SellCard(AbilityKey abilityKey)
    {
        MotherbrainAudio.OnSellCard(GetAudioTransform());
        cardShopController.SellCard(abilityKey);
    }

    private void TradeCard(AbilityKey tradedCard)
    {
        npcController.OnTradeCompleted(tradedCard);
    }

    private bool ShouldTrashCard(Card card)
    {
        return ActionCardInTrashRange()
               && IsTrashable(card);
    }

    private bool IsTrashable(Card card)
    {
        return !card.IsReplenishable;
    }

    /// <summary>
    /// Plays the sound and sends a request. The actual removal happens through the event queue.
    /// </summary>
    private void TrashCard(AbilityKey abilityKey, int pieceId)
    {
        var request = SerializableEvent.CreateTrashCard(abilityKey, pieceId);

        MotherbrainAudio.OnTrashCard(GetAudioTransform());
        gameContext.serializableEventQueue.SendEventRequest(request);
    }

    /// <summary>
    /// Requires the hand to be showing, so a card released near the slot position of a closed hand
    /// is not put back.
    /// </summary>
    private bool ShouldPutCardBackInHand()
    {
        return ActionCardInPutbackRange()
            && cardHandView.IsShowing;
    }

    private void PutBackCardInHand()
    {
        MotherbrainAudio.OnCardPutBackInHand(GetAudioTransform());
        cardHandView.OnPutBackCardInHand();
    }

    private void PutBackCardInHandAfterInvalidDrop()
    {
        MotherbrainAudio.OnCardDropInvalid(GetAudioTransform());
        cardHandView.OnPutBackCardInHand();
    }

    private int GetCardCost(AbilityKey abilityKey)
    {
        if(!gameContext.gameDataAPI.FindCardConfig(MotherbrainGlobalVars.CurrentConfig, abilityKey, out CardConfigData cardCostConfigData))
        {
            throw new Exception($"Cannot find cardCost for card {abilityKey}");
        }
        return cardCostConfigData.CostInShop;
    }

    private bool ActionCardInPutbackRange()
    {
        return IsInRange(putCardBackInHandDistance, cardHandView.GrabbedCardPositionInHand, actionCard.Transform.position);
    }

    private bool ActionCardInSellRange()
    {
        return IsInRange(sellCardsDropDistance, sellTransform, actionCard.Transform.position);
    }

    private bool ActionCardInTradeRange()
    {
        return IsInRange(tradeCardsDropDistance, tradeCardTransform, actionCard.Transform.position);
    }

    /// <summary>
    /// Trash range is never reached while trashing is disabled or shown with an X.
    /// </summary>
    private bool ActionCardInTrashRange()
    {
        if(!trashingCardsEnabled || trashCardShowWithX)
        {
            return false;
        }
        return IsInRange(trashCardsDropDistance, cardHandView.cardTrashTransform, actionCard.Transform.position);
    }

    /// <summary>
    /// Inactive targets are never in range. Squared distances avoid a square root. Example: at
    /// range 2, a distance of 1.9 gives 3.61 &lt;= 4, which counts as in range.
    /// </summary>
    private bool IsInRange(float range, Transform toTransform, Vector3 fromPosition)
    {
        if(!toTransform.gameObject.activeSelf)
        {
            return false;
        }
        Vector3 depositVector = toTransform.position - fromPosition;
        return depositVector.sqrMagnitude <= (range * range);
    }

    /// <summary>
    /// id may contain several bits. It only acts when not all of them are already set. Example:
    /// with mask 0b01, Lock(0b11) makes it 0b11, while Lock(0b01) changes nothing. A new lock hides
    /// an open hand.
    /// </summary>
    public void Lock(int id)
    {
        if((lockStateMask & id) != id)
        {
            lockStateMask |= id;
            RG.Log("[CardHandController] Lock: " + lockStateMask.ToString());
            if (cardHandView != null && cardHandView.IsShowing)
            {
                HideCardHand();
            }
        }
    }

    /// <summary>
    /// Acts only when every bit of id is set, and XOR then clears exactly those bits. Example: with
    /// mask 0b11, Unlock(0b10) leaves 0b01. With mask 0b01, Unlock(0b11) changes nothing.
    /// </summary>
    public void Unlock(int id)
    {
        if((lockStateMask & id) == id)
        {
            lockStateMask ^= id;
            RG.Log("[CardHandController] Unlock: " + lockStateMask.ToString());
        }
    }

    /// <summary>
    /// Flat-screen platforms play card sounds from the camera audio transform; VR plays them from
    /// the held card.
    /// </summary>
    private Transform GetAudioTransform()
    {
        if(MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
        {
            return NonVRCameraAudio.Transform;
        }
        return actionCard.GrabbableActionCard.transform;
    }

    /// <summary>
    /// An active-hand override takes precedence over the turn controller's current piece.
    /// </summary>
    public bool IsCurrentActiveHand(int pieceId)
    {
        if(overrideActivePieceId != -1)
        {
            return pieceId == overrideActivePieceId;
        }

        return pieceId == gameContext.pieceAndTurnController.CurrentPieceId;
    }

    public void OverrideActiveHand (int pieceId) {
        overrideActivePieceId = pieceId;
    }

    public void ResetActiveHandOverride () {
        overrideActivePieceId = -1;
    }

    /// <summary>
    /// Disabling hides the marker at once. Enabling only takes effect on the next Show.
    /// </summary>
    public void DisableTurnMarker()
    {
        cardHandView.HideHeroInTurnMarker();
        isMarkerEnabled = false;
    }

    public void EnableTurnMarker()
    {
        isMarkerEnabled = true;
    }

    /// <summary>
    /// Returns false, with a null card, when the hand is closed, the view is missing or it has no
    /// cards.
    /// </summary>
    public bool GetClosestCardToPosition(out Grabbable card, Vector3 pos)
    {
        if(!CardhandIsOpen() || !cardHandView)
        {
            card = null;
            return false;
        }

        var cards = cardHandView.GetCardGrabbables();
        if(cards.Length == 0)
        {
            card = null;
            return false;
        }

        Grabbable closestCard = null;
        float closestDistance = float.MaxValue;

        foreach(var c in cards)
        {
            // Compares plain distances. When cards exist it always
            // returns true, with the nearest one.
            var currentDistance = Vector3.Distance(c.transform.position, pos);
            if(currentDistance < closestDistance)
            {
                closestDistance = currentDistance;
                closestCard = c;
            }
        }
        
        card = closestCard;
        return true;
    }
    
    public void InitializeForGame(BoardModel boardModel)
    {
    }

    public void TearDownGameDependencies()
    {
    }
}
