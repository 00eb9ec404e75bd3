/*
 * Holds per-canvas network state for a Photon-observed canvas: its slot, a pending fill color,
 * outgoing patch messages keyed by byte id with a send-order queue, rate-limit counters and
 * catch-up progress. OnPhotonSerializeView only forwards to the onSerializeView delegate.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine;

namespace Bowser.PaintingRoom
{
    public class CanvasNetworkData : MonoBehaviour, IPunObservable
    {
        public PhotonView view;

        [System.NonSerialized]
        public int slot;
        [System.NonSerialized]
        public byte? fillCanvasColorIndex;
        [System.NonSerialized]
        public bool sendLowFidelityUpdate = false;
        [System.NonSerialized]
        public Dictionary<byte, IPatchNetworkMessage> messagesToSendById;

        [System.NonSerialized]
        public System.Collections.Generic.Queue<byte> messageIdSendQueue;

        [System.NonSerialized]
        public bool previouslySendMessageOverRateLimit = false;

        [System.NonSerialized]
        public int sentByteCounter;

        [System.NonSerialized]
        public int catchupPatchIndex = 0;
        [System.NonSerialized]
        public int[] catchupPatchCounts;

        public System.Action<PhotonStream, PhotonMessageInfo> onSerializeView;

        public bool CanFillCanvas { get { return fillCanvasColorIndex != null; } }

        /// <summary>
        /// The delegate is invoked unchecked, so it must be assigned before Photon serializes this
        /// view.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            onSerializeView(stream, info);
        }

        /// <summary>
        /// Emptying ObservedComponents stops Photon from calling OnPhotonSerializeView here.
        /// </summary>
        public void Stop()
        {
            onSerializeView = null;
            view.ObservedComponents.Clear();
        }
    }
}
