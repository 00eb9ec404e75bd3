/*
 * Event, sent only by the master client and allowed out of turn, that reports a batch of dead
 * pieces together with three flags. After the base payload, WriteTo writes the three bools, then
 * the array length and each id. ReadFrom reads the flags, checks the count with ReadElementCount
 * and fills a new array. The array and flags are passed to a BoardgameActionPieceDied.
 */
using System.IO;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents {
    public class SerializableEventPieceDied : SerializableEvent {
        public int[] deadPieces;
        public bool givePowder;
        public bool triggerDeathAbilities;
        public bool skipKilledByVO;

        public override bool IsAllowedOutOfTurn => true;
        public override bool OnlyAllowedToBeSentByMasterClient => true;

        public SerializableEventPieceDied() : base(Type.PieceDied, -1) {
            // Starts with an empty array, so ToString and WriteTo work on an event that has not
            // been read yet.
            deadPieces = new int[0];
        }
        
        public SerializableEventPieceDied(int[] deadPieces, bool givePowder, bool triggerDeathAbilities, bool skipKilledByVO) : base(Type.PieceDied, -1) {
            this.deadPieces = deadPieces;
            this.givePowder = givePowder;
            this.triggerDeathAbilities = triggerDeathAbilities;
            this.skipKilledByVO = skipKilledByVO;
        }

        public override void WriteTo(BinaryWriter binaryWriter) {
            base.WriteTo(binaryWriter);
            binaryWriter.Write(givePowder);
            binaryWriter.Write(triggerDeathAbilities);
            binaryWriter.Write(skipKilledByVO);

            // The count is written before the ids, which is the prefix ReadElementCount reads
            // back.
            binaryWriter.Write(deadPieces.Length);
            for (int i = 0; i < deadPieces.Length; i++) {
                binaryWriter.Write(deadPieces[i]);
            }
        }

        public override void ReadFrom(BinaryReader binaryReader) {
            base.ReadFrom(binaryReader);
            givePowder = binaryReader.ReadBoolean();
            triggerDeathAbilities = binaryReader.ReadBoolean();
            skipKilledByVO = binaryReader.ReadBoolean();
            int numDeadPieces = ReadElementCount(binaryReader);

            deadPieces = new int[numDeadPieces];
            for (int i = 0; i < numDeadPieces; i++) {
                deadPieces[i] = binaryReader.ReadInt32();
            }
        }

        /// <summary>
        /// Rejects a negative count. On a seekable stream it also rejects a count larger than the
        /// remaining bytes divided by four, the size of one int. For example, with 10 bytes left at
        /// most 2 ids fit, so a count of 3 throws InvalidDataException before any array is
        /// allocated. Non-seekable streams get only the negative check.
        /// </summary>
        private static int ReadElementCount(BinaryReader binaryReader) {
            int count = binaryReader.ReadInt32();
            Stream stream = binaryReader.BaseStream;
            if (count < 0 || (stream.CanSeek && count > (stream.Length - stream.Position) / sizeof(int))) {
                throw new InvalidDataException("Invalid element count: " + count);
            }
            return count;
        }

        public override BoardgameAction CreateBoardgameAction() {
            return new BoardgameActionPieceDied(gameContext, deadPieces, givePowder, triggerDeathAbilities, skipKilledByVO, RandomSeed);
        }
        
        /// <summary>
        /// Reports only how many pieces died, not their ids.
        /// </summary>
        public override string ToString() {
            return string.Format("SerializableEventPieceDied (numPiecesDied: {0})", deadPieces.Length);
        }
    }
}
