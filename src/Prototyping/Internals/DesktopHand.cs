/*
 * Lets the mouse pointer grab and drag objects. Each Tick raycasts from the active camera through
 * the cursor and keeps the Grabbable under it in lastPointerHit, sending touch on/off events when
 * that target changes. A grip button or the left mouse button grabs the hovered object, and
 * releasing lets it go. While holding, UpdatePosition raycasts again against a drag layer mask,
 * moves a shared anchor transform to the hit point and passes it to the held object's GrabUpdate.
 * One held object and one pointer state serve every HandType query, so most handType arguments are
 * ignored.
 */
using UnityEngine;
using Photon.Pun;

namespace Prototyping.Internals
{
    public class DesktopHand : IHandTrackingModule
    {
        public Transform transform => null;
        public HandType HandType => HandType.Mouse;

        /// <summary>
        /// Computed once when the class loads. It is -1 (all bits set) if either named layer is
        /// missing, and then the fallback drag mask excludes only the held object's own layer.
        /// </summary>
        static readonly int IgnoreRaycastMask = GetIgnoreRaycastLayerMask();

        /// <summary>
        /// The single held object, or null when nothing is held; Tick clears it once the object
        /// reports IsDestroyed.
        /// </summary>
        Grabbable grabbedObject;
        /// <summary>
        /// Returned by value from GetPointerHit; currentHit is the Grabbable under the cursor and
        /// lastHit the one before it.
        /// </summary>
        LaserPointerHandler.PointerHit lastPointerHit;

        /// <summary>
        /// Created on the first GrabObject call and reused for every later drag.
        /// </summary>
        Transform anchor;

        Boardgame.LaserPointerConfigData laserPointerConfigData;
        public DesktopHand(Boardgame.LaserPointerConfigData laserPointerConfigData)
        {
            this.laserPointerConfigData = laserPointerConfigData;
        }

        public bool HasHand(HandType hand)
        {
            // True when any of the Left, Right or Mouse flags is set in the argument.
            return (hand & (HandType.Left | HandType.Right | HandType.Mouse)) != 0;
        }
        public IHandInstance GetHandInstance(HandType handType)
        {
            return null;
        }
        public Ray GetPointerRay(HandType handType)
        {
            // handType is ignored, so every hand gets the same ray through the mouse cursor.
            return RG.ActiveCamera.ScreenPointToRay(Input.mousePosition);
        }
       
        public void ReleaseGrip(HandType hand)
        {
            // Releases the held object whatever hand is passed.
            if(grabbedObject != null)
            {
                GrabObject(grabbedObject, false);
            }
        }

        public HandId GetHand(HandType handType)
        {
            // Always tagged with the local player's id, so every touch, grab and drag event
            // carries this player.
            return new HandId(handType, PlayerHub.MyPlayerID);
        }

        public bool IsGrabbing(HandType handType)
        {
            // handType is ignored; this is true for any hand while something is held.
            return grabbedObject != null;
        }

        public void Tick()
        {
            // A destroyed object is dropped without an OnGrabbed(false) call.
            if(grabbedObject != null && grabbedObject.IsDestroyed)
            {
                grabbedObject = null;
            }

            if (RG.ActiveCamera == null)
                return;

            // Hover detection runs only while nothing is held, so currentHit keeps the value from
            // just before the grab for the whole drag.
            if (grabbedObject == null)
            {
                // Prioritized layers are tried first, and the general interactable mask only when
                // they miss, both within 99 units. If both miss, hit stays default, so its point
                // is zero and its collider null.
                if (!Physics.Raycast(RG.GetPointerRay(HandType.Mouse), out var hit, 99, laserPointerConfigData.prioritizedInteractableLayers))
                    Physics.Raycast(RG.GetPointerRay(HandType.Mouse), out hit, 99, laserPointerConfigData.interactableLayers);

                lastPointerHit.pointerHit = hit.point;
                lastPointerHit.pointerLength = 0;

                Grabbable hitGrabbable = null;

                // Proxy colliders hand off to their GrabbableProxy, which resolves the Grabbable
                // from the hit. Other hits, including a miss with a null collider, go through
                // PieceColliderUtils.
                if (hit.collider != null && hit.collider.CompareTag("GrabbableProxy"))
                {
                    hitGrabbable = hit.collider.GetComponent<GrabbableProxy>()
                        .RaycastForGrabbableProxy(hit);
                }
                else
                    hitGrabbable = Boardgame.BoardPiece.PieceColliderUtils.GetComponentFromRaycastHit<Grabbable>(hit);

                // Touch events fire only on a change, and the old target is told false before the
                // new one is told true. For example, moving from piece A to empty space sends A
                // false and sets currentHit to null.
                if (hitGrabbable != lastPointerHit.currentHit)
                {
                    HandId mouseHand = GetHand(HandType.Mouse);

                    if(lastPointerHit.currentHit != null)
                        lastPointerHit.currentHit.OnTouched(mouseHand, false);

                    lastPointerHit.lastHit = lastPointerHit.currentHit;
                    lastPointerHit.currentHit = hitGrabbable;

                    if(lastPointerHit.currentHit != null)
                       lastPointerHit.currentHit.OnTouched(mouseHand, true);
                }
            }

            // Always true, so the left mouse button works alongside the controller grip buttons.
            bool allowInputInEditor = true;
            if (RG.GetButton(Button.LeftGrip, ButtonPhase.Began)||
                RG.GetButton(Button.RightGrip, ButtonPhase.Began)||
                (allowInputInEditor && Input.GetMouseButtonDown(0)))
            {
                // Grabs the last hovered object; nothing happens when the press lands on empty
                // space.
                if (lastPointerHit.currentHit != null)
                {
                    GrabObject(lastPointerHit.currentHit, true);
                }
            }
            else if (RG.GetButton(Button.LeftGrip, ButtonPhase.Released) ||
                RG.GetButton(Button.RightGrip, ButtonPhase.Released) ||
               (allowInputInEditor && Input.GetMouseButtonUp(0)))
            {
                if (grabbedObject != null)
                {
                    GrabObject(grabbedObject, false);
                }
            }

            // Runs after the press and release checks, so a release this frame skips the position
            // update.
            if (grabbedObject != null)
            {
                UpdatePosition();
            }
        }

        void GrabObject(Grabbable grabbable, bool grab)
        {
            if (anchor == null)
            {
                var anchorObj = new GameObject("mouseAnchor");
                anchor = anchorObj.transform;
            }

            HandId mouseHandId = GetHand(HandType.Mouse);

            // A refused grab returns before grabbedObject changes. Only the grab path checks
            // CanGrab, so a release always goes through.
            if (grab && !grabbable.CanGrab()) return;

            if (grab)
            {
                // The hovered object can point to a different object to grab; that object is the
                // one stored and notified.
                grabbable = grabbable.GetActualObjectToGrab();
            }

            grabbedObject = grab ?
                grabbable :
                null;

            // When Photon is connected and the object has a PhotonView, ownership is requested on
            // both grab and release, before OnGrabbed is called.
            var grabbableView = grabbable.transform.GetComponent<PhotonView>();
            if (PhotonNetwork.IsConnected && grabbableView != null)
            {
                grabbableView.RequestOwnership();
            }

            grabbable.OnGrabbed(mouseHandId, grab);
        }

        void UpdatePosition()
        {
            var ray = GetPointerRay(HandType.Mouse);
            // A value of -1 means no preferred mask is set, so only the fallback mask is tried.
            int preferredDragLayer = grabbedObject.preferredDragLayerMask;
            // Excludes the held object's own layer so the ray passes through the object being
            // dragged. For example, layer 8 gives ~(1 << 8) & IgnoreRaycastMask.
            int fallBackDragLayer = GetFallbackLayerMask(grabbedObject.gameObject.layer);

            bool hasPreferredLayer = preferredDragLayer != -1;
            RaycastHit hit;
            bool success = false;

            if(hasPreferredLayer && Physics.Raycast(ray, out hit, float.PositiveInfinity, preferredDragLayer))
            {
                success = true;
            }
            else if (Physics.Raycast(ray, out hit, float.PositiveInfinity, fallBackDragLayer))
            {
                success = true;
            }

            // If both raycasts miss, the anchor and object keep their position for this frame.
            if (success)
            {
                anchor.position = hit.point;

                grabbedObject.GrabUpdate(GetHand(HandType.Mouse), anchor);
            }
        }
        static int GetIgnoreRaycastLayerMask()
        {
            // NameToLayer returns -1 for a layer name that is not defined.
            int ignoreRaycastLayer = LayerMask.NameToLayer("Ignore Raycast");
            int handTrackingLayer = LayerMask.NameToLayer("HandTrackingPieceGrab");

            if (ignoreRaycastLayer == -1) 
            {
                RG.LogWarn("\"Ignore Raycast\" layer not found");
                return -1;
            }
            if (handTrackingLayer == -1) 
            {
                RG.LogWarn("\"HandTrackingPieceGrab\" layer not found");
                return -1;
            }

            // Clears the two layer bits and leaves every other layer enabled. For example, layers
            // 2 and 9 give ~(4 + 512) = ~516.
            int mask = ~((1 << ignoreRaycastLayer) + (1 << handTrackingLayer));
            return mask;
        }

        static int GetFallbackLayerMask(int grabbedObjectLayer)
        {
            return ~(1 << grabbedObjectLayer) & IgnoreRaycastMask;
        }

        public LaserPointerHandler.PointerHit GetPointerHit(HandType handType)
        {
            // handType is ignored. During a drag this still holds the values from the last tick
            // before the grab.
            return lastPointerHit;
        }

        public void Dispose()
        {
        }

        public void UpdateHandRotationOffset(Vector3 rotationoOffset, Vector3 positionOffest)
        {
        }

        public void AutoTrackHandInstance(IHandInstance handInstance)
        { }
    }
}
