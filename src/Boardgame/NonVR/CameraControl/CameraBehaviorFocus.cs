/*
 * Drives a non-VR focus camera, setting its distance, pitch, yaw and focus point from player
 * input, followed targets and a queue of highlight animations. Initialize either plays an intro
 * tween for entrance and onboarding levels or snaps straight to the user's preferred view, and
 * only then does the behavior accept targets. Activate adds and removes every input and game-event
 * handler as a pair. Each frame, Update chooses what to do from the current FocusCameraMode and
 * eases the applied focus point toward a cached goal point. Highlight requests pass through
 * TryRunningHighlight into a shared queue, and RunHighlight hands them to FocusCameraAnimations,
 * whose completion callbacks pull the next queued entry. FixedAnimation mode locks out mode
 * changes and new targets until a forced change ends it.
 */
using Boardgame.BoardEntities;
using Boardgame.NonVR.Cards;
using Boardgame.NonVR.CharacterControl;
using Boardgame.Utils;
using Fidelity;
using Fidelity.Singleton;
using Fidelity.VectorExtensions;
using Prototyping;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

namespace Boardgame.NonVR.CameraControl
{
    /// <summary>
    /// Keeps the queue, mode and flag state that the input handlers, event handlers and Update all
    /// read and write.
    /// </summary>
    public class CameraBehaviorFocus : CameraBehaviorFocusBase
    {
        /// <summary>
        /// Runs the highlight and restore tweens; its IsRunning flag decides whether a new
        /// highlight starts now or waits in the queue.
        /// </summary>
        public FocusCameraAnimations animations;

        [SerializeField]
        private List<CameraHighlightData> highlightsQueue;

        /// <summary>
        /// True from the start of Initialize until OnInitializeCameraComplete; it stops a second
        /// Initialize and, through CanMoveCamera, blocks camera input during the intro tween.
        /// </summary>
        private bool isInitializing;
        /// <summary>
        /// Set by OnGrabStatusChanged; it blocks highlights only while keyboard and mouse are the
        /// active input.
        /// </summary>
        private bool isGrabbing;
        /// <summary>
        /// While set, move, up/down and rotate input are scaled by slowDownWithButtonMultiplier.
        /// </summary>
        private bool slowDownInput;
        /// <summary>
        /// LeanTween id of the intro or fixed-focus tween, or animationCompleteId when none is
        /// running.
        /// </summary>
        private int currentFixedFocusAnimationId;
        /// <summary>
        /// The last highlight RunHighlight actually played; ShouldSkipThisHighlight compares new
        /// Action highlights against it.
        /// </summary>
        private CameraHighlightData lastHighlight;
        private InputSystem.FocusCameraInputs cameraInput;
        private NonVRCardHandController cardHandController;
        private GameObject debugBox1;
        private GameObject debugBox2;

        private const bool debugInput = false;

        /// <summary>
        /// Smoothing factor for the focus point in Update; keyboard and mouse set it outright,
        /// while gamepad eases it toward a target value.
        /// </summary>
        private float cameraMovementFactorCache;

        /// <summary>
        /// Highlight types that are queued instead of dropped while BlockHighlights is true, so
        /// they can play after the block ends.
        /// </summary>
        private readonly HashSet<CameraHighlightType> shouldPlayAfterGrabbing;


        public CameraBehaviorFocus(NonVrCameraUtils utils) : base(utils)
        {
            highlightsQueue = new List<CameraHighlightData>();
            // Starting from the sentinel means CancelFixedFocusAnimation does nothing until a
            // tween has been started.
            currentFixedFocusAnimationId = animationCompleteId;
            shouldPlayAfterGrabbing = new HashSet<CameraHighlightType>
            {
                CameraHighlightType.HeroFocus,
                CameraHighlightType.HeroMove,
                CameraHighlightType.InteractWithDoor,
                CameraHighlightType.InteractWithExit,
                CameraHighlightType.KeyDiscovered,
                CameraHighlightType.InteractableDiscovered,
                CameraHighlightType.ExternalAnimation,
                CameraHighlightType.EndGameKey,
            };
            animations = new FocusCameraAnimations(this);
        }

        public override void Initialize(CameraTargetBase target, LevelDefinition.LevelType levelType, Action onComplete)
        {
            // A call made while the intro tween is still running returns here, so the tween never
            // restarts and onComplete is not invoked twice.
            if (initialized || isInitializing)
            {
                return;
            }

            isInitializing = true;
            // Level highlight state is reset before any target or highlight can be set for this
            // level.
            settings.Highlights.InitializeNewLevel();
            var setup = settings.GetEntranceLevelIntroCameraSetup(GameHub.GameType);
            if (levelType == LevelDefinition.LevelType.Entrance || IsOnboarding(levelType))
            {
                var initialPitch = setup.initialPitchAngle;
                var initialYawAngle = setup.initialYawAngle;
                var initialDistance = setup.distance;
                // Distance and its interpolation target start equal, at the intro's starting
                // distance.
                data.Distance = data.targetDistanceInterpolation = initialDistance;
                data.PitchAngle = initialPitch;

                // The tween ends on the pitch that GetPitchAngle gives for the default distance,
                // so the view matches distance-derived pitch when the tween finishes.
                var defaultPitchAngle = utils.GetPitchAngle(settings.defaultDistance);
                data.YawAngle = initialYawAngle;
                // The end yaw is the target's facing plus finalYawAngle, passed through
                // FigureOutRotationDirection with the start yaw; the value it returns is the Lerp
                // endpoint, so it sets which way the sweep turns.
                var targetYawAngle =
                    utils.FigureOutRotationDirection(data.YawAngle, target.transform.eulerAngles.y + setup.finalYawAngle);

                // FixedAnimation mode is entered first: while it holds, SetTarget ignores targets
                // and unforced SetFocusMode calls do nothing, so nothing can pull the camera off
                // the intro path.
                SetFocusMode(FocusCameraMode.FixedAnimation);
                SetupInitialFocusPosition(target);
                ApplyMainCameraOrientation(data.CameraFocusPositionCache);

                // The id is kept so that Reset or Activate(false) can cancel the tween; that
                // cancel runs the completion, so initialization still finishes.
                currentFixedFocusAnimationId = LeanTween
                    .value(mainCameraRoot.gameObject, 0f, 1f, setup.animationTime)
                    .setDelay(setup.initialDelay)
                    .setEase(setup.animationType)
                    .setOnStart(() =>
                    {
                        // The audio cue plays when the tween actually starts, after initialDelay,
                        // and the level type chooses between the onboarding and entrance cues.
                        if (IsOnboarding(levelType))
                        {
                            MotherbrainAudio.OnNonVrOnboardingLevelCameraTransition(NonVRCameraAudio.Transform);
                        }
                        else
                        {
                            MotherbrainAudio.OnNonVrEntranceLevelCameraTransition(NonVRCameraAudio.Transform);
                        }
                    })
                    .setOnUpdate(time =>
                    {
                        // Example: with a start distance of 20, a default distance of 10 and time
                        // 0.5, distance and its target both become 15.
                        data.Distance = data.targetDistanceInterpolation =
                            Mathf.Lerp(initialDistance, settings.defaultDistance, time);
                        data.PitchAngle = Mathf.Lerp(initialPitch, defaultPitchAngle, time);
                        data.YawAngle = Mathf.Lerp(initialYawAngle, targetYawAngle, time);
                        ApplyMainCameraOrientation(data.CameraFocusPositionCache);
                    })
                    .setOnComplete(() =>
                    {
                        // isEntrance true gives Ignore priority, so finishing the intro sets the
                        // target without starting a highlight.
                        OnInitializeCameraComplete(target, onComplete, true);
                    })
                    .id;
            }
            else
            {
                // Other levels skip the tween: the preferred distance is used, pitch is derived
                // from it, and the yaw follows the target's facing.
                data.Distance = settings.UserPreferred.Distance;
                data.PitchAngle = utils.GetPitchAngle(data.Distance);
                data.YawAngle = target.transform.eulerAngles.y + setup.finalYawAngle;
                data.SetCameraFocusPositionCache(target.transform.position);
                SetupInitialFocusPosition(target);
                UpdateFollowTargetPosition(data.CameraFocusPositionCache);
                ApplyMainCameraOrientation(data.CameraFocusPositionCache);
                // Completion runs synchronously here, so onComplete fires before Initialize
                // returns.
                OnInitializeCameraComplete(target, onComplete, false);
            }

            settings.SetDissolveEffectPosition(target.transform.position);
            // onComplete is passed as null here because this class invokes it itself from
            // OnInitializeCameraComplete.
            base.Initialize(target, levelType, null);
        }

        private void OnInitializeCameraComplete(CameraTargetBase target, Action onComplete, bool isEntrance)
        {
            // The view the intro ends on is saved as the user's preference, so later levels start
            // from it.
            settings.UserPreferred.Distance = data.Distance;
            settings.UserPreferred.YawAngle = data.YawAngle;
            // Forced, because the entrance path is still in FixedAnimation mode and an unforced
            // change would be ignored.
            SetFocusMode(FocusCameraMode.FollowTarget, true);
            isInitializing = false;
            // Both flags are set before SetTarget, which ignores targets until initialized is
            // true; clearing isInitializing also lets OnUpdateFollowPositionAndSetFocus act.
            initialized = true;
            var priority = isEntrance ? CameraHighlightPriority.Ignore : CameraHighlightPriority.Queued;

            if (target != null)
            {
                SetTarget(target, priority);
                OnUpdateFollowPositionAndSetFocus(target.transform.position);
            }
            else
            {
                LogError("Initialization was corrupted, probably user disconnected");
            }

            // Invoked whether or not the target was valid, so callers waiting on initialization
            // always continue.
            onComplete?.Invoke();
        }

        public override void Activate(bool activate)
        {
            // The input bindings and card hand controller are looked up again on every call, so an
            // unsubscribe uses the same instances as the last subscribe.
            cameraInput = SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.FocusCamera;
            IsActive = activate;
            cardHandController = (NonVRCardHandController)utils.gameContext.cardHandController;
            // Every true call adds each handler again, so calls must alternate between true and
            // false to keep a single subscription per handler.
            if (activate)
            {
                utils.gameContext.nonVr.sceneDissolveControl.EnableEffect(true);
                utils.gameContext.outOfBoundsController.OnExitBounds += OnExitBounds;
                utils.gameContext.nonVr.cameraBehaviour.RegisterCameraTarget += OnRegisterCameraTarget;
                utils.gameContext.nonVr.cameraBehaviour.UnregisterCameraTarget += OnUnregisterCameraTarget;
                settings.Highlights.NewAction += OnNewAction;

                cameraInput.move.updated += UpdateMoveInput;
                cameraInput.rotate.updated += UpdateRotateInput;
                cameraInput.upDown.updated += UpdateUpDownInput;
                cameraInput.slowDownInput.performed += UpdateSlowDownInput;
                cameraInput.focusHero.performed += UpdateShowHeroSlotInput;
                cameraInput.distance.updated += UpdateDistanceInput;
                cameraInput.nextTarget.performed += NextTarget;
                cameraInput.previousTarget.performed += PreviousTarget;

                utils.gameContext.nonVr.cursorControlSystem.UpdateHoverdTile += OnUpdateHoveredTile;
                cardHandController.CardMoved += OnCardMoved;
                NonVRCameraHighlight.UpdateFocusPosition += OnUpdateFollowPositionAndSetFocus;
            }
            else
            {
                utils.gameContext.outOfBoundsController.OnExitBounds -= OnExitBounds;
                utils.gameContext.nonVr.cameraBehaviour.RegisterCameraTarget -= OnRegisterCameraTarget;
                utils.gameContext.nonVr.cameraBehaviour.UnregisterCameraTarget -= OnUnregisterCameraTarget;
                settings.Highlights.NewAction -= OnNewAction;

                cameraInput.move.updated -= UpdateMoveInput;
                cameraInput.rotate.updated -= UpdateRotateInput;
                cameraInput.upDown.updated -= UpdateUpDownInput;
                cameraInput.slowDownInput.performed -= UpdateSlowDownInput;
                cameraInput.focusHero.performed -= UpdateShowHeroSlotInput;
                cameraInput.distance.updated -= UpdateDistanceInput;
                cameraInput.nextTarget.performed -= NextTarget;
                cameraInput.previousTarget.performed -= PreviousTarget;

                utils.gameContext.nonVr.cursorControlSystem.UpdateHoverdTile -= OnUpdateHoveredTile;
                cardHandController.CardMoved -= OnCardMoved;
                NonVRCameraHighlight.UpdateFocusPosition -= OnUpdateFollowPositionAndSetFocus;
                utils.gameContext.nonVr.sceneDissolveControl.EnableEffect(false);
                // The cancel runs the tween's completion, leaving the camera in FollowTarget mode
                // instead of frozen mid-animation.
                CancelFixedFocusAnimation();
                animations.CancelHighlightAnimation();
            }
        }

        /// <summary>
        /// A moved card moves both the follow position and the goal point, so the camera tracks the
        /// card.
        /// </summary>
        private void OnCardMoved(Vector3 position) => UpdateFollowTargetPosition(position);

        private void OnUpdateHoveredTile(NonVRHoverData hoverData)
        {
        }

        private void OnRegisterCameraTarget(CameraTargetBase target)
        {
            // A new dice target clears queued highlights and focuses the dice, but only when
            // settings allow a low-priority highlight.
            if (target.targetType == CameraTargetType.Dice && settings.CanShowHighlight(ShowHighlightPriority.Low))
            {
                SetTarget(target, CameraHighlightPriority.QueuedButClearTheList);
            }
        }

        private void OnUnregisterCameraTarget(CameraTargetBase target)
        {
            // Losing the focused target falls back to the current-turn character with Ignore
            // priority, so no highlight plays.
            if (target == settings.FocusedTarget)
            {
                SetTarget(targetsData.ThisTurnCharacter, CameraHighlightPriority.Ignore);
            }

            var pieceAndTurnController = utils.gameContext.pieceAndTurnController;
            // When dice go away on the local player's turn, the camera is restored to the hero if
            // that hero can still act.
            if (target.targetType == CameraTargetType.Dice
                && pieceAndTurnController.IsMyTurn()
                && targetsData.ThisTurnCharacter != null)
            {
                var heroTransform = targetsData.ThisTurnCharacter.transform;
                List<Piece> playerPieces = null;
                // Outside skirmish the check covers all of the local player's pieces; in skirmish
                // only the current character's piece is checked.
                if (!GameHub.GameModeSkirmish)
                {
                    playerPieces = pieceAndTurnController.GetPlayerPieces(PlayerHub.MyPlayerID);
                }
                else if (targetsData.ThisTurnCharacter != null)
                {
                    playerPieces = new List<Piece>
                    {
                        targetsData.ThisTurnCharacter.miniature.MyPiece
                    };
                }

                // The restore runs only if the current character's own piece is in the list and
                // has action points left.
                if (playerPieces != null && playerPieces.Count > 0 &&
                    playerPieces.Any(p => p.GetActionPoints() > 0 &&
                                          p == targetsData.ThisTurnCharacter.boardPieceContext.piece))
                {
                    var highlightData = new CameraHighlightData
                    {
                        Type = CameraHighlightType.HeroFocusRestoreCamera,
                        targetObject = heroTransform,
                        to = heroTransform.position,
                        from = heroTransform.position,
                        priority = CameraHighlightPriority.Queued
                    };
                    // This calls the animations directly, bypassing the queue and BlockHighlights.
                    animations.ProcessRestoreCameraOrientation(highlightData, null);
                }
            }
        }

        private void OnNewAction(CameraHighlightData highlightData)
        {
            // Highlights raised before initialization has completed are dropped, not queued.
            if (initialized)
            {
                TryRunningHighlight(highlightData);
            }
        }

        private void OnExitBounds()
        {
            // Immediately clears the queue, cancels the running highlight and refocuses with a
            // plain HeroFocus that does not restore yaw.
            RefocusCurrentTarget(CameraHighlightPriority.Immediately);
        }

        private bool BlockHighlights()
        {
            // Highlights are blocked when the behavior is inactive, when a piece is grabbed with
            // keyboard and mouse (grabbing with a gamepad does not block), or while the user moves
            // the camera.
            return !IsActive
                   || (isGrabbing && NonVrInput.IsKeyboardMouse)
                   || settings.IsUserManipulatingTheCamera;
        }

        private void OnPreviewHeroButtonClicked(int previewPieceId)
        {
            FocusHero(previewPieceId);
        }

        /// <summary>
        /// Gameplay context permission alone is not enough; input is also ignored while the intro
        /// tween runs.
        /// </summary>
        private bool CanMoveCamera => utils.gameContext.nonVr.Input.GameplayContext.CanMoveCamera && !isInitializing;

        private void UpdateMoveInput(Vector2 inputValue)
        {
            // Input below unit length is treated as none: (0.6, 0.6) has squared magnitude 0.72
            // and is ignored, while (1, 0) moves the camera. A gamepad moves the camera only when
            // the camera context is active.
            if (!CanMoveCamera
                || (NonVrInput.CameraOrTileHighlightContext != CameraOrTileHighlightContext.Camera && NonVrInput.IsGamepad)
                || inputValue.sqrMagnitude < 1f)
            {
                // Clearing the flag on ignored input ends the manipulation state that
                // BlockHighlights reads.
                settings.UserManipulatesCameraMovement = false;
                return;
            }

            settings.UserManipulatesCameraMovement = true;

            // Any real input cancels the running highlight and switches to free movement.
            SetFocusFreeTargetMode();
            var viewTransform = RG.ActiveCamera.transform;
            // The x input follows the camera's right axis and the y input its forward axis, each
            // normalized after SwizzleXZ, so the camera's rotation sets the direction of the drag.
            var moveInput = viewTransform.right.SwizzleXZ().normalized * inputValue.x + viewTransform.forward.SwizzleXZ().normalized * inputValue.y;
            moveInput *= Time.deltaTime;

            // Drag speed grows with the square root of the camera height: at height 16 the move is
            // multiplied by 4 times dragHeightRelatedFactor.
            if (settings.changeDragStrenghtWithHeight)
                moveInput *= Mathf.Sqrt(settings.CameraHeight) * settings.dragHeightRelatedFactor;

            if (slowDownInput)
            {
                moveInput *= settings.slowDownWithButtonMultiplier;
            }

            // Only the goal point changes here; Update then eases the applied focus point toward
            // it.
            Vector3 nextPos = data.CameraFocusPositionCache + ((Vector3)moveInput).SwizzleX0Y();
            data.SetCameraFocusPositionCache(nextPos);
        }

        private void UpdateUpDownInput(float value)
        {
            // Values under 0.005 in magnitude count as no input and clear the up/down manipulation
            // flag.
            if (!CanMoveCamera
                || Mathf.Abs(value) < 0.005f)
            {
                settings.UserManipulatesCameraUpDown = false;
                return;
            }

            settings.UserManipulatesCameraUpDown = true;
            SetFocusFreeTargetMode();
            if (slowDownInput)
            {
                value *= settings.slowDownWithButtonMultiplier;
            }

            // Scaled by defaultFPSForCalculations times deltaTime: if that setting is 60 and a
            // frame lasts 1/60 s, the product is 1, so the step is value times fcMovementFactor,
            // whatever the frame rate.
            var input = settings.defaultFPSForCalculations * Time.deltaTime * Vector3.up * value *
                        settings.fcMovementFactor;
            Vector3 nextPos = data.CameraFocusPositionCache + input;
            data.SetCameraFocusPositionCache(nextPos);
        }

        private void UpdateRotateInput((float value, bool isMouse) input)
        {
            // The gamepad dead zone also applies to mouse input, and each device sets its own
            // manipulation flag.
            var setting = CanMoveCamera && Mathf.Abs(input.value) > settings.aroundRotationDeadZoneForGamepad;
            if (input.isMouse)
            {
                settings.UserManipulatesCameraRotationMouse = setting;
            }
            else
            {
                settings.UserManipulatesCameraRotationGamepad = setting;
            }

            if (!setting)
            {
                return;
            }

            var value = input.value;

            SetFocusFreeTargetMode();
            // Mouse and button input use separate speeds, scaled by frame time.
            value *= Time.deltaTime * (input.isMouse ? settings.aroundRotationSpeedForMouse : settings.aroundRotationSpeedForButtons);
            if (slowDownInput)
            {
                value *= settings.slowDownWithButtonMultiplier;
            }

            data.YawAngle += value;
            // The yaw is wrapped by CleanUpAngle, rounded to two decimals and then stored as the
            // user's preferred yaw.
            data.YawAngle = utils.CleanUpAngle(data.YawAngle);
            data.YawAngle = (float)Math.Round(data.YawAngle, 2);
            settings.UserPreferred.YawAngle = data.YawAngle;
        }

        private void UpdateSlowDownInput(bool value) => slowDownInput = value;

        private void UpdateShowHeroSlotInput(int value)
        {
            // Only the gameplay context is checked here, not isInitializing, unlike CanMoveCamera.
            if (!utils.gameContext.nonVr.Input.GameplayContext.CanMoveCamera)
                return;

            SwitchToCharacterInSlot(value);
        }

        private void UpdateTiltInput(float value)
        {
            if (!CanMoveCamera)
            {
                return;
            }
            if (slowDownInput)
            {
                value *= settings.slowDownWithButtonMultiplier;
            }
            
            data.PitchAngle += value;
            data.PitchAngle = utils.CleanUpAngle(data.PitchAngle);
            if (data.PitchAngle > 180f)
            {
                if (data.PitchAngle < settings.pitchAngleDownLimit)
                {
                    data.PitchAngle = settings.pitchAngleDownLimit;
                }
            }
            else if (data.PitchAngle > settings.pitchAngleUpLimit)
            {
                data.PitchAngle = settings.pitchAngleUpLimit;
            }
            
            data.PitchAngle = (float)Math.Round(data.PitchAngle, 2);
            settings.UserPreferred.PitchAngle = data.PitchAngle;
        }

        public override void Reset()
        {
            base.Reset();
            // The cancel runs the fixed tween's completion, which forces FollowTarget mode.
            CancelFixedFocusAnimation();
        }

        public override void Cancel(Action onComplete)
        {
        }

        public override void Update(float deltaTime)
        {
            // In FollowTarget mode the goal point is reset to the follow position every frame, and
            // the method then eases toward it below.
            if (settings.CameraFocusMode == FocusCameraMode.FollowTarget)
            {
                data.SetCameraFocusPositionCache(data.FollowTargetPosition);
            }
            else if (settings.CameraFocusMode == FocusCameraMode.ActionAnimation)
            {
                if (data.updateDistanceBasedOnInput)
                {
                    ProcessDistanceInput(deltaTime);
                    UpdatePitchAngleBasedOnDistance();
                    ApplyMainCameraOrientation(settings.CameraFocusPosition);
                }

                return;
            }

            ProcessDistanceInput(deltaTime);
            // While a highlight runs, distance input still applies but the focus point is not
            // eased.
            if (animations.IsRunning)
            {
                return;
            }

            if (NonVrInput.IsKeyboardMouse)
            {
                cameraMovementFactorCache = settings.cameraMovementFactor;
            }
            else
            {
                // On gamepad the smoothing factor depends on whether the camera or tile
                // highlighting has control, and it eases toward that target instead of jumping.
                var cameraMovementFactorTarget = NonVrInput.CameraOrTileHighlightContext switch
                {
                    CameraOrTileHighlightContext.Camera => settings.cameraSpeedFactorForGamepadCamera,
                    CameraOrTileHighlightContext.TileHighlight => settings.cameraSpeedFactorForGamepadTiles,
                    _ => settings.cameraSpeedFactorForGamepadDefault,
                };
                
                cameraMovementFactorCache = Mathf.Lerp(
                    cameraMovementFactorCache, 
                    cameraMovementFactorTarget,
                    deltaTime * settings.cameraMovementSpeedChangeForGamepad);
            }

            // Eased smoothing: with deltaTime 0.016 and a factor of 5, the point covers 8% of the
            // remaining gap this frame; Lerp clamps at 1, so factor times deltaTime of 1 or more
            // snaps straight to the goal.
            var newPosition =
                Vector3.Lerp(
                    settings.CameraFocusPosition,
                    data.CameraFocusPositionCache,
                    deltaTime * cameraMovementFactorCache);

            UpdatePitchAngleBasedOnDistance();

            ApplyMainCameraOrientation(newPosition);
        }

        private void OnUpdateFollowPositionAndSetFocus(Vector3 position)
        {
            // Ignored while camera movement is disallowed, so highlight and follow updates cannot
            // move the camera during the intro.
            if (!CanMoveCamera || isInitializing)
            {
                return;
            }

            data.SetFollowTargetPosition(position);
            SetFocusFollowTargetMode();
        }

        public void SetFocusFollowTargetMode()
        {
            // The position is applied before the mode switch so the goal point is already at the
            // follow target; the switch is unforced and does nothing in FixedAnimation mode.
            UpdateFollowTargetPosition(data.FollowTargetPosition);
            SetFocusMode(FocusCameraMode.FollowTarget);
        }

        public override void SetFocusFreeTargetMode()
        {
            // Does nothing when inactive, so input arriving then does not cancel highlights.
            if (!IsActive)
            {
                return;
            }
            animations.CancelHighlightAnimation();
            SetFocusMode(FocusCameraMode.FreeTarget);
        }

        public void SetFocusMode(FocusCameraMode newBehavior, bool force = false)
        {
            // The mode changes unless it is already the requested one, or the current mode is
            // FixedAnimation and force is false; the non-short-circuit | gives the same result as
            // ||.
            if (settings.CameraFocusMode != newBehavior
                && (settings.CameraFocusMode != FocusCameraMode.FixedAnimation | force))
            {
                settings.CameraFocusMode = newBehavior;
            }
        }

        public override void SetupInitialFocusPosition(CameraTargetBase target)
        {
            // A null target keeps the current goal point.
            var newGoalPos = target != null ? target.transform.position : data.CameraFocusPositionCache;

            // With a gamepad, when a piece is auto-picked-up or grabbed, the focus point is
            // shifted by the picked-up offset.
            if (NonVrInput.IsGamepad)
            {
                // Camera needs to be moved if we grabbed piece with gamepad.
                if (characterControl.IsPieceAutoPickupEnabled
                    || globalSettings.desktopInputSettings.GrabbedPiece.IsGrabbing)
                {
                    newGoalPos += GamepadCharacterController.PickedUpPieceOffset;
                }
            }

            // The distance target is reset to the user's preferred distance on every call.
            data.targetDistanceInterpolation = settings.UserPreferred.Distance;
            data.SetFollowTargetPositionAndCameraFocusPositionCache(newGoalPos);
        }

        protected override void RefocusCurrentTarget(CameraHighlightPriority highlightPriority)
        {
            // Ignore priority or an inactive behavior starts no highlight; only the dissolve
            // effect moves to the current character.
            if (highlightPriority == CameraHighlightPriority.Ignore || !IsActive)
            {
                if (targetsData.ThisTurnCharacter != null)
                {
                    settings.SetDissolveEffectPosition(targetsData.ThisTurnCharacter.transform.position);
                }

                return;
            }

            // SetTarget may refuse the fallback character before initialization or during
            // FixedAnimation, hence the second check.
            if (settings.FocusedTarget == null)
            {
                LogWarning("Missing focus target");
                SetTarget(targetsData.ThisTurnCharacter, highlightPriority);
            }

            if (settings.FocusedTarget == null)
            {
                Log("Still Missing focus target");
                return;
            }

            var targetTransform = settings.FocusedTarget.transform;
            var highlightData = new CameraHighlightData
            {
                Type = CameraHighlightType.HeroFocus,
                targetObject = targetTransform,
                to = targetTransform.position,
                from = targetTransform.position,
                priority = highlightPriority
            };
            // Lower priorities use the restore-camera type with restoreYaw set; Immediately keeps
            // the plain HeroFocus.
            if (highlightPriority != CameraHighlightPriority.Immediately)
            {
                highlightData.Type = CameraHighlightType.HeroFocusRestoreCamera;
                highlightData.restoreYaw = true;
            }

            TryRunningHighlight(highlightData);
        }

        public override void SetTarget(CameraTargetBase target, CameraHighlightPriority priority)
        {
            // Targets are dropped before initialization, during FixedAnimation and when null; an
            // accepted target becomes the focused one and triggers a refocus at the given
            // priority.
            if (initialized && settings.CameraFocusMode != FocusCameraMode.FixedAnimation && target != null)
            {
                Log($"----- SetTarget {target.gameObject.name} with priority: {priority}");
                settings.FocusedTarget = target;
                RefocusCurrentTarget(priority);
            }
        }

        public void SetCameraFocusYPositionCache(float height)
        {
            // Animated by the animations object instead of writing the goal point directly.
            animations.AnimateFocusCacheYPosition(height);
        }
        private void AddToHighlightsQueue(CameraHighlightData highlightData)
        {
            // A highlight already in the queue, as tested by Contains, is not added again, and the
            // trim below is then skipped.
            if (highlightsQueue.Contains(highlightData))
            {
                return;
            }

            // Only Action entries at the front are dropped: [Action, Action, HeroMove, Action]
            // plus a new entry becomes [HeroMove, Action, new].
            while (highlightsQueue.Count > 0 && highlightsQueue[0].Type == CameraHighlightType.Action)
            {
                highlightsQueue.RemoveAt(0);
            }

            highlightsQueue.Add(highlightData);
        }

        private void ClearHighlightsQueue()
        {
            highlightsQueue.Clear();
        }

        private void TryRunningHighlight(CameraHighlightData highlightData)
        {
            // While blocked, only the types in shouldPlayAfterGrabbing are queued; the rest are
            // lost.
            if (BlockHighlights())
            {
                if (shouldPlayAfterGrabbing.Contains(highlightData.Type))
                {
                    AddToHighlightsQueue(highlightData);
                }

                return;
            }

            // Immediately and QueuedButClearTheList discard everything pending; Immediately also
            // stops the running animation.
            switch (highlightData.priority)
            {
                case CameraHighlightPriority.Immediately or CameraHighlightPriority.QueuedButClearTheList:
                    ClearHighlightsQueue();
                    break;
            }

            if (highlightData.priority == CameraHighlightPriority.Immediately)
            {
                animations.CancelHighlightAnimation();
            }

            // Ignore priority is never queued: it runs only if nothing is playing, and is dropped
            // otherwise.
            if (highlightData.priority != CameraHighlightPriority.Ignore)
            {
                AddToHighlightsQueue(highlightData);
            }

            // A queued highlight waits here and is started later by CheckHighlightQueue from the
            // running animation's callback.
            if (animations.IsRunning)
            {
                return;
            }

            RunHighlight(highlightData);
        }

        private void RunHighlight(CameraHighlightData highlightData)
        {
            // Removed first, so the queue holds only highlights that have not started.
            highlightsQueue.Remove(highlightData);
            if (ShouldSkipThisHighlight(highlightData))
            {
                Log(
                    $"New highlight '{highlightData.Type}' is too close to previous one and it will be ignored");
                // A skipped highlight still finishes after the usual adjustment time plus
                // post-animation delay, so the queue keeps draining; lastHighlight is not updated,
                // so the next comparison is against the last one played.
                LeanTween.delayedCall(
                    settings.focusBehavior.action.cameraAdjustmentTime +
                    settings.focusBehavior.action.postAnimationDelay,
                    () => { animations.ProcessFinishHighlightAnimation(OnFinishHighlightAnimation); });
                return;
            }

            lastHighlight = highlightData;
            // ActionAnimation mode makes Update leave the focus point to the animation.
            SetFocusMode(FocusCameraMode.ActionAnimation);

            animations.currentlyPlayedAnimation = highlightData.Type;

            // Action, HeroMove and FirstVisibleEnemyTurnStarted finish through
            // OnFinishHighlightAnimation, which can return to FollowTarget; the other cases only
            // pull the next queued highlight, and EndGameKey gets no callback.
            switch (highlightData.Type)
            {
                case CameraHighlightType.Action:
                    animations.ProcessActionAnimation(highlightData, OnFinishHighlightAnimation);
                    break;
                case CameraHighlightType.HeroMove:
                    animations.ProcessMoveAnimation(highlightData, OnFinishHighlightAnimation);
                    break;
                case CameraHighlightType.HeroFocus:
                    animations.ProcessRefocusHero(highlightData, () => CheckHighlightQueue());
                    break;
                case CameraHighlightType.EndGameKey:
                    animations.ProcessEndGameKey(highlightData);
                    break;
                case CameraHighlightType.InteractableDiscovered or CameraHighlightType.KeyDiscovered:
                    animations.ProcessInteractableDiscovered(highlightData, () =>
                    {
                        // Once the queue is empty, the camera goes back to the current-turn
                        // character.
                        if (!CheckHighlightQueue())
                        {
                            SetTarget(targetsData.ThisTurnCharacter, CameraHighlightPriority.Queued);
                        }
                    });
                    break;
                case CameraHighlightType.InteractWithDoor or CameraHighlightType.InteractWithExit:
                    animations.ProcessInteractWithDoor(highlightData, () => CheckHighlightQueue());
                    break;
                case CameraHighlightType.FirstVisibleEnemyTurnStarted:
                    animations.ProcessActionAnimation(highlightData, OnFinishHighlightAnimation);
                    break;
                case CameraHighlightType.HeroFocusRestoreCamera:
                    animations.ProcessRestoreCameraOrientation(highlightData, () => CheckHighlightQueue());
                    break;
                case CameraHighlightType.ExternalAnimation:
                    animations.ProcessExternalAnimation(highlightData, () =>
                    {
                        ExternalCameraHighlightData externalHighlightData = highlightData as ExternalCameraHighlightData;
                        // The hero is refocused only when the queue is empty and the external data
                        // asks for it.
                        if (!CheckHighlightQueue() && externalHighlightData != null &&
                            externalHighlightData.refocusHeroOnComplete)
                        {
                            SetTarget(targetsData.ThisTurnCharacter, CameraHighlightPriority.Queued);
                        }
                    });
                    break;
                case CameraHighlightType.GamepadHeroMove:
                    animations.ProcessGamepadHeroMoveAnimation(highlightData, () => CheckHighlightQueue());
                    break;
                case CameraHighlightType.CardPreview:
                    break;
                default:
                    LogWarning("Unhandled camera highlight type: " + highlightData.Type);
                    break;
            }
        }

        private void OnFinishHighlightAnimation()
        {
            // FollowTarget resumes only when no queued highlight started and highlights are not
            // blocked.
            if (!CheckHighlightQueue() && !BlockHighlights())
            {
                SetFocusMode(FocusCameraMode.FollowTarget);
            }
        }

        private bool ShouldSkipThisHighlight(CameraHighlightData newHighlight)
        {
            // Only consecutive Action highlights are skipped: end points 1.5 apart are skipped,
            // 2.5 apart are played.
            return lastHighlight != null
                    && lastHighlight.Type == newHighlight.Type
                    && newHighlight.Type == CameraHighlightType.Action
                    && Vector3.Distance(newHighlight.to, lastHighlight.to) <= 2f;
        }

        private bool CheckHighlightQueue()
        {
            // A block empties the whole queue, including entries queued for after grabbing, so
            // this should run only once the block has ended.
            if (BlockHighlights())
            {
                highlightsQueue.Clear();
                return false;
            }

            if (highlightsQueue.Count > 0)
            {
                // Returns true when the head was passed on, even if TryRunningHighlight only left
                // it queued.
                TryRunningHighlight(highlightsQueue[0]);
                return true;
            }

            return false;
        }

        private void UpdateFollowTargetPosition(Vector3 newPos)
        {
            // The follow position and the goal point move together, so FollowTarget mode does not
            // pull the camera back to an old position.
            data.SetFollowTargetPositionAndCameraFocusPositionCache(newPos);
            targetsData.GetActionTargetAtPostion(newPos);
        }

        public override void RunFixedFocusAnimation(Vector3 newTargetPosition, float toYawRotation, float toDistance)
        {
            if (!IsActive)
            {
                return;
            }

            LogSpam("Process - Run Fixed Focus Animation.");

            // A distance of zero or less keeps the current distance, and a NaN yaw keeps the
            // current yaw.
            if (toDistance <= 0.0f)
            {
                toDistance = data.Distance;
            }

            if (float.IsNaN(toYawRotation))
            {
                toYawRotation = data.YawAngle;
            }

            // Cancelling runs the previous tween's completion, which forces FollowTarget, before
            // this tween takes over.
            CancelFixedFocusAnimation();

            // Called before FixedAnimation is entered, because SetTarget ignores targets in that
            // mode.
            SetTarget(
                targetsData.GetActionTarget(), CameraHighlightPriority.Ignore);

            SetFocusMode(FocusCameraMode.FixedAnimation);

            var fromPosition = settings.CameraFocusPosition;
            var fromYawRotation = data.YawAngle;
            var fromPitchRotation = data.PitchAngle;
            var fromDistance = data.Distance;

            toYawRotation = utils.FigureOutRotationDirection(data.YawAngle, toYawRotation);

            var moveDistance = Vector3.Distance(fromPosition, newTargetPosition);
            var rotationDistance = Mathf.Abs(data.YawAngle - toYawRotation);
            var distanceToGo = Mathf.Abs(fromDistance - settings.defaultDistance);
            // The base time is scaled by how far the camera moves, turns and zooms, then clamped:
            // a multiplier of 3 with base 1 gives 2.5 s, and 0.5 gives 0.85 s.
            var timeMultiplier = utils.GetTimeMultiplier(moveDistance, rotationDistance, distanceToGo);
            var animationTime = settings.focusBehavior.fixedFocus.cameraAdjustmentTime * timeMultiplier;
            animationTime = Mathf.Clamp(animationTime, 0.85f, 2.5f);
            LogSpam(
                $"Process - Run Fixed Focus Animation - animTime: {animationTime} || moveDiff: {moveDistance}  timeMultiplier: {timeMultiplier}  rotationDiff:{rotationDistance}");
            currentFixedFocusAnimationId = LeanTween
                .value(0f, 1f, animationTime)
                .setOnUpdate(time =>
                {
                    // Each tick the yaw, distance and position are interpolated and the follow
                    // position is moved along too, so the camera stays where the tween ends.
                    data.YawAngle = utils.CleanUpAngle(Mathf.Lerp(fromYawRotation, toYawRotation, time));
                    ForceDistance(Mathf.Lerp(fromDistance, toDistance, time));
                    var position = Vector3.Lerp(fromPosition, newTargetPosition, time);
                    UpdateFollowTargetPosition(position);
                    ApplyMainCameraOrientation(position);
                })
                .setEase(settings.focusBehavior.fixedFocus.animationType)
                .setOnComplete(ProcessFinishFixedFocusAnimation)
                .id;
        }

        private void CancelFixedFocusAnimation()
        {
            if (currentFixedFocusAnimationId != animationCompleteId)
            {
                // callOnComplete runs the tween's completion handler, so the mode and target state
                // are finalized even when the tween is cut short.
                LeanTween.cancel(id: currentFixedFocusAnimationId, callOnComplete: true);
                currentFixedFocusAnimationId = animationCompleteId;
            }
        }

        private void ProcessFinishFixedFocusAnimation()
        {
            currentFixedFocusAnimationId = animationCompleteId;
            // Forced, to leave FixedAnimation; SetTarget comes after the mode change because it
            // ignores targets during FixedAnimation.
            SetFocusMode(FocusCameraMode.FollowTarget, true);
            SetTarget(targetsData.GetActionTargetAtPostion(data.FollowTargetPosition), CameraHighlightPriority.Ignore);
        }

        public override void SetFocus(Vector3 position)
        {
            // Focusing a point selects the action target there and discards pending highlights.
            SetTarget(targetsData.GetActionTargetAtPostion(position), CameraHighlightPriority.QueuedButClearTheList);
        }

        public override void OnGrabStatusChanged(Grabbable who, bool status)
        {
            // The flag is always recorded, but with a gamepad grabbing does not stop or resume
            // highlights.
            isGrabbing = status;

            if (NonVrInput.IsGamepad)
            {
                return;
            }

            if (status)
            {
                // With keyboard and mouse, a grab stops the running highlight and a release plays
                // the next one that waited.
                animations.CancelHighlightAnimation();
            }
            else
            {
                CheckHighlightQueue();
            }
        }

        public Ray GetRayFromFocusPoint(Vector3 focusPoint, Vector3 viewportPoint)
        {
            // Delegated to the animations object.
            return animations.GetRayFromFocusPoint(focusPoint, viewportPoint);
        }
    }
}
