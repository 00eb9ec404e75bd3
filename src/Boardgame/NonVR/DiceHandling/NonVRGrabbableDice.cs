/*
 * Grabbable dice for non-VR hands. Each grab update first offers the target pose to the OnGrabMove
 * handlers. Only when none accepts it is GrabUpdated raised, so a listener can move the dice
 * itself. Grabbing registers the hand, makes throwable dice kinematic and prepares throwing, while
 * releasing only unregisters the hand.
 */
using System;
using UnityEngine;
using Prototyping;
using Boardgame;

namespace Boardgame.NonVR.DiceHandling
{
    public class NonVRGrabbableDice : Grabbable
    {
        public Action<Transform> GrabUpdated;

        public override void GrabUpdate(HandId handId, Transform targetTans)
        {
            bool moveAccepted = false;

            // A handler that throws is logged rather than propagated, and the move then continues
            // with whatever value moveAccepted held at that point.
            try
            {
                CallOnGrabMove(this, handId, targetTans.position, targetTans.rotation, ref moveAccepted);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            if (moveAccepted)
            {
                movedFlag = true;
            }
            else if (this.transform == null)
            {
                throw new Exception("Grabbable has been destroyed during update?? " + debugName);
            }
            else
            {
                GrabUpdated?.Invoke(targetTans);
                movedFlag = true;
            }
            
        }

        public override void HandleGrabbed(HandId handId, bool grabFlag)
        {
            if (grabFlag)
            {
                if (CanGrab())
                {
                    grabbingHands.Add(handId.uniqueId);

                    // Kinematic while held so the rigidbody's physics does not pull against the
                    // hand's pose.
                    if (rb != null && isThrowable)
                        rb.isKinematic = true;

                    PrepareThrowing();
                }
            }
            else
            {
                grabbingHands.Remove(handId.uniqueId);
            }
        }

       
    }
}
