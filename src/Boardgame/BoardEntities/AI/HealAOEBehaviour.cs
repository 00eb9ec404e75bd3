/*
 * Queues HealingLight on the piece's own tile with score 15, once the ability is usable and health
 * is at or below 40 percent of its maximum. This needs no potion and has no visibility check.
 */
using Boardgame.SerializableEvents;

namespace Boardgame.BoardEntities.AI
{
    public class HealAOEBehaviour : Behaviour
    {
        private float healThreshold = 0.4f;

        public override void PlanNextAction(Board.BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            if (!CanUseAbility(boardQuery.piece, DataKeys.AbilityKey.HealingLight))
            {
                return;
            }

            if (ShouldHeal(boardQuery.piece))
            {
                events.Add(SerializableEvent.CreateUseAbility(boardQuery.piece.networkID, DataKeys.AbilityKey.HealingLight, boardQuery.piece.gridPos.min, boardQuery.piece.gridPos.min));
                CurrentScore = 15;
            }
        }

        private bool ShouldHeal(Piece piece)
        {
            float health = piece.GetStat(Stats.Type.Health);
            float healthMax = piece.GetStatMax(Stats.Type.Health);
            // The comparison is inclusive, so 4 of 10 health (0.4) heals.
            return health / healthMax <= healThreshold;
        }
    }
}
