/*
 * Plays the boss hands' intro by handing off to a timeline component on the attacker, seeded from
 * the ability context, and returns null with a warning when that component is absent.
 */
using Boardgame.Sequence;
using UnityEngine;

namespace Boardgame.GameplayEffects
{
    public class EnemyBossHandsIntro : GameplaySequence
    {
        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            // Looks under the attacker's transform for the timeline component, going by the child
            // name given here.
            var timeline = Fidelity.UnityMisc.Find.ComponentOnChild<IntroSequences.MadElvenKingHandsIntroTimeline>(abilityContext.attacker.piece.GameObject.transform, "MadElvenKingHandsIntroTimeline");
            
            if (timeline == null)
            {
                LogWarn("No MadElvenKingHandsIntroTimeline found on attacker. Make sure that component is added to the piece gameobject.");
                return null;
            }
            
            // Setup gets the seed before CreateSequence is called.
            timeline.Setup(abilityContext.randomSeed);  
            return timeline.CreateSequence();
        }

        private void LogWarn(string msg)
        {
            Debug.LogWarning($"EnemyBossHandsIntro: {msg}");
        }
    }
}
