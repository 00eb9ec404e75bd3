/*
 * Hit effect that kills slimes outright and makes every other defender Diseased. Each slime
 * defender takes damage equal to its current health and leaves an acid tile layer on the target
 * tile.
 */
using Boardgame.BoardEntities.Abilities;
using Boardgame.BoardEntities.BoardPieceBehaviourHelpers;
using Boardgame.Board;
using Boardgame.Data;
using DataKeys;
using Boardgame.Sequence;
using UnityEngine;
using Boardgame.BoardEntities;
using Boardgame.GameplayEffects;
using Boardgame;

namespace Boardgame.GameplayEffects
{
	public class SodiumHydroxide : CustomSpellSequenceHitEffect
	{
		public override void OnHit(Ability ability, Target attacker, IntPoint2D targetTile, Target[] defenders, Damage damage, PieceAndTurnController pieceAndTurnController, OverkillController overkillController, AbilityContext context)
		{
            foreach (var defender in defenders)
			{
                if(defender.pieceConfig.HasPieceType(PieceType.GiantSlime) || defender.pieceConfig.HasPieceType(PieceType.SmallSlime))
				{
					Damage.DealDamage(defender, new Damage(defender.piece.GetHealth()), targetTile, attacker, pieceAndTurnController, context.boardModel, overkillController);
					// A 1 by 1 rectangle at the target tile, so the acid covers only that tile; it
					// is added once for each slime hit.
					TileRect rect = new TileRect(targetTile, new IntPoint2D(1, 1));
					context.boardModel.AddTileLayer(Board.TileEffect.Acid, rect);
				}
				else
				{
					defender.piece.EnableEffectState(EffectStateType.Diseased);
				}
            }
		}
	}
}
