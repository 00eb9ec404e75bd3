/*
 * Lowers the boss hands by running two things together: a state switch on the attacking piece that
 * sets the ElvenKingDirectHandsTrigger flag, and the shared raise-or-lower hands sequence, fed
 * with the ability's target tile, team and target filters.
 */
using Boardgame.BoardEntities;
using Boardgame.GameplayEffects.Sequences;
using Boardgame.Sequence;

namespace Boardgame.GameplayEffects
{
    public class EnemyLowerBossHands : GameplaySequence
    {
        public RaiseOrLowerHandsSettings settings;

        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            // Both children start at once, so the trigger flag is set just as the hand sequence
            // begins.
            ParallelSequence parallelSequence = new ParallelSequence();
            parallelSequence.AddSequence(new LambdaSequenceNode(()=> {
                ElvenKingSwitchStateHelper.SwitchState(abilityContext.attacker.piece,
                    new ElvenKingSwitchStateData(BoardPiece.PieceVisualStateFlag.ElvenKingDirectHandsTrigger));
            }));
            parallelSequence.AddSequence(new EnemyRaiseOrLowerHandsSequence(
                gameContext, settings, abilityContext.randomSeed, 
                abilityContext.targetTile, abilityContext.attacker.piece.Team, 
                Ability.validAbilityTeams, Ability.validAbilityTargets, Ability.invalidAbilityTargets));
            
            return parallelSequence;
        }
    }
}
