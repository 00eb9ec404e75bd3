/*
 * Records where a piece can go: tiles it can move to, each with a distance, and tiles where it can
 * take an action, each with an ActionType and a distance. The two kinds are kept in separate
 * dictionaries keyed by tile. Walker is the TileRect given at construction, and FindAdjacentMoves
 * uses its size to pick the ring of moves around a target tile. Other helpers decide whether a
 * diagonal step is allowed, based on zone control, magic walls and the neighbouring moves. Callers
 * fill the set with the Add methods, then query it or walk it with the ForEach and FindFirst
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Boardgame.BoardEntities;
using Debug = UnityEngine.Debug;

namespace Boardgame.Data
{
    public struct Move
    {
        public readonly int distance;

        public Move(int distance)
        {
            this.distance = distance;
        }
    }

    public struct MoveAction
    {
        public readonly ActionType actionType;
        public int distance;

        public MoveAction(ActionType actionType, int distance)
        {
            this.actionType = actionType;
            this.distance = distance;
        }
    }

    public class MoveSet
    {
        /// <summary>
        /// Sum of both dictionaries, so a tile that is both a move and an action counts twice.
        /// </summary>
        public int Count => moves.Count + actions.Count;
        public int MoveCount => moves.Count;
        public int ActionCount => actions.Count;

        public TileRect Walker { get; private set; }

        /// <summary>
        /// A tile may appear in both dictionaries, because AddMove and AddAction never check the
        /// other one.
        /// </summary>
        private Dictionary<IntPoint2D, Move> moves = new Dictionary<IntPoint2D, Move>(50);
        private Dictionary<IntPoint2D, MoveAction> actions = new Dictionary<IntPoint2D, MoveAction>(50);

        public MoveSet(in TileRect walkerPosition)
        {
            Walker = walkerPosition;
        }

        public bool HasAttackActions()
        {
            foreach (var pair in actions)
            {
                switch (pair.Value.actionType)
                {
                    case ActionType.Attack:
                    case ActionType.AttackBack:
                        return true;
                }
            }

            return false;
        }

        public void Clear()
        {
            moves.Clear();
            actions.Clear();
        }
        
        public bool IsMove(in IntPoint2D destination)
        {
            return moves.ContainsKey(destination);
        }

        public bool IsAction(in IntPoint2D destination)
        {
            return actions.ContainsKey(destination);
        }

        /// <summary>
        /// Indexes the dictionary directly, so a tile with no action throws KeyNotFoundException;
        /// call IsAction first.
        /// </summary>
        public MoveAction GetAction(IntPoint2D destination)
        {
            return actions[destination];
        }
        
        public bool IsValidMoveOrAction(in IntPoint2D destination)
        {
            return moves.ContainsKey(destination) || actions.ContainsKey(destination);
        }

        /// <summary>
        /// Keys the move by the rectangle's min corner and uses Dictionary.Add. Unlike the
        /// IntPoint2D overload, a tile already present throws ArgumentException instead of being
        /// ignored.
        /// </summary>
        public void AddMove(in TileRect destination, int distance)
        {
            moves.Add(destination.min, new Move(distance));
        }

        /// <summary>
        /// Duplicates are ignored, so the first distance recorded for a tile is kept; AddAction and
        /// AddMoves follow the same rule.
        /// </summary>
        public void AddMove(in IntPoint2D destination, int distance)
        {
            if (moves.ContainsKey(destination))
                return;

            moves.Add(destination, new Move(distance));
        }

        public void AddAction(in IntPoint2D tile, ActionType actionType, int distance)
        {
            if (actions.ContainsKey(tile))
                return;

            actions.Add(tile, new MoveAction(actionType, distance));
        }

        public void AddMoves(Dictionary<IntPoint2D, int> tiles)
        {
            foreach (var tile in tiles)
            {
                if (moves.ContainsKey(tile.Key))
                    continue;

                moves.Add(tile.Key, new Move(tile.Value));
            }
        }

        public bool TryRemoveMove(in IntPoint2D tile)
        {
            return moves.Remove(tile);
        }

        public bool TryRemoveAction(in IntPoint2D tile)
        {
            return actions.Remove(tile);
        }
        
        /// <summary>
        /// Orthogonal steps, and to == from, always pass. A diagonal step checks the two corner
        /// tiles (to.x, from.y) and (from.x, to.y), and is refused only when both hold a piece
        /// whose ExerciseZoneControl(piece) is true. Example: (2,2) to (3,3) checks (3,2) and
        /// (2,3); one controlling piece alone does not block.
        /// </summary>
        public static bool CanMove(Piece piece, IntPoint2D from, IntPoint2D to, Dictionary<IntPoint2D, Piece> piecePositionMap)
        {
            if (from.x == to.x || from.y == to.y)
                return true;

            var crossDiagTile = from;
            var straightDiag2Tile = from;
            
            int straightDiag1OpponentsCount = 0;
            
            crossDiagTile.x += to.x - from.x;
            straightDiag2Tile.y += to.y - from.y;

            Piece otherPiece = null;
            // For a reference type, TryGetValue sets otherPiece to null when the tile is absent,
            // so the reused variable cannot carry over the first result.
            piecePositionMap.TryGetValue(crossDiagTile, out otherPiece);
            if (otherPiece != null && otherPiece.ExerciseZoneControl(piece)) straightDiag1OpponentsCount++;

            piecePositionMap.TryGetValue(straightDiag2Tile, out otherPiece);
            if (otherPiece != null && otherPiece.ExerciseZoneControl(piece)) straightDiag1OpponentsCount++;

            return straightDiag1OpponentsCount < 2;
        }

        /// <summary>
        /// Also requires one of the two corner tiles to be a move in this set. For an orthogonal
        /// step those two tiles are from and to, so it asks whether either endpoint is a move.
        /// </summary>
        public bool IsValidMove(Piece piece, IntPoint2D from, IntPoint2D to, Dictionary<IntPoint2D, Piece> piecePositionMap)
        {
            if (!CanMove(piece, from, to, piecePositionMap))
            {
                return false;
            }
            var crossDiagTile = from;
            var straightDiag2Tile = from;
            crossDiagTile.x += to.x - from.x;
            straightDiag2Tile.y += to.y - from.y;

            return IsMove(in crossDiagTile) || IsMove(in straightDiag2Tile);
        }

        /// <summary>
        /// Allowed when either corner tile (to.x, from.y) or (from.x, to.y) is a move. Otherwise it
        /// is refused only when both corner tiles hold MagicWall pieces.
        /// </summary>
        public bool CanInteractDiagonally(IntPoint2D from, IntPoint2D to, PieceAndTurnController pieceAndTurnController)
        {
            var crossDiagTile = from;
            var straightDiag2Tile = from;
            crossDiagTile.x += to.x - from.x;
            straightDiag2Tile.y += to.y - from.y;

            if (IsMove(in crossDiagTile) || IsMove(in straightDiag2Tile))
            {
                return true;
            }

            var otherPiece = pieceAndTurnController.FindPieceWithPosition(crossDiagTile, PieceAndTurnController.SearchPiece.All);

            if (otherPiece != null && otherPiece.HasPieceType(DataKeys.PieceType.MagicWall))
            {
                otherPiece = pieceAndTurnController.FindPieceWithPosition(straightDiag2Tile, PieceAndTurnController.SearchPiece.All);

                if (otherPiece != null && otherPiece.HasPieceType(DataKeys.PieceType.MagicWall))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Among the moves FindAdjacentMoves visits around tile, returns the one nearest to
        /// hintTile by squared distance, or IntPoint2D.Invalid if none qualifies. If the hint is
        /// the piece's own position and already adjacent to tile, it is returned at once without
        /// checks. An Invalid hint falls back to the current position. On a tie the first tile
        /// visited wins, because the comparison is strict.
        /// </summary>
        public IntPoint2D FindAdjacentMoveClosestToTile(IntPoint2D hintTile, IntPoint2D tile, IntPoint2D currentPiecePosition, PieceAndTurnController pieceAndTurnController)
        {
            int minSqrDistance = int.MaxValue;
            IntPoint2D closestMove = IntPoint2D.Invalid;

            if (hintTile == currentPiecePosition && IntPoint2D.AreAdjacent(hintTile, tile))
                return hintTile;

            if (hintTile == IntPoint2D.Invalid)
                hintTile = currentPiecePosition;

            FindAdjacentMoves(tile, (moveTo, move) =>
            {
                var pieceOnTile = pieceAndTurnController.FindPieceWithPosition(moveTo, PieceAndTurnController.SearchPiece.All);

                //If there is no piece there, we can potentially intersect this tile.
                //If there is a piece on our current tile, we can potentially intersect this tile.
                if (pieceOnTile != null)
                {
                    // An occupied tile stays a candidate only if the occupant is the moving piece
                    // itself or can be stood on; otherwise returning true skips to the next tile.
                    bool isUs = pieceOnTile.gridPos.min == currentPiecePosition;
                    bool intersectableHeight = pieceOnTile.PlayerCanStandOnTopOfMe();
                    if (!isUs && !intersectableHeight)
                    {
                        return true;
                    }
                }
                // An exact hit on the hint cannot be beaten, so returning false stops
                // FindAdjacentMoves early.
                if (moveTo == hintTile)
                {
                    closestMove = moveTo;
                    return false;
                }

                var offset = moveTo - hintTile;
                int sqrDistance = offset.x * offset.x + offset.y * offset.y;

                if (sqrDistance < minSqrDistance)
                {
                    minSqrDistance = sqrDistance;
                    closestMove = moveTo;
                }

                return true;
            });

            return closestMove;
        }

        /// <summary>
        /// Calls pred for each move whose tile lies on the border of the rectangle from tile -
        /// Walker.Size to tile + (1,1); pred returning false stops the walk. The top and bottom
        /// rows are scanned first, then the side columns without their corners. Example: with
        /// Walker.Size (1,1) and tile (5,5) the rectangle is (4,4)-(6,6), so the 8 tiles around
        /// (5,5) are checked.
        /// </summary>
        public void FindAdjacentMoves(IntPoint2D tile, Func<IntPoint2D, Move, bool> pred)
        {
            var offset = Walker.Size;

            var min = tile - offset;
            var max = tile + new IntPoint2D(1, 1);
            Move move;

            for (var x = min.x; x <= max.x; ++x)
            {
                var p = new IntPoint2D(x, min.y);

                if (moves.TryGetValue(p, out move))
                {
                    if (!pred(p, move))
                        return;
                }

                p.y = max.y;

                if (moves.TryGetValue(p, out move))
                {
                    if (!pred(p, move))
                        return;
                }
            }

            for (var y = min.y + 1; y < max.y; ++y)
            {
                var p = new IntPoint2D(min.x, y);

                if (moves.TryGetValue(p, out move))
                {
                    if (!pred(p, move))
                        return;
                }

                p.x = max.x;

                if (moves.TryGetValue(p, out move))
                {
                    if (!pred(p, move))
                        return;
                }
            }
        }

        /// <summary>
        /// Dictionary enumeration order is unspecified, so this returns whichever match comes
        /// first, not the nearest. With no match it returns a step at IntPoint2D.Invalid with
        /// distance -1.
        /// </summary>
        public FloodFillStep FindFirstMove(Func<IntPoint2D, Move, bool> pred)
        {
            foreach (var move in moves)
            {
                if (pred(move.Key, move.Value))
                    return new FloodFillStep(move.Key, move.Value.distance, false);
            }

            return new FloodFillStep(IntPoint2D.Invalid, -1, false);
        }

        public FloodFillStep FindFirstAction(Func<IntPoint2D, MoveAction, bool> pred)
        {
            foreach (var action in actions)
            {
                if (pred(action.Key, action.Value))
                    return new FloodFillStep(action.Key, action.Value.distance, false);
            }

            return new FloodFillStep(IntPoint2D.Invalid, -1, false);
        }

        /// <summary>
        /// Plain moves are reported with ActionType.InRange.
        /// </summary>
        public void ForEachMove(Action<IntPoint2D, ActionType, int> action)
        {
            foreach (var move in moves)
            {
                action(move.Key, ActionType.InRange, move.Value.distance);
            }
        }

        public void ForEachAction(Action<IntPoint2D, ActionType, int> action)
        {
            foreach (var act in actions)
            {
                action(act.Key, act.Value.actionType, act.Value.distance);
            }
        }

        /// <summary>
        /// Moves are visited before actions, so a tile that is in both is reported twice.
        /// </summary>
        public void ForEach(Action<IntPoint2D, ActionType, int> action)
        {
            ForEachMove(action);
            ForEachAction(action);
        }
    }
}
