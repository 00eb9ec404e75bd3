/*
 * Moves a panicking piece, within its normal move range, to a tile the board query picks for
 * fleeing from the player pieces.
 */
using Boardgame.Board;
using Boardgame.Data;
using Boardgame.SerializableEvents;

namespace Boardgame.BoardEntities.AI
{
    public class FleeBehaviour : Behaviour
    {
        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            // Without the Panic effect the behaviour does nothing and leaves the score unchanged.
            if (!boardQuery.piece.HasEffectState(DataKeys.EffectStateType.Panic))
            {
                Logger.Log("I am not fleeing");
                return;
            }

            Piece piece = boardQuery.piece;

            int moveRange = piece.GetMoveRange();

            bool couldFind = boardQuery.FindFleeFromPiecesTile(moveRange, boardQuery.piece.Team, out IntPoint2D targetPos, pieceAndTurnController.GetPlayerPieces());

            Logger.LogIntPoint("Feeling to ", targetPos);

            if (!couldFind)
            {
                Logger.Log("Could not find valid tile to flee to, staying still");
            }
            else
            {
                this.MoveTowardsTile(boardQuery, boardQuery.piece.gridPos, piece.gridPos.GetMoveTo(targetPos), piece.GetMoveRange(), out TileRect moveTo, boardModel);
            }

            // The flee score is set whether or not a tile was found, so a panicking piece that
            // finds no tile still reports it.
            this.CurrentScore = BehaviourScores.Flee;
        }
    }
}
