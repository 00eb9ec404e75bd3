/*
 * Sends a fixed block of 256 color indices for a low-fidelity canvas through a static
 * Serialize/Deserialize pair over Photon's StreamBuffer. Serialize writes the array straight to
 * the stream and reports 256 bytes. Deserialize builds a fresh message and reads 256 bytes into
 * it, whatever length it is given.
 */
using ExitGames.Client.Photon;
using UnityEngine;

namespace Bowser.PaintingRoom
{
	public class LowFidelityCanvasNetworkMessage : IPatchNetworkMessage
	{
		public const byte NETWORK_MESSAGE_CODE = 79;
        public const int MESSAGE_TOTAL_BYTES = 256;

        public byte[] patchColorIndices;

        public int TotalBytes => MESSAGE_TOTAL_BYTES;
        public NetworkMessageType MessageType => NetworkMessageType.LowFidelityCanvas;

        public LowFidelityCanvasNetworkMessage() 
        {
        	// Filled with zeros here; Deserialize reads into this array in place.
        	patchColorIndices = new byte[MESSAGE_TOTAL_BYTES];
        }

        public static short Serialize(StreamBuffer outStream, object msg) 
        {
            LowFidelityCanvasNetworkMessage patch = (LowFidelityCanvasNetworkMessage)msg;
            // Writes exactly MESSAGE_TOTAL_BYTES, so patchColorIndices must hold at least 256
            // entries.
            outStream.Write(patch.patchColorIndices, 0, MESSAGE_TOTAL_BYTES);
            return MESSAGE_TOTAL_BYTES;
        }
        
        public static object Deserialize(StreamBuffer inStream, short length)
        {
        	LowFidelityCanvasNetworkMessage patch = new LowFidelityCanvasNetworkMessage();
            inStream.Read(patch.patchColorIndices, 0, MESSAGE_TOTAL_BYTES);
            return patch;
        }

        static readonly byte[] mem = new byte[MESSAGE_TOTAL_BYTES];
	}
}
