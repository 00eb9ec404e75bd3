/*
 * Event that carries no data beyond the base event payload and, when applied, becomes a
 * BoardgameActionNPCCancelInteraction. WriteTo and ReadFrom only pass through to the base, so the
 * wire form is exactly the base event's.
 */
using System.IO;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents {
    public class SerializableEventNPCCancelInteraction : SerializableEvent {
        public override bool IsAllowedOutOfTurn => false;
        public override bool OnlyAllowedToBeSentByMasterClient => false;
        
        public SerializableEventNPCCancelInteraction() : base(Type.NPCCancelInteraction, -1) {
        }

        public SerializableEventNPCCancelInteraction(int pieceId, bool hasNoActionPointCost = true) : base(Type.NPCCancelInteraction, pieceId) {
        }

        /// <summary>
        /// Always false, so this event never spends an action point.
        /// </summary>
        public override bool CostActionPoint() {
            return false;
        }

        public override void WriteTo(BinaryWriter binaryWriter) {
            base.WriteTo(binaryWriter);
        }

        public override void ReadFrom(BinaryReader binaryReader) {
            base.ReadFrom(binaryReader);
        }

        public override BoardgameAction CreateBoardgameAction() {
            // The action is built from the game context and the event's RandomSeed only; pieceId
            // is not passed to it.
            return new BoardgameActionNPCCancelInteraction(gameContext, RandomSeed);
        }

        public override string ToString() {
            stringBuilder.Clear();
            stringBuilder.Append("SerializableEventNPCCancelInteraction(type: ").Append(type);
            stringBuilder.Append(", pieceId: ").Append(pieceId);
            return stringBuilder.ToString();
        }
    }
}
