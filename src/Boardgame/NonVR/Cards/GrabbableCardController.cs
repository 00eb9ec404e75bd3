/*
 * Drives dragging of non-VR cards as a state machine: pointer events from the hand view and the
 * per-frame Tick are passed to whichever IState is current, and each state hands off by priming
 * the next state with its StartDragging or StartTransitioning and then calling SetState. A card
 * starts in the hand UI and follows the cursor as a flat HUD card. When a board placement is
 * found, it is swapped for the 3D action card, which is tweened onto the board and dragged there.
 * Releasing plays the ability, trashes or trades the card, or tweens it back to its hand slot. The
 * controller holds what the states share: the ActionSelect built on grab, the dragged card slot
 * kept by the idle state, the grabParent transform marking the board target, and the snapped tile.
 * Transition states are driven by LeanTween callbacks, so their next state is entered from
 * OnAnimationComplete rather than from Tick.
 */
using System;
using System.Linq;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Board;
using Boardgame.Cards;
using Boardgame.Data;
using Boardgame.Haptic;
using Boardgame.Ui;
using Fidelity;
using Fidelity.VectorExtensions;
using JetBrains.Annotations;
using Prototyping;
using UnityEngine;
using DataKeys;

namespace Boardgame.NonVR.Cards
{
	/// <summary>
	/// Manages all the input and state logic for non-vr cards.
	/// </summary>
	public class GrabbableCardController : BaseNonVrCardController
	{
		/// <summary>
		/// Multiplier applied whenever a 3D card's box collider width is matched to the 2D card
		/// rect width; for example a collider 0.1 wide over a rect 200 wide gives 0.1 / 200 * 1.15
		/// = 0.000575 as the uniform 3D scale.
		/// </summary>
		private const float Card2DTo3DScaleFudgeFactor = 1.15f;

		/// <summary>
		/// Added to the camera's near clip plane when a screen point is turned into a world point,
		/// so the 3D card sits just in front of the plane instead of on it.
		/// </summary>
		private const float Card2DTo3DNearClipDistance = 0.01f;


		/// <summary>
		/// Every state is built once and reused for each drag; per-drag data lives in their fields
		/// and is overwritten by the next StartDragging or StartTransitioning rather than reset.
		/// </summary>
		private readonly IdleState idleState;
		private readonly HandCardDragState handCardDragState;
		private readonly HudCardDragState hudCardDragState;
		private readonly BoardCardDragState boardCardDragState;
		private readonly TransitionFromHandCardToHudCardState transitionFromHandCardToHudCardState;
		private readonly TransitionFromHudCardToIdleState transitionFromHudCardToIdleState;
		private readonly TransitionFromHudCardToBoardCardState transitionFromHudCardToBoardCardState;
		private readonly TransitionFromBoardCardToHudCardState transitionFromBoardCardToHudCardState;
		private readonly TransitionFromBoardCardToIdleState transitionFromBoardCardToIdleState;

		/// <summary>
		/// Receives every pointer event and Tick; starts as the idle state and is changed only
		/// through SetState.
		/// </summary>
		private IState currentState;
		/// <summary>
		/// Last type applied by SetInteractionIndicatorType, used to skip repeated updates; it
		/// starts at the enum's default value.
		/// </summary>
		private UserActionType displayedInteractionIndicatorType;
		/// <summary>
		/// Backing field for SnappedTile; IntPoint2D.Invalid means no tile is currently snapped.
		/// </summary>
		private IntPoint2D snappedTile;
		/// <summary>
		/// Real time at which the mouse cancel input was pressed, compared on release to tell a
		/// quick click from a hold.
		/// </summary>
		private float mouseCancelStartTime;

		public GrabbableCardController(CardControlType controlType, NonVRCardHandController cardHandController, NonVRCardHandView cardHandView,
			GameContext gameContext, BoardModel boardModel)
			: base(controlType, cardHandController, cardHandView, gameContext)
		{
			idleState = new IdleState(this, cardHandView, gameContext, boardModel);
			handCardDragState = new HandCardDragState(this, cardHandView);
			hudCardDragState = new HudCardDragState(this, pieceAndTurnController, boardModel, grabParent);
			boardCardDragState = new BoardCardDragState(this, grabParent, actionCard);
			transitionFromHandCardToHudCardState = new TransitionFromHandCardToHudCardState(this, cardHandSettings);
			transitionFromHudCardToIdleState = new TransitionFromHudCardToIdleState(this, cardHandView, cardHandSettings);
			transitionFromHudCardToBoardCardState = new TransitionFromHudCardToBoardCardState(this, cardHandSettings, grabParent, actionCard);
			transitionFromBoardCardToHudCardState = new TransitionFromBoardCardToHudCardState(this, cardHandSettings, grabParent, actionCard);
			transitionFromBoardCardToIdleState = new TransitionFromBoardCardToIdleState(this, cardHandSettings, actionCard);
			// The machine starts idle with nothing snapped, so the first pointer-down on a hand
			// card is what begins a drag.
			currentState = idleState;
			snappedTile = IntPoint2D.Invalid;
		}

		/// <summary>
		/// Only swaps the reference, so callers must first prime the target state; the states read
		/// fields that their start methods set.
		/// </summary>
		private void SetState([NotNull] IState state)
		{
			currentState = state;
		}

		/// <summary>
		/// The equality guard makes repeated calls with the same value do nothing, so handlers are
		/// never attached twice.
		/// </summary>
		public override void Enable(bool enable)
		{
			if (IsEnabled == enable) { return; }
			IsEnabled = enable;
			if (IsEnabled)
			{
				cardHandView.CardPointerDown += OnCardPointerDown;
				cardHandView.CardPointerUp += OnCardPointerUp;
				nonVrSettings.UserActionTypeChanged += OnNonVrSettingsUserActionTypeChanged;
				PieceAndTurnController.OnNewTurn += OnPieceAndTurnControllerNewTurn;
				Input.Cards.mouseCancelStateChanged.performed += OnMouseCancelStateChanged;
			}
			else
			{
				// Cancelling before unsubscribing lets the current state send the card back toward
				// the hand while it can still receive its completion callbacks and ticks.
				TryCancel(false);
				UnsubscribeEvents();
			}
		}

		/// <summary>
		/// Per-frame entry point; while disabled no state advances, including tween follow-ups that
		/// poll in Tick.
		/// </summary>
		public override void Tick()
		{
			if (!IsEnabled) { return; }
			currentState.Tick();
		}

		/// <summary>
		/// Returns the current state's answer: idle and both return-to-hand transitions refuse and
		/// return false, while the drag and outward transitions start a return and return true.
		/// </summary>
		public override bool TryCancel(bool isFromUser)
		{
			return currentState.Cancel();
		}

		/// <summary>
		/// Any non-idle state counts as dragging, including the tweens that carry a card back into
		/// the hand.
		/// </summary>
		public override bool IsDraggingCard()
		{
			return currentState != idleState;
		}

		/// <summary>
		/// The hand view refresh is deferred to the next idle Tick so it never rebuilds the hand
		/// while a card is out of it; cancelling then starts the path back to idle. Only the latest
		/// refresh is kept, because each call overwrites OnIdleAction.
		/// </summary>
		public override void UpdateCardHand(CardHandController.SortedCardHandItems sortedItems, Piece piece)
		{
			idleState.OnIdleAction = () => cardHandView.UpdateCardHand(sortedItems, piece);
			TryCancel(false);
		}

		/// <summary>
		/// Only the idle state starts a drag here; drag and outward transition states throw
		/// InvalidOperationException, and the return transitions ignore it.
		/// </summary>
		private void OnCardPointerDown(NonVRCardHandCard cardHandCard, GameObject cardSlot)
		{
			currentState.MouseDown(cardHandCard, cardSlot);
		}

		/// <summary>
		/// The card arguments are ignored; the current state already holds the card it is dragging.
		/// </summary>
		private void OnCardPointerUp(NonVRCardHandCard cardHandCard, GameObject cardSlot)
		{
			currentState.MouseUp();
		}

		/// <summary>
		/// The slot is owned by the idle state: set on pointer-down and cleared in StartIdling.
		/// </summary>
		private GameObject DraggedCardSlot => idleState.DraggedCardSlot;

		/// <summary>
		/// Null when no slot is recorded; the return transitions use this as the pose the card
		/// tweens back to.
		/// </summary>
		private RectTransform DraggedCardSlotTransform
		{
			get
			{
				if (!DraggedCardSlot) { return null; }
				return (RectTransform) DraggedCardSlot.transform;
			}
		}
		
		/// <summary>
		/// The snap sound plays only when the value changes to a valid tile, so hovering one tile
		/// over many frames plays it once, and moving to Invalid is silent.
		/// </summary>
		private IntPoint2D SnappedTile
		{
			set
			{
				if (value == snappedTile) { return; }
				snappedTile = value;
				if (snappedTile != IntPoint2D.Invalid) { MotherbrainAudio.OnNonVrCardTargetSnap(NonVRCameraAudio.Transform); }
			}
		}

		/// <summary>
		/// Board placement is allowed only while the pointer is visible, the cursor is over neither
		/// a hand card nor the discard zone, and npcController.CardTradesEnabled (held in
		/// canPlayCardsRightNow) is false. On failure both outputs are zeroed and the snap is
		/// cleared, so callers never reuse a stale target.
		/// </summary>
		private bool TryFindBoardPlacementForCard([NotNull] ActionSelect actionSelect, Vector3 mousePosition, out Vector3 position, out Vector3 eulerAngles)
		{
			bool isCursorOverHandCard = cardHandView.GetCardIndexAtPosition(mousePosition) != -1;
			bool isCursorOverDiscardZone = powderBar.DetectCursorOverDiscard(mousePosition);
			bool canPlayCardsRightNow = npcController.CardTradesEnabled;
			if (PointerController.Visible && !isCursorOverHandCard && !isCursorOverDiscardZone 
			    && !canPlayCardsRightNow && TryFindBoardPositionForCard(actionSelect, mousePosition, out position, out IntPoint2D snappedTile, nonVrSettings.desktopInputSettings, gameContext.boardModel))
			{
				// LookRotation from the camera to the target, with pitch and roll zeroed, leaves
				// only yaw. For example, a camera at (0,10,-10) and a target at (0,2,0) point
				// along (0,-8,10); only the yaw of 0 survives, so the card stands upright facing
				// along the camera's heading.
				Vector3 euler = Quaternion.LookRotation(position - RG.ActiveCamera.transform.position, Vector3.up).eulerAngles;
				euler.x = euler.z = 0.0f;
				eulerAngles = euler;
				SnappedTile = snappedTile;
				return true;
			}

			position = Vector3.zero;
			eulerAngles = Vector3.zero;
			SnappedTile = IntPoint2D.Invalid;
			return false;
		}

		/// <summary>
		/// Tries two ways to place the card. For abilities that are not area-of-effect, the piece
		/// already under the cursor is tried first and, if its tile is valid, the card snaps above
		/// that piece. Otherwise a ray from the cursor is tested against the findTilePassOne
		/// layers. Any ray hit returns true, even on an invalid tile; false comes only when there
		/// is no snap and no hit.
		/// </summary>
		private static bool TryFindBoardPositionForCard([NotNull] ActionSelect actionSelect, Vector3 mousePosition, out Vector3 position, out IntPoint2D snappedTile, [NotNull] DesktopInputSettings desktopInputSettings, [NotNull] BoardModel boardModel)
		{
			PiceDetectionData hoveredPieceDetectionData = desktopInputSettings.HoveredPiece;
			if (!actionSelect.IsAreaOfEffectAbility && hoveredPieceDetectionData.HasPiece)
			{
				// Feeding the hovered piece's position lets ActionSelect decide whether that tile
				// is a valid target for this ability.
				actionSelect.TryUpdateHoverCoords(hoveredPieceDetectionData.Position);
				if (actionSelect.CurrentHoverTileIsValid)
				{
					snappedTile = actionSelect.CurrentHoverTile;
					position = GetCardPositionOverTargetPiece(actionSelect.CurrentHoverTilePiece);
					return true;
				}
			}
			// The layer mask field is cast to int for Physics.Raycast, and 999 units bounds the
			// ray length.
			if (Physics.Raycast(RG.ActiveCamera.ScreenPointToRay(mousePosition), out RaycastHit hit, 999.0f, (int) desktopInputSettings.findTilePassOne))
			{
				TileSet.TileHoverData tileHoverData = boardModel.GetTileHoverData(hit.point);
				// Hover coords are updated for every hit, including area-of-effect abilities, so
				// ActionSelect tracks the tile under the cursor even when the card does not snap
				// to a piece.
				actionSelect.TryUpdateHoverCoords(tileHoverData);
				if (!actionSelect.IsAreaOfEffectAbility && actionSelect.CurrentHoverTileIsValid && actionSelect.CurrentHoverTilePiece != null && actionSelect.CurrentHoverTilePiece.GameObject != null)
				{
					snappedTile = actionSelect.CurrentHoverTile;
					position = GetCardPositionOverTargetPiece(actionSelect.CurrentHoverTilePiece);
				}
				else
				{
					snappedTile = IntPoint2D.Invalid;
					// With no valid piece to snap to, the card floats 2 units above the hit point
					// and no tile counts as snapped.
					position = hit.point + Vector3.up * 2.0f;
				}
				return true;
			}
			snappedTile = IntPoint2D.Invalid;
			position = Vector3.zero;
			return false;
		}

		private static Vector3 GetCardPositionOverTargetPiece(Piece targetPiece)
		{
			// Two units above the piece's characterHeightMarker, so the card hovers over the
			// target whatever its height.
			return targetPiece.GetPieceInternalAssets().characterHeightMarker.position + Vector3.up * 2.0f;
		}

		/// <summary>
		/// Gives the world pose a 3D card needs to overlap a HUD card on screen. The screen point
		/// is pushed just past the near plane, the rotation copies the camera's so the card faces
		/// it, and the uniform scale matches collider width to rect width using
		/// Card2DTo3DScaleFudgeFactor.
		/// </summary>
		private static void GetCard2DWorldPlacement([NotNull] NonVRCard nonVRCard, Card vrCard, out Vector3 position, out Quaternion rotation, out Vector3 scale)
		{
			Camera sceneCamera = RG.ActiveCamera;
			// The point TransformNormalizedPosition(0.5, 0.5) returns for the card rect is used as
			// a screen position; WithZ then sets its depth from the camera.
			Vector3 cardScreenPosition = nonVRCard.Transform.TransformNormalizedPosition(0.5f, 0.5f);
			Vector3 startPosition = sceneCamera.ScreenToWorldPoint(cardScreenPosition.WithZ(sceneCamera.nearClipPlane + Card2DTo3DNearClipDistance));
			float scaleFactor = vrCard.GameObject.GetComponent<BoxCollider>().size.x / nonVRCard.Transform.rect.width * Card2DTo3DScaleFudgeFactor;
			position = startPosition;
			rotation = sceneCamera.transform.rotation;
			scale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
		}

		#region Event callbacks

		private void OnPieceAndTurnControllerNewTurn(int pieceId)
		{
			// Only in skirmish mode does a new turn abort a drag. Cancel lets the state stop its
			// own tween and start a return, and the idle state is then entered at once instead of
			// waiting for that return to finish.
			if (GameHub.GameModeSkirmish) { currentState.Cancel(); idleState.StartIdling(); SetState(idleState); }
		}

		/// <summary>
		/// Maps the user action type to an indicator. Move and UseCard show only on this player's
		/// turn and otherwise fall back to None; None and Move drop the ActionSelect while UseCard
		/// keeps it; RollDice and TakeAction leave everything as is, and any other value throws.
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
		/// Skips work when the type is unchanged. None clears the move outline and the current
		/// state's card outlines, Move outlines the active piece and clears card outlines, and
		/// UseCard only clears the move outline, leaving card outlines to the states.
		/// </summary>
		private void SetInteractionIndicatorType(UserActionType interactionIndicatorType)
		{
			if (interactionIndicatorType == displayedInteractionIndicatorType) { return; }
			displayedInteractionIndicatorType = interactionIndicatorType;
			TileHighlightController tileHighlightController = gameContext.tileHighlightController;
			switch (interactionIndicatorType)
			{
				case UserActionType.None:
					tileHighlightController.UpdatePlayerMoveOutline(null);
					currentState.ClearInteractionIndicators();
					break;
				case UserActionType.Move:
					tileHighlightController.UpdatePlayerMoveOutline(GetActiveOrOverridePieceForPlayer(PlayerHub.MyPlayerID));
					currentState.ClearInteractionIndicators();
					break;
				case UserActionType.UseCard:
					tileHighlightController.UpdatePlayerMoveOutline(null);
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(interactionIndicatorType), interactionIndicatorType, null);
			}
		}

		/// <summary>
		/// Restores the move outline to the piece that cardHandController reports as active or
		/// overridden for the local player.
		/// </summary>
		private void UpdatePlayerMoveOutlineToCurrentTurnPiece()
		{
			gameContext.tileHighlightController.UpdatePlayerMoveOutline(cardHandController.GetActiveOrOverridePieceForPlayer(PlayerHub.MyPlayerID));
		}

		private void OnMouseCancelStateChanged(bool state)
		{
			// Applies only in Pointer navigation. A press records the time, and a release within
			// 0.2 s cancels the drag; for example a press at 10.00 and release at 10.15 cancels,
			// while a release at 10.30 does nothing.
			if (!IsEnabled || NonVrInput.CurrentNavigationStyle != NavigationStyle.Pointer) { return; }
			if (state) { mouseCancelStartTime = Time.realtimeSinceStartup; }
			else if (Time.realtimeSinceStartup - mouseCancelStartTime < 0.2f) { TryCancel(false); }
		}

		#endregion

		/// <summary>
		/// Must mirror the subscriptions made in Enable, handler for handler.
		/// </summary>
		private void UnsubscribeEvents()
		{
			cardHandView.CardPointerDown -= OnCardPointerDown;
			cardHandView.CardPointerUp -= OnCardPointerUp;
			nonVrSettings.UserActionTypeChanged -= OnNonVrSettingsUserActionTypeChanged;
			PieceAndTurnController.OnNewTurn -= OnPieceAndTurnControllerNewTurn;
			Input.Cards.mouseCancelStateChanged.performed -= OnMouseCancelStateChanged;
		}

		/// <summary>
		/// Unsubscribes after the base teardown whether or not the controller is enabled.
		/// </summary>
		public override void TearDown()
		{
			base.TearDown();
			UnsubscribeEvents();
		}

		/// <summary>
		/// Contract for each drag phase; Cancel returns whether the phase accepted the cancel and
		/// began returning the card.
		/// </summary>
		private interface IState
		{
			void MouseDown([NotNull] NonVRCardHandCard cardHandCard, GameObject cardSlot);
			void MouseUp();
			bool Cancel();
			void Tick();
			void ClearInteractionIndicators();
		}

		/// <summary>
		/// Resting state: it drives hover highlighting over the hand, starts drags on pointer-down,
		/// and owns the dragged slot and the deferred hand refresh.
		/// </summary>
		private class IdleState : IState
		{
			private readonly GrabbableCardController cardController;
			private readonly NonVRCardHandView cardHandView;
			private readonly PieceAndTurnController pieceAndTurnController;
			private readonly BoardModel boardModel;
			[NotNull] private NonVrSettings nonVrSettings;

			/// <summary>
			/// Set by StartIdling so the first idle Tick after a drag does not play the hover sound
			/// for the card that just returned under the cursor.
			/// </summary>
			private bool arrivedFromAnotherState;

			[CanBeNull]
			public GameObject DraggedCardSlot { get; private set; }
			[CanBeNull]
			public Action OnIdleAction { get; set; }

			public IdleState(GrabbableCardController cardController, NonVRCardHandView cardHandView, GameContext gameContext, BoardModel boardModel)
			{
				this.cardController = cardController;
				this.cardHandView = cardHandView;
				pieceAndTurnController = gameContext.pieceAndTurnController;
				this.boardModel = boardModel;
				nonVrSettings = gameContext.nonVr.settings;
			}

			/// <summary>
			/// This invokes immediately, rather than setting a callback for the next tick, because this can be invoked from an event.
			/// </summary>
			public void StartIdling()
			{
				arrivedFromAnotherState = true;
				// The slot was activated when the card left the hand; hiding it and clearing the
				// reference makes DraggedCardSlotTransform null until the next pointer-down.
				if (DraggedCardSlot) { DraggedCardSlot.SetActive(false); }
				DraggedCardSlot = null;
				cardController.powderBar.HideDiscard(false);
				cardController.ActiveTradeCardSlot?.OnNoValidCardHeld();
				cardController.EnsureCurrentUserActionIsMoveIfPossible();
				// When another piece's cards were being previewed, the move outline goes back to
				// the current turn piece and card outlines are cleared.
				if (cardController.cardHandController.IsPreviewingOtherPieceCards)
				{
					cardController.UpdatePlayerMoveOutlineToCurrentTurnPiece();
					ClearInteractionIndicators();
				}
			}

			/// <summary>
			/// Ignored when the local player has no active or override piece, so no drag starts.
			/// The ActionSelect is built before the drag because every later state reads it.
			/// </summary>
			public void MouseDown(NonVRCardHandCard cardHandCard, GameObject cardSlot)
			{
				Piece currentPiece = cardController.GetActiveOrOverridePieceForPlayer(PlayerHub.MyPlayerID);
				if (currentPiece == null) { return; }
				Ability ability = cardHandCard.Card.GetAbility();
				cardController.ActionSelect = new ActionSelect(currentPiece, pieceAndTurnController, boardModel, ability);

				// Recorded here so the return transitions know which slot the card goes back to.
				DraggedCardSlot = cardSlot;
				cardController.handCardDragState.StartDragging(cardHandCard);
				cardController.SetState(cardController.handCardDragState);
			}

			public void MouseUp() { }

			public bool Cancel() { return false; }

			/// <summary>
			/// Runs the deferred hand refresh once and clears it, then updates hover. The hovered
			/// index is forced to -1 while the mouse drags a piece or onboarding pauses card
			/// interaction. The sound plays only when SetHoveredCardIndex reports a change, and the
			/// cards counter animates only when nothing is hovered.
			/// </summary>
			public void Tick()
			{
				if (OnIdleAction != null)
				{
					OnIdleAction();
					OnIdleAction = null;
				}

				int cardIndex = cardController.IsMouseDraggingPiece || nonVrSettings.PauseCardInteractionFromOnboarding ? -1 : cardHandView.GetCardIndexAtPosition(NonVrInput.MousePosition);
				if (cardHandView.SetHoveredCardIndex(cardIndex) && !arrivedFromAnotherState) { MotherbrainAudio.OnCardHover(NonVRCameraAudio.Transform, HapticHand.Unspecified); }
				cardHandView.AnimateCardsCounter(cardIndex == -1);
				arrivedFromAnotherState = false;
			}

			public void ClearInteractionIndicators()
			{
				cardController.ActionSelect?.ClearOutline(ActionSelect.OutlineType.All);
			}
		}

		/// <summary>
		/// The card is still inside the hand and follows the mouse by offset; once the cursor
		/// leaves every hand card it lifts out into the HUD.
		/// </summary>
		private class HandCardDragState : IState
		{
			private readonly GrabbableCardController cardController;
			private readonly NonVRCardHandView cardHandView;

			private NonVRCardHandCard cardHandCard;
			private Vector3 dragStartCardPosition;
			private Vector3 dragStartMousePosition;

			public HandCardDragState(GrabbableCardController cardController, NonVRCardHandView cardHandView)
			{
				this.cardController = cardController;
				this.cardHandView = cardHandView;
			}

			/// <summary>
			/// Start positions are kept so Tick can move the card by the mouse delta. The discard
			/// zone opens with the card's mana value only for trashable cards, and the trade slot
			/// is told about a valid trade only on this player's turn with trades enabled.
			/// </summary>
			public void StartDragging([NotNull] NonVRCardHandCard cardHandCard)
			{
				this.cardHandCard = cardHandCard;
				dragStartCardPosition = cardHandCard.transform.position;
				dragStartMousePosition = PointerController.Position;
				// This is a failsafe for when the card was added when we weren't our turn, and became our turn while the card is still in hand.
				cardController.EnsureCurrentUserActionIsUseCardIfPossible();
				if (cardController.cardHandController.IsTrashable(cardHandCard.Card))
				{
					cardController.powderBar.ShowDiscard(cardController.cardHandController.GetCardManaValue(cardHandCard.Card));
				}

				if (cardController.IsMyTurn() && cardController.npcController.CardTradesEnabled
				    && cardController.npcController.IsValidCardTrade(cardHandCard.Card.GetAbilityKey()))
				{
					cardController.ActiveTradeCardSlot.OnValidCardStartDragging();
				}

				cardController.NotifyOnCardSelected();
			}

			#region IState implementation

			public void MouseDown(NonVRCardHandCard cardHandCard, GameObject cardSlot)
			{
				throw new InvalidOperationException();
			}

			public void MouseUp()
			{
				// Releasing while still inside the hand is treated as a cancel, sending the card
				// back to its slot.
				Cancel();
			}

			/// <summary>
			/// Returns the card through the HUD-to-idle tween, which starts from wherever the card
			/// now is; deselection is notified only from this state.
			/// </summary>
			public bool Cancel()
			{
				cardController.transitionFromHudCardToIdleState.StartTransitioning(cardHandCard, cardController.DraggedCardSlotTransform);
				cardController.SetState(cardController.transitionFromHudCardToIdleState);
				cardController.NotifyOnCardDeselected();
				return true;
			}

			public void Tick()
			{
				cardController.EnsureCurrentUserActionIsUseCardIfPossible();
				Vector3 mousePosition = NonVrInput.MousePosition;
				// -1 means the cursor is over no hand card: the slot placeholder is shown and the
				// lift-out tween begins.
				if (cardHandView.GetCardIndexAtPosition(mousePosition) == -1)
				{
					cardController.DraggedCardSlot.SetActive(true);
					cardController.transitionFromHandCardToHudCardState.StartTransitioning(cardHandCard);
					cardController.SetState(cardController.transitionFromHandCardToHudCardState);
				}
				else
				{
					// Moves the card by the mouse delta since the grab; for example a card at
					// (500,80) grabbed at (520,60) with the mouse now at (540,90) moves by (20,30)
					// to (520,110).
					Vector3 mouseDragDelta = mousePosition - dragStartMousePosition;
					cardHandCard.transform.position = dragStartCardPosition + mouseDragDelta;
				}
			}

			public void ClearInteractionIndicators()
			{
				cardController.ActionSelect?.ClearOutline(ActionSelect.OutlineType.All);
			}

			#endregion
		}

		/// <summary>
		/// The flat card follows the cursor across the screen; it can be dropped on the discard
		/// zone or trade slot, or it switches to the board once a placement is found.
		/// </summary>
		private class HudCardDragState : IState
		{
			private readonly GrabbableCardController cardController;
			private readonly PieceAndTurnController pieceAndTurnController;
			private readonly BoardModel boardModel;
			private readonly Transform grabParent;

			private NonVRCardHandCard cardHandCard;

			public HudCardDragState(GrabbableCardController cardController, PieceAndTurnController pieceAndTurnController, BoardModel boardModel, Transform grabParent)
			{
				this.cardController = cardController;
				this.pieceAndTurnController = pieceAndTurnController;
				this.boardModel = boardModel;
				this.grabParent = grabParent;
			}

			public void StartDragging([NotNull] NonVRCardHandCard cardHandCard)
			{
				this.cardHandCard = cardHandCard;
				// This is a failsafe for when the card was added when we weren't our turn, and became our turn while the card is still in hand.
				cardController.EnsureCurrentUserActionIsUseCardIfPossible();
				ActionSelect actionSelect = cardController.ActionSelect;
				// Resets the hover tile so no target from an earlier drag stays highlighted.
				if (actionSelect != null && cardController.CanPlayCardsRightNow()) { actionSelect.UpdateHoverTile(IntPoint2D.Invalid); }
			}

			#region IState implementation

			public void MouseDown(NonVRCardHandCard cardHandCard, GameObject cardSlot)
			{
				throw new InvalidOperationException();
			}

			public void MouseUp()
			{
				// The discard zone is checked before the trade slot, and only a successful trash
				// or trade skips the return tween and goes straight to idle.
				if (cardController.powderBar.DetectCursorOverDiscard(NonVrInput.MousePosition) && cardController.cardHandController.TryTrashCard(cardHandCard.Card))
				{
					cardController.idleState.StartIdling();
					cardController.SetState(cardController.idleState);
					return;
				}

				// The trade slot is tried only when trades are enabled and a slot object exists.
				if (cardController.gameContext.npcController.CardTradesEnabled && cardController.ActiveTradeCardSlot
				    && cardController.ActiveTradeCardSlot.DetectCursorOverSlot(NonVrInput.MousePosition)
				    && cardController.cardHandController.TryTradeCard(cardHandCard.Card))
				{
					cardController.idleState.StartIdling();
					cardController.SetState(cardController.idleState);
					return;
				}
				
				// Any other release sends the card back to the hand.
				Cancel();
			}

			public bool Cancel()
			{
				cardController.transitionFromHudCardToIdleState.StartTransitioning(cardHandCard, cardController.DraggedCardSlotTransform);
				cardController.SetState(cardController.transitionFromHudCardToIdleState);
				return true;
			}

			public void Tick()
			{
				cardController.EnsureCurrentUserActionIsUseCardIfPossible();
				Vector3 mousePosition = NonVrInput.MousePosition;
				bool isPlayingCards = cardController.CanPlayCardsRightNow();
				// Rebuilds the ActionSelect if it was dropped, for example by a None or Move
				// action change while the card was held.
				if (isPlayingCards && cardController.ActionSelect == null) { cardController.ActionSelect = new ActionSelect(cardController.GetActiveOrOverridePieceForPlayer(PlayerHub.MyPlayerID), pieceAndTurnController, boardModel, cardHandCard.Card.GetAbility()); }
				// Only grabbable cards that can be played now move to the board, and only when a
				// placement is found.
				if (isPlayingCards && cardHandCard.Card.CardInteraction.isGrabbable && cardController.TryFindBoardPlacementForCard(cardController.ActionSelect, mousePosition, out Vector3 position, out Vector3 eulerAngles))
				{
					// grabParent is set before the transition starts because that tween reads its
					// pose on every update as the target.
					grabParent.position = position;
					grabParent.eulerAngles = eulerAngles;
					// true makes the transition start from the HUD card's projected screen pose.
					cardController.transitionFromHudCardToBoardCardState.StartTransitioning(cardHandCard, true);
					cardController.SetState(cardController.transitionFromHudCardToBoardCardState);
				}
				else
				{
					if (!PointerController.Visible)
					{
						// With the pointer hidden, the card is centred on screen using integer
						// division; 1920x1080 gives (960,540) and a width of 1921 still gives 960.
						mousePosition.x = Screen.width / 2;
						mousePosition.y = Screen.height / 2;
					}
					cardHandCard.CenterAtPosition(mousePosition);
				}
			}

			public void ClearInteractionIndicators()
			{
				cardController.ActionSelect?.ClearOutline(ActionSelect.OutlineType.All);
			}

			#endregion
		}

		/// <summary>
		/// The 3D action card is parented to grabParent and driven by its own grab logic; Tick
		/// records how a release should end, and OnActionCardReleased acts on it.
		/// </summary>
		private class BoardCardDragState : IState
		{
			/// <summary>
			/// One shared delegate that always returns false, so the put-back, sell, trade and
			/// trash range checks never pass while the card is on the board.
			/// </summary>
			private static readonly Func<bool> ConstantlyFalse = () => false;
			private readonly GrabbableCardController cardController;
			private readonly Transform grabParent;
			private readonly Card actionCard;

			/// <summary>
			/// Chosen on each Tick and in Cancel, then read when the card reports its release.
			/// </summary>
			private enum CardReleaseAction
			{
				PerformAction,
				CancelAction,
				TransitionToHudCardState,
			}

			private NonVRCardHandCard cardHandCard;
			private int performingPieceId;
			private CardReleaseAction actionCardReleaseAction;

			public BoardCardDragState(GrabbableCardController cardController, Transform grabParent, Card actionCard)
			{
				this.cardController = cardController;
				this.grabParent = grabParent;
				this.actionCard = actionCard;
			}

			/// <summary>
			/// Resets the release action, attaches the card to grabParent at the identity pose so
			/// it follows grabParent, and turns off its range checks. It then registers
			/// OnActionCardReleased and begins the grab as the mouse hand.
			/// </summary>
			public void StartDragging(NonVRCardHandCard cardHandCard, int performingPieceId)
			{
				this.cardHandCard = cardHandCard;
				this.performingPieceId = performingPieceId;
				this.actionCardReleaseAction = CardReleaseAction.PerformAction;
				actionCard.Transform.SetParent(grabParent, false);
				actionCard.Transform.localPosition = Vector3.zero;
				actionCard.Transform.localRotation = Quaternion.identity;
				actionCard.Transform.localScale = Vector3.one;
				actionCard.GrabbableActionCard.isInPutBackRange = ConstantlyFalse;
				actionCard.GrabbableActionCard.isInSellRange = ConstantlyFalse;
				actionCard.GrabbableActionCard.isInTradeRange = ConstantlyFalse;
				actionCard.GrabbableActionCard.isTrashable = null;
				actionCard.GrabbableActionCard.isInTrashRange = ConstantlyFalse;
				actionCard.GrabbableActionCard.cardInHand = null;
				actionCard.OnActionCardGrab(performingPieceId, actionCard.GetAbility(), OnActionCardReleased);
				actionCard.Grabbable.CallOnGrabStatusChanged(GetHand(Prototyping.HandType.Mouse), true);
				actionCard.GrabbableActionCard.EnableInteractionIndication();
				// This is a failsafe for when the card was added when we weren't our turn, and became our turn while the card is still in hand.
				cardController.EnsureCurrentUserActionIsUseCardIfPossible();
			}

			#region IState implementation

			public void MouseDown(NonVRCardHandCard cardHandCard, GameObject cardSlot)
			{
				throw new InvalidOperationException();
			}

			/// <summary>
			/// Ends the grab as the mouse hand; how the drop ends is decided in
			/// OnActionCardReleased from the release action set by the latest Tick.
			/// </summary>
			public void MouseUp()
			{
				actionCard.Grabbable.CallOnGrabStatusChanged(GetHand(Prototyping.HandType.Mouse), false);
			}

			public bool Cancel()
			{
				// The action is set before the grab ends so the release takes the return-to-hand
				// branch instead of playing the ability.
				actionCardReleaseAction = CardReleaseAction.CancelAction;
				actionCard.Grabbable.CallOnGrabStatusChanged(GetHand(Prototyping.HandType.Mouse), false);
				return true;
			}

			/// <summary>
			/// Each frame with a placement keeps PerformAction and moves the card through
			/// grabParent. Losing the placement marks a HUD return and ends the grab at once.
			/// </summary>
			public void Tick()
			{
				ActionSelect actionSelect = cardController.ActionSelect;
				if (actionSelect != null) { cardController.EnsureCurrentUserActionIsUseCardIfPossible(); }
				if (actionSelect != null && cardController.CanPlayCardsRightNow() && cardController.TryFindBoardPlacementForCard(actionSelect, NonVrInput.MousePosition, out Vector3 position, out Vector3 eulerAngles))
				{
					actionCardReleaseAction = CardReleaseAction.PerformAction;
					grabParent.position = position;
					grabParent.eulerAngles = eulerAngles;
					actionCard.Grabbable.CallOnGrabMove(GetHand(Prototyping.HandType.Mouse), grabParent);
				}
				else
				{
					actionCardReleaseAction = CardReleaseAction.TransitionToHudCardState;
					actionCard.Grabbable.CallOnGrabStatusChanged(GetHand(Prototyping.HandType.Mouse), false);
				}
			}

			#endregion

			#region ActionCard events

			private void OnActionCardReleased(GrabbableActionableCardBase.DropCardInfo dropInfo)
			{
				// A drop is valid only if the controller accepts it, the card reports a valid
				// drop, the action card is not replenishing, and cards can be played now.
				bool isValid = cardController.IsUseCardValid(dropInfo) && dropInfo.validDrop && !actionCard.IsReplenishing && cardController.CanPlayCardsRightNow();
				// The HUD return is checked first, so it wins whatever the drop validity.
				if (actionCardReleaseAction == CardReleaseAction.TransitionToHudCardState)
				{
					cardController.transitionFromBoardCardToHudCardState.StartTransitioning(cardHandCard);
					cardController.SetState(cardController.transitionFromBoardCardToHudCardState);
				}
				else if (actionCardReleaseAction == CardReleaseAction.PerformAction & isValid)
				{
					// On a valid play the 3D card is hidden and the controller is idle before
					// UseAbility runs, so IsDraggingCard is already false for anything UseAbility
					// triggers.
					actionCard.Show(false);
					cardController.CurrentUserAction = UserActionType.TakeAction;
					cardController.idleState.StartIdling();
					cardController.SetState(cardController.idleState);
					DataKeys.AbilityKey ability = actionCard.GetAbility();
					cardController.UseAbility(ability, performingPieceId, dropInfo.targetTile, dropInfo.toInteractFrom.min);
				}
				else
				{
					// Cancelled or invalid drops tween the 3D card back to the hand slot.
					cardController.transitionFromBoardCardToIdleState.StartTransitioning(cardHandCard, cardController.DraggedCardSlotTransform);
					cardController.SetState(cardController.transitionFromBoardCardToIdleState);
				}
			}

			public void ClearInteractionIndicators()
			{
				cardController.ActionSelect?.ClearOutline(ActionSelect.OutlineType.All);
			}

			#endregion
		}

		/// <summary>
		/// Tweens the hand card from its place in the hand to a point that tracks the cursor, then
		/// hands it to the HUD drag state.
		/// </summary>
		private class TransitionFromHandCardToHudCardState : IState
		{
			private readonly GrabbableCardController cardController;
			private readonly NonVRCardHandSettings cardHandSettings;

			private NonVRCardHandCard cardHandCard;

			public TransitionFromHandCardToHudCardState(GrabbableCardController cardController, NonVRCardHandSettings cardHandSettings)
			{
				this.cardController = cardController;
				this.cardHandSettings = cardHandSettings;
			}

			public void StartTransitioning(NonVRCardHandCard cardHandCard)
			{
				this.cardHandCard = cardHandCard;
				GameObject cardGameObject = cardHandCard.gameObject;
				RectTransform cardTransform = (RectTransform) cardGameObject.transform;
				// The start pose is captured in setOnStart instead of here, so it reflects the
				// transform when the tween actually begins.
				Vector3 fromPosition = Vector3.zero;
				Quaternion fromRotation = Quaternion.identity;
				Vector3 fromScale = Vector3.one;
				Quaternion toRotation = Quaternion.identity;
				Vector3 toScale = Vector3.one;
				LeanTweenUtils.EasingFunction01 easePosition = GetEasingFunction01(cardHandSettings.transitionFromHandToHudPositionTweenType);
				LeanTweenUtils.EasingFunction01 easeRotation = GetEasingFunction01(cardHandSettings.transitionFromHandToHudRotationTweenType);
				LeanTweenUtils.EasingFunction01 easeScale = GetEasingFunction01(cardHandSettings.transitionFromHandToHudScaleTweenType);

				cardController.EnsureCurrentUserActionIsUseCardIfPossible();
				LeanTween.value(cardGameObject, 0.0f, 1.0f, cardHandSettings.transitionFromHandToHudDuration).setOnStart(() =>
				{
					MotherbrainAudio.OnCardGrabbed(NonVRCameraAudio.Transform);
					fromPosition = cardTransform.position;
					fromRotation = cardTransform.rotation;
					fromScale = cardTransform.localScale;
				}).setOnUpdate((float t) =>
				{
					cardTransform.localScale = Vector3.LerpUnclamped(fromScale, toScale, easeScale.Invoke(t));
					// The target is recomputed on each update so it follows the moving mouse; half
					// the rect height along the card's local down axis is added, for example
					// (0,-150,0) for a rect 300 high at unit scale.
					Vector3 pivotOffset = cardTransform.TransformVector(new Vector3(0.0f, cardTransform.rect.height * -0.5f, 0.0f));
					Vector3 toPosition = NonVrInput.MousePosition + pivotOffset;
					Vector3 position = Vector3.LerpUnclamped(fromPosition, toPosition, easePosition.Invoke(t));
					Quaternion rotation = Quaternion.SlerpUnclamped(fromRotation, toRotation, easeRotation.Invoke(t));
					cardTransform.SetPositionAndRotation(position, rotation);
				}).setOnComplete(OnAnimationComplete);
			}

			/// <summary>
			/// Entered only through the tween's completion callback.
			/// </summary>
			private void OnAnimationComplete()
			{
				cardController.hudCardDragState.StartDragging(cardHandCard);
				cardController.SetState(cardController.hudCardDragState);
			}

			#region IState implementation

			public void MouseDown(NonVRCardHandCard cardHandCard, GameObject cardSlot)
			{
				throw new InvalidOperationException();
			}

			public void MouseUp()
			{
				Cancel();
			}

			public bool Cancel()
			{
				// Stops the tween without running its completion, so the HUD drag state is never
				// entered after a cancel.
				LeanTween.cancel(cardHandCard.gameObject, false);
				cardController.transitionFromHudCardToIdleState.StartTransitioning(cardHandCard, cardController.DraggedCardSlotTransform);
				cardController.SetState(cardController.transitionFromHudCardToIdleState);
				return true;
			}

			public void Tick()
			{
				// This is a failsafe for when the card was added when we weren't our turn, and became our turn while the card is still in hand.
				cardController.EnsureCurrentUserActionIsUseCardIfPossible();
			}

			public void ClearInteractionIndicators()
			{
				cardController.ActionSelect?.ClearOutline(ActionSelect.OutlineType.All);
			}

			#endregion
		}

		/// <summary>
		/// Tweens the card back into the hand; it ignores pointer input and refuses Cancel, so the
		/// return always finishes into idle.
		/// </summary>
		private class TransitionFromHudCardToIdleState : IState
		{
			private readonly GrabbableCardController cardController;
			private readonly NonVRCardHandView cardHandView;
			private readonly NonVRCardHandSettings cardHandSettings;

			public TransitionFromHudCardToIdleState(GrabbableCardController cardController, NonVRCardHandView cardHandView, NonVRCardHandSettings cardHandSettings)
			{
				this.cardController = cardController;
				this.cardHandView = cardHandView;
				this.cardHandSettings = cardHandSettings;
			}

			public void StartTransitioning(NonVRCardHandCard cardHandCard, RectTransform cardSlotTransform)
			{
				GameObject cardGameObject = cardHandCard.gameObject;
				RectTransform cardTransform = (RectTransform) cardGameObject.transform;
				// The index is taken now and compared when the tween starts, to choose between the
				// raised hover pose and the resting slot pose.
				int cardIndex = cardHandView.GetCardIndex(cardHandCard);
				Vector3 fromPosition = Vector3.zero;
				Quaternion fromRotation = Quaternion.identity;
				Vector3 fromScale = Vector3.one;
				Vector3 toPosition = Vector3.zero;
				Quaternion toRotation = Quaternion.identity;
				Vector3 toScale = Vector3.one;
				LeanTweenUtils.EasingFunction01 easePosition = GetEasingFunction01(cardHandSettings.transitionFromHudToHandPositionTweenType);
				LeanTweenUtils.EasingFunction01 easeRotation = GetEasingFunction01(cardHandSettings.transitionFromHudToHandRotationTweenType);
				LeanTweenUtils.EasingFunction01 easeScale = GetEasingFunction01(cardHandSettings.transitionFromHudToHandScaleTweenType);

				cardController.EnsureCurrentUserActionIsMoveIfPossible();
				cardController.powderBar.HideDiscard(false);
				cardController.ActiveTradeCardSlot?.OnNoValidCardHeld();
				LeanTween.value(cardGameObject, 0.0f, 1.0f, cardHandSettings.transitionFromHudToHandDuration).setOnStart(() =>
				{
					MotherbrainAudio.OnCardPutBackInHand(NonVRCameraAudio.Transform);
					bool isCardStillOver = cardIndex == cardHandView.GetCardIndexAtPosition(NonVrInput.MousePosition);
					fromPosition = cardTransform.position;
					fromRotation = cardTransform.rotation;
					fromScale = cardTransform.localScale;
					// If the cursor is still over this card, the target is the raised hover pose:
					// slot centre with Y at cardRaiseDistance, no rotation, and cardRaiseScale on
					// x and y. Otherwise it is the slot's own pose, which keeps the hand in step
					// with the hover display.
					toPosition = isCardStillOver ? cardSlotTransform.TransformNormalizedPosition(0.5f, 0.5f).WithY(cardHandSettings.cardRaiseDistance) : cardSlotTransform.position;
					toRotation = isCardStillOver ? Quaternion.identity : cardSlotTransform.rotation;
					toScale = isCardStillOver ? new Vector3(cardHandSettings.cardRaiseScale, cardHandSettings.cardRaiseScale, 1.0f) : Vector3.one;
				}).setOnUpdate((float t) =>
				{
					Vector3 position = Vector3.LerpUnclamped(fromPosition, toPosition, easePosition.Invoke(t));
					Quaternion rotation = Quaternion.SlerpUnclamped(fromRotation, toRotation, easeRotation.Invoke(t));
					Vector3 scale = Vector3.LerpUnclamped(fromScale, toScale, easeScale.Invoke(t));
					cardTransform.SetPositionAndRotation(position, rotation);
					cardTransform.localScale = scale;
				}).setOnComplete(OnAnimationComplete);
			}

			/// <summary>
			/// Idle is entered only when the tween completes.
			/// </summary>
			private void OnAnimationComplete()
			{
				cardController.idleState.StartIdling();
				cardController.SetState(cardController.idleState);
			}

			#region IState implementation

			public void MouseDown(NonVRCardHandCard cardHandCard, GameObject cardSlot) { }

			public void MouseUp() { }

			public bool Cancel() { return false; }

			public void Tick()
			{
				// This is a failsafe for when the card was added when we weren't our turn, and became our turn while the card is still in hand.
				cardController.EnsureCurrentUserActionIsMoveIfPossible();
			}

			public void ClearInteractionIndicators() { }

			#endregion
		}

		/// <summary>
		/// Swaps the HUD card for the 3D action card and tweens that card toward grabParent, which
		/// Tick keeps moving.
		/// </summary>
		private class TransitionFromHudCardToBoardCardState : IState
		{
			private readonly GrabbableCardController cardController;
			private readonly NonVRCardHandSettings cardHandSettings;
			private readonly Transform grabParent;
			private readonly Card actionCard;

			private NonVRCardHandCard cardHandCard;

			public TransitionFromHudCardToBoardCardState(GrabbableCardController cardController, NonVRCardHandSettings cardHandSettings, Transform grabParent, Card actionCard)
			{
				this.cardController = cardController;
				this.cardHandSettings = cardHandSettings;
				this.grabParent = grabParent;
				this.actionCard = actionCard;
			}

			/// <summary>
			/// isCardInHud true starts from the HUD card's projected pose; false continues from the
			/// action card's current transform, as when coming back from a board-to-HUD tween.
			/// </summary>
			public void StartTransitioning(NonVRCardHandCard cardHandCard, bool isCardInHud)
			{
				this.cardHandCard = cardHandCard;
				Transform actionCardTransform = actionCard.Transform;
				Vector3 fromPosition = Vector3.zero;
				Quaternion fromRotation = Quaternion.identity;
				Vector3 fromScale = Vector3.one;
				Vector3 toScale = Vector3.one;
				LeanTweenUtils.EasingFunction01 easePosition = GetEasingFunction01(cardHandSettings.transitionFromHudToBoardPositionTweenType);
				LeanTweenUtils.EasingFunction01 easeRotation = GetEasingFunction01(cardHandSettings.transitionFromHudToBoardRotationTweenType);
				LeanTweenUtils.EasingFunction01 easeScale = GetEasingFunction01(cardHandSettings.transitionFromHudToBoardScaleTweenType);

				((NonVRGrabbableActionableCard) actionCard.GrabbableActionCard).SetActionSelect(cardController.ActionSelect);
				cardController.EnsureCurrentUserActionIsUseCardIfPossible();
				// The swap happens in setOnStart: the card UI is cloned onto the 3D card, the 3D
				// card is shown and the HUD card hidden, and the card is unparented and placed at
				// the start pose.
				LeanTween.value(actionCard.GameObject, 0.0f, 1.0f, cardHandSettings.transitionFromHudToBoardDuration).setOnStart(() =>
				{
					NonVRCard nonVRCard = cardHandCard.Card;
					if (isCardInHud)
					{
						GetCard2DWorldPlacement(nonVRCard, actionCard, out fromPosition, out fromRotation, out fromScale);
					}
					else
					{
						fromPosition = actionCardTransform.position;
						fromRotation = actionCardTransform.rotation;
						fromScale = actionCardTransform.localScale;
					}

					actionCard.CloneCardUIModel(nonVRCard.lastCardUiModel);
					actionCard.Show(true);
					cardHandCard.SetVisible(false);
					actionCardTransform.SetParent(null, false);
					actionCardTransform.localScale = fromScale;
					actionCardTransform.SetPositionAndRotation(fromPosition, fromRotation);
				}).setOnUpdate((float t) =>
				{
					// The target is read every update because Tick keeps moving grabParent with
					// the cursor.
					Vector3 toPosition = grabParent.position;
					Quaternion toRotation = grabParent.rotation;
					Vector3 position = Vector3.LerpUnclamped(fromPosition, toPosition, easePosition.Invoke(t));
					Quaternion rotation = Quaternion.SlerpUnclamped(fromRotation, toRotation, easeRotation.Invoke(t));
					Vector3 scale = Vector3.LerpUnclamped(fromScale, toScale, easeScale.Invoke(t));
					actionCardTransform.localScale = scale;
					actionCardTransform.SetPositionAndRotation(position, rotation);
				}).setOnComplete(OnAnimationComplete);
			}

			private void OnAnimationComplete()
			{
				// Without an active or override piece the move is abandoned; otherwise the piece's
				// network ID becomes the performing piece for the board drag.
				Piece currentPiece = cardController.GetActiveOrOverridePieceForPlayer(PlayerHub.MyPlayerID);
				if (currentPiece == null)
				{
					Cancel();
				}
				else
				{
					cardController.boardCardDragState.StartDragging(cardHandCard, currentPiece.networkID);
					cardController.SetState(cardController.boardCardDragState);
				}
			}

			#region IState implementation

			public void MouseDown(NonVRCardHandCard cardHandCard, GameObject cardSlot)
			{
				throw new InvalidOperationException();
			}

			public void MouseUp()
			{
				Cancel();
			}

			public bool Cancel()
			{
				// Stops the tween without completion, so the board drag never starts after a
				// cancel.
				LeanTween.cancel(actionCard.GameObject, false);
				cardController.transitionFromBoardCardToIdleState.StartTransitioning(cardHandCard, cardController.DraggedCardSlotTransform);
				cardController.SetState(cardController.transitionFromBoardCardToIdleState);
				return true;
			}

			public void Tick()
			{
				ActionSelect actionSelect = cardController.ActionSelect;
				if (actionSelect != null) { cardController.EnsureCurrentUserActionIsUseCardIfPossible(); }
				// Losing the placement mid-tween stops it and turns back toward the HUD from
				// wherever the card is.
				if (actionSelect != null && cardController.TryFindBoardPlacementForCard(actionSelect, NonVrInput.MousePosition, out Vector3 position, out Vector3 eulerAngles))
				{
					grabParent.position = position;
					grabParent.eulerAngles = eulerAngles;
				}
				else
				{
					LeanTween.cancel(actionCard.GameObject, false);
					cardController.transitionFromBoardCardToHudCardState.StartTransitioning(cardHandCard);
					cardController.SetState(cardController.transitionFromBoardCardToHudCardState);
				}
			}

			public void ClearInteractionIndicators()
			{
				cardController.ActionSelect?.ClearOutline(ActionSelect.OutlineType.All);
			}

			#endregion
		}

		/// <summary>
		/// Tweens the 3D card from the board back to the cursor at near-plane depth, then restores
		/// the HUD card there.
		/// </summary>
		private class TransitionFromBoardCardToHudCardState : IState
		{
			private readonly GrabbableCardController cardController;
			private readonly NonVRCardHandSettings cardHandSettings;
			private readonly Transform grabParent;
			private readonly Card actionCard;

			private NonVRCardHandCard cardHandCard;
			/// <summary>
			/// Last cursor position sampled in Tick, used on completion to centre the HUD card; it
			/// stays zero if no Tick ran during the tween.
			/// </summary>
			private Vector3 mousePosition;

			public TransitionFromBoardCardToHudCardState(GrabbableCardController cardController, NonVRCardHandSettings cardHandSettings, Transform grabParent, Card actionCard)
			{
				this.cardController = cardController;
				this.cardHandSettings = cardHandSettings;
				this.grabParent = grabParent;
				this.actionCard = actionCard;
			}

			public void StartTransitioning(NonVRCardHandCard cardHandCard)
			{
				this.cardHandCard = cardHandCard;
				Transform actionCardTransform = actionCard.Transform;
				Camera sceneCamera = RG.ActiveCamera;
				Vector3 fromPosition = Vector3.zero;
				Quaternion fromRotation = Quaternion.identity;
				Vector3 fromScale = Vector3.one;
				Vector3 toScale = Vector3.one;
				LeanTweenUtils.EasingFunction01 easePosition = GetEasingFunction01(cardHandSettings.transitionFromBoardToHudPositionTweenType);
				LeanTweenUtils.EasingFunction01 easeRotation = GetEasingFunction01(cardHandSettings.transitionFromBoardToHudRotationTweenType);
				LeanTweenUtils.EasingFunction01 easeScale = GetEasingFunction01(cardHandSettings.transitionFromBoardToHudScaleTweenType);
				actionCard.GrabbableActionCard.DisableInteractionIndication();

				// This is a failsafe for when the card was added when we weren't our turn, and became our turn while the card is still in hand.
				cardController.EnsureCurrentUserActionIsUseCardIfPossible();
				float transitionDuration = cardHandSettings.transitionFromBoardToHudDuration;
				LeanTween.value(actionCard.GameObject, 0.0f, 1.0f, transitionDuration).setOnStart(() =>
				{
					// Same width-matching scale as GetCard2DWorldPlacement, so the 3D card ends at
					// the HUD card's on-screen size.
					float scaleFactor = actionCard.GameObject.GetComponent<BoxCollider>().size.x / cardHandCard.Card.Transform.rect.width * Card2DTo3DScaleFudgeFactor;
					// Keeping the world pose while unparenting starts the tween from where the
					// card is on the board.
					actionCardTransform.SetParent(null, true);
					fromPosition = actionCardTransform.position;
					fromRotation = actionCardTransform.rotation;
					fromScale = actionCardTransform.localScale;
					toScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
				}).setOnUpdate((float t) =>
				{
					// Hides the 3D card while the camera moves faster than 1 unit per second, that
					// is a squared speed above 1.
					if (RG.ActiveCamera.velocity.sqrMagnitude > 1.0f) { actionCard.Show(false); }
					// The target is recomputed each update from the current cursor and camera, so
					// it keeps up with both.
					Vector3 toScreenPosition = sceneCamera.ScreenToWorldPoint(NonVrInput.MousePosition.WithZ(sceneCamera.nearClipPlane + Card2DTo3DNearClipDistance));
					Quaternion toScreenRotation = sceneCamera.transform.rotation;
					Vector3 position =  Vector3.LerpUnclamped(fromPosition, toScreenPosition, easePosition.Invoke(t));
					Quaternion rotation = Quaternion.SlerpUnclamped(fromRotation, toScreenRotation, easeRotation.Invoke(t));
					Vector3 scale = Vector3.LerpUnclamped(fromScale, toScale, easeScale.Invoke(t));
					actionCardTransform.localScale = scale;
					actionCardTransform.SetPositionAndRotation(position, rotation);
				}).setOnComplete(OnAnimationComplete);
			}

			private void OnAnimationComplete()
			{
				// Swaps back: the 3D card is hidden and the HUD card is shown under the cursor
				// before the HUD drag resumes.
				actionCard.Show(false);
				cardHandCard.SetVisible(true);
				cardHandCard.CenterAtPosition(mousePosition);
				cardController.hudCardDragState.StartDragging(cardHandCard);
				cardController.SetState(cardController.hudCardDragState);
			}

			#region IState implementation

			public void MouseDown(NonVRCardHandCard cardHandCard, GameObject cardSlot)
			{
				throw new InvalidOperationException();
			}

			public void MouseUp()
			{
				Cancel();
			}

			public bool Cancel()
			{
				LeanTween.cancel(actionCard.GameObject, false);
				cardController.transitionFromBoardCardToIdleState.StartTransitioning(cardHandCard, cardController.DraggedCardSlotTransform);
				cardController.SetState(cardController.transitionFromBoardCardToIdleState);
				return true;
			}

			public void Tick()
			{
				ActionSelect actionSelect = cardController.ActionSelect;
				// This is a failsafe for when the card was added when we weren't our turn, and became our turn while the card is still in hand.
				if (actionSelect != null) { cardController.EnsureCurrentUserActionIsUseCardIfPossible(); }
				mousePosition = NonVrInput.MousePosition;
				bool cardCanBeGrabbed = cardHandCard.Card.CardInteraction.isGrabbable;
				// If a placement is found again during the tween, it turns back toward the board
				// from the card's current transform.
				if (actionSelect != null && cardCanBeGrabbed && cardController.CanPlayCardsRightNow() && cardController.TryFindBoardPlacementForCard(actionSelect, mousePosition, out Vector3 position, out Vector3 eulerAngles))
				{
					grabParent.position = position;
					grabParent.eulerAngles = eulerAngles;
					LeanTween.cancel(actionCard.GameObject, false);
					cardController.transitionFromHudCardToBoardCardState.StartTransitioning(cardHandCard, false);
					cardController.SetState(cardController.transitionFromHudCardToBoardCardState);
				}
			}

			public void ClearInteractionIndicators()
			{
				cardController.ActionSelect?.ClearOutline(ActionSelect.OutlineType.All);
			}

			#endregion
		}

		/// <summary>
		/// Tweens the 3D card from the board into its hand slot, then restores the HUD card there;
		/// it ignores input and refuses Cancel.
		/// </summary>
		private class TransitionFromBoardCardToIdleState : IState
		{
			private readonly GrabbableCardController cardController;
			private readonly NonVRCardHandSettings cardHandSettings;
			private readonly Card actionCard;

			private NonVRCardHandCard cardHandCard;
			private RectTransform cardSlotTransform;

			public TransitionFromBoardCardToIdleState(GrabbableCardController cardController, NonVRCardHandSettings cardHandSettings, Card actionCard)
			{
				this.cardController = cardController;
				this.cardHandSettings = cardHandSettings;
				this.actionCard = actionCard;
			}

			public void StartTransitioning(NonVRCardHandCard cardHandCard, RectTransform cardSlotTransform)
			{
				this.cardHandCard = cardHandCard;
				this.cardSlotTransform = cardSlotTransform;
				Transform actionCardTransform = actionCard.Transform;
				Camera sceneCamera = RG.ActiveCamera;
				Vector3 fromPosition = Vector3.zero;
				Quaternion fromRotation = Quaternion.identity;
				Vector3 fromScale = Vector3.one;
				Vector3 toScreenPosition = Vector3.zero;
				Quaternion toScreenRotation = Quaternion.identity;
				Vector3 toScale = Vector3.one;
				LeanTweenUtils.EasingFunction01 easePosition = GetEasingFunction01(cardHandSettings.transitionFromBoardToHandPositionTweenType);
				LeanTweenUtils.EasingFunction01 easeRotation = GetEasingFunction01(cardHandSettings.transitionFromBoardToHandRotationTweenType);
				LeanTweenUtils.EasingFunction01 easeScale = GetEasingFunction01(cardHandSettings.transitionFromBoardToHandScaleTweenType);
				actionCard.GrabbableActionCard.DisableInteractionIndication();

				cardController.powderBar.HideDiscard(false);
				cardController.ActiveTradeCardSlot?.OnNoValidCardHeld();
				// This is a failsafe for when the card was added when we weren't our turn, and became our turn while the card is still in hand.
				cardController.EnsureCurrentUserActionIsMoveIfPossible();
				float transitionDuration = cardHandSettings.transitionFromBoardToHandDuration;
				LeanTween.value(actionCard.GameObject, 0.0f, 1.0f, transitionDuration).setOnStart(() =>
				{
					MotherbrainAudio.OnCardPutBackInHand(NonVRCameraAudio.Transform);
					float scaleFactor = actionCard.GameObject.GetComponent<BoxCollider>().size.x / cardHandCard.Card.Transform.rect.width * Card2DTo3DScaleFudgeFactor;
					actionCardTransform.SetParent(null, true);
					fromPosition = actionCardTransform.position;
					fromRotation = actionCardTransform.rotation;
					fromScale = actionCardTransform.localScale;
					// The target is kept as a screen point with near-plane depth and converted on
					// each update, so the tween follows camera motion.
					toScreenPosition = cardSlotTransform.TransformNormalizedPosition(0.5f, 0.5f).WithZ(sceneCamera.nearClipPlane + Card2DTo3DNearClipDistance);
					toScreenRotation = cardSlotTransform.rotation;
					// The slot's local scale multiplied by the width-matching factor, so the 3D
					// card lands at the slot's on-screen size.
					toScale = cardSlotTransform.localScale * scaleFactor;
				}).setOnUpdate((float t) =>
				{
					Vector3 toPosition = sceneCamera.ScreenToWorldPoint(toScreenPosition);
					// The camera rotation composed with the slot rotation, so the card lines up
					// with the slot as seen on screen.
					Quaternion toRotation = sceneCamera.transform.rotation * toScreenRotation;
					Vector3 position = Vector3.LerpUnclamped(fromPosition, toPosition, easePosition.Invoke(t));
					Quaternion rotation = Quaternion.SlerpUnclamped(fromRotation, toRotation, easeRotation.Invoke(t));
					Vector3 scale = Vector3.LerpUnclamped(fromScale, toScale, easeScale.Invoke(t));
					actionCardTransform.localScale = scale;
					actionCardTransform.SetPositionAndRotation(position, rotation);
				}).setOnComplete(OnAnimationComplete);
			}

			private void OnAnimationComplete()
			{
				actionCard.Show(false);
				cardHandCard.SetVisible(true);
				// The HUD card takes the slot's transform through SetFrom before idle resumes.
				cardHandCard.transform.SetFrom(cardSlotTransform);
				cardController.idleState.StartIdling();
				cardController.SetState(cardController.idleState);
			}

			#region IState implementation

			public void MouseDown(NonVRCardHandCard cardHandCard, GameObject cardSlot) { }

			public void MouseUp() { }

			public bool Cancel() { return false; }

			public void Tick()
			{
				// This is a failsafe for when the card was added when we weren't our turn, and became our turn while the card is still in hand.
				cardController.EnsureCurrentUserActionIsMoveIfPossible();
			}

			public void ClearInteractionIndicators()
			{
				// Also turns off the 3D card's indication, since this state still shows that card.
				actionCard.GrabbableActionCard.DisableInteractionIndication();
				cardController.ActionSelect?.ClearOutline(ActionSelect.OutlineType.All);
			}

			#endregion
		}
	}
}
