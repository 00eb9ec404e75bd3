/*
 * Event for a piece picking up gold at a tile. The sending side fixes the gold amount in the
 * constructor, and the amount is then serialized, so receivers use the transmitted amount and do
 * not roll again. After the base payload it writes tile x and y, the gold amount and the no-cost
 * flag, and ReadFrom reads them in that order. The tile and amount are passed to a
 * BoardgameActionPiecePickup.
 */
using System.IO;
using Boardgame.BoardgameActions;
using Boardgame.Data;
using Utils;

namespace Boardgame.SerializableEvents {
    public class SerializableEventPickup : SerializableEvent {
        public IntPoint2D targetTile;
        public int goldAmount;
        public bool hasNoActionPointCost;
            
        public override bool IsAllowedOutOfTurn => false;
        public override bool OnlyAllowedToBeSentByMasterClient => false;
        public override bool BlockUserActionsUntilComplete => false;

        public SerializableEventPickup() : base(Type.Pickup, -1) {
        }
        
        public SerializableEventPickup(int pieceId, IntPoint2D targetTile, bool hasNoActionPointCost = false) : base(Type.Pickup, pieceId) {
            this.targetTile = targetTile;
            this.hasNoActionPointCost = hasNoActionPointCost;
            
            // The generator is seeded with x times y, so the amount depends only on the tile's
            // coordinate product. For example, (3, 4) and (2, 6) both seed 12 and get the same
            // amount.
            IRnd rnd = Rnd.Factory(targetTile.x * targetTile.y);
            // A roll of 20 or below picks the higher Range(95, 105) band; any other roll picks
            // Range(75, 85).
            if (rnd.Range(0, 100) <= 20) {
                goldAmount = rnd.Range(95, 105);
            } else {
                goldAmount = rnd.Range(75, 85);
            }
        }
        
        /// <summary>
        /// Costs an action point unless the sender set hasNoActionPointCost, which defaults to
        /// false.
        /// </summary>
        public override bool CostActionPoint() {
            return !hasNoActionPointCost;
        }

        public override void WriteTo(BinaryWriter binaryWriter) {
            base.WriteTo(binaryWriter);
            binaryWriter.Write(targetTile.x);
            binaryWriter.Write(targetTile.y);
            binaryWriter.Write(goldAmount);
            binaryWriter.Write(hasNoActionPointCost);
        }

        public override void ReadFrom(BinaryReader binaryReader) {
            base.ReadFrom(binaryReader);
            targetTile.x = binaryReader.ReadInt32();
            targetTile.y = binaryReader.ReadInt32();
            // The amount is read from the wire rather than recomputed, so it stays whatever the
            // sender's constructor produced.
            goldAmount = binaryReader.ReadInt32();
            hasNoActionPointCost = binaryReader.ReadBoolean();
        }

        public override BoardgameAction CreateBoardgameAction() {
            return new BoardgameActionPiecePickup(gameContext, pieceId, targetTile, goldAmount, RandomSeed);
        }
        
        public override string ToString() {
            stringBuilder.Clear();
            stringBuilder.Append("SerializableEventPickup(type: ").Append(type);
            stringBuilder.Append(", pieceId: ").Append(pieceId);
            stringBuilder.Append(", targetTile: ").Append(targetTile);
            stringBuilder.Append(", goldAmount: ").Append(goldAmount).Append(")");
            return stringBuilder.ToString();
        }
    }
}
