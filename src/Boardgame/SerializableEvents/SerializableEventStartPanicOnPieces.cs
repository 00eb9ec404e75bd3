/*
 * Carries a panic started by one piece: a list of affected piece ids, each paired by index with
 * the position that piece should move to, serialized as a count followed by id, x, y triples.
 * WriteTo and ToString index both lists with the same counter, so panicPositions needs at least as
 * many entries as affectedPieces. CreateBoardgameAction passes the starting piece's id and both
 * lists to BoardgameActionStartPanicOnPieces.
 */
using System.Collections.Generic;
using System.IO;
using Boardgame.Data;
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents
{
    public class SerializableEventStartPanicOnPieces : SerializableEvent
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

        private List<int> affectedPieces;
        private List<IntPoint2D> panicPositions;

        public SerializableEventStartPanicOnPieces() : base(Type.Panic, -1) { }

        /// <summary>
        /// Takes the container's lists by reference, so later changes to those lists show up in
        /// this event.
        /// </summary>
        public SerializableEventStartPanicOnPieces(Piece piece, PanicingPiecesContainer data) : base(Type.Panic, piece.networkID)
        {
            this.affectedPieces = data.pieces;
            this.panicPositions = data.moves;
        }

        /// <summary>
        /// Groups the two parallel lists; Length and Empty look only at pieces and throw
        /// NullReferenceException if pieces is null.
        /// </summary>
        public struct PanicingPiecesContainer
        {
            public List<int> pieces;
            public List<IntPoint2D> moves;

            public int Length { get { return pieces.Count; } }
            public bool Empty { get { return Length == 0; } }
        }

        public override void WriteTo(BinaryWriter binaryWriter)
        {
            base.WriteTo(binaryWriter);

            // A null list is written as zero pieces, so the reader gets two empty lists back.
            int numberOfPieces = affectedPieces == null ? 0 : affectedPieces.Count;
            binaryWriter.Write(numberOfPieces);
            for (int i = 0; i < numberOfPieces; i++)
            {
                binaryWriter.Write(affectedPieces[i]);
                binaryWriter.Write(panicPositions[i].x);
                binaryWriter.Write(panicPositions[i].y);
            }
        }

        public override void ReadFrom(BinaryReader binaryReader)
        {
            base.ReadFrom(binaryReader);

            int numberOfPieces = binaryReader.ReadInt32();
            // Each entry takes 12 bytes (three ints), so the capacity is the smaller of the
            // claimed count and the remaining bytes divided by 12; with 5 claimed and 40 bytes
            // left it is 3. The loop still reads every claimed entry, so a short stream ends in
            // EndOfStreamException from ReadInt32.
            int capacity = CapacityFor(binaryReader, numberOfPieces, 3 * sizeof(int));
            affectedPieces = new List<int>(capacity);
            panicPositions = new List<IntPoint2D>(capacity);

            for (int i = 0; i < numberOfPieces; i++)
            {
                affectedPieces.Add(binaryReader.ReadInt32());
                // C# evaluates arguments left to right, so x is read before y, matching WriteTo.
                panicPositions.Add(new IntPoint2D(binaryReader.ReadInt32(), binaryReader.ReadInt32()));
            }
        }

        private static int CapacityFor(BinaryReader reader, int count, int bytesPerItem)
        {
            if (count < 0)
                throw new InvalidDataException("Negative count: " + count);
            Stream stream = reader.BaseStream;
            if (!stream.CanSeek)
                return count;
            long available = System.Math.Max(0L, (stream.Length - stream.Position) / bytesPerItem);
            return (int)System.Math.Min(count, available);
        }

        /// <summary>
        /// An empty string marks the text as not built yet; once built it is never rebuilt, so
        /// changes to the lists after the first ToString are not reflected.
        /// </summary>
        private string cachedToString = "";

        public override BoardgameAction CreateBoardgameAction() =>
            new BoardgameActionStartPanicOnPieces(gameContext, pieceId, affectedPieces, panicPositions, RandomSeed);

        public override string ToString() {
            if (cachedToString == "")
            {
                try
                {
                    // Any exception while formatting, such as a null list or a shorter position
                    // list, is appended to the text instead of leaving ToString.
                    cachedToString = string.Format("SerializableEventStartPanicOnPieces (numPieces {0}) ", affectedPieces.Count);
                    for(int i=0;i<affectedPieces.Count;i++)
                    {
                        cachedToString += string.Format("\n   piece: {0}", affectedPieces[i]);
                        cachedToString += string.Format("  x: {0}, y: {1}", panicPositions[i].x, panicPositions[i].y);
                    }
                }
                catch (System.Exception e)
                {
                    cachedToString += "\n Exception: " + e;
                }
            }
            return cachedToString;
        }
    }
}
