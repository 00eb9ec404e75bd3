/*
 * Makes an awake piece run out of the players' sight and, after several consecutive unseen turns,
 * burrow into a sand pile. A counter on the instance tracks unseen turns and resets whenever a
 * player can see the piece's tile. After burrowing it is set to -1, and from then on this instance
 * does nothing.
 */
using Boardgame.Board;
using Boardgame.Data;
using Boardgame.SerializableEvents;

namespace Boardgame.BoardEntities.AI
{
    public class FleeToFowAndBurrowBehaviour : Behaviour
    {
        private float HealthToFleeThreshold = 0.25f;

        private IntPoint2D cachedFleeFOWTarget = IntPoint2D.Invalid;
        private bool hasCachedFleeFOWTarget;

        private int turnsBeforeBurrow = 3;
        /// <summary>
        /// Counts turns in a row spent on an unseen tile; with a threshold of 3, the third
        /// consecutive unseen turn queues the burrow.
        /// </summary>
        private int turnsInFOW = 0;

        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            if (!boardQuery.pieceMemory.isAwake)
            {
                Logger.Log("Abort, I am sleeping");
                return;
            }

            if(this.turnsInFOW == -1)
            {
                return;
            }

            // The score is set on every awake turn before burrowing, even on turns where only the
            // counter advances.
            this.CurrentScore = BehaviourScores.FleeToFOWAndBurrow;
            
            Piece piece = boardQuery.piece;

            if (!pieceAndTurnController.CanAnyPlayerSeeTile(piece.gridPos.min))
            {
                this.turnsInFOW++;

                if(this.turnsInFOW >= this.turnsBeforeBurrow)
                {
                    this.turnsInFOW = -1;

                    events.Add(SerializableEvent.CreateBurrow(
                        boardQuery.piece.networkID, boardQuery.piece.gridPos.min, boardQuery.piece.gridPos.min, -1, DataKeys.BoardPieceId.ScarabSandPile));
                }
            }
            else
            {
                this.turnsInFOW = 0;

                int moveRange = piece.GetMoveRange();


                bool couldFind = boardQuery.FindFleeToFOWTile(out IntPoint2D targetPos);

                if (couldFind)
                {
                    Logger.LogIntPoint("Got loot and running away", targetPos);
                    this.MoveTowardsTile(boardQuery, boardQuery.piece.gridPos, piece.gridPos.GetMoveTo(targetPos), moveRange, out TileRect moveTo, boardModel);
                }
                else
                {
                    Logger.Log("Could not find valid tile to flee to, staying still");
                }
            }
        }
    }
}
