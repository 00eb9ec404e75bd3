/*
 * Builds a sequential sequence for the caster in three optional steps. First, leech particles fly
 * from every defender to the attacker in parallel. Second, a VFX plays on the attacker. Third, the
 * attacker gains MarkOfVerga stacks. A VFX step is added only when its VFX is not None, and the
 * stacks step only when there are defenders.
 */
namespace Boardgame.GameplayEffects
{
	using BoardEntities;
	using BoardEntities.Abilities;
	using Boardgame.BoardgameActions;
	using Boardgame.Data;
	using Boardgame.PrefabRegistries;
	using DataKeys;
	using Prototyping;
	using Sequence;
	using UnityEngine;
	using global::Utils;

	public class MarkOfVerga : GameplaySequence
	{
		public VFXId leechParticle;
		public VFXId selfVfx;
		/// <summary>
		/// Optional cap on stacks; without a value no cap is applied.
		/// </summary>
		public RGNullable<int> maxStacks;
		public float vfxReleaseDelaySeconds = 2f;
		public float particleDuration = 1f;
		public float particleArcHeight = 4f;

		internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
		{
			var seq = new SequentialSequence();

			if (leechParticle != VFXId.None)
				seq.AddSequence(LeechParticles(abilityContext));

			if (selfVfx != VFXId.None)
			{
				seq.AddSequence(new LambdaSequenceNode(() =>
				{
					selfVfx.Play(abilityContext.attacker.piece.GameObject.transform);
				}));
			}

			if (abilityContext.defenders.Length > 0)
			{
				seq.AddSequence(new LambdaSequenceNode(() =>
				{
					var attacker = abilityContext.attacker.piece;
					// Two stacks per defender are added to the turns already left; for example, 3
					// defenders with 1 turn left give 7, cut to 5 if maxStacks is 5.
					int stacks = ((abilityContext.defenders.Length * 2) + attacker.effectSink.GetEffectStateDurationTurnsLeft(EffectStateType.MarkOfVerga));
					if (maxStacks.HasValue)
						stacks = Mathf.Min(stacks, maxStacks.Value);
					attacker.EnableEffectState(EffectStateType.MarkOfVerga, stacks);
				}));
			}

			return seq;
		}

		private ISequenceNode LeechParticles(AbilityContext abilityContext)
		{
			var parallelSequence = new ParallelSequence();

			foreach (var defender in abilityContext.defenders)
			{
				// The lazy node runs its body when reached, so each particle is acquired at play
				// time and its tween and release are appended to that node's own sequence.
				parallelSequence.AddSequence(new LazySequenceNode((seq) =>
				{
					PooledGameObject particle = GameplaySequence.AquireAndPlayParticleSystem(VFXRegistry.Instance.GetVFX(leechParticle), null);
					particle.gameObject.transform.position = defender.pieceAssets.midTransform.position;

					seq.AddSequence(
						new TweenSequenceNode(
							LeanTween.value(particle.gameObject,
								(t) =>
								{
									// Endpoints are read every frame, so the arc follows pieces
									// that move during the flight; the lift peaks at
									// particleArcHeight when t is 0.5.
									var start = defender.pieceAssets.midTransform.position;
									var end = abilityContext.attacker.pieceAssets.midTransform.position;
									var targetPos = Vector3.Lerp(start, end, t);

									targetPos.y += (Mathf.Sin(Mathf.PI * t) * particleArcHeight);
									particle.gameObject.transform.position = targetPos;
								},
								0f, 1f, particleDuration)
						)
					);

					seq.AddSequence(new LambdaSequenceNode(() =>
					{
						GameObjectPool.Instance.ReleaseAfterTime(particle, vfxReleaseDelaySeconds);
					}));
				}));
			}

			return parallelSequence;
		}
	}
}
