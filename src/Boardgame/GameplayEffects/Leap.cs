/*
 * Jumps the attacker in an arc onto the target tile. It then, in parallel, damages valid pieces
 * near the landing tile, moves any piece already on that tile to the closest free tile and
 * optionally knocks the others back. An attacker with CorruptedRage uses a radius of 2, the larger
 * knockback distance and, when they are set, the corrupted damage overrides.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.Sequence;
using DataKeys;
using UnityEngine;
using Utils;
using Damage = Boardgame.BoardEntities.Abilities.Damage;

namespace Boardgame.GameplayEffects
{
	public class Leap : GameplaySequence
	{
		public int knockbackDistance = 1;
		public int knockbackDistCorrupted = 2;
		public float pickUpHeight = 3f;
		public float animationDurationAscending = 0.25f;
		public float animationDurationDescending = 0.15f;
		public bool applyKnockback;
		public RGNullable<int> damageOverrideWhenCorrupted;
		public RGNullable<int> damageCritOverrideWhenCorrupted;
		public VFXId impactVfx;

		internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
		{
			var attacker = abilityContext.attacker.piece;
			var defenderPos = abilityContext.targetTile;
			var pieceGO = attacker.GameObject;
			
			BoardModel bm = abilityContext.boardModel;
			Piece pieceAlreadyAtTarget = abilityContext.pieceAndTurnController.FindPieceWithPosition(defenderPos, PieceAndTurnController.SearchPiece.All);
			// When there is no free tile for a displaced piece, the ability builds no sequence and
			// returns null.
			if (!bm.GetClosestFreeTileTo(new TileRect(defenderPos), 50, out var posForPieceAlreadyAtTarget, false))
			{
				return null;
			}

			Vector3 attackerPos = bm.GetLocalPosForTile(attacker.gridPos.min);
			Vector3 targetPos = bm.GetLocalPosForTile(defenderPos);
			// The arc peaks pickUpHeight above the point halfway between the start and target
			// tiles.
			Vector3 midwayPos = ((attackerPos + targetPos) / 2) + new Vector3(0f, pickUpHeight, 0);

			var sequence = new SequentialSequence();
			sequence.AddSequence(new TweenSequenceNode(LeanTween.move(pieceGO, midwayPos, animationDurationAscending).setEaseOutSine()));
			sequence.AddSequence(new TweenSequenceNode(LeanTween.move(pieceGO, targetPos, animationDurationDescending).setEaseInSine()));
			sequence.AddSequence(new LambdaSequenceNode(() =>
			{
				Ability.soundTriggers.projectileHit.Play(pieceGO.transform, abilityContext.randomSeed);
			}));
			// The new position is reported when the sequence is built, before the jump animation
			// runs.
			OnPieceUpdatedPosition(attacker.networkID, defenderPos);

			var parallelSequence = new ParallelSequence();
			var isCorrupted = attacker.HasEffectState(DataKeys.EffectStateType.CorruptedRage);
			
			Damage originalDmg = abilityContext.damage;
			if (isCorrupted)
			{
				// A critical hit uses only the crit override; without one it keeps the original
				// damage rather than falling back to the non-crit override.
				if (abilityContext.damage.IsCritical)
				{
					if (damageCritOverrideWhenCorrupted.HasValue)
					{
						var dmg = Damage.CalculateAutoBalanceSingleSourceDamage(abilityContext.attacker.piece, damageCritOverrideWhenCorrupted.Value, Ability.DamageAutoBalance);
						originalDmg = abilityContext.damage.CloneWithNewDamage(dmg, dmg);
					}
				}
				else if (damageOverrideWhenCorrupted.HasValue)
				{
					var dmg = Damage.CalculateAutoBalanceSingleSourceDamage(abilityContext.attacker.piece, damageOverrideWhenCorrupted.Value, Ability.DamageAutoBalance);
					originalDmg = abilityContext.damage.CloneWithNewDamage(dmg, dmg);
				}
			}

			int aoe = isCorrupted ? 2 : Ability.areaOfEffectRange;
			foreach (var p in abilityContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All))
			{
				if (p == attacker) continue;
				var isValidTarget = Ability.IsValidEffect(p, abilityContext.attacker.piece.Team);
				// The piece on the landing tile is handled even when it is not a valid target, so
				// it gets moved but not damaged.
				if (!isValidTarget && p != pieceAlreadyAtTarget) continue;
				// Only pieces within aoe tiles of the landing tile, by chessboard distance, are
				// hit; for example, aoe 2 covers a 5 by 5 square.
				if (IntPoint2D.ChessboardDistance(defenderPos, p.gridPos.min) > aoe) continue;
				var tempP = p;
				parallelSequence.AddSequence(new LambdaSequenceNode(() =>
				{
					if (isValidTarget)
						Damage.DealDamage(tempP, originalDmg, tempP.gridPos.min, abilityContext.pieceAndTurnController, bm, abilityContext.overkillController, abilityContext.attacker.piece);
					
					// The displaced piece is snapped to its free tile and gets no knockback.
					if (tempP == pieceAlreadyAtTarget)
					{
						OnPieceUpdatedPosition(tempP.networkID, posForPieceAlreadyAtTarget);
						SnapPieceToTile(tempP, posForPieceAlreadyAtTarget, bm);
						return;
					}
					//knockback others
					if (applyKnockback)
						TriggerPushback(tempP.gridPos.min - defenderPos, tempP, isCorrupted ? knockbackDistCorrupted : knockbackDistance, bm);
					
				}));
			}

			// A zero VFX id skips the impact effect.
			if (impactVfx != 0)
			{
				parallelSequence.AddSequence(new LambdaSequenceNode(() =>
				{
					impactVfx.Play(pieceGO.transform);
				}));
			}

			sequence.AddSequence(parallelSequence);
			return sequence;
		}
	}
}
