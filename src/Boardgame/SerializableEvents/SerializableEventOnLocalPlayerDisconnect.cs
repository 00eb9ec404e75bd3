/*
 * Event, sent only by the master client and allowed out of turn, that carries a DisconnectContext
 * value and creates a BoardgameActionOnLocalPlayerDisconnect. The value travels as an int after
 * the base payload, and ReadFrom casts it back.
 */
using System;
using System.IO;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents {
    public class SerializableEventOnLocalPlayerDisconnect : SerializableEvent {
        private BoardgameActionOnLocalPlayerDisconnect.DisconnectContext context;
        
        public override bool IsAllowedOutOfTurn => true;
        public override bool OnlyAllowedToBeSentByMasterClient => true;

        /// <summary>
        /// Leaves context at the enum's default (zero) value until ReadFrom sets it.
        /// </summary>
        public SerializableEventOnLocalPlayerDisconnect() : base(Type.OnLocalPlayerDisconnect, -1) {
        }

        public SerializableEventOnLocalPlayerDisconnect(BoardgameActionOnLocalPlayerDisconnect.DisconnectContext context) : base(Type.OnLocalPlayerDisconnect, -1) {
            this.context = context;
        }

        public override void WriteTo(BinaryWriter binaryWriter) {
            base.WriteTo(binaryWriter);
            binaryWriter.Write((int) context);
        }

        public override void ReadFrom(BinaryReader binaryReader) {
            base.ReadFrom(binaryReader);
            // The int is cast without a range check, so a number with no named member still
            // becomes a DisconnectContext value.
            context = (BoardgameActionOnLocalPlayerDisconnect.DisconnectContext) binaryReader.ReadInt32();
        }

        public override BoardgameAction CreateBoardgameAction() {
            return new BoardgameActionOnLocalPlayerDisconnect(gameContext, context);
        }
    }
}
