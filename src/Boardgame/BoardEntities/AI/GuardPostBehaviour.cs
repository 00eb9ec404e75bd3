/*
 * Keeps a piece tied to a guard post. On first use, the piece's current tile is stored as the post
 * with radius 0. Each plan made while outside the post raises a counter, and a plan made inside
 * resets it. Once the counter reaches its limit, the piece walks back toward the post tile.
 */
using Boardgame.BoardPiece;
using Boardgame.Data;

namespace Boardgame.BoardEntities.AI
{
    public class GuardPostBehaviour : Behaviour
    {
        public bool IsInsideGuardPost(Board.BoardQuery boardQuery)
        {
            IntPoint2D guardPostTile = boardQuery.pieceMemory.GuardPostTile;
            if (guardPostTile == IntPoint2D.Invalid)
            {
                // With no post tile, the piece counts as inside and never walks back.
                return true;
            }

            int guradRadius = boardQuery.pieceMemory.guardPostRadius;
            TileRect pieceRect = boardQuery.piece.gridPos;
            // The post area is a square with side 2r+1 centred on the tile. For example, radius 2
            // at (5,5) starts at (3,3) with size 5. The piece counts as inside only when
            // DistanceTo gives a negative value.
            TileRect guardPostRect = new TileRect(guardPostTile.x - guradRadius, guardPostTile.y - guradRadius, guradRadius * 2 + 1);
            return guardPostRect.DistanceTo(pieceRect) < 0;
        }

        /// <summary>
        /// With 2, the first plan made outside only counts, and the second one triggers the walk
        /// back.
        /// </summary>
        private const int NUMBER_OF_ACTIONS_OUTSIDE_GUARDPOST = 2;
        public override void PlanNextAction(Board.BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            if (!boardQuery.pieceMemory.HasGuardPost)
            {
                boardQuery.pieceMemory.SetGuardpost(boardQuery.piece.gridPos.min, 0);
            }

            if (IsInsideGuardPost(boardQuery))
            {
                boardQuery.pieceMemory.ClearGuardpostCounter();
                return;
            }

            boardQuery.pieceMemory.IncreaseGuardpostCounter();
            if (boardQuery.pieceMemory.GuardPostCounter >= NUMBER_OF_ACTIONS_OUTSIDE_GUARDPOST)
            {
                MoveTowardsTile(boardQuery, boardQuery.piece.gridPos, new TileRect(boardQuery.pieceMemory.GuardPostTile), boardQuery.piece.GetMoveRange(), out TileRect _, boardModel);
                CurrentScore = BehaviourScores.GoBackToGuardPost;
            }
        }
    }
}
