/*
 * Builds the Barrage ability's timed sequence: several volleys, each firing three projectiles at
 * tiles drawn from the ability's area of effect, with damage applied as each projectile lands.
 * BuildSequence rescales the serialized damage for the caster, then passes itself as config to
 * BarrageDamageSequence. That constructor picks every target up front and queues the VFX, wait and
 * damage nodes into one chain. Targets come from a weighted pool built from hitChance, and a
 * CorruptedRage caster fires more volleys for more damage.
 */
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.GameplayEffects;
using Boardgame.PrefabRegistries;
using Boardgame.Sequence;
using Fidelity.UnityMisc;
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils;
using Random = UnityEngine.Random;

public class Barrage : GameplaySequence
{
	/// <summary>
	/// Every volley is queued into a single child sequential chain; the parallel base only holds
	/// that chain.
	/// </summary>
	private class BarrageDamageSequence : ParallelSequence
	{
		private Barrage config;

		/// <summary>
		/// Set by the final node of the chain; IsDone reads only this flag, not the children's
		/// state.
		/// </summary>
		private bool isDone;

		public BarrageDamageSequence(AbilityContext abilityContext, Barrage config, Boardgame.PieceAndTurnController pieceAndTurnController, Boardgame.BoardModel boardModel)
		{
			this.config = config;
			Target attacker = abilityContext.attacker;
			Utils.IRnd random = abilityContext.Random;
			WeightedRandom<IntPoint2D> weightedRandom = new WeightedRandom<IntPoint2D>();
			float particleDuration = config.projectileTime;
			Transform parent = Find.ChildTransformByName(config, "/LevelAssets");
			// The area, the weights and the picks are all worked out here at construction, so
			// every target is fixed before any projectile flies.
			MoveSet areaOfEffect = config.Ability.CreateAreaOfEffect(abilityContext.targetTile, attacker.piece.gridPos, pieceAndTurnController, boardModel, attacker.piece.Team);
			bool corrupted = attacker.piece.HasEffectState(DataKeys.EffectStateType.CorruptedRage);
			// A CorruptedRage caster fires numAttacksCorrupted volleys (3 by default) instead of
			// numAttacks (2) and deals corruptedDamage on impact.
			int attackCount = (corrupted ? config.numAttacksCorrupted : config.numAttacks);
			SequentialSequence attackSequence = new SequentialSequence();
			for (int i = 0; i < attackCount; i++)
			{
				// A fresh weighted pool is filled every volley, so each tile carries one weight entry.
				weightedRandom = new WeightedRandom<IntPoint2D>();
				ApplyWeightedRandomToAreaOfEffect(areaOfEffect, weightedRandom, corrupted, pieceAndTurnController, attacker.piece);
				// Gives three distinct tiles per volley, because each pick is removed from the
				// pool.
				var targets = CalculateTargets(weightedRandom, random, corrupted);
				ParallelSequence volleySequence = new ParallelSequence();
				foreach (IntPoint2D target in targets)
				{
					SequentialSequence projectileSequence = new SequentialSequence();
					LambdaSequenceNode projectileNode = new LambdaSequenceNode(delegate
					{
						PooledGameObject pooledGameObject = GameObjectPool.Instance.AquireGameObject(VFXRegistry.Instance.GetVFX(config.vfxId).gameObject, parent, "");
						// The projectile is kept 0.1 s past the flight tween so it is not recycled
						// before the tween's last update.
						GameObjectPool.Instance.ReleaseAfterTime(pooledGameObject, particleDuration + 0.1f);
						Vector3 offset = new Vector3(0f, 0.5f, 0f);
						GameObject targetObject = pieceAndTurnController.FindPieceWithPosition(target)?.GameObject;
						// Aims at an occupant's transform raised by 0.5 units, or at the tile's
						// local position when no piece stands there.
						Vector3 end = ((targetObject != null) ? (targetObject.transform.position + offset) : boardModel.GetLocalPosForTile(target));
						Vector3 start = config.Ability.GetComponent<SpellSequence>().GetSpellOriginTransform(config.Ability.GetComponent<SpellSequence>().transformSettings, abilityContext).position;
						Vector3 xzDelta = end - start;
						pooledGameObject.gameObject.transform.position = start;
						Find.ComponentOnGameObject<ParticleSystem>(this, pooledGameObject.gameObject).Play();
						LeanTween.value(config.gameObject, 0f, 1f, particleDuration).setOnStart(delegate
						{
						}).setOnUpdate(delegate(float t)
						{
							// Linear interpolation: at t = 0.5, with start (0,1,0) and end
							// (4,1,2), the projectile sits at (2,1,1).
							Vector3 position = start + xzDelta * t;
							pooledGameObject.gameObject.transform.position = position;
						}).setOnComplete(delegate
						{
							PooledGameObject impactGameObject = GameObjectPool.Instance.AquireGameObject(VFXRegistry.Instance.GetVFX(config.impactID).gameObject, parent, "");
							GameObjectPool.Instance.ReleaseAfterTime(impactGameObject, 1f);
							impactGameObject.gameObject.transform.position = end;
							Find.ComponentOnGameObject<ParticleSystem>(this, impactGameObject.gameObject).Play();
						});
					});
					projectileSequence.AddSequence(projectileNode);
					LambdaSequenceNode damageNode = new LambdaSequenceNode(delegate
					{
						DealImpactDamage(target, abilityContext, corrupted, boardModel);
					});
					// The wait equals the flight time, so damage lands as the tween completes and
					// the impact effect plays.
					projectileSequence.AddSequence(new WaitSequenceNode(particleDuration));
					projectileSequence.AddSequence(damageNode);
					volleySequence.AddSequence(projectileSequence);
				}
				// The waits add up in the sequential chain. With the default 0.5, volley 0 fires
				// at once, volley 1 after a 0.5 s wait following volley 0, and volley 2 after a
				// further 1 s.
				attackSequence.AddSequence(new WaitSequenceNode((float)i * config.timeBetweenAttacks));
				attackSequence.AddSequence(volleySequence);
			}
			attackSequence.AddSequence(new LambdaSequenceNode(0.1f, delegate
			{
				isDone = true;
			}));
			AddSequence(attackSequence);
		}

		private void DealImpactDamage(IntPoint2D tile, AbilityContext abilityContext, bool corrupted, Boardgame.BoardModel bm)
		{
			// The piece is looked up at impact, so whatever occupies the tile at that moment takes
			// the hit.
			Boardgame.BoardEntities.Piece piece = abilityContext.pieceAndTurnController.FindPieceWithPosition(tile);
			if (piece?.GameObject != null)
			{
				// The push direction is the offset from the caster's position to the piece's
				// minimum corner, and it is applied before the damage.
				TriggerPushback(piece.gridPos.min - abilityContext.attacker.piecePosition, piece, config.Ability.pushbackTiles, abilityContext.boardModel);
				Boardgame.BoardEntities.Abilities.Damage.DealDamage(new Target(piece), new Boardgame.BoardEntities.Abilities.Damage(corrupted ? config.corruptedDamage : config.damage), piece.gridPos.min, abilityContext.attacker, abilityContext.pieceAndTurnController, bm, abilityContext.overkillController);
				piece.AnimateWobble();
			}
		}

		/// <summary>
		/// A tile holding a valid target other than the caster weighs hitChance, an empty tile
		/// weighs 1 - hitChance, and any other occupied tile gets no entry. With the default 0.33,
		/// an empty tile weighs 0.67, about twice an enemy.
		/// </summary>
		private void ApplyWeightedRandomToAreaOfEffect(MoveSet areaOfEffect, WeightedRandom<IntPoint2D> weightedRandom, bool corrupted, Boardgame.PieceAndTurnController ptc, Boardgame.BoardEntities.Piece attacker)
		{
			List<IntPoint2D> aoeTiles = new List<IntPoint2D>();
			areaOfEffect.ForEach(delegate(IntPoint2D tile, Boardgame.Data.ActionType action, int dist)
			{
				aoeTiles.Add(tile);
			});
			foreach (IntPoint2D aoeTile in aoeTiles)
			{
				Boardgame.BoardEntities.Piece piece = ptc.FindPieceWithPosition(aoeTile);
				if (piece != null)
				{
					if (piece.networkID != attacker.networkID && config.Ability.IsValidTarget(piece, attacker.Team))
					{
						weightedRandom.Add(aoeTile, config.hitChance);
					}
				}
				else
				{
					weightedRandom.Add(aoeTile, 1f - config.hitChance);
				}
			}
		}

		/// <summary>
		/// Draws three times using random.Value and removes each result, so no tile repeats within
		/// a volley.
		/// </summary>
		private IntPoint2D[] CalculateTargets(WeightedRandom<IntPoint2D> weightedRandom, Utils.IRnd random, bool corrupted)
		{
			int targetCount = 3;
			IntPoint2D[] targets = new IntPoint2D[targetCount];
			for (int i = 0; i < targetCount; i++)
			{
				IntPoint2D tile = weightedRandom.GetFromRandom(random.Value);
				weightedRandom.Remove(tile);
				targets[i] = tile;
			}
			return targets;
		}

		public override bool IsDone()
		{
			return isDone;
		}
	}

	[SerializeField]
	private float projectileTime = 0.3f;

	[SerializeField]
	private DataKeys.VFXId vfxId;

	[SerializeField]
	private int numAttacks = 2;

	[SerializeField]
	private int numAttacksCorrupted = 3;

	[SerializeField]
	private float hitChance = 0.33f;

	[SerializeField]
	private float timeBetweenAttacks = 0.5f;

	[SerializeField]
	private int damage = 3;

	[SerializeField]
	private int corruptedDamage = 4;

	[SerializeField]
	private DataKeys.VFXId impactID;

	/// <summary>
	/// Null until the first cast, then holds the serialized damage that auto-balance scales from.
	/// </summary>
	private int? baseDamage;

	private int? baseCorruptedDamage;

	internal override ISequenceNode BuildSequence(AbilityContext abilityContext, Boardgame.GameContext gameContext)
	{
		// Auto-balance overwrites the serialized fields on this component, scaling each cast
		// from the values held before the first cast.
		if (!baseDamage.HasValue)
		{
			baseDamage = damage;
			baseCorruptedDamage = corruptedDamage;
		}
		damage = Damage.CalculateAutoBalanceSingleSourceDamage(abilityContext.attacker.piece, baseDamage.Value, Ability.DamageAutoBalance);
		corruptedDamage = Damage.CalculateAutoBalanceSingleSourceDamage(abilityContext.attacker.piece, baseCorruptedDamage.Value, Ability.DamageAutoBalance);
		return new BarrageDamageSequence(abilityContext, this, gameContext.pieceAndTurnController, gameContext.boardModel);
	}
}
