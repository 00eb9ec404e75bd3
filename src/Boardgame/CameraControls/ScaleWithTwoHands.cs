/*
 * Scales the avatar rig inversely with the distance between the tracked hands, so spreading the
 * hands makes the rig smaller. Start records the rig's current uniform scale and the hand
 * distance. Update divides by the ratio of current to start distance, clamps to the global minimum
 * and maximum scale, publishes the normalized scale to shaders and applies it. Nothing happens
 * while locked, in AR plane mode, or before a successful Start.
 */
using Prototyping;
using Prototyping.Internals;
using UnityEngine;

namespace Boardgame.CameraControls
{
    public class ScaleWithTwoHands : CameraController
    {
        public bool lockController;

        Transform avatarRoot;
        BaseARController arController;
        AvatarController avatarController;

        float startScale;
        float startDistanceBetweenHands;
        bool scalingActive;
        bool restart;

        public ScaleWithTwoHands(Transform avatarRoot, BaseARController arController, AvatarController avatarController)
        {
            this.avatarRoot = avatarRoot;
            this.arController = arController;
            this.avatarController = avatarController;
        }

        public void Start()
        {
            // This must be set before GetDistanceBetweenHands below, which multiplies by it.
            startScale = avatarRoot.localScale.x;

            IHandInstance leftHand = RG.GetHandTracking().GetHandInstance(HandType.Left);
            IHandInstance rightHand = RG.GetHandTracking().GetHandInstance(HandType.Right);

            if (leftHand == null || rightHand == null)
            {
                return;
            }

            // If a hand is lost, scalingActive is left as it was, so a pending restart keeps being
            // retried.
            if (leftHand.UnscaledTrackedPosition == Vector3.zero || rightHand.UnscaledTrackedPosition == Vector3.zero)
            {
                return;
            }

            startDistanceBetweenHands = GetDistanceBetweenHands(leftHand.UnscaledTrackedPosition, rightHand.UnscaledTrackedPosition);
            scalingActive = true;
            restart = false;
        }

        public void Update()
        {
            if (lockController)
            {
                return;
            }

            if (!scalingActive)
            {
                return;
            }

            if (arController.IsAREnabledAndOnPlane()) 
            {
                return;
            }

            IHandInstance leftHand = RG.GetHandTracking().GetHandInstance(HandType.Left);
            IHandInstance rightHand = RG.GetHandTracking().GetHandInstance(HandType.Right);

            if (leftHand == null || rightHand == null)
            {
                return;
            }

            if (restart)
            {
                // A restart rereads the rig's current scale and hand distance, so the gesture
                // continues from the scale reached when tracking came back.
                Start();
            }

            if (leftHand.UnscaledTrackedPosition == Vector3.zero || rightHand.UnscaledTrackedPosition == Vector3.zero)
            {
                restart = true;
                return;
            }

            var distance = GetDistanceBetweenHands(leftHand.UnscaledTrackedPosition, rightHand.UnscaledTrackedPosition);

            // This guards the division below and a nonpositive scale; it logs an error and skips
            // the frame.
            if (startDistanceBetweenHands <= 0 || startScale <= 0 || distance <= 0)
            {

                var startDistanceBetweenHandsString = string.Format("startDistanceBetweenHands: {0} ", startDistanceBetweenHands);
                var startScalString = string.Format("startScale: {0} ", startScale);
                var distanceString = string.Format("currentDistanceBetweenHands: {0} ", distance);

                Debug.LogError(string.Format("Error in hand scaling. Values is 0. {0} , {1}, {2}", startDistanceBetweenHandsString, startScalString, distanceString));
                return;
            }

            // startScale multiplies both distances, so it cancels here. For example, a start scale
            // of 1 with hands 0.4 apart at Start and 0.8 now gives a factor of 2 and a scale of
            // 0.5.
            var scaleFactor = distance / startDistanceBetweenHands;

            var scale = startScale / scaleFactor;

            float minScale = CameraMoveAndScaleControl.instance.GetMinScale();
            float maxScale = CameraMoveAndScaleControl.instance.GetMaxScale();
            scale = Mathf.Clamp(scale, minScale, maxScale);

            float scaleRange = maxScale - minScale;
            // This is where the scale sits between min and max, from 0 to 1: with a min of 0.5 and
            // a max of 2.5, a scale of 1 gives 0.25.
            float cameraScaleFactor = (scale - minScale) / scaleRange;

            Shader.SetGlobalFloat("_CameraScaleFactor", cameraScaleFactor);

            bool tilted = avatarController != null ? avatarController.IsMyAvatarTilted() : false;

            // When the avatar is tilted, the basement parent is toggled off around the scale
            // change and back on afterwards.
            if (tilted)
            {
                avatarController.ToggleTiltedBasementParent(false);
            }

            avatarRoot.localScale = new Vector3(scale, scale, scale);

            if (tilted)
            {
                avatarController.ToggleTiltedBasementParent(true);
            }
        }

        public void End()
        {
            scalingActive = false;
        }

        float GetDistanceBetweenHands(Vector3 leftHandPos, Vector3 rightHandPos)
        {
            return (leftHandPos - rightHandPos).magnitude * startScale;
        }

    }
}
