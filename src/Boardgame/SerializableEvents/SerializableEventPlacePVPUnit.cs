/*
 * Event, allowed out of turn, that places a PVP unit for a piece; it never costs an action point.
 * The unit data is stored as a flat int array of x, y tile pairs. The single-tile constructor
 * wraps one tile as a two-element array. After the base payload, WriteTo writes the array length
 * and each element. ReadFrom checks that count with ReadElementCount before reading. IsValidAction
 * requires an even length of at least two, and CreateBoardgameAction places the unit on the first
 * pair.
 */
using System.IO;
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;
using Boardgame.Data;
using UnityEngine;

namespace Boardgame.SerializableEvents {
    public class SerializableEventPlacePVPUnit : SerializableEvent {
        /// <summary>
        /// Flat pairs: element 2k is an x and element 2k+1 is its y.
        /// </summary>
        int[] moveThroughTiles;

        public override bool IsAllowedOutOfTurn => true;
        public override bool OnlyAllowedToBeSentByMasterClient => false;
        public override bool ValidWhileWaitingForDiceThrow => false;
        public override bool BlockUserActionsUntilComplete => false;
        public override bool IsStartingAction => true;

        public IntPoint2D targetTile {
            // Reads the last pair, so it throws if the array has fewer than two elements. For { 1,
            // 2, 3, 4 } it returns (3, 4).
            get { return new IntPoint2D(moveThroughTiles[moveThroughTiles.Length - 2], moveThroughTiles[moveThroughTiles.Length - 1]); }
        }

        public SerializableEventPlacePVPUnit() : base(Type.PlacePVPUnit, -1) {
        }

        /// <summary>
        /// A tile (3, 5) becomes { 3, 5 }, so the first and last pair are both (3, 5).
        /// </summary>
        public SerializableEventPlacePVPUnit(int pieceId, IntPoint2D targetTile) : this(pieceId, new int[] {targetTile.x, targetTile.y}) {
        }

        public SerializableEventPlacePVPUnit(int pieceId, int[] moveTilesXYPairs) : base(Type.PlacePVPUnit, pieceId) {
            this.moveThroughTiles = moveTilesXYPairs;
        }

        public override bool CostActionPoint() {
            return false;
        }

        public override void WriteTo(BinaryWriter binaryWriter) {
            base.WriteTo(binaryWriter);

            int numSteps = moveThroughTiles.Length;
            binaryWriter.Write(numSteps);
            for (int i = 0; i < numSteps; i++) {
                binaryWriter.Write(moveThroughTiles[i]);
            }
        }

        public override void ReadFrom(BinaryReader binaryReader) {
            base.ReadFrom(binaryReader);

            int length = ReadElementCount(binaryReader);
            this.moveThroughTiles = new int[length];
            for (int i = 0; i < length; i++) {
                moveThroughTiles[i] = binaryReader.ReadInt32();
            }
        }

        /// <summary>
        /// Rejects a negative count. On a seekable stream it also rejects a count larger than the
        /// remaining bytes divided by four. For example, 12 bytes left allow at most 3 ints. A
        /// non-seekable stream gets only the negative check.
        /// </summary>
        private static int ReadElementCount(BinaryReader binaryReader) {
            int count = binaryReader.ReadInt32();
            Stream stream = binaryReader.BaseStream;
            if (count < 0 || (stream.CanSeek && count > (stream.Length - stream.Position) / sizeof(int))) {
                throw new InvalidDataException("Invalid element count: " + count);
            }
            return count;
        }

        /// <summary>
        /// Checks that the length is even and holds at least one pair, since CreateBoardgameAction
        /// reads the first pair.
        /// </summary>
        public override bool IsValidAction() {
            return moveThroughTiles.Length >= 2 && moveThroughTiles.Length % 2 == 0;
        }

        public override BoardgameAction CreateBoardgameAction() {
            // Uses elements 0 and 1. For { 1, 2, 3, 4 } the unit goes to (1, 2).
            return new BoardgameActionPlacePVPUnit(gameContext, pieceId, new IntPoint2D(moveThroughTiles[0], moveThroughTiles[1]), RandomSeed);
        }

        public override string ToString() {
            stringBuilder.Clear();
            // Guarded by the length check, so ToString prints "none" instead of throwing on a
            // short array.
            string targetTileStr = moveThroughTiles.Length >= 2 ? ", targetTile: " + moveThroughTiles[moveThroughTiles.Length - 2] + ", " + moveThroughTiles[moveThroughTiles.Length - 1] + ")" : ", targetTile: none";
            stringBuilder.Append("SerializableEventMove(type: ").Append(type);
            stringBuilder.Append(", pieceId: ").Append(pieceId);
            stringBuilder.Append(", numSteps: ").Append(moveThroughTiles.Length);
            stringBuilder.Append(targetTileStr);
            return stringBuilder.ToString();
        }
    }
}
