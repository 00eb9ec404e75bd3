using System;
using ExitGames.Client.Photon;
using UnityEngine;

namespace Bowser.PaintingRoom
{
	/// <summary>
	/// Contains a list of Color-Count byte pairs that describe a section(s) of a paintings surface
	/// where the top left is at 0,0 and bottom right is at paintingSize-1, paintingSize-1 regardless
	/// of offset
	/// </summary>
	public class RepeatedColorsCompressedPatchNetworkMessage : IPatchNetworkMessage
	{
		/// <summary>
		/// Wire layout: one patchId byte, a big-endian pair count in two bytes, then two bytes per
		/// colour-count pair.
		/// </summary>
		public const byte NETWORK_MESSAGE_CODE = 78;
		public const short METADATA_SIZE = 3;
		/// <summary>
		/// Cap on one message; 4099 = 3 metadata bytes + 4096 pair bytes, i.e. 2048 pairs.
		/// </summary>
		public const short MESSAGE_MAX_SIZE = 4099;

		public byte patchId;
		public short pairCount;
		public byte[] colorAndCountPairs;

		/// <summary>
		/// Example: 10 pairs give 10 * 2 + 3 = 23 bytes.
		/// </summary>
		public int TotalBytes { get { return (pairCount * 2) + METADATA_SIZE; } }
		public NetworkMessageType MessageType { get { return NetworkMessageType.RepeatedColorsCompressedPatch;} }

		public RepeatedColorsCompressedPatchNetworkMessage(short pairCount)
		{
			this.pairCount = pairCount;
			colorAndCountPairs = new byte[pairCount * 2];
		}

		/// <summary>
		/// Shared scratch buffer for both directions; every use must hold the lock on it.
		/// </summary>
		static readonly byte[] mem = new byte[MESSAGE_MAX_SIZE];

		public static short Serialize(StreamBuffer outStream, object msg)
		{
			var packet = (RepeatedColorsCompressedPatchNetworkMessage)msg;

			lock (mem)
			{
				byte[] bytes = mem;

				bytes[0] = packet.patchId;
				// High byte goes first, and ToShort must read it back in the same order.
				FromShort(packet.pairCount, out bytes[1], out bytes[2]);

				int pairByteCount = (packet.pairCount * 2);
				//Manually copy over the array
				Array.Copy(packet.colorAndCountPairs, 0, bytes, RepeatedColorsCompressedPatchNetworkMessage.METADATA_SIZE, pairByteCount);

				outStream.Write(bytes, 0, (int)METADATA_SIZE + pairByteCount);
			}

			return (short)((packet.pairCount * 2) + RepeatedColorsCompressedPatchNetworkMessage.METADATA_SIZE);
		}

		public static object Deserialize(StreamBuffer inStream, short length)
		{
			int readLength = Math.Max(0, Math.Min((int)length, (int)MESSAGE_MAX_SIZE));
			// The pair array is sized from the clamped length, so a longer count in the header can
			// never overrun it. Example: length 23 gives (23 - 3) / 2 = 10 pairs.
			var packet = new RepeatedColorsCompressedPatchNetworkMessage((short)(Math.Max(0, readLength - (int)METADATA_SIZE) / 2));

			lock (mem)
			{
				inStream.Read(mem, 0, readLength);
				// Bytes past the cap are skipped so the stream stays aligned for whatever follows.
				if (length > readLength)
				{
					inStream.Position += length - readLength;
				}

				// Too short to carry a header: an empty patch is returned.
				if (readLength < METADATA_SIZE)
				{
					packet.pairCount = 0;
					return packet;
				}

				packet.patchId = mem[0];
				short receivedPairCount = ToShort(mem[1], mem[2]);
				// Trusts the header count only up to what the received bytes can hold, and never
				// below zero.
				packet.pairCount = (short)Math.Max(0, Math.Min((int)receivedPairCount, packet.colorAndCountPairs.Length / 2));

				int pairByteCount = packet.pairCount * 2;
				//Manually copy over the array
				Array.Copy(mem, RepeatedColorsCompressedPatchNetworkMessage.METADATA_SIZE, packet.colorAndCountPairs, 0, pairByteCount);
			}

			return packet;
		}

		static short ToShort(byte byte1, byte byte2)
		{
			// Big-endian: the first byte is the high byte.
			return (short)((byte1 << 8) | (byte2));
		}

		static void FromShort(short number, out byte byte1, out byte byte2)
		{
			byte1 = (byte)(number >> 8);      //Moves top byte into bottom position to be copied when cast to byte
			byte2 = (byte)(number);           //Normal cast, copies bottom byte into byte2
		}
	}
}
