/*
 * Builds the enemy raise-hands effect as a sequence node, passing the ability's seed, target tile
 * and attacker team plus the shared team and target filters from Ability into the raise-or-lower
 * sequence.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.Sequence;

namespace Boardgame.GameplayEffects {
    /// <summary>
    /// Raise our boss hands.
    /// </summary>
    public class EnemyRaiseBossHands: GameplaySequence {
        /// <summary>
        /// Configures the shared raise-or-lower sequence for this effect.
        /// </summary>
        public Sequences.RaiseOrLowerHandsSettings settings;
        
        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            return new Sequences.EnemyRaiseOrLowerHandsSequence(gameContext, settings, abilityContext.randomSeed,
                abilityContext.targetTile, abilityContext.attacker.piece.Team, Ability.validAbilityTeams, Ability.validAbilityTargets, Ability.invalidAbilityTargets);
        }
    }
}
