/*
 * Moves the acting piece toward a rat nest when too few rats are in its sight. VisibleRatCount
 * counts Rat pieces visible from the acting piece. When fewer than two are seen,
 * FindClosestRatsNest picks the nearest RatNest by grid distance and a move toward it is planned.
 * The score is set to BehaviourScores.Swarm only when that move is not reported Invalid. With two
 * or more rats visible, this override plans nothing and leaves the score as it was.
 */
using UnityEngine;
using Boardgame.Data;
using Boardgame.Board.HeatMaps;
using Fidelity.Collections;
using Boardgame.Board;
using Boardgame.SerializableEvents;
using Boardgame.BoardEntities.Abilities;

namespace Boardgame.BoardEntities.AI
{
    public class SwarmBehaviour : PatrolBehaviour
    {
        public int VisibleRatCount(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController)
        {
            int count = 0;
            // The acting piece is not excluded from the search, so it adds to the count too when
            // it has the Rat type and passes the visibility check.
            PieceAndTurnController.PiecesEnumerable epieceIterator = pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All, false);
            foreach (Piece piece in epieceIterator)
            {
                if(piece.HasPieceType(DataKeys.PieceType.Rat))
                {
                    // Is visible from the perspective of this unit, not the local player!
                    if(boardQuery.IsVisible(piece.gridPos))
                    {
                        count += 1;
                    }
                }
            }

            Logger.LogInt("Number of visible rats: ", count);
            return count;
        }

        public Piece FindClosestRatsNest(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController)
        {
            // min_dist starts at int.MaxValue so the first nest with a valid distance replaces it;
            // negative distances are skipped, and ties keep the nest found first.
            int min_dist = int.MaxValue;
            Piece ret_piece = null;
            PieceAndTurnController.PiecesEnumerable epieceIterator = pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All, false);
            foreach (Piece piece in epieceIterator)
            {
                if(piece.HasPieceType(DataKeys.PieceType.RatNest))
                {
                    int dist = piece.gridPos.DistanceTo(boardQuery.piece.gridPos);
                    if(dist >= 0 && dist < min_dist)
                    {
                        min_dist = dist;
                        ret_piece = piece;
                    }
                }
            }

            Logger.LogPiece("Closest ratsNest: ", ret_piece);
            // Null is returned when no nest has a non-negative distance, for example when no
            // RatNest piece exists.
            return ret_piece;
        }

        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            // A count of 0 or 1 visible rats sends the unit toward a nest; a count of 2 or more
            // skips the move.
            const int minRatCount = 2;
            if(VisibleRatCount(boardQuery, pieceAndTurnController) < minRatCount)
            {
                //There should be a closer rats nest
                Piece closest_nest = FindClosestRatsNest(boardQuery, pieceAndTurnController);
                if(closest_nest == null)
                {
                    Logger.Log("No ratsnest, abort swarmBehaviour");
                    return;
                }

                TileRect movedTo;
                // The target rect comes from GetMoveTo applied to the nest's minimum grid corner,
                // and the piece's move range is passed as the movement limit.
                var movementStatus = this.MoveTowardsTile(boardQuery, boardQuery.piece.gridPos, boardQuery.piece.gridPos.GetMoveTo(closest_nest.gridPos.min), boardQuery.piece.GetMoveRange(), out movedTo, boardModel);

                //Evaluating the goodness
                if(movementStatus != MoveResult.Invalid)
                {
                    Logger.LogIntPoint("Needs to move towards target", closest_nest.gridPos.min);
                    // An Invalid movement result leaves the score untouched even though a nest was
                    // found.
                    CurrentScore = BehaviourScores.Swarm;
                }
            }
        }
    }
}
