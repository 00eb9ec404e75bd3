/*
 * Drags the avatar rig with one gripping hand, moving it opposite to the hand's displacement since
 * the grab, so pulling the hand back pushes the view forward. Start arms a move when a grip is
 * held and both hand instances exist. Update runs TryMove and then PostMove, which records whether
 * the world was moving and whether AR plane mode was on, for the next TryMove to read. In AR plane
 * mode the displacement goes to the AR controller's unsnap instead of moving avatarRoot, and
 * letting go snaps back. A hand whose tracked position reads zero is treated as lost, and the move
 * restarts.
 */
using Prototyping;
using Prototyping.Internals;
using UnityEngine;

namespace Boardgame.CameraControls
{
    internal class MoveWithOneHand
    {
        /// <summary>
        /// Start and TryMove both return at once while this is set.
        /// </summary>
        public bool lockController;

        bool moveStarted;

        bool isDraggingLeft = false;
        bool isDraggingRight = false;
        /// <summary>
        /// Set when the active hand loses tracking; the next TryMove calls Start again, which
        /// clears it only once a valid start is possible.
        /// </summary>
        bool restart = false;

        Transform avatarRoot;
        AvatarController avatarManager;
        BaseARController arController;
        int playerSlot;

        Vector3 leftHandStartPoint;
        Vector3 rightHandStartPoint;

        /// <summary>
        /// The hand whose displacement drives the move; it is Invalid until a grip is seen, and the
        /// left hand wins when both grip.
        /// </summary>
        HandType currentActiveHand = HandType.Invalid;

        bool wasAREnabledAndOnPlane;
        bool wasMoving;

        public MoveWithOneHand(Transform avatarRoot, AvatarController avatarManager, BaseARController arController, int playerSlot)
        {
            this.avatarRoot = avatarRoot;
            this.avatarManager = avatarManager;
            this.arController = arController;
            this.playerSlot = playerSlot;
            currentActiveHand = HandType.Invalid;
            moveStarted = false;
        }

        public void Start(bool leftGrip, bool rightGrip)
        {
            if (lockController)
            {
                return;
            }

            if (!leftGrip & !rightGrip)
            {
                return;
            }

            IHandInstance leftHand = RG.GetHandTracking().GetHandInstance(HandType.Left);
            IHandInstance rightHand = RG.GetHandTracking().GetHandInstance(HandType.Right);

            if (leftHand == null || rightHand == null)
            {
                return;
            }

            // A zero tracked position marks a lost hand; while no hand is active yet (Invalid),
            // these checks pass.
            if ((currentActiveHand == HandType.Left) && (leftHand.UnscaledTrackedPosition == Vector3.zero))
            {
                return;
            }
            if ((currentActiveHand == HandType.Right) && (rightHand.UnscaledTrackedPosition == Vector3.zero))
            {
                return;
            }

            moveStarted = true;
            restart = false;
        }

        public void Update(bool leftGrip, bool rightGrip, bool isMovingInWorld)
        {
            TryMove(leftGrip, rightGrip);
            PostMove(isMovingInWorld);
        }

        void TryMove(bool leftGrip, bool rightGrip)
        {
            if (lockController)
            {
                return;
            }

            if (!moveStarted)
            {
                // With no move in progress, plane mode requests a return to the snapped pose every
                // frame.
                if (arController.IsAREnabledAndOnPlane())
                {  
                    arController.ReturnToSnap();
                }
                return;
            }

            if (restart)
            {
                Start(leftGrip, rightGrip);
            }

            // No grip now and none last frame means there is nothing to release or drag.
            if (leftGrip == isDraggingLeft && rightGrip == isDraggingRight && !isDraggingLeft && !isDraggingRight)
            {
                return;
            }

            IHandInstance leftHand = RG.GetHandTracking().GetHandInstance(HandType.Left);
            IHandInstance rightHand = RG.GetHandTracking().GetHandInstance(HandType.Right);

            if (leftHand == null || rightHand == null)
            {
                return;
            }

            // On release, a hand's anchor is hidden and it gives up the active role if it held it,
            // so the other hand can take over below.
            if (isDraggingLeft && !leftGrip)
            {
                avatarManager?.ShowHandAnchor(playerSlot, HandType.Left, false);


                if (currentActiveHand == HandType.Left)
                {
                    currentActiveHand = HandType.Invalid;
                }
            }
            if (isDraggingRight && !rightGrip)
            {
                avatarManager?.ShowHandAnchor(playerSlot, HandType.Right, false);

                if (currentActiveHand == HandType.Right)
                {
                    currentActiveHand = HandType.Invalid;
                }
            }

            // Both hands open ends the move; Start must run again before dragging resumes.
            if (!leftGrip && !rightGrip)
            {
                moveStarted = isDraggingLeft = isDraggingRight = false;
                return;
            }

            if (currentActiveHand == HandType.Invalid)
            {
                // When both grips start together, the left hand is chosen.
                currentActiveHand = leftGrip ? HandType.Left : HandType.Right;
                if (leftGrip)
                {
                    leftHandStartPoint = leftHand.transform.position;
                }
                if (rightGrip)
                {
                    rightHandStartPoint = rightHand.transform.position;
                }
            }

            // A newly closed grip records its start point, so each hand's displacement is measured
            // from where it grabbed.
            if (!isDraggingLeft & leftGrip)
            {
                leftHandStartPoint = leftHand.transform.position;

               
                avatarManager?.ShowHandAnchor(playerSlot, HandType.Left, true);
            }
            if (!isDraggingRight & rightGrip)
            {
                rightHandStartPoint = rightHand.transform.position;

                avatarManager?.ShowHandAnchor(playerSlot, HandType.Right, true);
            }

            // This is updated before the tracking check, so a hand lost this frame is not treated
            // as a newly closed grip next frame and its anchor is not shown again.
            isDraggingLeft = leftGrip;
            isDraggingRight = rightGrip;

            // Lost tracking on the active hand clears it and sets restart; the next TryMove reruns
            // Start, then picks an active hand and new start points.
            if ((currentActiveHand == HandType.Left) && (leftHand.UnscaledTrackedPosition == Vector3.zero))
            {
                currentActiveHand = HandType.Invalid;
                restart = true;
                return;
            }
            if ((currentActiveHand == HandType.Right) && (rightHand.UnscaledTrackedPosition == Vector3.zero))
            {
                currentActiveHand = HandType.Invalid;
                restart = true;
                return;
            }

            Vector3 startPos = Vector3.zero;
            Vector3 currentPos = Vector3.zero;

            if (arController.IsAREnabledAndOnPlane())
            {
                // While isMovingInWorld was true last frame, the start points follow the hands
                // every frame, so the displacement below is zero and the unsnap gets no push.
                if (wasMoving || !wasAREnabledAndOnPlane)
                {
                    // Reset start positions for hands so that there are no big jumps when switching modes
                    leftHandStartPoint = leftHand.transform.position;
                    rightHandStartPoint = rightHand.transform.position;
                }
            }
            
            if (currentActiveHand == HandType.Left)
            {
                startPos = leftHandStartPoint;
                currentPos = leftHand.transform.position;
            }
            else if (currentActiveHand == HandType.Right)
            {
                startPos = rightHandStartPoint;
                currentPos = rightHand.transform.position;
            }

            // Start minus current reverses the hand motion: a start of (0,1,0) and a current of
            // (0,1,-0.2) give (0,0,0.2), so pulling the hand back 0.2 moves the rig 0.2 forward.
            var movementVector = startPos - currentPos;

            // Plane mode passes the displacement since the grab to TryUnsnap and leaves avatarRoot
            // alone; otherwise the rig is moved directly and any placement animation is stopped.
            if (arController.IsAREnabledAndOnPlane())
            {
                arController.TryUnsnap(movementVector);
            }
            else
            {
                var newPos = avatarRoot.position + movementVector;
                avatarRoot.position = newPos;

                arController.TryDisableAnimationPlacementAnimation();
            }

        }

        /// <summary>
        /// This must run after TryMove each frame; the values it stores are read by the next
        /// TryMove, not this one.
        /// </summary>
        void PostMove(bool isMovingInWorld)
        {
            wasMoving = isMovingInWorld;
            wasAREnabledAndOnPlane = arController.IsAREnabledAndOnPlane();
        }

        /// <summary>
        /// Letting go ends the current move; if a grip is still held, Start re-arms immediately so
        /// the remaining hand can keep dragging.
        /// </summary>
        public void End(bool leftGrip, bool rightGrip)
        {
            currentActiveHand = HandType.Invalid;
            moveStarted = false;
            if (arController.IsAREnabledAndOnPlane())
            {
                // Snap to plane when letting go of everything
                arController.ReturnToSnap();
            }

            if (leftGrip | rightGrip)
            {
                Start(leftGrip, rightGrip);
            }
        }
    }
}
