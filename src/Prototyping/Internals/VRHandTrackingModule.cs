/*
 * Tracks the player's two VR hands: it feeds their poses into hand instances every frame and turns
 * trigger presses or hand-tracking grab states into grabbing and releasing Grabbable objects. The
 * constructor builds one TrackedHand per side, subscribes to XR node additions and binds the
 * supplied hand instances; Dispose removes the subscription. Tick sets the per-frame order: poll
 * hand-tracking data, read poses, update each hand's laser and touch set, decide grabs and
 * releases, prune dead held objects, then move held objects through their anchors. Each
 * TrackedHand's interactables hold its touching, holding and anchor lists, with holding and
 * anchors paired by index.
 */
using System;
using System.Collections.Generic;
using Boardgame.Cards;
using Fidelity;
using Photon.Pun;
using UnityEngine;
using UnityEngine.XR;
using Object = UnityEngine.Object;

namespace Prototyping.Internals
{
    public class VRHandTrackingModule : IHandTrackingModule, HandTracking, IDisposable
    {
        private const string LOG_TAG = "VRHandTrackingModule";

        /// <summary>
        /// Source of grab states, hand poses and card anchors. It is consulted only when
        /// MotherbrainGlobalVars reports hand tracking, and Tick's poll is skipped while it is
        /// null.
        /// </summary>
        private BaseHandTrackingController handTrackingController;

        /// <summary>
        /// Index 0 is the left slot and index 1 the right, matching LeftHand/RightHand and
        /// NodeToInt. TrackedHand is a struct, so changes must go through the array element or a
        /// ref parameter; a copied local would lose them.
        /// </summary>
        private readonly TrackedHand[] trackedHands = new TrackedHand[2];
        private const int LeftHand = 0;
        private const int RightHand = 1;

        private readonly Boardgame.UserAdjustableSettings.IUserSettingsController userSettingsController;
        private readonly HandInterfaceManager handInterfaceManager;

        public bool canRecenter = true;
        public static bool touchWithLaserPointer = true;

        /// <summary>
        /// Builds both hand slots before anything can use them. It then subscribes to node
        /// additions, replays them for hand nodes that already exist, and binds the given hand
        /// instances. Either instance may be null, in which case it is skipped.
        /// </summary>
        public VRHandTrackingModule(IHandInstance leftHand, IHandInstance rightHand, Boardgame.UserAdjustableSettings.IUserSettingsController userSettingsController, Boardgame.LaserPointerConfigData laserPointerConfigData, HandInterfaceManager handInterfaceManager = null, BaseHandTrackingController handTrackingController = null)
        {
            // anything relying on XRSDK Devices needs to wait for SDK initialization
            RG.Log(LOG_TAG, $"Creating new VR Hand Tracking Module. leftHand: {leftHand?.HandType}, rightHand: {rightHand?.HandType}");
            // Parallel arrays indexed like trackedHands: slot 0 gets Left and the LeftHand node,
            // slot 1 gets Right and the RightHand node.
            var handTypes = new[] { HandType.Left, HandType.Right };
            var xrNodes = new[] { XRNode.LeftHand, XRNode.RightHand };

            // Prepare the array of tracked hands
            for (int i = 0; i < trackedHands.Length; i++)
            {
                // Every slot starts with trackingActive set to true (see below), so hands count as
                // tracked before any node event arrives.
                trackedHands[i] = new TrackedHand
                {
                    HandType = handTypes[i],
                    interactables = default,
                    xrNode = xrNodes[i],
                    handTrackingController = handTrackingController
                };
                // The lists are assigned through the array element path, so they land in the
                // stored struct rather than in a temporary copy.
                trackedHands[i].interactables.touching = new List<Grabbable>(10);
                trackedHands[i].interactables.holding = new List<Grabbable>(10);
                trackedHands[i].interactables.anchors = new List<Transform>(10);
                trackedHands[i].trackingActive = true;
                // The laser's type combines the side flag with HandType.Laser; for example, slot 0
                // gets Left | Laser.
                trackedHands[i].laserPointer = new LaserPointerHandler(handTypes[i] | HandType.Laser, laserPointerConfigData);
            }

            // Hook VR node‐added events
            InputTracking.nodeAdded += OnNodeAdded;

            // Run OnNodeAdded for the hand nodes that are already available
            var nodesFound = new List<XRNodeState>();
            // Nodes that existed before the subscription do not raise nodeAdded, so the current
            // node states are fetched and replayed through OnNodeAdded. Only hand nodes are passed
            // on, because NodeToInt throws on any other node.
            InputTracking.GetNodeStates(nodesFound);
            RG.Log(
                LOG_TAG,
                $"{nodesFound.Count} nodeStates fetched from InputTracking. Running OnNodeAdded for all nodeStates."
            );
            for (int i = 0; i < nodesFound.Count; i++)
            {
                var nodeType = nodesFound[i].nodeType;
                if (nodeType != XRNode.LeftHand && nodeType != XRNode.RightHand)
                    continue;

                RG.Log(LOG_TAG, $"Invoke OnNodeAdded for nodeState {i}");
                OnNodeAdded(nodesFound[i]);
            }

            // Auto‐track the given hand instances
            AutoTrackHandInstance(leftHand);
            // Binding happens after the node replay, so each instance's initial active state uses
            // the slot's trackingActive flag as the replay left it.
            AutoTrackHandInstance(rightHand);

            // Store other dependencies
            this.userSettingsController = userSettingsController;
            InputDevices.GetDevices(new List<InputDevice>());
            this.handInterfaceManager = handInterfaceManager;
            this.handTrackingController = handTrackingController;
        }


        /// <summary>
        /// Every HandId built here carries the local player's id, so each touch and grab event
        /// raised by this module is attributed to this client.
        /// </summary>
        private HandId NewHand(HandType handType)
        {
            return new HandId(handType, PlayerHub.MyPlayerID);
        }

        // From IHandTrackingModule
        public bool HasHand(HandType hand)
        {
            // Returns true whenever the requested flags share any bit with HandType.Dominant,
            // without checking whether that hand is tracked.
            return (hand & HandType.Dominant) != 0;
        }

        // From IHandTrackingModule
        public HandId GetHand(HandType hand)
        {
            // Builds the id from the slot's own HandType, so a Dominant request resolves to a
            // concrete side. An unmatched request yields the default HandId.
            var i = GetTrackedHandIndex(hand);
            if (i > -1)
            {
                return NewHand(trackedHands[i].HandType);
            }

            return default;
        }

        // From IHandTrackingModule
        public IHandInstance GetHandInstance(HandType hand)
        {
            // Null when no slot matches or when no instance has been bound to the matched slot.
            var i = GetTrackedHandIndex(hand);
            if (i > -1)
            {
                return trackedHands[i].handInstance;
            }

            return null;
        }

        // From IHandTrackingModule
        public bool IsGrabbing(HandType handType)
        {
            // Grabbing means the slot's holding list is non-empty; a hand type that resolves to no
            // slot counts as not grabbing.
            var index = GetTrackedHandIndex(handType);
            if (index == -1) return false;
            return trackedHands[index].interactables.holding.Count > 0;
        }

        /// <summary>
        /// Resolves a request to a slot index, or -1 when nothing matches. Only the exact Dominant
        /// value consults tracking state. Any other value is matched by its Left bit first and then
        /// its Right bit, regardless of tracking: Left | Laser gives 0, and a value with both bits
        /// also gives 0.
        /// </summary>
        private int GetTrackedHandIndex(HandType hand)
        {
            // When the hand type is "any", prefer the (absolute) Right hand.
            // Otherwise, Left hand.
            if (hand == HandType.Dominant)
            {
                if (trackedHands[RightHand].trackingActive)
                {
                    return RightHand;
                }
                else if (trackedHands[LeftHand].trackingActive)
                {
                    return LeftHand;
                }
                // Neither slot is tracked; every caller treats -1 as "no hand".
                return -1;
            }

            if ((hand & HandType.Left) != 0)
            {
                return LeftHand;
            }

            if ((hand & HandType.Right) != 0)
            {
                return RightHand;
            }

            return -1;
        }

        /// <summary>
        /// Uses the same 0/1 indices as LeftHand/RightHand. Any other node throws, so callers must
        /// filter to hand nodes first.
        /// </summary>
        private int NodeToInt(UnityEngine.XR.XRNode node)
        {
            if (node == UnityEngine.XR.XRNode.LeftHand)
            {
                return 0;
            }

            if (node == UnityEngine.XR.XRNode.RightHand)
            {
                return 1;
            }

            throw new Exception("Invalid hand node: " + node.ToString());
        }

        /// <summary>
        /// Runs both for live nodeAdded events and for the constructor's replay. It marks the slot
        /// as tracked and, in VR mode, reactivates a bound hand instance.
        /// </summary>
        private void OnNodeAdded(UnityEngine.XR.XRNodeState node)
        {
            RG.Log(LOG_TAG, $"OnNodeAdded. NodeType: {node.nodeType}");
            // Only start tracking for left and right hand nodes
            if (node.nodeType == XRNode.LeftHand || node.nodeType == XRNode.RightHand)
            {
                var handIndex = NodeToInt(node.nodeType);
                RG.Log(LOG_TAG, $"OnNodeAdded. NodeToInt returned: {handIndex}");
                trackedHands[handIndex].trackingActive = true;
                RG.Log(LOG_TAG, $"OnNodeAdded. Activating tracking for hand {trackedHands[handIndex].HandType}");
                // Hand tracking disables controller instance automatically so we need to re-enable it
                if (trackedHands[handIndex].handInstanceExist && RG.VrMode)
                {
                    RG.Log(LOG_TAG, $"OnNodeAdded. Hand instance exists and VR mode active. Invoking SetActive on {trackedHands[handIndex].handInstance?.HandType}");
                    trackedHands[handIndex].handInstance.SetActive(true);
                }

            }
        }

        /// <summary>
        /// Binds an instance to the slot chosen by its HandType. A later call for the same side
        /// replaces the stored instance but does not deactivate the previous one.
        /// </summary>
        public void AutoTrackHandInstance(IHandInstance handInstance)
        {
            RG.Log(LOG_TAG, $"AutoTrackHandInstance. Hand instance: {handInstance?.HandType}");
            if (handInstance == null)
            {
                return;
            }
            var handIndex = GetTrackedHandIndex(handInstance.HandType);

            // invalid tracked hands - if handInstance.HandType is of None type
            if (handIndex == -1)
            {
                return;
            }

            RG.Log(LOG_TAG, $"AutoTrackHandInstance. Tracked Hand: {trackedHands[handIndex].HandType}");
            trackedHands[handIndex].handInstanceExist = true;
            trackedHands[handIndex].handInstance = handInstance;

            // The hand object is shown only when VR mode is on and the slot is tracked; for
            // example, with VR mode off it is hidden even when the node is tracked.
            var active = RG.VrMode && trackedHands[handIndex].trackingActive;
            RG.Log(LOG_TAG, $"AutoTrackHandInstance. Invoking SetActive on {trackedHands[handIndex].handInstance?.HandType} gameobject");
            trackedHands[handIndex].handInstance.transform.gameObject.SetActive(active);
        }

        // From IHandTrackingModule
        public Ray GetPointerRay(HandType handType)
        {
            // Requires a bound hand instance on the matched slot. An unmatched type returns the
            // default Ray.
            var i = GetTrackedHandIndex(handType);
            if (i > -1)
            {
                return trackedHands[i].handInstance.GetRay();
            }

            return default;
        }

        /// <summary>
        /// Takes the same release path Tick uses: every held object gets OnGrabbed(false), then the
        /// holding list is emptied.
        /// </summary>
        public void ReleaseGrip(HandType hand)
        {
            var i = GetTrackedHandIndex(hand);
            if (i > -1)
            {
                GrabObject(ref trackedHands[i], false);
            }
        }

        // From IHandTrackingModule
        public LaserPointerHandler.PointerHit GetPointerHit(HandType handType)
        {
            // Delegates to the slot's laser pointer. A default PointerHit means no hand matched,
            // which callers read as no hit.
            var i = GetTrackedHandIndex(handType);
            if (i > -1)
            {
                return trackedHands[i].GetLaserPointerHit();
            }

            // No hit
            return default;
        }

        // From HandTracking
        public void Tick()
        {

            // Everything runs inside one try. An exception in either hand is logged and ends the
            // rest of this frame's work instead of propagating, and the next Tick starts fresh.
            try
            {
                // Polling comes first, so the grab states and hand poses read later in this frame
                // are current.
                if (MotherbrainGlobalVars.IsUsingHandTracking() && handTrackingController != null)
                {
                    handTrackingController.PollHandData();
                }
                var vrModeActive = RG.VrMode;
                for (var i = 0; i < trackedHands.Length; i++)
                {
                    // Pose reading, laser and touch updates run only for tracked slots, but the
                    // grab logic below runs for both slots regardless of tracking.
                    if (trackedHands[i].trackingActive)
                    {

                        var inputDevicePair = trackedHands[i].xrNode;
                        if (trackedHands[i].trackingActive)
                        {
                            // The raw node pose is stored on the slot; the hand instance gets its
                            // pose separately from UpdateTrackedHandFromControllerReadings.
                            trackedHands[i].pos = InputTracking.GetLocalPosition(inputDevicePair);
                            trackedHands[i].rot = InputTracking.GetLocalRotation(inputDevicePair);
                        }

                        if (vrModeActive && trackedHands[i].handInstanceExist)
                        {
                            // The order per hand is: tick the laser, apply the new pose, then
                            // gather touches, which also queries the laser hit. The grab decision
                            // below then works on this frame's touching list.
                            trackedHands[i].Tick();

                            // Pull the hardware readings into the hand instance
                            trackedHands[i].UpdateTrackedHandFromControllerReadings();

                            // Need to update hand triggers after position is read
                            UpdateHandTriggers(ref trackedHands[i]);
                        }
                    }



                    // --- Grabbing ---
                    if (MotherbrainGlobalVars.IsUsingHandTracking())
                    {
                        // With hand tracking, a grab starts only when the controller reports
                        // grabbing and nothing is held. A release needs the grab to end and the
                        // index trigger to be up, so a held trigger keeps the object even after
                        // the hand opens.
                        if (i == 0)
                        {
                            if (handTrackingController.IsGrabbingLeft() && trackedHands[i].interactables.holding.Count == 0)
                            {
                                GrabObject(ref trackedHands[i], true);
                            }
                            else if (!handTrackingController.IsGrabbingLeft()
                                && trackedHands[i].interactables.holding.Count > 0 && !RG.GetButton(Button.LeftIndex, ButtonPhase.Holding))
                            {
                                GrabObject(ref trackedHands[i], false);
                            }
                        }
                        else if (i == 1)
                        {
                            if (handTrackingController.IsGrabbingRight() && trackedHands[i].interactables.holding.Count == 0)
                            {
                                GrabObject(ref trackedHands[i], true);
                            }
                            else if (!handTrackingController.IsGrabbingRight()
                                && trackedHands[i].interactables.holding.Count > 0 && !RG.GetButton(Button.RightIndex, ButtonPhase.Holding))
                            {
                                GrabObject(ref trackedHands[i], false);
                            }
                        }
                    }
                    else
                    {
                        // Controller path: index 0 uses the left index trigger and index 1 the
                        // right. A press that began this frame grabs whatever is touched.
                        var triggerButton = i == 0 ? Button.LeftIndex : Button.RightIndex;
                        if (RG.GetButton(triggerButton, ButtonPhase.Began))
                        {
                            GrabObject(ref trackedHands[i], true);
                        }
                        else
                        {
                            var buttonReleased = RG.GetButton(triggerButton, ButtonPhase.Released);
                            // A release also happens whenever something is still held while the
                            // trigger is not held. For example, a held die is dropped on a frame
                            // where the trigger reads neither Released nor Holding.
                            var releaseDropped = trackedHands[i].interactables.holding.Count > 0 && !RG.GetButton(triggerButton, ButtonPhase.Holding);
                            if (buttonReleased || releaseDropped)
                            {
                                GrabObject(ref trackedHands[i], false);
                            }
                        }
                    }
                }

                // Pruning runs after the grab decisions and before the position pass, so
                // GrabUpdate is only called on held entries that are non-null, not destroyed and
                // enabled.
                trackedHands[LeftHand].interactables.RemoveDisabledObjects();
                trackedHands[RightHand].interactables.RemoveDisabledObjects();

                // Needs to happen after all grabbing is finished
                UpdateGrabbedObjectPositions();

            }
            catch (Exception e)
            {
                RG.LogError("VRHandTrackingModule >>> Tick: " + e?.ToString());
            }
        }

        /// <summary>
        /// Collects the objects this hand touches this frame: its collider hits, plus the laser
        /// target when the laser is allowed. It switches the laser on or off, records the laser
        /// target's id and passes the list to UpdateTouchStatus.
        /// </summary>
        private void UpdateHandTriggers(ref TrackedHand trackedHand)
        {
            List<Grabbable> grabbables;

            // Open on hand interface doesn't interact with laser or hand
            var handType = trackedHand.HandType == HandType.Right ? HandInterfaceManager.HandType.Right : HandInterfaceManager.HandType.Left;
            // While the hand interface is open on this hand the candidate list is empty, so every
            // previously touched object receives an exit callback and the laser is turned off.
            if (handInterfaceManager != null && handInterfaceManager.IsOpenOnHand(handType))
            {
                grabbables = new List<Grabbable>();
                trackedHand.SetLaserDisabled(true);
                trackedHand.interactables.laserTouchUUID = 0;
            }
            else
            {
                // Poll for hand collisions/triggers and set flag to disable the laser pointer system if needed
                // NOTE: This needs to be done for the last hand updated, so if two hands are touching an object the laser pointer system should always be disabled
                grabbables = trackedHand.handInstance.PollForTouchingObjects();
                bool disableLasers = (grabbables.Count > 0);

                // if using head mounted hand tracking, always disable the lasers
                disableLasers = disableLasers || MotherbrainGlobalVars.IsUsingHandTracking();
                trackedHand.SetLaserDisabled(disableLasers);

                // By default the touch UUID is 0. We don't want to send it if the laser is not enabled
                trackedHand.interactables.laserTouchUUID = 0;

                if (!disableLasers)
                {
                    LaserPointerHandler.PointerHit laserInteractable = trackedHand.GetLaserPointerHit();
                    bool laserIsTouching = (laserInteractable.currentHit != null);
                    // While the laser is enabled, the ray length follows the hit's pointer length
                    // every frame, whether or not something is hit.
                    trackedHand.handInstance.SetRayLength(laserInteractable.pointerLength, laserIsTouching);

                    if (laserIsTouching)
                    {
                        grabbables.Add(laserInteractable.currentHit);

                        // Stores the hit Grabbable's instance id. The id is reset to 0 above on
                        // every call, so it never survives a frame without a laser hit.
                        trackedHand.interactables.laserTouchUUID = laserInteractable.currentHit.GetInstanceID();
                    }
                }
            }

            UpdateTouchStatus(trackedHand.HandType, grabbables);
        }

        /// <summary>
        /// Compares the new candidates with last frame's touching list. Touchable candidates become
        /// the new list, newcomers get OnTouched(true) and dropped entries get OnTouched(false).
        /// For example, {A, B} last frame and {B, C} now gives OnTouched(C, true), OnTouched(A,
        /// false) and no call for B.
        /// </summary>
        private void UpdateTouchStatus(HandType whichHand, List<Grabbable> grabbables)
        {
            HandId hand = NewHand(whichHand);
            int index = GetTrackedHandIndex(whichHand);
            List<Grabbable> touching = trackedHands[index].interactables.touching;
            // The copy is needed because touching is cleared and refilled in place. Whatever is
            // left in it after the loop is the set of objects that stopped being touched.
            List<Grabbable> exiting = new List<Grabbable>(touching);
            touching.Clear();
            for (int i = 0, l = grabbables.Count; i < l; ++i)
            {
                // A candidate whose CanTouch is false is neither added nor removed from exiting,
                // so a previously touched object that stops allowing touch gets an exit callback.
                if (grabbables[i].CanTouch())
                {
                    bool retained = exiting.Remove(grabbables[i]);
                    touching.Add(grabbables[i]);
                    if (!retained)
                    {
                        grabbables[i].OnTouched(hand, true);
                    }
                }
            }
            for (int i = 0, l = exiting.Count; i < l; ++i)
            {
                exiting[i].OnTouched(hand, false);
            }
        }


        /// <summary>
        /// When grab is true, grabs every grabbable object currently touched; when false, releases
        /// all held objects and clears the holding list. Both work on a snapshot array, so
        /// callbacks can change the lists safely.
        /// </summary>
        private void GrabObject(ref TrackedHand trackedHand, bool grab)
        {
            // Grabbing walks the touching list and releasing walks the holding list. For example,
            // touching {A} with A grabbable puts A, or the object it redirects to, into holding at
            // index 0.
            Grabbable[] snapshot = grab? trackedHand.interactables.touching.ToArray() : trackedHand.interactables.holding.ToArray();
            for (int i = 0, l = snapshot.Length; i < l; ++i)
            {
                Grabbable grabbable = snapshot[i];
                HandId hand = NewHand(trackedHand.HandType);
                if (grab)
                {
                    if (grabbable.CanGrab())
                    {

                        // Compared against the touched object before the redirect below, so the
                        // offset adjustment knows whether this grab came through the laser.
                        bool grabbableIsLaserInteractable = (trackedHand.laserPointer.GetCurrentPointerHit(false).currentHit == grabbable);

                        // Change out grabbable instance for the one it contains, only if it contains one(?)
                        grabbable = grabbable.GetActualObjectToGrab();

                        // Ownership of a networked object is requested only while Photon is
                        // connected; offline grabs skip the request.
                        PhotonView photonView = grabbable.transform.GetComponent<PhotonView>();
                        if (photonView != null)
                        {
                            if (PhotonNetwork.IsConnected)
                            {
                                photonView.RequestOwnership();
                            }
                        }
                        trackedHand.handInstance.AdjustGrabbableWithOffset(grabbable, grabbableIsLaserInteractable);

                        grabbable.OnGrabbed(hand, true);
                        trackedHand.interactables.holding.Add(grabbable);
                        // Index of the object just added; anchors[this index] becomes its follow
                        // target.
                        var newHandBoundObjectIndex = trackedHand.interactables.holding.Count - 1;
                        // Anchor slots are reused by index. A new anchor is made when the list is
                        // too short, or when the slot's anchor was destroyed. In that second case
                        // the destroyed entry is replaced at the same index.
                        if (trackedHand.interactables.anchors.Count < newHandBoundObjectIndex + 1 || trackedHand.interactables.anchors[newHandBoundObjectIndex] == null)
                        {
                            GameObject handTrackingAnchor = new GameObject("GrabAnchor" + newHandBoundObjectIndex);
                            if (trackedHand.interactables.anchors.Count < newHandBoundObjectIndex + 1)
                                trackedHand.interactables.anchors.Add(handTrackingAnchor.transform);
                            else
                                trackedHand.interactables.anchors[newHandBoundObjectIndex] = handTrackingAnchor.transform;
                            // Parenting to the hand instance makes the anchor move with the hand
                            // with no per-frame work in the controller path.
                            trackedHand.interactables.anchors[newHandBoundObjectIndex].transform.SetParent(trackedHand.handInstance.transform);
                        }
                        // The anchor starts at the object's current pose, so the object keeps its
                        // grab-time offset from the hand as the parented anchor follows the hand.
                        trackedHand.interactables.anchors[newHandBoundObjectIndex].SetPositionAndRotation(grabbable.transform.position, grabbable.transform.rotation);

                    }
                }
                else
                {
                    // On release, OnGrabbed(false) is called on every held object, including ones
                    // whose CanGrab has since turned false.
                    grabbable.OnGrabbed(hand, false);
                }

                // Throwable objects with a Rigidbody become kinematic while held and non-kinematic
                // after release. Objects whose CanGrab is false keep their physics state, and on a
                // grab the check applies to the redirected object.
                if (grabbable != null && grabbable.CanGrab())
                {
                    Rigidbody rigidbody = grabbable.transform.GetComponent<Rigidbody>();
                    if (rigidbody != null && grabbable.isThrowable)
                    {
                        rigidbody.isKinematic = grab;
                    }
                }
            }

            // Holding is emptied only on release. Anchors are kept so the next grab can reuse them
            // by index.
            if (!grab)
            {
                trackedHand.interactables.holding.Clear();
            }
        }

        /// <summary>
        /// For each held object, it may first rewrite the paired anchor from hand-tracking data,
        /// then calls GrabUpdate with that anchor. It must run after grabbing and pruning are done.
        /// </summary>
        private void UpdateGrabbedObjectPositions()
        {
            for (var i = 0; i < trackedHands.Length; i++)
            {
                // t is a struct copy, but its lists are shared references, so this loop reads the
                // live lists.
                TrackedHand t = trackedHands[i];
                for (int h = 0; h < t.interactables.holding.Count; h++)
                {
                    Grabbable grabbable = t.interactables.holding[h];
                    // Relies on anchors having at least as many entries as holding. GrabObject
                    // keeps this true by creating an anchor for each new holding index, and
                    // anchors are never removed.
                    Transform anchor = t.interactables.anchors[h];
                    if (MotherbrainGlobalVars.IsUsingHandTracking())
                    {
                        switch (t.HandType)
                        {
                            case HandType.Left:
                                // During that hand's grab grace period the object is skipped
                                // entirely, GrabUpdate included, so it stays where it is.
                                if (handTrackingController.IsGrabGracePeriodLeft())
                                {
                                    continue;
                                }
                                break;
                            case HandType.Right:
                                if (handTrackingController.IsGrabGracePeriodRight())
                                {
                                    continue;
                                }
                                break;
                            default:
                                break;
                        }

                        // Cards follow the controller's grabbed-card transform for that hand when
                        // one is set; otherwise the anchor keeps the pose it gets from its hand
                        // parent.
                        if (grabbable.TryGetComponent(out Card3dUI card) == true)
                        {
                            // Handle Anchors for cards and gamepieces(?)
                            Transform anchorTransform = null;
                            switch (t.HandType)
                            {
                                case HandType.Left:
                                    anchorTransform = handTrackingController.grabbedCardLeft;
                                    break;
                                case HandType.Right:
                                    anchorTransform = handTrackingController.grabbedCardRight;
                                    break;
                                default:
                                    break;
                            }
                            if (anchorTransform)
                            {
                                anchor.SetPositionAndRotation(anchorTransform.position, anchorTransform.rotation);
                            }
                        }
                        else // Globals for gamepieces like dice, etc?
                        {
                            // Position is the tracked hand position minus the wrist delta,
                            // converted from the object's local space into world space. Rotation
                            // is the hand rotation followed by the delta rotation.
                            var oculusHand = t.HandType == HandType.Left ? handTrackingController.oculusHandL : handTrackingController.oculusHandR;
                            var poseWristDelta = t.HandType == HandType.Left ? handTrackingController.grabbablePoseWristDeltaLeft : handTrackingController.grabbablePoseWristDeltaRight;
                            anchor.SetPositionAndRotation(oculusHand.position - grabbable.transform.TransformVector(poseWristDelta.position), oculusHand.rotation * poseWristDelta.rotation);
                        }

                    }
                    // Runs for every held object not skipped by a grace period, in both controller
                    // and hand-tracking modes.
                    grabbable.GrabUpdate(GetHand(t.HandType), anchor);
                }
            }
        }

        /// <summary>
        /// Removes the static nodeAdded subscription. Without it, the static event keeps this
        /// module reachable and keeps calling OnNodeAdded.
        /// </summary>
        public void Dispose()
        {
            InputTracking.nodeAdded -= OnNodeAdded;
        }

        /// <summary>
        /// Applies the same offsets to every bound hand instance.
        /// UpdateTrackedHandFromControllerReadings applies them each frame and mirrors the Y and Z
        /// rotations for the left hand.
        /// </summary>
        public void UpdateHandRotationOffset(Vector3 rotationoOffset, Vector3 positionOffest)
        {
            for (var i = 0; i < trackedHands.Length; i++)
            {
                if (trackedHands[i].handInstanceExist)
                {
                    trackedHands[i].handInstance.RotationOffset = rotationoOffset;
                    trackedHands[i].handInstance.PositionOffset = positionOffest;
                }
            }
        }

        /// <summary>
        /// Per-hand interaction state. touching is rebuilt every frame by UpdateTouchStatus,
        /// holding grows on grab and empties on release, and anchors[i] is the follow target for
        /// holding[i].
        /// </summary>
        public struct HandInteractables
        {
            public List<Grabbable> touching;
            public List<Grabbable> holding;

            public List<Transform> anchors;

            // For communicating which object is currently being pointed/laser-touched to other players
            public int laserTouchUUID; // 0 is invalid, also interpreted as not having interacted with a laser
            /// <summary>
            /// Walks backwards so RemoveAt only shifts entries that have already been checked. For
            /// example, removing index 2 of 4 moves index 3 down after it was already visited.
            /// </summary>
            public void RemoveDisabledObjects()
            {
                if (holding == null)
                {
                    return;
                }
                for (int i = holding.Count - 1; i >= 0; i--)
                {
                    if ((holding[i] == null) || holding[i].IsDestroyed || !holding[i].enabled)
                    {
                        holding.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// State for one side. Copies share the lists, laser, controller and instance by reference,
        /// but not the flags or the pose.
        /// </summary>
        public struct TrackedHand
        {
            /// <summary>
            /// Set only by AutoTrackHandInstance. It gates Tick's per-frame hand work,
            /// OnNodeAdded's reactivation and UpdateHandRotationOffset.
            /// </summary>
            public bool handInstanceExist;

            public bool trackingActive;
            public HandType HandType;
            public IHandInstance handInstance;

            public Vector3 pos;
            public Quaternion rot;

            public HandInteractables interactables;

            // Controller mapping
            public XRNode xrNode;

            public LaserPointerHandler laserPointer;

            public BaseHandTrackingController handTrackingController;

            /// <summary>
            /// A slot without a laser simply skips this tick.
            /// </summary>
            public void Tick()
            {
                laserPointer?.Tick();
            }
            public LaserPointerHandler.PointerHit GetLaserPointerHit()
            {
                LaserPointerHandler.PointerHit hit = laserPointer.GetCurrentPointerHit(false);
                return hit;
            }

            /// <summary>
            /// Acts only on a change of state: it hides or shows the beam, stores the flag and,
            /// when disabling, resets the laser. Repeated calls with the same value do nothing.
            /// </summary>
            public void SetLaserDisabled(bool disabled)
            {
                if (laserPointer.laserDisabled != disabled)
                {
                    handInstance.HideLaserBeam(disabled);
                    laserPointer.laserDisabled = disabled;
                    if (disabled)
                    {
                        laserPointer.Reset();
                    }
                }
            }

            /// <summary>
            /// Computes the hand's local pose from hand-tracking data or from the XR node, writes
            /// it to the hand transform, then applies the user's position and rotation offsets.
            /// </summary>
            public void UpdateTrackedHandFromControllerReadings()
            {
                Vector3 localPos;
                Quaternion localRot;
                if (MotherbrainGlobalVars.IsUsingHandTracking())
                {
                    var oculusHand = xrNode == XRNode.LeftHand ? handTrackingController.oculusHandL : handTrackingController.oculusHandR;
                    // Hand-tracking poses are in world space, so they are converted into the
                    // tracking space's local frame, the same frame as the node poses.
                    localPos = handTrackingController.trackingSpace.InverseTransformPoint(oculusHand.position);
                    localRot = Quaternion.Inverse(handTrackingController.trackingSpace.rotation) * oculusHand.rotation;


                    if (xrNode == XRNode.LeftHand)
                    {
                        localPos += localRot * handTrackingController.LeftHandPositionOffset();
                        localRot = localRot * handTrackingController.LeftHandRotationOffset();
                    }
                    else
                    {
                        localPos += localRot * handTrackingController.RightHandPositionOffset();
                        localRot = localRot * handTrackingController.RightHandRotationOffset();
                    }
                    // Small moves are damped. A new position within 0.01 of the previous one moves
                    // only distance/0.01 of the way; for example, a 0.005 step uses t = 0.5 and
                    // moves 0.0025. Steps of 0.01 or more are applied in full.
                    const float lerpRange = 0.01f;
                    var lerpDist = Vector3.Distance(localPos, handInstance.UnscaledTrackedPosition);
                    if (lerpDist < lerpRange)
                    {
                        localPos = Vector3.LerpUnclamped(handInstance.UnscaledTrackedPosition, localPos, lerpDist / lerpRange);
                    }
                }
                else
                {
                    localPos = UnityEngine.XR.InputTracking.GetLocalPosition(xrNode);
                    localRot = UnityEngine.XR.InputTracking.GetLocalRotation(xrNode);
                }

                handInstance.UnscaledTrackedPosition = localPos;

                // A zero position or an identity rotation counts as no reading, and the transform
                // keeps its previous value for that component.
                if (localPos != Vector3.zero)
                {
                    handInstance.transform.localPosition = localPos;

                    if (handInstance.PositionOffset != Vector3.zero)
                    {
                        Vector3 positionOffset = handInstance.PositionOffset;
                        // The offset is scaled by how much the hand's X scale has grown since its
                        // initial scale; for example, lossy X 2 with initial X 1 doubles the
                        // offset.
                        positionOffset *= handInstance.transform.lossyScale.x / handInstance.InitialScale.x;
                        handInstance.transform.Translate(positionOffset, Space.Self);
                    }
                    // From here the stored tracked position includes the scaled offset, and next
                    // frame's smoothing compares against this value.
                    handInstance.UnscaledTrackedPosition = handInstance.transform.localPosition;
                }

                if (localRot != Quaternion.identity)
                {
                    handInstance.transform.localRotation = localRot;

                    // Left hand is Mirrored
                    if (handInstance.RotationOffset != Vector3.zero)
                    {
                        if (handInstance.HandType == Prototyping.HandType.Left)
                        {
                            // Offsets are applied about the hand pivot in X, Y, Z order. The left
                            // hand negates Y and Z, so one offset mirrors across the two sides,
                            // while X keeps its sign.
                            handInstance.transform.RotateAround(handInstance.HandPivot.position, handInstance.HandPivot.right, handInstance.RotationOffset.x);
                            handInstance.transform.RotateAround(handInstance.HandPivot.position, handInstance.HandPivot.up, -handInstance.RotationOffset.y);
                            handInstance.transform.RotateAround(handInstance.HandPivot.position, handInstance.HandPivot.forward, -handInstance.RotationOffset.z);
                        }
                        else
                        {
                            handInstance.transform.RotateAround(handInstance.HandPivot.position, handInstance.HandPivot.right, handInstance.RotationOffset.x);
                            handInstance.transform.RotateAround(handInstance.HandPivot.position, handInstance.HandPivot.up, handInstance.RotationOffset.y);
                            handInstance.transform.RotateAround(handInstance.HandPivot.position, handInstance.HandPivot.forward, handInstance.RotationOffset.z);
                        }
                    }
                }
            }
        }
    }
}
