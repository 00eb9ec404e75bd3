/*
 * Keeps grabbed objects in step across Photon clients. As an observed component, it streams a
 * grabbable's local position and rotation from the writing side and stores what it reads in pos
 * and rot for SetTransform to apply. Grab, touch and ghost events travel as RPCs carrying a
 * network id. Each handler looks that id up in Grabbable.grabbables and does nothing when the id
 * is absent. A status check goes to the master client, which answers only the sender with the
 * event queue's awaitingPlayerAction flag.
 */
using Boardgame;
using Boardgame.BoardEntities;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace Prototyping {
    public class PhotonGrabbedSerializeView : MonoBehaviour, IPunObservable {
        /// <summary>
        /// Set through SetGrabbable; while this is null, the view writes nothing to the stream.
        /// </summary>
        Grabbable grabbable;
        Transform grabbableTransform;
        PhotonView pv;

        // observed state
        public Vector3 pos;
        /// <summary>
        /// Hold the last pose read from the stream, or the pose copied in OnRemoteGrabbedView when
        /// a grab arrives.
        /// </summary>
        public Quaternion rot;

        public void SetGrabbable(Grabbable grabbable) {
            this.grabbable = grabbable;

            // Passing null stops writing, but grabbableTransform keeps the previous transform.
            if (grabbable != null) {
                grabbableTransform = grabbable.gameObject.transform;
            }
        }

        public void Awake() {
            // Every Send method uses pv, so none of them may be called before Awake has run.
            pv = GetComponent<PhotonView>();
        }

        public void SetTransform(Transform trans) {
            // The caller decides when the stored pose is applied, since nothing in this class
            // calls this method.
            trans.localPosition = pos;
            trans.localRotation = rot;
        }


        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
            if (stream.IsWriting) {
                // local player is writing data to the network
                if (grabbable == null) return;
                if (!grabbable.serialize) {
                    return;
                }


                // The moved flag is cleared as it is sent, so a grabbable that has not moved since
                // the last update writes nothing. Position goes before rotation, the same order
                // the read side expects.
                if (grabbable.movedFlag) {
                    grabbable.movedFlag = false;
                    stream.SendNext(grabbableTransform.localPosition);
                    stream.SendNext(grabbableTransform.localRotation);
                }
            } else {
                // Reads two values in write order; the casts assume the sender wrote a Vector3 and
                // then a Quaternion.
                pos = (Vector3) stream.ReceiveNext();
                rot = (Quaternion) stream.ReceiveNext();
            }
        }

        public void SendGrabbedStatusChanged(int handId, HandType handType, bool grabFlag, int networkID) {
            // Ownership is only requested here; the RPC below is sent at once, without waiting for
            // the transfer.
            if (!pv.IsMine) {
                pv.RequestOwnership();
            }

            // The arguments must match OnRemoteGrabbedView's parameter order, because Photon
            // passes them by position.
            pv.RPC("OnRemoteGrabbedView", RpcTarget.Others, handId, handType, grabFlag, networkID);
        }

        [PunRPC]
        private void OnRemoteGrabbedView(int serializedHand, HandType handType, bool grabFlag, int networkId) {
            Grabbable targetGrabbable;
            Grabbable.grabbables.TryGetValue(networkId, out targetGrabbable);

            // When the target is networked without a PhotonView, the hand decoded here has its
            // type replaced by the handType sent with the event.
            var handId = HandId.FromInt(serializedHand);

            if (targetGrabbable == null) {
                return;
            }

            // If it is not networked, we expose the photonGrabbedSerializeView to the visual object to let it know who we're synchronizing.
            // If it is networked, there will be an object that receives photon events directly
            if (targetGrabbable.networkedWithoutPhotonView) {
                // When synching, it's possible the hands are not the proper ones.
                handId.HandType = handType;

                if (grabFlag) {
                    // The observed view is chosen by the grabbing player's slot and hand. This
                    // view's pos and rot are then set to the object's current local pose.
                    targetGrabbable.observedPhotonGrabbedSerializeView = PhotonGrabbedController.Instance.GetPhotonGrabbedSerializeView(PlayerHub.GetSlotForPlayer(handId.playerId), handId);

                    var trans = targetGrabbable.transform;
                    pos = trans.localPosition;
                    rot = trans.localRotation;
                } else {
                    targetGrabbable.observedPhotonGrabbedSerializeView = null;
                }
            }

                // Runs for every grabbable that is found, whether or not it is networked without a
                // PhotonView.
                targetGrabbable.HandleGrabbed(handId, grabFlag);
            
        }

        public void SendTouchStatusChanged(int handId, HandType handType, bool enterFlag, int networkID) {
            if (!pv.IsMine) {
                pv.RequestOwnership();
            }

            pv.RPC("OnRemoteTouchView", RpcTarget.Others, handId, handType, enterFlag, networkID);
        }

        [PunRPC]
        private void OnRemoteTouchView(int serializedHand, HandType handType, bool enterFlag, int networkId) {
            Grabbable targetGrabbable;
            Grabbable.grabbables.TryGetValue(networkId, out targetGrabbable);

            var handId = HandId.FromInt(serializedHand);
            if (targetGrabbable == null) {
                return;
            }

            targetGrabbable.HandleTouch(handId, enterFlag);
        }

        // -----------------------------------------------------------------------------
        //
        // Grabbable - GrabbableMiniature STATUS RESOLUTION
        //
        // -----------------------------------------------------------------------------

        // send status check
        public void SendCheckIfAwaitingPlayerAction(int networkID) {
            // Only the master client receives this check.
            pv.RPC("CheckIfAwaitingPlayerAction", RpcTarget.MasterClient, networkID);
        }

        // server receive status check and reply -> status resolved
        [PunRPC]
        public void CheckIfAwaitingPlayerAction(int networkID, PhotonMessageInfo info) {
            if (PhotonNetwork.IsMasterClient) {
                // The reply goes to info.Sender alone. It carries the master's
                // awaitingPlayerAction flag and sends back the network id.
                pv.RPC("ResolveGrabbedStatus", info.Sender, SerializableEventQueue.GetInstance().awaitingPlayerAction, networkID);
            }
        }

        // recevie status resolved -> change status
        [PunRPC]
        public void ResolveGrabbedStatus(bool awaitingPlayerAction, int networkID) {
            Grabbable targetGrabbable;
            Grabbable.grabbables.TryGetValue(networkID, out targetGrabbable);

            // Replies for objects without a miniature are dropped.
            if (targetGrabbable != null && targetGrabbable.grabbableMiniature != null) {
                targetGrabbable.grabbableMiniature.ResolveGrabbedStatus(awaitingPlayerAction);
            }
        }

        // -----------------------------------------------------------------------------
        //
        // Grabbable - GhostGrabbableMiniature EVENT
        //
        // -----------------------------------------------------------------------------

        public void SendEventCreateRemoteGhost(int networkID, int ghostID) {
            // Sent to Others, so the caller does not create a remote ghost for its own object.
            pv.RPC("EventCreateRemoteGhost", RpcTarget.Others, networkID, ghostID);
        }

        [PunRPC]
        public void EventCreateRemoteGhost(int networkID, int ghostID) {
            Grabbable targetGrabbable;
            Grabbable.grabbables.TryGetValue(networkID, out targetGrabbable);

            if (targetGrabbable != null && targetGrabbable.grabbableMiniature != null) {
                targetGrabbable.grabbableMiniature.CreateRemoteGhost(ghostID);
            }
        }

        // -----------------------------------------------------------------------------
        //
        // Grabbable - GhostGrabbableMiniature RELEASE EVENT
        //
        // -----------------------------------------------------------------------------

        public void SendEventReleaseRemoteGhost(int networkID) {
            // Sent to All, so the caller releases its own ghost as well as every other client's.
            pv.RPC("EventReleaseRemoteGhost", RpcTarget.All, networkID);
        }

        [PunRPC]
        public void EventReleaseRemoteGhost(int networkID) {
            Grabbable targetGrabbable;
            Grabbable.grabbables.TryGetValue(networkID, out targetGrabbable);

            if (targetGrabbable != null && targetGrabbable.ghost != null) {
                targetGrabbable.ghost.Release();
            }
        }
    }
}
