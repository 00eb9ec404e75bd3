/*
 * Pushes one stat of one piece, given as a base value and a modifier, to the piece's effect sink.
 * After the base header it writes the stat type as an int and the two values as floats, and
 * ReadFrom reads them in that order. CreateBoardgameAction applies them with SyncStat when the
 * piece exists and logs a warning when it does not, returning null in both cases.
 */
using System.IO;
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents
{
    public class SerializableEventSyncStat : SerializableEvent
    {
        public override bool IsAllowedOutOfTurn {
            get { return true; }
        }

        public override bool OnlyAllowedToBeSentByMasterClient {
            get { return true; }
        }

        public Stats.Type stat;
        public float baseValue;
        public float modifier;

        public SerializableEventSyncStat() : base(Type.SyncStat, -1) { }

        public SerializableEventSyncStat(int pieceId, Stats.Type stat, float baseValue, float modifier) : base(Type.SyncStat, pieceId)
        {
            this.stat = stat;
            this.baseValue = baseValue;
            this.modifier = modifier;
        }

        public override void WriteTo(BinaryWriter binaryWriter)
        {
            base.WriteTo(binaryWriter);
            // Stat types travel as their int value, so renumbering Stats.Type changes what data
            // written earlier means when it is read.
            binaryWriter.Write((int)stat);
            binaryWriter.Write(baseValue);
            binaryWriter.Write(modifier);
        }

        public override void ReadFrom(BinaryReader binaryReader)
        {
            base.ReadFrom(binaryReader);
            stat = (Stats.Type)binaryReader.ReadInt32();
            baseValue = binaryReader.ReadSingle();
            modifier = binaryReader.ReadSingle();
        }

        public override BoardgameAction CreateBoardgameAction() {
            if (gameContext.pieceAndTurnController.TryGetPiece(pieceId, out var piece)) {
                piece.effectSink.SyncStat(stat, baseValue, modifier);
            }
            else {
                UnityEngine.Debug.LogWarning("Piece " + pieceId + " doesn't exist");
            }
            return null;
        }

        public override string ToString() 
        {
            stringBuilder.Clear();
            stringBuilder.Append("SerializableEventSyncStat(type: ").Append(type);
            stringBuilder.Append(", pieceId: ").Append(pieceId);
            stringBuilder.Append(", stat: ").Append(stat);
            // Only baseValue is printed; the modifier does not appear in the text.
            stringBuilder.Append(", value: ").Append(baseValue).Append(")");
            return stringBuilder.ToString();
        }
    }
}
