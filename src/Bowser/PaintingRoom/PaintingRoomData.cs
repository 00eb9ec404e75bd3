/*
 * Holds the scene references and settings a painting room uses, and receives the room's Photon
 * RPCs. Each RPC handler ignores calls with no sender; otherwise it passes the sender's actor
 * number, plus any patch message, to a callback that other code assigns. The unload notification
 * is forwarded to onUnload, and Stop clears every callback.
 */
using Bowser;
using Bowser.SeatSystem;
using Photon.Pun;
using Photon.Realtime;
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Bowser.PaintingRoom
{
    public class PaintingRoomData : MonoBehaviour, IUnloadListener
    {
        [Header("References")]
        public PhotonView photonView;
        public DoorTriggerData enterTrigger;
        public DoorTriggerData exitTrigger;
        public Transform musicTransform;
        public Transform spawnPoint;
        public Transform exitPoint;
        public TableSlotData[] tableSlots;
        public PaintingData managerData;
        public CanvasSizeData canvasSizeData;
        public TextureUpdateData textureUpdateData;
        public NetworkSyncData networkSyncData;

        /// <summary>
        /// Lets data serialized under the field name networkData load into this field.
        /// </summary>
        [FormerlySerializedAs("networkData")]
        public CanvasNetworkData[] canvasNetworkData;

        public SeatingSlotHandlerData slotChairHandlerData;
        public SlotOwnershipManagerData SlotOwnershipManagerData;
        public ColorData colorData;
        public CanvasSpawnerData canvasSpawnerData;
        public ModelScaleData modelScaleData;
        public PaintingFeedbackData paintingFeedbackData;
        public bool paintingRoomDistanceGrabEnabled;

        /// <summary>
        /// These are assigned at runtime, and NonSerialized keeps Unity from serializing the public
        /// delegates. The int each receives is the sender's actor number.
        /// </summary>
        [NonSerialized] public Action<int> OnPlayerRequestLocalPaintingState;
        [NonSerialized] public Action<int> OnPlayerExitPaintingRoom;
        [NonSerialized] public Action<int, UncompressedPatchNetworkMessage> OnReceivePlayerPaintingPatchCatchup;
        [NonSerialized] public Action<int, RepeatedColorsCompressedPatchNetworkMessage> OnReceivePlayerPaintingCompressedPatchCatchup;
        [NonSerialized] public Action onUnload;

        [Header("Debug")]
        public PaintBrushMoveTest debugPaintBrushMoveTest;

        [PunRPC]
        public void BowserPlayerRequestLocalPaintingState(PhotonMessageInfo info)
        {
            // A null Sender has no actor number, so the call is dropped before any callback runs.
            if (info.Sender != null)
            {
                OnPlayerRequestLocalPaintingState?.Invoke(info.Sender.ActorNumber);
            }
        }

        [PunRPC]
        public void BowserPlayerExitPaintingRoom(PhotonMessageInfo info)
        {
            if (info.Sender != null)
            {
                OnPlayerExitPaintingRoom?.Invoke(info.Sender.ActorNumber);
            }
        }

        [PunRPC]
        public void BowserReceivePlayerPaintingPatchCatchup(UncompressedPatchNetworkMessage patchNetworkMessage, PhotonMessageInfo info)
        {
            if (info.Sender != null)
            {
                OnReceivePlayerPaintingPatchCatchup?.Invoke(info.Sender.ActorNumber, patchNetworkMessage);
            }
        }

        [PunRPC]
        public void BowserReceivePlayerPaintingCompressedPatchCatchup(RepeatedColorsCompressedPatchNetworkMessage compressedPatchNetworkMessage, PhotonMessageInfo info)
        {
            if (info.Sender != null)
            {
                OnReceivePlayerPaintingCompressedPatchCatchup?.Invoke(info.Sender.ActorNumber, compressedPatchNetworkMessage);
            }
        }

        /// <summary>
        /// Explicit implementation, so this is reachable only through an IUnloadListener reference.
        /// </summary>
        void IUnloadListener.OnUnload()
        {
            onUnload?.Invoke();
        }
        
        /// <summary>
        /// Nulling the delegates drops every subscriber at once. RPCs arriving afterwards do
        /// nothing, because each handler invokes with ?.
        /// </summary>
        public void Stop()
        {
            OnPlayerExitPaintingRoom = null;
            OnPlayerRequestLocalPaintingState = null;
            OnReceivePlayerPaintingCompressedPatchCatchup = null;
            OnReceivePlayerPaintingPatchCatchup = null;
            onUnload = null;
        }
    }
}
