/*
 * Applies the Bone spell's hit: canines that are not rootlings are won over instead of hurt, while
 * every other defender takes the ability's damage. Same-team canines are healed 5 before charming.
 * CharmToTeam sets the defender's base team to the attacker's, clears confusion, updates team
 * visuals and can move the Key state to the attacker. Hit non-player creatures on another non-None
 * team become aggroed and chase the caster.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.GameplayEffects;

public class Bone : CustomSpellSequenceHitEffect
{
	public override void OnHit(Ability ability, Target attacker, IntPoint2D targetTile, Target[] defenders, Damage damage, Boardgame.PieceAndTurnController pieceAndTurnController, OverkillController overkillController, AbilityContext context)
	{
		foreach (Target target in defenders)
		{
			if (target.pieceConfig.HasPieceType(DataKeys.PieceType.Canine) && !target.pieceConfig.HasPieceType(DataKeys.PieceType.Rootling))
			{
				if (attacker.piece.Team == target.piece.Team)
				{
					int healed = target.piece.effectSink.Heal(5f);
					Notification.ShowHeal(target.piece, target.gameObject, healed);
				}
				CharmToTeam(attacker.piece, target.piece);
				// Charmed canines skip both the damage and the aggro steps below.
				continue;
			}
			Damage.DealDamage(target, new Damage(ability, attacker.piece), targetTile, attacker, pieceAndTurnController, context.boardModel, overkillController);
			if (target.piece.IsCreature() && !target.piece.IsPlayer() && target.piece.Team != Team.None && target.piece.Team != attacker.piece.Team)
			{
				target.EnableEffectState(DataKeys.EffectStateType.Aggroed);
				target.piece.pieceAI.memory.SetChaseTarget(attacker.piece.networkID, 3);
			}
		}
	}

	public static void CharmToTeam(Piece attacker, Piece defender)
	{
		// Captures the team before the change, so it can be compared afterwards to see whether the
		// charm switched sides.
		Team team = defender.Team;
		if (defender.HasEffectState(DataKeys.EffectStateType.Confused))
		{
			defender.DisableEffectState(DataKeys.EffectStateType.Confused);
		}
		if (defender.HasEffectState(DataKeys.EffectStateType.PVPConfused))
		{
			defender.DisableEffectState(DataKeys.EffectStateType.PVPConfused);
		}
		defender.UncharmedBaseTeam = attacker.Team;
		if (GameHub.GetGameMode != GameHub.GameMode.PVP)
		{
			// Outside PVP, a Team.One base team shows a visual-only confused marker; any other
			// base team clears it.
			if (defender.UncharmedBaseTeam == Team.One)
			{
				defender.EnableEffectState(DataKeys.EffectStateType.ConfusedPermanentVisualOnly);
			}
			else
			{
				defender.DisableEffectState(DataKeys.EffectStateType.ConfusedPermanentVisualOnly);
			}
		}
		// Key moves to the attacker only when defender.Team now differs from its value at entry.
		if (defender.Team != team && defender.HasEffectState(DataKeys.EffectStateType.Key))
		{
			attacker.EnableEffectState(DataKeys.EffectStateType.Key);
			defender.DisableEffectState(DataKeys.EffectStateType.Key);
		}
		if (GameHub.GetGameMode == GameHub.GameMode.PVP)
		{
			// In PVP the base plate is refreshed and the name colour follows the new base team.
			defender.GameObject.GetComponent<Boardgame.BoardPiece.BasePlateHandler>()?.UpdateBasePlateColor();
			defender.GameObject.GetComponentInChildren<Boardgame.BoardPiece.AbovePieceInfo>()?.SetNameColor(TeamData.GetColor(defender.UncharmedBaseTeam));
		}
	}
}
