/*
 * Carries the starting team of a PVP match as an event that only the master client may send and
 * that is accepted out of turn. The team travels as one int after the base fields, and each
 * receiver turns it into a coin-flip start action for that team.
 */
using System.IO;
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents
{
	public class SerializableEventPVPCoinFlipStartMatch : SerializableEvent
	{
		private Team startingTeam;

		public override bool IsAllowedOutOfTurn => true;

		public override bool OnlyAllowedToBeSentByMasterClient => true;

		public SerializableEventPVPCoinFlipStartMatch()
			: base(Type.PVPCoinFlipStartMatch)
		{
		}

		public SerializableEventPVPCoinFlipStartMatch(Team startingTeam)
			: base(Type.PVPCoinFlipStartMatch)
		{
			this.startingTeam = startingTeam;
		}

		public override void ReadFrom(BinaryReader binaryReader)
		{
			base.ReadFrom(binaryReader);
			startingTeam = (Team)binaryReader.ReadInt32();
		}

		public override void WriteTo(BinaryWriter binaryWriter)
		{
			base.WriteTo(binaryWriter);
			binaryWriter.Write((int)startingTeam);
		}

		public override BoardgameAction CreateBoardgameAction()
		{
			return new BoardgameActionPVPCoinFlipStartMatch(gameContext, startingTeam);
		}
	}
}
