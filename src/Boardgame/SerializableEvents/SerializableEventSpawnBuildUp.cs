/*
 * Starts a spawn build-up for a piece; any client may send it, but only in turn, and it counts as
 * a starting action. An optional duration override, -1 when not given, is sent as one int and
 * passed with RandomSeed to the build-up action.
 */
using System.IO;
using Boardgame.BoardgameActions;
using Boardgame.BoardPiece;

namespace Boardgame.SerializableEvents
{
	public class SerializableEventSpawnBuildUp : SerializableEvent
	{
		private int durationOverride;

		public override bool IsAllowedOutOfTurn => false;
		public override bool OnlyAllowedToBeSentByMasterClient => false;
		public override bool IsStartingAction => true;

		public SerializableEventSpawnBuildUp() : base(Type.SpawnBuildUp)
		{
		}

		public SerializableEventSpawnBuildUp(int pieceId, int durationOverride = -1) : base(Type.SpawnBuildUp, pieceId)
		{
			this.durationOverride = durationOverride;
		}

		public override void WriteTo(BinaryWriter writer)
		{
			base.WriteTo(writer);
			writer.Write(durationOverride);
		}

		public override void ReadFrom(BinaryReader reader)
		{
			base.ReadFrom(reader);
			durationOverride = reader.ReadInt32();
		}

		public override BoardgameAction CreateBoardgameAction()
		{
			return new BoardGameActionSpawnBuildUp(gameContext, pieceId, RandomSeed, durationOverride);
		}

		public override string ToString()
		{
			// Returns fixed text, without the piece ID or the duration override.
			return "SerializableEventSpawnBuildUp()";
		}
	}
}
