/*
 * Yaws the avatar rig when the two hands turn around each other. Start and Update both take the
 * normalized direction between the hands' laser anchors in the hands' parent space, rotate it by
 * the avatar's tilt angle about X, and cross it with world up to get a horizontal perpendicular.
 * Update turns the rig by the signed angle between last frame's perpendicular and the current one;
 * in AR plane mode, half that angle goes to RotateOnPlane instead. Rotation runs only after a
 * Start that saw both hands tracked, and stops at End.
 */
using Boardgame.UserAdjustableSettings;
using Prototyping;
using Prototyping.Internals;
using UnityEngine;

namespace Boardgame.CameraControls
{
    public class RotateWithTwoHands : CameraController
    {
        public bool lockController;

        Transform avatarRoot;
        Vector3 lastFrameRotationVector;
        Transform backgroundToCounterRotate;

        BaseARController arController;
        AvatarController avatarController;
        int playerSlot;

        bool rotationStarted;
        bool restart;

        /// <summary>
        /// This uses the laser beam anchor rather than the hand transform, expressed in the space
        /// of the hand's parent.
        /// </summary>
        Vector3 GetHandPosition(IHandInstance handInstance) 
        {
            return handInstance.transform.parent.InverseTransformPoint(handInstance.LaserBeamAnchor.position);
        }

        public RotateWithTwoHands(Transform avatarRoot, AvatarController avatarController, int playerSlot, Transform backgroundToCounterRotate, BaseARController arController)
        {
            this.avatarRoot = avatarRoot;
            this.avatarController = avatarController;
            this.playerSlot = playerSlot;
            this.backgroundToCounterRotate = backgroundToCounterRotate;
            this.arController = arController;
        }

        public void Start()
        {
            IHandInstance leftHand = RG.GetHandTracking().GetHandInstance(HandType.Left);
            IHandInstance rightHand = RG.GetHandTracking().GetHandInstance(HandType.Right);

            if (leftHand == null || rightHand == null)
            {
                return;
            }

            // A zero tracked position means a hand is lost; Start then leaves rotationStarted and
            // restart unchanged, so a pending restart is retried next Update.
            if (leftHand.UnscaledTrackedPosition == Vector3.zero || rightHand.UnscaledTrackedPosition == Vector3.zero)
            {
                return;
            }

            var leftHandPos = GetHandPosition(leftHand);
            var rightHandPos = GetHandPosition(rightHand);
            // The halving has no effect once the vector is normalized; only the direction matters.
            var distBetweenHands = (leftHandPos - rightHandPos) * 0.5f;
            distBetweenHands.Normalize();

            distBetweenHands = Quaternion.Euler(avatarController != null ? avatarController.GetAvatarTiltAngle(playerSlot) : 0, 0, 0) * distBetweenHands;

            // Crossing (x, y, z) with up gives (-z, 0, x), a horizontal vector at right angles to
            // the hand line.
            var perpendicular = Vector3.Cross(distBetweenHands, Vector3.up);
            perpendicular.y = 0;

            perpendicular.Normalize();
            lastFrameRotationVector = perpendicular;

            rotationStarted = true;
            restart = false;
        }

        public void Update()
        {
            if (lockController)
            {
                return;
            }

            IHandInstance leftHand = RG.GetHandTracking().GetHandInstance(HandType.Left);
            IHandInstance rightHand = RG.GetHandTracking().GetHandInstance(HandType.Right);

            if (leftHand == null || rightHand == null)
            {
                return;
            }

            if (!rotationStarted)
            {
                return;
            }

            if (restart)
            {
                Start();
            }

            // Losing a hand sets restart, so the next Update reruns Start and rebases
            // lastFrameRotationVector, and rotation resumes from the hands' new positions.
            if (leftHand.UnscaledTrackedPosition == Vector3.zero || rightHand.UnscaledTrackedPosition == Vector3.zero)
            {
                restart = true;
                return;
            }

            var tilt = avatarController != null ? avatarController.GetAvatarTiltAngle(playerSlot) : 0;


            var leftHandPos = GetHandPosition(leftHand);
            var rightHandPos = GetHandPosition(rightHand);
            var distBetweenHands = (leftHandPos - rightHandPos) * 0.5f;
            distBetweenHands.Normalize();

            distBetweenHands = Quaternion.Euler(tilt, 0, 0) * distBetweenHands;

            var perpendicular = Vector3.Cross(distBetweenHands, Vector3.up);
            perpendicular.Normalize();

            // Vector3.Angle is unsigned; the sign comes from the dot product with last frame's
            // perpendicular crossed with up. For example, a last vector of (1,0,0) gives (0,0,1),
            // and a current (0,0,1) is 90 degrees away with a positive dot, so +90.
            var angle = Vector3.Angle(lastFrameRotationVector, perpendicular);

            var perpendicularDir = Vector3.Cross(lastFrameRotationVector, Vector3.up);
            
            var dotResult = Vector3.Dot(perpendicular, perpendicularDir);

            lastFrameRotationVector = perpendicular;

            if(dotResult < 0)
            {
                angle = -angle;
            }

            if (arController.IsAREnabledAndOnPlane())
            {
                arController.RotateOnPlane(angle/2);
            }
            else
            {
                avatarRoot.Rotate(Vector3.up, angle);

                if (backgroundToCounterRotate != null)
                {
                    backgroundToCounterRotate.Rotate(Vector3.up, angle);
                }

            }

        }

        public void End()
        {
            rotationStarted = false;
        }
    }
}
