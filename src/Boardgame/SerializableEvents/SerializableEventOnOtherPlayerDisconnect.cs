/*
 * Event, sent only by the master client and allowed out of turn, that names a disconnected player
 * and a DisconnectState. It creates a BoardgameActionOnOtherPlayerDisconnect from them. After the
 * base payload it writes the state as an int and then the player id's int Value, and reads them
 * back in that order.
 */
using System.IO;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents {
    public class SerializableEventOnOtherPlayerDisconnect : SerializableEvent {
        private BoardgameActionOnOtherPlayerDisconnect.DisconnectState state;
        private PlayerId disconnectedPlayerId;
        
        public override bool IsAllowedOutOfTurn => true;
        public override bool OnlyAllowedToBeSentByMasterClient => true;
        /// <summary>
        /// The setter is private and has an empty body, so the value changes only through the
        /// constructor or ReadFrom.
        /// </summary>
        public PlayerId DisconnectedPlayerId { get => disconnectedPlayerId; private set { } }

        /// <summary>
        /// Both constructors use -1 as the piece id, since the event is not about a piece.
        /// </summary>
        public SerializableEventOnOtherPlayerDisconnect() : base(Type.OnOtherPlayerDisconnect, -1) {
        }

        public SerializableEventOnOtherPlayerDisconnect(BoardgameActionOnOtherPlayerDisconnect.DisconnectState state, PlayerId disconnectedPlayerId) : base(Type.OnOtherPlayerDisconnect, -1) {
            this.state = state;
            this.disconnectedPlayerId = disconnectedPlayerId;
        }

        public override void WriteTo(BinaryWriter binaryWriter) {
            base.WriteTo(binaryWriter);
            binaryWriter.Write((int) state);
            binaryWriter.Write(disconnectedPlayerId.Value);
        }

        public override void ReadFrom(BinaryReader binaryReader) {
            base.ReadFrom(binaryReader);
            state = (BoardgameActionOnOtherPlayerDisconnect.DisconnectState) binaryReader.ReadInt32();
            // The id is rebuilt from its int value, mirroring disconnectedPlayerId.Value in
            // WriteTo.
            disconnectedPlayerId = new PlayerId(binaryReader.ReadInt32());
        }

        public override BoardgameAction CreateBoardgameAction() {
            return new BoardgameActionOnOtherPlayerDisconnect(gameContext, state, disconnectedPlayerId);
        }
    }
}
