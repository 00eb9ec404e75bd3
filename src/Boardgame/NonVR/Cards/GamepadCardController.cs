/*
 * Runs card play for the gamepad, and partly for keyboard and mouse, as a state machine. Each
 * GamepadCardControllerStateType except None maps to one nested state object, and at most one of
 * them is current. The controller forwards Tick and TryCancel to the current state. SetState
 * disables the old state, enables the new one and broadcasts the change through NonVrInput's
 * gameplay context. All states share one StatesSharedData, which carries the hovered slot, the
 * selected hand card and the card's board position from one state to the next. The usual path is
 * Idle, Hovering, TransitionFromHUDToBoard, CardOnBoard, then Idle after a use, or
 * TransitionFromBoardToHovering back to Hovering. Trashing and trading branch off Hovering and
 * return through Idle to Hovering.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boardgame.Board;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Cards;
using Boardgame.Data;
using Boardgame.Ui;
using static Boardgame.Ui.TileMarkers;
using Boardgame.NonVR.CameraControl;
using UnityEngine;

using DataKeys;
using Fidelity;
using Fidelity.VectorExtensions;
using Boardgame.Haptic;
using JetBrains.Annotations;
using Prototyping;

namespace Boardgame.NonVR.Cards
{
	public class GamepadCardController : BaseNonVrCardController
	{
		private const bool DebugInput = false;

		/// <summary>
		/// Only these two transition states count as dragging for IsDraggingCard. CardOnBoard and
		/// Hovering do not, even though a card is selected in them.
		/// </summary>
		private readonly GamepadCardControllerStateType[] draggingStates =
		{
			GamepadCardControllerStateType.TransitionFromHUDToBoard,
			GamepadCardControllerStateType.TransitionFromBoardToHovering
		};

		/// <summary>
		/// Kept apart from the dictionary as well, so UpdateCardHand can set its OnIdleAction
		/// without a lookup or cast.
		/// </summary>
		private readonly IdleState idleState;
		/// <summary>
		/// Filled once in the constructor with one instance for every state type except None. None
		/// has no entry, so a lookup with the current type must rule out None first, as TryCancel,
		/// Tick and SetState do.
		/// </summary>
		private readonly Dictionary<GamepadCardControllerStateType, GamepadCardControllerState> controllerStates;
		/// <summary>
		/// A single instance handed to every state. The base state constructor copies it into its
		/// own readonly field.
		/// </summary>
		private readonly StatesSharedData sharedData;

		/// <summary>
		/// Holds the enum's default value until the first SetState. SetState compares against it to
		/// skip re-entering the current state.
		/// </summary>
		private GamepadCardControllerStateType currentGamepadCardControllerState;

		/// <summary>
		/// Caches the indicator that SetInteractionIndicatorType last applied, so repeated settings
		/// events with the same value do no work.
		/// </summary>
		private UserActionType displayedInteractionIndicatorType;

		/// <summary>
		/// When set, Tick moves it to the card's board position, and disabling the controller
		/// destroys its GameObject.
		/// </summary>
		private Transform debugBox;

		/// <summary>
		/// The base constructor runs first, so cardHandView and the other inherited fields already
		/// exist when the states below read them from this controller.
		/// </summary>
		public GamepadCardController(
			CardControlType controlType,
			NonVRCardHandController cardHandController,
			NonVRCardHandView cardHandView,
			GameContext gameContext,
			BoardModel boardModel
		) : base(controlType, cardHandController, cardHandView, gameContext)
		{
			// Must be created before any state. Each state's constructor reads this controller's
			// sharedData, and building the states first would leave them holding null.
			sharedData = new StatesSharedData();
			idleState = new IdleState(gameContext, this, boardModel);
			
			controllerStates = new Dictionary<GamepadCardControllerStateType, GamepadCardControllerState>
			{
				[GamepadCardControllerStateType.Idle] = idleState,
				[GamepadCardControllerStateType.TransitionFromHUDToBoard] = new TransitionFromHudToBoardCardState(gameContext, this, boardModel),
				[GamepadCardControllerStateType.CardOnBoard] = new CardOnBoardState(gameContext, this, boardModel),
				[GamepadCardControllerStateType.TransitionFromBoardToHovering] = new TransitionFromBoardToHoveringCardState(gameContext, this, boardModel),
				[GamepadCardControllerStateType.Hovering] = new HoveringCardState(gameContext, this, boardModel),
				[GamepadCardControllerStateType.TrashingCard] = new TrashingCardState(gameContext, this, boardModel),
				[GamepadCardControllerStateType.TradingCard] = new TradeCardState(gameContext, this, boardModel)
			};
		}

		/// <summary>
		/// Idempotent. Enabling subscribes to the settings and turn events and enters Idle.
		/// Disabling unsubscribes, cancels whatever is in progress, moves to None and removes the
		/// debug box.
		/// </summary>
		public override void Enable(bool enable)
		{
			// Returning here keeps repeated Enable(true) calls from subscribing the same handlers
			// twice.
			if (IsEnabled == enable)
			{
				return;
			}

			IsEnabled = enable;

			if (IsEnabled)
			{
				nonVrSettings.UserActionTypeChanged += OnNonVrSettingsUserActionTypeChanged;
				PieceAndTurnController.OnNewTurn += OnPieceAndTurnControllerNewTurn;

				SetState(GamepadCardControllerStateType.Idle);
			}
			else
			{
				UnsubscribeEvents();
				// Cancel runs while the active state is still current, so it can put the hand card
				// back into its slot. After None, TryCancel would return false and do nothing. A
				// state's Cancel may itself switch state, for example Hovering to Idle.
				TryCancel(false);
				// Whatever state the cancel left current gets its OnDisable, which unsubscribes
				// its inputs. No state is then enabled, so Tick stops forwarding.
				SetState(GamepadCardControllerStateType.None);

				if (debugBox != null)
				{
					UnityEngine.Object.Destroy(debugBox.gameObject);
				}
			}
		}

		/// <summary>
		/// Shared by Enable(false) and TearDown. Removing a handler that is not subscribed does
		/// nothing for a C# event, so running both paths is harmless.
		/// </summary>
		private void UnsubscribeEvents()
		{
			nonVrSettings.UserActionTypeChanged -= OnNonVrSettingsUserActionTypeChanged;

			PieceAndTurnController.OnNewTurn -= OnPieceAndTurnControllerNewTurn;
		}

		/// <summary>
		/// Calls Disable on every state, including ones never enabled, so every OnDisable must cope
		/// with its state not having been set up. The current state type itself is left unchanged.
		/// </summary>
		public override void TearDown()
		{
			base.TearDown();
			UnsubscribeEvents();

			foreach (GamepadCardControllerState state in controllerStates.Values)
			{
				state.Disable();
			}
		}

		/// <summary>
		/// Reports true without acting while the player's piece is interacting with an NPC, so the
		/// caller treats the cancel as handled. Returns false in None. Otherwise the state decides:
		/// the base Cancel refuses user cancels, while the Hovering and CardOnBoard overrides
		/// return true for both kinds.
		/// </summary>
		public override bool TryCancel(bool isFromUser)
		{
			if (gameContext.npcController.IsMyPieceInteractingWithNPC)
			{
				return true;
			}

			if (currentGamepadCardControllerState == GamepadCardControllerStateType.None)
			{
				return false;
			}

			GamepadCardControllerState state = controllerStates[currentGamepadCardControllerState];
			return state.Cancel(isFromUser);
		}

		public override bool IsDraggingCard()
		{
			// True only while one of the two transition animations is running.
			return Array.Exists(draggingStates, element => element == currentGamepadCardControllerState);
		}

		/// <summary>
		/// With NPC card trades on, the view refreshes at once. Otherwise the refresh is stored for
		/// IdleState.Tick to run, and the current action is cancelled. The hand view therefore
		/// changes only once Idle is current and ticking. A second call before then replaces the
		/// first pending refresh.
		/// </summary>
		public override void UpdateCardHand(CardHandController.SortedCardHandItems sortedItems, Piece piece)
		{
			if (gameContext.npcController.CardTradesEnabled)
			{
				cardHandView.UpdateCardHand(sortedItems, piece);
				return;
			}

			idleState.OnIdleAction = () => cardHandView.UpdateCardHand(sortedItems, piece);

			TryCancel(false);
		}

		public override void Tick()
		{
			// The debug box follows the board position even while the controller is disabled. Only
			// the state Tick is gated.
			SetDebugBoxPosition(sharedData.cardOnBoardPosition);

			if (IsEnabled && currentGamepadCardControllerState != GamepadCardControllerStateType.None)
			{
				controllerStates[currentGamepadCardControllerState].Tick();
			}
		}

		/// <summary>
		/// Order matters: disable the old state (ContainsKey skips None), store the new type,
		/// enable the new state, then notify. Because the field is set before Enable, an OnEnable
		/// that calls SetState again starts a nested transition. IdleState relies on reading the
		/// field to notice one. The outer call then raises the event with whatever state ended up
		/// current, so each call fires the event once, carrying the final state.
		/// </summary>
		private void SetState(GamepadCardControllerStateType newGamepadCardControllerState)
		{
			// A request for the state that is already current returns here, so OnEnable never runs
			// twice in a row for the same state.
			if (currentGamepadCardControllerState == newGamepadCardControllerState)
			{
				return;
			}

			Log("Setting controller state to: " + newGamepadCardControllerState);

			if (controllerStates.ContainsKey(currentGamepadCardControllerState))
			{
				controllerStates[currentGamepadCardControllerState].Disable();
			}

			currentGamepadCardControllerState = newGamepadCardControllerState;

			if (currentGamepadCardControllerState != GamepadCardControllerStateType.None)
			{
				controllerStates[currentGamepadCardControllerState].Enable();
			}
			
			Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.GameplayContext.InvokeGamepadCardControllerStateChanged(currentGamepadCardControllerState);
		}

		/// <summary>
		/// Acts only in skirmish mode, and the piece id is ignored. The current state gets a
		/// non-user cancel and Idle is then forced, so a new turn never resumes a half-finished
		/// card action.
		/// </summary>
		private void OnPieceAndTurnControllerNewTurn(int pieceId)
		{
			if (GameHub.GameModeSkirmish)
			{
				controllerStates[currentGamepadCardControllerState].Cancel(false);
				SetState(GamepadCardControllerStateType.Idle);
			}
		}

		private void SetDebugBoxPosition(Vector3 postion)
		{
			if (debugBox != null)
			{
				debugBox.transform.position = postion;
			}
		}

		/// <summary>
		/// Maps the new user action to an on-screen indicator. Move and UseCard show theirs only on
		/// the player's own turn, otherwise nothing. None and Move also drop the ActionSelect,
		/// while UseCard keeps it for the card being played. RollDice and TakeAction leave the
		/// indicator as it is, and any other value throws.
		/// </summary>
		private void OnNonVrSettingsUserActionTypeChanged(UserActionType newUserActionType)
		{
			switch (newUserActionType)
			{
				case UserActionType.None:
					SetInteractionIndicatorType(UserActionType.None);
					ActionSelect = null;
					break;
				case UserActionType.Move:
					SetInteractionIndicatorType(IsMyTurn() ? UserActionType.Move : UserActionType.None);
					ActionSelect = null;
					break;
				case UserActionType.UseCard:
					SetInteractionIndicatorType(IsMyTurn() ? UserActionType.UseCard : UserActionType.None);
					break;
				case UserActionType.RollDice:
				case UserActionType.TakeAction:
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(newUserActionType), newUserActionType, null);
			}
		}

		/// <summary>
		/// None and Move clear the current state's card indicators. Move also outlines the player's
		/// active or override piece. UseCard only removes the move outline and leaves card
		/// indicators in place. Indexing the dictionary here assumes a non-None current state.
		/// </summary>
		private void SetInteractionIndicatorType(UserActionType interactionIndicatorType)
		{
			if (interactionIndicatorType == displayedInteractionIndicatorType)
			{
				return;
			}
			
			displayedInteractionIndicatorType = interactionIndicatorType;
			
			switch (interactionIndicatorType)
			{
				case UserActionType.None:
					tileHighlightController.UpdatePlayerMoveOutline(null);
					controllerStates[currentGamepadCardControllerState].ClearInteractionIndicators();
					break;
				case UserActionType.Move:
					tileHighlightController.UpdatePlayerMoveOutline(GetActiveOrOverridePieceForPlayer(PlayerHub.MyPlayerID));
					controllerStates[currentGamepadCardControllerState].ClearInteractionIndicators();
					break;
				case UserActionType.UseCard:
					tileHighlightController.UpdatePlayerMoveOutline(null);
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(interactionIndicatorType), interactionIndicatorType, null);
			}
		}

		#region GamepadCardControllerState

		/// <summary>
		/// The contract each state fulfils. Callers use the base class's Enable and Disable, which
		/// cancel any running tween before calling OnEnable or OnDisable.
		/// </summary>
		private interface IState
		{
			void OnEnable();
			void OnDisable();
			void Tick();
			bool Cancel(bool isFromUser);
			void ClearInteractionIndicators();
		}
		
		/// <summary>
		/// Base for every state. It copies references from the game context and the owning
		/// controller once at construction, and holds a per-state tween id where -1 means no tween
		/// is tracked.
		/// </summary>
		private abstract class GamepadCardControllerState : IState
		{
			/// <summary>
			/// Multiplies the ratio of the 3D card collider width to the 2D hand card width when
			/// sizing the 3D card. It also sets how far ScaleCardAnimation grows the card.
			/// </summary>
			protected const float Card2DTo3DScaleFudgeFactor = 1.30f;
			/// <summary>
			/// Added to the camera's near clip distance to set the depth at which a screen-space
			/// card point becomes a world point, just in front of the camera.
			/// </summary>
			protected const float Card2DTo3DNearClipDistance = 0.01f;
			/// <summary>
			/// Two units up on Y. Added above a targeted piece's height marker, or to the pointer
			/// height, when placing the card on the board.
			/// </summary>
			protected readonly Vector3 cardHeightOffset = new Vector3(0, 2, 0);
			/// <summary>
			/// Scale the 2D hand card has while shown at its on-screen point during the
			/// transitions.
			/// </summary>
			protected readonly Vector3 VRCardOnScreenScale = Vector3.one * 0.94f;

			protected readonly NonVrInput inputController;
			protected readonly InputSystem.CardsInputs cardsInput;
			protected readonly GameContext gameContext;
			protected readonly DesktopInputSettings inputData;
			protected readonly NonVRCardHandView cardHandView;
			protected readonly GamepadCardController cardController;
			protected readonly NonVRCardHandController cardHandController;
			protected readonly StatesSharedData sharedData;
			protected readonly NonVRCardHandSettings settings;
			protected readonly BoardModel boardModel;

			/// <summary>
			/// Each state tracks only its own tween. Completion callbacks set it back to -1, and
			/// CancelAnimation reads it.
			/// </summary>
			protected int AnimationId = -1;

			protected GamepadCardControllerState(GameContext gameContext, GamepadCardController gamepadCardController, BoardModel boardModel)
			{
				this.gameContext = gameContext;
				inputController = gameContext.nonVr.Input;
				cardsInput = inputController.InputSystem.Cards;
				cardHandController = (NonVRCardHandController)gameContext.cardHandController;
				cardHandView = gamepadCardController.cardHandView;
				cardController = gamepadCardController;
				sharedData = gamepadCardController.sharedData;
				inputData = gameContext.nonVr.settings.desktopInputSettings;
				settings = cardController.cardHandSettings;
				this.boardModel = boardModel;
			}

			/// <summary>
			/// Cancelling first stops a tween left over from an earlier visit from driving
			/// transforms or calling SetState after the new setup.
			/// </summary>
			public void Enable()
			{
				CancelAnimation();
				OnEnable();
			}

			/// <summary>
			/// Cancelling before OnDisable keeps a tween's completion from switching state after
			/// this state has been left.
			/// </summary>
			public void Disable()
			{
				CancelAnimation();
				OnDisable();
			}

			/// <summary>
			/// User cancels are refused here and reset nothing. A non-user cancel puts the hand
			/// card back into its slot, and under keyboard and mouse it also clears action outlines
			/// and refreshes the move outline. The state is not changed.
			/// </summary>
			public virtual bool Cancel(bool isFromUser)
			{
				if (isFromUser)
				{
					return false;
				}

				ResetCardControllerState();
				
				if (NonVrInput.IsKeyboardMouse)
				{
					cardController.ActionSelect?.ClearOutline(ActionSelect.OutlineType.All);
					cardController.TryUpdatePlayerMoveOutline();
				}

				return true;
			}

			public abstract void OnEnable();

			public abstract void OnDisable();

			/// <summary>
			/// Hides the 3D action card and snaps the selected 2D card to its slot's position,
			/// rotation and scale before making it visible again. Whenever a card is selected, this
			/// step reads selectedCardSlotGO. The slot object ends up deactivated.
			/// </summary>
			protected void ResetCardControllerState()
			{
				cardController.actionCard?.Show(false);

				if (sharedData.selectedNonVRCard != null)
				{
					Transform selectedCardSlotTransform = sharedData.selectedCardSlotGO.transform;
					Transform hoveredcardTransform = sharedData.selectedNonVRCard.transform;

					hoveredcardTransform.SetPositionAndRotation(selectedCardSlotTransform.position, selectedCardSlotTransform.rotation);
					hoveredcardTransform.localScale = selectedCardSlotTransform.localScale;

					sharedData.selectedNonVRCard.SetVisible(true);
				}

				sharedData.EnableCardSlot(false);
			}

			/// <summary>
			/// Finds the world pose that matches the 2D card's centre on screen: a point at the
			/// near clip plane plus 0.01, the camera's rotation, and a uniform scale. For a
			/// collider 0.1 wide and a rect 200 wide, the scale is 0.1 / 200 × 1.30 = 0.00065.
			/// </summary>
			protected void GetCard2DWorldPlacement(NonVRCard nonVRCard, Card vrCard, out Vector3 position, out Quaternion rotation, out Vector3 scale)
			{
				Camera camera = RG.ActiveCamera;

				Vector3 normalizedCardPosition = nonVRCard.Transform.TransformNormalizedPosition(0.5f, 0.5f);
				Vector3 cardPositionWorldSpace = camera.ScreenToWorldPoint(normalizedCardPosition.WithZ(camera.nearClipPlane + Card2DTo3DNearClipDistance));

				float cardScale = vrCard.GameObject.GetComponent<BoxCollider>().size.x / nonVRCard.Transform.rect.width * Card2DTo3DScaleFudgeFactor;

				position = cardPositionWorldSpace;
				rotation = camera.transform.rotation;
				scale = new Vector3(cardScale, cardScale, cardScale);
			}

			/// <summary>
			/// Same point as GetCard2DWorldPlacement without rotation or scale. It is evaluated
			/// every tween frame, so the start point follows the HUD card as the camera moves.
			/// </summary>
			protected void GetCard2DWorldPosition(NonVRCard nonVRCard, Card vrCard, out Vector3 position)
			{
				Camera camera = RG.ActiveCamera;

				Vector3 normalizedCardPosition = nonVRCard.Transform.TransformNormalizedPosition(0.5f, 0.5f);
				Vector3 cardPositionWorldSpace = camera.ScreenToWorldPoint(normalizedCardPosition.WithZ(camera.nearClipPlane + Card2DTo3DNearClipDistance));

				position = cardPositionWorldSpace;
			}

			/// <summary>
			/// Only the uniform scale part of GetCard2DWorldPlacement, using the same
			/// collider-to-rect ratio.
			/// </summary>
			protected Vector3 Get2DCardScale(NonVRCard nonVRCard, Card vrCard)
			{
				float cardScale = vrCard.GameObject.GetComponent<BoxCollider>().size.x / nonVRCard.Transform.rect.width * Card2DTo3DScaleFudgeFactor;
				return new Vector3(cardScale, cardScale, cardScale);
			}

			public virtual void Tick()
			{
			}
			
			public abstract void ClearInteractionIndicators();

			/// <summary>
			/// Casts up to 999 units against the layer mask in findTilePassOne.
			/// </summary>
			protected bool RaycastTilePassOne(Ray ray, out RaycastHit pointerHitInfo)
			{
				return Physics.Raycast(ray, out pointerHitInfo, 999f, (int)inputData.findTilePassOne);
			}

			protected void SetState(GamepadCardControllerStateType gamepadCardControllerState)
			{
				cardController.SetState(gamepadCardControllerState);
			}

			/// <summary>
			/// Does not reset AnimationId. Completion callbacks or the next tween overwrite it.
			/// </summary>
			protected virtual void CancelAnimation()
			{
				if (AnimationId > -1)
				{
					LeanTween.cancel(AnimationId);
				}
			}

			protected void Log(string text)
			{
			}

			protected void LogError(string text)
			{
				// Prefixes the message with the concrete state class name, so logs show which
				// state failed.
				RG.LogError(GetType().Name, text);
			}
		}

		#region States

		/// <summary>
		/// The hand-off between states. Hovering fills the selection, the transitions read the
		/// snapshot, and CardOnBoard updates the board position.
		/// </summary>
		protected class StatesSharedData
		{
			/// <summary>
			/// Index among the hand view's active cards. Idle, and the end of a trash or trade,
			/// reset it to 0.
			/// </summary>
			public int hoveredCardSlot;

			/// <summary>
			/// The slot object of the selected card. It is activated while the card is away from
			/// the hand and deactivated once the card is back or played.
			/// </summary>
			public GameObject selectedCardSlotGO;

			/// <summary>
			/// The three HoveredCardInitial values are captured together when a drag starts. They
			/// are the start of the hand-to-screen animation and the end of the screen-to-hand
			/// return.
			/// </summary>
			public Vector3 HoveredCardInitialScale { get; private set; }

			public Vector3 HoveredCardInitialPosition { get; private set; }

			public Quaternion HoveredCardInitialRotation { get; private set; }

			/// <summary>
			/// World position of the card over the board. It comes from the current tile hover when
			/// the card leaves the HUD, and PlaceTheCard updates it on every move.
			/// </summary>
			public Vector3 cardOnBoardPosition;

			public NonVRCardHandCard selectedNonVRCard;
			
			/// <summary>
			/// Slot of the card being played. Idle deactivates it and clears the reference, both on
			/// entry and on each tick.
			/// </summary>
			public GameObject DraggedCardSlot;

			/// <summary>
			/// Resets the position, card and slot only. hoveredCardSlot, DraggedCardSlot and the
			/// initial snapshot are kept.
			/// </summary>
			public void Clear()
			{
				cardOnBoardPosition = Vector3.zero;
				selectedNonVRCard = null;
				selectedCardSlotGO = null;
			}

			/// <summary>
			/// Does nothing when no slot has been selected.
			/// </summary>
			public void EnableCardSlot(bool enable)
			{
				if (selectedCardSlotGO != null)
				{
					selectedCardSlotGO.SetActive(enable);
				}
			}

			/// <summary>
			/// Needs selectedNonVRCard to be set. It stores the card's current world position and
			/// rotation and its local scale.
			/// </summary>
			public void UpdateHoveredCardInitialData()
			{
				HoveredCardInitialScale = selectedNonVRCard.transform.localScale;
				HoveredCardInitialPosition = selectedNonVRCard.transform.position;
				HoveredCardInitialRotation = selectedNonVRCard.transform.rotation;
			}
		}

		/// <summary>
		/// The card hangs above the board. The stick steps it from tile to tile and submit releases
		/// it. The release callback decides between using the ability and sending the card back to
		/// the hand.
		/// </summary>
		private class CardOnBoardState : GamepadCardControllerState
		{
			/// <summary>
			/// True while a move tween runs. Stick input is ignored meanwhile, so each step
			/// finishes before the next starts.
			/// </summary>
			private bool isMovingCard;
			/// <summary>
			/// Raised only around the release that Cancel triggers, so OnActionCardReleased treats
			/// that release as an invalid use.
			/// </summary>
			private bool isCancelling;
			/// <summary>
			/// Network id of the piece using the card. It is -1 after a failed entry.
			/// </summary>
			private int performingPieceId;

			private Card actionCard;
			private CardReleaseAction actionCardReleaseAction;

			private readonly CameraControl.CameraControlSettings cameraControlSettings;

			public CardOnBoardState(GameContext gameContext, GamepadCardController gamepadCardController, BoardModel boardModel) : base(gameContext,
				gamepadCardController, boardModel)
			{
				cameraControlSettings = gameContext.nonVr.settings.cameraControlSettings;
			}

			/// <summary>
			/// One shared predicate, so the put-back, sell, trade and trash range checks never
			/// report true while the card is on the board.
			/// </summary>
			private static readonly Func<bool> ConstantlyFalse = () => false;

			/// <summary>
			/// Marks the release as a cancel and simulates letting go of the mouse grab.
			/// isCancelling is set only for that call. The base reset follows, and true is returned
			/// even for user cancels.
			/// </summary>
			public override bool Cancel(bool isFromUser)
			{
				isCancelling = true;
				CancelAnimation();
				actionCardReleaseAction = CardReleaseAction.CancelAction;
				actionCard.Grabbable.CallOnGrabStatusChanged(GetHand(HandType.Mouse), false);
				isCancelling = false;

				base.Cancel(isFromUser);
				return true;
			}

			public override void OnEnable()
			{
				// Entry needs the ActionSelect that Hovering created and the player's piece.
				// Without either, the card is sent back to the hand instead.
				Piece playerPiece = cardController.GetActiveOrOverridePieceForPlayer(PlayerHub.MyPlayerID);

				if (cardController.ActionSelect == null || playerPiece == null)
				{
					LogError($"Failed to enter OnBoard card controller state. ActionSelect: {cardController.ActionSelect != null} | PlayerPiece: {playerPiece != null}");
					actionCardReleaseAction = CardReleaseAction.CancelAction;
					performingPieceId = -1;
					SetState(GamepadCardControllerStateType.TransitionFromBoardToHovering);
					return;
				}

				if (cardController.CanPlayCardsRightNow())
				{
					// Make sure we don't have any lingering hover tiles from previous turns.
					cardController.ActionSelect.UpdateHoverTile(IntPoint2D.Invalid);
				}
				// The card is then re-parented to grabParent with an identity local pose and
				// grabbed as if by the mouse, with its drop zones disabled.
				performingPieceId = playerPiece.networkID;

				actionCard = cardController.actionCard;
				// The card follows grabParent exactly from here on, so PlaceTheCard moves
				// grabParent rather than the card.
				actionCard.Transform.SetParent(cardController.grabParent, false);
				actionCard.Transform.localPosition = Vector3.zero;
				actionCard.Transform.localRotation = Quaternion.identity;
				actionCard.Transform.localScale = Vector3.one;

				// With these checks forced false and the hand card and trash checks cleared, the
				// only meaningful outcome of a release is a board action.
				actionCard.GrabbableActionCard.isInPutBackRange = ConstantlyFalse;
				actionCard.GrabbableActionCard.isInSellRange = ConstantlyFalse;
				actionCard.GrabbableActionCard.isInTradeRange = ConstantlyFalse;
				actionCard.GrabbableActionCard.isTrashable = null;
				actionCard.GrabbableActionCard.isInTrashRange = ConstantlyFalse;
				actionCard.GrabbableActionCard.cardInHand = null;
				
				// The release callback is registered before the grab starts, so any release
				// reaches OnActionCardReleased.
				actionCard.OnActionCardGrab(performingPieceId, actionCard.GetAbility(), OnActionCardReleased);
				actionCard.Grabbable.CallOnGrabStatusChanged(GetHand(HandType.Mouse), true);
				
				actionCard.GrabbableActionCard.EnableInteractionIndication();

				// Dissolve effect sits 0.8 above the centre of the tile under the card.
				IntPoint2D tile = boardModel.GetTileCoordinatesAtLocalPos(actionCard.Transform.position);
				Vector3 tilePosition = boardModel.GetLocalPosForTile(tile);
				cameraControlSettings.SetDissolveEffectPosition(tilePosition + Vector3.up * .8f);

				cardController.EnsureCurrentUserActionIsUseCardIfPossible();

				// Fails when the position is over a hand card or the discard area, or when the
				// downward raycast misses. The cancel then returns early, so no inputs are
				// subscribed.
				if (TryFindBoardPlacementForCard(cardController.ActionSelect, sharedData.cardOnBoardPosition, out Vector3 position,
					out Vector3 eulerRotation))
				{
					PlaceTheCard(position, Quaternion.Euler(eulerRotation));
				}
				else
				{
					LogError($"Can't find placement for the card at {sharedData.cardOnBoardPosition} position");
					Cancel(false);
					return;
				}

				// Sent after placement so the hover UI starts with the initial tile's range and
				// usability.
				SendHoverInfoUpdate();

				cardsInput.submit.performed += OnSubmitPressed;
				cardsInput.move.performed += OnNavigateCardOnBoard;

				cardController.NotifyOnCardSelected();
			}

			/// <summary>
			/// Restores camera focus and camera control, drops the submit and move handlers, and
			/// stops a move tween. The override also clears isMovingCard.
			/// </summary>
			public override void OnDisable()
			{
				cameraControlSettings.ResetCameraFocusPositionCache();
				Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.SetCameraControlContext(CameraOrTileHighlightContext.Camera);

				cardsInput.submit.performed -= OnSubmitPressed;
				cardsInput.move.performed -= OnNavigateCardOnBoard;

				CancelAnimation();

				cardController.NotifyOnCardDeselected();
			}

			/// <summary>
			/// Releasing the grab invokes OnActionCardReleased. The release action is PerformAction
			/// whenever PlaceTheCard has run since the last cancel.
			/// </summary>
			private void OnSubmitPressed()
			{
				if (actionCard != null)
				{
					actionCard.Grabbable.CallOnGrabStatusChanged(GetHand(HandType.Mouse), false);
					Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.SetCameraControlContext(CameraOrTileHighlightContext.Camera);
				}
				else
				{
					throw new NullReferenceException("action card doesn't exist");
				}
			}

			/// <summary>
			/// Cancels if there is no ActionSelect or cards cannot be played now. Input under 0.05
			/// or during a move is ignored. The stick is normalized to length 1.4, so every step
			/// has the same reach whatever the tilt.
			/// </summary>
			private void OnNavigateCardOnBoard(Vector2 direction)
			{
				if (cardController.ActionSelect == null || !cardController.CanPlayCardsRightNow())
				{
					LogError($"Canceling card navigation. ActionSelect: {cardController.ActionSelect != null}.  CanPlayCardsRightNow: {cardController.CanPlayCardsRightNow()}.");
					Cancel(false);
					return;
				}

				const float deadZone = .05f;

				if (direction.magnitude < deadZone || isMovingCard)
				{
					return;
				}
				
				const float gamepadAimSensitivity = 1.4f;
				direction = direction.normalized * gamepadAimSensitivity;

				Transform cameraTransform = RG.ActiveCamera.transform;
				// The camera's right and forward vectors are flattened and normalized, so pitch
				// does not shorten the step. Stick (0,1) with the camera facing +Z gives an offset
				// of (0,1.4) on the board plane.
				Vector2 inputRelativeToCamera = direction.x * cameraTransform.right.SwizzleXZ().normalized + direction.y * cameraTransform.forward.SwizzleXZ().normalized;
				IntPoint2D targetTile = gameContext.boardModel.GetTileCoordinatesAtLocalPos(
					sharedData.cardOnBoardPosition + ((Vector3)inputRelativeToCamera).SwizzleX0Y());

				// Stepping off the board, so that no valid tile is found, cancels the card instead
				// of moving it.
				if (!targetTile.IsValid)
				{
					Cancel(false);
					return;
				}

				AnimateCardMovement(gameContext.boardModel.GetLocalPosForTile(targetTile));
			}

			/// <summary>
			/// Animates from grabParent's current pose to the placement for the target tile. If no
			/// placement is found it does nothing, and isMovingCard is already false from
			/// CancelAnimation. Every tween update calls PlaceTheCard, so hover tile and dissolve
			/// effect track the motion.
			/// </summary>
			private void AnimateCardMovement(Vector3 targetPosition)
			{
				CancelAnimation();

				Vector3 startPosition = cardController.grabParent.position;
				Quaternion startRotation = cardController.grabParent.rotation;

				if (!TryFindBoardPlacementForCard(cardController.ActionSelect, targetPosition, out Vector3 tileBasedTargetPosition,
					out Vector3 eulerRotation))
				{
					return;
				}

				Quaternion targetRotation = Quaternion.Euler(eulerRotation);
				isMovingCard = true;

				AnimationId = LeanTween.value(0, 1, settings.moveCardAnimTime)
					.setOnUpdate(t => { PlaceTheCard(Vector3.Lerp(startPosition, tileBasedTargetPosition, t), Quaternion.Lerp(startRotation, targetRotation, t)); } )
					.setEase(settings.moveCardTweenType)
					.setOnComplete(() =>
					{
						SendHoverInfoUpdate();
						AnimationId = -1;
						isMovingCard = false;
					})
					.id;
			}

			/// <summary>
			/// Builds hover info from the ActionSelect's current tile. It is in range when
			/// MovesInRange accepts the tile, and usable when the marker is neither Invalid nor
			/// NoMarker. It also carries the screen and world positions. Nothing is sent without an
			/// ActionSelect.
			/// </summary>
			private void SendHoverInfoUpdate()
			{
				if (cardController.ActionSelect != null)
				{
					MarkerType markerTypeAtCurrentHover = cardController.ActionSelect.GetTileMarkerTypeAt(cardController.ActionSelect.CurrentHoverTile);

					GamepadCardHoverInfo hoveredTileInfo = new GamepadCardHoverInfo
					{
						isInRange = cardController.ActionSelect.MovesInRange.IsValidMoveOrAction(cardController.ActionSelect.CurrentHoverTile),
						
						canUseHere = markerTypeAtCurrentHover != MarkerType.Invalid
						             && markerTypeAtCurrentHover != MarkerType.NoMarker,
						
						cardOnScreenPosition = RG.ActiveCamera.WorldToScreenPoint(sharedData.cardOnBoardPosition),
						
						cardOnBoardPosition = sharedData.cardOnBoardPosition
					};

					Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.GameplayContext.InvokeGamepadCardHoverChanged(hoveredTileInfo);
				}
			}

			/// <summary>
			/// Stores the position for other states, and moves and turns grabParent. The dissolve
			/// effect uses the card's x with the tile's y and z, raised 0.8. Listeners get the tile
			/// centre. The release action goes back to PerformAction, the grabbable is told about
			/// the move, and the cursor hover follows the tile.
			/// </summary>
			private void PlaceTheCard(Vector3 position, Quaternion rotation)
			{
				sharedData.cardOnBoardPosition = position;
				cardController.grabParent.position = position;
				cardController.grabParent.rotation = rotation;

				IntPoint2D tile = boardModel.GetTileCoordinatesAtLocalPos(position);
				Vector3 tilePosition = boardModel.GetLocalPosForTile(tile);
				cameraControlSettings.SetDissolveEffectPosition(new Vector3(position.x, tilePosition.y, tilePosition.z) + Vector3.up * .8f);
				cardHandController.InvokeCardMoved(tilePosition);

				actionCardReleaseAction = CardReleaseAction.PerformAction;
				actionCard.Grabbable.CallOnGrabMove(GetHand(HandType.Mouse), cardController.grabParent);

				gameContext.nonVr.cursorControlSystem.SetupTileHover(tile);
			}

			/// <summary>
			/// Clearing isMovingCard here keeps a move cut off mid-tween from blocking further
			/// stick input.
			/// </summary>
			protected override void CancelAnimation()
			{
				base.CancelAnimation();
				isMovingCard = false;
			}

			/// <summary>
			/// Keeps the user action on UseCard for as long as an ActionSelect exists.
			/// </summary>
			public override void Tick()
			{
				if (cardController.ActionSelect != null)
				{
					cardController.EnsureCurrentUserActionIsUseCardIfPossible();
				}
			}

			/// <summary>
			/// Refuses points over a hand card or the discard area. On success the card yaws to
			/// face along the line from the camera, with pitch and roll zeroed, so it stands
			/// upright. On failure both outputs are zero.
			/// </summary>
			private bool TryFindBoardPlacementForCard([NotNull] ActionSelect actionSelect, Vector3 pointerPosition, out Vector3 position,
				out Vector3 eulerAngles)
			{
				bool hoveringOverHUD = cardHandView.GetCardIndexAtPosition(pointerPosition) != -1;
				bool hoveringOverDiscard = cardController.powderBar.DetectCursorOverDiscard(pointerPosition);
				if (!hoveringOverHUD
				    && !hoveringOverDiscard
				    && TryFindBoardPositionForCard(actionSelect, pointerPosition, out position, gameContext.boardModel))
				{
					Vector3 rotationAngles = Quaternion.LookRotation(position - RG.ActiveCamera.transform.position, Vector3.up).eulerAngles;
					rotationAngles.x = rotationAngles.z = 0;

					eulerAngles = rotationAngles;

					return true;
				}

				position = Vector3.zero;
				eulerAngles = Vector3.zero;

				return false;
			}

			/// <summary>
			/// Casts straight down from one unit above the point. A hit updates the ActionSelect's
			/// hover from the tile data. If the hovered tile holds a piece with a GameObject, the
			/// card floats above that piece; otherwise it sits at the hit's x and z with the
			/// point's height plus 2, so a point at y 0.5 yields y 2.5.
			/// </summary>
			private bool TryFindBoardPositionForCard([NotNull] ActionSelect actionSelect, Vector3 pointerPosition, out Vector3 position,
				[NotNull] BoardModel boardModel)
			{
				Ray ray = new Ray(pointerPosition + Vector3.up, Vector3.down);

				if (RaycastTilePassOne(ray, out RaycastHit hit))
				{
					TileSet.TileHoverData result = boardModel.GetTileHoverData(hit.point);
					actionSelect.TryUpdateHoverCoords(result);
					if (actionSelect.CurrentHoverTilePiece != null && actionSelect.CurrentHoverTilePiece.GameObject != null)
					{
						position = GetCardPositionOverTargetPiece(actionSelect.CurrentHoverTilePiece);
						return true;
					}

					position = new Vector3(hit.point.x, pointerPosition.y + cardHeightOffset.y, hit.point.z);
					return true;
				}

				position = Vector3.zero;
				return false;
			}

			private Vector3 GetCardPositionOverTargetPiece(Piece targetPiece)
			{
				return targetPiece.GetPieceInternalAssets().characterHeightMarker.position + cardHeightOffset;
			}

			/// <summary>
			/// A use counts only when all of these hold: no cancel in progress, the controller
			/// accepts the drop info, the drop is valid, the card is not replenishing, and cards
			/// can be played now. Anything else sends the card back to the hand.
			/// </summary>
			private void OnActionCardReleased(GrabbableActionableCardBase.DropCardInfo dropInfo)
			{
				bool isValidUse = !isCancelling
				                  && cardController.IsUseCardValid(dropInfo)
				                  && dropInfo.validDrop
				                  && !actionCard.IsReplenishing
				                  && cardController.CanPlayCardsRightNow();
				if (actionCardReleaseAction == CardReleaseAction.PerformAction && isValidUse)
				{
					actionCard.Show(false);

					cardController.CurrentUserAction = UserActionType.TakeAction;

					// Idle is entered before UseAbility, so this state's OnDisable unsubscribes
					// its inputs and reports the deselection before the ability runs.
					SetState(GamepadCardControllerStateType.Idle);

					AbilityKey abilityKey = actionCard.GetAbility();
					cardController.UseAbility(abilityKey, performingPieceId, dropInfo.targetTile, dropInfo.toInteractFrom.min);
				}
				else
				{
					SetState(GamepadCardControllerStateType.TransitionFromBoardToHovering);
				}
			}
			
			public override void ClearInteractionIndicators()
			{
				cardController.ActionSelect?.ClearOutline(ActionSelect.OutlineType.All);
			}

			/// <summary>
			/// PlaceTheCard sets PerformAction. Cancel and a failed entry set CancelAction.
			/// </summary>
			private enum CardReleaseAction
			{
				PerformAction,
				CancelAction
			}
		}

		/// <summary>
		/// Browsing the hand. Navigation wraps around the active cards, and submit either starts a
		/// drag to the board or, with NPC trades on, trades at once. The trash and trade buttons
		/// branch into their own animated states.
		/// </summary>
		private class HoveringCardState : GamepadCardControllerState
		{
			public HoveringCardState(GameContext gameContext, GamepadCardController gamepadCardController, BoardModel boardModel) : base(gameContext,
				gamepadCardController, boardModel)
			{
			}

			public override void OnEnable()
			{
				// An empty hand cancels straight to Idle. Cancelling from within OnEnable is
				// harmless, because OnDisable only removes handlers.
				if (cardHandView.CardsInHandCount() <= 0)
				{
					Cancel(false);
					return;
				}

				Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.SetCameraControlContext(CameraOrTileHighlightContext.Camera);

				// The gameplay context is switched to Cards only outside NPC interaction, where an
				// NPC context is already in charge.
				if (!NonVrInput.InNPCContext && !gameContext.npcController.IsMyPieceInteractingWithNPC)
				{
					inputController.GameplayContext.SetCurrentContext(GameplayContextType.Cards);
				}

				// HoverCard shows or hides the discard amount on the powder bar, so the first
				// hover waits until the bar's animation has ended.
				if (cardController.powderBar.IsAnimating)
				{
					cardController.powderBar.AnimationEnded += OnPowderBarAnimationEnded;
				}
				else
				{
					HoverCard(sharedData.hoveredCardSlot);
				}

				cardsInput.navigate.performed += OnNavigateCardsUI;
				cardsInput.submit.performed += OnSubmitCardToBoardView;
				cardsInput.trash.performed += OnTrashCard;
				cardsInput.trade.performed += OnTradeCard;

				inputController.GameplayContext.GameplayContextChanged += OnGameplayContextChanged;
				cardController.EnsureCurrentUserActionIsUseCardIfPossible();

				// While the player previews another piece's cards, the character controller is
				// turned off. Idle turns it back on.
				if (cardHandController.IsPreviewingOtherPieceCards)
				{
					gameContext.nonVr.characterControlSystem.DisableActiveCharacterController();
				}

				cardHandView.AnimateCardsCounter(false);
				sharedData.EnableCardSlot(false);
			}

			/// <summary>
			/// The powder-bar handler is also removed here, in case the state is left before the
			/// bar's animation ends.
			/// </summary>
			public override void OnDisable()
			{
				cardsInput.navigate.performed -= OnNavigateCardsUI;
				cardsInput.submit.performed -= OnSubmitCardToBoardView;
				cardsInput.trash.performed -= OnTrashCard;
				cardsInput.trade.performed -= OnTradeCard;

				inputController.GameplayContext.GameplayContextChanged -= OnGameplayContextChanged;
				cardController.powderBar.AnimationEnded -= OnPowderBarAnimationEnded;

				cardHandView.SetHoveredCardIndex(-1);
			}

			/// <summary>
			/// Goes to Idle first, for user cancels too, so the back input leaves the hand. The
			/// base reset then runs only for non-user cancels, because a user cancel makes it
			/// return false at once.
			/// </summary>
			public override bool Cancel(bool isFromUser)
			{
				cardController.SetState(GamepadCardControllerStateType.Idle);
				base.Cancel(isFromUser);
				return true;
			}

			public override void Tick()
			{
			}

			private void OnPowderBarAnimationEnded()
			{
				// Unsubscribes itself, so the deferred first hover happens only once.
				cardController.powderBar.AnimationEnded -= OnPowderBarAnimationEnded;

				HoverCard(sharedData.hoveredCardSlot);
			}

			/// <summary>
			/// Leaving the Cards and NPCCards contexts drops back to Idle, unless NPC card trades
			/// are on, in which case the hand stays open.
			/// </summary>
			private void OnGameplayContextChanged(GameplayContextType contextType)
			{
				switch (contextType)
				{
					case GameplayContextType.Cards:
					case GameplayContextType.NPCCards:
						break; // No state change required
					default:
						if (!gameContext.npcController.CardTradesEnabled)
						{
							cardController.SetState(GamepadCardControllerStateType.Idle);
						}

						break;
				}
			}

			/// <summary>
			/// The cast truncates toward zero, so input between -1 and 1 is ignored. Wrapping adds
			/// the count before the modulo: with 5 cards, slot 0 minus 1 gives (0 - 1 + 5) % 5 = 4,
			/// and slot 4 plus 1 gives 0. An empty hand changes nothing.
			/// </summary>
			private void OnNavigateCardsUI(float direction)
			{
				int directionSign = (int)direction;
				if (directionSign == 0)
				{
					return;
				}

				int additionIndex = cardHandView.GetActiveCardsCount();
				if (additionIndex > 0)
				{
					HoverCard((sharedData.hoveredCardSlot + directionSign + additionIndex) % additionIndex);
				}
			}

			/// <summary>
			/// Selects the card and slot at the index, and stops if the slot is missing. It then
			/// updates the hand view's action labels, the discard preview with the card's mana
			/// value when trashable, and the trade slot's readiness for a valid trade on the
			/// player's turn. The hover sound plays only when the view reports a changed index.
			/// </summary>
			private void HoverCard(int index)
			{
				sharedData.hoveredCardSlot = index;
				sharedData.selectedNonVRCard = cardHandView.GetCardFromHolder(index);
				sharedData.selectedCardSlotGO = cardHandView.TryGetCardSlot(index);
				if (sharedData.selectedCardSlotGO == null)
				{
					return;
				}

				bool isMyTurn = cardController.IsMyTurn();
				bool tradingWithNPC = gameContext.npcController.CardTradesEnabled && gameContext.npcController.IsMyPieceInteractingWithNPC;
				bool canOfferCard = CanOfferCurrentlyHoveredCard();
				bool canTrashCard = CanTrashCurrentlyHoveredCard();

				cardHandView.SetPositiveCardAction(tradingWithNPC ? NonVRCardHandView.CardHandPositiveAction.Offer : NonVRCardHandView.CardHandPositiveAction.Use);
				cardHandView.SetWhetherTradeCancelActionShown(tradingWithNPC);
				cardHandView.ShowWhetherCanUseCard(CanPlayCurrentlyHoveredCard());
				cardHandView.ShowWhetherCanOfferCardToNPC(canOfferCard);
				cardHandView.ShowWhetherCanTrashCard(canTrashCard);

				if (canTrashCard)
				{
					cardController.powderBar.ShowDiscard(cardController.cardHandController.GetCardManaValue(sharedData.selectedNonVRCard.Card));
				}
				else
				{
					cardController.powderBar.HideDiscard(false);
				}

				if (isMyTurn && cardController.npcController.CardTradesEnabled
				             && cardController.npcController.IsValidCardTrade(sharedData.selectedNonVRCard.Card.GetAbilityKey()))
				{
					cardController.ActiveTradeCardSlot?.OnValidCardStartDragging();
				}
				else
				{
					cardController.ActiveTradeCardSlot?.OnNoValidCardHeld(false);
				}

				if (cardHandView.SetHoveredCardIndex(index))
				{
					MotherbrainAudio.OnCardHover(NonVRCameraAudio.Transform, HapticHand.Unspecified);
				}
			}

			private void OnSubmitCardToBoardView()
			{
				StartDragging();
			}

			/// <summary>
			/// The transform snapshot comes first, because both transitions lerp from it. A missing
			/// piece logs and cancels. A new ActionSelect is built for the piece and the card's
			/// ability. With NPC trades on, submitting trades the card and refreshes the inventory
			/// and hover instead of going to the board.
			/// </summary>
			private void StartDragging()
			{
				sharedData.UpdateHoveredCardInitialData();

				Piece myPiece = cardController.GetActiveOrOverridePieceForPlayer(PlayerHub.MyPlayerID);

				bool CanStartDragging()
				{
					if (myPiece != null)
					{
						return CanPlayCurrentlyHoveredCard();
					}

					LogError($"Piece for player with id: {PlayerHub.MyPlayerID} doesn't exist!");
					Cancel(false);
					return false;
				}

				if (!CanStartDragging())
				{
					return;
				}

				NonVRCard nonVrCard = sharedData.selectedNonVRCard.Card;
				Ability ability = nonVrCard.GetAbility();

				cardController.ActionSelect = new ActionSelect(myPiece, cardController.pieceAndTurnController, gameContext.boardModel, ability, false);
				sharedData.DraggedCardSlot = sharedData.selectedCardSlotGO;

				if (gameContext.npcController.CardTradesEnabled)
				{
					if (cardHandController.TryTradeCard(nonVrCard))
					{
						cardHandController.OnInventoryUpdated(myPiece.networkID);
						HoverCard(sharedData.hoveredCardSlot);
					}
				}
				else
				{
					cardController.SetState(GamepadCardControllerStateType.TransitionFromHUDToBoard);
				}
			}
			
			public override void ClearInteractionIndicators()
			{
				cardController.ActionSelect?.ClearOutline(ActionSelect.OutlineType.All);
			}

			/// <summary>
			/// Needs an active trade slot in the hierarchy and a tradable card. TradeCardState
			/// relies on that slot being present.
			/// </summary>
			private void OnTradeCard()
			{
				if (cardController.ActiveTradeCardSlot == null)
				{
					return;
				}

				if (cardController.ActiveTradeCardSlot.gameObject.activeInHierarchy
				    && cardController.cardHandController.IsTradable(sharedData.selectedNonVRCard.Card))
				{
					SetState(GamepadCardControllerStateType.TradingCard);
				}
			}

			private void OnTrashCard()
			{
				if (CanTrashCurrentlyHoveredCard())
				{
					SetState(GamepadCardControllerStateType.TrashingCard);
				}
			}

			/// <summary>
			/// The card must be playable now, not a preview of another piece's cards, and
			/// grabbable. A downed piece may use it only if the ability is marked usableWhenDowned.
			/// </summary>
			private bool CanPlayCurrentlyHoveredCard()
			{
				return cardController.CanPlayCardsRightNow()
				       && !cardHandController.IsPreviewingOtherPieceCards
				       && sharedData.selectedNonVRCard.Card.CardInteraction.isGrabbable
				       && (sharedData.selectedNonVRCard.Card.GetAbility().usableWhenDowned || !sharedData.selectedNonVRCard.Card.lastCardUiModel.piece.IsDowned());
			}

			/// <summary>
			/// Offering needs NPC trades on, a trade the NPC accepts for this ability, the player's
			/// own cards and a grabbable card.
			/// </summary>
			private bool CanOfferCurrentlyHoveredCard()
			{
				return gameContext.npcController.CardTradesEnabled
				       && gameContext.npcController.IsValidCardTrade(sharedData.selectedNonVRCard.Card.GetAbilityKey())
				       && !cardHandController.IsPreviewingOtherPieceCards
				       && sharedData.selectedNonVRCard.Card.CardInteraction.isGrabbable;
			}

			private bool CanTrashCurrentlyHoveredCard()
			{
				return cardController.cardHandController.IsTrashable(sharedData.selectedNonVRCard.Card);
			}
		}

		/// <summary>
		/// Flies the hand card to the powder bar while it shrinks to zero and straightens, then
		/// trashes it and reopens the hand at slot 0.
		/// </summary>
		private class TrashingCardState : GamepadCardControllerState
		{
			public TrashingCardState(GameContext gameContext, GamepadCardController gamepadCardController, BoardModel boardModel) : base(gameContext,
				gamepadCardController, boardModel)
			{
			}

			public override void OnEnable()
			{
				// Cancels without running completion callbacks, so a previous trash never
				// completes twice.
				MakeSureThatAnimationIsNotRunning();

				Transform card = sharedData.selectedNonVRCard.transform;
				Transform powderBarTransform = cardController.powderBar.transform;

				Vector3 fromPosition = card.position;
				Vector3 toPosition = powderBarTransform.position;
				Vector3 fromScale = card.localScale;
				Vector3 toScale = Vector3.zero;
				Quaternion fromRotation = card.rotation;
				
				// t runs from 0 to 1 over trashingAnimTime, easing with trashingTweenType. Each
				// update lerps position, scale and rotation together.
				AnimationId = LeanTween.value(0f, 1f, settings.trashingAnimTime)
					.setEase(settings.trashingTweenType)
					.setOnUpdate(t =>
						{
							card.position = Vector3.Lerp(fromPosition, toPosition, t);
							card.localScale = Vector3.Lerp(fromScale, toScale, t);
							card.rotation = Quaternion.Lerp(fromRotation, Quaternion.identity, t);
						})
					.setOnComplete(() => RG.StartCoroutine(OnAnimationComplete()))
					.id;

				sharedData.EnableCardSlot(true);
			}

			/// <summary>
			/// Idle is entered before the trash request, then one frame passes before Hovering is
			/// entered at slot 0. If Idle already switched to Hovering, the second SetState is a
			/// no-op.
			/// </summary>
			private IEnumerator OnAnimationComplete()
			{
				AnimationId = -1;
				SetState(GamepadCardControllerStateType.Idle);

				cardController.cardHandController.TryTrashCard(sharedData.selectedNonVRCard.Card);

				yield return null;

				sharedData.hoveredCardSlot = 0;
				SetState(GamepadCardControllerStateType.Hovering);
			}

			private void MakeSureThatAnimationIsNotRunning()
			{
				if (AnimationId != -1)
				{
					LeanTween.cancel(AnimationId, false);
				}
			}

			/// <summary>
			/// Leaving mid-animation cancels without the completion, so the trash request is
			/// skipped.
			/// </summary>
			public override void OnDisable()
			{
				MakeSureThatAnimationIsNotRunning();
			}
			
			public override void ClearInteractionIndicators()
			{
			}
		}

		/// <summary>
		/// Same flight as trashing, reusing the trashing time and ease, but toward the active trade
		/// slot and ending at that slot's scale. Completion trades the card and reopens the hand at
		/// slot 0.
		/// </summary>
		private class TradeCardState : GamepadCardControllerState
		{
			public TradeCardState(GameContext gameContext, GamepadCardController gamepadCardController, BoardModel boardModel) : base(gameContext,
				gamepadCardController, boardModel)
			{
			}
			public override void OnEnable()
			{
				sharedData.EnableCardSlot(true);

				Transform card = sharedData.selectedNonVRCard.transform;
				Transform cardSlotTransform = cardController.ActiveTradeCardSlot.transform;
				
				Vector3 fromPosition = card.position;
				Vector3 toPosition = cardSlotTransform.position;
				Vector3 fromScale = card.localScale;
				Vector3 toScale = cardSlotTransform.localScale;
				Quaternion fromRotation = card.rotation;

				AnimationId = LeanTween.value(0f, 1f, settings.trashingAnimTime)
					.setEase(settings.trashingTweenType)
					.setOnUpdate(t =>
					{
						card.position = Vector3.Lerp(fromPosition, toPosition, t);
						card.localScale = Vector3.Lerp(fromScale, toScale, t);
						card.rotation = Quaternion.Lerp(fromRotation, Quaternion.identity, t);
					})
					.setOnComplete(() => RG.StartCoroutine(OnAnimationComplete()))
					.id;
			}
			
			public override void OnDisable()
			{
			}
			
			public override void ClearInteractionIndicators()
			{
			}

			/// <summary>
			/// Like the trash completion: Idle first, then the trade request, one frame, then
			/// Hovering at slot 0.
			/// </summary>
			private IEnumerator OnAnimationComplete()
			{
				AnimationId = -1;
				SetState(GamepadCardControllerStateType.Idle);
				
				cardController.cardHandController.TryTradeCard(sharedData.selectedNonVRCard.Card);
				
				yield return null;

				sharedData.hoveredCardSlot = 0;
				SetState(GamepadCardControllerStateType.Hovering);
			}
		}

		/// <summary>
		/// Nothing is selected. It picks the gameplay input context, opens the hand when a cards
		/// context appears, and runs any deferred hand refresh on its first tick.
		/// </summary>
		private class IdleState : GamepadCardControllerState
		{
			/// <summary>
			/// Set by UpdateCardHand and cleared right after running, so each stored refresh runs
			/// once.
			/// </summary>
			public Action OnIdleAction { get; set; }

			public IdleState(GameContext gameContext, GamepadCardController cardController, BoardModel boardModel) : base(gameContext, cardController,
				boardModel)
			{
			}

			public override void OnEnable()
			{
				// The slot of a card that was just played is hidden and forgotten.
				if (sharedData.DraggedCardSlot != null)
				{
					sharedData.DraggedCardSlot.SetActive(false);
					sharedData.DraggedCardSlot = null;
				}

				sharedData.hoveredCardSlot = 0;

				// NPC interaction picks NPCCards or NPCBasic depending on whether trades are on. A
				// pending dice roll picks Dice. Anything else picks Board.
				GameplayContextType gameplayContextType = GameplayContextType.Board;
				if (gameContext.npcController.IsMyPieceInteractingWithNPC)
				{
					gameplayContextType = gameContext.npcController.CardTradesEnabled
						? GameplayContextType.NPCCards
						: GameplayContextType.NPCBasic;
				}
				else if (gameContext.nonVr.settings.CurrentUserAction == UserActionType.RollDice)
				{
					gameplayContextType = GameplayContextType.Dice;
				}
				
				inputController.GameplayContext.SetCurrentContext(gameplayContextType);
				// The handler is called directly once before subscribing, because
				// SetCurrentContext may not raise the event when the context is unchanged. An
				// NPC-cards context therefore goes straight to hovering, and the rest of the idle
				// setup is skipped so that it neither subscribes nor undoes the hovering state.
				OnGameplayContextChanged(inputController.GameplayContext.currentContext);
				if (cardController.currentGamepadCardControllerState != GamepadCardControllerStateType.Idle)
				{
					return;
				}
				
				inputController.GameplayContext.GameplayContextChanged += OnGameplayContextChanged;
				// Undoes what HoverCard set up: the discard preview and the trade slot's held-card
				// state.
				cardController.powderBar.HideDiscard(false);
				cardController.ActiveTradeCardSlot?.OnNoValidCardHeld(false);

				cardController.EnsureCurrentUserActionIsMoveIfPossible();

				if (cardHandController.IsPreviewingOtherPieceCards)
				{
					gameContext.nonVr.characterControlSystem.TryEnableActiveCharacterController();
				}

				sharedData.EnableCardSlot(false);
				cardHandView.AnimateCardsCounter(true);
			}

			public override void OnDisable()
			{
				inputController.GameplayContext.GameplayContextChanged -= OnGameplayContextChanged;
			}

			/// <summary>
			/// Only the two card contexts react. Every other context leaves Idle as it is.
			/// </summary>
			private void OnGameplayContextChanged(GameplayContextType contextType)
			{
				switch (contextType)
				{
					case GameplayContextType.Cards:
					case GameplayContextType.NPCCards:
						cardController.SetState(GamepadCardControllerStateType.Hovering);
						break;
				}
			}

			public override void Tick()
			{
				if (OnIdleAction != null)
				{
					OnIdleAction.Invoke();
					OnIdleAction = null;
				}

				// Repeated every tick, so a slot recorded while Idle is current is still hidden.
				if (sharedData.DraggedCardSlot != null)
				{
					sharedData.DraggedCardSlot.SetActive(false);
					sharedData.DraggedCardSlot = null;
				}
			}
			
			public override void ClearInteractionIndicators()
			{
				cardController.ActionSelect?.ClearOutline(ActionSelect.OutlineType.All);
			}
		}

		/// <summary>
		/// Returns a card from the board to the hand in two tweens. The 3D card first moves to just
		/// in front of the camera at its screen point. The 2D hand card then moves from that point
		/// back to its recorded slot pose, and Hovering follows.
		/// </summary>
		private class TransitionFromBoardToHoveringCardState : GamepadCardControllerState
		{
			private NonVRCardHandCard animatedHudCard;

			public TransitionFromBoardToHoveringCardState(GameContext gameContext, GamepadCardController gamepadCardController, BoardModel boardModel) :
				base(
					gameContext, gamepadCardController, boardModel)
			{
			}

			public override void OnEnable()
			{
				// Captured at entry, because later tween callbacks need the card even if the
				// selection changes.
				animatedHudCard = sharedData.selectedNonVRCard;
				TransitionFromBoardToHud();
			}

			public override void OnDisable()
			{
				animatedHudCard = null;
			}
			
			public override void ClearInteractionIndicators()
			{
				cardController.ActionSelect?.ClearOutline(ActionSelect.OutlineType.All);
			}
			
			/// <summary>
			/// Start values are read in the tween's start callback, after the card is unparented
			/// with its world pose kept. Each update recomputes the screen point of the card's
			/// original world position, so the target tracks the camera. LerpUnclamped lets easing
			/// curves overshoot.
			/// </summary>
			private void TransitionFromBoardToHud()
			{
				Transform actionCardTransform = cardController.actionCard.Transform;
				
				Camera sceneCamera = RG.ActiveCamera;
				
				Vector3 fromPosition = Vector3.zero;
				Vector3 cardWorldFromPosition = actionCardTransform.position;
				Vector3 cardScreenPosition = sceneCamera.WorldToScreenPoint(cardWorldFromPosition);
				Quaternion fromRotation = Quaternion.identity;
				Vector3 fromScale = Vector3.one;
				Vector3 toScale = Vector3.one;

				LeanTweenUtils.EasingFunction01 easePosition = GetEasingFunction01(settings.transitionFromBoardToHudPositionTweenType);
				LeanTweenUtils.EasingFunction01 easeRotation = GetEasingFunction01(settings.transitionFromBoardToHudRotationTweenType);
				LeanTweenUtils.EasingFunction01 easeScale = GetEasingFunction01(settings.transitionFromBoardToHudScaleTweenType);

				cardController.actionCard.GrabbableActionCard.DisableInteractionIndication();
				cardController.EnsureCurrentUserActionIsUseCardIfPossible();

				CancelAnimation();
				AnimationId = LeanTween
					.value(0f, 1f, settings.boardToHudPointAnimTime)
					.setOnStart(() =>
					{
						float cardScale = cardController.actionCard.GameObject.GetComponent<BoxCollider>().size.x /
						                  animatedHudCard.Card.Transform.rect.width * Card2DTo3DScaleFudgeFactor;

						actionCardTransform.SetParent(null, true);

						fromPosition = actionCardTransform.position;
						fromRotation = actionCardTransform.rotation;
						fromScale = actionCardTransform.localScale;
						toScale = new Vector3(cardScale, cardScale, cardScale);
					})
					.setOnUpdate(
						t =>
						{
							// A camera moving faster than 5 squared units per second hides the 3D
							// card rather than letting it visibly trail.
							if (RG.ActiveCamera.velocity.sqrMagnitude > 5f)
							{
								cardController.actionCard.Show(false);
							}

							cardScreenPosition = sceneCamera.WorldToScreenPoint(cardWorldFromPosition);

							Vector3 cardPositionWorldSpace =
								sceneCamera.ScreenToWorldPoint(cardScreenPosition.WithZ(sceneCamera.nearClipPlane + Card2DTo3DNearClipDistance));
							Quaternion cameraRotation = sceneCamera.transform.rotation;

							Vector3 newPosition = Vector3.LerpUnclamped(fromPosition, cardPositionWorldSpace, easePosition(t));
							Quaternion newRotation = Quaternion.SlerpUnclamped(fromRotation, cameraRotation, easeRotation(t));
							Vector3 newScale = Vector3.LerpUnclamped(fromScale, toScale, easeScale(t));

							actionCardTransform.localScale = newScale;
							actionCardTransform.SetPositionAndRotation(newPosition, newRotation);
						})
					.setOnComplete(() =>
					{
						AnimationId = -1;
						// Passes the last screen point computed, so the 2D card starts where the
						// 3D card ended.
						TransitionFromHudToCardHand(cardScreenPosition);
					})
					.id;
			}

			/// <summary>
			/// The 2D card starts at that screen point plus its centre offset, with identity
			/// rotation and the on-screen scale. It eases back to the snapshot taken when dragging
			/// began, using the HUD-to-board tween types.
			/// </summary>
			private void TransitionFromHudToCardHand(Vector3 cardScreenPosition)
			{
				LeanTweenUtils.EasingFunction01 easePosition = GetEasingFunction01(settings.transitionFromHudToBoardPositionTweenType);
				LeanTweenUtils.EasingFunction01 easeRotation = GetEasingFunction01(settings.transitionFromHudToBoardRotationTweenType);
				LeanTweenUtils.EasingFunction01 easeScale = GetEasingFunction01(settings.transitionFromHudToBoardScaleTweenType);

				Vector3 fromPosition = cardScreenPosition + animatedHudCard.GetCenterOffset();
				Quaternion fromRotation = Quaternion.identity;
				Vector3 fromScale = VRCardOnScreenScale;

				void MoveTowardsCardHand(float t)
				{
					Vector3 position = Vector3.LerpUnclamped(fromPosition, sharedData.HoveredCardInitialPosition, easePosition(t));
					Quaternion rotation = Quaternion.SlerpUnclamped(fromRotation, sharedData.HoveredCardInitialRotation, easeRotation(t));
					Vector3 scale = Vector3.LerpUnclamped(fromScale, sharedData.HoveredCardInitialScale, easeScale(t));

					AnimateCardInHud(position, rotation, scale);
				}

				sharedData.EnableCardSlot(false);
				// Evaluating t = 0 before showing the card puts it at the start pose, not wherever
				// it was last left.
				MoveTowardsCardHand(0f);
				animatedHudCard.SetVisible(true);
				cardController.actionCard.Show(false);

				CancelAnimation();
				AnimationId = LeanTween
					.value(0f, 1f, settings.hudPointToCardHandAnimTime)
					.setOnUpdate(MoveTowardsCardHand)
					.setOnComplete(() =>
					{
						AnimationId = -1;

						// If the controller was disabled mid-animation, it is not pulled back into
						// Hovering.
						if (cardController.IsEnabled)
						{
							cardController.SetState(GamepadCardControllerStateType.Hovering);
						}
					})
					.id;
			}


			private void AnimateCardInHud(Vector3 position, Quaternion rotation, Vector3 scale)
			{
				animatedHudCard.transform.SetPositionAndRotation(position, rotation);
				animatedHudCard.transform.localScale = scale;
			}
		}

		/// <summary>
		/// Plays a card from the hand in three chained tweens: hand card to the target's screen
		/// point, a scale pulse, then the 3D card onto the board. The chain ends in CardOnBoard, or
		/// returns if the player has no piece.
		/// </summary>
		private class TransitionFromHudToBoardCardState : GamepadCardControllerState
		{
			private NonVRCardHandCard selectedHudCard;
			private Transform selectedHudCardTransform;

			private Vector3 cardSlotPosition;
			private Quaternion cardSlotRotation;

			public TransitionFromHudToBoardCardState(GameContext gameContext, GamepadCardController cardController, BoardModel boardModel) : base(
				gameContext, cardController, boardModel)
			{
			}

			public override void OnEnable()
			{
				// Needs a valid tile that exists under the current hover. Otherwise it goes
				// straight back to Hovering.
				TileSet.TileHoverData result =  inputData.CurrentTileHover.Data;
				if (!result.tile.IsValid || !boardModel.TileExist(inputData.CurrentTileHover.Data.tile))
				{
					cardController.SetState(GamepadCardControllerStateType.Hovering);
					return;
				}

				cardSlotPosition = sharedData.selectedCardSlotGO.transform.position;
				cardSlotRotation = sharedData.selectedCardSlotGO.transform.rotation;

				selectedHudCard = sharedData.selectedNonVRCard;
				selectedHudCardTransform = selectedHudCard.transform;

				// The hovered tile's position becomes the target for all three phases and the
				// starting point for CardOnBoard.
				sharedData.cardOnBoardPosition = inputData.CurrentTileHover.Position;

				// Camera control stays off during the transition. CardOnBoard restores the Camera
				// context on submit and on exit.
				Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.SetCameraControlContext(CameraOrTileHighlightContext.None);
				StartTransitioning();
			}

			public override void OnDisable()
			{
			}
			
			public override void ClearInteractionIndicators()
			{
				cardController.ActionSelect?.ClearOutline(ActionSelect.OutlineType.All);
			}
			
			private void StartTransitioning()
			{
				TransitionCardFromHandToTargetPointInHUD(() =>
				{
					ScaleCardAnimation(() =>
					{
						TransitionCardFromHUDToBoard(() =>
						{
							// The piece is checked again at the end, because it may be gone after
							// the animations.
							if (cardController.GetActiveOrOverridePieceForPlayer(PlayerHub.MyPlayerID) == null)
							{
								CancelAnimation();
								SetState(GamepadCardControllerStateType.TransitionFromBoardToHovering);
							}
							else
							{
								cardController.SetState(GamepadCardControllerStateType.CardOnBoard);
							}
						});
					});
				});
			}

			/// <summary>
			/// Moves the 2D card from the snapshot to the screen point of the board target. A
			/// missing card skips straight to the next phase. Completion starts the next phase
			/// before activating the slot.
			/// </summary>
			private void TransitionCardFromHandToTargetPointInHUD(Action onComplete)
			{
				if (selectedHudCard == null)
				{
					onComplete?.Invoke();
					return;
				}

				Vector3 toPosition = RG.ActiveCamera.WorldToScreenPoint(sharedData.cardOnBoardPosition);
				Vector3 toScale = VRCardOnScreenScale;
				Quaternion toRotation = Quaternion.identity;

				CancelAnimation();
				AnimationId = LeanTween
					.value(0f, 1f, settings.cardHandToOnScreenPointAnimTime)
					.setOnUpdate(time =>
					{
						if (selectedHudCardTransform == null)
						{
							return;
						}

						selectedHudCardTransform.position = Vector3.Lerp(sharedData.HoveredCardInitialPosition, toPosition, time);
						selectedHudCardTransform.rotation = Quaternion.Lerp(sharedData.HoveredCardInitialRotation, toRotation, time);
						selectedHudCardTransform.localScale = Vector3.Lerp(sharedData.HoveredCardInitialScale, toScale, time);
					})
					.setOnComplete(() =>
					{
						AnimationId = -1;
						onComplete?.Invoke();
						sharedData.EnableCardSlot(true);
					})
					.setEase(settings.cardHandToOnScreenPointTweenType)
					.id;
			}

			/// <summary>
			/// Grows the card by the fudge factor and back once with a ping-pong. A missing card
			/// skips straight to the next phase.
			/// </summary>
			private void ScaleCardAnimation(Action onComplete)
			{
				if (selectedHudCard == null)
				{
					onComplete?.Invoke();
					return;
				}

				Vector3 fromScale = selectedHudCardTransform.localScale;
				Vector3 toScale = fromScale * Card2DTo3DScaleFudgeFactor;

				CancelAnimation();
				AnimationId = LeanTween.value(0f, 1f, settings.cardOnPointScaleAnimTime)
					.setEase(settings.cardOnPointScaleTweenType)
					.setLoopPingPong(1)
					.setOnUpdate(
						t =>
						{
							selectedHudCardTransform.localScale = Vector3.Lerp(fromScale, toScale, t);
						})
					.setOnComplete(() =>
					{
						AnimationId = -1;
						onComplete?.Invoke();
					})
					.id;
			}

			/// <summary>
			/// Detaches the 3D card and aims it from the camera at the target. It starts with that
			/// pitch and lands upright, with pitch and roll zeroed. The grabbable card receives the
			/// ActionSelect before the move.
			/// </summary>
			private void TransitionCardFromHUDToBoard(Action onComplete)
			{
				Transform actionCardTransform = cardController.actionCard.Transform;
				actionCardTransform.SetParent(null, true);
				Vector3 cardOnBoardRotationEuler = Quaternion.LookRotation(sharedData.cardOnBoardPosition - RG.ActiveCamera.transform.position, Vector3.up).eulerAngles;

				Vector3 fromPosition = Vector3.zero;
				Vector3 toPosition = sharedData.cardOnBoardPosition;
				
				Quaternion fromRotation = Quaternion.Euler(cardOnBoardRotationEuler);
				cardOnBoardRotationEuler.x = cardOnBoardRotationEuler.z = 0;
				Quaternion toRotation = Quaternion.Euler(cardOnBoardRotationEuler);

				Vector3 fromScale = Vector3.one;
				Vector3 toScale = Vector3.one;
				
				LeanTweenUtils.EasingFunction01 easePosition = GetEasingFunction01(settings.transitionFromHudToBoardPositionTweenType);
				LeanTweenUtils.EasingFunction01 easeRotation = GetEasingFunction01(settings.transitionFromHudToBoardRotationTweenType);
				LeanTweenUtils.EasingFunction01 easeScale = GetEasingFunction01(settings.transitionFromHudToBoardScaleTweenType);

				((NonVRGrabbableActionableCard)cardController.actionCard.GrabbableActionCard).SetActionSelect(cardController.ActionSelect);
				cardController.EnsureCurrentUserActionIsUseCardIfPossible();

				void IteratePositionAndRotation(float t)
				{
					// Re-reading the 2D card's world point each frame keeps the start in step with
					// a moving camera.
					GetCard2DWorldPosition(selectedHudCard.Card, cardController.actionCard, out fromPosition);

					Vector3 newPosition = Vector3.LerpUnclamped(fromPosition, toPosition, easePosition(t));
					Quaternion newRotation = Quaternion.SlerpUnclamped(fromRotation, toRotation, easeRotation(t));
					Vector3 newScale = Vector3.LerpUnclamped(fromScale, toScale, easeScale(t));

					actionCardTransform.localScale = newScale;
					actionCardTransform.SetPositionAndRotation(newPosition, newRotation);
				}

				// Runs on tween start. It puts the 3D card at the 2D card's pose, copies its UI
				// model, shows the 3D card and hides the 2D one.
				void SetupCard()
				{
					NonVRCard nonVrCard = selectedHudCard.Card;
					GetCard2DWorldPlacement(nonVrCard, cardController.actionCard, out fromPosition, out fromRotation, out fromScale);

					cardController.actionCard.CloneCardUIModel(nonVrCard.lastCardUiModel);
					cardController.actionCard.Show(true);
					selectedHudCard.SetVisible(false);

					actionCardTransform.localScale = fromScale;
					actionCardTransform.SetPositionAndRotation(fromPosition, fromRotation);
				}

				void OnComplete()
				{
					AnimationId = -1;

					// Listeners receive the board target, not the card's final animated pose.
					cardHandController.InvokeCardMoved(toPosition);
					onComplete?.Invoke();
				}

				CancelAnimation();
				// The tween plays only when the camera is nearly still, with squared velocity
				// under 1. Otherwise setup and completion run at once.
				if (RG.ActiveCamera.velocity.sqrMagnitude < 1f)
				{
					AnimationId = LeanTween
						.value(0f, 1f, settings.hudToBoardAnimTime)
						.setOnStart(SetupCard)
						.setOnUpdate(IteratePositionAndRotation)
						.setOnComplete(OnComplete)
						.id;
				}
				else
				{
					SetupCard(); //Placement is off after fast movement
					OnComplete();
				}
			}

			/// <summary>
			/// Tries to retrieve tile position from screen point.
			/// </summary>
			/// <param name="screenPoint">Screen point of tile to retrieve</param>
			/// <param name="onBoardPosition">Result is the coordinates of the tile at the specified screenPoint. If no valid position is found, the tile coordinates are set to Invalid.</param>
			/// <returns>True if the board position is valid, False otherwise.</returns>
			private bool GetCardPositionFromScreenPoint(Vector3 screenPoint, out IntPoint2D onBoardPosition)
			{
				onBoardPosition = IntPoint2D.Invalid;

				// ViewportPointToRay takes normalized viewport coordinates from 0 to 1, so
				// screenPoint must already be in that range.
				Ray ray = RG.ActiveCamera.ViewportPointToRay(screenPoint);

				if (!RaycastTilePassOne(ray, out RaycastHit hit))
				{
					return false;
				}

				onBoardPosition = boardModel.GetTileCoordinatesAtLocalPos(hit.point);
				return onBoardPosition.IsValid && boardModel.TileExist(onBoardPosition);
			}
		}

		#endregion

		#endregion
	}
}
