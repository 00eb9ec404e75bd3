/*
 * Master-client event that reports how team-select matchmaking ended: success with a room code,
 * failure, or cancellation. The three static factories build these cases. The event becomes a
 * BoardgameActionTeamSelectMatchmakingComplete that carries all three fields.
 */
using System.IO;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents {
    public class SerializableEventTeamSelectMatchmakingComplete : SerializableEvent {
        public string roomCode;
        public bool failed;
        public bool wasCancelled;

        public override bool IsAllowedOutOfTurn => true;
        public override bool OnlyAllowedToBeSentByMasterClient => true;
        public SerializableEventTeamSelectMatchmakingComplete() : base(Type.TeamSelectMatchmakingComplete, -1) { }

        /// <summary>
        /// The parameters come in the order wasCancelled, failed, roomCode, which is not the order
        /// WriteTo uses.
        /// </summary>
        public SerializableEventTeamSelectMatchmakingComplete(bool wasCancelled, bool failed, string roomCode) : base(Type.TeamSelectMatchmakingComplete, -1) {
            this.roomCode = roomCode;
            this.failed = failed;
            this.wasCancelled = wasCancelled;
        }

        public static SerializableEventTeamSelectMatchmakingComplete FromSuccess(string roomCode) {
            return new SerializableEventTeamSelectMatchmakingComplete(false, false, roomCode);
        }

        public static SerializableEventTeamSelectMatchmakingComplete FromFailure() {
            // Passes an empty room code rather than null, because BinaryWriter.Write(string)
            // throws on null.
            return new SerializableEventTeamSelectMatchmakingComplete(false, true, string.Empty);
        }

        public static SerializableEventTeamSelectMatchmakingComplete FromCancelled() {
            return new SerializableEventTeamSelectMatchmakingComplete(true, false, string.Empty);
        }

        /// <summary>
        /// Stream layout after the base fields is the length-prefixed room code, the failed flag,
        /// then the cancelled flag, and ReadFrom must keep this order.
        /// </summary>
        public override void WriteTo(BinaryWriter binaryWriter) {
            base.WriteTo(binaryWriter);
            binaryWriter.Write(roomCode);
            binaryWriter.Write(failed);
            binaryWriter.Write(wasCancelled);
        }

        public override void ReadFrom(BinaryReader binaryReader) {
            base.ReadFrom(binaryReader);
            roomCode = binaryReader.ReadString();
            failed = binaryReader.ReadBoolean();
            wasCancelled = binaryReader.ReadBoolean();
        }

        public override BoardgameAction CreateBoardgameAction() {
            return new BoardgameActionTeamSelectMatchmakingComplete(gameContext, wasCancelled, failed, roomCode);
        }
    }
}
