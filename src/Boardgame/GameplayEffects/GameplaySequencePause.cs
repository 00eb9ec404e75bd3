/*
 * Adds a step that only waits: BuildSequence ignores both contexts and returns a wait node that
 * lasts the configured duration.
 */
using Boardgame.Data;
using Boardgame.Sequence;
using UnityEngine;

namespace Boardgame.GameplayEffects
{
    public class GameplaySequencePause : GameplaySequence
    {
        [Header("This gameplay sequence will ensure that this ability will hold at least this long before going to the next boardgame action")]
        public float duration = 1.0f;
        private float waitTime = -1;

        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            return new WaitSequenceNode(duration);
        }
    }
}
