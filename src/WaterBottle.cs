/*
 * Builds either a self-heal or a thrown-bottle sequence, depending on whether the target tile is
 * the caster's own. Self-targeting plays a potion animation, clears the ability's listed statuses
 * and heals through WaterBottleHealSequence. Any other tile plays a throw animation followed by
 * the spell's init, buildup, projectile and hit steps.
 */
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.GameplayEffects;
using Boardgame.Sequence;
using RGEditor;
using UnityEngine;

public class WaterBottle : GameplaySequence {

	internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext) {
		SequentialSequence sequence = new SequentialSequence();
		Target caster = abilityContext.attacker;
		if (abilityContext.targetTile == caster.piecePosition){
			int healAmount = Ability.abilityHeal.GetHealAmount(false);
			sequence.AddSequence(new LambdaSequenceNode(() => {
				caster.piece.TriggerPieceAnimation("Potion");
			}));
			// These statuses are cleared while the sequence is being built, before the animation
			// or the heal plays.
			foreach (DataKeys.EffectStateType effectState in Ability.disableStatusesOnTarget) {
				caster.piece.DisableEffectState(effectState);
			}
			sequence.AddSequence(new WaterBottleHealSequence(caster.piece, healAmount, gameContext.pieceAndTurnController));
		}else{
			SpellSequence spellSequence = GetComponent<SpellSequence>();
			sequence.AddSequence(new LambdaSequenceNode(() => {
				caster.piece.TriggerPieceAnimation("Throw");
			}));
			sequence.AddSequence(spellSequence.GetInitSequence(abilityContext));
			sequence.AddSequence(spellSequence.GetBuildupSequence(abilityContext));
			sequence.AddSequence(spellSequence.GetProjectileSequence(abilityContext));
			sequence.AddSequence(spellSequence.GetHitSequence(gameContext, abilityContext));
		}
		
		return sequence;
	}

	/// <summary>
	/// Single-tick node: its first Tick finishes it and applies the heal once.
	/// </summary>
	public class WaterBottleHealSequence : SequenceNode {
		private bool isDone;

		private readonly Piece pieceToHeal;
		private readonly int healAmount;
		private readonly int healAmountIfDowned;
		private PieceAndTurnController pieceAndTurnController;

		public WaterBottleHealSequence(Piece pieceToHeal, int healAmount, PieceAndTurnController pieceAndTurnController, int healAmountIfDowned = -1) {
			this.pieceToHeal = pieceToHeal;
			this.healAmount = healAmount;
			// A negative value, including the default -1, makes downed pieces heal by healAmount
			// too.
			this.healAmountIfDowned = healAmountIfDowned < 0 ? healAmount : healAmountIfDowned;
			this.pieceAndTurnController = pieceAndTurnController;
		}

		public override void Tick() {
			isDone = true;
			// Petrified pieces get nothing, not even the Heal state.
			if (pieceToHeal.HasEffectState(DataKeys.EffectStateType.Petrified))
				return;
			pieceToHeal.EnableEffectState(DataKeys.EffectStateType.Heal);
			
			bool isDowned = pieceToHeal.HasEffectState(DataKeys.EffectStateType.Downed);
			int healingToDo = isDowned ? healAmountIfDowned : healAmount;
			// A downed piece with a zero downed amount keeps the Heal state but stays downed, as
			// with healAmount 5 and healAmountIfDowned 0.
			if (isDowned && healingToDo == 0) {
				return;
			}
			// The notification shows the amount returned by Heal rather than healingToDo.
			int totalHealAmount = pieceToHeal.effectSink.Heal(healingToDo);
			pieceToHeal.SetIsDowned(false, pieceAndTurnController);
			GameObject pieceGameObject = pieceToHeal.GameObject;
			if (pieceGameObject != null) {
				Notification.ShowHeal(pieceToHeal, pieceGameObject, totalHealAmount);
			}
		}

		public override bool IsDone() {
			return isDone;
		}
	}
}
