/*
 * Makes the attacker dive and resurface on the target tile. It runs the init stage, then shrinks
 * the attacker to zero scale while the buildup plays, then the projectile stage. After that it
 * commits the new board position and, in parallel, moves the object and scales it back up, starts
 * the hit stage after hitStateDelay, and plays sound and haptics after appearDuration.
 */
using Boardgame.Sequence;
using UnityEngine;


namespace Boardgame.GameplayEffects
{
	public class WaterDive : AbilitySequenceBuilder
	{
		[Header("WaterDive Settings")]
		[SerializeField] float disappearDuration = .6f;
		[SerializeField] float appearDuration = .6f;
		[SerializeField] float hitStateDelay = .3f;
		[SerializeField] private SoundTriggerCollection onWaterDiveHit;

		internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext) {
			var config = GetComponent<SpellSequence>();
			// Setup runs before any stage getter is called on config.
			config.Setup( abilityContext, gameContext );

			var attacker = abilityContext.attacker;
			var targetTile = abilityContext.targetTile;

			var result = new SequentialSequence();

			var attackerObject = attacker.gameObject;

			result.AddSequence(config.GetInitSequence(abilityContext));

			//Disappear
			var tweenDisappearNode = new TweenSequenceNode(LeanTween.scale(attackerObject,Vector3.zero, disappearDuration));
			result.AddSequence(ParallelSequence.InParallel(tweenDisappearNode, config.GetBuildupSequence(abilityContext)));


			result.AddSequence(config.GetProjectileSequence(abilityContext));

			//Reappear
			var reappear = SequentialSequence.InSequence(
				new LambdaSequenceNode(()=>
				{
					// The object is moved while still at zero scale, so the jump to the target
					// tile isn't visible.
					abilityContext.attacker.gameObject.transform.position = gameContext.boardModel.GetLocalPosForTile( abilityContext.targetTile );
				}),
				new TweenSequenceNode(LeanTween.scale(abilityContext.attacker.gameObject, Vector3.one, appearDuration).setEaseInQuint())
			);

			var reappearSFXLambda = new LambdaSequenceNode(() =>
			{
				// The haptic module is injected just before playing, so the sound collection uses
				// the current game context's module.
				onWaterDiveHit.InjectHapticModule(gameContext.hapticModule);
				onWaterDiveHit.Play( attacker.gameObject.transform, abilityContext.randomSeed );

			});



			// The board position update comes before the reappear group, so the hit stage starts
			// after the piece is already registered on the target tile.
			result.AddSequence(
				SequentialSequence.InSequence(

					new UpdatePiecePositionSequence(abilityContext.attacker.piece.networkID, 
						abilityContext.targetTile,
						abilityContext.randomSeed,
						gameContext),
					ParallelSequence.InParallel(
						reappear,
						WaitSequenceNode.AddDelay(config.GetHitSequence(gameContext, abilityContext), hitStateDelay),
						WaitSequenceNode.AddDelay(reappearSFXLambda, appearDuration))));

			return result;
		}
	}
}
