/*
 * Defines two effects, one for charge and one for smash, that each build the same telegraph
 * sequence from the ability context. Only the telegraphSettings assigned to each instance set them
 * apart, so any difference in what players see comes from those settings.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.GameplayEffects.Sequences;
using Boardgame.Sequence;

namespace Boardgame.GameplayEffects {
    /// <summary>
    /// Telegraphs the boss hand charge ability.
    /// </summary>
    public class EnemyTelegraphBossHandCharge: GameplaySequence {
        /// <summary>
        /// Settings for the charge telegraph, passed unchanged to the sequence.
        /// </summary>
        public EnemyTelegraphBossHandAbilitySequence.TelegraphSettings telegraphSettings;
        
        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            // The whole ability context goes to the sequence, so it reads the attacker and target
            // itself.
            return new EnemyTelegraphBossHandAbilitySequence(gameContext, abilityContext, telegraphSettings);
        }
    }
    
    /// <summary>
    /// Telegraphs the boss hand smash ability.
    /// </summary>
    public class EnemyTelegraphBossHandSmash: GameplaySequence {
        /// <summary>
        /// Settings for the smash telegraph, set apart from the charge settings.
        /// </summary>
        public EnemyTelegraphBossHandAbilitySequence.TelegraphSettings telegraphSettings;
        
        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            return new EnemyTelegraphBossHandAbilitySequence(gameContext, abilityContext, telegraphSettings);
        }
    }
}
