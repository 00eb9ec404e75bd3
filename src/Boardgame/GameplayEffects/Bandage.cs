/*
 * Clears statuses from each defender in parallel. The statuses to clear come from the Bandage
 * ability's disableStatusesOnTarget and are looked up when each node runs, not when the sequence
 * is built.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using DataKeys;
using Photon.Pun;
using Boardgame.Board;
using Boardgame.Data;
using Boardgame.Sequence;

namespace Boardgame.GameplayEffects
{
	public class Bandage : GameplaySequence
	{
		#region Methods
		internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
		{
			ParallelSequence parallelSequence = new ParallelSequence();
			
			foreach (var target in abilityContext.defenders)
			{
				parallelSequence.AddSequence(new LambdaSequenceNode(() => 
				{
					foreach (var effect in AbilityFactory.GetAbility(DataKeys.AbilityKey.Bandage).disableStatusesOnTarget)
					{
						target.DisableEffectState(effect);
					}
				}));
			}
			return parallelSequence;
		}
		#endregion
	}
}
