/*
 * Turns tracked hand poses from a BaseHandTrackingController into index and grip presses for each
 * hand; any other button, or no controller, gives false.
 */
using UnityEngine;

namespace Prototyping.Internals
{
    public class HandTrackingInput
    {
        BaseHandTrackingController handTrackingController;

        public void Init(BaseHandTrackingController handTrackingController)
        {
            this.handTrackingController = handTrackingController;
        }

        public bool TryGetButton(Button buttonMapKey, out bool isDown)
        {
            // Before Init or after Reset nothing is reported, and isDown is false.
            if (!handTrackingController)
            {
                isDown = false;
                return false;
            }

            switch (buttonMapKey)
            {
                case Button.LeftIndex:
                    // The index press is a pinch without a rock pose while not grabbing, so a rock
                    // pose reads only as grip and never as both.
                    isDown = !handTrackingController.IsRockPoseLeft() && handTrackingController.IsPinchLeft() && !handTrackingController.IsGrabbingLeft();
                    return true;
                case Button.RightIndex:
                    isDown = !handTrackingController.IsRockPoseRight() && handTrackingController.IsPinchRight() && !handTrackingController.IsGrabbingRight();
                    return true;
                case Button.LeftGrip:
                    // The grip press is the rock pose, and it is suppressed while that hand is
                    // grabbing.
                    isDown = handTrackingController.IsRockPoseLeft() && !handTrackingController.IsGrabbingLeft();
                    return true;
                case Button.RightGrip:
                    isDown = handTrackingController.IsRockPoseRight() && !handTrackingController.IsGrabbingRight();
                    return true;
                default:
                    isDown = false;
                    return false;
            }
        }

        public void Reset()
        {
            handTrackingController = null;
        }
    }
}
