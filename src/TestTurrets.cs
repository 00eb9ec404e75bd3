/*
 * Registers turret and beacon scenarios when the Unity component wakes, using the BrainTest fluent
 * helpers. Each NewTestCase starts a scenario, and the calls after it (piece setup, ability use,
 * turn endings, pauses and health assertions on tagged pieces) describe that scenario. All enemies
 * share one config, so every expected health value is read against the same starting health.
 */
using System;
using Boardgame.BoardEntities;
using Boardgame.Effects;
using static Boardgame.Player;
using Boardgame.Testing;
using Boardgame.Testing.Impl;
using UnityEngine;
using DataKeys;
using static Boardgame.Testing.BrainTest;

public class TestTurrets : MonoBehaviour
{
    void Awake() {
        // Every enemy built from this shared config starts at 10 health, the baseline for all the
        // damage figures below.
        var enemyCfg = ConfigurePieceConfigDTO().SetupEnemy().SetStartHealth(10);
            
        NewTestCase("TestBeaconOfSmite").SetCharacterClass(CharacterClass.Guardian)
            .SetRndAlwaysReturnValue(0)
            .CreatePiece(enemyCfg, TestTag.Tag.Enemy1)
            .CreatePiece(enemyCfg, TestTag.Tag.Enemy2);
        // Moving Enemy2 to (8,8) sets it apart from Enemy1. The asserts expect Enemy2 to lose 1
        // health (10 to 9) while Enemy1 loses 4 (10 to 6).
        GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(8, 8);
        
        CurrentPiece().Action1().UseAbility(AbilityKey.TheBehemoth, N, Dice.Outcome.None);
        CurrentPiece().EndTurn();

        AddPause(1f);
        GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(6);
        GetPiece(TestTag.Tag.Enemy2).AssertHasHealth(9);
        
        // Healing
        NewTestCase("TestBeaconOfHealing").SetCharacterClass(CharacterClass.Guardian)
            .CreatePiece(enemyCfg, TestTag.Tag.Enemy1);
        // Both pieces start at 2. The ward should raise only Player1, from 2 to 5 (a heal of 3),
        // and leave Enemy1 at 2.
        GetPiece(TestTag.Tag.Enemy1).Init().SetHealth(2);
        GetPiece(TestTag.Tag.Player1).Init().SetHealth(2);

        CurrentPiece().Action1().UseAbility(AbilityKey.HealingWard, N*2, Dice.Outcome.None);
        CurrentPiece().EndTurn();
        
        AddPause(1f);
        GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(2);
        GetPiece(TestTag.Tag.Player1).AssertHasHealth(5);
        
        // Healing always heal character with lowest health (1st health) and then distance (2nd distance)
        NewTestCase("TestBeaconOfHealingAlwaysPickLowestHealth").SetCharacterClass(CharacterClass.Guardian)
            .CreatePiece(DataKeys.BoardPieceId.HeroHunter, TestTag.Tag.Player2)
            .CreatePiece(enemyCfg, TestTag.Tag.Enemy1);
        // Player1 and Enemy1 are at 1 and Player2 is at 2. In the first round Player1 goes from 1
        // to 4 while Player2 stays at 2. In the next round Player1 holds at 4 and Player2 goes
        // from 2 to 5, so the lowest-health ally gets a single heal of 3.
        GetPiece(TestTag.Tag.Player1).Init().SetHealth(1);
        GetPiece(TestTag.Tag.Player2).Init().SetHealth(2);
        GetPiece(TestTag.Tag.Enemy1).Init().SetHealth(1);

        CurrentPiece().Action1().UseAbility(AbilityKey.HealingWard, N*2, Dice.Outcome.None);
        CurrentPiece().EndTurn();
        // Play cycles back round to Player1 before each health check.
        EndTurnsUntil(TestTag.Tag.Player1);
        AddPause(1f);
        GetPiece(TestTag.Tag.Player1).AssertHasHealth(4);
        GetPiece(TestTag.Tag.Player2).AssertHasHealth(2);

        CurrentPiece().EndTurn();
        EndTurnsUntil(TestTag.Tag.Player1);
        AddPause(1f);
        GetPiece(TestTag.Tag.Player1).AssertHasHealth(4);
        GetPiece(TestTag.Tag.Player2).AssertHasHealth(5);
        
        
        // Healing don't heal character outside of view range
        NewTestCase("TestBeaconOfHealing_DontWorkOutsideViewRange").SetCharacterClass(CharacterClass.Guardian)
            .CreatePiece(DataKeys.BoardPieceId.HealingBeacon, TestTag.Tag.Enemy2);
        // The callback checks the HealingBeacon's VisionRange stat against 4, the range this
        // scenario depends on.
        CustomFunc(context =>
        {
            // Assert correct vision range
            context.AssertEQ(GetPieceFromTag( TestTag.Tag.Enemy2).GetStat(Stats.Type.VisionRange), 4, "assert visionRange");
        });
        GetPiece(TestTag.Tag.Player1).Init().SetHealth(2);
        CurrentPiece().EndTurn();
        
        AddPause(1f);
        // No ward is placed here, only the beacon piece created at setup, and Player1 is expected
        // to stay at 2.
        GetPiece(TestTag.Tag.Player1).AssertHasHealth(2); // should not heal

        // Turret fire at three enemies
        NewTestCase("TestTurretFireOnThreeEnemies").SetRndAlwaysReturnValue(0)
            .CreatePiece(enemyCfg, TestTag.Tag.Enemy1)
            .CreatePiece(enemyCfg, TestTag.Tag.Enemy2)
            .CreatePiece(enemyCfg, TestTag.Tag.Enemy3);
        CurrentPiece().Action1().UseAbility(AbilityKey.RepeatingBallista, N, Dice.Outcome.None);
        CurrentPiece().EndTurn();
        // With three targets, each enemy drops from 10 to 8.
        GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(8);
        GetPiece(TestTag.Tag.Enemy2).AssertHasHealth(8);
        GetPiece(TestTag.Tag.Enemy3).AssertHasHealth(8);

        // Turret fire on one enemy
        NewTestCase("TestTurretFireOnSingleEnemy").SetRndAlwaysReturnValue(0)
            .CreatePiece(enemyCfg, TestTag.Tag.Enemy1);
        CurrentPiece().Action1().UseAbility(AbilityKey.RepeatingBallista, N, Dice.Outcome.None);
        CurrentPiece().EndTurn();
        // With a single target, the enemy drops from 10 to 4, a loss of 6.
        GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(4);

        // Turret fire on one enemy that dies
        NewTestCase("TestTurretFireOnSingleEnemyThatDies").SetRndAlwaysReturnValue(0)
            .CreatePiece(enemyCfg, TestTag.Tag.Enemy1);
        // Health is set to 2, which is below the 6 damage seen in the single-enemy case.
        GetPiece(TestTag.Tag.Enemy1).Init().SetHealth(2);
        CurrentPiece().Action1().UseAbility(AbilityKey.RepeatingBallista, N, Dice.Outcome.None);
        CurrentPiece().EndTurn();
    }
    
}
