/*
 * Detects a discrete tilt gesture and reports it as 1, -1 or 0, in one of three ways. The hands
 * can roll about X between a Start call and an End call, move toward or away from their parent's
 * origin, or release a thumb up/down button. Each Start stores a baseline from the current hands
 * and sets tiltStarted; the matching End clears tiltStarted and compares the hands against that
 * baseline. A nonzero result needs both hands present and tracked, both hands agreeing, and no
 * lock.
 */
using Prototyping;
using Prototyping.Internals;
using UnityEngine;

namespace Boardgame.CameraControls
{
    public class TiltMovement
    {
        public bool lockController;

        /// <summary>
        /// True between a Start call that found both hands and the next End call; End clears it
        /// even when locked or when hands are missing.
        /// </summary>
        public bool tiltStarted { get; private set; }

        float startLeftHandAngle;
        float startRightHandAngle;

        float positiveLeftHandDistanceTrigger;
        float positiveRightHandDistanceTrigger;
        float negativeLeftHandDistanceTrigger;
        float negativeRightHandDistanceTrigger;

        const float angleDeltaForTilt = 45;
        /// <summary>
        /// This is compared with squared distances from the hands' parent origin, so it is 0.1 in
        /// squared units, not a distance.
        /// </summary>
        const float squaredDistanceToMoveForTilt = 0.1f;

        public void StartTiltGestureRotation()
        {
            IHandInstance leftHand;
            IHandInstance rightHand;

            if (!GetHands(out leftHand, out rightHand))
            {
                return;
            }

            startLeftHandAngle = leftHand.transform.localRotation.eulerAngles.x;
            startRightHandAngle = rightHand.transform.localRotation.eulerAngles.x;

            tiltStarted = true;
        }

        public int EndTiltGestureRotation()
        {
            tiltStarted = false;
            if (lockController)
            {
                return 0;
            }

            IHandInstance leftHand;
            IHandInstance rightHand;

            if (!GetHands(out leftHand, out rightHand))
            {
                return 0;
            }

            float leftHandEndAngle = leftHand.transform.localRotation.eulerAngles.x;
            float rightHandEndAngle = rightHand.transform.localRotation.eulerAngles.x;

            int leftHandDir = GetRotateDirection(startLeftHandAngle, leftHandEndAngle);
            int rightHandDir = GetRotateDirection(startRightHandAngle, rightHandEndAngle);

            // Both hands must turn the same way; disagreement returns 0.
            if (leftHandDir == rightHandDir)
            {
                
                return leftHandDir;
            }

            return 0;

        }

        public void StartTiltGesturePosition()
        {
            IHandInstance leftHand;
            IHandInstance rightHand;

            if (!GetHands(out leftHand, out rightHand))
            {
                return;
            }

            var leftHandSqaredMagnitude = leftHand.transform.localPosition.sqrMagnitude;
            var rightHandSquaredMagnitude = rightHand.transform.localPosition.sqrMagnitude;

            // For example, a hand at squared distance 0.5 gets a trigger of 0.4 for moving in and
            // 0.6 for moving out.
            positiveLeftHandDistanceTrigger = leftHandSqaredMagnitude - squaredDistanceToMoveForTilt;
            positiveRightHandDistanceTrigger = rightHandSquaredMagnitude - squaredDistanceToMoveForTilt;

            negativeLeftHandDistanceTrigger = leftHandSqaredMagnitude + squaredDistanceToMoveForTilt;
            negativeRightHandDistanceTrigger = rightHandSquaredMagnitude + squaredDistanceToMoveForTilt;

            tiltStarted = true;
        }

        public int EndTiltGesturePosition()
        {

            tiltStarted = false;

            if (lockController)
            {
                return 0;
            }

            IHandInstance leftHand;
            IHandInstance rightHand;

            if (!GetHands(out leftHand, out rightHand))
            {
                return 0;
            }

            var leftHandEndSqaredMagnitude = leftHand.transform.localPosition.sqrMagnitude;
            var rightHandSquaredMagnitude = rightHand.transform.localPosition.sqrMagnitude;

            // Both hands inside their inward trigger give 1, and both beyond their outward trigger
            // give -1; with triggers of 0.4 and 0.6, end values of 0.35 and 0.3 return 1.
            if (leftHandEndSqaredMagnitude < positiveLeftHandDistanceTrigger && rightHandSquaredMagnitude < positiveRightHandDistanceTrigger)
            {
                return 1;
            }
            else if (leftHandEndSqaredMagnitude > negativeLeftHandDistanceTrigger && rightHandSquaredMagnitude > negativeRightHandDistanceTrigger)
            {
                return -1;
            }

            return 0;
        }

        public int CheckThumbTilt()
        {
            var leftUp = RG.Input.GetButton(Button.LeftThumbUp, ButtonPhase.Released);
            var leftDown = RG.Input.GetButton(Button.LeftThumbDown, ButtonPhase.Released);

            var rightUp = RG.Input.GetButton(Button.RightThumbUp, ButtonPhase.Released);
            var rightDown = RG.Input.GetButton(Button.RightThumbDown, ButtonPhase.Released);

            // Up is checked first, so releasing up on one hand and down on the other in the same
            // frame returns 1.
            if (leftUp || rightUp)
            {
                return 1;
            }

            if (leftDown || rightDown)
            {
                return -1;
            }

            return 0;
        }

        bool GetHands(out IHandInstance leftHand, out IHandInstance rightHand)
        {
            leftHand = RG.GetHandTracking().GetHandInstance(HandType.Left);
            rightHand = RG.GetHandTracking().GetHandInstance(HandType.Right);

            if (leftHand == null || rightHand == null)
            {
                return false;
            }

            // A zero tracked position is treated as lost tracking.
            if (leftHand.UnscaledTrackedPosition == Vector3.zero || rightHand.UnscaledTrackedPosition == Vector3.zero)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Classifies a change of Euler angle in [0, 360) as -1 for an increase or 1 for a
        /// decrease, whichever way round is shorter; a change of under 45 degrees either way round
        /// gives 0.
        /// </summary>
        int GetRotateDirection(float from,float to)
        {
            float smaller;
            float bigger;

            if (from < to)
            {
                // When from < to, smaller is the increase and bigger is the way round through 0.
                // For example, 10 to 80 gives 70 and 290, so -1; 10 to 300 gives 290 and 70, so 1.
                smaller = to - from;

                if(smaller < angleDeltaForTilt || 360 - smaller < angleDeltaForTilt)
                {
                    return 0;
                }

                bigger = from + (360 - to);
            }
            else
            {
                // When from >= to, smaller is the increase through 0 and bigger is the decrease.
                // For example, 80 to 10 gives 290 and 70, so 1; equal angles give 360 and 0, so 0.
                smaller = (360 - from) + to;
                bigger = from - to;

                if (bigger < angleDeltaForTilt || smaller < angleDeltaForTilt)
                {
                    return 0;
                }

            }

            if (smaller < bigger)
            {
                return -1;
            }
            else if (smaller > bigger)
            {
                return 1;
            }

            // This is reached only when both ways round are 180 degrees.
            return 0;
        }

    }
}
