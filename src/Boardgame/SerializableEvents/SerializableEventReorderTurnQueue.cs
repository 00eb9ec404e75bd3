/*
 * Sends a new turn order as an int array, together with the piece ID it applies to; only the
 * master client may send it, and only in turn. CreateBoardgameAction applies the new order
 * directly on the turn controller and returns null instead of an action.
 */
using System.IO;
using Boardgame.BoardgameActions;
using DataKeys;

namespace Boardgame.SerializableEvents
{
	/// <summary>
	/// Rearrange portions of the Turn Queue to force certain heroes to go at front.
	/// </summary>
	public class SerializableEventReorderTurnQueue : SerializableEvent
	{
		private int[] newPlayerTurnOrder = null;

		public override bool IsAllowedOutOfTurn => false;
		public override bool OnlyAllowedToBeSentByMasterClient => true;

		public SerializableEventReorderTurnQueue() : base(Type.RearrangeTurnQueue)
		{
		}

		public SerializableEventReorderTurnQueue(int pieceId, int[] newPlayerTurnOrder)
			: base(Type.RearrangeTurnQueue, pieceId)
		{
			this.newPlayerTurnOrder = newPlayerTurnOrder;
		}

		public override void WriteTo(BinaryWriter binaryWriter)
		{
			base.WriteTo(binaryWriter);

			// The count goes first, then each entry as four bytes, so the array must be non-null
			// when sending.
			binaryWriter.Write(newPlayerTurnOrder.Length);

			for (int i = 0; i < newPlayerTurnOrder.Length; i++)
			{
				binaryWriter.Write(newPlayerTurnOrder[i]);
			}
		}

		public override void ReadFrom(BinaryReader binaryReader)
		{
			base.ReadFrom(binaryReader);

			var count = binaryReader.ReadInt32();

			Stream stream = binaryReader.BaseStream;
			// Rejects a negative count, or one larger than the remaining bytes can hold, before
			// allocating. For example, with 12 bytes left at most 3 entries are accepted. Streams
			// that cannot seek only get the negative check.
			if (count < 0 || (stream.CanSeek && count > (stream.Length - stream.Position) / sizeof(int)))
			{
				throw new InvalidDataException("Invalid turn order count: " + count);
			}

			newPlayerTurnOrder = new int[count];

			for (int i = 0; i < count; i++)
			{
				newPlayerTurnOrder[i] = binaryReader.ReadInt32();
			}
		}

		public override BoardgameAction CreateBoardgameAction()
		{
			gameContext.pieceAndTurnController.RearrangePlayerPieceTurnOrder(newPlayerTurnOrder,
				pieceId);
			return null;
		}
	}
}
