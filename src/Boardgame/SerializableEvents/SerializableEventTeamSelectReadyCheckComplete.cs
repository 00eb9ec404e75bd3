/*
 * Master-client event that ends the team-select ready check. Its countdown is written as a 4-byte
 * float and passed to TeamSelectController.EndReadyCheck when the event is converted, and no
 * action is returned.
 */
using System.IO;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents {
    public class SerializableEventTeamSelectReadyCheckComplete : SerializableEvent {
        public float countdown;

        public override bool IsAllowedOutOfTurn => true;
        public override bool OnlyAllowedToBeSentByMasterClient => true;

        public SerializableEventTeamSelectReadyCheckComplete() : base(Type.TeamSelectReadyCheckComplete, -1) { 
            
        }

        /// <summary>
        /// Chains to the parameterless constructor for the type and piece id, then stores the
        /// countdown.
        /// </summary>
        public SerializableEventTeamSelectReadyCheckComplete(float countdown) : this() {
            this.countdown = countdown;
        }

        public override void WriteTo(BinaryWriter binaryWriter) {
            base.WriteTo(binaryWriter);
            binaryWriter.Write(countdown);
        }

        public override void ReadFrom(BinaryReader binaryReader) {
            base.ReadFrom(binaryReader);
            countdown = binaryReader.ReadSingle();
        }

        public override BoardgameAction CreateBoardgameAction() {
            gameContext.gameStateMachine.RoomSession.TeamSelectController.EndReadyCheck(countdown);
            return null;
        }
    }
}
