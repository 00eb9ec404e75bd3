/*
 * Drains health from one defender and gives it to the attacker or, when channelToAllies is set, to
 * the most wounded visible ally in reach. BuildSequence wraps this configuration in a
 * LeechSequence node. Its OnStarted deals the damage at once and schedules the rest on LeanTween
 * timers tied to the config's GameObject. A particle arcs from the defender to the beneficiary,
 * health is set when the flight ends, and IsDone turns true 1.5 seconds later, so the runner waits
 * through the animation.
 */
#nullable enable
using DataKeys;
using Localization;
using System;
using TMPro;
using UnityEngine;
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;
using Boardgame.GameplayEffects.Sequences;
using Prototyping;
using Boardgame.PrefabRegistries;
using Utils;
using System.Linq;
using Boardgame.BoardEntities.Abilities;

namespace Boardgame.GameplayEffects
{
	public class Leech : GameplaySequence
	{
		class LeechSequence : Sequence.SequenceNode
		{
			private Leech config;
			private AbilityContext abilityContext;
			private PieceAndTurnController pieceAndTurnController;
			private bool isDone;

			public LeechSequence(Leech config, AbilityContext abilityContext, PieceAndTurnController pieceAndTurnController)
			{
				this.config = config;
				this.abilityContext = abilityContext;
				this.pieceAndTurnController = pieceAndTurnController;
			}

			protected override void OnStarted()
			{
				// With no defenders there is nothing to drain, so the node finishes immediately.
				if (abilityContext.defenders.Length == 0)
				{
					isDone = true;
					return;
				}

				// - selfcast, skip adding damage to leech
				int defenderIndex = 0;
				// If the first defender is the caster itself, the second defender is drained
				// instead; a lone self-target ends the node with no effect.
				if (abilityContext.defenders[defenderIndex].piece.networkID == abilityContext.attacker.piece.networkID)
				{
					if (abilityContext.defenders.Length > 1)
						defenderIndex++;
					else
					{
						isDone = true;
						return;
					}
				}

				int totalHpDrained = 0;
				// Exactly one defender is damaged, and totalHpDrained is the damage
				// DealAttackDamage reports for it.
				var defender = abilityContext.defenders[defenderIndex];
				var damageDone = DealAttackDamage(defender, abilityContext);
				totalHpDrained += damageDone;

				var beneficiary = FindBeneficiary();

				int newHealth = beneficiary.piece.GetHealth() + totalHpDrained;
				float delay = 1f;
				// A positive result runs the particle flight and pushes everything back to 2
				// seconds; otherwise only the 1 second wait is used.
				if (newHealth > 0)
				{
					delay = 2f;
					var defenederForwardVector = new Vector3(0f, 0.5f, 0f);
					var start = defender.gameObject.transform.position + defenederForwardVector;
					var end = beneficiary.gameObject.transform.position + defenederForwardVector;
					var delta = end - start;

					Transform levelAssets = Fidelity.UnityMisc.Find.ChildTransformByName(config, path: "/LevelAssets");
					PooledGameObject particle = GameObjectPool.Instance.AquireGameObject(
						VFXRegistry.Instance.GetVFX(config.vfxId).gameObject, levelAssets, "");
					// The particle is released 3 seconds after the flight ends, which is 5 seconds
					// after start when delay is 2.
					GameObjectPool.Instance.ReleaseAfterTime(particle, delay + 3f);
					particle.gameObject.transform.position = start;
					Fidelity.UnityMisc.Find.ComponentOnGameObject<ParticleSystem>(this, particle.gameObject).Play();

					LeanTween.value(config.gameObject, from: 0f, to: 1f, time: delay)
						.setOnStart(() =>
						{
							// When an ally benefits, the caster shows the golden leeched text as
							// the flight starts; a self-heal shows that text at the end instead.
							if (abilityContext.attacker.piece != beneficiary.piece)
							{
								string text = MotherbrainLocalization.GetLeechedText(totalHpDrained);
								Notification.ShowGoldenText(abilityContext.attacker.piece, abilityContext.attacker.gameObject, text);
							}
						})
						.setOnUpdate((float t) =>
						{
							var newPos = start + delta * t;
							// The linear path is lifted by a sine arc: 0 at both ends and 4 units
							// at t = 0.5.
							newPos.y += Mathf.Sin(Mathf.PI * t) * 4f;
							particle.gameObject.transform.position = newPos;
						})
					;
				}

				LeanTween.delayedCall(config.gameObject, delay, () =>
				{
					beneficiary.piece.SetStatAbsoluteValue(Stats.Type.Health, newHealth);
					if (abilityContext.attacker.piece == beneficiary.piece)
					{
						string text = MotherbrainLocalization.GetLeechedText(totalHpDrained);
						Notification.ShowHeal(beneficiary.piece, beneficiary.gameObject, text);
					}
					else
						Notification.ShowHeal(beneficiary.piece, beneficiary.gameObject, $"{totalHpDrained}");
				});

				// The node finishes 1.5 seconds after the heal, for example at 3.5 seconds when
				// delay is 2.
				LeanTween.delayedCall(config.gameObject, delay + 1.5f, () =>
				{
					isDone = true;
				});
			}

			public override void Tick() { }

			public override bool IsDone() => isDone;

			public override string ToString()
			{
				return $"Leech";
			}

			private Target FindBeneficiary()
			{
				// Starts at a full health fraction, so an ally replaces the attacker only when its
				// ratio is below 1 and lower than every earlier candidate; for example, allies at
				// 0.5 and then 0.3 leave the 0.3 one chosen.
				float lowestHealth = 1f;
				Piece beneficiary = abilityContext.attacker.piece;

				if (config.channelToAllies)
				{
					var myTeam = abilityContext.attacker.piece.Team;
					const int range = 10;
					var heatmap = abilityContext.boardModel.levelHeatMaps.GetPieceMoveMap(abilityContext.attacker.piece, range);
					foreach (var piece in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All))
					{
						if (piece.Team != myTeam)
							continue;

						if (!abilityContext.boardModel.IsVisibleInFogOfWarIgnoreDarkness(piece.gridPos.min))
							continue;

						if (!abilityContext.boardModel.CanSeeTile(abilityContext.attacker.piece, abilityContext.attacker.piecePosition, piece.gridPos.min))
							continue;

						// Steps come from the attacker's move heat map with range 10; a negative
						// value or one above 10 skips the piece.
						int steps = heatmap.GetSteps(piece.gridPos.min.x, piece.gridPos.min.y);
						if (steps < 0 || steps > range)
							continue;

						float healthPercent = (float)piece.GetHealth() / (float)piece.GetStatMax(Stats.Type.Health);
						if (healthPercent < lowestHealth)
						{
							beneficiary = piece;
							lowestHealth = healthPercent;
						}
					}
				}

				// The attacker's own Target is reused so its existing gameObject is kept; any
				// other piece gets a new Target.
				if (beneficiary == abilityContext.attacker.piece)
					return abilityContext.attacker;
				else
					return new Target(beneficiary);
			}
		}

		[SerializeField] private VFXId vfxId;
		[SerializeField] private bool channelToAllies;

		internal override Sequence.ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
		{
			return new LeechSequence(this, abilityContext, gameContext.pieceAndTurnController);
		}
	}
}
