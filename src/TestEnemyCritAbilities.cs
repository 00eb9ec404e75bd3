/*
 * Registers scripted board tests from Unity's Awake, each begun with BrainTest.NewTestCase and
 * driven by the static BrainTest calls after it. One StubbedRandom with enemyMissReturnValue set
 * is shared by every case. The first two cases give an enemy attacker 1 attack damage, end the
 * turn, and check which of two other enemies lost health. The remaining cases pair the player with
 * one enemy, advance turns until that enemy is current, fire one named ability with the outcome
 * fixed to Miss, and assert the player kept 10 health or lacks a given effect state.
 */
using System;
using Boardgame.BoardEntities;
using Boardgame.Testing;
using DataKeys;
using UnityEngine;
using Utils;

public class TestEnemyCritAbilities : MonoBehaviour
{
	/// <summary>
	/// Each block below starts a new case with NewTestCase and then scripts and checks it through
	/// the BrainTest calls that follow it.
	/// </summary>
	private void Awake()
	{
		// This single stub instance is handed to every case through SetMockedRng, so changing
		// enemyMissReturnValue here changes the setup of all cases in this file.
		StubbedRandom mockRng = new StubbedRandom(0f);
		mockRng.enemyMissReturnValue = true;
		
		// One configurer describes an enemy with 10 starting health and is passed to two
		// CreatePiece calls, so Enemy2 and Enemy3 start identical and the checks below can tell
		// them apart only by damage taken.
		BrainTest.PieceConfigDTOConfigurer t = BrainTest.ConfigurePieceConfigDTO().SetupEnemy().SetStartHealth(10);

		BrainTest.NewTestCase("RatMeleeAttackMiss_HitsOtherEnemy", 1)
			.CreatePiece(BoardPieceId.Rat, TestTag.Tag.Enemy1)
			.CreatePiece(t, TestTag.Tag.Enemy2)
			.CreatePiece(t, TestTag.Tag.Enemy3)
			.SetCharacterClass(CharacterClass.Guardian)
			.SetMockedRng(mockRng);
		
		// Setting attack damage to 1 makes the expected loss exact: one hit on a 10-health piece
		// leaves it at 9.
		BrainTest
			.GetPiece(TestTag.Tag.Enemy1).Init().SetStat(Stats.Type.AttackDamage, 1);
		BrainTest.AddPause(1f);
		// The health checks come after EndTurn, so they see the board after the turn has ended.
		BrainTest.CurrentPiece().EndTurn();

		// Enemy3 at 9 means it took the single point of damage (10 - 1); Enemy2 at 10 means it was
		// not hit at all.
		BrainTest.GetPiece(TestTag.Tag.Enemy3).AssertHasHealth(9);
		BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertHasHealth(10);


		// Same setup as the Rat case but with the ranged GoblinRanger as the attacker, so the same
		// 9 and 10 expectations apply.
		BrainTest.NewTestCase("GoblinArcherRangedAttackMiss_HitsOtherEnemy", 1)
			.CreatePiece(BoardPieceId.GoblinRanger, TestTag.Tag.Enemy1)
			.CreatePiece(t, TestTag.Tag.Enemy2)
			.CreatePiece(t, TestTag.Tag.Enemy3)
			.SetCharacterClass(CharacterClass.Guardian)
			.SetMockedRng(mockRng);
		
		BrainTest
			.GetPiece(TestTag.Tag.Enemy1).Init().SetStat(Stats.Type.AttackDamage, 1);
		BrainTest.AddPause(1f);
		BrainTest.CurrentPiece().EndTurn();

		BrainTest.GetPiece(TestTag.Tag.Enemy3).AssertHasHealth(9);
		BrainTest.GetPiece(TestTag.Tag.Enemy2).AssertHasHealth(10);



		// From here on each case has only the player and one enemy, with enemy AI disabled so the
		// enemy acts only through the scripted Action1 call.
		BrainTest.NewTestCase("TestCritDiseasedBite")
			.SetMockedRng(mockRng)
			.SetCharacterClass(CharacterClass.Hunter)
			.CreatePiece(BoardPieceId.Rat, TestTag.Tag.Enemy1)
			.DisableEnemyAI();

		// Player1 is fetched by tag rather than created in the chain; its health is set to 10 so
		// the later AssertHasHealth(10) shows no damage was applied.
		BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(10);
		// EndTurnsUntil advances turns until Enemy1 is current, so CurrentPiece() on the next line
		// refers to the enemy, not the player.
		BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);

		// The target is three tiles south of the acting piece (BrainTest.S * 3), and
		// Dice.Outcome.Miss fixes the roll for this use of the ability.
		BrainTest.CurrentPiece().Action1()
			.UseAbility(AbilityKey.DiseasedBite, BrainTest.S * 3, Dice.Outcome.Miss);
		BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(10);

		
		BrainTest.NewTestCase("TestCritLeechMelee")
			.SetCharacterClass(CharacterClass.Hunter)
			.SetMockedRng(mockRng)
			.CreatePiece(BoardPieceId.ScabRat, TestTag.Tag.Enemy1)
			.DisableEnemyAI();

		BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(10);
		BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);

		BrainTest.CurrentPiece().Action1()
			.UseAbility(AbilityKey.LeechMelee, BrainTest.S * 3, Dice.Outcome.Miss);
		BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(10);

		BrainTest.NewTestCase("TestCritEnemyMelee")
			.SetCharacterClass(CharacterClass.Hunter)
			.SetMockedRng(mockRng)
			.CreatePiece(BoardPieceId.GoblinFighter, TestTag.Tag.Enemy1)
			.DisableEnemyAI();

		BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(10);
		BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);

		BrainTest.CurrentPiece().Action1()
			.UseAbility(AbilityKey.EnemyMelee, BrainTest.S * 3, Dice.Outcome.Miss);
		BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(10);


		BrainTest.NewTestCase("TestCritEnemyArrow")
			.SetCharacterClass(CharacterClass.Hunter)
			.SetMockedRng(mockRng)
			.CreatePiece(BoardPieceId.GoblinRanger, TestTag.Tag.Enemy1)
			.DisableEnemyAI();

		BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(10);
		BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);

		BrainTest.CurrentPiece().Action1()
			.UseAbility(AbilityKey.EnemyArrow, BrainTest.S * 3, Dice.Outcome.Miss);
		BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(10);


		BrainTest.NewTestCase("TestCritWeaken")
			.SetCharacterClass(CharacterClass.Hunter)
			.SetMockedRng(mockRng)
			.CreatePiece(BoardPieceId.GoblinChieftan, TestTag.Tag.Enemy1)
			.DisableEnemyAI();

		BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(10);
		BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);

		BrainTest.CurrentPiece().Action1()
			.UseAbility(AbilityKey.Weaken, BrainTest.S * 3, Dice.Outcome.Miss);
		// Here the check is that Player1 does not carry Weaken1Turn after the missed use, rather
		// than a health value.
		BrainTest.GetPiece(TestTag.Tag.Player1).AssertDontHaveEffectState(EffectStateType.Weaken1Turn);


		BrainTest.NewTestCase("TestCritEnemyKnockbackMelee")
			.SetCharacterClass(CharacterClass.Hunter)
			.SetMockedRng(mockRng)
			.CreatePiece(BoardPieceId.Cavetroll, TestTag.Tag.Enemy1)
			.DisableEnemyAI();

		BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(10);
		BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);

		BrainTest.CurrentPiece().Action1()
			.UseAbility(AbilityKey.EnemyKnockbackMelee, BrainTest.S * 3, Dice.Outcome.Miss);
		BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(10);


		BrainTest.NewTestCase("TestCritEnemyArrowSnipe")
			.SetCharacterClass(CharacterClass.Hunter)
			.SetMockedRng(mockRng)
			.CreatePiece(BoardPieceId.ElvenArcher,
				TestTag.Tag.Enemy1)
			.DisableEnemyAI();

		BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(10);
		BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);

		BrainTest.CurrentPiece().Action1()
			.UseAbility(AbilityKey.EnemyArrowSnipe, BrainTest.S * 3, Dice.Outcome.Miss);
		BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(10);


		// GiantSlime is used for both DiseasedBiteKnockback and AcidSpit; each case creates its
		// own piece through its own NewTestCase.
		BrainTest.NewTestCase("TestCritDiseasedBiteKnockback")
			.SetMockedRng(mockRng)
			.SetCharacterClass(CharacterClass.Hunter)
			.CreatePiece(BoardPieceId.GiantSlime, TestTag.Tag.Enemy1)
			.DisableEnemyAI();

		BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(10);
		BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);

		BrainTest.CurrentPiece().Action1()
			.UseAbility(AbilityKey.DiseasedBiteKnockback, BrainTest.S * 3, Dice.Outcome.Miss);
		BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(10);


		BrainTest.NewTestCase("TestCritAcidSpit")
			.SetMockedRng(mockRng)
			.SetCharacterClass(CharacterClass.Hunter)
			.CreatePiece(BoardPieceId.GiantSlime, TestTag.Tag.Enemy1)
			.DisableEnemyAI();

		BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(10);
		BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);

		BrainTest.CurrentPiece().Action1()
			.UseAbility(AbilityKey.AcidSpit, BrainTest.S * 3, Dice.Outcome.Miss);
		BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(10);


		BrainTest.NewTestCase("TestCritWebshot")
			.SetCharacterClass(CharacterClass.Hunter)
			.SetMockedRng(mockRng)
			.CreatePiece(BoardPieceId.GiantSpider, TestTag.Tag.Enemy1)
			.DisableEnemyAI();

		BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(10);
		BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);

		BrainTest.CurrentPiece().Action1()
			.UseAbility(AbilityKey.SpiderWebshot, BrainTest.S * 3, Dice.Outcome.Miss);
		// As with Weaken, this case checks the absence of an effect state, Tangled, instead of
		// health.
		BrainTest.GetPiece(TestTag.Tag.Player1).AssertDontHaveEffectState(EffectStateType.Tangled);


		BrainTest.NewTestCase("TestCritEnemyFireball")
			.SetCharacterClass(CharacterClass.Hunter)
			.SetMockedRng(mockRng)
			.CreatePiece(BoardPieceId.FireElemental, TestTag.Tag.Enemy1)
			.DisableEnemyAI();

		BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(10);
		BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);

		BrainTest.CurrentPiece().Action1()
			.UseAbility(AbilityKey.EnemyFireball, BrainTest.S * 3, Dice.Outcome.Miss);
		BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(10);


		BrainTest.NewTestCase("TestCritEnemyFrostball")
			.SetCharacterClass(CharacterClass.Hunter)
			.SetMockedRng(mockRng)
			.CreatePiece(BoardPieceId.IceElemental, TestTag.Tag.Enemy1)
			.DisableEnemyAI();

		BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(10);
		BrainTest.EndTurnsUntil(TestTag.Tag.Enemy1);

		BrainTest.CurrentPiece().Action1()
			.UseAbility(AbilityKey.EnemyFrostball, BrainTest.S * 3, Dice.Outcome.Miss);
		// As in the other single-ability cases, 10 is the health set before the ability, so any
		// damage from the missed use would fail this check.
		BrainTest.GetPiece(TestTag.Tag.Player1).AssertHasHealth(10);
	}
}
