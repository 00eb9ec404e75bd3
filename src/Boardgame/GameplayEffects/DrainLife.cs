/*
 * Builds the drain-life sequence for the ability. Each eligible defender, up to maxTargets, gets a
 * pooled particle that arcs from it to the attacker plus its own damage node, and all of these run
 * in parallel. A wait of the particle duration follows, then one heal node heals the attacker by
 * the total heal amount. That total is counted while the sequence is built and is clamped to
 * maxHealAmount or maxCritHealAmount only when the heal node runs.
 */
using System;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.PrefabRegistries;
using Boardgame.Sequence;
using DataKeys;
using Fidelity.Localization;
using Fidelity.Singleton;
using Fidelity.UnityMisc;
using Prototyping;
using UnityEngine;
using Utils;

namespace Boardgame.GameplayEffects
{
	public class DrainLife : GameplaySequence
	{
		[SerializeField]
		private GameObject leechParticleSystem;

		/// <summary>
		/// Heal cap for a normal hit. Each drained target adds 1, so with the default of 3 a fourth
		/// target adds nothing.
		/// </summary>
		[SerializeField]
		private int maxHealAmount = 3;

		/// <summary>
		/// Heal cap for a critical hit, where each target adds 2. Five targets give 10, which is
		/// clamped to the default of 8.
		/// </summary>
		[SerializeField]
		private int maxCritHealAmount = 8;

		[SerializeField]
		private int maxTargets = 5;

		[SerializeField]
		private VFXId vfxId;

		private const string healLocalizationKey = "Ui/pieceUi/notification/healed";

		internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
		{
			IRnd rnd = abilityContext.Random;
			float particleDuration = 2f;
			Transform parent = Find.ChildTransformByName(this, "/LevelAssets");
			SequentialSequence sequentialSequence = new SequentialSequence();
			ParallelSequence parallelSequence = new ParallelSequence();
			Target[] defenders = abilityContext.defenders;
			// The defenders are shuffled with the ability's random source before the cap is
			// applied, so the shuffle decides which defenders are drained when there are more than
			// maxTargets.
			rnd.DeterministicShuffle(ref defenders);
			int healAmount = 0;
			int targetNumber = 0;
			foreach (Target target in defenders)
			{
				if (targetNumber >= maxTargets)
				{
					break;
				}
				// Petrified or downed targets are skipped before targetNumber is incremented, so
				// they do not use up a maxTargets slot.
				if (target.HasEffectState(EffectStateType.Petrified) || target.HasEffectState(EffectStateType.Downed))
				{
					continue;
				}
				SequentialSequence drainSequence = new SequentialSequence();
				LambdaSequenceNode flightNode = new LambdaSequenceNode(delegate
				{
					PooledGameObject pooledGameObject = StartupSingleInstanceBehaviour<GameObjectPool>.Instance.AquireGameObject(VFXRegistry.Instance.GetVFX(vfxId).gameObject, parent);
					// The pooled object goes back to the pool 5 seconds after launch (2 s flight
					// plus 3 s), so it stays out for 3 s after the flight ends.
					StartupSingleInstanceBehaviour<GameObjectPool>.Instance.ReleaseAfterTime(pooledGameObject, particleDuration + 3f);
					Vector3 particleOffset = new Vector3(0f, 0.5f, 0f);
					Vector3 start = target.gameObject.transform.position + particleOffset;
					Vector3 attackerPosition = abilityContext.attacker.piece.GameObject.transform.position + particleOffset;
					Vector3 xzDelta = attackerPosition - start;
					pooledGameObject.gameObject.transform.position = start;
					Find.ComponentOnGameObject<ParticleSystem>(this, pooledGameObject.gameObject).Play();
					LeanTween.value(base.gameObject, 0f, 1f, particleDuration).setOnStart(delegate
					{
					}).setOnUpdate(delegate(float r)
					{
						Vector3 particlePosition = start + xzDelta * r;
						// Adds a sine arc on top of the straight path. The height offset is 0 at r
						// = 0 and r = 1 and peaks at 4 units at r = 0.5, so the particle starts at
						// the target's offset point and ends at the attacker's.
						particlePosition.y += Mathf.Sin((float)Math.PI * r) * 4f;
						pooledGameObject.gameObject.transform.position = particlePosition;
					});
				});
				drainSequence.AddSequence(flightNode);
				if (abilityContext.damage.IsCritical)
				{
					healAmount += 2;
				}
				else
				{
					healAmount++;
				}
				// Each target gets a new Damage that carries the ability's amount and no tags.
				Damage damage = new Damage(abilityContext.damage.Amount, new DamageTag[0]);
				targetNumber++;
				// On a critical failure the damage becomes a zero-damage clone and the running
				// heal total is reset. This runs after the increment on every pass, so the total
				// ends at 0 and no heal or notification appears.
				if (abilityContext.damage.IsCritFail)
				{
					damage = abilityContext.damage.CloneWithNewDamage(0, 0);
					healAmount = 0;
				}
				LambdaSequenceNode damageNode = new LambdaSequenceNode(delegate
				{
					Damage.DealDamage(target, damage, target.piecePosition, abilityContext.attacker, gameContext.pieceAndTurnController, gameContext.boardModel, gameContext.overkillController);
				});
				drainSequence.AddSequence(damageNode);
				parallelSequence.AddSequence(drainSequence);
			}
			sequentialSequence.AddSequence(parallelSequence);
			sequentialSequence.AddSequence(new WaitSequenceNode(particleDuration));
			LambdaSequenceNode healNode = new LambdaSequenceNode(delegate
			{
				// The clamp reads the total captured by the closure when the node runs. For
				// example, three non-critical targets give 3, which equals maxHealAmount and is
				// kept.
				if (abilityContext.damage.IsCritical)
				{
					if (healAmount > maxCritHealAmount)
					{
						healAmount = maxCritHealAmount;
					}
				}
				else if (healAmount > maxHealAmount)
				{
					healAmount = maxHealAmount;
				}
				if (healAmount > 0)
				{
					// The notification shows the amount Heal returns, which can differ from the
					// amount requested.
					int healedAmount = abilityContext.attacker.piece.effectSink.Heal(healAmount);
					string message = GetLocalizedHealText($"{healedAmount}");
					Notification.ShowHeal(abilityContext.attacker.piece, abilityContext.attacker.piece.GameObject, message);
				}
			});
			sequentialSequence.AddSequence(healNode);
			return sequentialSequence;
		}

		private string GetLocalizedHealText(string healedText)
		{
			// The localized format is filled through string.Format with the healed amount as
			// argument 0. If the key is missing, an error is logged and a fixed fallback text is
			// returned.
			if (Singleton<Locale>.Instance.TryGetString(healLocalizationKey, out var healTextFormat))
			{
				return string.Format(healTextFormat, healedText);
			}
			RG.LogError("Localization missing for Ui/pieceUi/notification/healed");
			return "Localization missing";
		}
	}
}
