/*
 * Fires a named animator trigger on the attacking piece after the configured delay, which is
 * passed to LambdaSequenceNode. The piece is looked up when the node runs, and nothing happens if
 * it is null.
 */
using Boardgame.GameplayEffects;
using Boardgame.Sequence;
using DataKeys;
using Prototyping;

namespace Boardgame.BoardEntities.Effects
{
    public class TriggerAnimation : GameplayEffects.GameplaySequence
    {
        public float delay;
        public string animationTrigger;
        
        internal override ISequenceNode BuildSequence(GameplayEffects.AbilityContext abilityContext, GameContext gameContext)
        {
            return new LambdaSequenceNode(delay, () =>
            {
                TriggerPieceAnimation(abilityContext);
            });
        }

        private void TriggerPieceAnimation(AbilityContext abilityContext)
        {
            // The animation targets the attacker, not any piece in the area of effect.
            var target = abilityContext.attacker;
            if (target.piece == null)
                return;
            
            RG.Log($"TriggerPieceAnimation on piece {target.piece} with trigger '{this.animationTrigger}'");

            target.piece.TriggerPieceAnimation(this.animationTrigger);
        }
    }
}
