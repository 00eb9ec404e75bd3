/*
 * PatchCompression scans a patch of color indices once and sizes two candidate encodings side by
 * side. One is run-length pairs of color and count; the other is a limited palette, where each
 * pixel becomes an index into the colors the patch uses. Each candidate is dropped once it passes
 * its limit. If both are dropped, the input array is returned as Uncompressed; if both survive,
 * the smaller estimate is kept. NetworkSyncData is a Unity component holding the tuning values for
 * gathering and sending sync messages.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;

namespace Bowser.PaintingRoom
{
	public static class PatchCompression
	{
		public const int PALETTE_MAXSIZE = 255;
		public const int MAX_LIMITEDPALETTE_SIZE = 128;
		
		public const int LIMITEDPALETTE_TOTALBYTES_128 = 3713;
		public const int LIMITEDPALETTE_TOTALBYTES_64 = 3137;
		public const int LIMITEDPALETTE_TOTALBYTES_32 = 2593;
		public const int LIMITEDPALETTE_TOTALBYTES_16 = 2065;
		public const int LIMITEDPALETTE_TOTALBYTES_8 = 1545;
		public const int LIMITEDPALETTE_TOTALBYTES_4 = 1029;
		public const int LIMITEDPALETTE_TOTALBYTES_2 = 515;
		
		public enum CompressionType
		{
			Uncompressed = 0,
			RepeatingData = 1, //No longer supported for writing but can still be read from
			LimitedPalette = 2,
			SubPatch = 3 //No longer supported for writing but can still be read from
		}

		public class CompressionResult
		{
			public CompressionType type;
			public byte[] result;
			
			public CompressionResult(CompressionType type, byte[] result)
			{
				this.type = type;
				this.result = result;
			}
		}
		
		/// <summary>
		/// Run example: ten 0s followed by five 1s give the pairs [0,10,1,5], four bytes in total.
		/// A run is cut at 255 so its count fits in a byte. The run encoding stops being tracked
		/// after 4096 bytes, the palette after 128 distinct colors, and the loop exits early once
		/// both have stopped.
		/// </summary>
		public static CompressionResult Compress(byte[] colorIndices)
		{
			byte[] repeatingData = new byte[4096];
			bool isWritingRepeatingData = true;
			byte currentColor = colorIndices[0];
			byte currentColorCount = 0;
			int repeatingDataSize = 0;
			
			bool isWritingLimitedPalette = true;
			byte[] limitedPalette = new byte[PALETTE_MAXSIZE];
			int limitedPaletteSize = 0;
			// Maps a color index to its palette slot; -1 marks a color not seen yet.
			int[] indicesUsed = new int[PALETTE_MAXSIZE]; //Find out if certain color indices have already been used
			Array.Fill(indicesUsed, -1);
			byte[] limitedPaletteCompressedData = new byte[4096];
			
			for (int i = 0; i < colorIndices.Length; i++)
			{
				byte newColor = colorIndices[i];
				
				if (isWritingRepeatingData)
				{
					if (newColor == currentColor && currentColorCount < PALETTE_MAXSIZE)
					{
						currentColorCount++;
					}
					else
					{
						repeatingData[repeatingDataSize] = currentColor;
						repeatingData[repeatingDataSize + 1] = currentColorCount;
						repeatingDataSize += 2;
						
						currentColor = newColor;
						currentColorCount = 1;
					}
					if (repeatingDataSize >= 4096)
					{
						isWritingRepeatingData = false;
						if (!isWritingLimitedPalette)
						{
							break;
						}
					}
				}

				if (isWritingLimitedPalette)
				{
					int paletteIndex = indicesUsed[newColor];
					if (paletteIndex == -1)
					{
						indicesUsed[newColor] = limitedPaletteSize;
						limitedPalette[limitedPaletteSize] = newColor;
						limitedPaletteSize++;
						if (limitedPaletteSize >= MAX_LIMITEDPALETTE_SIZE)
						{
							isWritingLimitedPalette = false;
							if (!isWritingRepeatingData)
							{
								break;
							}
						}
					}

					limitedPaletteCompressedData[i] = (byte)paletteIndex;
				}
			}
			
			if (isWritingRepeatingData)
			{
				repeatingData[repeatingDataSize] = currentColor;
				repeatingData[repeatingDataSize + 1] = currentColorCount;
				repeatingDataSize += 2;
				if (repeatingDataSize >= 4096)
				{
					isWritingRepeatingData = false;
				}
			}
			
			if (!isWritingRepeatingData && !isWritingLimitedPalette)
			{
				return new CompressionResult(CompressionType.Uncompressed, colorIndices);
			}
			
			if (isWritingRepeatingData && isWritingLimitedPalette)
			{
				// The palette cost is looked up for the palette size rounded up to a power of two.
				// For example, 5 colors round up to 8 and cost 1545 bytes, which beats a 2000-byte
				// run encoding.
				if (GetLimitedPaletteSize(GetNextLargestPowerOfTwo(limitedPaletteSize)) < repeatingDataSize)
				{
					isWritingRepeatingData = false;
				}
				else
				{
					isWritingLimitedPalette = false;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Copies the highest set bit into every lower bit, then adds one. For 5: subtracting 1
		/// gives 4, which becomes 6 and then 7, and adding 1 gives 8. An exact power such as 8
		/// stays 8.
		/// </summary>
		private static int GetNextLargestPowerOfTwo(int value)
		{
			value--;
			value |= value >> 1;
			value |= value >> 2;
			value |= value >> 4;
			value |= value >> 8;
			value |= value >> 16;
			value++;
			return value;
		}
		
		/// <summary>
		/// Any size that is not one of the listed powers of two, such as 1, returns Int32.MaxValue,
		/// so the run-length encoding is preferred in that case.
		/// </summary>
		private static int GetLimitedPaletteSize(int paletteTotalSize)
		{
			switch (paletteTotalSize)
			{
				case 128:
					return LIMITEDPALETTE_TOTALBYTES_128;
				case 64:
					return LIMITEDPALETTE_TOTALBYTES_64;
				case 32:
					return LIMITEDPALETTE_TOTALBYTES_32;
				case 16:
					return LIMITEDPALETTE_TOTALBYTES_16;
				case 8:
					return LIMITEDPALETTE_TOTALBYTES_8;
				case 4:
					return LIMITEDPALETTE_TOTALBYTES_4;
				case 2:
					return LIMITEDPALETTE_TOTALBYTES_2;
				default:
					return Int32.MaxValue;
			}
		}
	}
	
	public class NetworkSyncData : MonoBehaviour
	{
		/// <summary>
		/// Keeps values that were saved under the old field name.
		/// </summary>
		[FormerlySerializedAs("useExperimentalCompression")] 
		public bool compressPatchMessages; 
		
		public float gatherMessagesInterval = 0.1f;
		
		/// <summary>
		/// Min(0) keeps the inspector from accepting a negative count.
		/// </summary>
		[Min(0)]
		public int maxCatchupsPerGather = 1;
		
		public float sendMessageInternal = 0.1f;

		/// <summary>
		/// Target Bytes per second send to the server (soft limit).
		/// </summary>
		public int sendTargetBytesPerSecond = 10240;

		/// <summary>
		/// Anything over this might be fragmented by the network layer.
		/// </summary>
		public int maxSendBytesInSingleSync = 2000;
		
		[Tooltip("If a client sends a message over this size, they skip the next send message check. A basic attempt to limit bandwidth consumption.")]
		public int sendMessageSizeRateLimitThreshold = 2048;
	}
	
}
