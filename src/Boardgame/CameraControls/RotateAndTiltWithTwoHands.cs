/*
 * Turns and tilts the avatar rig from the direction between the two hands. Each Update compares
 * the current hand-to-hand direction with last frame's: with either index button held the change
 * becomes tilt, otherwise yaw. Both are summed into totals, tilt is clamped to ±45 degrees, and
 * avatarRoot's rotation is rebuilt from the totals and copied to the background transform. Start
 * must run before the first Update so the first delta is measured from the current hand direction.
 */
using Prototyping;
using Prototyping.Internals;
using UnityEngine;

namespace Boardgame.CameraControls
{
    public class RotateAndTiltWithTwoHands : CameraController
    {
        float maxTilt = 45;

        Transform avatarRoot;
        Vector3 lastFrameDirectionVector;
        Transform backgroundToCounterRotate;

        /// <summary>
        /// Running totals in degrees; the rotation is rebuilt from them each frame rather than
        /// applied as increments.
        /// </summary>
        float accumulatedRotation;
        float accumulatedTilt;

        bool lockController;
        public RotateAndTiltWithTwoHands(Transform avatarRoot, Transform backgroundToCounterRotate)
        {
            this.avatarRoot = avatarRoot;
            this.backgroundToCounterRotate = backgroundToCounterRotate;
        }

        public void Start()
        {
            lastFrameDirectionVector = RightToLeftHandDirection();
        }

        public void Update()
        {
            var direction = RightToLeftHandDirection();

            // While locked, the stored direction still follows the hands, so unlocking does not
            // apply the motion made during the lock.
            if (lockController)
            {
                lastFrameDirectionVector = direction;
                return;
            }

            float deltaRotation = 0;
            float deltaTilt = 0;

            if (RG.GetButton(Prototyping.Button.LeftIndex, Prototyping.ButtonPhase.Holding) ||
                RG.GetButton(Prototyping.Button.RightIndex, Prototyping.ButtonPhase.Holding))
            {
                // The tilt delta is measured on the vertical XY plane.
                deltaTilt = GetDeltaTilt(direction);
            }

            else
            {  
                deltaRotation = GetDeltaRotation(direction);
            }

            

            lastFrameDirectionVector = direction;

            accumulatedRotation += deltaRotation;
            accumulatedTilt += deltaTilt;

            // For example, a total of 40 plus a delta of 10 gives 50, which is clamped to 45;
            // later opposite deltas then reduce it from 45.
            if (accumulatedTilt > maxTilt)
            {
                accumulatedTilt = maxTilt; 
            }
            else if (accumulatedTilt < -maxTilt)
            {
                accumulatedTilt = -maxTilt;
            }

            var rotation = Quaternion.identity;
            var rotationRotation = Quaternion.AngleAxis(accumulatedRotation, Vector3.up);
            var tiltRotation = Quaternion.AngleAxis(accumulatedTilt, Vector3.right);

            // The tilt about world X is applied first, then the yaw about world up; the background
            // then receives the same absolute rotation.
            rotation = rotationRotation * tiltRotation;
            avatarRoot.rotation = rotation;

            backgroundToCounterRotate.rotation = avatarRoot.rotation;
        }

        public Vector3 RightToLeftHandDirection()
        {
            IHandInstance leftHand = RG.GetHandTracking().GetHandInstance(HandType.Left);
            IHandInstance rightHand = RG.GetHandTracking().GetHandInstance(HandType.Right);

            // Without both hands the direction stays as it was, so neither turn nor tilt changes.
            if (leftHand == null || rightHand == null)
            {
                return lastFrameDirectionVector;
            }

            // The difference points from the right hand to the left hand, in the hands' local
            // space.
            Vector3 rightPos = leftHand.transform.localPosition;
            Vector3 leftPos = rightHand.transform.localPosition;

            return (rightPos - leftPos).normalized;
        }

        public float GetDeltaRotation(Vector3 direction)
        {
            // Both directions are projected onto the horizontal XZ plane, and the sign of the
            // cross product's y picks the turn direction: last (1,0,0) to now (0,0,1) gives a
            // cross of (0,1,0) and +90.
            var directionVectorXZPlane = new Vector3(direction.x, 0, direction.z).normalized;
            var lastFrameDirectionVectorXZPlane = new Vector3(lastFrameDirectionVector.x, 0, lastFrameDirectionVector.z).normalized;

            var perpendicularDir = Vector3.Cross(directionVectorXZPlane, lastFrameDirectionVectorXZPlane);

            if (perpendicularDir.y < 0)
            {
                return -Vector3.Angle(directionVectorXZPlane, lastFrameDirectionVectorXZPlane);
            }
            else
            {
                return Vector3.Angle(directionVectorXZPlane, lastFrameDirectionVectorXZPlane);
            }

        }

        public float GetDeltaTilt(Vector3 direction)
        {
            // This works like GetDeltaRotation but projects onto XY and takes the sign from the
            // cross product's z: last (1,0,0) to now (0,1,0) gives (0,0,-1) and -90.
            var directionVectorXYPlane = new Vector3(direction.x, direction.y, 0).normalized;
            var lastFrameDirectionVectorXYPlane = new Vector3(lastFrameDirectionVector.x, lastFrameDirectionVector.y, 0).normalized;

            var perpendicularDir = Vector3.Cross(directionVectorXYPlane, lastFrameDirectionVectorXYPlane);

            if (perpendicularDir.z < 0)
            {
                return -Vector3.Angle(directionVectorXYPlane, lastFrameDirectionVectorXYPlane);
            }
            else
            {
                return Vector3.Angle(directionVectorXYPlane, lastFrameDirectionVectorXYPlane);
            }
        }

        public void Lock(bool state)
        {
            lockController = state;
        }

        public void End()
        {
        }
    }
}
