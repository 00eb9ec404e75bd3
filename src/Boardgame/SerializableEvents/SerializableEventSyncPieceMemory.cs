/*
 * Copies an AI piece's memory to other clients as an opaque byte array. The constructor serializes
 * the memory with GameStateBinaryWriter at once, and WriteTo sends the bytes with a length prefix.
 * ReadFrom reads them back with the length clamped to what remains in the stream.
 * CreateBoardgameAction feeds the bytes to the target piece's memory.ReadFrom.
 */
using System.IO;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.AI;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents
{
    public class SerializableEventSyncPieceMemory : SerializableEvent
    {
		byte[] data;

		public override bool IsAllowedOutOfTurn => true;
		public override bool OnlyAllowedToBeSentByMasterClient => true;

		public SerializableEventSyncPieceMemory() : base(Type.SyncPieceMemory, -1) { }

		public SerializableEventSyncPieceMemory(int pieceId, PieceMemory memory) : base(Type.SyncPieceMemory, pieceId) {
			var bw = new GameStateBinaryWriter(memory);
			// Serializing here captures the memory as it is at construction; later changes to the
			// piece's memory are not included.
			data = bw.ToArray();
		}

		public override void WriteTo(BinaryWriter binaryWriter) {
			base.WriteTo(binaryWriter);
			binaryWriter.Write(data.Length);
			binaryWriter.Write(data);
		}

		public override void ReadFrom(BinaryReader binaryReader) {
			base.ReadFrom(binaryReader);

			int length = binaryReader.ReadInt32();
			data = binaryReader.ReadBytes(CapacityFor(binaryReader, length, 1));
		}

		private static int CapacityFor(BinaryReader reader, int count, int bytesPerItem) {
			if (count < 0)
				throw new InvalidDataException("Negative count: " + count);
			Stream stream = reader.BaseStream;
			if (!stream.CanSeek)
				return count;
			long available = System.Math.Max(0L, (stream.Length - stream.Position) / bytesPerItem);
			return (int)System.Math.Min(count, available);
		}

		public override BoardgameAction CreateBoardgameAction() {
			// The lookup searches only the turn queue; a piece outside it, or one without an AI or
			// memory, leaves the event without effect, and every path returns null.
			if (gameContext.pieceAndTurnController.TryGetPiece(pieceId, out var piece, PieceAndTurnController.SearchPiece.TurnQueue)) {
				if (piece.pieceAI == null || piece.pieceAI.memory == null) {
					return null;
				}
				var memory = piece.pieceAI.memory;
				// The using block disposes the reader and its memory stream once the memory has
				// been read.
				using (BinaryReader r = new BinaryReader(new MemoryStream(data))) {
					memory.ReadFrom(r);
				}
			}
			return null;
		}

		public override string ToString() => $"{nameof( SerializableEventSyncPieceMemory )} for piece: {pieceId}, size: {data.Length} bytes";
	}
}
