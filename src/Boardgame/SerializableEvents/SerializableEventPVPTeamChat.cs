/*
 * Network event that toggles team chat for a sender team. It carries an on/off flag and the team,
 * and any client may send it out of turn. It becomes a BoardgameActionPVPTeamChat built from the
 * shared game context and the event's random seed.
 */
using System.IO;
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents {
    public class SerializableEventPVPTeamChat : SerializableEvent {
        private bool useTeamChat;
        public Team senderTeam;
        
        public override bool IsAllowedOutOfTurn => true;
        public override bool OnlyAllowedToBeSentByMasterClient => false;
        
        public SerializableEventPVPTeamChat() : base(Type.ToggleTeamChat, -1) { }
        
        public SerializableEventPVPTeamChat(bool useTeamChat, Team senderTeam) : base(Type.ToggleTeamChat, -1) {
            this.useTeamChat = useTeamChat;
            this.senderTeam = senderTeam;
        }
        
        /// <summary>
        /// Reads the fields after the base payload, in the order WriteTo writes them: the flag,
        /// then the team as a 32-bit integer.
        /// </summary>
        public override void ReadFrom(BinaryReader binaryReader) {
            base.ReadFrom(binaryReader);
            useTeamChat = binaryReader.ReadBoolean();
            senderTeam = (Team)binaryReader.ReadInt32();
        }

        public override void WriteTo(BinaryWriter binaryWriter) {
            base.WriteTo(binaryWriter);
            binaryWriter.Write(useTeamChat);
            binaryWriter.Write((int)senderTeam);
        }

        public override BoardgameAction CreateBoardgameAction() {
            return new BoardgameActionPVPTeamChat(gameContext, senderTeam, useTeamChat, RandomSeed);
        }
    }
}
