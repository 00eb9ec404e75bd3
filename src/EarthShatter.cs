/*
 * Builds the Earth Shatter sequence: the caster rises, hovers and slams down, visible defenders
 * are snapped to pushback tiles, and rocks fall on a mix of defenders and random empty tiles. The
 * constructor decides everything up front. For each visible defender it rolls against
 * probabilityOfRockHit and computes a pushback tile. The remaining rocks go to random walkable,
 * empty tiles near the caster that are not pushback destinations. Rock slots are shuffled, and
 * each valid slot becomes a delayed emit-then-damage node running in parallel with the caster
 * tweens, the stomp effect and the snap.
 */
using Boardgame.BoardEntities;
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

public class EarthShatter : GameplaySequence
{
	/// <summary>
	/// All nodes are added in parallel and each carries its own delay, so the times below count
	/// from the start of the sequence.
	/// </summary>
	private class EarthShatterSequence : ParallelSequence
	{
		private struct AffectedPiece
		{
			public Target target;

			/// <summary>
			/// Set when the defender's roll passes; such a piece takes one of the numFallingRocks
			/// slots.
			/// </summary>
			public bool isTargetedByFallingRock;

			public IntPoint2D pushedBackPos;
		}

		private struct RockFallingTarget
		{
			public Target target;

			public Vector3 rockEndPos;

			/// <summary>
			/// Slots left at their default stay false and are skipped when stones are queued.
			/// </summary>
			public bool valid;
		}

		private Transform parent;

		private EarthShatter config;

		public EarthShatterSequence(Boardgame.GameContext gameContext, AbilityContext abilityContext, EarthShatter config)
		{
			parent = Find.ChildTransformByName(config, "/LevelAssets");
			this.config = config;
			Target attacker = abilityContext.attacker;
			Target[] defenders = abilityContext.defenders;
			Boardgame.BoardModel boardModel = gameContext.boardModel;
			TileRect gridPos = attacker.piece.gridPos;
			int rockHitCount = 0;
			Utils.IRnd random = abilityContext.Random;
			List<AffectedPiece> affectedPieces = new List<AffectedPiece>();
			for (int i = 0; i < defenders.Length; i++)
			{
				// Skips the caster and any defender not visible from the caster's footprint.
				if (defenders[i].piece.networkID == attacker.piece.networkID || !boardModel.CanSeeTile(attacker.piece, gridPos, defenders[i].piece.gridPos))
				{
					continue;
				}
				bool hitByRock = random.Range(0f, 1f) <= config.probabilityOfRockHit;
				IntPoint2D pushBackTile = Boardgame.GameplayEffects.GameplaySequence.GetPushBackTile(attacker.piece, defenders[i].piece, config.numTilesPushback, gameContext.boardModel);
				affectedPieces.Add(new AffectedPiece
				{
					target = defenders[i],
					isTargetedByFallingRock = hitByRock,
					pushedBackPos = pushBackTile
				});
				rockHitCount += (hitByRock ? 1 : 0);
				// Stopping here keeps rock hits at or below numFallingRocks, so they always fit in
				// rockTargets; later defenders get neither a rock nor a pushback.
				if (rockHitCount == config.numFallingRocks)
				{
					break;
				}
			}
			RockFallingTarget[] rockTargets = new RockFallingTarget[config.numFallingRocks];
			int randomRockCount = rockTargets.Length - rockHitCount;
			int filledRockCount = 0;
			// Bounds the search: the decrement runs on every try, so at most 101 tiles are
			// sampled, and any unfilled slots stay invalid.
			int attemptsLeft = 100;
			// The sampling box reaches the area-of-effect range plus two tiles beyond each edge of
			// the caster's footprint.
			int range = config.Ability.GetAreaOfEffectRange() + 2;
			while (filledRockCount < randomRockCount)
			{
				int x = random.Range(gridPos.min.x - range, gridPos.max.x + range);
				int y = random.Range(gridPos.min.y - range, gridPos.max.y + range);
				IntPoint2D tile = new IntPoint2D(x, y);
				if (gameContext.boardModel.TileExist(tile) && gameContext.boardModel.IsWalkable(new TileRect(tile)) && gameContext.pieceAndTurnController.FindPieceWithPosition(tile) == null)
				{
					bool isPushbackTile = false;
					for (int i = 0; i < affectedPieces.Count; i++)
					{
						AffectedPiece affectedPiece = affectedPieces[i];
						// Excluding pushback destinations keeps rocks off tiles that pieces are
						// about to be snapped onto.
						if (affectedPiece.pushedBackPos.Equals(tile))
						{
							isPushbackTile = true;
							break;
						}
					}
					if (!isPushbackTile)
					{
						rockTargets[filledRockCount] = new RockFallingTarget
						{
							target = default(Target),
							rockEndPos = gameContext.boardModel.GetLocalPosForTile(tile),
							valid = true
						};
						filledRockCount++;
					}
				}
				if (--attemptsLeft < 0)
				{
					break;
				}
			}
			for (int i = 0; i < affectedPieces.Count; i++)
			{
				if (affectedPieces[i].isTargetedByFallingRock)
				{
					Target target = affectedPieces[i].target;
					// Rocks aimed at pieces end at the character height marker rather than at the
					// tile.
					Vector3 position = target.piece.GetPieceInternalAssets().characterHeightMarker.position;
					// Continues from where the random fill stopped; random picks plus rock hits
					// are at most numFallingRocks, so this never overruns the array.
					rockTargets[filledRockCount++] = new RockFallingTarget
					{
						target = target,
						rockEndPos = position,
						valid = true
					};
				}
			}
			// The shuffle interleaves piece hits with empty-tile hits in fall order; invalid slots
			// keep their index and leave gaps in the timing.
			random.DeterministicShuffle(ref rockTargets);
			GameObject attackerObject = attacker.gameObject;
			float startY = attackerObject.transform.localPosition.y;
			SequentialSequence sequentialSequence = new SequentialSequence();
			// The caster rises 4 units over 1 s, hovers for 2 s and drops back in 0.3 s, landing
			// at 3.3 s.
			sequentialSequence.AddSequence(new TweenSequenceNode(LeanTween.moveLocalY(attackerObject, startY + 4f, 1f).setEase(LeanTweenType.easeOutSine)));
			sequentialSequence.AddSequence(new WaitSequenceNode(2f));
			sequentialSequence.AddSequence(new TweenSequenceNode(LeanTween.moveLocalY(attackerObject, startY, 0.3f).setEase(LeanTweenType.easeOutBounce)));
			AddSequence(sequentialSequence);
			// The stomp effect is timed at 3.18 s, just before the landing tween ends.
			AddSequence(new LambdaSequenceNode(3.18f, delegate
			{
				OnHitTheGround(abilityContext.targetTile, boardModel);
			}));
			// The pushback snap is timed at 3.12 s, slightly ahead of the stomp.
			AddSequence(new LambdaSequenceNode(3.12f, delegate
			{
				for (int i = 0; i < affectedPieces.Count; i++)
				{
					Boardgame.GameplayEffects.GameplaySequence.SnapPieceToTile(affectedPieces[i].target.piece, affectedPieces[i].pushedBackPos, boardModel);
				}
			}));
			float rockDelay = 2.8f;
			for (int i = 0; i < rockTargets.Length; i++)
			{
				if (rockTargets[i].valid)
				{
					// Rocks start at 2.8s and are spaced 0.3s apart, so rock i impacts at 2.8 +
					// 0.3i seconds.
					AddSequence(FallDownStone(rockTargets[i].rockEndPos, rockTargets[i].target, rockDelay + (float)i * 0.3f, abilityContext));
				}
			}
			// With default settings the last rock, in slot 5, emits at 4.3 s and deals damage at
			// 5.3 s, inside this 6 s wait that keeps the parallel sequence running.
			AddSequence(new WaitSequenceNode(6f));
		}

		private void OnHitTheGround(IntPoint2D targetTile, Boardgame.BoardModel boardModel)
		{
			CreateParticleSystem(config.stompTheGroundEffect, boardModel.GetLocalPosForTile(targetTile), parent, config.stompTheGroundEffect.recycleEffectAfterSeconds);
		}

		/// <summary>
		/// Emits the rock effect after the given delay, then after a further fallingRockDamageDelay
		/// deals attack damage, but only if the target still has a game object.
		/// </summary>
		private ISequenceNode FallDownStone(Vector3 targetPos, Target targetPiece, float delay, AbilityContext abilityContext)
		{
			SequentialSequence sequentialSequence = new SequentialSequence();
			sequentialSequence.AddSequence(new LambdaSequenceNode(delay, delegate
			{
				config.emitter.Emit(config.rockHitTheGroundEffect.GetVFXPrefab(), targetPos);
			}));
			sequentialSequence.AddSequence(new LambdaSequenceNode(config.fallingRockDamageDelay, delegate
			{
				if (targetPiece.gameObject != null)
				{
					Boardgame.GameplayEffects.GameplaySequence.DealAttackDamage(targetPiece, abilityContext);
					targetPiece.piece.AnimateWobble();
				}
			}));
			return sequentialSequence;
		}

		private void CreateParticleSystem(Boardgame.GameplayEffects.GameplaySequence.ParticleSetting particleSetting, Vector3 pos, Transform parent, float autoReleaseAfterSeconds)
		{
			PooledGameObject pooledGameObject = GameObjectPool.Instance.AquireGameObject(particleSetting.GetVFXPrefab(), parent);
			pooledGameObject.gameObject.transform.localPosition = pos;
			// A value of -1 or less skips the timed release.
			if (autoReleaseAfterSeconds > -1f)
			{
				GameObjectPool.Instance.ReleaseAfterTime(pooledGameObject, autoReleaseAfterSeconds);
			}
			ParticleSystem[] componentsInChildren = pooledGameObject.gameObject.GetComponentsInChildren<ParticleSystem>();
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				componentsInChildren[i].Play();
			}
		}
	}

	public int baseDamage = 3;

	public int fallingRockDamage = 3;

	public Boardgame.GameplayEffects.GameplaySequence.ParticleSetting stompTheGroundEffect;

	public Boardgame.GameplayEffects.GameplaySequence.ParticleSetting rockHitTheGroundEffect;

	public GameObject fallingRockPrefab;

	/// <summary>
	/// Per-defender chance; a uniform roll in 0..1 hits when it is less than or equal to this.
	/// </summary>
	public float probabilityOfRockHit = 0.3f;

	public int numTilesPushback = 2;

	public int numFallingRocks = 6;

	public float fallingRockDamageDelay = 1f;

	internal override ISequenceNode BuildSequence(AbilityContext abilityContext, Boardgame.GameContext gameContext)
	{
		return new EarthShatterSequence(gameContext, abilityContext, this);
	}
}
