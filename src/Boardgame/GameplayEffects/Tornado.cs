/*
 * Builds a tornado spell as a fixed chain of stages. It sets up the SpellSequence component on the
 * same object, then plays its init, buildup, projectile and hit stages one after another, and ends
 * with a configurable pause.
 */
using Boardgame.BoardEntities.Abilities;
using Boardgame.Sequence;
using DataKeys;
using UnityEngine;

namespace Boardgame.GameplayEffects
{
	internal class Tornado : AbilitySequenceBuilder
	{
		[SerializeField] private float extraDelayAtEnd;

		internal override ISequenceNode BuildSequence( AbilityContext abilityContext ,GameContext gameContext) {
			var config = GetComponent<SpellSequence>();
			config.Setup( abilityContext, gameContext );
			var sequence = new SequentialSequence();
			sequence.AddSequence( config.GetInitSequence( abilityContext ) );
			sequence.AddSequence( config.GetBuildupSequence( abilityContext ) );
			sequence.AddSequence( config.GetProjectileSequence( abilityContext ) );
			sequence.AddSequence( config.GetHitSequence( gameContext, abilityContext ) );

			// The pause comes after the hit stage, so anything waiting on this sequence starts
			// extraDelayAtEnd seconds later.
			sequence.AddSequence( new WaitSequenceNode( extraDelayAtEnd ) );
			return sequence;
		}
	}
}
