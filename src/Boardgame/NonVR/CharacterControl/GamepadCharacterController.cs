/*
 * Lets a gamepad move the current turn's hero piece: lift it, carry it along with the hovered
 * tile, then drop it onto a tile for a move or action, or send it back to where it started.
 * Activation subscribes handlers for submit and cancel input, hover changes, turn and action
 * events, and a per-tick prompt update; deactivation removes them and cancels any grab. The shared
 * heroPieceState runs None, AnimatesGrab, PieceIsGrabbed and AnimatesMove, then AnimatesDrop and
 * back to None, and most handlers check it before acting. Each animation is a LeanTween value
 * tween from 0 to 1 that moves one shared grabAnchor and hands it to
 * inputSettings.UpdateGrabbedPieceTransform. pieceAnimationId tracks the running tween so that a
 * new one can cancel it, and currentHoverData holds the tile that drops, checks and releases use.
 */
using System;
using System.Collections.Generic;
using static Boardgame.Board.TileSet;
using Boardgame.Data;
using Boardgame.NonVR.BoardPiece;
using Boardgame.NonVR.CameraControl;
using Boardgame.NonVR.Cursor;
using Boardgame.Ui;
using UnityEngine;

namespace Boardgame.NonVR.CharacterControl
{
	/**
	 * Character is controlled by a gamepad
	 */
	[Serializable]
	public class GamepadCharacterController : BaseCharacterController
	{
        /// <summary>
        /// Minimum real time in seconds between two handled submit presses; OnSubmitInput ignores a
        /// press that comes less than this long after the last handled one.
        /// </summary>
        const float PauseTimeBetweenSubmits = 1f;

        /// <summary>
        /// Lift added to a held piece: pickup raises the piece one unit on Y, and cursor-following
        /// moves aim at the hovered tile's position plus this offset.
        /// </summary>
        public static readonly Vector3 PickedUpPieceOffset = Vector3.up;

        /// <summary>
        /// Target of the last cursor-follow move. When the newly hovered tile holds a blocking
        /// action, the piece snaps back to this position instead of moving over that tile.
        /// </summary>
        Vector3 animatePieceMovementToPosition;
        /// <summary>
        /// Tile used for drop targets, submit validity and release; only SetCurrentHoverData writes
        /// it.
        /// </summary>
        TileHoverData currentHoverData;

        /// <summary>
        /// Last target type worked out by CheckHoverGlyphs and broadcast through
        /// InvokeGamepadPieceTargetChanged.
        /// </summary>
        GamepadPieceTargetType currentTargetType = GamepadPieceTargetType.Invalid;

        DesktopInputSettings inputSettings;

        CursorControlSystem cursorControl;
        NonVrSettings nonVrSettings;
        PieceAndTurnController pieceAndTurnController;

        // Current grab anchor position
        Transform grabAnchor;
        
        /// <summary>
        /// State machine for the held piece. None means not held and no piece tween running; the
        /// animating states block new grabs and submits.
        /// </summary>
        PieceControlState heroPieceState = PieceControlState.None;
        /// <summary>
        /// Id of the running LeanTween for the piece, or -1 when none runs; CancelPieceAnimation
        /// depends on this sentinel.
        /// </summary>
        int pieceAnimationId = -1;

        // Current piece for the character
        NonVrGrabbableMiniature thisTurnLocalMiniatureCache;
        /// <summary>
        /// Grabbable component of the same piece as thisTurnLocalMiniatureCache. It is refreshed
        /// together with that cache and read only through ThisTurnGrabbable, which gates it on the
        /// miniature.
        /// </summary>
        Prototyping.Grabbable thisTurnGrabbableCache;

        /// <summary>
        /// Last value applied by UpdateCursorPrompt. It starts true, so the first
        /// UpdateCursorPrompt(false) really toggles the prompts.
        /// </summary>
        bool isCursorPromptEnabled = true;
        /// <summary>
        /// While true, hover updates are pinned to pausePieceCurrentTile and new cursor-follow
        /// moves are ignored. A delayed call clears it, or an idle stick does so sooner.
        /// </summary>
        bool pausePieceMovement = false;
        /// <summary>
        /// Tile holding the blocking action on which the piece paused.
        /// </summary>
        IntPoint2D pausePieceCurrentTile;

        /// <summary>
        /// Actions that make a carried piece stop and face the tile instead of moving over it;
        /// SnapAndPickUp also uses them to land on the action's move-to tile.
        /// </summary>
        readonly HashSet<ActionType> movementBlockActions = new() {
            ActionType.Attack,
            ActionType.Enemy,
            ActionType.Revive,
            ActionType.AttackBack,
            ActionType.Interact,
        };

        DesktopCameraBehaviorSystem cameraBehaviorSystem;
        CameraControlSettings cameraControlSettings;

        /// <summary>
        /// realtimeSinceStartup of the last submit that passed the pause check. Starting at 0 means
        /// presses within the first second after startup are ignored.
        /// </summary>
        float lastSubmitInputTime = 0f;

        /// <summary>
        /// Piece currently held. TryToGrabPiece sets it and ReleaseGrabbedCharacter clears it, and
        /// it can still point to an older piece after the turn moves on.
        /// </summary>
        NonVrGrabbableMiniature grabbedPiece;

        #region Constructor
        /// <summary>
        /// Does no setup of its own; references are taken in Initialize.
        /// </summary>
        public GamepadCharacterController(CharacterControlType characterControlType, GameContext gameContext)
            : base(characterControlType, gameContext)
        {
        }
        #endregion

        #region Properties

        /// <summary>
        /// Shared action record. Grab stores the start position and rotation here for cancel, and
        /// SetupTileHover stores actionTile here.
        /// </summary>
        CharacterAction CharacterAction => settings.characterAction;
        
		/// <summary>
		/// Current turn's miniature, or null when it is not the local player's turn or no current
		/// piece exists.
		/// </summary>
		NonVrGrabbableMiniature ThisTurnLocalMiniature
		{
			get
			{
				// Clears the cache whenever the turn is not ours, so callers get null and skip
				// their work.
				if (!pieceAndTurnController.IsMyTurn() || pieceAndTurnController.CurrentPiece == null)
				{
					thisTurnLocalMiniatureCache = null;
				}
				else if (thisTurnLocalMiniatureCache == null || thisTurnLocalMiniatureCache.MyPiece.networkID != pieceAndTurnController.CurrentPiece.networkID)
				{
					// Update the cache
					thisTurnLocalMiniatureCache = pieceAndTurnController.CurrentPiece.GameObject.GetComponent<NonVrGrabbableMiniature>();
					// Components are looked up only when the current piece's networkID differs
					// from the cached one. Switching from piece 3 to piece 4 refreshes both
					// caches, and later reads within piece 4's turn reuse them.
					thisTurnGrabbableCache = pieceAndTurnController.CurrentPiece.GameObject.GetComponent<Prototyping.Grabbable>();
				}

				return thisTurnLocalMiniatureCache;
			}
		}

        /// <summary>
        /// Yields null whenever the miniature is null, even if the grabbable cache still holds an
        /// older component.
        /// </summary>
        Prototyping.Grabbable ThisTurnGrabbable => ThisTurnLocalMiniature == null ? null : thisTurnGrabbableCache;

        /// <summary>
        /// True for AnimatesGrab, AnimatesDrop and AnimatesMove; false for None and PieceIsGrabbed.
        /// </summary>
        bool HeroPieceIsAnimating => HeroPieceAnimatesGrabOrDrop || heroPieceState == PieceControlState.AnimatesMove;
        bool HeroPieceAnimatesGrabOrDrop => heroPieceState == PieceControlState.AnimatesGrab || heroPieceState == PieceControlState.AnimatesDrop;

        #endregion

        /// <summary>
        /// Board tile under the current miniature's world position, or IntPoint2D.Invalid without a
        /// miniature.
        /// </summary>
        IntPoint2D GetThisTurnHeroTile()
        {
            if (ThisTurnLocalMiniature == null)
            {
                return IntPoint2D.Invalid;
            }

            return gameContext.boardModel.GetTileCoordinatesAtLocalPos(ThisTurnLocalMiniature.transform.position);
        }

        /// <summary>
        /// Caches the subsystems used by the handlers before base.Initialize runs.
        /// </summary>
        protected override void Initialize()
        {
            cameraControlSettings = gameContext.nonVr.settings.cameraControlSettings;
            nonVrSettings = gameContext.nonVr.settings;
            inputSettings = gameContext.nonVr.settings.desktopInputSettings;
            cursorControl = gameContext.nonVr.cursorControlSystem;
            pieceAndTurnController = gameContext.pieceAndTurnController;

            cameraBehaviorSystem = gameContext.nonVr.cameraBehaviour;

            // A single anchor transform is reused by every tween; the grabbed piece follows it
            // through UpdateGrabbedPieceTransform.
            grabAnchor = new GameObject("[GamepadCharacterController] - grab anchor").transform;
            // The anchor persists across scene loads, so tweens can keep writing to it.
            MonoBehaviour.DontDestroyOnLoad(grabAnchor);

            base.Initialize();
        }

        #region Controller activation events

        /// <summary>
        /// Prepares prompts and target state first, then subscribes handlers, then catches up with
        /// a turn that is already running.
        /// </summary>
        protected override void ActivateController()
        {
            if (ThisTurnLocalMiniature != null)
            {
                cameraControlSettings.SetDissolveEffectPosition(ThisTurnLocalMiniature.transform.position);
            }
            // With isCursorPromptEnabled still true, this toggles to the pick-up prompt and hides
            // the cancel and floating prompts.
            UpdateCursorPrompt(false);
			NonVrInput.Instance.GameplayContext.InvokeGamepadPieceTargetChanged(GamepadPieceTargetType.Invalid);

            base.ActivateController();
            cursorControl.UpdateHoverdTile += OnUpdateHoveredTile;
            
            NonVrInput.Instance.InputSystem.Interactions.submitMove.performed += OnSubmitInput;
            NonVrInput.Instance.InputSystem.Interactions.cancelInteraction.performed += OnCancelInput;

            NonVrInput.Instance.GameplayContext.GameplayContextChanged += OnGameplayContextChanged;
            PieceAndTurnController.OnNewTurn += OnNewTurn;
            PieceAndTurnController.OnActionEnded += OnActionEnded;
            PieceAndTurnController.OnTurnEnded += OnTurnEnded;
            Prototyping.RG.OnTickListener += OnTick;
            NonVrInput.Instance.InputSystem.GameplayCommon.moveTileMarker.performed += OnCancelPieceMovementPause;

            // If input is possible right now, rebuild the action select for the hero's tile and
            // refresh the move and NPC outlines.
            if (CanSubmitInput())
            {
                ThisTurnLocalMiniature.ResetActionSelect();

                var tile = GetThisTurnHeroTile();
                ThisTurnLocalMiniature.GetOrCreateActionSelect(tile);
                tileHighlightController.UpdatePlayerMoveOutline(ThisTurnLocalMiniature.MyPiece);
                tileHighlightController.UpdateNPCInteractOutline();
            }

            // Replays the new-turn logic for the current piece, so auto-pickup and glyphs apply
            // without waiting for the next turn event.
            if (pieceAndTurnController.TurnsHasStarted)
            {
                OnNewTurn(pieceAndTurnController.CurrentPieceId);
            }
        }

        /// <summary>
        /// Mirrors ActivateController: unsubscribes the same handlers, returns any held piece and
        /// resets the camera and prompts.
        /// </summary>
        protected override void DeactivateController()
        {
			NonVrInput.Instance.GameplayContext.InvokeGamepadPieceTargetChanged(GamepadPieceTargetType.Invalid);
            // Resetting to None here keeps a drop in progress from blocking TryCancelGrabbedPiece
            // below, which then returns any still-held piece.
            heroPieceState = PieceControlState.None;

            cursorControl.UpdateHoverdTile -= OnUpdateHoveredTile;
            NonVrInput.Instance.InputSystem.Interactions.submitMove.performed -= OnSubmitInput;
            NonVrInput.Instance.InputSystem.Interactions.cancelInteraction.performed -= OnCancelInput;

            NonVrInput.Instance.GameplayContext.GameplayContextChanged -= OnGameplayContextChanged;
            PieceAndTurnController.OnNewTurn -= OnNewTurn;
            PieceAndTurnController.OnActionEnded -= OnActionEnded;
            PieceAndTurnController.OnTurnEnded -= OnTurnEnded;
            Prototyping.RG.OnTickListener -= OnTick;
			NonVrInput.Instance.InputSystem.GameplayCommon.moveTileMarker.performed -= OnCancelPieceMovementPause;

            // Stops a running grab or move tween before the cancel starts its own return tween.
            CancelPieceAnimation();

            TryCancelGrabbedPiece();
			SetHeroHoveredTile(IntPoint2D.Invalid);

            NonVrInput.Instance.SetCameraControlContext(CameraOrTileHighlightContext.Camera);

            // Setting true and then calling with false forces a refresh: the pick-up prompt shows
            // and the cancel and floating prompts hide.
            isCursorPromptEnabled = true;
            UpdateCursorPrompt(false);

            base.DeactivateController();
        }

        /// <summary>
        /// On return to the board, the highlight context matches the piece state: TileHighlight
        /// while held, Camera otherwise.
        /// </summary>
        private void OnGameplayContextChanged(GameplayContextType gameplayContext)
        {
            if (gameplayContext == GameplayContextType.Board)
            {
				var highlightContext = heroPieceState == PieceControlState.PieceIsGrabbed ? CameraOrTileHighlightContext.TileHighlight : CameraOrTileHighlightContext.Camera;
                NonVrInput.Instance.SetCameraControlContext(highlightContext);
            }
        }
        #endregion
        #region Pieces and turn event handlers
        /**
         * Note: This callback is triggered for both the grabbed piece, as well as the new hero piece
         */
        private void OnNewTurn(int pieceId)
        {
            // Forces the next UpdateCursorPrompt(false) from OnTick to refresh the prompts for the
            // new turn.
            isCursorPromptEnabled = true;

            // Drop the piece when grabbing the wrong piece
            if (IsGrabbingTheWrongPiece(pieceId))
            {
                // Sends the stale piece back to its start position before anything is grabbed for
                // the new piece.
                TryCancelGrabbedPiece();
            }

            // Only auto grab on hero piece
            if (pieceAndTurnController.IsMyPieceAndMyTurn(pieceId) && characterControl.IsPieceAutoPickupEnabled)
            {
                // Lifts the piece where it stands. Returning here skips CheckHoverGlyphs, because
                // the pickup completion calls it for the hero tile.
                TryToGrabPiece(null);
                return;
            }
            else // Opponent turn or piece auto-pickup is off
            {
				NonVrInput.Instance.SetCameraControlContext(CameraOrTileHighlightContext.Camera);
            }

            if (pieceAndTurnController.IsMyPieceAndMyTurn(pieceId))
            {
                // Builds the action select for the hero tile; since nothing is held, the target
                // type broadcast is Invalid.
                CheckHoverGlyphs(GetThisTurnHeroTile());
            }
        }

        /// <summary>
        /// A held piece goes back to its start and the hero's hover marker is cleared when the turn
        /// ends.
        /// </summary>
        private void OnTurnEnded()
        {
            TryCancelGrabbedPiece();
            SetHeroHoveredTile(IntPoint2D.Invalid);
        }

        private void OnActionEnded()
        {
            // This handles the case where we wait for another player that has fallen down to get back up again before our turn starts
            if (pieceAndTurnController.IsMyPieceAndMyTurn(pieceAndTurnController.CurrentPieceId))
            {
                OnNewTurn(pieceAndTurnController.CurrentPieceId);
            }
            else
            {
                // Not our piece's turn, so any piece still held is sent back.
                TryCancelGrabbedPiece();
            }
        }

		/// <summary>
		/// Runs every tick: the move prompt shows while the piece is held or following the cursor,
		/// and hides during camera animations; UpdateCursorPrompt only acts on a change.
		/// </summary>
		void OnTick()
		{
			var shouldShowMovePrompt = heroPieceState == PieceControlState.PieceIsGrabbed || heroPieceState == PieceControlState.AnimatesMove;
			shouldShowMovePrompt &= !cameraBehaviorSystem.IsCameraAnimating();

			UpdateCursorPrompt(shouldShowMovePrompt);
		}
		#endregion

        /// <summary>
        /// Returns true when a return to the start position was started or done at once, false when
        /// nothing was held or a drop was already under way.
        /// </summary>
        public override bool CancelDrag()
        {
            return TryCancelGrabbedPiece();
        }

        #region Input

        /// <summary>
        /// Debounces, checks that input is allowed and the hovered tile is valid, then drops a held
        /// piece or grabs an idle one. Other states do nothing, and CanSubmitInput already rejects
        /// them.
        /// </summary>
        private void OnSubmitInput()
        {
            if (!CheckPauseTimeBetweenSubmits())
            {
                return;
            }

            // The hovered tile must be in the move set even for a grab, because a grab may snap
            // the piece onto that tile.
            if (!CanSubmitInput() || !IsValidMoveOrActionForCurrentHover())
            {
                return;
            }

            hudView.ShowPickUpPrompt(false);

            // PieceIsGrabbed drops onto the hovered tile. None grabs, and the grab snaps to the
            // hovered tile when it differs from the hero's tile.
            switch (heroPieceState)
            {
                case PieceControlState.PieceIsGrabbed:
                    AnimateDropOnTileAndDoAction();
                    break;

                case PieceControlState.None:
                    TryToGrabPiece(inputSettings.CurrentTileHover);
                    break;
            }
            return;

            // The time is stored as soon as this check passes, even if later checks reject the
            // submit. Presses at 10.0, 10.5 and 11.0 seconds: the first and third pass, the second
            // is ignored.
            bool CheckPauseTimeBetweenSubmits()
            {
                var shouldHandleSubmit = Time.realtimeSinceStartup - lastSubmitInputTime >= PauseTimeBetweenSubmits;
                if (shouldHandleSubmit)
                {
                    lastSubmitInputTime = Time.realtimeSinceStartup;
                }
                return shouldHandleSubmit;
            }
        }

        /// <summary>
        /// Works as a toggle on our turn: if nothing could be cancelled (nothing held or already
        /// dropping), the piece is lifted in place instead.
        /// </summary>
        private void OnCancelInput()
        {
            if (pieceAndTurnController.IsMyTurn() && TryCancelGrabbedPiece() == false)
            {
                TryToGrabPiece(null);
            }
        }
        
        /**
         * A piece can be grabbed or dropped when it is your turn, the piece has a network id
         */
        bool CanSubmitInput()
        {
            // Treats a non-null settings.ThisTurnLocalTarget as a living character.
            bool IsCharacterAlive()
            {
                return settings.ThisTurnLocalTarget != null;
            }

            // Every condition must hold: controller enabled, no grab, drop or move animation, our
            // piece and turn, a target, a miniature and a still camera.
            return IsEnabled &&
				   !HeroPieceIsAnimating &&
				   pieceAndTurnController.IsMyPieceAndMyTurn(pieceAndTurnController.CurrentPieceId) &&
				   IsCharacterAlive() &&
				   ThisTurnLocalMiniature != null &&
                   !cameraBehaviorSystem.IsCameraAnimating();
        }
        #endregion

        /**
         * The target tile to reach on the board when we pick up the character or drop it off on a tile.
         * This will refer to which tile the character will stand on
         */
        bool IsValidMoveOrActionForCurrentHover() => IsValidMoveOrAction(currentHoverData.tile);

        /// <summary>
        /// False without a miniature or for an invalid tile; otherwise asks the board's move set
        /// for the current piece whether the tile is a move or an action.
        /// </summary>
        bool IsValidMoveOrAction(IntPoint2D moveToTile)
        {
            if (ThisTurnLocalMiniature == null)
            {
                return false;
            }

            var moveSet = gameContext.boardModel.GetMovesInRange(ThisTurnLocalMiniature.MyPiece);
            return moveToTile.IsValid && moveSet.IsValidMoveOrAction(moveToTile);
        }

        /// <summary>
        /// Only stick input near rest (squared magnitude at most 0.1, a length up to about 0.32)
        /// ends a pause early; larger input leaves the pause running.
        /// </summary>
        private void OnCancelPieceMovementPause(Vector2 input)
        {
            if (!pausePieceMovement || input.sqrMagnitude > 0.1f)
            {
                return;
            }

            pausePieceMovement = false;
        }

        /**
         * Update hovered tile
         */
		void OnUpdateHoveredTile(NonVRHoverData hoverData)
        {
			// Hover is ignored while disabled, during a grab or drop animation, without a
			// miniature, or when neither camera nor tile highlight controls input.
			if (!CanUpdateHoveredTile())
			{
				return;
			}

            // During a pause the cursor is pushed back onto the paused tile, and every new hover
            // is dropped until the pause ends.
            if (pausePieceMovement && pausePieceCurrentTile.IsValid)
            {
                if (inputSettings.CurrentTileHover.Data.tile != pausePieceCurrentTile)
                {
                    SetupTileHover(pausePieceCurrentTile);
                }

                return;
            }

			// In camera context only the hover data is recorded, and the piece itself does not
			// move.
			if (NonVrInput.CameraOrTileHighlightContext == CameraOrTileHighlightContext.Camera)
			{
                // Only update the tile if it is a valid move, otherwise the camera does not follow the character
				if (IsValidMoveOrAction(hoverData.Data.tile))
				{
                    // Teleport our cursor to the hero - technically we are just updating the hover data here as that's what's used by the cursor/hover system
                    SetCurrentHoverData(hoverData.Data);
				}
                else // Valid move was revoked, set our hover data to our character
                {
                    // An out-of-range hover falls back to the tile under the hero, so drops and
                    // checks stay on a legal tile.
                    SetCurrentHoverData(gameContext.boardModel.GetTileHoverData(ThisTurnLocalMiniature.transform.position));
                }
			}
			else // Using the cursor
			{
                // In tile-highlight context the piece follows the cursor only while held or
                // already following; an idle piece stays put.
                bool isPieceAttachedToCursor = heroPieceState == PieceControlState.PieceIsGrabbed || heroPieceState == PieceControlState.AnimatesMove;
                if (isPieceAttachedToCursor)
				{
					AnimatePieceAndApplyNewTileHover(hoverData);
				}
			}

			// AnimatesMove is allowed here, unlike grab and drop, so a new hover can retarget a
			// move in progress.
			bool CanUpdateHoveredTile()
			{
				return IsEnabled && !HeroPieceAnimatesGrabOrDrop && ThisTurnLocalMiniature != null && NonVrInput.CameraOrTileHighlightContext != CameraOrTileHighlightContext.None;
			}
		}

        /**
         * Sets the new hover - This ensures that we don't jump when grabbing the piece
         */
		void ApplyNewTileHover(TileHoverData hoverData)
		{
            // Also skips while a move tween runs; that tween's completion calls back here with its
            // own tile.
            if (ThisTurnLocalMiniature == null || HeroPieceIsAnimating)
            {
                // Don't update the hover tile if we are animating / dropping the character
                return;
            }

            // Stores the tile for later drops, moves the miniature's hover marker and recomputes
            // the target type, in that order.
            SetCurrentHoverData(hoverData);

            ThisTurnLocalMiniature.MoveHover(hoverData.tile);
			CheckHoverGlyphs(hoverData.tile);
		}

        /**
         * Check the hovered tile and get the move and action for it
         */
        void CheckHoverGlyphs(IntPoint2D hoverTile)
        {
            // Creates or fetches the action select for this tile; its move set provides both the
            // action type and the range check.
            var actionSelect = ThisTurnLocalMiniature.GetOrCreateActionSelect(hoverTile);
            
            // Resets to Invalid first, so every path below leaves a defined value before the
            // broadcast.
            currentTargetType = GamepadPieceTargetType.Invalid;

			var actionType = ActionType.Invalid;
			// Tiles without an action keep ActionType.Invalid, which the switch below maps to
			// ValidMove.
			if (actionSelect.MovesInRange.IsAction(hoverTile))
			{
				actionType = actionSelect.MovesInRange.GetAction(hoverTile).actionType;
			}

			// The range check reads the action select's own CurrentHoverTile, while the walkable
			// check reads the tile passed in.
			bool isInRange = actionSelect.MovesInRange.IsValidMoveOrAction(actionSelect.CurrentHoverTile);
            bool isWalkable = hoverTile.IsValid && gameContext.boardModel.IsWalkable(hoverTile);
            // Not held gives Invalid; held but out of range gives OutOfRange; in range and
            // walkable maps the action type; in range but not walkable stays Invalid. For example,
            // a held piece over a walkable in-range Attack tile gives Attack, and Enemy falls to
            // ValidMove.
            if (heroPieceState != PieceControlState.PieceIsGrabbed)
            {
                currentTargetType = GamepadPieceTargetType.Invalid;
            }
            else if (!isInRange)
            {
                currentTargetType = GamepadPieceTargetType.OutOfRange;
            }
            // Must not be obstructed to be in range...
            else if (isWalkable)
            {
                currentTargetType = actionType switch
                {
                    ActionType.Interact => GamepadPieceTargetType.Interact,
                    ActionType.Attack   => GamepadPieceTargetType.Attack,
                    ActionType.AttackBack => GamepadPieceTargetType.Backstab,
                    ActionType.Revive => GamepadPieceTargetType.Revive,
                    _ => GamepadPieceTargetType.ValidMove,
                };
            }

            // Broadcasts on every call, even when the type has not changed.
            NonVrInput.Instance.GameplayContext.InvokeGamepadPieceTargetChanged(currentTargetType);
        }

        #region Grabbing and dropping the piece

        /// <summary>
        /// A null argument lifts the piece in place; a hover tile that differs from the hero's tile
        /// and is a valid target makes the piece slide there first and then lift.
        /// </summary>
        void TryToGrabPiece(NonVRHoverData snapAndGrabFromTile)
        {
            // Grabbing needs a miniature, pickup allowed, no animation, an idle state and our
            // piece on our turn.
            bool CanGrabPiece()
            {
                return ThisTurnLocalMiniature != null && CanPickUpPiece && !HeroPieceIsAnimating && heroPieceState == PieceControlState.None &&
					   pieceAndTurnController.IsMyPieceAndMyTurn(pieceAndTurnController.CurrentPieceId);
            }

            // TryStartGrabbing runs only after CanGrabPiece passes; if it refuses, no state
            // changes.
            if (!CanGrabPiece() || !inputSettings.TryStartGrabbing(PieceGrabType.Gamepad, ThisTurnGrabbable))
            {
                return;
            }
            
            Log("Pickup piece");
            
            // Stored before any tween starts, because the tween callbacks cancel themselves when
            // grabbedPiece becomes null.
            grabbedPiece = ThisTurnLocalMiniature;

			NonVrInput.Instance.SetCameraControlContext(CameraOrTileHighlightContext.TileHighlight);

			// Set player state to grabbing the piece
			heroPieceState = PieceControlState.AnimatesGrab;
            // Start pose kept in CharacterAction so TryCancelGrabbedPiece can tween the piece back
            // to it.
            CharacterAction.startPos = grabbedPiece.transform.position;
            CharacterAction.startRot = grabbedPiece.transform.rotation;

            var heroTile = GetThisTurnHeroTile();
            if(snapAndGrabFromTile != null)
            {
				var currentTile = snapAndGrabFromTile.Data;
				// Snaps only onto a different tile that is a legal move or action; otherwise it
				// falls through and lifts in place.
				if (!(currentTile.tile.Equals(heroTile)) && IsValidMoveOrAction(snapAndGrabFromTile.Data.tile))
				{
					SnapAndPickUp(snapAndGrabFromTile);        
					return;
				}
			}

            // The hover is set to the hero's own tile before lifting, so the cursor starts under
            // the piece.
            SetupTileHover(heroTile);

            PickUpWhereItStands();
        }

        /**
         * Used when we pick up a piece while we are hovering a tile
         */
        void SetupTileHover(IntPoint2D tile)
        {
            // Moves the cursor system's hover and also records the tile as the action tile and the
            // hero's hover tile.
            cursorControl.SetupTileHover(tile);
            
			CharacterAction.actionTile = tile;
			SetHeroHoveredTile(tile);
        }

        void SetCurrentHoverData(TileHoverData data)
        {
            currentHoverData = data;
        }

		/*
		 * Cancel a grabbed piece
		 */
        bool TryCancelGrabbedPiece()
        {
            // False when a drop or return is already under way or nothing is held; OnCancelInput
            // reads false as nothing to cancel.
            if (heroPieceState == PieceControlState.AnimatesDrop || grabbedPiece == null)
            {
                return false;
            }

            // Stops any grab or move tween, so it cannot overwrite the anchor during the return.
            CancelPieceAnimation();
			heroPieceState = PieceControlState.AnimatesDrop;
			Log("CANCEL Pickup piece");

			NonVrInput.Instance.SetCameraControlContext(CameraOrTileHighlightContext.Camera);

            var grabbedPieceTransform = grabbedPiece.transform;
            var fromPosition = grabbedPieceTransform.position;
            var fromRotation = grabbedPieceTransform.rotation;
            var toPosition = CharacterAction.startPos;
            var toRotation = CharacterAction.startRot;

            // Decides between an animated return on our own turn and an instant return otherwise.
            var isMyPiece = pieceAndTurnController.IsMyPieceAndMyTurn(grabbedPiece.MyPiece.networkID);
            GetThisTurnActionSelect()?.ClearOutline(ActionSelect.OutlineType.HighlightedPieces);

            // Each frame moves the anchor from the current pose back to the saved start pose and
            // reasserts AnimatesDrop, so hover updates stay blocked.
            Action<float> onCancelUpdate = time =>
            {
                if (grabbedPieceTransform == null)
                {
                    CancelPieceAnimation();
                    return;
                }

                grabAnchor.position = Vector3.LerpUnclamped(fromPosition, toPosition, time);
                grabAnchor.rotation = Quaternion.LerpUnclamped(fromRotation, toRotation, time);

                inputSettings.UpdateGrabbedPieceTransform(grabAnchor);
                
                heroPieceState = PieceControlState.AnimatesDrop;
            };

            // On finish, outside the card context, the camera focus (in highlight context) and the
            // cursor move to the start tile, and the piece is released as cancelled.
            Action onCancelComplete = () =>
            {
				if (NonVrInput.Instance.GameplayContext.currentContext != GameplayContextType.Cards)
				{
                    if (NonVrInput.CameraOrTileHighlightContext == CameraOrTileHighlightContext.TileHighlight)
                    {
                        NonVRCameraHighlight.SetNewFocusPosition(toPosition);
                    }
                    cursorControl.SetupTileHover(gameContext.boardModel.GetTileCoordinatesAtLocalPos(toPosition));
                }
                ReleaseGrabbedCharacter(true);
            };

            if (isMyPiece)
            {
                // Eased tween over gamepadPieceCancelMoveAnimTime; its id lets a later
                // CancelPieceAnimation stop it.
                pieceAnimationId = LeanTween.value(0, 1, settings.gamepadPieceCancelMoveAnimTime).setOnUpdate(onCancelUpdate).setOnComplete(onCancelComplete).setEase(settings.gamepadPieceCancelMoveAnimType).id;
            }
            else
            {
                // We're not at our turn, but came from a shoved state - trigger the animation directly
                onCancelUpdate(1f);
                // The instant path jumps to the end pose with t = 1 and completes at once, with no
                // tween id stored.
                onCancelComplete();
            }

            // The cancel prompt is hidden as soon as the return starts.
            hudView.ShowCancelPrompt(false);
            return true;
        }

        /**
         * Check if a new piece is grabbed, by comparing the grabbed piece to the network (so it applies to both the local grabbed piece, as well as the hero piece)
         */
        bool IsGrabbingTheWrongPiece(int thisTurnPiece)
        {
            // Holding piece 5 when the turn passes to piece 7 gives true; holding nothing always
            // gives false.
            return grabbedPiece != null && grabbedPiece.MyPiece.networkID != thisTurnPiece;
        }

        #endregion

        #region Dropping the piece, snap to the tile, grabbing and animating the drop, release character

        /**
         * Picks up the piece and animates it down to the currently highlighted tile, triggers an action on the tile when action is available and be released
         */
        void AnimateDropOnTileAndDoAction()
        {
            Log("Animate dropping the piece");

            // Without a held piece there is nothing to animate, so the state is just reset through
            // a release.
            if (grabbedPiece == null)
            {
                LogError("Impossible state. Piece should be grabbed");
                ReleaseGrabbedCharacter(false);
                return;
            }
            var grabbedPieceTransform = grabbedPiece.transform;
            var fromPosition = grabbedPieceTransform.position;
            // The action select for the hovered tile gives CurrentMoveTo, the tile the piece lands
            // on, which for an action can differ from the hovered tile.
            var action = grabbedPiece.GetOrCreateActionSelect(currentHoverData.tile);
            var moveTo = action.CurrentMoveTo;

            // An empty valid move set would not trigger any action
            if (moveTo.IsValid == false || !gameContext.boardModel.TileExist(moveTo))
            {
                // Invalid or off-board targets release the piece at once without a drop tween.
                LogWarning($"Created action for tile {currentHoverData.tile} is not valid");
                ReleaseGrabbedCharacter(false);
                return;
            }

            var toPosition = gameContext.boardModel.GetLocalPosForTile(moveTo);

            // Set before the tween starts, so submits and hover updates are blocked right away.
            heroPieceState = PieceControlState.AnimatesDrop;
            // Only position is tweened and rotation is kept; on completion the release uses the
            // hover tile, not the start tile.
            pieceAnimationId = LeanTween.value(0, 1, settings.gamepadPieceDropOnTileAnimTime).setOnUpdate(time =>
            {
                if (grabbedPieceTransform == null)
                {
                    CancelPieceAnimation();
                    return;
                }

                grabAnchor.position = Vector3.LerpUnclamped(fromPosition, toPosition, time);

                inputSettings.UpdateGrabbedPieceTransform(grabAnchor);

                heroPieceState = PieceControlState.AnimatesDrop;
            }).setOnComplete(() => { ReleaseGrabbedCharacter(false); }).setEase(settings.gamepadPieceDropOnTileAnimType).id;
        }

        /**
         * When isCanceling is true, the cursor is moved to the character tile. Otherwise it is moved to the hover tile
         */
        void ReleaseGrabbedCharacter(bool isCanceling)
        {
            // Hero tile is read before grabbedPiece is cleared; release places the hover marker
            // and the camera from it.
            var actualHeroTile = GetThisTurnHeroTile();

            if (grabbedPiece != null)
            {
                Log("Release Grabbed Character - isCanceling: " + isCanceling);
                // A cancel marks the hero's real tile, while a drop marks the hovered tile the
                // piece was aimed at.
                var moveToTile = isCanceling ? actualHeroTile : currentHoverData.tile;

                grabbedPiece.UpdateHoverTile(moveToTile);
                // Ends the input system's grab, then clears and resets the action select so the
                // next turn of input rebuilds it.
                inputSettings.EndGrabbing();
                grabbedPiece.GetOrCreateActionSelect(actualHeroTile)?.UpdateHoverTile(IntPoint2D.Invalid);
                grabbedPiece.ResetActionSelect();
            }
            else
            {
                LogError("Character lost");
            }

            // Cleared in every case, so running tween callbacks that check grabbedPiece cancel
            // themselves.
            grabbedPiece = null;

            // When canceling, this will also update the action bar
            if (isCanceling)
            {
                ApplyNewTileHover(inputSettings.CurrentTileHover.Data);
            }
            else if (CharacterAction.markerType != TileMarkers.MarkerType.Attack)
            {
                // After a drop without an Attack marker, the user action returns to Move and the
                // cursor returns to the hero's tile.
                nonVrSettings.SetCurrentUserAction(UserActionType.Move);
                cursorControl.SetupTileHover(actualHeroTile);
            }

            // Back to idle only after the cleanup above, so nothing sees None while release work
            // is half done.
            heroPieceState = PieceControlState.None;

            // The piece stayed on the hovered tile, so input goes back to camera control.
            if (actualHeroTile == currentHoverData.tile)
            {
                // return the cursor focus to the character when it stays on the hovered tile
                NonVrInput.Instance.SetCameraControlContext(CameraOrTileHighlightContext.Camera);
            }
        }

        /// <summary>
        /// Lifts the current miniature by PickedUpPieceOffset. A given tile becomes the hover
        /// target after the lift; otherwise the hero's own tile does.
        /// </summary>
        void PickUpWhereItStands(NonVRHoverData interactableTile = null)
        {
            // Stops any tween still running, such as the snap tween that led here.
            CancelPieceAnimation();

            // Invalid means no interaction tile, which makes completion choose the hero's tile.
            var interactableTileData = new TileHoverData { tile = IntPoint2D.Invalid };
            if(interactableTile != null)
            {
                interactableTileData = interactableTile.Data;
            }

            var fromPosition = ThisTurnLocalMiniature.transform.position;
            var toPosition = fromPosition + PickedUpPieceOffset;

            // Hover data starts at the current position, so a drop before any cursor move targets
            // the piece's own tile.
            SetCurrentHoverData(gameContext.boardModel.GetTileHoverData(fromPosition));
            NonVRCameraHighlight.SetNewFocusPosition(toPosition);

            // Lifts straight up over gamepadPickupAnimTime with the piece's rotation kept; the
            // tween cancels itself once the grab is released.
            pieceAnimationId = LeanTween.value(0, 1, settings.gamepadPickupAnimTime).setOnUpdate(time => 
            {
                if (grabbedPiece == null)
                {
                    CancelPieceAnimation();
                    return;
                }
                
                grabAnchor.position = Vector3.LerpUnclamped(fromPosition, toPosition, time);
                grabAnchor.rotation = grabbedPiece.transform.rotation;

                inputSettings.UpdateGrabbedPieceTransform(grabAnchor);

                heroPieceState = PieceControlState.AnimatesGrab;
            }).setOnComplete(() =>
            {
                // The lift is done, so input moves to tile-highlight control and the piece counts
                // as held.
                NonVrInput.Instance.SetCameraControlContext(CameraOrTileHighlightContext.TileHighlight);

                var heroTile = GetThisTurnHeroTile();
                
                heroPieceState = PieceControlState.PieceIsGrabbed;
                // After a snap with an interaction, the hover stays on the interaction tile;
                // otherwise it goes to the hero's tile when that tile is valid.
                if (interactableTileData.tile.IsValid)
                {
                    SetCurrentHoverData(interactableTileData);
                    SetHeroHoveredTile(interactableTileData.tile);
                }
                else if (heroTile.IsValid)
                {
                    cursorControl.SetupTileHover(heroTile); // setup tile hover instead of only update hover tile to avoid visual failures after being killed while dragging
                    CheckHoverGlyphs(heroTile);
                }
            }).setEase(settings.gamepadPickupAnimType).id;

            // Set at once, not only in the first update, so checks before the next frame already
            // see an animation.
            heroPieceState = PieceControlState.AnimatesGrab;

            // Info panel is hidden while a piece is lifted.
            hudView.HideInfoPanel();
        }

        /// <summary>
        /// Slides the held piece to the hovered tile, or to the action's move-to tile for a
        /// blocking action, then chains into PickUpWhereItStands.
        /// </summary>
        void SnapAndPickUp(NonVRHoverData snapToTileData)
        {
            CancelPieceAnimation();

            // Needs a piece already marked as grabbed by TryToGrabPiece; without it nothing
            // animates.
            if (grabbedPiece == null)
            {
                LogError("Unhandled state");
                return;
            }

            var fromPosition = grabbedPiece.transform.position;
            var toPosition = snapToTileData.Position;
            // Camera focus jumps to the snap target before the slide starts.
            NonVRCameraHighlight.SetNewFocusPosition(toPosition);
            var snapToTile = snapToTileData.Data.tile;
            var actionSelect = grabbedPiece.GetOrCreateActionSelect(snapToTile);

            Quaternion toRotation = grabbedPiece.transform.rotation;
            var actionType = ActionType.Invalid;
            // Only tiles holding an action update the miniature's hover tile here.
            if (actionSelect != null && actionSelect.MovesInRange.IsAction(snapToTile))
            {
                actionType = actionSelect.MovesInRange.GetAction(snapToTile).actionType;
                ThisTurnLocalMiniature.UpdateHoverTile(snapToTile);
            }

			var isInteracting = TryGetInteractionTile(actionType, out var moveTo);
			if (isInteracting)
			{
				// For a blocking action with a separate move-to tile, the piece lands on that tile
				// instead of the hovered one.
				toPosition = gameContext.boardModel.GetLocalPosForTile(moveTo);

                // rotate to face enemy
                var lookVector = snapToTileData.Position - toPosition;
                // Flattening to the ground plane keeps the piece upright while it turns to face
                // the hovered tile.
                lookVector.y = 0;
                lookVector.Normalize();
                toRotation = Quaternion.LookRotation(lookVector, Vector3.up);
			}

			// Held in AnimatesGrab across the snap and the lift, so submits and cursor moves wait
			// for both.
			heroPieceState = PieceControlState.AnimatesGrab;
            pieceAnimationId = LeanTween.value(0, 1, settings.gamepadSnapAnimTime).setOnUpdate(time => 
            {
                if (grabbedPiece == null)
                {
                    CancelPieceAnimation();
                    return;
                }

                grabAnchor.position = Vector3.LerpUnclamped(fromPosition, toPosition, time);
                grabAnchor.rotation = toRotation;

                inputSettings.UpdateGrabbedPieceTransform(grabAnchor);

                heroPieceState = PieceControlState.AnimatesGrab;
            }).setOnComplete(() => 
            {
                // Clearing the id first means the CancelPieceAnimation at the start of
                // PickUpWhereItStands finds no tween and leaves the state alone.
                pieceAnimationId = -1;
                // Interacting snaps hand the hovered tile on as the hover target after the lift;
                // plain snaps hover the hero's new tile.
                PickUpWhereItStands(isInteracting ? snapToTileData : null);
            }).setEase(settings.gamepadSnapAnimType).id;

			// True only for a blocking action whose valid move-to tile differs from the snapped
			// tile. An Attack on an enemy tile with move-to on a neighbouring tile gives true and
			// that neighbour; a move-to equal to the snapped tile gives false.
			bool TryGetInteractionTile(ActionType action, out IntPoint2D moveTo)
			{
				if (movementBlockActions.Contains(action) && actionSelect != null && actionSelect.CurrentMoveTo.IsValid)
				{
					moveTo = actionSelect.CurrentMoveTo;
					return moveTo != snapToTile;
				}
                else
                {
					moveTo = IntPoint2D.Invalid;
					return false;
				}
			}
		}
        #endregion

        #region Animate push and enemy movement

        /// <summary>
        /// Does nothing when no tween is tracked; otherwise stops the tween, clears the id and
        /// resets the state to None, so callers that start a new tween set their state afterwards.
        /// </summary>
        void CancelPieceAnimation()
        {
            if (pieceAnimationId <= -1)
            {
                return;
            }

            LeanTween.cancel(pieceAnimationId);
            pieceAnimationId = -1;
            heroPieceState = PieceControlState.None;
        }

		/**
         * Called every time the player is moving their mouse while the piece is grabbed
         */
        void AnimatePieceAndApplyNewTileHover(NonVRHoverData hoverData)
        {
            // Skipped during a pause, so the piece stays facing the blocking tile until the pause
            // ends.
            if (ThisTurnLocalMiniature == null || pausePieceMovement)
            {
                return;
            }

            hudView.HideInfoPanel();

            // Don't update the tile hover pointer since we'll hide it behind the moving piece
            var actionSelect = GetThisTurnActionSelect();
            
            // To avoid flickering while animating, snap directly to the new location in some cases
            var lastMovementTo = animatePieceMovementToPosition;
            
            // The previous move tween is stopped, so the new one starts from wherever the piece is
            // now.
            CancelPieceAnimation();
            heroPieceState = PieceControlState.AnimatesMove;

            var pieceTransform = ThisTurnLocalMiniature.transform;
            var fromPosition = pieceTransform.position;
            // Target is the hovered tile position plus the lift offset, and it is stored for the
            // next call's snap-back.
            var toPosition = animatePieceMovementToPosition = hoverData.Position + PickedUpPieceOffset;
            var fromRotation = pieceTransform.rotation;
            var toRotation = fromRotation;

            var actionType = ActionType.Invalid;
			if (actionSelect.MovesInRange.IsAction(hoverData.Data.tile))
			{
				actionType = actionSelect.MovesInRange.GetAction(hoverData.Data.tile).actionType;
			}

			// A blocking action pauses movement on that tile, turns the piece toward it and keeps
			// the piece at the previous target instead of moving over.
			if (movementBlockActions.Contains(actionType))
            {
                pausePieceMovement = true;
				pausePieceCurrentTile = hoverData.Data.tile;

				// Ends the pause after 0.75 s for Interact and 0.4 s for the other blocking
				// actions; hovering an Attack tile pauses for 0.4 s.
				LeanTween.delayedCall(GetPauseDuration(actionType), _ => pausePieceMovement = false);

                //rotate to face enemy
                var lookVector = toPosition - fromPosition;
                // Flattened so the piece only turns about the vertical axis.
                lookVector.y = 0;
                lookVector.Normalize();
                toRotation = Quaternion.LookRotation(lookVector, Vector3.up);

                //snap to
                toPosition = lastMovementTo;
            }
			else // Follow cursor
            {
                // Lock the camera highlight to the cursor while the piece is animating
                NonVRCameraHighlight.SetNewFocusPosition(toPosition);
            }

            // Uses clamped Lerp, so easing curves cannot push the piece past its target, unlike
            // the other tweens that use LerpUnclamped.
            pieceAnimationId = LeanTween.value(0, 1, settings.gamepadPieceMoveAnimTime).setOnUpdate(time =>
            {
                // Notify that the piece is gone and all animations should be cancelled
                if (pieceTransform == null || inputSettings.GrabbedPiece.Grabbable == null)
                {
                    // Stops once the piece's transform or the input system's grabbed grabbable is
                    // gone.
                    CancelPieceAnimation();
                    return;
                }

                // Mark that we are animating, which allows us to not update the hover tile while animating (hide the cursor behind the piece)
                heroPieceState = PieceControlState.AnimatesMove;

                grabAnchor.position = Vector3.Lerp(fromPosition, toPosition, time);
                grabAnchor.rotation = Quaternion.Lerp(fromRotation, toRotation, time);

                inputSettings.UpdateGrabbedPieceTransform(grabAnchor);
            }).setOnComplete(() =>
            {
                // The state goes back to held before ApplyNewTileHover, which would otherwise skip
                // because of the animating state.
                heroPieceState = PieceControlState.PieceIsGrabbed;

                // When completed, update to the correct cursor position
                ApplyNewTileHover(hoverData.Data);
            }).setEase(settings.gamepadPieceMoveAnimType).id;

            // Pause length for a blocking action, in seconds.
            float GetPauseDuration(ActionType actionType)
			{
				return actionType switch
				{
					ActionType.Interact => 0.75f,
					_ => 0.4f,
				};
			}
		}
		#endregion

		#region Hover helpers
		
		/// <summary>
		/// Moves the miniature's hover marker and recomputes the target type; does nothing when it
		/// is not our turn.
		/// </summary>
		void SetHeroHoveredTile(IntPoint2D tile)
        {
            if (ThisTurnLocalMiniature == null)
            {
                return;
            }

            ThisTurnLocalMiniature.UpdateHoverTile(tile);
            CheckHoverGlyphs(tile);
        }

        /// <summary>
        /// Action select for the tile the hero stands on, or null when there is no current local
        /// miniature.
        /// </summary>
        ActionSelect GetThisTurnActionSelect() => ThisTurnLocalMiniature == null ? null : ThisTurnLocalMiniature.GetOrCreateActionSelect(GetThisTurnHeroTile());
        
		/// <summary>
		/// Acts only when the requested state differs from the last one. true shows the cancel and
		/// floating prompts and hides the pick-up prompt; false does the reverse.
		/// </summary>
		private void UpdateCursorPrompt(bool isPickedUp)
		{
			if (isPickedUp == isCursorPromptEnabled)
			{
				return;
			}

			isCursorPromptEnabled = isPickedUp;
			hudView.ShowPickUpPrompt(!isCursorPromptEnabled);
			hudView.ShowCancelPrompt(isCursorPromptEnabled);
			NonVrInput.Instance.GameplayContext.InvokeSetFloatingPromptVisibility(isCursorPromptEnabled);
		}

		#endregion

		#region Helper enum classes
		/// <summary>
		/// None is 0, then PieceIsGrabbed is 2 and the following members are 3, 4 and 5.
		/// </summary>
		private enum PieceControlState
        {
            /// <summary>
            /// Idle: nothing held and no piece tween running; grabbing is only allowed from this
            /// state.
            /// </summary>
            None,
            /**
             * Hero character is picked up and now controlled by the grabbedPiece
             */
            PieceIsGrabbed = 2,
            /**
             * Hero character is picked up and trying to animate into it's grabbed position
             */
            AnimatesGrab,
            /**
             * Hero character is animating, so no new target tiles should be updated.
             * Animation might be triggered by the release animation either when cancelling or by dropping onto a new tile
             * */
            AnimatesDrop,
            /**
             * Animating the character to the cursors tile (when the character it pushed, stunned or killed).
             */
            AnimatesMove
        }
        #endregion
    }
}
