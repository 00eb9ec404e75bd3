/*
 * Panics every defender the spell hits, using the player-specific panic state for player pieces
 * and the ordinary panic state for all others.
 */
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.GameplayEffects;
using Boardgame.Sequence;
using UnityEngine;
using UnityEngine.Assertions;
using Utils;

namespace Boardgame.GameplayEffects
{
	public class PanicPowder : CustomSpellSequenceHitEffect
	{
		public override void OnHit(Ability ability, Target attacker, IntPoint2D targetTile, Target[] defenders, Damage damage, PieceAndTurnController pieceAndTurnController, OverkillController overkillController, AbilityContext context)
		{
			// No team check is made here, and an empty defenders array changes nothing.
			foreach (var defender in defenders)
			{
				defender.EnableEffectState(defender.piece.IsPlayer() ? DataKeys.EffectStateType.PlayerPanic : DataKeys.EffectStateType.Panic);
			}
		}
	}
}
