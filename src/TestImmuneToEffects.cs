/*
 * Registers four scripted board-game test cases in Awake through the BrainTest helper, each
 * checking which pieces resist which status effects. Each NewTestCase call starts a named case.
 * The calls that follow it, up to the next NewTestCase, set piece state, use abilities and assert
 * the resulting effects or health. Order matters within a case: state is set first, actions follow
 * in turn order, and the assertions read what those actions left behind.
 */
using UnityEngine;
using Boardgame.BoardEntities;
using Boardgame.Testing.Impl;
using Boardgame.Utils;
using Boardgame.Testing;

public class TestImmuneToEffects : MonoBehaviour {
	private void Awake() {
		// Player1 holds Invulnerable3 before acting, so its own Overcharge must still land while
		// the enemy's Corrupt must not add CorruptedRage.
		BrainTest.NewTestCase("StatusEffectInvincible_PlayerIsInvincible_OnlyPositiveEffectsCanBeAppliedToPlayerWhenInvincible").DisableEnemyAI()
			.SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
			.CreatePiece(DataKeys.BoardPieceId.ReptileMutantWizard, TestTag.Tag.Enemy1);
		BrainTest.GetPiece(TestTag.Tag.Player1).Init()
			.SetStatusEffect(DataKeys.EffectStateType.Invulnerable3, -1);
		BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Overcharge, BrainTest.SELF);
		// Ends turns until Enemy1 is current, so that Enemy1 casts Corrupt rather than the player.
		BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
		BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Corrupt, BrainTest.S * 3);
		BrainTest.GetPiece(TestTag.Tag.Player1).AssertDontHaveEffectState(DataKeys.EffectStateType.CorruptedRage);
		BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasEffectState(DataKeys.EffectStateType.Invulnerable3, -1);
		BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasEffectState(DataKeys.EffectStateType.Overcharge, -1);
		BrainTest.AddPause(5f);

		BrainTest.NewTestCase("StatusEffectInvincible_PlayerHasBothNegativeAndPositiveStatusEffects_ApplyingInvincibilityRemovesOnlyNegativeStatusEffects").DisableEnemyAI()
			.SetCharacterClass(DataKeys.CharacterClass.Sorcerer);
		// After AdamantPotion, two of these four effects must be gone (Weaken1Turn, CorruptedRage)
		// and two must remain (Courageous, Stealthed), alongside the new Invulnerable3.
		BrainTest.GetPiece(TestTag.Tag.Player1).Init()
			.SetStatusEffect(DataKeys.EffectStateType.Weaken1Turn, -1)
			.SetStatusEffect(DataKeys.EffectStateType.CorruptedRage, -1)
			.SetStatusEffect(DataKeys.EffectStateType.Courageous, -1)
			.SetStatusEffect(DataKeys.EffectStateType.Stealthed, -1);
		BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.AdamantPotion, BrainTest.SELF);
		BrainTest.GetPiece(TestTag.Tag.Player1).AssertDontHaveEffectState(DataKeys.EffectStateType.Weaken1Turn);
		BrainTest.GetPiece(TestTag.Tag.Player1).AssertDontHaveEffectState(DataKeys.EffectStateType.CorruptedRage);
		BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasEffectState(DataKeys.EffectStateType.Invulnerable3, -1);
		BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasEffectState(DataKeys.EffectStateType.Courageous, -1);
		BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasEffectState(DataKeys.EffectStateType.Stealthed, -1);
		BrainTest.AddPause(5f);

		BrainTest.NewTestCase("StatusEffectPetrify_OnePlayerIsInvincibleAnotherIsNot_PetrifyCanBeAppliedOnlyIfPlayerIsNotInvincible").DisableEnemyAI()
			.SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
			.CreatePiece(DataKeys.BoardPieceId.HeroSorcerer, TestTag.Tag.Player2)
			.CreatePiece(DataKeys.BoardPieceId.Gorgon, TestTag.Tag.Enemy1);
		// Only Player1 drinks the potion; the Gorgon then casts Petrify at BrainTest.N scaled by 3
		// and at BrainTest.S scaled by 3, and only Player2 may end up Petrified.
		BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.AdamantPotion, BrainTest.SELF);
		BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);
		BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Petrify, BrainTest.N * 3);
		BrainTest.CurrentPiece().Action2().UseAbility(DataKeys.AbilityKey.Petrify, BrainTest.S * 3);
		BrainTest.GetPiece(TestTag.Tag.Player1).AssertDontHaveEffectState(DataKeys.EffectStateType.Petrified);
		BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasEffectState(DataKeys.EffectStateType.Invulnerable3, -1);
		BrainTest.GetPiece(TestTag.Tag.Player2).AssertHasEffectState(DataKeys.EffectStateType.Petrified, -1);

		BrainTest.NewTestCase("AssertCaveTrollImmuneToZap").DisableEnemyAI()
			.SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
			.CreatePiece(DataKeys.BoardPieceId.Cavetroll, TestTag.Tag.Enemy1);
		// Health starts at 4 and the assert expects 3, so Zap must still deal 1 damage while
		// Stunned stays absent.
		BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetHealth(4);
		BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Zap, BrainTest.N * 3);
		BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(3);
		BrainTest.GetPiece(TestTag.Tag.Enemy1).AssertDontHaveEffectState(DataKeys.EffectStateType.Stunned);
		BrainTest.AddPause(5f);
	}
}
