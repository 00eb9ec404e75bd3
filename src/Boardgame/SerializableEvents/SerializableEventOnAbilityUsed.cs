/*
 * Event that records one ability use: the ability key, the tile it is used from and the target
 * tile. The three fields are private and exposed through read-only properties, so they are set
 * only by the constructor or by ReadFrom. The wire form after the base payload is the key as an
 * int, then the x and y of interactFrom and then of targetTile. The fields are passed unchanged,
 * with pieceId and RandomSeed, into a BoardgameActionOnAbilityUsed.
 */
using System.IO;
using Boardgame.BoardgameActions;
using Boardgame.Data;

namespace Boardgame.SerializableEvents {
    public class SerializableEventOnAbilityUsed : SerializableEvent {
        
        DataKeys.AbilityKey abilityKey;
        IntPoint2D interactFrom;
        IntPoint2D targetTile;
        
        public override bool IsAllowedOutOfTurn => false;
        public override bool OnlyAllowedToBeSentByMasterClient => false;
        
        public DataKeys.AbilityKey AbilityKey => abilityKey;
        public IntPoint2D InteractFrom => interactFrom;
        public IntPoint2D TargetTile => targetTile;
        
        public SerializableEventOnAbilityUsed() : base(Type.OnAbilityUsed, -1) {
        }
        
        public SerializableEventOnAbilityUsed(int pieceId, DataKeys.AbilityKey abilityKey, IntPoint2D interactFrom, IntPoint2D targetTile) : base(Type.OnAbilityUsed, pieceId) {
            this.abilityKey = abilityKey;
            this.interactFrom = interactFrom;
            this.targetTile = targetTile;
        }
        
        public override void WriteTo(BinaryWriter binaryWriter) {
            base.WriteTo(binaryWriter);

            // Write order: abilityKey, interactFrom.x, interactFrom.y, targetTile.x, targetTile.y;
            // ReadFrom mirrors it.
            binaryWriter.Write((int)abilityKey);
            binaryWriter.Write(interactFrom.x);
            binaryWriter.Write(interactFrom.y);
            binaryWriter.Write(targetTile.x);
            binaryWriter.Write(targetTile.y);
        }

        public override void ReadFrom(BinaryReader binaryReader) {
            base.ReadFrom(binaryReader);

            abilityKey = (DataKeys.AbilityKey)binaryReader.ReadInt32();
            // C# evaluates constructor arguments left to right, so the first ReadInt32 becomes x
            // and the second y, which matches the order WriteTo used.
            interactFrom = new IntPoint2D(binaryReader.ReadInt32(), binaryReader.ReadInt32());
            targetTile = new IntPoint2D(binaryReader.ReadInt32(), binaryReader.ReadInt32());
        }

        public override BoardgameAction CreateBoardgameAction() {
            return new BoardgameActionOnAbilityUsed(gameContext, RandomSeed, pieceId, abilityKey, interactFrom, targetTile);
        }

        /// <summary>
        /// The text carries the ability and both tiles but not pieceId.
        /// </summary>
        public override string ToString() {
            stringBuilder.Clear();
            stringBuilder.Append("SerializableEvent OnAbilityUsed, ability: ").Append(abilityKey);
            stringBuilder.Append(", interactFrom: ").Append(interactFrom);
            stringBuilder.Append(" targetTile: ").Append(targetTile);
            
            return stringBuilder.ToString();
        }
    }
}
