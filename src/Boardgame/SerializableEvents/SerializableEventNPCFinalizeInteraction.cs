/*
 * Event that carries no data beyond the base event payload and, when applied, becomes a
 * BoardgameActionNPCFinalizeInteraction. It is not allowed out of turn, and serialization is the
 * base payload alone.
 */
using System.IO;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents {
    public class SerializableEventNPCFinalizeInteraction : SerializableEvent {
        public override bool IsAllowedOutOfTurn => false;
        public override bool OnlyAllowedToBeSentByMasterClient => false;
        
        public SerializableEventNPCFinalizeInteraction() : base(Type.NPCFinalizeInteraction, -1) {
        }

        public SerializableEventNPCFinalizeInteraction(int pieceId, bool hasNoActionPointCost = true) : base(Type.NPCFinalizeInteraction, pieceId) {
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
            // Only the game context and RandomSeed reach the action; pieceId stays on the event.
            return new BoardgameActionNPCFinalizeInteraction(gameContext, RandomSeed);
        }

        public override string ToString() {
            stringBuilder.Clear();
            stringBuilder.Append("SerializableEventNPCFinalizeInteraction(type: ").Append(type);
            stringBuilder.Append(", pieceId: ").Append(pieceId);
            return stringBuilder.ToString();
        }
    }
}
