/*
 * By a 19% chance, and only while it is visible in fog of war, a piece moves next to the nearest
 * visible other SmallCorruption piece and strengthens it. Candidates are filtered by type and
 * visibility. The one with the shortest walk distance that is also visible in fog of war is
 * chosen. An adjacent tile within move range is taken from the valid moves, a move toward it is
 * planned, and a StrengthenNode event naming the node and that tile follows with score 8.
 */
using System.Collections.Generic;
using Boardgame.Board;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.SerializableEvents;
using Prototyping;

namespace Boardgame.BoardEntities.AI
{
    internal class StrengthenNodeBehaviour : Behaviour
    {
        private const float chance = 0.19f;

        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            if (!GetPassesRandomChance(chance)) return;

            if (!boardModel.IsVisibleInFogOfWar(boardQuery.piece.gridPos))
            {
                Logger.Log("Abort, no players can see me");
                return;
            }

            List<Piece> pieces = new List<Piece>();
            foreach (Piece piece in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All))
            {
                if (piece.boardPieceId != DataKeys.BoardPieceId.SmallCorruption) continue;
                if (piece == boardQuery.piece) continue;
                if (!boardQuery.IsVisible(piece.gridPos)) continue;
                pieces.Add(piece);
            }

            int shortestDistance = int.MaxValue;
            Piece closestPiece = null;
            for (int i = 0; i < pieces.Count; i++)
            {
                Piece piece = pieces[i];
                TileRect tileRect = piece.gridPos;
                int distance = boardQuery.GetWalkDistance(tileRect);
                // The strict comparison keeps the first piece found among equal distances; pieces
                // hidden in fog of war are skipped.
                if (distance >= shortestDistance || !boardModel.IsVisibleInFogOfWar(tileRect)) continue;
                shortestDistance = distance;
                closestPiece = piece;
            }
            
            if (closestPiece == null) return;

            IntPoint2D moveTo = IntPoint2D.Invalid;
            int moveRange = boardQuery.piece.GetMoveRange();
            // A reachable adjacent tile is stored in moveTo, while one beyond moveRange is left
            // out.
            boardQuery.validMoves.FindAdjacentMoves(closestPiece.gridPos.min, (tile, move) =>
            {
                if (move.distance > moveRange) return true;
                moveTo = tile;
                return false;
            });

            // Invalid means no adjacent tile within move range was found, so nothing is planned.
            if (moveTo == IntPoint2D.Invalid) return;

            var moveResult= MoveTowardsTile(boardQuery, boardQuery.piece.gridPos, new TileRect(moveTo), moveRange, out TileRect moveToTile, boardModel);
            // Only Invalid aborts; a Partial result still goes on to the strengthen event.
            if (moveResult == MoveResult.Invalid)
            {
                return;
            }
            events.Add(SerializableEvent.StrengthenNode(boardQuery.piece.networkID, closestPiece.gridPos.min, moveTo));
            CurrentScore = 8f;
        }
    }
}
