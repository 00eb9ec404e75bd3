/*
 * Heals the piece with its configured ability, EnemyHeal by default. This happens only when a
 * player can see it (ignoring darkness), the ability is usable, health is below 40 percent, and it
 * has a health potion; each heal uses one potion.
 */
using Boardgame.SerializableEvents;

namespace Boardgame.BoardEntities.AI
{
    public class HealBehaviour : Behaviour
    {
        private float healThreshold = 0.4f;
        private DataKeys.AbilityKey healAbility = DataKeys.AbilityKey.EnemyHeal;

        /// <summary>
        /// Returns this so setup code can chain it.
        /// </summary>
        public HealBehaviour SetHealAbility(DataKeys.AbilityKey healAbility)
        {
            this.healAbility = healAbility;
            return this;
        }

        public override void PlanNextAction(Board.BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            if (!boardQuery.IsVisibleInFowIgnoreDarkness())
            {
                Logger.Log("Abort, no players can see me");
                return;
            }

            if (!CanUseAbility(boardQuery.piece, healAbility))
            {
                return;
            }

            if (ShouldHeal(boardQuery.piece))
            {
                int hasPotion = boardQuery.piece.GetStat(Stats.Type.HealthPotion);
                if (hasPotion > 0)
                {
                    // The potion is taken away while planning, before the queued ability event is
                    // processed.
                    boardQuery.piece.SetStatAbsoluteValue(Stats.Type.HealthPotion, hasPotion - 1);
                    events.Add(SerializableEvent.CreateUseAbility(boardQuery.piece.networkID, healAbility, boardQuery.piece.gridPos.min, boardQuery.piece.gridPos.min));
                    CurrentScore = BehaviourScores.Heal;
                }
            }
        }

        private bool ShouldHeal(Piece piece)
        {
            float health = piece.GetStat(Stats.Type.Health);
            float healthMax = piece.GetStatMax(Stats.Type.Health);
            // The comparison is strict, so 4 of 10 health (0.4) does not heal.
            return health / healthMax < healThreshold;
        }
    }
}
