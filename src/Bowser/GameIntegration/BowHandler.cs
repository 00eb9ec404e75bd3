/*
 * Drives networked VR bows through a shelf, dropped, held and string-pulled state machine. The
 * constructor wires each bow's body and string grabbables to local and remote grab callbacks,
 * which call SetState; OnNewBowState then sets physics, colliders and string grabbing for the new
 * state. Tick, called per frame, restores the owner's last local state, updates the pull and nocks
 * an arrow brought near the string, while LateTick pins the string hand and arrow to the string.
 * OnPhotonSerializeView sends state, pull proportion and nocked arrow id from the owner and
 * applies them on other clients, whose pull is eased toward the received value.
 */
using Bowser.Core;
using ExitGames.Client.Photon;
using Photon.Pun;
using System;
using UnityEngine;

namespace Bowser.GameIntegration
{
    public class BowHandler : IBowserPunObservable
    {
        private BowData[] bows;
        private ArrowHandler arrowHandler;
        private LocalPlayer localPlayer;
        private ArcheryMinigame archeryMinigame;

        private GrabbableHandler grabbableHandler;
        private readonly int stringGrabbedHash;
        private readonly int pulledHash;

        /// <summary>
        /// Sent in place of an arrow view id when no arrow is nocked; receivers then clear their
        /// remote arrow.
        /// </summary>
        public const int NO_ARROW_ID = -1;
        /// <summary>
        /// Used both as the seconds between haptic pulses in Pull and, in Tick, as the distance in
        /// world units at which a held arrow is nocked.
        /// </summary>
        private const float HAPTICS_INTERVAL = 0.1f;

        public BowHandler(BowData[] bows, ArrowHandler arrowHandler, GrabbableHandler grabbableHandler, LocalPlayer localPlayer, ArcheryMinigame archeryMinigame)
        {
            this.bows = bows;
            this.arrowHandler = arrowHandler;
            this.localPlayer = localPlayer;
            this.archeryMinigame = archeryMinigame;
            this.grabbableHandler = grabbableHandler;

            stringGrabbedHash = Animator.StringToHash("StringGrabbed");
            pulledHash = Animator.StringToHash("Pull");

            // Each iteration declares its own bow local, so each lambda below calls back with the
            // bow it was registered for.
            for (int b = 0; b < bows.Length; b++)
            {
                var bow = bows[b];

                grabbableHandler.RegisterGrabbableInstance(bow.grabbable);
                grabbableHandler.RegisterGrabbableInstance(bow.stringGrabbable);

                // These events fire when the BOW is grabbed
                bow.grabbable.OnGrabBegin += (LocalPlayer owner, RGXR_Device device) =>
                {
                    OnBowGrabbed(device, bow);
                };

                bow.grabbable.OnGrabEnd += (Vector3 _) =>
                {
                    OnBowReleased(bow);
                };

                // These events fire when the BOWSTRING is grabbed
                bow.stringGrabbable.OnGrabBegin += (LocalPlayer _, RGXR_Device device) =>
                {
                    OnStringGrabbed(device, bow);
                };

                bow.stringGrabbable.OnGrabEnd += (Vector3 _) =>
                {
                    OnStringReleased(bow);
                };

                bow.grabbable.OnRemoteGrabBegin += (PlayerData owner, RGXR_Device device) =>
                {
                    OnBowGrabbedRemote(owner, device, bow);
                };

                bow.grabbable.OnRemoteGrabEnd += () =>
                {
                    OnBowRemoteGrabEnd(bow);
                };

                bow.stringGrabbable.OnRemoteGrabEnd += () =>
                {
                    OnRemoteStringGrabEnd(bow);
                };

                grabbableHandler.SetOnResetCallback(bow.grabbable, () => OnDroppedBowReset(bow));

                // Registers this handler so OnPhotonSerializeView is called with this bow as its
                // instance.
                bow.photonObservableProxy.AddHandlerTarget(this, bow);
                // Every bow starts on the shelf; SetState does not record OnShelf as
                // latestLocalState.
                SetState(bow, BowData.BowState.OnShelf);
            }
        }

        void OnDroppedBowReset(BowData bow)
        {
            // Only the owner of the bow's view changes state here; other clients get OnShelf
            // through the stream.
            if (bow.grabbable.photonView.IsMine)
                SetState(bow, BowData.BowState.OnShelf);
        }

        public void Tick()
        {
            for (int a = 0; a < bows.Length; a++)
            {
                var bow = bows[a];

                // When this client owns the bow but bowState differs from the last locally set
                // state, such as a state applied from the stream before this client took
                // ownership, the local state is put back; OnShelf is left alone so a reset is not
                // undone.
                if (bow.grabbable.photonView.IsMine && bow.latestLocalState != bow.bowState && bow.bowState != BowData.BowState.OnShelf)
                {
                    SetState(bow, bow.latestLocalState);
                }

                if (bow.bowState == BowData.BowState.StringPulled)
                {
                    Pull(bow);
                }
                else if (bow.bowState == BowData.BowState.Held && bow.grabbable.IsLocallyGrabbed)
                {
                    bool leftHeld = bow.grabbable.localInputDevice == RGXR_Device.Left;
                    // The arrow must be in the hand opposite the bow hand: a bow in the left hand
                    // looks for an arrow in the right.
                    var heldArrow = leftHeld ? arrowHandler.ArrowHeldInRight : arrowHandler.ArrowHeldInLeft;

                    // An arrow within 0.1 units of the string is nocked automatically, reusing the
                    // HAPTICS_INTERVAL value as the distance.
                    if (heldArrow != null && Vector3.Distance(heldArrow.transform.position, bow.stringTransform.position) < HAPTICS_INTERVAL)
                    {
                        NockHeldArrow(bow, leftHeld ? RGXR_Device.Right : RGXR_Device.Left, heldArrow);
                    }
                }
            }
        }

        public void LateTick()
        {
            for (int a = 0; a < bows.Length; a++)
            {
                var bow = bows[a];

                if (bow.bowState == BowData.BowState.StringPulled)
                {
                    Transform transformToFollow = bow.stringTransform;

                    // Only the local holder moves its own string hand and arrow; other clients
                    // move only the arrow they resolved from the stream.
                    if (bow.grabbable.IsLocallyGrabbed && bow.stringHand != null)
                    {
                        bool isLeftHand = IsLeftHand(bow.stringHand);

                        // The hand offset is given in the string transform's local space, so
                        // TransformVector turns it into a world offset that turns with the string.
                        bow.stringHand.transform.SetPositionAndRotation(transformToFollow.position, transformToFollow.rotation);
                        // To fix offset
                        bow.stringHand.position += isLeftHand ? transformToFollow.TransformVector(bow.leftStringHandOffset) : transformToFollow.TransformVector(bow.rightStringHandOffset);
                        bow.nockedArrow.transform.SetPositionAndRotation(transformToFollow.position, transformToFollow.rotation);
                    }
                    else if (bow.remoteNockedArrow != null)
                    {
                        bow.remoteNockedArrow.transform.SetPositionAndRotation(transformToFollow.position, transformToFollow.rotation);
                    }
                }
            }
        }

        private void NockHeldArrow(BowData bow, RGXR_Device arrowHand, ArrowData heldArrow)
        {
            // Stores the arrow so OnStringGrabbed nocks it instead of spawning one; it is dropped
            // first so that hand is free to grab the string.
            bow.heldArrowToNock = heldArrow;
            localPlayer.DropGrabbable(heldArrow.grabbable);
            localPlayer.TryGrabbing(arrowHand, bow.stringGrabbable);
        }

        private void Pull(BowData bow)
        {
            // Read before any update so the sound checks at the end can detect a crossing of
            // loopingPullSoundThreshold.
            float oldProportionPulled = bow.animator.GetFloat(pulledHash);

            if (bow.grabbable.IsLocallyGrabbed && bow.stringHand != null)
            {
                RGXR_Device bowHand = IsLeftHand(bow.bowHand) ? RGXR_Device.Left : RGXR_Device.Right;
                RGXR_Device stringHand = IsLeftHand(bow.stringHand) ? RGXR_Device.Left : RGXR_Device.Right;

                Vector3 pullHandPos = BowserXR.GetDeviceVector3(stringHand, RGXR_Vector3.Position);

                // Projecting the hand onto the plane through the bow with its right axis as normal
                // removes sideways offset from the pull distance.
                var perpBowPlane = new Plane(bow.transform.right, bow.transform.position);
                var projectedPullPos = perpBowPlane.ClosestPointOnPlane(pullHandPos);

                float pullAmount = Vector3.Distance(bow.transform.position, projectedPullPos);
                float maxPull = Vector3.Distance(bow.maxPull.position, bow.transform.position);

                var arrowPlane = new Plane(bow.transform.forward, bow.transform.position);
                // GetSide is false when the projected point is not in front of the bow along its
                // forward axis; only then is the pull updated, so a hand pushed past the grip
                // keeps the last value.
                bool prevSide = arrowPlane.GetSide(projectedPullPos);

                if (prevSide == false)
                {
                    bow.pulledBeyondMax = pullAmount >= maxPull;
                    // With maxPull 0.6 a pull of 0.3 gives 0.5; a pull of 0.9 clamps to 1 and sets
                    // pulledBeyondMax, which OnStringReleased uses to drop instead of fire.
                    bow.proportionPulled = Mathf.Clamp01(pullAmount / maxPull);
                }

                bow.animator.SetFloat(pulledHash, bow.proportionPulled);

                // The timer counts down by frame time; below zero it resets to HAPTICS_INTERVAL
                // and pulses both hands for that long, with strength from the curve at the current
                // proportion times hapticsFactor.
                bow.hapticsTimer -= Time.deltaTime;

                if (bow.hapticsTimer < 0)
                {
                    bow.hapticsTimer = HAPTICS_INTERVAL;

                    float hapticsValue = bow.hapticsFeedbackCurve.Evaluate(bow.proportionPulled) * bow.hapticsFactor;

                    if (hapticsValue > 0)
                    {
                        BowserXR.PlayHaptics(bowHand, hapticsValue, HAPTICS_INTERVAL);
                        BowserXR.PlayHaptics(stringHand, hapticsValue, HAPTICS_INTERVAL);
                    }
                }
            }
            else
            {
                // Non-holders ease toward the received value by a fixed step per call: from 0.2
                // toward a received 0.8 at a serialization rate of 10, the step is 0.6 / 10 =
                // 0.06.
                bow.proportionPulled = Mathf.MoveTowards(bow.proportionPulled, bow.receivedPullValue, bow.receivedPullValueDistance / PhotonNetwork.SerializationRate);
                bow.animator.SetFloat(pulledHash, bow.proportionPulled);
            }

            // Starts the looping hard-pull sound when the proportion rises past the threshold and
            // stops it when it falls to or below it, so each crossing triggers once.
            if (oldProportionPulled <= bow.loopingPullSoundThreshold && bow.proportionPulled > bow.loopingPullSoundThreshold)
            {
                BowserMotherbrainTriggerHandler.BowHardPullStart(bow.stringTransform);
            }
            else if (oldProportionPulled > bow.loopingPullSoundThreshold && bow.proportionPulled <= bow.loopingPullSoundThreshold)
            {
                BowserMotherbrainTriggerHandler.BowHardPullStop(bow.stringTransform, true);
            }
        }

        public void Stop()
        {
            // Stops any looping hard-pull sound on every non-null bow.
            for (int a = 0; a < bows.Length; a++)
            {
                var bow = bows[a];
                if (bow != null)
                {
                    BowserMotherbrainTriggerHandler.BowHardPullStop(bow.stringTransform, false);
                }
            }
        }

        private void SetState(BowData bow, BowData.BowState newState, bool fromRemote = false)
        {
            // Only states set locally, and never OnShelf, are remembered for Tick to restore.
            if (!fromRemote && newState != BowData.BowState.OnShelf)
                bow.latestLocalState = newState;

            bow.bowState = newState;
            OnNewBowState(bow, bow.bowState);
        }

        private void OnNewBowState(BowData bow, BowData.BowState state)
        {
            bool bowGrabbedLocally = bow.grabbable.IsLocallyGrabbed;
            // The StringGrabbed bool is true only in StringPulled; BowWobbleEffect reads it too.
            bow.animator.SetBool(stringGrabbedHash, state == BowData.BowState.StringPulled);

            switch (state)
            {
                case BowData.BowState.OnShelf:
                    {
                        // On the shelf the bow is kinematic and its string cannot be grabbed.
                        bow.grabbable.rigidBody.isKinematic = true;
                        bow.grabbable.forceKinematic = true;

                        bow.stringGrabbable.localGrabbingEnabled = false;

                        SetBowCollidersEnabled(bow, true);

                        break;
                    }

                case BowData.BowState.Dropped:
                    {
                        // A dropped bow falls under physics, and any arrow waiting to be nocked is
                        // forgotten.
                        bow.grabbable.forceKinematic = false;
                        bow.grabbable.rigidBody.isKinematic = false;

                        bow.heldArrowToNock = null;

                        bow.stringGrabbable.localGrabbingEnabled = false;

                        SetBowCollidersEnabled(bow, true);

                        BowserMotherbrainTriggerHandler.BowHardPullStop(bow.stringTransform, false);
                        break;
                    }

                case BowData.BowState.Held:
                    {
                        bow.grabbable.forceKinematic = false;

                        // Only the client holding the bow may grab its string; bow colliders are
                        // off while held.
                        bow.stringGrabbable.localGrabbingEnabled = bowGrabbedLocally;

                        SetBowCollidersEnabled(bow, false);

                        BowserMotherbrainTriggerHandler.BowHardPullStop(bow.stringTransform, false);
                        break;
                    }
                // StringPulled changes nothing beyond the animator bool, so the Held setup stays
                // in place.
                case BowData.BowState.StringPulled:
                    {
                        break;
                    }
            }
        }

        #region Callbacks hooked to grabbable data

        void OnBowGrabbed(RGXR_Device device, BowData bow)
        {
            // The bow hand feeds Pull's haptics and lets OnStringReleased decide whether to return
            // to Held.
            bow.bowHand = localPlayer.PlayerData.GetHandReferences(HandednessUtil.FromDevice(device)).transform;
            SetState(bow, BowData.BowState.Held);

            if (!bow.stringGrabbable.IsGrabbed)
            {
                // If no one is grabbing the string, we take ownership so we can pull.
                bow.stringGrabbable.photonView.RequestOwnership();
            }
        }

        void OnBowGrabbedRemote(PlayerData remotePlayer, RGXR_Device device, BowData bow)
        {
            // Remote clients only track the holder's hand; the state itself arrives through the
            // stream.
            bow.bowHand = remotePlayer.GetHandReferences(HandednessUtil.FromDevice(device)).transform;
        }


        void OnBowReleased(BowData bow)
        {
            // Releasing the bow destroys a nocked arrow without firing it and makes the string
            // hand let go before the state becomes Dropped.
            if (bow.nockedArrow != null)
            {
                arrowHandler.DestroyArrow(bow.nockedArrow, false);
                bow.nockedArrow = null;
            }

            if (bow.stringHand != null)
            {
                localPlayer.DropGrabbable(bow.stringGrabbable);
                bow.stringHand = null;
            }

            bow.bowHand = null;
            SetState(bow, BowData.BowState.Dropped);
        }

        void OnBowRemoteGrabEnd(BowData bow)
        {
            bow.bowHand = null;
        }

        void OnStringGrabbed(RGXR_Device device, BowData bow)
        {
            // Grabbing the string always yields a nocked arrow: the one set by NockHeldArrow if
            // any, otherwise a new one at the string; heldArrowToNock is cleared afterwards so it
            // is used once.
            SetState(bow, BowData.BowState.StringPulled);
            bow.stringHand = IsLeftHanded(device) ? localPlayer.LeftHand : localPlayer.RightHand;

            if (bow.heldArrowToNock != null)
            {
                bow.nockedArrow = arrowHandler.NockArrow(bow.heldArrowToNock, bow.bowColor);
            }
            else
            {
                bow.nockedArrow = arrowHandler.GetNewNockedArrow(bow.bowColor, bow.stringTransform.position, bow.stringTransform.rotation);
            }

            bow.heldArrowToNock = null;
        }

        void OnStringReleased(BowData bow)
        {
            // Returns to Held only while bowHand is set; otherwise the current state is kept.
            if (bow.bowHand != null)
            {
                SetState(bow, BowData.BowState.Held);
            }

            if (bow.nockedArrow != null)
            {
                // With dropArrowIfPulledTooHard set, an over-pulled arrow is dropped and reported
                // as a failed shot; otherwise it is fired. The event reads the arrow transform
                // before the reference is cleared.
                if (bow.dropArrowIfPulledTooHard && bow.pulledBeyondMax)
                {
                    arrowHandler.DropArrow(bow.nockedArrow);
                    BowserMotherbrainTriggerHandler.OnArrowFiredFailed(bow.nockedArrow.transform);
                }
                else
                {
                    FireArrow(bow);
                    BowserMotherbrainTriggerHandler.OnArrowFired(bow.nockedArrow.transform);
                }

                bow.nockedArrow = null;
            }
        }

        void OnRemoteStringGrabEnd(BowData bow)
        {
            if (bow.remoteNockedArrow != null)
            {
                // pulledBeyondMax is not in the stream, so here a proportion of 1 or more counts
                // as over-pulled.
                if (bow.dropArrowIfPulledTooHard && bow.proportionPulled >= 1)
                {
                    BowserMotherbrainTriggerHandler.OnArrowFiredFailed(bow.remoteNockedArrow.transform);
                }
                else
                {
                    BowserMotherbrainTriggerHandler.OnArrowFired(bow.remoteNockedArrow.transform);
                }
            }
        }

        void FireArrow(BowData bow)
        {
            Vector3 stretch = bow.stringHand.position - bow.minPull.position;
            // Speed grows with the square of the string hand's distance from minPull: a 0.5
            // stretch with fireVelocityFactor 40 gives 0.25 * 40 = 10.
            float velocity = stretch.sqrMagnitude * bow.fireVelocityFactor;

            arrowHandler.LaunchArrow(bow.nockedArrow, velocity, bow.transform.forward);
            // The minigame is told which bow color fired and the arrow's view id.
            archeryMinigame.OnArrowFiredLocally(bow.bowColor, bow.nockedArrow.photonView.ViewID);
        }

        #endregion

        private bool IsLeftHanded(RGXR_Device device)
        {
            return device == RGXR_Device.Left;
        }

        private bool IsLeftHand(Transform hand)
        {
            // Compares against the local player's hands, so any other transform counts as right.
            return hand == localPlayer.LeftHand;
        }

        void SetBowCollidersEnabled(BowData bow, bool enabled)
        {
            for (int a = 0; a < bow.bowColliders.Length; a++)
            {
                bow.bowColliders[a].enabled = enabled;
            }
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info, UnityEngine.Object instance)
        {
            // The instance is the BowData registered through AddHandlerTarget.
            BowData bowData = (BowData)instance;

            if (stream.IsWriting)
            {
                // Writes state, pull proportion and arrow view id in that order; the read branch
                // consumes them in the same order and types.
                stream.SendNext((int)bowData.bowState);
                stream.SendNext(bowData.proportionPulled);

                if (bowData.nockedArrow != null)
                {
                    stream.SendNext(bowData.nockedArrow.photonView.ViewID);
                }
                else
                {
                    stream.SendNext(BowHandler.NO_ARROW_ID);
                }
            }
            else
            {
                BowData.BowState state = (BowData.BowState)(int)stream.ReceiveNext();

                // The owner ignores incoming state so its own state is not overwritten.
                if (bowData.bowState != state && !bowData.grabbable.photonView.IsMine)
                {
                    SetState(bowData, state, fromRemote: true);
                }

                bowData.receivedPullValue = (float)stream.ReceiveNext();
                // Keeps the gap to the new value so Pull can close it over about one serialization
                // interval.
                bowData.receivedPullValueDistance = Mathf.Abs(bowData.proportionPulled - bowData.receivedPullValue);

                int lastArrowId = bowData.receivedArrowId;
                bowData.receivedArrowId = (int)stream.ReceiveNext();

                // The arrow is looked up only when the id changes; if no view has that id or it
                // lacks ArrowData, remoteNockedArrow becomes null.
                if (lastArrowId != bowData.receivedArrowId)
                {
                    if (bowData.receivedArrowId == BowHandler.NO_ARROW_ID)
                    {
                        bowData.remoteNockedArrow = null;
                    }
                    else
                    {
                        bowData.remoteNockedArrow = PhotonView.Find(bowData.receivedArrowId)?.GetComponent<ArrowData>();
                    }
                }
            }
        }
    }
}
