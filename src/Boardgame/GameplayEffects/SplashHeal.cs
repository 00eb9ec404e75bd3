/*
 * Heals some of the ability's defenders. After a 2.5-second wait it runs one Heal.HealSequence, in
 * order, for each defender whose board piece id is in validHealTargets.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.PrefabRegistries;
using System.Collections.Generic;
using Boardgame.Sequence;
using UnityEngine;

namespace Boardgame.GameplayEffects
{
    public class SplashHeal : GameplaySequence
    {
        [SerializeField]
        private List<DataKeys.BoardPieceId> validHealTargets;
        internal override ISequenceNode BuildSequence(
            AbilityContext abilityContext,
            GameContext gameContext)
        {
            var seq = new SequentialSequence();
            var defenders = abilityContext.defenders;
            // Both heal amounts are read once at build time from Ability.abilityHeal and shared by
            // every HealSequence. The true argument requests the empowered amount.
            int normalHealingAmount = Ability.abilityHeal.GetHealAmount();
            int empoweredHealingAmount = Ability.abilityHeal.GetHealAmount(true);

            seq.AddSequence(new WaitSequenceNode(2.5f)); // Wait for the loop animation
            for (int i = 0; i < defenders.Length; i++)
            {
                // Defenders whose ids are not in the inspector list are skipped, and an empty list
                // leaves only the wait.
                if(validHealTargets.Contains(defenders[i].piece.boardPieceId))
                    seq.AddSequence(new Heal.HealSequence(
                        defenders[i].piece,
                        normalHealingAmount,
                        gameContext.pieceAndTurnController,
                        abilityContext,
                        Ability,
                        empoweredHealingAmount));
            }
            return seq;
        }
    }
}
