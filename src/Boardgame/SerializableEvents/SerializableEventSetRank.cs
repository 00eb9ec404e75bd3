/*
 * Sets a player's rank number; any client may send it, out of turn. The data is the player ID then
 * the rank, both ints, read back in that order, and the receiver builds a set-rank action seeded
 * with RandomSeed.
 */
using System.IO;
using Boardgame.BoardgameActions;
using DataKeys;

namespace Boardgame.SerializableEvents
{
	public class SerializableEventSetRank : SerializableEvent
	{
		private PlayerId playerId;
		private int rank;

		public override bool IsAllowedOutOfTurn => true;
		public override bool OnlyAllowedToBeSentByMasterClient => false;

		public SerializableEventSetRank() : base(Type.SetRank)
		{
		}

		public SerializableEventSetRank(PlayerId playerId, int rank) : base(Type.SetRank)
		{
			this.playerId = playerId;
			this.rank = rank;
		}

		public override void WriteTo(BinaryWriter binaryWriter)
		{
			base.WriteTo(binaryWriter);

			binaryWriter.Write(playerId.Value);
			binaryWriter.Write(rank);
		}

		public override void ReadFrom(BinaryReader binaryReader)
		{
			base.ReadFrom(binaryReader);

			playerId = new PlayerId(binaryReader.ReadInt32());
			rank = binaryReader.ReadInt32();
		}

		public override BoardgameAction CreateBoardgameAction()
		{
			return new BoardgameActionSetRank(gameContext, playerId, rank, RandomSeed);
		}
	}
}
