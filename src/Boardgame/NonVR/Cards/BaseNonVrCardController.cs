/*
 * Shared base for the non-VR card controllers. The constructor pulls settings, views and
 * controllers out of one GameContext, creates its own action card and grab-parent object, and
 * routes the cancel input to TryCancel. Subclasses supply Enable, Tick, TryCancel, IsDraggingCard
 * and UpdateCardHand. They use the helpers here to decide whether cards may be played, to keep the
 * current user action consistent, to run drops through an optional onboarding filter, and to queue
 * use-ability events. TearDown destroys the two objects the constructor created.
 */
using System;

using Boardgame.BoardEntities;
using Boardgame.Cards;
using Boardgame.Data;
using Boardgame.NonVR.CharacterControl;
using Boardgame.NonVR.Ui;
using Boardgame.SerializableEvents;
using Boardgame.Ui;

using JetBrains.Annotations;

using Photon.Pun;

using Prototyping;

using Fidelity.UnityMisc;

using UnityEngine;

namespace Boardgame.NonVR.Cards
{
    public abstract class BaseNonVrCardController
    {
        private float rightMouseDownTime = 0f;
        protected GameContext gameContext;
        protected ActionSelect ActionSelect { get; set; }
        protected bool IsEnabled { get; set; }
        protected InputSystem Input { get; private set; }

        public CardControlType controlType;
        /// <summary>
        /// Null means every drop is accepted; it is set only through SetOnboardingDropCardFilter
        /// and read by both IsUseCardValid overloads.
        /// </summary>
        private Func<GrabbableActionableCardBase.DropCardInfo, bool> UseCardFilterCallback;

        /// <summary>
        /// Receives (coordToInteractFrom, targetTile) in that order, the reverse of UseAbility's
        /// parameter order, and is invoked before the ability event is queued.
        /// </summary>
        [CanBeNull]
        public Action<IntPoint2D, IntPoint2D> UseAbilityCallback;
        protected NonVrSettings nonVrSettings;

        protected NonVRCardHandController cardHandController;
        protected NonVRCardHandView cardHandView;

        protected CharacterControlSettings characterControlSettings;
        protected NonVrFillableMeterMana powderBar;

        /// <summary>
        /// Root object created per controller instance in the constructor and destroyed in
        /// TearDown.
        /// </summary>
        protected Transform grabParent;

        /// <summary>
        /// Built once in the constructor from the instantiated card prefab and reused for the
        /// controller's lifetime.
        /// </summary>
        protected Card actionCard;

        protected PieceAndTurnController pieceAndTurnController;

        protected NonVRCardHandSettings cardHandSettings;

        protected TileHighlightController tileHighlightController;
        protected NPCController npcController;
        protected NonVrMerchantTradeCardSlot merchantTradeCardSlot;
        protected NonVrBeggarTradeCardSlot beggarTradeCardSlot;
        /// <summary>
        /// Returns null whenever card trades are disabled. With trades enabled, only a merchant or
        /// a beggar maps to a slot; any other interacting NPC type throws, so callers must not read
        /// this while such an NPC has trades enabled.
        /// </summary>
        public INonVrTradeCardSlot ActiveTradeCardSlot
        {
            get
            {
                if (!gameContext.npcController.CardTradesEnabled) return null;

                switch (gameContext.npcController.CurrentInteractingNPCType)
                {
                    case NPCType.LevelMerchant:
                        return merchantTradeCardSlot;
                    case NPCType.Beggar:
                        return beggarTradeCardSlot;
                    default:
                        throw new Exception($"Failed to get trade card slot for NPC of type {gameContext.npcController.CurrentInteractingNPCType}! " +
                                       "Either the trade slot has not been properly set up or the npc in question should not be able to trade cards in the first place!");
                }
            }
        }

        /// <summary>
        /// Kept only so TearDown can destroy the instantiated prefab; actionCard holds the card
        /// built on it.
        /// </summary>
        private readonly GameObject actionCardGO;

        /// <summary>
        /// Every field is read from gameContext or cardHandView here, so gameContext.nonVr,
        /// commonRegistry and the hand view's powder bar and trade slots must already be set up
        /// when a controller is built.
        /// </summary>
        protected BaseNonVrCardController(CardControlType controlType, NonVRCardHandController cardHandController, NonVRCardHandView cardHandView, GameContext gameContext)
        {
            Input = gameContext.nonVr.Input.InputSystem;
            this.gameContext = gameContext;
            this.controlType = controlType;
            this.cardHandController = cardHandController;
            this.cardHandView = cardHandView;
            nonVrSettings = gameContext.nonVr.settings;
            characterControlSettings = nonVrSettings.characterControlSettings;
            powderBar = cardHandView.powderBar;
            tileHighlightController = gameContext.tileHighlightController;
            npcController = gameContext.npcController;
            var cardPrefab = gameContext.commonRegistry.cardPrefab;
            actionCardGO = UnityEngine.Object.Instantiate(cardPrefab);
            // The object's name carries the concrete subclass name, so each controller type gets a
            // distinguishable root.
            grabParent = new GameObject($"__GrabParent_{GetType().Name}").transform;
            actionCard = Card.BuildActionCard<NonVRGrabbableActionableCard>(actionCardGO, gameContext);
            pieceAndTurnController = gameContext.pieceAndTurnController;
            cardHandSettings = cardHandView.cardHandSettings;
            // Cancels coming from the input binding pass isFromUser as true; calls from code use
            // the default false.
            Input.Cards.cancel.performed += () => TryCancel(true);

            merchantTradeCardSlot = cardHandView.merchantTradeCardSlot;
            beggarTradeCardSlot = cardHandView.beggarTradeCardSlot;
        }

        public abstract void Enable(bool enable);

        public abstract void Tick();

        public abstract bool TryCancel(bool isFromUser = false);
        public abstract bool IsDraggingCard();
        public abstract void UpdateCardHand(CardHandController.SortedCardHandItems sortedItems, Piece piece);

        /// <summary>
        /// Overrides should call this base method so both constructor-created objects are released.
        /// Unity's object truthiness skips anything already destroyed.
        /// </summary>
        public virtual void TearDown()
        {
            if (actionCardGO)
            {
                UnityEngine.Object.Destroy(actionCardGO);
            }
            if (grabParent)
            {
                UnityEngine.Object.Destroy(grabParent.gameObject);
            }
        }

        #region Notify
        /// <summary>
        /// Forwards to the hand controller's callback; nothing happens when no listener is
        /// assigned.
        /// </summary>
        public void NotifyOnCardSelected()
        {
            cardHandController.OnCardSelectedCallback?.Invoke();
        }
        public void NotifyOnCardDeselected()
        {
            cardHandController.OnCardDeselectedCallback?.Invoke();
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Reads and writes go through the shared non-VR settings, so every controller sees and
        /// changes the same user action.
        /// </summary>
        protected UserActionType CurrentUserAction
        {
            get => gameContext.nonVr.settings.CurrentUserAction;
            set => gameContext.nonVr.settings.SetCurrentUserAction(value);
        }

        protected bool IsMouseDraggingPiece => gameContext.nonVr.settings.desktopInputSettings.IsGrabbing;

        /// <summary>
        /// The callback fires first. Next the camera settings record the target tile's local board
        /// position. Last, a use-ability event marked playedFromCard is sent as a request to the
        /// serializable event queue; the ability is not applied directly here.
        /// </summary>
        protected void UseAbility(DataKeys.AbilityKey abilityKey, int pieceId, IntPoint2D targetTile, IntPoint2D coordToInteractFrom)
        {
            UseAbilityCallback?.Invoke(coordToInteractFrom, targetTile);

            nonVrSettings.cameraControlSettings.LastAbilityTilePosition = gameContext.boardModel.GetLocalPosForTile(targetTile);

            var ability = SerializableEvent.CreateUseAbility(pieceId, abilityKey, targetTile, coordToInteractFrom);
            ability.playedFromCard = true;

            gameContext.serializableEventQueue.SendEventRequest(ability);
        }

        public void SetOnboardingDropCardFilter(Func<GrabbableActionableCardBase.DropCardInfo, bool> filter)
        {
            UseCardFilterCallback = filter;
        }

        /// <summary>
        /// True when no filter is set; otherwise the filter decides.
        /// </summary>
        protected bool IsUseCardValid(GrabbableActionableCardBase.DropCardInfo dropInfo)
        {
            return UseCardFilterCallback == null || UseCardFilterCallback(dropInfo);
        }
        
        /// <summary>
        /// Skips building DropCardInfo when there is no filter. toInteractFrom is treated as a
        /// local board position, converted to tile coordinates and wrapped in a TileRect.
        /// </summary>
        protected bool IsUseCardValid(IntPoint2D targetTile, bool validDrop, Vector3 toInteractFrom)
        {
            if (UseCardFilterCallback == null) return true;
            
            var dropInfo = new GrabbableActionableCardBase.DropCardInfo()
            {
                targetTile = targetTile,
                validDrop = validDrop,
                toInteractFrom = new TileRect(gameContext.boardModel.GetTileCoordinatesAtLocalPos(toInteractFrom))
            };

            return UseCardFilterCallback(dropInfo);
        }

        protected Piece GetActiveOrOverridePieceForPlayer(PlayerId playerId)
        {
            return cardHandController.GetActiveOrOverrideOrPreviewPieceForPlayer(playerId);
        }

        /// <summary>
        /// Always builds the hand id for the local player.
        /// </summary>
        protected static HandId GetHand(HandType handType) => new HandId(handType, PlayerHub.MyPlayerID);
        
        public virtual bool HasCardReadied()
        {
            return false;
        }

        public virtual void RefreshCardHighlight() { }

        /// <summary>
        /// None, Move and UseCard all become Move. RollDice and TakeAction are left unchanged so
        /// those phases are not interrupted. Any other enum value throws.
        /// </summary>
        protected void EnsureCurrentUserActionIsMoveIfPossible()
        {
            switch (CurrentUserAction)
            {
                case UserActionType.None:
                case UserActionType.Move:
                case UserActionType.UseCard:
                    CurrentUserAction = UserActionType.Move;
                    break;

                case UserActionType.RollDice:
                case UserActionType.TakeAction:
                    break;

                default:
                    throw new ArgumentOutOfRangeException(
                        nameof(CurrentUserAction), CurrentUserAction, null);
            }
        }

        /// <summary>
        /// Does nothing while another piece's cards are being previewed. None or Move switch to
        /// UseCard only on the local player's turn; the other phases are kept as they are.
        /// </summary>
        protected void EnsureCurrentUserActionIsUseCardIfPossible()
        {
            if (cardHandController.IsPreviewingOtherPieceCards) return;
            
            switch (CurrentUserAction)
            {
                case UserActionType.None:
                case UserActionType.Move:
                    if (IsMyTurn())
                    {
                        CurrentUserAction = UserActionType.UseCard;
                    }
                    break;

                case UserActionType.UseCard:
                    break;

                case UserActionType.RollDice:
                case UserActionType.TakeAction:
                    break;

                default:
                    throw new ArgumentOutOfRangeException(
                        nameof(CurrentUserAction), CurrentUserAction, null);
            }
        }

        protected bool IsMyTurn()
        {
            return gameContext.pieceAndTurnController.IsMyTurn();
        }

        /// <summary>
        /// True only for Move or UseCard with no dice roll pending, and only for a local piece on
        /// its own turn that may still act this turn. The piece may be the active, override or
        /// preview piece. During an NPC interaction it holds only with a gamepad and trades
        /// enabled. For example, at a merchant with a mouse the result is false; with a gamepad and
        /// trades on it is true.
        /// </summary>
        protected bool CanPlayCardsRightNow()
        {
            switch (CurrentUserAction)
            {
                case UserActionType.Move:
                case UserActionType.UseCard:
                    if (gameContext.diceRollingController.WaitingForDiceRoll)
                    {
                        return false;
                    }

                    var piece = GetActiveOrOverridePieceForPlayer(PlayerHub.MyPlayerID);
                    if (piece == null) return false;
                    
                    return
                        pieceAndTurnController.IsMyPieceAndMyTurn(piece.networkID)
                        && !piece.CannotDoActionsThisTurn()
                        && (!npcController.IsMyPieceInteractingWithNPC
                            || (NonVrInput.IsGamepad && npcController.CardTradesEnabled));

                case UserActionType.None:
                case UserActionType.RollDice:
                case UserActionType.TakeAction:
                    return false;

                default:
                    throw new ArgumentOutOfRangeException(
                        nameof(CurrentUserAction), CurrentUserAction, null);
            }
        }

        /// <summary>
        /// Falls back to linear easing when the tween type has no 0-to-1 easing function.
        /// </summary>
        protected static LeanTweenUtils.EasingFunction01 GetEasingFunction01(LeanTweenType easeType)
        {
            return LeanTweenUtils.GetEasingFunction01(easeType) ?? LeanTweenUtils.EaseLinear01;
        }

        /// <summary>
        /// Only refreshes the move outline when the current piece belongs to the local player on
        /// their turn.
        /// </summary>
        protected void TryUpdatePlayerMoveOutline()
        {
            var piece = pieceAndTurnController.CurrentPiece;
            if (piece != null && pieceAndTurnController.IsMyPieceAndMyTurn(piece.networkID))
            {
                tileHighlightController.UpdatePlayerMoveOutline(piece);
            }
        }
        
        protected void Log(string text)
        {
        }
        protected void LogWarning(string text)
        {
        }
        /// <summary>
        /// Tags the message with the concrete subclass name before passing it to RG.LogError.
        /// </summary>
        protected void LogError(string text)
        {
            RG.LogError(GetType().Name, text);
        }
        #endregion

    }
}
