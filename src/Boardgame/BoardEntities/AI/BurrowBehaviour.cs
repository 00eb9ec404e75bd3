/*
 * Lets an awake piece that players can see plan a burrow followed by end of turn when wounded,
 * with the burrows spaced out by counters kept on the instance.
 */
using Boardgame.Board;
using Boardgame.BoardEntities;
using Boardgame.SerializableEvents;

namespace Boardgame.BoardEntities.AI
{
    internal class BurrowBehaviour : Behaviour
    {
        private int cooldown = 1;
        private int roundsWithBerserk = 1;
        private int currentRound;
        private const float burrowHealthThreshold = 0.75f;
        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            if (!boardQuery.pieceMemory.isAwake)
            {
                Logger.Log("Abort, I am sleeping");
                return;
            }
            
            if (!boardModel.IsVisibleInFogOfWar(boardQuery.piece.gridPos))
            {
                Logger.Log("Abort, no players can see me");
                return;
            }
            
            // Health must be at most 75% of max, so with max 100 a health of 75 qualifies.
            // currentRound lets each round count once. roundsWithBerserk starts at 1 with cooldown
            // 1: the first qualifying round raises it to 2, and the next one burrows and resets
            // it. The piece therefore burrows every second qualifying round.
            if(boardQuery.piece.GetHealth() <= boardQuery.piece.GetMaxHealth() * burrowHealthThreshold &&
                pieceAndTurnController.CurrentRound > currentRound)
            {
                currentRound = pieceAndTurnController.CurrentRound;
                if (roundsWithBerserk > cooldown)
                {
                    roundsWithBerserk = 1;
                    CurrentScore = BehaviourScores.Burrow;
                    // The piece's own tile serves as both burrow positions.
                    events.Add(SerializableEvent.CreateBurrow(boardQuery.piece.networkID, boardQuery.piece.gridPos.min, boardQuery.piece.gridPos.min, -1, DataKeys.BoardPieceId.None));
                    events.Add(new SerializableEventEndTurn());
                    return;
                }
                roundsWithBerserk++;
            }
        }
    }
}
