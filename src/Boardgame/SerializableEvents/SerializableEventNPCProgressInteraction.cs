/*
 * Event that carries one ability key, tradedCard, and turns into a
 * BoardgameActionNPCProgressInteraction with that card. The key is written as an int after the
 * base payload and read back in the same place, so the two methods must keep the same order.
 */
using System.IO;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents {
    public class SerializableEventNPCProgressInteraction : SerializableEvent {
        /// <summary>
        /// Stored on the wire as its underlying int, so reordering or renumbering the enum changes
        /// what a receiver reads.
        /// </summary>
        public DataKeys.AbilityKey tradedCard;
        
        public override bool IsAllowedOutOfTurn => false;
        public override bool OnlyAllowedToBeSentByMasterClient => false;
        
        public SerializableEventNPCProgressInteraction() : base(Type.NPCProgressInteraction, -1) {
        }

        public SerializableEventNPCProgressInteraction(int pieceId, DataKeys.AbilityKey tradedCard, bool hasNoActionPointCost = true) : base(Type.NPCProgressInteraction, pieceId) {
            this.tradedCard = tradedCard;
        }

        /// <summary>
        /// Always false, so this event never spends an action point.
        /// </summary>
        public override bool CostActionPoint() {
            return false;
        }

        public override void WriteTo(BinaryWriter binaryWriter) {
            base.WriteTo(binaryWriter);
            binaryWriter.Write((int)tradedCard);
        }

        public override void ReadFrom(BinaryReader binaryReader) {
            base.ReadFrom(binaryReader);
            tradedCard = (DataKeys.AbilityKey)binaryReader.ReadInt32();
        }
 
        public override BoardgameAction CreateBoardgameAction() {
            // The action gets the game context, RandomSeed and tradedCard; pieceId is not passed.
            return new BoardgameActionNPCProgressInteraction(gameContext, RandomSeed, tradedCard);
        }
        
        /// <summary>
        /// tradedCard is left out of this text.
        /// </summary>
        public override string ToString() {
            stringBuilder.Clear();
            stringBuilder.Append("SerializableEventNPCProgressInteraction(type: ").Append(type);
            stringBuilder.Append(", pieceId: ").Append(pieceId);
            return stringBuilder.ToString();
        }
    }
}
