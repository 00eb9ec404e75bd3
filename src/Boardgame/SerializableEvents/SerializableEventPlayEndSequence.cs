/*
 * Event, sent only by the master client and allowed out of turn, that carries the BoardPieceId of
 * a killed boss. It creates a BoardgameActionPlayEndGameSequence with that id and the event's
 * RandomSeed. The id travels as an int after the base payload.
 */
using System.IO;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents {
    public class SerializableEventPlayEndSequence : SerializableEvent {
        public DataKeys.BoardPieceId killedBossBoardPieceId;

        public override bool IsAllowedOutOfTurn => true;
        public override bool OnlyAllowedToBeSentByMasterClient => true;

        /// <summary>
        /// Both constructors pass -1 as the piece id, so ToString always prints pieceId -1 for this
        /// event.
        /// </summary>
        public SerializableEventPlayEndSequence() : base(Type.PlayEndGameSequence, -1) {
        }

        public SerializableEventPlayEndSequence(DataKeys.BoardPieceId killedBossBoardPieceId) : base(Type.PlayEndGameSequence, -1) {
            this.killedBossBoardPieceId = killedBossBoardPieceId;
        }

        public override void WriteTo(BinaryWriter binaryWriter) {
            base.WriteTo(binaryWriter);
            // Sent as the enum's int value; renumbering DataKeys.BoardPieceId changes what
            // receivers decode.
            binaryWriter.Write((int) killedBossBoardPieceId);
        }

        public override void ReadFrom(BinaryReader binaryReader) {
            base.ReadFrom(binaryReader);
            // The int is cast back without a range check.
            killedBossBoardPieceId = (DataKeys.BoardPieceId) binaryReader.ReadInt32();
        }

        public override BoardgameAction CreateBoardgameAction() {
            return new BoardgameActionPlayEndGameSequence(gameContext, RandomSeed, killedBossBoardPieceId);
        }
        
        public override string ToString() {
            stringBuilder.Clear();
            stringBuilder.Append("SerializableEventPlayEndSequence(type: ").Append(type);
            stringBuilder.Append(", pieceId: ").Append(pieceId);
            stringBuilder.Append(", killedBossBoardPieceId: ").Append(killedBossBoardPieceId).Append(")");
            return stringBuilder.ToString();
        }
    }
}
