/*
 * Mirror of the visible heal: EnemyHumanHeal is used only while no player sees the piece in fog of
 * war. It also needs the ability to be usable, health at or below 25 percent, and a potion, which
 * is used up. It scores 15.
 */
using Boardgame.SerializableEvents;

namespace Boardgame.BoardEntities.AI
{
    public class HealFromFOWBehaviour : Behaviour
    {
        private float healThreshold = 0.25f;

        public override void PlanNextAction(Board.BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            // This check uses IsVisibleInFow, not the variant that ignores darkness.
            if (boardQuery.IsVisibleInFow())
            {
                Logger.Log("Players see me, aborting heal");
                return;
            }

            if (!CanUseAbility(boardQuery.piece, DataKeys.AbilityKey.EnemyHumanHeal))
            {
                return;
            }

            if (ShouldHeal(boardQuery.piece))
            {
                int hasPotion = boardQuery.piece.GetStat(Stats.Type.HealthPotion);
                if (hasPotion > 0)
                {
                    boardQuery.piece.SetStatAbsoluteValue(Stats.Type.HealthPotion, hasPotion - 1);
                    events.Add(SerializableEvent.CreateUseAbility(boardQuery.piece.networkID, DataKeys.AbilityKey.EnemyHumanHeal, boardQuery.piece.gridPos.min, boardQuery.piece.gridPos.min));
                    CurrentScore = 15;
                }
            }
        }

        private bool ShouldHeal(Piece piece)
        {
            float health = piece.GetStat(Stats.Type.Health);
            float healthMax = piece.GetStatMax(Stats.Type.Health);
            // The comparison is inclusive, so 5 of 20 health (0.25) heals.
            return health / healthMax <= healThreshold;
        }
    }
}
