/*
 * Carries a request by one piece to strengthen a node at a target tile from a given interaction
 * coordinate, and reports that it costs an action point. After the base header it writes four
 * ints: target x, target y, then the interaction coordinate's x and y. ReadFrom reads them back
 * into the two public fields in that order. CreateBoardgameAction passes the piece id, both
 * coordinates and the seed to BoardgameActionStrengthenNode.
 */
using System.IO;
using Boardgame.Data;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents
{
    public class SerializableEventStrengthenNode : SerializableEvent
    {
        public override bool IsAllowedOutOfTurn {
            get { return false; }
        }

        public override bool OnlyAllowedToBeSentByMasterClient {
            get { return false; }
        }

        public override bool IsStartingAction {
            get { return true; }
        }
        
        public IntPoint2D targetTile;
        public IntPoint2D coordToInteractFrom;

        public SerializableEventStrengthenNode() : base(Type.StrengthenNode, -1) { }

        public SerializableEventStrengthenNode(int pieceId, IntPoint2D targetTile, IntPoint2D coordToInteractFrom) : base(Type.StrengthenNode, pieceId)
        {
            this.targetTile = targetTile;
            this.coordToInteractFrom = coordToInteractFrom;
        }       

        /// <summary>
        /// Every strengthen request reports that it costs an action point, whatever the target.
        /// </summary>
        public override bool CostActionPoint() => true;

        public override void WriteTo(BinaryWriter binaryWriter)
        {
            base.WriteTo(binaryWriter);
            binaryWriter.Write(targetTile.x);
            binaryWriter.Write(targetTile.y);
            binaryWriter.Write(coordToInteractFrom.x);
            binaryWriter.Write(coordToInteractFrom.y);
        }

        public override void ReadFrom(BinaryReader binaryReader)
        {
            base.ReadFrom(binaryReader);
            // The order must match WriteTo exactly: the target first, then the interaction
            // coordinate, with x before y in each.
            targetTile.x = binaryReader.ReadInt32();
            targetTile.y = binaryReader.ReadInt32();
            coordToInteractFrom.x = binaryReader.ReadInt32();
            coordToInteractFrom.y = binaryReader.ReadInt32();
        }

        public override BoardgameAction CreateBoardgameAction() =>
            new BoardgameActionStrengthenNode(gameContext, pieceId, targetTile, coordToInteractFrom, RandomSeed);

        public override string ToString() 
        {
            stringBuilder.Clear();
            stringBuilder.Append("SerializableEventSlimeFusion(type: ").Append(type);
            stringBuilder.Append(", pieceId: ").Append(pieceId);
            stringBuilder.Append(", targetTile: ").Append(targetTile);
            stringBuilder.Append(", coordToInteractFrom: ").Append(coordToInteractFrom).Append(")");
            return stringBuilder.ToString();
        }
    }
}
