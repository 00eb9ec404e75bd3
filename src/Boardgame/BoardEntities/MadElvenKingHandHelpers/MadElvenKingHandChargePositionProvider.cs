/*
 * Finds charge positions for the elven king's hand from level placeholders. Each flagged
 * placeholder becomes a tile position plus one of four directions, chosen from its y rotation. A
 * position counts as available when its tile is walkable and empty. Charge data runs from the
 * position to the board edge in its direction, then pulls the target back to the first walkable
 * tile found on the line from the edge toward the start. Indices used by the lookup methods refer
 * to the full list built by UpdatePositions, not to the filtered available list.
 */
using Boardgame.Data;
using System;
using System.Collections.Generic;
using Boardgame.LayerCake;

namespace Boardgame.BoardEntities.MadElvenKingHandHelpers
{
    /// <summary>
    /// Pairs a charge direction with the placeholder y rotation that selects it.
    /// </summary>
    public struct MadElvenKingHandChargePositionRow
    {
        public IntPoint2D chargeDir;
        public int yEulerAngle;

        public MadElvenKingHandChargePositionRow(IntPoint2D chargeDir, int yEulerAngle)
        {
            this.chargeDir = chargeDir;
            this.yEulerAngle = yEulerAngle;
        }
    }

    /// <summary>
    /// The result of a charge lookup: the start tile, the unit direction, and the walkable tile
    /// where the charge ends.
    /// </summary>
    public class MadElvenKingHandChargeData
    {
        public IntPoint2D position;
        public IntPoint2D direction;
        public IntPoint2D target;
    }

    /// <summary>
    /// A charge start tile and the index of its row in the direction table.
    /// </summary>
    public struct ChargePosition
    {
        public IntPoint2D pos;
        public int rowIndex;

        public ChargePosition(IntPoint2D pos, int rowIndex)
        {
            this.pos = pos;
            this.rowIndex = rowIndex;
        }
    }

    public class MadElvenKingHandChargePositionProvider : IMadElvenKingHandChargePositionProvider
    {
        readonly List<ChargePosition> chargePositions;
        readonly PieceAndTurnController pieceAndTurnController;

        /// <summary>
        /// The array order fixes the row indices: 0 is north at 0°, 1 is east at 90°, 2 is south at
        /// 180°, and 3 is west at 270°.
        /// </summary>
        static readonly MadElvenKingHandChargePositionRow[] chargePositionRows = new MadElvenKingHandChargePositionRow[] {
            new MadElvenKingHandChargePositionRow ( Directions.N, 0),
            new MadElvenKingHandChargePositionRow ( Directions.E, 90 ),
            new MadElvenKingHandChargePositionRow ( Directions.S, 180 ),
            new MadElvenKingHandChargePositionRow ( Directions.W, 270 ) };

        /// <summary>
        /// Rounds the angle and compares it with each row exactly. For example, 89.6 gives 90 and
        /// so index 1 (east). The angle is not normalised, so -90 or 360 give -1.
        /// </summary>
        static int GetChargeRowIndexForEulerAngle(float yEulerAngle)
        {
            int localRotationYAsInt = MathUtils.RoundToInt(yEulerAngle);

            for (int i = 0; i < chargePositionRows.Length; i++)
            {
                if (localRotationYAsInt == chargePositionRows[i].yEulerAngle)
                    return i;
            }

            return -1;
        }

        static class Directions
        {
            public static readonly IntPoint2D N = new IntPoint2D(0, 1);
            public static readonly IntPoint2D E = new IntPoint2D(1, 0);
            public static readonly IntPoint2D S = new IntPoint2D(0, -1);
            public static readonly IntPoint2D W = new IntPoint2D(-1, 0);
        }

        public MadElvenKingHandChargePositionProvider(PieceAndTurnController pieceAndTurnController)
        {
            this.chargePositions = new List<ChargePosition>();
            this.pieceAndTurnController = pieceAndTurnController;
        }

        /// <summary>
        /// Rebuilds the list from scratch, so indices handed out before a call can point at
        /// different positions afterwards. Placeholders with an unmatched rotation are logged and
        /// left out, so every stored row index is between 0 and 3.
        /// </summary>
        public void UpdatePositions(LevelPlaceHolderObject[] levelPlaceHolderObjects, BoardModel boardModel)
        {
            this.chargePositions.Clear();

            foreach (var placHolder in levelPlaceHolderObjects)
            {
                if (placHolder.isElvenKingHandChargePosition)
                {
                    int rowIndex = GetChargeRowIndexForEulerAngle(placHolder.localRotationY);

                    if (rowIndex == -1)
                    {
                        LogWarn($"The y rotation for the LevelPlaceHolderObject at position: {placHolder.localPosition} is invalid. Was {placHolder.localRotationY}. Expected: 0, 90, 180 or 270");
                        continue;
                    }

                    IntPoint2D chargeTilePos = boardModel.GetTileCoordinatesAtLocalPos(placHolder.localPosition);
                    this.chargePositions.Add(new ChargePosition(chargeTilePos, rowIndex));
                }
            }
        }

        /// <summary>
        /// Returns a new list on every call; the stored positions are left unchanged.
        /// </summary>
        public List<ChargePosition> GetAvailableChargePositions(BoardModel boardModel)
        {
            var availableChargePositions = new List<ChargePosition>();

            foreach (var chargePos in chargePositions)
            {
                if (IsAvailableChargePosition(boardModel, chargePos))
                {
                    availableChargePositions.Add(chargePos);
                }
            }

            return availableChargePositions;
        }

        private bool IsAvailableChargePosition(BoardModel boardModel, ChargePosition chargePos)
        {
            if (!boardModel.IsWalkable(chargePos.pos))
                return false;

            // Any piece on the tile, found with SearchPiece.All, makes the position unavailable.
            var pieceOnTile = pieceAndTurnController.FindPieceWithPosition(chargePos.pos, PieceAndTurnController.SearchPiece.All);

            return pieceOnTile == null;
        }

        /// <summary>
        /// Returns the first stored position whose tile matches, as an index into the full list
        /// that GetChargeData expects.
        /// </summary>
        public bool TryGetIndexForChargePosition(IntPoint2D chargePosition, out int index)
        {
            index = -1;

            for (int i = 0; i < chargePositions.Count; i++)
            {
                if (chargePositions[i].pos == chargePosition)
                {
                    index = i;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Worked example: a start at (3,2) facing east on a 10x8 grid first targets (9,2). If
        /// (9,2) and (8,2) are not walkable, the walk back toward the start makes (7,2) the target.
        /// If no tile on the line is walkable, the target stays on the edge tile.
        /// </summary>
        public MadElvenKingHandChargeData GetChargeData(int chargePositionIndex, BoardModel boardModel)
        {
            if (chargePositionIndex < 0 || chargePositionIndex >= chargePositions.Count)
                return null;

            var data = chargePositions[chargePositionIndex];
            var row = chargePositionRows[data.rowIndex];

            IntPoint2D targetDestination = GetTargetTileOnEdgeOfBoard(data.pos, row.chargeDir, boardModel.GetGridDimension());
            // An invalid target can only come from a direction that is not in the table.
            if (!targetDestination.IsValid)
                return null;

            foreach (var tilePos in IntPoint2D.Bresenhams(targetDestination, data.pos))
            {
                if (boardModel.tileSet.IsTileWalkable(tilePos))
                {
                    targetDestination = tilePos;
                    break;
                }
            }

            return new MadElvenKingHandChargeData
            {
                position = data.pos,
                target = targetDestination,
                direction = row.chargeDir
            };
        }

        /// <summary>
        /// Tests only whether the point shares the row (east or west) or the column (north or
        /// south) of the start. Points on either side of the start therefore match, as long as they
        /// share that row or column.
        /// </summary>
        public bool IsPointInChargeTrajectory(ChargePosition chargePos, IntPoint2D point)
        {
            if (chargePos.rowIndex < 0 || chargePos.rowIndex >= chargePositionRows.Length)
                return false;

            var row = chargePositionRows[chargePos.rowIndex];
            var dir = row.chargeDir;

            if (dir == Directions.E || dir == Directions.W)
            {
                return (point.y == chargePos.pos.y);
            }

            if (dir == Directions.N || dir == Directions.S)
            {
                return (point.x == chargePos.pos.x);
            }

            return false;
        }

        /// <summary>
        /// Projects the start tile to the last row or column in the charge direction. For example,
        /// north from (4,1) on a 10x8 grid gives (4,7).
        /// </summary>
        IntPoint2D GetTargetTileOnEdgeOfBoard(IntPoint2D startPos, IntPoint2D chargeDir, IntPoint2D gridDimension)
        {
            if (chargeDir == Directions.N)
                return new IntPoint2D(startPos.x, gridDimension.y - 1);
            if (chargeDir == Directions.E)
                return new IntPoint2D(gridDimension.x - 1, startPos.y);
            if (chargeDir == Directions.S)
                return new IntPoint2D(startPos.x, 0);
            if (chargeDir == Directions.W)
                return new IntPoint2D(0, startPos.y);

            return IntPoint2D.Invalid;
        }

        void LogWarn(string msg)
        {
            Prototyping.RG.LogWarn($"{nameof(MadElvenKingHandChargePositionProvider)}: {msg}");
        }
    }
}
