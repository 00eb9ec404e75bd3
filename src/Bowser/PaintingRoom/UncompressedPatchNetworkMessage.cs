/*
 * Sends one patch as a one-byte id and 4096 color indices, 4097 bytes, through a static
 * Serialize/Deserialize pair over Photon's StreamBuffer. Both directions copy through the shared
 * static mem buffer while holding a lock on it, so concurrent calls don't mix their data.
 */
using ExitGames.Client.Photon;
using UnityEngine;

namespace Bowser.PaintingRoom
{
    public class UncompressedPatchNetworkMessage : IPatchNetworkMessage
    {
        public const byte NETWORK_MESSAGE_CODE = 77;

        private const int COLOR_ARRAY_SIZE = 4096;
        private const short METADATA_SIZE = 1;
        /// <summary>
        /// 1 + 4096 = 4097 fits in a short, which Serialize returns as the written length.
        /// </summary>
        private const short MESSAGE_TOTAL_BYTES = (short)(METADATA_SIZE + COLOR_ARRAY_SIZE);

        public int TotalBytes => MESSAGE_TOTAL_BYTES;
        public NetworkMessageType MessageType => NetworkMessageType.UncompressedPatch;

        public byte patchId;
        public byte[] colorIndices;

        public UncompressedPatchNetworkMessage()
        {
            colorIndices = new byte[COLOR_ARRAY_SIZE];
        }

        public static short Serialize(StreamBuffer outStream, object msg)
        {
            UncompressedPatchNetworkMessage patch = (UncompressedPatchNetworkMessage)msg;
            lock (mem)
            {
                byte[] memRef = mem;
                // Byte 0 carries patchId, and bytes 1 to 4096 carry colorIndices.
                memRef[0] = patch.patchId;
                System.Array.Copy(patch.colorIndices, 0, memRef, METADATA_SIZE, COLOR_ARRAY_SIZE);

                outStream.Write(memRef, 0, MESSAGE_TOTAL_BYTES);
            }
            return MESSAGE_TOTAL_BYTES;
        }

        public static object Deserialize(StreamBuffer inStream, short length)
        {
            UncompressedPatchNetworkMessage patch = new UncompressedPatchNetworkMessage();
            lock (mem)
            {
                // Reads the full 4097 bytes whatever length is passed, then splits id and colors
                // into the new message.
                inStream.Read(mem, 0, MESSAGE_TOTAL_BYTES);
                patch.patchId = mem[0];
                System.Array.Copy(mem, METADATA_SIZE, patch.colorIndices, 0, COLOR_ARRAY_SIZE);
            }
            return patch;
        }

        /// <summary>
        /// Scratch buffer for one full message, used only inside lock (mem).
        /// </summary>
        static readonly byte[] mem = new byte[MESSAGE_TOTAL_BYTES];
    }
}
