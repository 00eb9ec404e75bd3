/*
 * Registers auto-balancing test cases in Awake. Each case is built from a fluent chain on
 * BrainTest, followed by steps and assertions on the piece tagged Enemy1. Every helper looks up
 * Enemy1 again and calls its effectSink. The Setup helpers install a modifier array with a
 * starting position, the Adjust helpers pick a new entry, and the last two change health or attack
 * damage directly. Each case installs modifiers with a Setup helper before any Adjust call on the
 * same stat, and the expected numbers follow from the shared modifiers array.
 */
using Boardgame.BoardEntities;
using Boardgame.Testing;
using Boardgame.Testing.Impl;
using UnityEngine;
using B = Boardgame.Testing.BrainTest;

public class TestAutoBalancing : MonoBehaviour
{
    /// <summary>
    /// These are passed as the player count, and the assertions treat a value n as selecting
    /// modifiers[n - 1]: modifierIndexHalf (2) picks 0.5 and turns 10 health into 5.
    /// </summary>
    const int modifierIndexTenth = 1;
    const int modifierIndexHalf = 2;
    const int modifierIndexNoModifier = 3;
    const int modifierIndexOnePointTwo = 4;
    const int modifierIndexDouble = 5;

    /// <summary>
    /// Scale factors for counts 1 to 5, in the order the constants above expect;
    /// modifierIndexNoModifier (3) selects 1 and so leaves stats unchanged.
    /// </summary>
    private float[] modifiers = {.1f, .5f, 1f, 1.2f, 2f};

    /// <summary>
    /// Installs the modifiers on Enemy1's health at the neutral entry, plus an extra multiplier
    /// that the first case expects on top of every entry: 10 health reads 20 at once, 10 at 0.5 and
    /// 40 at 2.
    /// </summary>
    private void SetupAutoBalancingHealthWithMultiplier(float multiplier)
    {
        var testPiece = B.GetPieceFromTag(TestTag.Tag.Enemy1);
        testPiece.effectSink.SetAutoBalanceModifiers(Stats.Type.Health, modifiers, modifierIndexNoModifier, multiplier);
    }

    /// <summary>
    /// The unused TestContext parameter lets this be passed to CustomFunc as a method group;
    /// starting at the neutral entry leaves current health as it is.
    /// </summary>
    private void SetupAutoBalancingHealth(TestContext context)
    {
        var testPiece = B.GetPieceFromTag(TestTag.Tag.Enemy1);
        testPiece.effectSink.SetAutoBalanceModifiers(Stats.Type.Health, modifiers, modifierIndexNoModifier);
    }

    /// <summary>
    /// Every entry is 0.8, so any player count scales health by 0.8; with 3 starting health the
    /// tests expect 2, not 2.4.
    /// </summary>
    private void SetupAutoBalancingHealth2(TestContext context)
    {
        var testPiece = B.GetPieceFromTag(TestTag.Tag.Enemy1);
        testPiece.effectSink.SetAutoBalanceModifiers(Stats.Type.Health, new[] { .8f, .8f, .8f, .8f, .8f }, 3);
    }

    /// <summary>
    /// Neutral setup for attack damage instead of health, used by the zero-to-one case.
    /// </summary>
    private void SetupAutoBalancingAttackDamage(TestContext context)
    {
        var testPiece = B.GetPieceFromTag(TestTag.Tag.Enemy1);
        testPiece.effectSink.SetAutoBalanceModifiers(Stats.Type.AttackDamage, modifiers, modifierIndexNoModifier);
    }
        
    /// <summary>
    /// Callers pass the index constants, or 0, as the player count.
    /// </summary>
    private void AdjustAutoBalancingHealth(int numPlayers)
    {
        var testPiece = B.GetPieceFromTag(TestTag.Tag.Enemy1);
        testPiece.effectSink.UpdateAutoBalance(Stats.Type.Health, numPlayers);
    }

    private void AdjustAutoBalancingAttackDamage(int numPlayers)
    {
        var testPiece = B.GetPieceFromTag(TestTag.Tag.Enemy1);
        testPiece.effectSink.UpdateAutoBalance(Stats.Type.AttackDamage, numPlayers);
    }

    /// <summary>
    /// Removes health directly, without an attack, so the PieceWith3 cases can bring a scaled piece
    /// down to exactly 0.
    /// </summary>
    private void SubtractHealth(int i)
    {
        B.GetPieceFromTag(TestTag.Tag.Enemy1).effectSink.SubtractHealth(i);
    }

    /// <summary>
    /// Writes the base value of Enemy1's attack damage; any result of TrySetStatBaseValue is
    /// discarded.
    /// </summary>
    private void SetAttackDamageBaseValue(float value)
    {
        B.GetPieceFromTag(TestTag.Tag.Enemy1).effectSink.TrySetStatBaseValue(Stats.Type.AttackDamage, value);
    }

    /// <summary>
    /// Each NewTestCase starts a new case, and the B calls after it add steps to that case in
    /// order.
    /// </summary>
    private void Awake()
    {
        // Three enemy configs that differ only in starting health, reused across the cases below.
        var config_health_10 = B.ConfigurePieceConfigDTO().SetupEnemy().SetStartHealth(10);
        var config_health_1 = B.ConfigurePieceConfigDTO().SetupEnemy().SetStartHealth(1);
        var config_health_3 = B.ConfigurePieceConfigDTO().SetupEnemy().SetStartHealth(3);

        B.NewTestCase("AutoBalancing_EnemyWith200%MaxHealthMultiplier_MaxHealthMultiplierStacksOnTopOfAll4PlayerCountVariations")
            .SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
            .DisableEnemyAI()
            .CreatePiece(config_health_10, TestTag.Tag.Enemy1);

        B.GetPiece(TestTag.Tag.Enemy1).Init();
        B.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(10);

        // CustomFunc runs the helper as a step of the current case, between the surrounding
        // assertions.
        B.CustomFunc(context => SetupAutoBalancingHealthWithMultiplier(2));
        B.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(20);

        // The extra multiplier still applies: 10 * 0.5 * 2 = 10, then 10 * 2 * 2 = 40.
        B.CustomFunc(context => AdjustAutoBalancingHealth(modifierIndexHalf));
        B.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(10);

        B.CustomFunc(context => AdjustAutoBalancingHealth(modifierIndexDouble));
        B.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(40);


        B.NewTestCase("TestAutoBalancing_Basics")
            .SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
            .DisableEnemyAI()
            .CreatePiece(config_health_10, TestTag.Tag.Enemy1);

        B.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(10);

        B.CustomFunc(SetupAutoBalancingHealth);
        B.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(10);

        // Both values come from the starting 10, not from the previous result: 10 * 0.5 = 5, then
        // 10 * 2 = 20 rather than 5 * 2.
        B.CustomFunc(context => AdjustAutoBalancingHealth(modifierIndexHalf));
        B.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(5);

        B.CustomFunc(context => AdjustAutoBalancingHealth(modifierIndexDouble));
        B.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(20);

        B.NewTestCase("TestAutobalancing_Enemy1Hp_DONT_DIE_1player")
            .SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
            .DisableEnemyAI()
            .CreatePiece(config_health_1, TestTag.Tag.Enemy1);
        B.CustomFunc(SetupAutoBalancingHealth);
        B.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(1);

        // At 1 health, 0.1 would give 0.1; the test expects scaling down to keep the piece at 1,
        // and doubling to give 2.
        B.CustomFunc(context => AdjustAutoBalancingHealth(modifierIndexTenth));
        B.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(1);
        B.CustomFunc(context => AdjustAutoBalancingHealth(modifierIndexNoModifier));
        B.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(1);
        B.CustomFunc(context => AdjustAutoBalancingHealth(modifierIndexDouble));
        B.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(2);

        B.NewTestCase("TestAutoBalancing_ExsistingDamageScalesUpWithAutoBalancing")
            .SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
            .DisableEnemyAI()
            .CreatePiece(config_health_10, TestTag.Tag.Enemy1);
            
        // Player1 hits for 2, leaving Enemy1 at 8 of 10; doubling then expects 16, so damage
        // already taken grows with the scale too.
        B.GetPiece(TestTag.Tag.Player1).Init().SetStat(Stats.Type.AttackDamage, 2);
        B.CustomFunc(SetupAutoBalancingHealth);
        B.CurrentPiece().Action1().Attack(B.N, Dice.Outcome.Hit);
        B.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(8);
        B.CustomFunc(context => AdjustAutoBalancingHealth(modifierIndexDouble));
        B.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(16);

        B.NewTestCase("TestAutoBalancing_ScalingDownNeverKillsAUnit")
            .SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
            .DisableEnemyAI()
            .CreatePiece(config_health_10, TestTag.Tag.Enemy1);
        B.GetPiece(TestTag.Tag.Player1).Init().SetStat(Stats.Type.AttackDamage, 1);
        B.CustomFunc(SetupAutoBalancingHealth);
        // Scales to 1.2, then forces health to 2 and subtracts 1, so Enemy1 sits at 1 health under
        // a modifier above 1.
        B.CustomFunc(context => AdjustAutoBalancingHealth(modifierIndexOnePointTwo));
        B.GetPiece(TestTag.Tag.Enemy1).Init().SetStat(Stats.Type.Health, 2);
        B.CustomFunc(context => SubtractHealth(1));
        B.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(1);

        // Scaling to 0.1 would take 1 health below 1; the test expects it to stay at 1, while a
        // real 1-damage hit still kills.
        B.CustomFunc(context => AdjustAutoBalancingHealth(modifierIndexTenth));
        B.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(1);
        B.CurrentPiece().Action1().Attack(B.N, Dice.Outcome.Hit);
        B.GetPiece(TestTag.Tag.Enemy1).AssertIsDead();

        B.NewTestCase("TestAutoBalancing_ScalingDownDoesNotIncreaseStatFromZeroToOne")
            .SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
            .DisableEnemyAI()
            .CreatePiece(config_health_10, TestTag.Tag.Enemy1);
        B.CustomFunc(SetupAutoBalancingAttackDamage);
        // Base 1 at the neutral entry, then 1.2, then base 0.4: both 0.4 * 1.2 = 0.48 and 0.4 *
        // 0.1 = 0.04 are expected to read 0, so scaling does not raise a stat from 0 to 1.
        B.CustomFunc(context => SetAttackDamageBaseValue(1f));
        B.CustomFunc(context => AdjustAutoBalancingAttackDamage(modifierIndexOnePointTwo));
        B.CustomFunc(context => SetAttackDamageBaseValue(0.4f));
        B.GetPiece(TestTag.Tag.Enemy1).AssertStat(Stats.Type.AttackDamage, 0);
        B.CustomFunc(context => AdjustAutoBalancingAttackDamage(modifierIndexTenth));
        B.GetPiece(TestTag.Tag.Enemy1).AssertStat(Stats.Type.AttackDamage, 0);


        B.NewTestCase("TestAutoBalancing_AttackAlwaysDealsFixedDamageToScaledUnit")
            .SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
            .DisableEnemyAI()
            .CreatePiece(config_health_10, TestTag.Tag.Enemy1);
        // Each 1-damage hit removes exactly 1 at any scale (10 to 9, 5 to 4, 14 to 13); the values
        // 5, 14 and 7 come from the auto-balance updates alone.
        B.GetPiece(TestTag.Tag.Player1).Init().SetStat(Stats.Type.AttackDamage, 1);
       
        B.CustomFunc(SetupAutoBalancingHealth);
        B.CurrentPiece().Action1().Attack(B.N, Dice.Outcome.Hit); // HP before attack = 10 (1p), after attack = 9
        B.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(9);
        B.CustomFunc(context => AdjustAutoBalancingHealth(modifierIndexHalf));
        B.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(5);

        B.CurrentPiece().Action2().Attack(B.N, Dice.Outcome.Hit); //HP after attack = 4
        B.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(4);
        
        // Player1 has already used Action1 and Action2, so turns are ended until Player1 is
        // current again before its next Action1.
        B.EndTurnsUntil(TestTag.Tag.Player1);
        B.CustomFunc(context => AdjustAutoBalancingHealth(modifierIndexDouble));
        B.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(14);

        B.CurrentPiece().Action1().Attack(B.N, Dice.Outcome.Hit);
        B.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(13);
        B.CustomFunc(context => AdjustAutoBalancingHealth(modifierIndexNoModifier));
        B.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(7); //13 - 2 - 4

        B.NewTestCase("TestAutoBalancing_handleNoPlayers")
            .SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
            .DisableEnemyAI()
            .CreatePiece(config_health_10, TestTag.Tag.Enemy1);

        B.CustomFunc(SetupAutoBalancingHealth); 
        // A player count of 0 has no entry under the n - 1 mapping; the test expects health to
        // stay at 10.
        B.CustomFunc(context => AdjustAutoBalancingHealth(0));
        B.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(10);

        B.NewTestCase("TestAutoBalancing_PieceWith3")
            .SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
            .DisableEnemyAI()
            .CreatePiece(config_health_3, TestTag.Tag.Enemy1);
        B.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(3);

        B.CustomFunc(SetupAutoBalancingHealth2);
        B.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(2); // 3 * 0.8
        // Unlike scaling, direct subtraction may reach 0: here 2 is removed at once, and the next
        // case removes 1 twice, both ending at 0.
        B.CustomFunc(context => SubtractHealth(2));
        B.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(0); 

        B.NewTestCase("TestAutoBalancing_PieceWith3_2")
            .SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
            .DisableEnemyAI()
            .CreatePiece(config_health_3, TestTag.Tag.Enemy1);
        B.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(3);

        B.CustomFunc(SetupAutoBalancingHealth2);
        B.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(2); // 3 * 0.8
        B.CustomFunc(context => SubtractHealth(1));
        B.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(1); 

        B.CustomFunc(context => SubtractHealth(1));
        B.GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(0);
    }

}
