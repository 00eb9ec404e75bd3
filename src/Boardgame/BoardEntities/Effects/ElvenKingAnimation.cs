/*
 * Plays a 2.5-second visual state change on the attacking piece. After 0.5 s it switches to a
 * state that combines the first configured flag with the piece's current visual state data, then
 * waits 2 s.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.BoardPiece;
using Boardgame.GameplayEffects;
using Boardgame.Sequence;
using DataKeys;
using UnityEngine;
using Boardgame.Board;
using Boardgame.Data;

namespace Boardgame.BoardEntities.Effects
{
    public class ElvenKingAnimation : GameplayEffects.GameplaySequence
    {
        public PieceVisualStateFlag[] newVisualStateFlags;
        public bool applyVisualStateOnlyOnThrone;
        internal override ISequenceNode BuildSequence(GameplayEffects.AbilityContext abilityContext, GameContext gameContext)
        {
            SequentialSequence sequence = new SequentialSequence();
            
            sequence.AddSequence(AnimSequence(abilityContext));

            return sequence;
        }
        
        private SequentialSequence AnimSequence(GameplayEffects.AbilityContext abilityContext)
        {
            SequentialSequence sequence = new SequentialSequence();

            sequence.AddSequence(new WaitSequenceNode(0.5f));


            sequence.AddSequence(new LambdaSequenceNode(() =>
            {
                // Checked when the node runs. With applyVisualStateOnlyOnThrone set, a piece
                // lacking TownBossThrone skips the switch, but the surrounding waits still play,
                // so the timing stays the same.
                if (!abilityContext.attacker.piece.HasEffectState(EffectStateType.TownBossThrone) && applyVisualStateOnlyOnThrone)
                {
                    return;
                }

                // Only newVisualStateFlags[0] is read, so the array needs at least one entry.
                var data = new ElvenKingSwitchStateData(ElvenKingSwitchStateHelper.GetCompoundVisualStateFlag(newVisualStateFlags[0], abilityContext.attacker.piece.PieceVisualState.data));
                ElvenKingSwitchStateHelper.SwitchState(abilityContext.attacker.piece, data);
            }));
                
            sequence.AddSequence(new WaitSequenceNode(2));

            return sequence;
        }
    }
}
