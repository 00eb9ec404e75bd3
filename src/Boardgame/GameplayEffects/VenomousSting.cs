/*
 * Builds one instant step that may poison the defenders. A single roll against the VenomousSting
 * ability's probability decides for all of them at once. On success, the configured effect state
 * is enabled on each defender that doesn't already have it.
 */
using UnityEngine;
using Boardgame.BoardEntities.Abilities;
using Utils;
using Boardgame.Sequence;
using DataKeys;
using Boardgame.BoardEntities;



namespace Boardgame.GameplayEffects
{
	public class VenomousSting : GameplaySequence
	{
		[SerializeField] private DataKeys.EffectStateType effect;
		[SerializeField][Range(0, 1)] private float probability;

		private const string LOG_CAT = "VenomousSting";	//Logger category


		internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
		{
			return new LambdaSequenceNode(() =>
			{
				var defenders = abilityContext.defenders;
				var venomousSting = AbilityFactory.GetAbility(AbilityKey.VenomousSting);
				// One roll covers every defender, so they either all get the effect or none do.
				var roll = abilityContext.Random.Value;
				if(roll < venomousSting.probability)
                {
					for (int i = 0, n = defenders.Length; i < n; i++)
					{
						// The existing state is left alone, so a repeated sting doesn't re-enable
						// the effect.
						var alreadyAppliedVenomousSting = defenders[i].piece.effectSink.HasEffectState(effect);

						if (alreadyAppliedVenomousSting == false)
						{
							defenders[i].piece.EnableEffectState(effect);
						}
					}

				}
				
			});
		}
	}
}
