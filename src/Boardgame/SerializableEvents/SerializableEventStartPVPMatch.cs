/*
 * Event that starts a PVP match. It writes the starting team as a 32-bit integer after the base
 * fields and becomes a BoardgameActionPVPStartPVPMatch for that team.
 */
using System;
using System.IO;
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents
{
    public class SerializableEventStartPVPMatch : SerializableEvent
    {
        public Team startingTeam;
        public SerializableEventStartPVPMatch() : base(Type.StartPVPMatch, -1) { }

        public SerializableEventStartPVPMatch(Team startingTeam) : base(Type.StartPVPMatch, -1) {
            this.startingTeam = startingTeam;
        }

        public override void ReadFrom(BinaryReader binaryReader) {
            base.ReadFrom(binaryReader);
            startingTeam = (Team) binaryReader.ReadInt32();
        }

        public override void WriteTo(BinaryWriter binaryWriter) {
            base.WriteTo(binaryWriter);
            binaryWriter.Write((int) startingTeam);
        }

        public override bool IsAllowedOutOfTurn => true;
        /// <summary>
        /// Only the master client may send this event, whereas any client may send the team-chat
        /// and placement events.
        /// </summary>
        public override bool OnlyAllowedToBeSentByMasterClient => true;

        public override BoardgameAction CreateBoardgameAction() {
            return new BoardgameActionPVPStartPVPMatch(gameContext, startingTeam, -1);
        }
    }
}
