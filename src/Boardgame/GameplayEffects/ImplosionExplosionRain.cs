/*
 * Drops a configurable number of implosions or explosions on tiles around the attacker, damaging
 * and pushing the pieces each one hits. BuildSequence hands these settings to
 * ImplosionExplosionRainSequence, whose constructor plans everything up front. It gathers the
 * visible target tiles and uses the ability context's random source to pick each drop's epicenter
 * and kind. It then queues the attacker's jump-and-stomp tween, followed by three nodes per drop
 * that share one CalculateHitsModel. The first node fills the model, the second emits the drop
 * VFX, and the third reads the model to emit ground VFX, deal damage and push pieces.
 */
using System;
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.Sequence;
using UnityEngine;
using Utils;

namespace Boardgame.GameplayEffects
{
	public class ImplosionExplosionRain : GameplaySequence
	{
		[Serializable]
		public class DropSetting
		{
			public DataKeys.VFXId dropEffect;
			public float dropEffectDuration = 1f;
			public DataKeys.VFXId hitGroundEffect;
			public SoundTriggerCollection hitSoundTrigger;
			[Tooltip("0 = only hit the target, 1 = 3x3, 2 = 5x5 etc.")]
			public int aoeRange = 1;
		}
		
		public int numOfDrops = 3;
		[Range(0f, 1f)]
		[Tooltip("0 = only explosion, 1 = only implosion")]
		public float implosionProbabilityPerDrop = 0.5f;
		public DataKeys.VFXId stompTheGroundEffect;
		public DropSetting implosionDropSetting;
		public DropSetting explosionDropSetting;
		/// <summary>
		/// When set, drop 0 lands on the selected target tile even if that tile is not among the
		/// visible drop targets.
		/// </summary>
		public bool firstDropAlwaysHitsSelectedTarget;

		internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
		{
			return new ImplosionExplosionRainSequence(abilityContext, this);
		}
		
		private class ImplosionExplosionRainSequence : SequentialSequence
		{
			private readonly BoardModel boardModel;
			private readonly PieceAndTurnController pieceAndTurnController;
			private ImplosionExplosionRain config;
			
			public ImplosionExplosionRainSequence(AbilityContext abilityContext, ImplosionExplosionRain config)
			{
				boardModel = abilityContext.boardModel;
				pieceAndTurnController = abilityContext.pieceAndTurnController;
				this.config = config;
				
				var attackerTarget = abilityContext.attacker;
				var attackerPiece = attackerTarget.piece;
				var rng = abilityContext.Random;

				var targetableTileList = CalculateAllTargetsInAbilityAOE(abilityContext, config, attackerPiece);
				// With no visible tile the constructor returns before adding any node, so neither
				// the jump nor any drop plays.
				if (targetableTileList.Count == 0)
				{
					Log("No drop targets found. Aborting.");
					return;
				}
				
				IntPoint2D overrideFirstDropTarget = IntPoint2D.Invalid;
				if (config.firstDropAlwaysHitsSelectedTarget)
				{
					overrideFirstDropTarget = abilityContext.targetTile;
				}
				// All random choices are made here, once, when the sequence is built, and not when
				// its nodes run.
				var drops = CalculateDrops(config, rng, targetableTileList, overrideFirstDropTarget);

				GameObject myGo = attackerTarget.gameObject;
				// The attacker rises 4 units above its starting local height over 1 s, holds for 1
				// s, drops back over 0.3 s and then plays the stomp effect.
				float origPosY = myGo.transform.localPosition.y;
				var attackerFlySequence = new SequentialSequence();
				attackerFlySequence.AddSequence(new TweenSequenceNode(
					LeanTween.moveLocalY(myGo, origPosY + 4f, 1f).setEase(LeanTweenType.easeOutSine)));
				attackerFlySequence.AddSequence(new WaitSequenceNode(1f));
				attackerFlySequence.AddSequence(new TweenSequenceNode(
					LeanTween.moveLocalY(myGo, origPosY, .3f).setEase(LeanTweenType.easeInExpo).addOnComplete(() =>
					{
						OnAttackerHitTheGround(myGo);
					})));
				AddSequence(attackerFlySequence);
				
				// Every drop reuses this one model; each drop's first node resets and refills it
				// before that drop's third node reads the results, so the three nodes must keep
				// their order.
				var calcModel = new CalculateHitsModel()
				{
					attackerPos = abilityContext.attacker.piecePosition,
					validPieceTypes = config.Ability.validEffectTargets,
				};
				foreach (var drop in drops)
				{
					Log($"Drop is {(drop.isImplosion ? "Implosion" : "Explosion")}");
					AddSequence(new LambdaSequenceNode(() =>
					{
						Log("Calculating drop");
						calcModel.ResetHitPiecesAndTiles();
						calcModel.CreateAoeRect(drop.dropSetting.aoeRange, drop.epicenter);
						calcModel.isImplosion = drop.isImplosion;
						CalculateHitTiles(calcModel);
						CalculateHitPieces(calcModel, rng);
						SortByMoveDist(calcModel.hitPieces);
					}));
					AddSequence(new LambdaSequenceNode(() =>
					{
						Log("Playing drop VFX");
						GameObject prefab = VFXRegistry.Instance.GetVFX(drop.dropSetting.dropEffect);
						config.emitter.Emit(prefab, drop.worldHitPos);
					}));
					AddSequence(new LambdaSequenceNode(drop.dropSetting.dropEffectDuration, () =>
					{
						Log("Play tile VFX, deal damage and trigger pushback");
						TriggerGroundVFXAndPieceHits(drop, abilityContext, calcModel.hitPieces, calcModel.hitTiles);
						PlayHitSFX(drop);
					}));
				}

				AddSequence(new WaitSequenceNode(1f));
			}
			
			private void PlayHitSFX(Drop drop)
			{
				Vector3 playPos = boardModel.GetLocalPosForTile(drop.epicenter);
				drop.dropSetting.hitSoundTrigger.Play(playPos);
			}

			/// <summary>
			/// Each drop takes an epicenter from RandomElement, unless it is drop 0 with an
			/// override, and then draws rng.Value to choose implosion or explosion. For example,
			/// with 3 drops and an override, drop 0 hits the selected tile, while drops 1 and 2 are
			/// random picks that may repeat a tile. Reordering these draws changes the drops a
			/// given seed produces.
			/// </summary>
			private List<Drop> CalculateDrops(ImplosionExplosionRain config, IRnd rng, List<IntPoint2D> dropTargets, IntPoint2D overrideFirstDropTarget)
			{
				var drops = new List<Drop>();
				for (int i = 0; i < config.numOfDrops; i++)
				{
					IntPoint2D dropEpicenter;
					if (i == 0 && overrideFirstDropTarget != IntPoint2D.Invalid)
					{
						dropEpicenter = overrideFirstDropTarget;
						Log("Using override target as first drop target");
					}
					else
					{
						dropEpicenter = rng.RandomElement(dropTargets);
					}

					var isImplosion = rng.Value < config.implosionProbabilityPerDrop;
					drops.Add(new Drop()
					{
						epicenter = dropEpicenter,
						dropSetting = isImplosion ? config.implosionDropSetting : config.explosionDropSetting,
						isImplosion = isImplosion,
						worldHitPos = boardModel.GetLocalPosForTile(dropEpicenter),
					});
				}

				return drops;
			}
			
			/// <summary>
			/// Keeps the tiles in the ability's area of effect except the attacker's own anchor
			/// tile and any tile it cannot see from there.
			/// </summary>
			private List<IntPoint2D> CalculateAllTargetsInAbilityAOE(AbilityContext abilityContext, ImplosionExplosionRain config, Piece attackerPiece)
			{
				var rangeMoveset = config.Ability.CreateAreaOfEffect(abilityContext.targetTile, attackerPiece.gridPos, 
					pieceAndTurnController, boardModel, attackerPiece.Team);
				var dropTargets = new List<IntPoint2D>();
				
				rangeMoveset.ForEach((point, action, dist) =>
				{
					if (point == attackerPiece.gridPos.min || !boardModel.CanSeeTile(attackerPiece, attackerPiece.gridPos.min, point))
					{
						return;
					}
					
					dropTargets.Add(point);
				});
				
				return dropTargets;
			}

			/// <summary>
			/// Orders pieces by ascending push distance so the shortest pushes are applied first;
			/// List.Sort does not keep the order of equal distances.
			/// </summary>
			private void SortByMoveDist(List<HitPiece> hitPieces)
			{
				hitPieces.Sort((p1, p2) => p1.moveDist.CompareTo(p2.moveDist));
			}

			/// <summary>
			/// Skips the attacker's tile, empty tiles, non-attackable pieces, pieces of no valid
			/// type and pieces already listed, so a piece found from several tiles gets one entry.
			/// An implosion pulls toward the epicenter by the chessboard distance: epicenter (5,5)
			/// and tile (3,4) give direction (2,1) and distance 2. An explosion pushes away by
			/// aoeRange + 1 - distance. With range 1, an adjacent piece moves 1, and a piece on the
			/// epicenter moves 2 in a random one of eight directions.
			/// </summary>
			private void CalculateHitPieces(CalculateHitsModel model, IRnd rng)
			{
				for (int i = 0; i < model.hitTiles.Count; i++)
				{
					var tilePos = model.hitTiles[i];
					if (tilePos == model.attackerPos)
					{
						continue;
					}
					
					var piece = pieceAndTurnController.FindPieceWithPosition(tilePos, PieceAndTurnController.SearchPiece.All);
					if (piece == null || piece.IsNonAttackable() || !piece.HasAnyOf(model.validPieceTypes) ||
					    model.hitPieces.Exists(h => h.piece == piece))
					{
						continue;
					}
					
					IntPoint2D hitDirection;
					int hitDist = IntPoint2D.ChessboardDistance(tilePos, model.aoeEpicenter);
					if (model.isImplosion)
					{
						model.hitPieces.Add(new HitPiece(piece, model.aoeEpicenter - tilePos, hitDist));
					}
					else
					{
						hitDirection = tilePos - model.aoeEpicenter;
						if (tilePos == model.aoeEpicenter)
						{
							hitDirection = rng.RandomElement(directions);
						}

						model.hitPieces.Add(new HitPiece(piece, hitDirection, model.aoeRange + 1 - hitDist));
					}
				}
			}

			/// <summary>
			/// Walks every tile of the square around the epicenter and keeps those that exist on
			/// the board and have line of sight to the epicenter; the outer loop covers the x range
			/// and the inner loop the y range.
			/// </summary>
			private void CalculateHitTiles(CalculateHitsModel model)
			{
				IntPoint2D targetTile = IntPoint2D.Invalid;
				for (int y = model.aoeRect.min.x; y <= model.aoeRect.max.x; y++)
				{
					targetTile.x = y;
					for (int x = model.aoeRect.min.y; x <= model.aoeRect.max.y; x++)
					{
						targetTile.y = x;
						if (boardModel.TileExist(y, x) &&
						    boardModel.CanSeeTile(null, targetTile, model.aoeEpicenter))
						{
							// Adds a new point because targetTile keeps changing as the loops
							// continue.
							model.hitTiles.Add(new IntPoint2D(targetTile.x, targetTile.y));
						}
					}
				}
			}

			private void OnAttackerHitTheGround(GameObject targetGo)
			{
				config.stompTheGroundEffect.Play(targetGo.transform.position);
			}

			/// <summary>
			/// Emits the ground VFX on every hit tile, then, for each hit piece in sorted order,
			/// deals fresh ability damage with no dice outcome from the epicenter and pushes the
			/// piece.
			/// </summary>
			private void TriggerGroundVFXAndPieceHits(Drop drop, AbilityContext abilityContext, List<HitPiece> hitPieces, List<IntPoint2D> hitTiles)
			{
				var tileVfx = VFXRegistry.Instance.GetVFX(drop.dropSetting.hitGroundEffect);
				foreach (var hitTile in hitTiles)
				{
					Vector3 worldHitPos = boardModel.GetLocalPosForTile(hitTile);
					config.emitter.Emit(tileVfx, worldHitPos);
				}

				foreach (var hitPiece in hitPieces)
				{
					var target = new Target(hitPiece.piece);
					var damage = new Boardgame.BoardEntities.Abilities.Damage(config.Ability, null, Dice.Outcome.None, false, null);
					Boardgame.BoardEntities.Abilities.Damage.DealDamage(target, damage, drop.epicenter, abilityContext.attacker, pieceAndTurnController, boardModel, abilityContext.overkillController);
					
					TriggerPushback(hitPiece.moveDir, hitPiece.piece, hitPiece.moveDist, boardModel);
				}
			}
			
			private void Log(string msg)
			{
				Debug.Log($"RainDrops: {msg}");
			}

			/// <summary>
			/// The eight neighbouring directions, used to choose an explosion's push direction for
			/// a piece on the epicenter, where the offset would be zero.
			/// </summary>
			private static readonly IntPoint2D[] directions = new IntPoint2D[]
			{
				new IntPoint2D(0, 1),
				new IntPoint2D(0, -1),
				new IntPoint2D(1, 0),
				new IntPoint2D(-1, 0),
				new IntPoint2D(1, 1),
				new IntPoint2D(1, -1),
				new IntPoint2D(-1, 1),
				new IntPoint2D(-1, -1)
			};
			
			class HitPiece
			{
				public Piece piece;
				public IntPoint2D moveDir;
				public int moveDist;

				public HitPiece(Piece piece, IntPoint2D moveDir, int moveDist)
				{
					this.piece = piece;
					this.moveDir = moveDir;
					this.moveDist = moveDist;
				}
			}
			
			struct Drop
			{
				public IntPoint2D epicenter;
				public DropSetting dropSetting;
				public bool isImplosion;
				public Vector3 worldHitPos;
			}
			
			class CalculateHitsModel
			{
				public IntPoint2D attackerPos;
				public List<HitPiece> hitPieces;
				public List<IntPoint2D> hitTiles;
				public TileRect aoeRect;
				public IntPoint2D aoeEpicenter;
				public int aoeRange;
				public List<DataKeys.PieceType> validPieceTypes;
				public bool isImplosion;
				
				public void ResetHitPiecesAndTiles()
				{
					// Creates the lists on first use, then empties them for the next drop.
					hitPieces ??= new List<HitPiece>();
					hitTiles ??= new List<IntPoint2D>();
					hitPieces.Clear();
					hitTiles.Clear();
				}

				/// <summary>
				/// Stores the epicenter and range and builds a square with side 2 * aoeRange + 1;
				/// for example, range 1 at (4,4) starts at (3,3) and covers 3 to 5 on both axes.
				/// </summary>
				public void CreateAoeRect(int aoeRange, IntPoint2D aoeEpicenter)
				{
					this.aoeEpicenter = aoeEpicenter;
					this.aoeRange = aoeRange;
					var startAOE = new IntPoint2D(aoeEpicenter.x - aoeRange, aoeEpicenter.y - aoeRange);
					var size = new IntPoint2D(aoeRange * 2 + 1, aoeRange * 2 + 1);
					aoeRect = new TileRect(startAOE, size);
				}
			}
		}
	}
}
