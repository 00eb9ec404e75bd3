/*
 * Sends the two team scores and the leading team over a binary stream, then hands them to the
 * room's PvP session. After the base header the layout is team one's score, team two's score, and
 * the team in lead as an int.
 */
using System.IO;
using Boardgame.BoardgameActions;
using Boardgame.BoardEntities;

namespace Boardgame.SerializableEvents
{
	/// <summary>
	/// Used to sync the latest pvp game stats
	/// </summary>
    public class SerializableEventSyncGameStats : SerializableEvent
    {
		/// <summary>
		/// ReadFrom fills this field's members one at a time, and CreateBoardgameAction passes the
		/// whole value on.
		/// </summary>
		PVPSession.GameSessionStats gameStats;

		public override bool IsAllowedOutOfTurn => false;
		public override bool OnlyAllowedToBeSentByMasterClient => true;

		public SerializableEventSyncGameStats() : base(Type.SyncGameStats, -1) { }

		public SerializableEventSyncGameStats(PVPSession.GameSessionStats gameStats) : base(Type.SyncGameStats, -1) {
			this.gameStats = gameStats;
		}

		public override void WriteTo(BinaryWriter binaryWriter) {
			base.WriteTo(binaryWriter);

			binaryWriter.Write(gameStats.TeamOneScore);
			binaryWriter.Write(gameStats.TeamTwoScore);
			binaryWriter.Write((int)gameStats.TeamInLead);
		}

		public override void ReadFrom(BinaryReader binaryReader) {
			base.ReadFrom(binaryReader);

			gameStats.TeamOneScore = binaryReader.ReadInt32();
			gameStats.TeamTwoScore = binaryReader.ReadInt32();
			gameStats.TeamInLead = (Team)binaryReader.ReadInt32();
		}

		public override BoardgameAction CreateBoardgameAction() 
		{
			// The null-conditional skips the update when the room has no PvP session; either way
			// the method returns null instead of an action.
			gameContext.gameStateMachine.RoomSession.PvpSession?.OnSyncGameStats(gameStats);
			return null;
		}

		public override string ToString() => $"{nameof( SerializableEventSyncGameStats )} {gameStats.TeamOneScore}-{gameStats.TeamTwoScore} InLead:{gameStats.TeamInLead}";
	}
}
