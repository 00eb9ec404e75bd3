/*
 * After a magic missile lands, retargets the attacker's minion. An enemy first defender receives
 * the configured effect state and, while still alive, becomes the minion's chase target.
 * Otherwise, a target tile more than three tiles away becomes the minion's stay tile, tagged with
 * the next round number.
 */
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.GameplayEffects;
using Boardgame.Sequence;
using Prototyping;
using UnityEngine;
using UnityEngine.Assertions;
using Utils;

namespace Boardgame.GameplayEffects
{
	public class MagicMissile : CustomSpellSequenceHitEffect
	{
		[SerializeField] DataKeys.EffectStateType applyEffectOnHit;
		public override void OnHit(Ability ability, Target attacker, IntPoint2D targetTile, Target[] defenders, Damage damage, PieceAndTurnController pieceAndTurnController, OverkillController overkillController, AbilityContext context)
		{
			// A first defender that minions should not auto-attack ends the hit before any minion
			// targets are cleared.
			if (defenders.Length > 0 && !MinionHelper.MinionShouldAutoAttackPiece(defenders[0].piece))
			{
				return;
			}

			var auto = pieceAndTurnController.GetMinionForPiece(attacker.piece.networkID);
			if (auto == null) return;
			MinionHelper.ClearChaseAndStayTargets(auto);
			if (defenders.Length > 0 && defenders[0].piece.Team != BoardEntities.Team.None && defenders[0].piece.Team != attacker.piece.Team)
			{
				defenders[0].EnableEffectState(applyEffectOnHit);
				if (defenders[0].piece.GetHealth() > 0)
				{
					MinionHelper.SetChaseTarget(auto, defenders[0].piece);
					RG.Log("magicMissile", $"Warlock minion {auto} set target to {defenders[0]}");
				}
			}
			else if (IntPoint2D.ChessboardDistance(attacker.piecePosition, targetTile) > 3)
			{
				// Chessboard distance counts a diagonal step as one, so an offset of (4,1) gives 4
				// and sets the stay tile, while an offset of (3,3) gives 3 and leaves the minion
				// with no target.
				MinionHelper.SetStayTile(auto, targetTile, pieceAndTurnController.CurrentRound + 1);
			}

		}
	}
}
