/*
 * Pans the avatar rig with both hands. Start records the midpoint between the hands, and each
 * Update moves avatarRoot by the offset from the current midpoint to that stored midpoint, so
 * moving both hands together drags the world the opposite way.
 */
using Prototyping;
using Prototyping.Internals;
using UnityEngine;

namespace Boardgame.CameraControls
{
    public class MoveWithTwoHands : CameraController
    {
        Transform avatarRoot;

        Vector3 midHandStartPoint;

        public bool lockController;

        public MoveWithTwoHands(Transform avatarRoot)
        {
            this.avatarRoot = avatarRoot;
        }

        public void Start()
        {
            IHandInstance leftHand = RG.GetHandTracking().GetHandInstance(HandType.Left);
            IHandInstance rightHand = RG.GetHandTracking().GetHandInstance(HandType.Right);

            if (leftHand == null || rightHand == null)
            {
                return;
            }

            var leftHandPos = leftHand.transform.position;
            var rightHandPos = rightHand.transform.position;

            // Adding half of left minus right to the right hand gives the midpoint: a right hand
            // at (2,0,0) and a left at (0,0,0) give (-1,0,0) and a midpoint of (1,0,0).
            var distBetweenHands = (leftHandPos - rightHandPos) * 0.5f;

            midHandStartPoint = rightHandPos + distBetweenHands;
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

            var localLeftPos = leftHand.transform.localPosition;
            var localRightPos = rightHand.transform.localPosition;

            var localDistBetweenHands = (localLeftPos - localRightPos) * 0.5f;

            var leftHandPos = leftHand.transform.position;
            var rightHandPos = rightHand.transform.position;

            var distBetweenHands = (leftHandPos - rightHandPos) * 0.5f;

            var midHand = rightHandPos + distBetweenHands;


            // The offset is measured against the midpoint stored in Start, which Update never
            // changes; if Start has not run, it is measured from the zero vector.
            var midHandOffset = midHandStartPoint - midHand;

            var newPos = avatarRoot.position + midHandOffset;

            avatarRoot.position = newPos;
        }

        public void End()
        {
        }
    }
}
