/*
 * Heals one or more pieces by building a ParallelSequence with one HealSequence node per target.
 * When HealAllAllies is set, the targets are the pieces that pass the ability's IsValidTarget
 * check for the attacker's team. In PVP these are drawn from that team's player pieces, and
 * otherwise from all pieces. When it is not set, each defender is a target. Each node does all its
 * work in a single Tick: it skips petrified pieces, picks the normal or downed amount, heals
 * through effectSink, clears three effect states, lifts the downed state and shows a heal
 * notification.
 */
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Sequence;
using UnityEngine;
using Utils;

namespace Boardgame.GameplayEffects
{
	public class Heal : GameplaySequence
	{
		internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
		{
			var parallelSequence = new ParallelSequence();
			var targets = abilityContext.defenders;
			var healAbility = Ability.abilityHeal;
			var healAmount = healAbility.GetHealAmount();
			// Downed pieces may get a different amount; with isTargetDowned the downed
			// portion is counted in.
			var healAmountIfDowned = healAbility.GetHealAmount(isTargetDowned: true);
			if (healAbility.HealAllAllies)
			{
				// The ability named by the damage's key filters the targets and is passed on as
				// the ability that lifts the downed state.
				var ability = AbilityFactory.GetAbility(abilityContext.damage.AbilityKey);
				var allFriendlyPieces = new List<Piece>();
				if (GameHub.GetGameMode == GameHub.GameMode.PVP)
				{
					allFriendlyPieces.AddRange(gameContext.pieceAndTurnController.GetPlayerPiecesInTeam(abilityContext.attacker.piece.Team));
				}
				else
				{
					allFriendlyPieces.AddRange(gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All));
				}
				foreach (var allFriendlyPiece in allFriendlyPieces)
				{
					if (ability.IsValidTarget(allFriendlyPiece, abilityContext.attacker.piece.Team))
					{
						parallelSequence.AddSequence(new HealSequence(allFriendlyPiece, healAmount, gameContext.pieceAndTurnController, abilityContext, ability, healAmountIfDowned));
					}
				}
			}
			else
			{
				for (int i = 0; i < targets.Length; i++)
				{
					parallelSequence.AddSequence(new HealSequence(targets[i].piece, healAmount, gameContext.pieceAndTurnController, abilityContext, Ability, healAmountIfDowned));
				}
			}
			return parallelSequence;
		}

		public class HealSequence : SequenceNode
		{
			private readonly Piece pieceToHeal;
			private readonly int healAmount;
			private readonly int healAmountIfDowned;
			private readonly PieceAndTurnController pieceAndTurnController;
			private readonly AbilityContext abilityContext;
			private readonly Ability ability;
			private bool isDone = false;
			
			public HealSequence(Piece pieceToHeal, int healAmount, PieceAndTurnController pieceAndTurnController, AbilityContext abilityContext, Ability ability, int healAmountIfDowned = -1) 
			{
				this.pieceToHeal = pieceToHeal;
				this.healAmount = healAmount;
				// A negative value, including the default -1, means downed pieces get healAmount;
				// for example (5, -1) stores 5 for both amounts.
				this.healAmountIfDowned = healAmountIfDowned < 0 ? healAmount : healAmountIfDowned;
				this.pieceAndTurnController = pieceAndTurnController;
				this.abilityContext = abilityContext;
				this.ability = ability;
			}
			
			public HealSequence(Piece pieceToHeal, int healAmount, PieceAndTurnController pieceAndTurnController, int healAmountIfDowned = -1) 
			{
				this.pieceToHeal = pieceToHeal;
				this.healAmount = healAmount;
				this.healAmountIfDowned = healAmountIfDowned < 0 ? healAmount : healAmountIfDowned;
				this.pieceAndTurnController = pieceAndTurnController;
			}

			public override void Tick()
			{
				// Set first so the node still completes when one of the early returns below fires.
				isDone = true;

				if (pieceToHeal.HasEffectState(DataKeys.EffectStateType.Petrified)) return;
				
				pieceToHeal.EnableEffectState(DataKeys.EffectStateType.Heal, -1);
				
				var isDowned = pieceToHeal.HasEffectState(DataKeys.EffectStateType.Downed);
				var amount = isDowned ? healAmountIfDowned : healAmount;
				// A downed piece with a zero downed amount is left as it is, although the Heal
				// state was already enabled above.
				if (isDowned && amount == 0)   return;
				
				var actualHealedAmount = pieceToHeal.effectSink.Heal(amount);
				
				pieceToHeal.DisableEffectState(DataKeys.EffectStateType.Diseased);
				pieceToHeal.DisableEffectState(DataKeys.EffectStateType.Thorns);
				pieceToHeal.DisableEffectState(DataKeys.EffectStateType.CorruptedRage);
				// Nodes built with the constructor that takes no AbilityContext have a null
				// abilityContext, so the exception is caught and logged and SetIsDowned is
				// skipped.
				try
				{
					if (abilityContext.attacker.piece != null)
						pieceToHeal.SetIsDowned(false, pieceAndTurnController, abilityContext.attacker.piece, ability != null ? ability.abilityKey : (DataKeys.AbilityKey)999);
				}
				catch
				{
					Debug.LogError("AbilityContext not passed through to heal sequence.");
				}

				GameObject pieceGo = pieceToHeal.GameObject;
				if (pieceGo != null)
				{
					Notification.ShowHeal(pieceToHeal, pieceGo, actualHealedAmount);
				}
			}

			public override bool IsDone() => isDone;
		}
	}
}
