/*
 * Event that starts an interaction between a piece and an NPC. It carries the NPC's tile, the tile
 * to interact from, a skip-movement flag and an action-point flag. WriteTo and ReadFrom keep the
 * same field order after the base payload: npcTile x and y, coordToInteractFrom x and y, then the
 * two bools. CostActionPoint reads costsAP, and the other fields go into a
 * BoardgameActionNPCStartInteraction.
 */
using System.IO;
using Boardgame.BoardgameActions;
using Boardgame.Data;

namespace Boardgame.SerializableEvents {
    public class SerializableEventNPCStartInteraction : SerializableEvent {
        public IntPoint2D npcTile;
        public IntPoint2D coordToInteractFrom;
        public bool skipMovement;
        public bool costsAP;
        
        public override bool IsAllowedOutOfTurn => false;
        public override bool OnlyAllowedToBeSentByMasterClient => false;
        
        public SerializableEventNPCStartInteraction() : base(Type.NPCStartInteraction, -1) {
        }

        public SerializableEventNPCStartInteraction(int pieceId, IntPoint2D npcTile, IntPoint2D coordToInteractFrom, bool skipMovement, bool costsAP) : base(Type.NPCStartInteraction, pieceId) {
            this.npcTile = npcTile;
            this.coordToInteractFrom = coordToInteractFrom;
            this.skipMovement = skipMovement;
            this.costsAP = costsAP;
        }

        /// <summary>
        /// The cost is chosen by the sender through costsAP and survives the round trip, so sender
        /// and receivers agree on it.
        /// </summary>
        public override bool CostActionPoint() {
            return costsAP;
        }

        /// <summary>
        /// Field order: npcTile.x, npcTile.y, coordToInteractFrom.x, coordToInteractFrom.y,
        /// skipMovement, costsAP. ReadFrom must read in exactly this order.
        /// </summary>
        public override void WriteTo(BinaryWriter binaryWriter) {
            base.WriteTo(binaryWriter);
            binaryWriter.Write(npcTile.x);
            binaryWriter.Write(npcTile.y);
            binaryWriter.Write(coordToInteractFrom.x);
            binaryWriter.Write(coordToInteractFrom.y);
            binaryWriter.Write(skipMovement);
            binaryWriter.Write(costsAP);
        }

        public override void ReadFrom(BinaryReader binaryReader) {
            base.ReadFrom(binaryReader);
            // Coordinates are set field by field on the existing structs, in the order WriteTo
            // wrote them.
            npcTile.x = binaryReader.ReadInt32();
            npcTile.y = binaryReader.ReadInt32();
            coordToInteractFrom.x = binaryReader.ReadInt32();
            coordToInteractFrom.y = binaryReader.ReadInt32();
            skipMovement = binaryReader.ReadBoolean();
            costsAP = binaryReader.ReadBoolean();
        }

        public override BoardgameAction CreateBoardgameAction() {
            // costsAP is not given to the action; it is used only through CostActionPoint.
            return new BoardgameActionNPCStartInteraction(gameContext, pieceId, npcTile, coordToInteractFrom, skipMovement, RandomSeed);
        }
        
        public override string ToString() {
            stringBuilder.Clear();
            stringBuilder.Append("SerializableEventNPCStartInteraction(type: ").Append(type);
            stringBuilder.Append(", pieceId: ").Append(pieceId);
            stringBuilder.Append(", npcTile: ").Append(npcTile);
            stringBuilder.Append(", coordToInteractFrom: ").Append(coordToInteractFrom);
            stringBuilder.Append(", skipMovement: ").Append(skipMovement);
            stringBuilder.Append(", costsAP: ").Append(costsAP);
            return stringBuilder.ToString();
        }
    }
}
