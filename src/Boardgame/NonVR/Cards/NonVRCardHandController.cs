/*
 * Drives the local player's non-VR card hand. Once the global canvas reports the game initialized,
 * it hooks turn, inventory and action events. Each refresh picks a piece (previewed, override or
 * active), collects its inventory and gives it to the current card controller. InitializeForGame
 * creates a drag-and-drop controller and a gamepad controller. SwitchController stores one of them
 * in the shared NonVrSettings.CurrentCardsController, which is enabled only while the canvas is in
 * the Playing state; navigation style and the CardsControl setting pick which one. Changing the
 * previewed hero conceals the hand, refreshes it in the conceal callback and reveals it again,
 * with isConcealingToUpdateCards blocking other refreshes meanwhile.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;
using Boardgame.Cards;
using Boardgame.Data;
using Boardgame.NonVR.Cards;
using Boardgame.NonVR.Ui;
using Boardgame.SerializableEvents;
using Fidelity.Singleton;
using Fidelity.UnityMisc;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Boardgame.NonVR.Cards
{
    public class NonVRCardHandController : StartupBehaviour, ICardHandController
    {
        /// <summary>
        /// Raised for an ability use reported by any controller made in InitializeForGame; the
        /// field is read at call time, so it can be assigned later.
        /// </summary>
        public Action<IntPoint2D, IntPoint2D> UseAbilityCallback;

        public event Action<int> PreviewHeroButtonClicked;

        public Action OnCardSelectedCallback;

        public Action OnCardDeselectedCallback;

        public event Action<Vector3> CardMoved;

        /// <summary>
        /// Set at the end of Initialize; Tick does nothing until then.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// True from a ConcealHand call until its callback has refreshed and revealed; while true,
        /// OnInventoryUpdated skips refreshing and OverridePieceInventory only records its id.
        /// </summary>
        private bool isConcealingToUpdateCards;
        /// <summary>
        /// -1 means no override. Set by OverridePieceInventory and cleared when one of my pieces
        /// joins the turn queue.
        /// </summary>
        private int overridePieceId = -1;
        private readonly List<BaseNonVrCardController> controllers = new List<BaseNonVrCardController>();
        /// <summary>
        /// Id of the piece whose turn it is when that piece is mine; -1 on any other turn.
        /// </summary>
        private int cardHandOwnerPieceId = -1;
        /// <summary>
        /// Id of the piece whose cards the hand shows; -1 until the first UpdatePreviewState.
        /// </summary>
        private int cardHandPreviewPieceId = -1;
        /// <summary>
        /// Limits the preview reset to once across a run of enemy turns; cleared on my turn or on a
        /// team-one non-player turn while a preview exists.
        /// </summary>
        private bool wasEnemyTurnChecked;
        private bool inputFrozen;

        private NonVRCardHandView cardHandView;
        private NonVrSettings nonVrSettings;
        private const NonVrSettingType cardsControlSetting = NonVrSettingType.CardsControl;

        public Piece cardHandPreviewPiece;

        /// <summary>
        /// True only when the preview id is valid, differs from the owner id, and a preview piece
        /// is set. Outside my turn the owner id is -1, so any valid preview counts, for example
        /// owner -1 and preview 5.
        /// </summary>
        public bool IsPreviewingOtherPieceCards => cardHandPreviewPieceId != cardHandOwnerPieceId && cardHandPreviewPieceId >= 0 && cardHandPreviewPiece != null;

        private NonVrUserSettingsController userSettings;

        private PieceAndTurnController pieceAndTurnController;
        private ICardHandController _cardHandControllerImplementation;
        private CardControlType currentControlType;
        public int CardsInHandCount => cardHandView.CardsInHandCount();

        public override void InternalSetup() { }

        /// <summary>
        /// Only subscribes here; the real setup waits for GameInitialized, since it needs the cards
        /// canvas and the game context.
        /// </summary>
        public override void Init()
        {
            GlobalCanvasSystem.Instance.GameInitialized += OnGameInitialized;
        }

        private void OnGameInitialized()
        {
            // Unsubscribing first makes Initialize run for the first GameInitialized event only.
            GlobalCanvasSystem.Instance.GameInitialized -= OnGameInitialized;

            Initialize();

            GlobalCanvasSystem.Instance.UiStateChanged += OnUiStateChanged;
        }

        private void Initialize()
        {
            if (initialized == false)
            {
                nonVrSettings = gameContext.nonVr.settings;
                // Clears the onboarding pause whenever this controller starts up.
                nonVrSettings.PauseCardInteractionFromOnboarding = false;

                pieceAndTurnController = gameContext.pieceAndTurnController;

                GameObject cardsCanvasObject = GlobalCanvasSystem.GetView(NonVrCanvasId.Cards);
                cardHandView = Find.ComponentInChildren<NonVRCardHandView>(this, cardsCanvasObject);
                cardHandView.Initialize(gameContext.cardCategoryProvider, this);

                Piece.OnInventoryChanged += OnInventoryUpdated;

                pieceAndTurnController.CardPowder.OnPowderChanged += OnPowderChanged;

                PieceAndTurnController.OnMyPieceAddedToTurnQueue += OnMyPieceAddedToTurnQueue;
                // This returns early until a card controller is current, which needs
                // InitializeForGame and a room session.
                UpdateCardHand();

                PieceAndTurnController.OnNewTurn += OnNewTurn;

                userSettings = gameContext.nonVr.userSettings;

                // Applies the current navigation style once, which picks a controller type and,
                // for pointer input, listens for setting changes.
                OnNavigationStyleChanged(NonVrInput.CurrentNavigationStyle);

                initialized = true;

                // Refreshes after every finished boardgame action, but not while the hand is
                // concealed.
                gameContext.serializableEventQueue.BoardgameActionFinished += (BoardgameAction _) =>
                {
                    if (cardHandView.CardHandIsConcealed == false)
                    {
                        UpdateCardHand();
                    }
                };
            }
        }

        /// <summary>
        /// Needs Initialize to have run, because both controllers receive cardHandView.
        /// </summary>
        public void InitializeForGame(BoardModel boardModel)
        {
            controllers.Add(new GrabbableCardController(CardControlType.DragAndDrop, this, cardHandView, gameContext, boardModel));
            controllers.Add(new GamepadCardController(CardControlType.Gamepad, this, cardHandView, gameContext, boardModel));

            foreach (BaseNonVrCardController controller in controllers)
            {
                controller.UseAbilityCallback += (IntPoint2D from, IntPoint2D to) =>
                {
                    UseAbilityCallback?.Invoke(from, to);
                };
            }

            // Re-applies the type recorded earlier, which may have been chosen while no
            // controllers existed or no room session was present.
            SwitchController(currentControlType);
        }

        public void TearDownGameDependencies()
        {
            // Clearing the current controller first makes UpdateCardHand, Tick and CancelCardGrab
            // stop using it.
            nonVrSettings.CurrentCardsController = null;

            foreach (BaseNonVrCardController controller in controllers)
            {
                controller.TearDown();
            }

            controllers.Clear();
        }

        private void OnNavigationStyleChanged(NavigationStyle navigationStyle)
        {
            switch (navigationStyle)
            {
                // After the loaded CardsControl setting is applied, the explicit switch below
                // still ends in DragAndDrop. Only later SettingChanged events change the type.
                case NavigationStyle.Pointer:

                    if (userSettings.AreSettingsLoaded)
                    {
                        OnSettingChanged(userSettings.Current.GetSetting(cardsControlSetting));
                    }

                    userSettings.SettingChanged += OnSettingChanged;

                    SwitchController(CardControlType.DragAndDrop);
                    break;

                default:
                    // Other navigation styles ignore the CardsControl setting and use the gamepad
                    // controller.
                    userSettings.SettingChanged -= OnSettingChanged;

                    SwitchController(CardControlType.Gamepad);
                    break;
            }
        }

        private void OnUiStateChanged(NonVrCanvasState state)
        {
            Log($"OnUiStateChanged(), state={state}");

            if (state == NonVrCanvasState.Playing)
            {
                // Entering Playing re-applies the navigation style and starts following its
                // changes. Outside skirmish it also reveals the hand.
                OnNavigationStyleChanged(NonVrInput.CurrentNavigationStyle);

                gameContext.nonVr.Input.NavigationStyleChanged += OnNavigationStyleChanged;

                UpdateCardHand();
                if (!GameHub.GameModeSkirmish)
                {
                cardHandView.RevealHand();

                }
            }
            else
            {
                gameContext.nonVr.Input.NavigationStyleChanged -= OnNavigationStyleChanged;
            }

            // Runs for every state, so the current controller is disabled whenever the canvas
            // leaves Playing.
            VerifyCardControllerState();
        }

        private void OnMyPieceAddedToTurnQueue()
        {
            // One of my pieces joining the turn queue drops any override.
            overridePieceId = -1;

            // When it is not my turn, the preview falls back to my first piece instead of a
            // refresh.
            if (pieceAndTurnController.IsMyTurn() == false)
            {
                CheckPreviewStateWhenItIsNotMyTurn();
                return;
            }

            UpdateCardHand();
        }

        private void OnNewTurn(int pieceId)
        {
            if (pieceAndTurnController.IsMyPieceAndMyTurn(pieceId))
            {
                // My turn: this piece becomes the owner and the preview moves to it, with a
                // conceal and reveal when the preview was on another piece.
                cardHandOwnerPieceId = pieceId;

                var piece = pieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All);

                Prototyping.RG.Log("NonVRCardHand", $"NonVRCardHandController.OnNewTurn(), piece={piece}, revealing hand.");

                UpdatePreviewState(piece);

                VerifyCardControllerState();

                wasEnemyTurnChecked = false;
            }
            else
            {
                cardHandOwnerPieceId = -1;

                Piece piece = pieceAndTurnController.GetPiece(pieceId, PieceAndTurnController.SearchPiece.All);

                // In skirmish, the turn of any non-player piece on either team conceals the hand
                // and hides the piece selection button.
                if (GameHub.GameModeSkirmish && (PieceIsPlayerTeam(piece) || PieceIsEnemyTeam(piece)))
                {
                    Prototyping.RG.Log("NonVRCardHand", $"NonVRCardHandController.OnNewTurn(), piece={piece}, concealing hand.");

                    cardHandView.ConcealHand(null);
                    cardHandView.HidePlayerPieceSelectionButton();
                }

                // Outside skirmish, a team-one non-player turn with an existing preview only
                // refreshes the hero buttons. Any other turn resets the preview to my first piece,
                // once per run of enemy turns.
                if (!GameHub.GameModeSkirmish)
                {
                    if (PieceIsPlayerTeam(piece) && cardHandPreviewPiece != null)
                    {
                        UpdateHeroPreviewButtons(cardHandPreviewPiece);
                        wasEnemyTurnChecked = false;
                    }
                    else if (!wasEnemyTurnChecked)
                    {
                        CheckPreviewStateWhenItIsNotMyTurn();

                        if (PieceIsEnemyTeam(piece))
                        {
                            wasEnemyTurnChecked = true;
                        }
                    }
                }
            }
        }

        private bool PieceIsPlayerTeam(Piece piece)
        {
            // Team One piece whose IsPlayer() is false.
            return piece.Team == Team.One && piece.IsPlayer() == false;
        }

        private bool PieceIsEnemyTeam(Piece piece)
        {
            return piece.Team == Team.Two && piece.IsPlayer() == false;
        }

        private void OnDestroy()
        {
            PieceAndTurnController.OnNewTurn -= OnNewTurn;
            PieceAndTurnController.OnMyPieceAddedToTurnQueue -= OnMyPieceAddedToTurnQueue;
            pieceAndTurnController.CardPowder.OnPowderChanged -= OnPowderChanged;
            Piece.OnInventoryChanged -= OnInventoryUpdated;
        }

        private void SwitchController(CardControlType newType)
        {
            // The type is stored before the session check, so InitializeForGame can apply it once
            // a session exists.
            currentControlType = newType;

            if (!gameContext.gameStateMachine.HasRoomSession())
            {
                return;
            }

            // The old controller is disabled before the search. If no controller of the new type
            // exists, for example before InitializeForGame, it stays disabled yet current, and an
            // error is logged.
            if (nonVrSettings.CurrentCardsController != null)
            {
                if (nonVrSettings.CurrentCardsController.controlType == newType) //no reason to switch since you are using the input type
                {
                    return;
                }

                nonVrSettings.CurrentCardsController.Enable(false);
            }

            for (var i = 0; i < controllers.Count; i++)
            {
                if (controllers[i].controlType == newType)
                {
                    nonVrSettings.CurrentCardsController = controllers[i];
                    // Enables the new controller only if the canvas is in Playing.
                    VerifyCardControllerState();
                    Log($"Card control type changed to {newType}");

                    return;
                }
            }

            LogError("Missing card hand controller with type: " + newType);
        }

        private void VerifyCardControllerState()
        {
            if (nonVrSettings == null || nonVrSettings.CurrentCardsController == null)
            {
                return;
            }

            nonVrSettings.CurrentCardsController.Enable(GlobalCanvasSystem.CurrentState == NonVrCanvasState.Playing);
        }

        /// <summary>
        /// Only CardsControl settings matter. A state that is not a defined CardControlType value
        /// throws.
        /// </summary>
        private void OnSettingChanged(NonVrSetting setting)
        {
            if (setting.type == NonVrSettingType.CardsControl)
            {
                if (Enum.IsDefined(typeof(CardControlType), setting.state))
                {
                    CardControlType cardControl = (CardControlType)setting.state;
                    SwitchController(cardControl);
                }
                else
                {
                    throw new Exception($"Missing cards control type for state '{setting.state}'");
                }
            }
        }

        private void UpdateCardHand()
        {
            // Nothing is shown without a current controller or a piece with a GameObject.
            if (nonVrSettings.CurrentCardsController == null)
            {
                return;
            }

            Piece piece = GetActiveOrOverrideOrPreviewPieceForPlayer(PlayerHub.MyPlayerID);
            if (piece?.GameObject == null)
            {
                return;
            }

            UpdateHeroPreviewButtons(piece);

            CardHandController.SortedCardHandItems sortedCardHandItems = GetSortedCardHandItems(piece);

            nonVrSettings.CurrentCardsController.UpdateCardHand(sortedCardHandItems, piece);
        }

        /// <summary>
        /// Finds the preview's index in my piece list, falling back to the owner's index. A next
        /// button exists with 2 or more pieces and a previous button with 3 or more, and both wrap.
        /// With 3 pieces at index 0, next is 1 and previous is 2. With 2 pieces at index 1, next is
        /// 0 and there is no previous.
        /// </summary>
        private void UpdateHeroPreviewButtons(Piece previewPiece)
        {
            cardHandView.UpdatePreviewedPiece(previewPiece, pieceAndTurnController);

            List<Piece> myPlayerPieces = pieceAndTurnController.GetPlayerPieces(PlayerHub.MyPlayerID);
            int pieceCount = myPlayerPieces.Count;

            int currentPiecePreviewIndex = -1;
            int cardOwnerPieceIndex = -1;
            for (int i = 0; i < pieceCount; ++i)
            {
                int pieceId = myPlayerPieces[i].networkID;
                if (pieceId == cardHandPreviewPieceId)
                    currentPiecePreviewIndex = i;
                if (pieceId == cardHandOwnerPieceId)
                    cardOwnerPieceIndex = i;
            }

            if (currentPiecePreviewIndex < 0)
                currentPiecePreviewIndex = cardOwnerPieceIndex;

            int prevIndex = -1, nextIndex = -1;
            if (myPlayerPieces.Count > 1)
            {
                // If neither id is found, the index is -1, so next becomes 0 and previous stays
                // -1; the next button then points to the first piece.
                nextIndex = currentPiecePreviewIndex >= myPlayerPieces.Count
                    ? -1
                    : currentPiecePreviewIndex == myPlayerPieces.Count - 1 ? 0 : currentPiecePreviewIndex + 1;
            }

            if (myPlayerPieces.Count > 2)
            {
                prevIndex = currentPiecePreviewIndex < 0 ? -1 :
                    currentPiecePreviewIndex == 0 ? myPlayerPieces.Count - 1 : currentPiecePreviewIndex - 1;
            }

            Piece prevPiece = prevIndex > -1 ? myPlayerPieces[prevIndex] : null;
            cardHandView.SetupPreviousPlayerPieceSelectionButton(prevPiece, pieceAndTurnController);
            Piece nextPiece = nextIndex > -1 ? myPlayerPieces[nextIndex] : null;
            cardHandView.SetupNextPlayerPieceSelectionButton(nextPiece, pieceAndTurnController);
            cardHandView.SetPreviewHeroButtonClickCallback(OnPreviewHeroButtonClick);
        }

        private void OnPreviewHeroButtonClick(int previewPieceId)
        {
            // Ignores ids that cannot be found or belong to another player.
            if (pieceAndTurnController.TryGetPiece(previewPieceId, out Piece previewPiece, PieceAndTurnController.SearchPiece.All))
            {
                if (pieceAndTurnController.TryGetPlayerIdFromPieceId(previewPieceId, out PlayerId owningPlayerId) && owningPlayerId == PlayerHub.MyPlayerID)
                {
                    UpdatePreviewState(previewPiece);
                    PreviewHeroButtonClicked?.Invoke(previewPieceId);
                }
            }
        }

        private void UpdatePreviewState(Piece updatedPiece)
        {
            // Same piece: refresh and reveal at once. New piece: record its id, conceal, then
            // refresh and reveal in the conceal callback.
            if (cardHandPreviewPieceId == updatedPiece.networkID)
            {
                UpdateCardHand();
                cardHandView.RevealHand();
            }
            else
            {
                isConcealingToUpdateCards = true;
                cardHandPreviewPieceId = updatedPiece.networkID;
                cardHandView.ConcealHand(() =>
                {
                    UpdateCardHand();
                    cardHandView.RevealHand();
                    isConcealingToUpdateCards = false;
                });
            }

            // Assigned after ConcealHand returns, in both branches.
            cardHandPreviewPiece = updatedPiece;
        }

        private void CheckPreviewStateWhenItIsNotMyTurn()
        {
            if (pieceAndTurnController.IsMyTurn() == false)
            {
                List<Piece> myPlayerPieces = pieceAndTurnController.GetPlayerPieces(PlayerHub.MyPlayerID);
                if (myPlayerPieces.Count > 0)
                {
                    UpdateHeroPreviewButtons(myPlayerPieces[0]);
                    UpdatePreviewState(myPlayerPieces[0]);
                }
            }
        }
        public bool TryTrashCard(NonVRCard card)
        {
            if (inputFrozen == false && IsTrashable(card))
            {

                // Trashes from the previewed piece when previewing another piece, else from the
                // turn owner, which is -1 outside my turn.
                int pieceId = IsPreviewingOtherPieceCards ? cardHandPreviewPieceId : cardHandOwnerPieceId;
                TrashCard(card.GetAbilityKey(), pieceId);

                return true;
            }

            return false;
        }

        public bool TryTradeCard(NonVRCard card)
        {
            // Trading needs my turn, no preview of another piece, and the npc controller's
            // approval of the card.
            if (IsPreviewingOtherPieceCards == false && IsTradable(card))
            {
                TradeCard(card.GetAbility().abilityKey);
                return true;
            }

            return false;
        }

        public bool IsTrashable(NonVRCard card)
        {
            // Replenishable cards and any card during onboarding cannot be trashed.
            return card.lastCardUiModel.isReplenishable == false && GameHub.IsOnboarding == false;
        }

        public bool IsTradable(NonVRCard card)
        {
            return pieceAndTurnController.IsMyTurn() && gameContext.npcController.IsValidCardTrade(card.GetAbilityKey());
        }
        public float GetCardManaValue(NonVRCard card)
        {
            // The card's configured energy and my piece count are passed to the powder rules,
            // which give the value gained by trashing.
            float cardEnergy = gameContext.playerDataController.GetCardConfigByAbilityKey(card.GetAbilityKey()).CardEnergy;
            int numberOfPlayerPieces = pieceAndTurnController.GetNumberOfPlayerPieces();
            return pieceAndTurnController.CardPowder.GetPowderIncreaseValueFromTrashedCard(cardEnergy, numberOfPlayerPieces);
        }

        private void TrashCard(DataKeys.AbilityKey abilityKey, int pieceId)
        {
            // Sends the trash request through the event queue, then refreshes from the current
            // inventory.
            SerializableEvent serializableEvent = SerializableEvent.CreateTrashCard(abilityKey, pieceId);
            gameContext.serializableEventQueue.SendEventRequest(serializableEvent);
            UpdateCardHand();
        }

        private void TradeCard(DataKeys.AbilityKey abilityKey)
        {
            gameContext.npcController.OnTradeCompleted(abilityKey);
            UpdateCardHand();
        }

        /// <summary>
        /// Precedence is preview, then override, then the active piece. A preview or override id
        /// whose piece cannot be found gives null, with no fallback to the next source.
        /// </summary>
        public Piece GetActiveOrOverrideOrPreviewPieceForPlayer(PlayerId playerId)
        {
            if (IsPreviewingOtherPieceCards)
            {
                if (pieceAndTurnController.TryGetPiece(cardHandPreviewPieceId, out Piece previewPiece, PieceAndTurnController.SearchPiece.All))
                {
                    return previewPiece;
                }
            }
            else
            {
                if (overridePieceId != -1)
                {
                    if (pieceAndTurnController.TryGetPiece(overridePieceId, out Piece overridePiece, PieceAndTurnController.SearchPiece.All))
                    {
                        return overridePiece;
                    }
                }
                else
                {
                    return pieceAndTurnController.GetActivePieceForPlayer(playerId);
                }
            }

            return null;
        }

        /// <summary>
        /// Same as above without the preview step.
        /// </summary>
        public Piece GetActiveOrOverridePieceForPlayer(PlayerId playerId)
        {
            if (overridePieceId != -1)
            {
                if (pieceAndTurnController.TryGetPiece(overridePieceId, out Piece overridePiece, PieceAndTurnController.SearchPiece.All))
                {
                    return overridePiece;
                }
            }
            else
            {
                return pieceAndTurnController.GetActivePieceForPlayer(playerId);
            }

            return null;
        }

        private static CardHandController.SortedCardHandItems GetSortedCardHandItems(Piece piece)
        {
            CardHandController.SortedCardHandItems output = new CardHandController.SortedCardHandItems();
            // A null piece yields the empty collection. Otherwise each inventory item is passed to
            // AddAbility in inventory order.
            output.Init();

            if (piece != null)
            {
                for (int i = 0; i < piece.inventory.Items.Count; i++)
                {
                    output.AddAbility(piece.inventory.Items[i]);
                }
            }

            return output;
        }

        private void OnPowderChanged(float value)
        {
        }

        public void OnInventoryUpdated(int updatedPieceId)
        {
            // Only the previewed piece's changes refresh the hand, and not during a conceal, whose
            // callback refreshes anyway.
            if (cardHandPreviewPieceId == updatedPieceId && isConcealingToUpdateCards == false)
            {
                UpdateCardHand();
            }
        }

        public bool CardhandIsOpen()
        {
            return true;
        }

        public bool LeftCardhandIsOpen()
        {
            return false;
        }

        public bool RightCardhandIsOpen()
        {
            return false;
        }

        public Card GetActionCard()
        {
            return null;
        }
        public void HideCardHandAndCardInHand()
        {
        }

        public void OverridePieceInventory(int pieceIdToTrack)
        {
            Prototyping.RG.Log("NonVRCardHand", $"NonVRCardHandController.OverridePieceInventory(), oldPieceId={overridePieceId}");

            overridePieceId = pieceIdToTrack;

            // During a conceal, only the id is stored; the pending callback's UpdateCardHand reads
            // it. While another piece is previewed, GetActiveOrOverrideOrPreviewPieceForPlayer
            // ignores the override.
            if (isConcealingToUpdateCards == false)
            {
                if (overridePieceId == cardHandPreviewPieceId)
                {
                    UpdateCardHand();
                }
                else
                {
                    isConcealingToUpdateCards = true;
                    cardHandView.ConcealHand(() =>
                    {
                        UpdateCardHand();
                        cardHandView.RevealHand();
                        isConcealingToUpdateCards = false;
                    });
                }
            }
        }

        public void SetEnableTrashingCards(bool allowed, bool showWithX = false)
        {
        }

        public void EnablePlayingCards() { }
        public void DisablePlayingCards() { }
        public void EnableSellingCards(Transform sellCardTransform) { }
        public void EnableTradingCards(Transform tradeCardTransform) { }
        public void DisableSellingCards() { }
        public void DisableTradingCards() { }

        public void CancelCardGrab()
        {
            // TryCancel(false) on the current controller; there is nothing to cancel without one.
            if (nonVrSettings.CurrentCardsController != null)
            {
                nonVrSettings.CurrentCardsController.TryCancel(false);
            }
        }

        public void SetOnboardingDropCardFilter(Func<GrabbableActionableCardBase.DropCardInfo, bool> filter)
        {
            // Applies to every existing controller, so switching keeps the filter. Controllers
            // created later by InitializeForGame do not get it.
            for (int i = 0, count = controllers.Count; i < count; i++)
            {
                controllers[i].SetOnboardingDropCardFilter(filter);
            }
        }

        public void Tick()
        {
            // Ticks the current controller only after Initialize and while my player has pieces.
            if (initialized == false)
            {
                return;
            }

            if (!pieceAndTurnController.PlayerHasPieces(PlayerHub.MyPlayerID))
            {
                return;
            }

            if (nonVrSettings.CurrentCardsController != null)
            {
                nonVrSettings.CurrentCardsController.Tick();
            }
        }

        public void InvokeCardMoved(Vector3 position)
        {
            CardMoved?.Invoke(position);
        }

        private void Log(string text)
        {
        }
        private void LogWarning(string text)
        {
            Prototyping.RG.LogWarn(GetType().Name, text);
        }

        private void LogError(string text)
        {
            Prototyping.RG.LogError(GetType().Name, text);
        }
        /// <summary>
        /// Compares against the turn controller's current piece; it ignores the preview and the
        /// override.
        /// </summary>
        public bool IsCurrentActiveHand(int pieceId) => pieceId == pieceAndTurnController.CurrentPieceId;
        public void OverrideActiveHand(int pieceId) { }
        public void ResetActiveHandOverride() { }
        public void DisableTurnMarker() { }
        public void EnableTurnMarker() { }
    }
}
