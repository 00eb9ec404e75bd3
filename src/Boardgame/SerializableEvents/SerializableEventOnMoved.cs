/*
 * Event that reports a piece moved to a tile and is allowed out of turn. It declares its own
 * pieceId field, which hides the inherited one inside this class. WriteTo therefore writes that id
 * after the base payload, followed by the destination x and y. ReadFrom restores the id and then
 * the destination. CreateBoardgameAction and ToString use this class's copy of the id.
 */
using System.IO;
using Boardgame.BoardgameActions;
using Boardgame.Data;

namespace Boardgame.SerializableEvents {
    public class SerializableEventOnMoved : SerializableEvent {
        private int pieceId;
        public IntPoint2D to;
        
        public override bool IsAllowedOutOfTurn => true;
        public override bool OnlyAllowedToBeSentByMasterClient => false;
        
        public SerializableEventOnMoved() : base(Type.OnMoved, -1) {
        }

        /// <summary>
        /// The same id goes to the base constructor and to this class's own field.
        /// </summary>
        public SerializableEventOnMoved(int pieceId, IntPoint2D to) : base(Type.OnMoved, pieceId) {
            this.pieceId = pieceId;
            this.to = to;
        }
        
        public override void WriteTo(BinaryWriter binaryWriter) {
            base.WriteTo(binaryWriter);
            binaryWriter.Write(pieceId);
            binaryWriter.Write(to.x);
            binaryWriter.Write(to.y);
        }

        public override void ReadFrom(BinaryReader binaryReader) {
            base.ReadFrom(binaryReader);
            pieceId = binaryReader.ReadInt32();
            // Arguments are evaluated left to right, so x is read before y, as WriteTo wrote them.
            to = new IntPoint2D(binaryReader.ReadInt32(), binaryReader.ReadInt32());
        }
        
        public override BoardgameAction CreateBoardgameAction() {
            return new BoardgameActionOnMoved(gameContext, RandomSeed, pieceId, to);
        }
        
        public override string ToString() {
            stringBuilder.Clear();
            stringBuilder.Append("SerializableEventOnMoved. pieceId: ").Append(pieceId);
            stringBuilder.Append(", to: ").Append(to);
            return stringBuilder.ToString();
        }
    }
}
