/*
 * Replaces the inventory of one piece with a serialized copy. WriteTo writes the inventory through
 * the decorated game-state writer and ReadFrom rebuilds it with Inventory.Deserialize, so the two
 * must agree on the format. CreateBoardgameAction applies the inventory directly to the piece with
 * SetInventory and returns null instead of an action.
 */
using System.IO;
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;
using Prototyping;
using UnityEngine;

namespace Boardgame.SerializableEvents
{
    public class SerializableEventSyncInventory : SerializableEvent
    {
        public override bool IsAllowedOutOfTurn {
            get { return true; }
        }

        public override bool OnlyAllowedToBeSentByMasterClient {
            get { return true; }
        }

        /// <summary>
        /// The private setter limits assignment to the constructor and ReadFrom.
        /// </summary>
        public Inventory inventory { get; private set; }

        public SerializableEventSyncInventory() : base(Type.SyncInventory, -1) { }

        public SerializableEventSyncInventory(int pieceId, Inventory inventory) : base(Type.SyncInventory, pieceId)
        {
            this.inventory = inventory;
        }

        public override void WriteTo(BinaryWriter binaryWriter)
        {
            base.WriteTo(binaryWriter);
            GameStateBinaryWriter.GetDecoratedWriter(binaryWriter).Serialize(inventory);
        }

        public override void ReadFrom(BinaryReader binaryReader)
        {
            base.ReadFrom(binaryReader);
            inventory = Inventory.Deserialize(binaryReader);
        }

        public override BoardgameAction CreateBoardgameAction() {
            if (gameContext.pieceAndTurnController.TryGetPiece(pieceId, out var piece)) {
                piece.SetInventory(inventory);
            }
            else
            {
                // A missing piece is reported twice, through RG.Log with the "inv" tag and as a
                // Unity warning, and the inventory is discarded.
                RG.Log("inv", "Could not sync inventory, piece " + pieceId + " don't exist");
                Debug.LogWarning("Piece " + pieceId + " doesn't exist");
            }
            return null;
        }

        public override string ToString() 
        {
            stringBuilder.Clear();
            stringBuilder.Append("SerializableEventSyncInventory(type: ").Append(type);
            stringBuilder.Append(", pieceId: ").Append(pieceId);
            stringBuilder.Append(", inventory: + ").Append(inventory).Append(")");
            return stringBuilder.ToString();
        }
    }
}
