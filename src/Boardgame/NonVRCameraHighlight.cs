/*
 * Passes camera focus and highlight requests from game code to whichever non-VR camera controller
 * subscribes to these static events. The focus and highlight methods raise their events only on
 * non-VR platforms, so on VR they silently do nothing; the refocus and focus-position methods fire
 * on any platform. The RunCameraHighlight overloads differ only in how they fill
 * ExternalCameraHighlightData before handing it to RunHighlight. If no handler is subscribed,
 * every call does nothing.
 */
namespace Boardgame
{
    using Boardgame.NonVR;
    using Boardgame.Data;
    using Prototyping;

    using System;
    using UnityEngine;

    using Vector3 = UnityEngine.Vector3;

    /// <summary>
    /// The float fields default to -1, which is the value a request keeps when a helper below
    /// leaves a field unset.
    /// </summary>
    public class ExternalCameraHighlightData : NonVR.CameraControl.CameraHighlightData
    {
        public LeanTweenType animationType;
        public bool refocusHeroOnComplete;
        public bool lockHighlightsInThisLevel;
        public bool endLevelAnimation;
        public float delay;
        public float postDelay;

        public float animationTimePerDistanceUnit = -1f;
        public float animationTime = -1f;
        public float disance = -1f;
        public float yawAngle = -1f;
        public float yawRotation = -1f;

        public override CameraHighlightType Type => CameraHighlightType.ExternalAnimation;
        /// <summary>
        /// Defaults to High; none of the helpers below change it.
        /// </summary>
        public ShowHighlightPriority showHighlightPriority = ShowHighlightPriority.High;
    }

    public static class NonVRCameraHighlight
    {
        /// <summary>
        /// Subscribers receive the tile, then the yaw angle, then the distance.
        /// </summary>
        public static event Action<IntPoint2D, float, float> FixedFocusTile;
        public static event Action<Vector3, float, float> FixedFocusPosition;
        public static event Action<ExternalCameraHighlightData> RunExternalHighlight;
        public static event Action<CameraHighlightPriority> RefocusThisTurnHero;
        public static event Action<Vector3> UpdateFocusPosition;

        public static void SetFixedFocusOnTile(IntPoint2D tile, float yawAngle, float distance)
        {
            // Fires only on non-VR platforms; with no subscriber the call does nothing.
            if(MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
                FixedFocusTile?.Invoke(tile, yawAngle, distance);
        }

        public static void SetFixedFocusOnPosition(Vector3 position, float yawAngle, float distance)
        {
            if(MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
                FixedFocusPosition?.Invoke(position, yawAngle, distance);
        }

        public static void RunHighlight(ExternalCameraHighlightData highlightData)
        {
            if(MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
                RunExternalHighlight?.Invoke(highlightData);
        }

        /// <summary>
        /// Targets a transform through targetObject rather than a fixed point. Every helper here
        /// marks its request as an end-level animation.
        /// </summary>
        public static void RunCameraHighlight(Transform target, float time, float rotate, 
            float distance = -1f, float animationDelay = 0f, LeanTweenType leanTweenType = LeanTweenType.notUsed, 
            bool lockHighlights = false)
        {
            RunHighlight(new ExternalCameraHighlightData()
            {
                targetObject = target,
                animationTime = time,
                yawRotation = rotate,
                disance = distance,
                priority = CameraHighlightPriority.Queued,
                endLevelAnimation = true,
                lockHighlightsInThisLevel = lockHighlights,
                animationType = leanTweenType,
                delay = animationDelay,
            });
        }

        /// <summary>
        /// Targets a fixed world point and queues the request behind earlier highlights.
        /// </summary>
        public static void RunCameraHighlight(Vector3 targetPosition, float time, float rotate, 
            float distance = -1f, float animationDelay = 0f, LeanTweenType leanTweenType = LeanTweenType.notUsed,
            bool lockHighlights = false)
        {
            RunHighlight(new ExternalCameraHighlightData()
            {
                to = targetPosition,
                animationTime = time,
                yawRotation = rotate,
                disance = distance,
                priority = CameraHighlightPriority.Queued,
                endLevelAnimation = true,
                lockHighlightsInThisLevel = lockHighlights,
            });
        }

        /// <summary>
        /// Sets rotation to 0 and distance to -1, and adds a postDelay wait after the animation.
        /// </summary>
        public static void RunCameraHighlight(Vector3 targetPosition, float time, float postAnimationDelay, 
            CameraHighlightPriority highlightPriority = CameraHighlightPriority.Queued)
        {
            RunHighlight(new ExternalCameraHighlightData()
            {
                to = targetPosition,
                animationTime = time,
                yawRotation = 0f,
                disance = -1f,
                priority = CameraHighlightPriority.Queued,
                endLevelAnimation = true,
                lockHighlightsInThisLevel = false,
                postDelay = postAnimationDelay,
            });
        }

        /// <summary>
        /// Builds the same request as the positional overload, but with Immediately priority
        /// instead of Queued.
        /// </summary>
        public static void RunCameraHighlightImmediately(Vector3 targetPosition, float time, float rotate, 
            float distance = -1f, float animationDelay=0f, LeanTweenType leanTweenType = LeanTweenType.notUsed)
        {
            RunHighlight(new ExternalCameraHighlightData()
            {
                to = targetPosition,
                animationTime = time,
                yawRotation = rotate,
                disance = distance,
                priority = CameraHighlightPriority.Immediately,
                endLevelAnimation = true,
                lockHighlightsInThisLevel = false,
            });
        }

        /// <summary>
        /// Fills yawAngle rather than yawRotation, which stays at its -1 default, and always passes
        /// the given distance.
        /// </summary>
        public static void RunCameraHighlightAndSetAngle(Vector3 targetPosition, float time, float rotatioAngle, float distance, 
            bool lockHighlights = false, float animationDelay = 0f, LeanTweenType leanTweenType = LeanTweenType.notUsed)
        {
            RunHighlight(new ExternalCameraHighlightData()
            {
                to = targetPosition,
                animationTime = time,
                yawAngle = rotatioAngle,
                disance = distance, 
                priority = CameraHighlightPriority.Queued,
                endLevelAnimation = true,
                lockHighlightsInThisLevel = lockHighlights,
                delay = animationDelay,
                animationType = leanTweenType,
            });
        }

        /// <summary>
        /// Fires on every platform and always requests a queued refocus.
        /// </summary>
        public static void RunRefocusThisTurnHero()
        {
            RefocusThisTurnHero?.Invoke(CameraHighlightPriority.Queued);
        }

        /// <summary>
        /// Also not limited to non-VR platforms; subscribers receive the new focus point.
        /// </summary>
        public static void SetNewFocusPosition(Vector3 position)
        {
            UpdateFocusPosition?.Invoke(position);
        }
    }
}
