/*
 * Sets the cooldown countdown of one ability on one piece to a given value. After the base header
 * it sends the ability key cast to int, then the value. CreateBoardgameAction does the work
 * itself: it looks up the piece, calls SetAbilityCountdown on its effect sink, and returns null
 * instead of an action.
 */
using System.IO;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents
{
    public class SerializableEventSyncCooldown : SerializableEvent
    {
        public override bool IsAllowedOutOfTurn {
            get { return true; }
        }

        public override bool OnlyAllowedToBeSentByMasterClient {
            get { return true; }
        }

        public DataKeys.AbilityKey ability;
        public int value;

        public SerializableEventSyncCooldown() : base(Type.SyncCooldown, -1)
        {
        }

        public SerializableEventSyncCooldown(int pieceId, DataKeys.AbilityKey ability, int value) : base(Type.SyncCooldown, pieceId)
        {
            this.ability = ability;
            this.value = value;
        }

        public override void WriteTo(BinaryWriter binaryWriter)
        {
            base.WriteTo(binaryWriter);
            // The enum goes over the wire as its int value, so renumbering AbilityKey members
            // changes what an event written earlier means when it is read.
            binaryWriter.Write((int)ability);
            binaryWriter.Write(value);
        }

        public override void ReadFrom(BinaryReader binaryReader)
        {
            base.ReadFrom(binaryReader);
            ability = (DataKeys.AbilityKey)binaryReader.ReadInt32();
            value = binaryReader.ReadInt32();
        }

        public override BoardgameAction CreateBoardgameAction() {
            // A missing piece only logs a warning, and the cooldown value is discarded.
            if (gameContext.pieceAndTurnController.TryGetPiece(pieceId, out var piece)) {
               piece.effectSink.SetAbilityCountdown(ability, value);
            }
            else {
                UnityEngine.Debug.LogWarning("Piece " + pieceId + " doesn't exist");
            }
            return null;
        }

        public override string ToString() 
        {
            stringBuilder.Clear();
            stringBuilder.Append("SerializableEventSyncCooldown(type: ").Append(type);
            stringBuilder.Append(", pieceId: ").Append(pieceId);
            stringBuilder.Append(", ability: ").Append(ability);
            stringBuilder.Append(", value: ").Append(value).Append(")");
            return stringBuilder.ToString();
        }
    }
}
