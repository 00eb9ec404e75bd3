/*
 * Event that any client may send out of turn to mark an account as ready in team select. It writes
 * the account id as a length-prefixed string. When converted, it calls SetPlayerAsReady on the
 * room's TeamSelectController and returns no action.
 */
using System.IO;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents {
    public class SerializableEventTeamSelectPlayerReady : SerializableEvent {
        public string accountID;
        public override bool IsAllowedOutOfTurn => true;
        public override bool OnlyAllowedToBeSentByMasterClient => false;
        public SerializableEventTeamSelectPlayerReady() : base(Type.TeamSelectPlayerReady, -1) { }

        /// <summary>
        /// Chains to the parameterless constructor, so the event type and piece id are set in one
        /// place.
        /// </summary>
        public SerializableEventTeamSelectPlayerReady(string accountID) : this() {
            this.accountID = accountID;
        }

        public override void WriteTo(BinaryWriter binaryWriter) {
            base.WriteTo(binaryWriter);
            binaryWriter.Write(accountID);
        }

        public override void ReadFrom(BinaryReader binaryReader) {
            base.ReadFrom(binaryReader);
            accountID = binaryReader.ReadString();
        }

        public override BoardgameAction CreateBoardgameAction() {
            gameContext.gameStateMachine.RoomSession.TeamSelectController.SetPlayerAsReady(accountID);
            return null;
        }
    }
}
