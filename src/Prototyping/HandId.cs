/*
 * Packs a hand's type and its player's id into one int: the low 8 bits hold the hand type and the
 * higher bits hold the player value, and static helpers decode either part.
 */
using System.Runtime.CompilerServices;

namespace Prototyping
{
	public struct HandId
	{
		public int uniqueId;
		public HandType HandType;
		public PlayerId playerId;

		public HandId(HandType handType, PlayerId playerId)
		{
			uniqueId = ((int)handType) | (playerId.Value << 8);
			HandType = handType;
			this.playerId = playerId;
		}

		public int ToInt()
		{
			// Clears the hand-type byte and keeps only the player part; for example, type 2 with
			// player 5 packs to 0x502 and ToInt returns 0x500.
			return uniqueId & ~0xFF;
		}

		public static HandId FromInt(int stream)
		{
			return new HandId()
			{
				uniqueId = stream,
				playerId = PlayerIdFromUniqueId(stream),
				HandType = HandType.Remote
			};
		}

		public static PlayerId PlayerIdFromUniqueId(int uid)
		{
			return new PlayerId(uid >> 8);
		}

		public static HandType HandTypeFromHandId(int uniqueId)
		{
			// Low-byte values that are not defined HandType members decode as Remote.
			var handTypeInt = uniqueId & 0xFF;
			if (System.Enum.IsDefined(typeof(HandType), handTypeInt))
			{
				return (HandType)handTypeInt;
			}
			else
			{
				return HandType.Remote;
			}
		}
	}
}
