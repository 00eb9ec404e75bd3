/*
 * Keeps each table slot's colour index in step across the network and groups the scene references
 * that make up one painting slot. SyncedSlotColor hooks into CanvasNetworkData's serialize
 * callback: the owning side sends its byte, and the other side applies any changed byte through
 * SetNewColor. TableSlotData lists the slot's model and tools. Its runtime list of owned objects
 * is filled by TableSlotHandler and torn down by Stop.
 */
using Photon.Pun;
using System;
using System.Collections.Generic;
using UnityEngine;
using Bowser.Core;
using UnityEngine.Serialization;

namespace Bowser.PaintingRoom
{
    public class SyncedSlotColor : ISyncedSlotColor
    {
        /// <summary>
        /// Public so that TableSlotHandler can reset a slot's colour directly. A value set this way
        /// is what the writing side sends next.
        /// </summary>
        public Action<byte> SetNewColor;
        private byte color;

        public SyncedSlotColor(CanvasNetworkData canvasNetwork)
        {
            // Every colour change goes through this delegate. Stop nulls it, so it must not be
            // invoked afterwards; a changed value arriving from the stream is then ignored.
            SetNewColor += (byte color) => SetColor(color);
            // The callback stays subscribed after Stop, so reads still arrive but change nothing
            // once SetNewColor is null.
            canvasNetwork.onSerializeView += (PhotonStream stream, PhotonMessageInfo info) => OnPhotonSerializeView(stream, info);
        }

        public void Stop()
        {
            SetNewColor = null;
        }

        public byte GetSyncedColor()
        {
            return color;
        }

        private void SetColor(byte newColor)
        {
            color = newColor;
        }

        private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            // serialize color
            if (stream.IsWriting)
            {
                // Boxed as object because SendNext takes object; the receiving side unboxes it
                // with a byte cast.
                stream.SendNext((object)color);
            }
            else
            {
                // Reads must match the writes in count and order, here a single byte.
                var streamColor = (byte)stream.ReceiveNext();
                if (streamColor != color)
                {
                    SetNewColor?.Invoke(streamColor);
                }
            }
        }
    }


    public class TableSlotData : MonoBehaviour
    {
        [Header("Models")]
        public Transform modelContainer;
        public ModelBaseData modelBase;

        [Header("Tools")]
        [FormerlySerializedAs("paintBrushes")]
        public ToolData[] paintingTools;
        public PaletteToolData paletteTool;
        public FillBucketData paintThinner;
        public MiniatureShelfData miniatureShelf;
        public FillBucketData fillBucketData;
        public EyeDropperData eyeDropperData;
        public HeightAdjustHandleData heightAdjustHandleData;

        /// <summary>
        /// Not serialized by Unity, so it is null until TableSlotHandler assigns it; Stop must not
        /// run before that.
        /// </summary>
        [NonSerialized]
        public List<TableSlotObject> objectsBelongingToSlot;

        /// <summary>
        /// Stops every owned slot object and empties the list, so calling it again does nothing.
        /// </summary>
        public void Stop()
        {
            foreach (var slotObject in objectsBelongingToSlot)
            {
                slotObject.Stop();
            }
            objectsBelongingToSlot.Clear();
        }
    }
}
