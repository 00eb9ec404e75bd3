/*
 * Plays the camera's highlight animations in the non-VR view. Most Process methods follow the same
 * pattern: read the current yaw, distance and focus position from the shared camera data, work out
 * target values, then run a LeanTween from 0 to 1 whose update callback lerps those values into
 * the data and re-orients the main camera through cameraControl. Only one highlight tween is
 * tracked, in currentAnimationId, and starting a new one cancels the old one first. Before
 * anything moves, a hidden prediction camera is posed at candidate orientations to choose a
 * distance and yaw that keep the target framed and clear of walls. Completion callbacks usually
 * run after a configured post delay, and the updateDistanceBasedOnInput flag is cleared when they
 * do.
 */
using System;
using Boardgame.BoardPiece;
using Prototyping;
using UnityEngine;

namespace Boardgame.NonVR.CameraControl
{
    [Serializable]
    public class FocusCameraAnimations
    {
        private CameraControlSettings settings;
        private NonVrCameraUtils utils;
        /// <summary>
        /// Camera state shared with the rest of the camera code, taken from settings.Data. The
        /// tweens write yaw, the follow target and the focus cache into it on every frame.
        /// </summary>
        private NonVrCameraData data;
        private CameraTargetsData targetsData;
        /// <summary>
        /// Lower and upper bounds, in seconds, that most highlight durations are clamped to after
        /// they are scaled by the time multiplier. For example, a computed 0.4 becomes 0.85 and a
        /// computed 3.1 becomes 2.5.
        /// </summary>
        public const float minAnimSpeed = 0.85f;
        public const float maxAnimSpeed = 2.5f;
        private const bool DebugRaycasts = false;
        /// <summary>
        /// Used by IsWallInTheWayOfPredictionCamera: a ray hit counts as an obstacle only when it
        /// lies more than one unit in front of the raised focus point.
        /// </summary>
        private const float CameraObstacleThreshold = -1f;
        private CameraBehaviorFocus cameraControl;
        /// <summary>
        /// Off-screen camera that is posed at candidate orientations so that framing and wall
        /// checks can be tested without moving the main camera.
        /// </summary>
        private readonly Camera predictionCamera;
        private DesktopInputSettings inputSettings;

        // ==================================================================================
        // ==================================================================================
        // LeanTween

        public bool IsRunning => currentAnimationId != -1;

        /// <summary>
        /// Id of the running highlight tween, or -1 when none is running. IsRunning is derived from
        /// it, and CancelHighlightAnimation cancels through it, so a highlight is only
        /// interruptible if its tween id is stored here.
        /// </summary>
        private int currentAnimationId = -1;

        /// <summary>
        /// Separate id for the focus-cache height tween, so that tween is tracked apart from the
        /// highlight tween.
        /// </summary>
        private int focusCacheAnimationId = -1;

        public CameraHighlightType currentlyPlayedAnimation = CameraHighlightType.None;

        // ==================================================================================
        // ==================================================================================
        // constructor

        public FocusCameraAnimations(CameraBehaviorFocus cameraBehaviorFocus)
        {
            // Starts with no tracked animation, so IsRunning is false and currentlyPlayedAnimation
            // is None before any highlight is played.
            ResetAnimationId();

            cameraControl = cameraBehaviorFocus;
            utils = cameraBehaviorFocus.utils;
            targetsData = utils.gameContext.nonVr.cameraBehaviour.TargetsData;
            settings = utils.gameContext.nonVr.settings.cameraControlSettings;
            inputSettings = utils.gameContext.nonVr.settings.desktopInputSettings;
            data = settings.Data;
            // The prediction camera is disabled so it never renders. It copies the main camera's
            // settings so that its poses and viewport rays use the same projection as the view the
            // player sees.
            predictionCamera = new GameObject("[CameraBehaviorFocus] Prediction camera").AddComponent<Camera>();
            predictionCamera.enabled = false;
            predictionCamera.CopyFrom(utils.camera);
        }

        // ==================================================================================
        // ==================================================================================
        // Update Data

        private void UpdateFollowTargetPosition(Vector3 newPos)
        {
            // Moves the follow target and the camera focus cache together, which keeps them in
            // step during a tween. The position is then passed to
            // targetsData.GetActionTargetAtPostion.
            data.SetFollowTargetPositionAndCameraFocusPositionCache(newPos);
            targetsData.GetActionTargetAtPostion(newPos);
        }

        // ==================================================================================
        // ==================================================================================
        // highlights

        public void ProcessRestoreCameraOrientation(CameraHighlightData highlightData, Action OnAnimationComplete)
        {
            // Returns without a callback when a moderate-priority highlight is not allowed right
            // now.
            if (!settings.CanShowHighlight(ShowHighlightPriority.Moderate))
            {
                return;
            }

            if (highlightData.targetObject == null)
            {
                LogError("Process - RestoreCameraOrientation - incomplete highlight data");
                return;
            }

            // The flag is false for the whole tween, and distance is forced from the interpolation
            // on every frame.
            data.updateDistanceBasedOnInput = false;
            CancelHighlightAnimation();
            Vector3 startPosition = settings.CameraFocusPosition;
            Vector3 targetPosition = highlightData.targetObject.position;
            float fromYawRotation = data.YawAngle;
            // Yaw stays unchanged unless restoreYaw is set, so rotationDiff is 0 in that case and
            // only movement and distance shape the duration.
            float toYawRotation = data.YawAngle;
            if (highlightData.restoreYaw)
            {
                // FigureOutRotationDirection picks the target angle that cameraControl rotates
                // toward from the current yaw. Its result is lerped linearly below.
                toYawRotation = utils.FigureOutRotationDirection(data.YawAngle, settings.UserPreferred.YawAngle);
            }

            float toDistance = settings.UserPreferred.Distance;
            float fromDistance = data.Distance;
            float moveDiff = Vector3.Distance(startPosition, targetPosition);
            float rotationDiff = Mathf.Abs(fromYawRotation - toYawRotation);
            float distanceDiff = Mathf.Abs(fromDistance - toDistance);
            float timeMultiplier = utils.GetTimeMultiplier(moveDiff, rotationDiff, distanceDiff);
            // The multiplier is scaled by 0.7 and then clamped. For example, a multiplier of 2
            // gives 1.4 s, while 5 gives 3.5 s, which is clamped to 2.5 s.
            float animtime = timeMultiplier * 0.7f;
            animtime = Mathf.Clamp(animtime, minAnimSpeed, maxAnimSpeed);
            LogSpam($"Process - RestoreCameraOrientation: {highlightData.Type}, with priority: {highlightData.priority} " +
                    $"- animTime:{animtime} || timeMultiplier: {timeMultiplier}, " + $"moveDiff: {moveDiff}, distanceDiff: {distanceDiff}, rotation diff:{rotationDiff}, toYawRotation:{toYawRotation}");

            currentAnimationId = LeanTween
                .value(0, 1, animtime)
                .setOnUpdate(delegate(float time)
                {
                    // The dissolve effect moves to the target once the tween passes its halfway
                    // point, and it is set again on every later frame.
                    if (time > 0.5f)
                    {
                        settings.SetDissolveEffectPosition(targetPosition);
                    }

                    cameraControl.ForceDistance(Mathf.Lerp(fromDistance, toDistance, time));
                    data.YawAngle = Mathf.Lerp(fromYawRotation, toYawRotation, time);
                    var animTargetPosition = Vector3.Lerp(startPosition, targetPosition, time);
                    UpdateFollowTargetPosition(animTargetPosition);
                    // The order matters: distance and yaw are written first, so
                    // ApplyMainCameraOrientation uses the values for this frame.
                    cameraControl.ApplyMainCameraOrientation(animTargetPosition);
                })
                .setEase(settings.focusBehavior.openDoor.animationType)
                .setOnComplete(() =>
                {
                    cameraControl.SetFocusFollowTargetMode();
                    // The id is cleared before the post delay, so IsRunning is already false while
                    // the delayed callback is waiting.
                    ResetAnimationId();
                    LeanTween.delayedCall(settings.focusBehavior.openDoor.postAnimationDelay, () =>
                    {
                        data.updateDistanceBasedOnInput = false;
                        OnAnimationComplete?.Invoke();
                    });
                })
                .id;
        }

        public void ProcessActionAnimation(CameraHighlightData highlightData, Action onAnimationComplete)
        {
            // Frames the action by moving toward the midpoint of from and to. Completion is routed
            // through ProcessFinishHighlightAnimation, which clears the id and the distance flag
            // before the caller's callback runs.
            LogSpam($"Process - Action Animation: {highlightData.Type}, with priority: {highlightData.priority}");
            HighlightFromPointToPoint(highlightData,
                settings.focusBehavior.action.startDelay,
                settings.focusBehavior.action.postAnimationDelay,
                () => { ProcessFinishHighlightAnimation(onAnimationComplete); }
            );
        }

        public void ProcessEndGameKey(CameraHighlightData highlightData)
        {
            LogSpam($"Process - End Game Key: {highlightData.Type}, with priority: {highlightData.priority}");
            Vector3 startPosition = settings.CameraFocusPosition;

            data.updateDistanceBasedOnInput = false;
            // The multiplier is measured once, from the starting focus to the key position, and is
            // reused to scale the follow-up adjustment time.
            float moveDiff = Vector3.Distance(startPosition, highlightData.to);
            float timeMultiplier = utils.GetTimeMultiplier(moveDiff, 0);
            LogSpam($"Process - End Game Key: moveDiff: {moveDiff}  timeMultiplier: {timeMultiplier}  rotationDiff: 0");

            // No start delay is passed here. The end-game start delay is applied to the follow-up
            // tween instead.
            HighlightFromPointToPoint(highlightData,
                0,
                settings.focusBehavior.endGameKey.postAnimationDelay,
                delegate
                {
                    // The captured start position is re-read, because the first highlight may have
                    // moved the focus toward the midpoint.
                    startPosition = settings.CameraFocusPosition;

                    // The id of this follow-up tween is not stored, so IsRunning stays false while
                    // it plays and CancelHighlightAnimation does not affect it.
                    LeanTween.value(0f, 1f, settings.focusBehavior.endGameKey.cameraAdjustmentTime * timeMultiplier)
                        .setOnUpdate(delegate(float time)
                        {
                            var animTargetPosition = Vector3.Lerp(startPosition, highlightData.to, time);
                            UpdateFollowTargetPosition(animTargetPosition);
                            // Only the focus point moves in this tween. Pitch is recomputed from
                            // the current distance on each frame before the camera is oriented.
                            cameraControl.UpdatePitchAngleBasedOnDistance();
                            cameraControl.ApplyMainCameraOrientation(animTargetPosition);
                        })
                        .setDelay(settings.focusBehavior.endGameKey.startDelay)
                        .setEase(settings.focusBehavior.endGameKey.animationType);
                }
            );
        }

        public void ProcessMoveAnimation(CameraHighlightData highlightData, Action onAnimationComplete)
        {
            LogSpam($"Process - Move Animation: {highlightData.Type}, with priority: {highlightData.priority}");
            // Set to true so the update below never forces distance, which leaves distance under
            // input control while the camera glides to the destination.
            data.updateDistanceBasedOnInput = true;
            CancelHighlightAnimation();
            Vector3 startPosition = settings.CameraFocusPosition;
            Vector3 targetPosition = highlightData.to;
            float moveDiff = Vector3.Distance(startPosition, targetPosition);
            float timeMultiplier = utils.GetTimeMultiplier(moveDiff, 0);
            // For example, an adjustment time of 0.5 and a multiplier of 3 give 1.5 s, which lies
            // within the clamp range.
            float animTime = settings.focusBehavior.move.cameraAdjustmentTime * timeMultiplier;
            animTime = Mathf.Clamp(animTime, minAnimSpeed, maxAnimSpeed);
            LogSpam($"Process - Move Animation - animTime: {animTime} || moveDiff: {moveDiff}  timeMultiplier: {timeMultiplier}  rotationDiff: 0");

            CancelHighlightAnimation();

            currentAnimationId = LeanTween
                .value(0, 1, animTime)
                .setOnUpdate(delegate(float time)
                {
                    if (time > 0.5f)
                    {
                        settings.SetDissolveEffectPosition(targetPosition);
                    }

                    var animTargetPosition = Vector3.Lerp(startPosition, targetPosition, time);
                    UpdateFollowTargetPosition(animTargetPosition);
                    cameraControl.ApplyMainCameraOrientation(animTargetPosition);
                })
                .setDelay(settings.focusBehavior.move.startDelay)
                .setEase(settings.focusBehavior.move.animationType)
                .setOnComplete(() =>
                {
                    // The id is cleared first, then the post delay passes before the shared finish
                    // routine runs the callback.
                    ResetAnimationId();
                    LeanTween.delayedCall(settings.focusBehavior.move.postAnimationDelay, () => { ProcessFinishHighlightAnimation(onAnimationComplete); });
                })
                .id;
        }

        public void ProcessRefocusHero(CameraHighlightData highlightData, Action onAnimationComplete)
        {
            // Returns without invoking onAnimationComplete when there is no hero or the user is
            // steering the camera.
            if (highlightData.targetObject == null || settings.IsUserManipulatingTheCamera)
            {
                return;
            }

            LogSpam($"Process - refocus Hero: {highlightData.targetObject.name}, with priority: {highlightData.priority}");
            data.updateDistanceBasedOnInput = true;
            float toYawRotation = data.YawAngle;
            float heroTargetYawRotation = 0;
            // Only queued priorities get a yaw suggestion: behind the hero, at its heading plus
            // 180. Other priorities pass 0, which AdjustRotationToAvoidWalls treats as no
            // suggestion.
            if (highlightData.priority == CameraHighlightPriority.QueuedButClearTheList ||
                highlightData.priority == CameraHighlightPriority.Queued)
            {
                heroTargetYawRotation = highlightData.targetObject.eulerAngles.y + 180f;
            }

            // Starts from the current yaw and only turns if walls block the view at the current
            // distance.
            toYawRotation = AdjustRotationToAvoidWalls(toYawRotation, data.Distance, highlightData.targetObject.position, heroTargetYawRotation);
            toYawRotation = utils.FigureOutRotationDirection(data.YawAngle, toYawRotation);
            float fromYawRotation = data.YawAngle;
            Vector3 startPosition = settings.CameraFocusPosition;
            Vector3 targetPosition = highlightData.targetObject.position;

            CancelHighlightAnimation();
            float moveDiff = Vector3.Distance(startPosition, targetPosition);
            float rotationDiff2 = Mathf.Abs(fromYawRotation - toYawRotation);
            float timeMultiplier = utils.GetTimeMultiplier(moveDiff, rotationDiff2);
            float animTime = settings.focusBehavior.focusHero.cameraAdjustmentTime * timeMultiplier;
            animTime = Mathf.Clamp(animTime, minAnimSpeed, maxAnimSpeed);
            LogSpam($"Process - refocus Hero: animTime: {animTime} || moveDiff: {moveDiff}  timeMultiplier: {timeMultiplier}  rotationDiff: {rotationDiff2}");

            currentAnimationId = LeanTween
                .value(0, 1, animTime)
                .setOnUpdate(delegate(float time)
                {
                    if (time > 0.5f)
                    {
                        settings.SetDissolveEffectPosition(targetPosition);
                    }

                    data.YawAngle = Mathf.Lerp(fromYawRotation, toYawRotation, time);
                    var animTargetPosition = Vector3.Lerp(startPosition, targetPosition, time);
                    UpdateFollowTargetPosition(animTargetPosition);
                    cameraControl.ApplyMainCameraOrientation(animTargetPosition);
                })
                .setEase(settings.focusBehavior.focusHero.animationType)
                .setDelay(highlightData.priority == CameraHighlightPriority.Immediately ? 0 : settings.focusBehavior.focusHero.startDelay)
                .setOnComplete(() =>
                {
                    ResetAnimationId();
                    // The target may have been destroyed while the tween ran, in which case follow
                    // mode is not entered but the callback still fires.
                    if (highlightData.targetObject != null)
                    {
                        cameraControl.SetFocusFollowTargetMode();
                    }

                    data.updateDistanceBasedOnInput = false;
                    onAnimationComplete?.Invoke();
                })
                .id;
        }

        public void ProcessInteractableDiscovered(CameraHighlightData highlightData, Action onAnimationComplete)
        {
            // Returns without a callback when there is no target or the user is steering the
            // camera.
            if (highlightData.targetObject == null || settings.IsUserManipulatingTheCamera)
            {
                return;
            }

            data.updateDistanceBasedOnInput = false;
            LogSpam($"Process - {highlightData.Type}: {highlightData.targetObject.name}, with priority: {highlightData.priority}");
            CancelHighlightAnimation();
            Vector3 startPosition = settings.CameraFocusPosition;
            Vector3 targetPosition = highlightData.targetObject.position;
            // Frames the object's CharacterHeightMarker child when one is found. Otherwise the
            // object's own transform is used for the yaw.
            Transform targetA = utils.TryGetComponentOnTaggedGameObject<Transform>(BoardPieceTag.Tags.CharacterHeightMarker, highlightData.targetObject.gameObject);
            if (targetA == null)
            {
                targetA = highlightData.targetObject;
            }

            float fromDistance = data.Distance;
            float toDistance = settings.interactableHighlightDefaultDistance;
            // Limits how far the camera may zoom in. For example, from 15 with a default of 8 and
            // a limit of 4, the target distance becomes 11. Zooming out is not limited.
            if (fromDistance - toDistance > settings.maxDistanceChangeWhileInteractableHighlight)
            {
                toDistance = fromDistance - settings.maxDistanceChangeWhileInteractableHighlight;
            }

            float toYawRotation = Quaternion.LookRotation(-targetA.forward).eulerAngles.y;
            // The integer overload of Random.Range excludes the upper bound, so the offset is a
            // whole number from -30 to 29 degrees.
            toYawRotation += UnityEngine.Random.Range(-30, 30);
            float fromYawRotation = data.YawAngle;
            toYawRotation = utils.FigureOutRotationDirection(fromYawRotation, toYawRotation);
            float moveDiff = Vector3.Distance(startPosition, targetPosition);
            float rotationDiff = Mathf.Abs(fromYawRotation - toYawRotation);
            float distanceDiff = Mathf.Abs(fromDistance - toDistance);
            float timeMultiplier = utils.GetTimeMultiplier(moveDiff, rotationDiff, distanceDiff);
            float animTime = settings.focusBehavior.interactableDiscovered.cameraAdjustmentTime * timeMultiplier;
            LeanTweenType easeType = settings.focusBehavior.interactableDiscovered.animationType;
            animTime = Mathf.Clamp(animTime, minAnimSpeed, maxAnimSpeed);

            LogSpam($"Processing - {highlightData.Type} - animTime: {animTime} || moveDiff: {moveDiff}  timeMuliplier: {timeMultiplier}  rotationDiff: {rotationDiff}");
            currentAnimationId = LeanTween
                .value(0, 1, animTime)
                .setOnUpdate(delegate(float time)
                {
                    if (time > 0.5f)
                    {
                        settings.SetDissolveEffectPosition(targetPosition);
                    }

                    // The yaw is wrapped with % 360 so the stored angle does not grow past a full
                    // turn. For example, 370 becomes 10.
                    data.YawAngle = Mathf.Lerp(fromYawRotation, toYawRotation, time) % 360f;
                    cameraControl.ForceDistance(Mathf.Lerp(fromDistance, toDistance, time));
                    var animTargetPosition = Vector3.Lerp(startPosition, targetPosition, time);
                    UpdateFollowTargetPosition(animTargetPosition);
                    cameraControl.ApplyMainCameraOrientation(animTargetPosition);
                })
                .setEase(easeType)
                .setOnComplete(delegate
                {
                    cameraControl.SetFocusFollowTargetMode();
                    // The id is cleared only after the post delay, so IsRunning stays true, and
                    // other highlights see one running, until the callback fires.
                    LeanTween.delayedCall(settings.focusBehavior.interactableDiscovered.postAnimationDelay, () =>
                    {
                        ResetAnimationId();
                        data.updateDistanceBasedOnInput = false;
                        onAnimationComplete?.Invoke();
                    });
                })
                .id;
        }

        public void ProcessExternalAnimation(CameraHighlightData cameraHighlightData, Action onAnimationComplete)
        {
            // Anything that is not ExternalCameraHighlightData, or any call made while the user
            // steers the camera, completes at once so the caller is not left waiting.
            if (cameraHighlightData is ExternalCameraHighlightData highlightData == false || settings.IsUserManipulatingTheCamera)
            {
                onAnimationComplete?.Invoke();
                return;
            }

            data.updateDistanceBasedOnInput = false;
            LogSpam($"Process - {highlightData.Type}: with priority: {highlightData.priority}");
            CancelHighlightAnimation();

            Vector3 startPosition = settings.CameraFocusPosition;
            Vector3 targetPosition = highlightData.to;
            if (highlightData.targetObject != null)
            {
                // A tracked object overrides the fixed destination, and it is re-read on every
                // frame below.
                targetPosition = highlightData.targetObject.transform.position;
            }

            float fromDistance = data.Distance;
            float toDistance = highlightData.disance;
            // -1 is the marker for "not set" in distance, yawAngle and yawRotation, and it means
            // "keep the current value".
            if (highlightData.disance == -1f)
            {
                toDistance = fromDistance;
            }

            float fromYawAngle = data.YawAngle;
            float toYawAngle = data.YawAngle;
            // An absolute yawAngle wins over a relative yawRotation. For example, with the current
            // yaw at 350 and yawRotation at 30, the target is 380, which the update wraps to 20.
            if (highlightData.yawAngle != -1f)
            {
                toYawAngle = highlightData.yawAngle;
                toYawAngle = utils.FigureOutRotationDirection(fromYawAngle, toYawAngle);
            }
            else if (highlightData.yawRotation != -1f)
            {
                toYawAngle = data.YawAngle + highlightData.yawRotation;
            }
            else
            {
                Log("External animation rotation angle wasn't set");
            }

            float moveDiff = Vector3.Distance(startPosition, targetPosition);
            float rotationDiff = Mathf.Abs(fromYawAngle - toYawAngle);
            float distanceDiff = Mathf.Abs(fromDistance - toDistance);
            float timeMultiplier = utils.GetTimeMultiplier(moveDiff, rotationDiff, distanceDiff);
            // Falls back to one second. A fixed animationTime is preferred, then a
            // per-distance-unit time scaled by the multiplier. Neither is clamped.
            float animTime = 1f;
            if (highlightData.animationTime > 0f)
            {
                animTime = highlightData.animationTime;
            }
            else if (highlightData.animationTimePerDistanceUnit > 0f)
            {
                animTime = highlightData.animationTimePerDistanceUnit * timeMultiplier;
            }
            else
            {
                LogError("Given animation time wasn't set!");
            }

            LeanTweenType easeType = highlightData.animationType;
            // notUsed means the caller supplied no ease, so the configured default for external
            // animations is used.
            if (easeType == LeanTweenType.notUsed)
            {
                easeType = settings.focusBehavior.externalAnimationDefaults.animationType;
            }

            LogSpam($"Processing - {highlightData.Type} - animTime: {animTime} || moveDiff: {moveDiff}  timeMultiplier: {timeMultiplier}  rotationDiff: {rotationDiff}");
            currentAnimationId = LeanTween
                .value(0, 1, animTime)
                .setDelay(highlightData.delay)
                .setOnUpdate(delegate(float time)
                {
                    data.YawAngle = Mathf.Lerp(fromYawAngle, toYawAngle, time) % 360f;
                    cameraControl.ForceDistance(Mathf.Lerp(fromDistance, toDistance, time));
                    // handle tracked object if it was moving
                    if (highlightData.targetObject != null)
                    {
                        // Re-reading the position lets the lerp end on a moving object. The start
                        // point stays fixed.
                        targetPosition = highlightData.targetObject.position;
                    }

                    var animTargetPosition = Vector3.Lerp(startPosition, targetPosition, time);
                    UpdateFollowTargetPosition(animTargetPosition);
                    cameraControl.ApplyMainCameraOrientation(animTargetPosition);
                    if (time > 0.5f)
                    {
                        settings.SetDissolveEffectPosition(targetPosition);
                    }
                })
                .setEase(easeType)
                .setOnComplete(delegate
                {
                    // The switch to follow mode and the id reset both wait for postDelay, so
                    // IsRunning stays true until then.
                    LeanTween.delayedCall(highlightData.postDelay, () =>
                    {
                        cameraControl.SetFocusFollowTargetMode();
                        ResetAnimationId();
                        data.updateDistanceBasedOnInput = false;
                        onAnimationComplete?.Invoke();
                    });
                })
                .id;
        }

        public void ProcessInteractWithDoor(CameraHighlightData highlightData, Action onAnimationComplete)
        {
            // Fails without invoking the callback when the door is missing.
            if (highlightData.targetObject == null)
            {
                LogError("Process - Interact With Door - incomplete highlight data");
                return;
            }

            data.updateDistanceBasedOnInput = false;
            LogSpam($"Process - Interact With Door: {highlightData.Type}, with priority: {highlightData.priority}");
            // This is the horizontal direction from the actor at from to the door. It is used only
            // to decide which side of the door the camera looks from.
            Vector3 actorToDoor = Vector3.ProjectOnPlane(highlightData.targetObject.position - highlightData.from, Vector3.up);
            Transform tagetObject = utils.TryGetComponentOnTaggedGameObject<Transform>(BoardPieceTag.Tags.CharacterHeightMarker, highlightData.targetObject.gameObject);
            if (tagetObject == null)
            {
                // Without the marker there is no facing to align to, so the method fails and no
                // callback fires.
                LogError("Missing CharacterHeightMarker tag on door " + highlightData.targetObject.name);
                return;
            }

            // The marker's forward axis is flipped when it points back toward the actor, so the
            // camera looks the same way the actor moves through the door.
            Vector3 viewDirection = (tagetObject.transform.position + tagetObject.forward - tagetObject.transform.position).normalized;
            if (Vector3.Dot(viewDirection, actorToDoor) < 0f)
            {
                viewDirection *= -1f;
            }

            float yawAngle = data.YawAngle;
            yawAngle = Quaternion.LookRotation(viewDirection, Vector3.up).eulerAngles.y;
            // Random.Range(int, int) gives a whole-degree offset from -20 to 19.
            yawAngle += UnityEngine.Random.Range(-20, 20);
            yawAngle = utils.FigureOutRotationDirection(data.YawAngle, yawAngle);
            Vector3 startPosition = settings.CameraFocusPosition;
            Vector3 targetPosition = highlightData.targetObject.position;
            float fromYawRotation = data.YawAngle;
            float toYawRotation = yawAngle;
            float fromDistance = data.Distance;
            // A fixed distance of 5 is the zoom target, and it is applied only for
            // InteractWithExit. Other types keep their current distance.
            float toDistance = 5f;
            CancelHighlightAnimation();

            float moveDiff = Vector3.Distance(startPosition, targetPosition);
            float rotationDiff = Mathf.Abs(fromYawRotation - toYawRotation);
            float timeMultiplier = utils.GetTimeMultiplier(moveDiff, rotationDiff);
            float animTime = settings.focusBehavior.openDoor.cameraAdjustmentTime * timeMultiplier;
            animTime = Mathf.Clamp(animTime, minAnimSpeed, maxAnimSpeed);
            LogSpam($"Process - Interact With Door - animTime: {animTime} || moveDiff: {moveDiff}  distanceDiff:0  rotationDiff: {rotationDiff}");
            // The dissolve is placed at the actor at the start of the tween, unlike the other
            // highlights, which place it at the target halfway through.
            settings.SetDissolveEffectPosition(highlightData.from);
            currentAnimationId = LeanTween
                .value(0, 1, animTime)
                .setOnUpdate(delegate(float time)
                {
                    if (highlightData.Type == CameraHighlightType.InteractWithExit)
                    {
                        cameraControl.ForceDistance(Mathf.Lerp(fromDistance, toDistance, time));
                    }

                    data.YawAngle = Mathf.Lerp(fromYawRotation, toYawRotation, time);
                    var animTargetPosition = Vector3.Lerp(startPosition, targetPosition, time);
                    UpdateFollowTargetPosition(animTargetPosition);
                    cameraControl.ApplyMainCameraOrientation(animTargetPosition);
                })
                .setEase(settings.focusBehavior.openDoor.animationType)
                .setOnComplete(() =>
                {
                    cameraControl.SetFocusFollowTargetMode();
                    ResetAnimationId();
                    LeanTween.delayedCall(settings.focusBehavior.openDoor.postAnimationDelay, () =>
                    {
                        data.updateDistanceBasedOnInput = false;
                        onAnimationComplete?.Invoke();
                    });
                })
                .id;
        }

        /// <summary>
        /// Shared end step: clears the distance flag and the id, then calls the callback. It also
        /// works when no tween is running.
        /// </summary>
        public void ProcessFinishHighlightAnimation(Action onAnimationComplete)
        {
            LogSpam("Process - Finish Highlight Animation");
            data.updateDistanceBasedOnInput = false;
            ResetAnimationId();
            onAnimationComplete?.Invoke();
        }

        // ==================================================================================
        // ==================================================================================
        // HIGHLIGHT UTILS

        private void HighlightFromPointToPoint(CameraHighlightData highlightData, float startDelay, float endDelay,
            Action onCompleteAnimation)
        {
            LogSpam("Process - Highlight From Point ToPoint");
            float fromYawRotation = data.YawAngle;
            // Aims the yaw along the from-to line. RotateClosestToAngle is given 90 and the
            // current yaw, and its result is then turned into a direction-aware target.
            float toYawRotation = utils.CalculateYawAngle(highlightData.from, highlightData.to);
            toYawRotation = utils.RotateClosestToAngle(90f, toYawRotation, data.YawAngle);
            toYawRotation = utils.FigureOutRotationDirection(data.YawAngle, toYawRotation);
            float yawDelta = Mathf.Abs(toYawRotation - data.YawAngle);
            LogSpam("Process - Highlight From Point ToPoint angle: " + yawDelta);
            float fromToDistance = Vector3.Distance(highlightData.to, highlightData.from);
            Vector3 startPosition = settings.CameraFocusPosition;
            // The camera aims at the midpoint of the action. For example, from (0,0,0) to (6,0,0)
            // gives (3,0,0).
            Vector3 targetPosition = highlightData.from + (highlightData.to - highlightData.from).normalized * fromToDistance * 0.5f;
            float cameraTargetDistance = Vector3.Distance(startPosition, targetPosition);

            // When the focus is already within 2 units of the midpoint, the highlight is dropped
            // if the focus also sits within 0.2 of to. Otherwise the target moves on to to.
            if (cameraTargetDistance < 2f)
            {
                // anim is too small
                if (Vector3.Distance(highlightData.to, settings.CameraFocusPosition) < 0.2f)
                {
                    LogWarning($"Ignoring animation, action dist: {fromToDistance},  camera move dist: {cameraTargetDistance}");
                    onCompleteAnimation?.Invoke();
                    return;
                }

                targetPosition = highlightData.to;
            }

            float focusDistance = Vector3.Distance(settings.CameraFocusPosition, targetPosition);
            LogSpam($"Process - Highlight From Point To Point: {highlightData.Type}, with priority: {highlightData.priority}. Distance Between Focus And Target: {focusDistance}");

            // Skips the highlight when the target is within two units, but still reports completion.
            if (focusDistance < 2f)
            {
                data.updateDistanceBasedOnInput = false;
                onCompleteAnimation?.Invoke();
                return;
            }

            // Despite the name, horizontal is the full 3D distance. For example, an action 4 units
            // long puts the midpoint 2 from to, which is below 3, so the target becomes to
            // whenever the heights differ by less than 1.
            float horizontal = Vector3.Distance(highlightData.to, targetPosition);
            float vertical = Mathf.Abs(highlightData.to.y - targetPosition.y);
            if (horizontal < 3f && vertical < 1f)
            {
                targetPosition = highlightData.to;
            }

            float fromDistance = data.Distance;
            float toDistance = data.Distance;
            int iterations = 0;
            const int MaxIterations = 15;
            // The prediction camera is posed at the final target with the current distance, then
            // stepped one unit at a time for up to 15 steps until the action fits the frame.
            ApplyPredictionCameraOrientation(targetPosition, toYawRotation, toDistance);
            if (utils.IsCameraToFar(highlightData, predictionCamera))
            {
                for (; utils.IsCameraToFar(highlightData, predictionCamera) && iterations < MaxIterations; iterations++)
                {
                    toDistance--;
                    ApplyPredictionCameraOrientation(targetPosition, toYawRotation, toDistance);
                }
            }
            else if (utils.IsCameraToClose(highlightData, predictionCamera))
            {
                for (; utils.IsCameraToClose(highlightData, predictionCamera) && iterations < MaxIterations; iterations++)
                {
                    toDistance++;
                    ApplyPredictionCameraOrientation(targetPosition, toYawRotation, toDistance);
                }

                iterations = 0;
            }
            else
            {
                // The framing already fits, so distance is left to input, and the update below
                // never forces it.
                data.updateDistanceBasedOnInput = true;
            }

            // For example, a search that reaches 6 from a starting distance of 12, with a change
            // limit of 4, ends at 8, because only zooming in is limited.
            toDistance = Mathf.Clamp(toDistance, settings.focusBehavior.minDistanceForActionAnimation, settings.MaxDistance);
            if (fromDistance - toDistance > settings.maxDistanceChangeWhileActionHighlight)
            {
                toDistance = fromDistance - settings.maxDistanceChangeWhileActionHighlight;
            }

            // The wall check runs at the final distance and target, so the yaw chosen clears
            // obstacles for the pose the tween ends in.
            toYawRotation = AdjustRotationToAvoidWalls(toYawRotation, toDistance, targetPosition);
            toYawRotation = utils.FigureOutRotationDirection(data.YawAngle, toYawRotation);
            CancelHighlightAnimation();
            // The move difference is measured to to, not to the possibly shortened target
            // position, so the duration reflects the full action length.
            float moveDiff = Vector3.Distance(startPosition, highlightData.to);
            float rotationDiff = Mathf.Abs(fromYawRotation - toYawRotation);
            float distanceDiff = Mathf.Abs(fromDistance - toDistance);
            float timeMultiplier = utils.GetTimeMultiplier(moveDiff, rotationDiff, distanceDiff);
            float animTime = settings.focusBehavior.action.cameraAdjustmentTime * timeMultiplier;
            animTime = Mathf.Clamp(animTime, minAnimSpeed, maxAnimSpeed);
            LogSpam($"Process - Highlight From Point To Point - animTime:{animTime} || timeMuliplier: {timeMultiplier}, " +
                    $"moveDiff: {moveDiff}, distanceDiff: {distanceDiff}, rotation diff:{rotationDiff}, toYawRotation:{toYawRotation}");

            currentAnimationId = LeanTween
                .value(0, 1, animTime)
                .setOnUpdate(delegate(float time)
                {
                    if (time > 0.5f)
                    {
                        settings.SetDissolveEffectPosition(highlightData.to);
                    }

                    data.YawAngle = Mathf.Lerp(fromYawRotation, toYawRotation, time);
                    // This is false whenever the search above changed the distance, so the tween
                    // zooms. It is true when the framing already fit, so the player keeps control
                    // of distance.
                    if (!data.updateDistanceBasedOnInput)
                    {
                        cameraControl.ForceDistance(Mathf.Lerp(fromDistance, toDistance, time));
                    }

                    var animTargetPosition = Vector3.Lerp(startPosition, targetPosition, time);
                    UpdateFollowTargetPosition(animTargetPosition);
                    cameraControl.ApplyMainCameraOrientation(animTargetPosition);
                })
                .setDelay(startDelay)
                .setEase(settings.focusBehavior.action.animationType)
                .setOnComplete(delegate
                {
                    ResetAnimationId();
                    // The id is cleared before endDelay, and the distance flag is cleared only
                    // after it.
                    LeanTween.delayedCall(endDelay, delegate
                    {
                        data.updateDistanceBasedOnInput = false;
                        onCompleteAnimation?.Invoke();
                    });
                })
                .id;
        }

        public void ProcessGamepadHeroMoveAnimation(CameraHighlightData highlightData, Action onAnimationComplete)
        {
            // The configured time is used as the whole tween duration. It is not scaled by the
            // from-to distance.
            float animTime = settings.cameraAnimationTimeForTileMovementPerOneMeter;
            CancelHighlightAnimation();
            // Only the follow target is tweened. The focus mode is set to FollowTarget first, and
            // main camera orientation is not applied here.
            cameraControl.SetFocusMode(FocusCameraMode.FollowTarget, false);
            currentAnimationId = LeanTween
                .value(0, 1, animTime)
                .setOnUpdate(delegate(float t)
                {
                    var animTargetPosition = Vector3.Lerp(highlightData.from, highlightData.to, t);
                    UpdateFollowTargetPosition(animTargetPosition);
                })
                .setOnComplete(delegate
                {
                    ResetAnimationId();
                    onAnimationComplete?.Invoke();
                })
                .setEase(settings.cameraAnimationForTileTweenType)
                .id;
        }

        public void CancelHighlightAnimation()
        {
            if (!IsRunning)
            {
                return;
            }

            // With callOnComplete set to false, the cancelled tween's completion callback, and
            // with it the caller's onAnimationComplete, never runs.
            LeanTween.cancel(currentAnimationId, false);
            ResetAnimationId();
            // The focus cache is snapped to where the follow target stopped mid-tween, so the next
            // animation starts from the camera's actual focus.
            data.SetCameraFocusPositionCache(data.FollowTargetPosition);
        }

        public void AnimateFocusCacheYPosition(float height)
        {
            float heighDelta = Mathf.Abs(data.CameraFocusPositionCache.y - height);
            // Height changes are skipped while a highlight is running, and changes under 0.05
            // units are ignored.
            if (IsRunning || heighDelta < 0.05f)
            {
                return;
            }

            CancelFocusCacheTransitionAnimation();
            float from = data.CameraFocusPositionCache.y;
            float to = height;
            // The duration scales with the height change. For example, 0.5 s per unit over a 2
            // unit change gives 1 s.
            focusCacheAnimationId = LeanTween
                .value(0, 1, settings.cameraHeightAnimationTime * heighDelta)
                .setOnUpdate(delegate(float t)
                {
                    // A highlight that starts mid-tween stops this tween on its next update, and
                    // the highlight then owns the focus cache.
                    if (IsRunning)
                    {
                        CancelFocusCacheTransitionAnimation();
                    }

                    // LerpUnclamped does not clamp t to the 0..1 range.
                    data.SetCameraFocusYPositionCache(Mathf.LerpUnclamped(from, to, t));
                })
                .setOnComplete(delegate { ResetAnimationId(); })
                .id;
        }

        // determines how the camera will adjust Yaw rotation based on environment around a hero
        // currently it's the same algorithm for all the heroes
        private float AdjustRotationToAvoidWalls(float toYawRotation, float toDistance, Vector3 targetPosition, float yawRotationSuggestion = 0f)
        {
            // Beyond ignoreWallsDistance, the yaw is returned unchanged without any wall checks.
            if (toDistance > settings.ignoreWallsDistance)
            {
                return toYawRotation;
            }

            int stepsRight = 0;
            float extraAngleOffset = 0f;

            ApplyPredictionCameraOrientation(targetPosition, toYawRotation, toDistance);
            if (IsWallInTheWayOfPredictionCamera(targetPosition) == true)
            {
                // move to the starting position
                if (yawRotationSuggestion != 0f)
                {
                    // When the initial pose is blocked and a suggestion was given, the search
                    // restarts from the suggestion with a random offset of ±20 degrees. A
                    // suggestion of exactly 0 is treated as none.
                    toYawRotation = utils.CleanUpAngle(yawRotationSuggestion + UnityEngine.Random.Range(-20f, 20f));
                    ApplyPredictionCameraOrientation(targetPosition, toYawRotation, toDistance);
                }
            }

            // check if camera has a clear view of the toon
            while (IsWallInTheWayOfPredictionCamera(targetPosition) == true)
            {
                // The offset grows on each pass, and the whole offset is added to the yaw. With a
                // 15 degree step the yaw moves by 15, then 45, then 90 in total. The loop stops
                // once the offset reaches 360.
                extraAngleOffset += settings.focusBehavior.lookForRightAngleOffset;

                toYawRotation += extraAngleOffset;
                ApplyPredictionCameraOrientation(targetPosition, toYawRotation, toDistance);

                stepsRight++;

                if (extraAngleOffset >= 360f)
                {
                    break;
                }
            }

            // The first pose tested was already clear, which is either the incoming yaw or the
            // suggested yaw.
            if (stepsRight == 0)
            {
                Log("Current rotation is correct;");
                return toYawRotation;
            }

            float theGoodFirstRotation = toYawRotation;
            int stepsLeft = 0;
            // Probes up to four more fixed steps past the first clear yaw, counting how many of
            // them stay clear, to measure the width of the open arc.
            for (int i = 0; i < 4; i++)
            {
                toYawRotation += settings.focusBehavior.lookForRightAngleOffset;
                ApplyPredictionCameraOrientation(targetPosition, toYawRotation, toDistance);
                if (IsWallInTheWayOfPredictionCamera(targetPosition) == true)
                {
                    break;
                }

                stepsLeft++;
            }

            if (stepsLeft > 0)
            {
                // Aims at the middle of the clear arc. For example, four clear steps of 15 degrees
                // add 30 degrees to the first clear yaw.
                toYawRotation = theGoodFirstRotation + ((stepsLeft * 0.5f) * settings.focusBehavior.lookForRightAngleOffset);
            }
            else
            {
                toYawRotation = theGoodFirstRotation;
            }

            // This leaves the prediction camera posed at the first clear yaw, not at the adjusted
            // value that is returned.
            ApplyPredictionCameraOrientation(targetPosition, theGoodFirstRotation, toDistance);
            Log($"Found rotation in {stepsRight} iterations and adjust it in next {stepsLeft} steps");
            return toYawRotation;
        }

        private bool IsWallInTheWayOfPredictionCamera(Vector3 focusPoint)
        {
            Vector3 cameraPosition = predictionCamera.transform.position;
            Ray ray = new Ray(cameraPosition, predictionCamera.transform.forward);
            // Casts along the prediction camera's view direction against the focus detection mask,
            // with no length limit.
            if (Physics.Raycast(ray, out var raycastHit, float.MaxValue, (int)inputSettings.focusCamerasDetectionMask))
            {
                float distanceToHit = Vector3.Distance(cameraPosition, raycastHit.point);
                // The focus point is raised by one unit before the comparison. For example, with
                // that point 10 units away, a hit at 8.5 gives -1.5 and counts as a wall, while a
                // hit at 9.5 gives -0.5 and does not.
                float distanceToFocusPoint = Vector3.Distance(cameraPosition, focusPoint + Vector3.up);
                float result = distanceToHit - distanceToFocusPoint;
                bool cameraObstacle = result < CameraObstacleThreshold;
                DrawLine(ray.origin, ray.origin + ray.direction * 10f, cameraObstacle == true ? Color.red : Color.green, 3f);
                return cameraObstacle;
            }

            DrawLine(ray.origin, ray.origin + ray.direction * 10f, Color.yellow, 3f);
            // When nothing is hit, nothing counts as blocking.
            return false;
        }

        private void ApplyPredictionCameraOrientation(Vector3 focusPoint, float yawAngle, float distance)
        {
            // Pitch is derived from distance, so every prediction pose matches the pitch the main
            // camera would use at that distance.
            float pitchAngle = utils.GetPitchAngle(distance);
            cameraControl.ApplyCameraOrientation(focusPoint, pitchAngle, yawAngle, distance, predictionCamera.transform);
        }

        /// <summary>
        /// Poses the prediction camera at the given focus point with the current yaw and distance,
        /// then returns the ray through a viewport point (0 to 1 on each axis) as the main camera
        /// would see it from there.
        /// </summary>
        public Ray GetRayFromFocusPoint(Vector3 focusPoint, Vector3 viewportPoint)
        {
            float pitchAngle = utils.GetPitchAngle(data.Distance);
            cameraControl.ApplyCameraOrientation(focusPoint, pitchAngle, data.YawAngle, data.Distance, predictionCamera.transform);
            return predictionCamera.ViewportPointToRay(viewportPoint);
        }

        // ==================================================================================
        // ==================================================================================
        // LeanTween

        private void ResetAnimationId()
        {
            // Clears the highlight id and currentlyPlayedAnimation together, which makes IsRunning
            // false.
            currentAnimationId = -1;
            currentlyPlayedAnimation = CameraHighlightType.None;
        }

        private void CancelFocusCacheTransitionAnimation()
        {
            if (focusCacheAnimationId != -1)
            {
                // Cancels the height tween without running its completion callback. The stored id
                // is not reset here.
                LeanTween.cancel(focusCacheAnimationId, false);
            }
        }

        // ==================================================================================
        // ==================================================================================
        // log
        private void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }

        private void Log(string text)
        {
        }

        private void LogSpam(string text)
        {
        }

        private void LogWarning(string text)
        {
        }

        private void LogError(string text)
        {
            Prototyping.RG.LogError(GetType().Name, text);
        }
    }
}
