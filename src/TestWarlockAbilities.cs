/*
 * Registers, from Awake, a series of BrainTest scenarios for the Warlock class. They cover how
 * minion experience and level change, the boosted level-4 state expiring, experience resetting on
 * death and respawn, minion charge paths and portals, and the AI memory a charge leaves on the
 * minion. Each scenario opens with BrainTest.NewTestCase, configures pieces through the fluent
 * builder, places them, then issues actions and assertions in order; the calls after one
 * NewTestCase make up that scenario until the next opens. The private helpers wrap association,
 * levelling, experience seeding and checks in BrainTest.CustomFunc, so they run as steps in that
 * written order against BrainTest.gameContext. Experience checks go through MinionHelper and
 * compare a raw amount converted per level, not a stored number.
 */
using System;
using System.Linq;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.AI;
using Boardgame.Data;
using Boardgame.Testing;
using Boardgame.Testing.Impl;
using UnityEngine;
using static Boardgame.Board.TileEffect;
using DataKeys;
using static StatusEffectsConfig;
using static TestTag.Tag;

public class TestWarlockAbilities : MonoBehaviour
{
    /// <summary>
    /// Seeded experience just under 1, so that in the OneMoreExpPoint scenarios the next award is
    /// expected to carry the minion over a level boundary, as the level assertions after the attack
    /// require. It is written raw through SetMinionExperiencePoints, while AssertMinionExperience
    /// converts its expected amount per level.
    /// </summary>
    private const float expAlmostFull = 0.9999f;

    /// <summary>
    /// All scenarios are declared in this single Awake pass, and they appear to BrainTest in the
    /// order written here. Every scenario repeats its own full setup, so none depends on state left
    /// by an earlier one.
    /// </summary>
    private void Awake()
    {
        // One-health enemy config: the single hit in each scenario is expected to kill it. That is
        // why every scenario using it ends with AssertIsDead.
        var enemy = BrainTest.ConfigurePieceConfigDTO().SetupEnemy().SetStartHealth(1);
        // Hundred-health config for scenarios where the target must survive the hit. Only the
        // non-kill experience path is exercised, and those scenarios end with AssertIsAlive.
        var enemyHalfPower = BrainTest.ConfigurePieceConfigDTO().SetupEnemy().SetStartHealth(100);

        // A level-3 minion with almost-full experience kills a marked enemy and enters the level-4
        // boost. It must stay at level 4 for the boost's duration, then drop back to level 3 with
        // zero experience once MinionLevelBoost expires. SetRndAlwaysReturnValue(0) pins random
        // rolls so every run repeats the same outcome.
        BrainTest.NewTestCase("MinionExperience_JustEnteredBoostedMode_LastsForExpectedAmountOfTimeAndExperienceIsZeroAfterDuration.", 1)
            .SetCharacterClass(CharacterClass.Warlock)
            .CreatePiece(BoardPieceId.WarlockMinion , Player2)
            .CreatePiece(enemy , Enemy4)
            .CreatePiece(enemy , Enemy5)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0);

        // The warlock, its minion and the target share row 0 at x 12, 13 and 15. ExposeEnergy on
        // Enemy4 is what the scenario names call a marked enemy; the unmarked variants leave it
        // off.
        BrainTest.GetPiece(Player1).Init().SetPosition(12, 0);
        BrainTest.GetPiece(Player2).Init().SetPosition(13, 0);
        BrainTest.GetPiece(Enemy4).Init().SetPosition(15, 0)
            .SetStatusEffect(EffectStateType.ExposeEnergy, -1);
        // Association comes before LevelUpMinion and SetMinionExpToAlmostFull, the order every
        // scenario in this file keeps. The helpers read and write level and experience through
        // MinionHelper with the piece controller.
        SetPieceAssociatedWithAnother(Player2, Player1);
        // The minion starts at level 1, as the scenarios that skip this call assert.
        // LevelUpMinion(…, 3) therefore makes two level-up calls, 1 to 2 and 2 to 3.
        LevelUpMinion(Player2, 3);    
        SetMinionExpToAlmostFull(Player2);

        // Ending turns until the minion's tag is current makes BrainTest.CurrentPiece() the
        // minion, so the attack below is made by the minion and not by the warlock.
        BrainTest.EndTurnsUntil(Player2);
        //the current piece is now the minion with network id for the warlock minion we made 

        BrainTest.CurrentPiece().Action1().Attack(BrainTest.E * 2, Dice.Outcome.Hit);
        // The kill pushes the seeded experience past the level-3 boundary. Level 4 is the boosted
        // state, and AssertMinionExperience only accepts 0 there.
        AssertMinionLevel(Player2, 4);
        AssertMinionExperience(Player2, 0, 4);

        //Test the expiration of boosted mode 
        BrainTest.CustomFunc(context => {
            // Guard for the loop below: its turn count assumes MinionLevelBoost ticks once per end
            // of turn. If the config ticks at another time, this fails first, with a message that
            // names the assumption.
            context.AssertEQ(
                GetConfigFor(EffectStateType.MinionLevelBoost).tickWhen,
                TickWhen.EndTurn,
                $"Testing Minion Boosted Mode expects the boost mode to tick at the end of the turn, but it ticks " +
                $"{GetConfigFor(EffectStateType.MinionLevelBoost).tickWhen}, rewrite test to reflect changes or fix bug that caused this to happen.");
        });

        // Runs durationTurns - 1 rounds and leaves the final tick to the separate EndTurn after
        // the level-4 checks. For example, with durationTurns of 3 the loop runs twice, the boost
        // must still hold, and the third EndTurn expires it. A duration of 1 skips the loop
        // entirely.
        for(int i = 0; i < GetConfigFor(EffectStateType.MinionLevelBoost).durationTurns - 1; ++i)
        {
            // EndTurn hands play on from the minion, then EndTurnsUntil cycles back to it. Each
            // iteration is therefore one full round, with one end-of-turn tick for the minion.
            BrainTest.CurrentPiece().EndTurn();
            BrainTest.EndTurnsUntil(Player2);
        }

        //Minion goes into boosted mode at level 4, so expectation is for these checks to pass now 
        //Should be level 4 with 0 exp after the minion ticks 
        AssertMinionLevel(Player2, 4);
        AssertMinionExperience(Player2, 0, 4);

        //After finishing all the turns the duration for the boosted mode should be expired for the minion, this time
        //the level should go from 4 to 3 with 0 exp since last turn the minion still went for boosted mode bonuses 
        //but after ticking off the turn, these bonuses should be gone 
        BrainTest.CurrentPiece().EndTurn();
        AssertMinionLevel(Player2, 3);
        AssertMinionExperience(Player2, 0, 3);
        // The kill made while entering boosted mode is still in effect after the boost has
        // expired.
        BrainTest.GetPiece(Enemy4).AssertIsDead();

        // The minion's death must wipe its experience but keep its level, and this is checked on
        // the piece a fresh SummonMinion creates. Enemy4 is created but never placed; the minion
        // itself is the target here.
        BrainTest.NewTestCase("MinionExperience_SomeExperienceLevel2_GettingMinionKilledAndRespawnWillResetExperienceButRetainLevel", 1)
            .SetCharacterClass(CharacterClass.Warlock)
            .CreatePiece(DataKeys.BoardPieceId.WarlockMinion , Player2)
            .CreatePiece(enemyHalfPower , Enemy4)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0);

        BrainTest.GetPiece(Player1).Init().SetPosition(12, 0);
        BrainTest.GetPiece(Player2).Init().SetPosition(13, 0);
        SetPieceAssociatedWithAnother(Player2, Player1);
        LevelUpMinion(Player2, 2);
        SetMinionExpToAlmostFull(Player2);
        AssertMinionLevel(Player2, 2);
        // Precondition check: experience must be above 0 before the death. The 0 asserted after
        // the respawn then shows a reset, not a value that was 0 all along.
        BrainTest.CustomFunc(context => {
            context.AssertTrue(MinionHelper.GetMinionExperiencePoints(BrainTest.GetPieceFromTag(Player2), BrainTest.gameContext.pieceAndTurnController) > 0,
                          "There should be plenty of experience for the minion, but experience is 0 or less.");
        });

        //Test that when the minion dies, its experience will reset to zero but its level will be retained 
        BrainTest.EndTurnsUntil(Player1);
        // The warlock's own Fireball is the kill. The dead assertion confirms the minion died
        // before the respawn step.
        BrainTest.CurrentPiece().Action1().UseAbility(AbilityKey.Fireball , BrainTest.E * 1, Dice.Outcome.Hit);
        BrainTest.GetPiece(Player2).AssertIsDead();
        
        //Respawn minion and check that it has no experience left 
        BrainTest.EndTurnsUntil(Player1);
        // Summoning again puts a minion on the board. The checks below locate it by piece type
        // rather than by tag, since the tag was set up on the minion that died.
        BrainTest.CurrentPiece().Action1()
            .UseAbility(AbilityKey.SummonMinion, BrainTest.E * 1, Dice.Outcome.Hit);

        BrainTest.CustomFunc(context =>
        {
            // The summoned piece is found through PieceType.HasMinionPowder, and exactly one such
            // piece is expected before minion[0] is inspected.
            var minion = BrainTest.gameContext.pieceAndTurnController.GetPieceByType(PieceType.HasMinionPowder);
            context.AssertEQ(minion.Length , 1, $"Expecting 1 minion, found {minion.Length}");
            var minionPiece = minion[0];
            // Confirms the found piece is a warlock minion, so the experience and level checks
            // below are made on the right kind of piece.
            context.AssertTrue(MinionHelper.IsWarlockMinion(minionPiece), $"Non-minion {minionPiece} got mistaken for one in braintest!");
            // The new minion's AI memory is expected to resolve an owning piece through
            // TryGetAssociatedPiece, so the link exists after a respawn too.
            var associatedPiece = minionPiece.pieceAI.memory;
            Piece owningPiece;
            context.AssertTrue(associatedPiece.TryGetAssociatedPiece(BrainTest.gameContext.pieceAndTurnController, out owningPiece), $"Minion {minionPiece} has no associated piece!");
            // Experience 0 with level 2 is the rule under test: death wipes experience, and the
            // level survives it.
            context.AssertEQ(MinionHelper.GetMinionExperiencePoints(minionPiece, BrainTest.gameContext.pieceAndTurnController), 0f, $"Expecting minion to have 0 exp, has {MinionHelper.GetMinionExperiencePoints(minionPiece, BrainTest.gameContext.pieceAndTurnController)}!");
            context.AssertEQ(MinionHelper.GetMinionLevel(minionPiece, BrainTest.gameContext.pieceAndTurnController), 2, $"Expecting minion to have level 2, has {MinionHelper.GetMinionLevel(minionPiece, BrainTest.gameContext.pieceAndTurnController)}!");
        });

        #region Minion kill enemy and exp levels up test on all levels
        //The level 3 max check is: target reaches sliver exp amount, killing target reaches gold exp amount and manaact levels up from 3->4
        BrainTest.NewTestCase("MinionExperience_Level3OneMoreExpPointToLevelUp_HittingAMarkedEnemyKillingItLevelsUpToLvl4" , 1)
            .SetCharacterClass(CharacterClass.Warlock)
            .CreatePiece(BoardPieceId.WarlockMinion , Player2)
            .CreatePiece(enemy , Enemy4)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0);

        BrainTest.GetPiece(Player1).Init().SetPosition(12, 0);
        BrainTest.GetPiece(Player2).Init().SetPosition(13, 0);
        BrainTest.GetPiece(Enemy4).Init().SetPosition(15, 0)
            .SetStatusEffect(EffectStateType.ExposeEnergy, -1);
        SetPieceAssociatedWithAnother(Player2, Player1);
        LevelUpMinion(Player2, 3);
        SetMinionExpToAlmostFull(Player2);

        BrainTest.EndTurnsUntil(Player2);
        //the current piece is now the minion with network id for the warlock minion we made 

        AssertMinionLevel(Player2, 3);
        BrainTest.CurrentPiece().Action1().Attack(BrainTest.E * 2, Dice.Outcome.Hit);
        AssertMinionLevel(Player2, 4);
        AssertMinionExperience(Player2, 0, 4);
        BrainTest.GetPiece(Enemy4).AssertIsDead();


        // the level 2 max check is: target reaches sliver exp amount, killing enemy reaches gold exp amount, manaact levels up from 2->3
        BrainTest.NewTestCase("MinionExperience_Level2OneMoreExpPointToLevelUp_HittingAMarkedEnemyKillingItLevelsUpToLvl3" , 1)
            .SetCharacterClass(CharacterClass.Warlock)
            .CreatePiece(BoardPieceId.WarlockMinion , Player2)
            .CreatePiece(enemy , Enemy4)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0);

        BrainTest.GetPiece(Player1).Init().SetPosition(12, 0);
        BrainTest.GetPiece(Player2).Init().SetPosition(13, 0);
        BrainTest.GetPiece(Enemy4).Init().SetPosition(15, 0)
            .SetStatusEffect(EffectStateType.ExposeEnergy, -1);

        SetPieceAssociatedWithAnother(Player2, Player1);
        LevelUpMinion(Player2, 2);
        SetMinionExpToAlmostFull(Player2);

        BrainTest.EndTurnsUntil(Player2);
        AssertMinionLevel(Player2, 2);
        BrainTest.CurrentPiece().Action1().Attack(BrainTest.E * 2, Dice.Outcome.Hit);
        AssertMinionLevel(Player2, 3);
        HasMoreThanZeroExp(Player2);
        BrainTest.GetPiece(Enemy4).AssertIsDead();

        // the level 1 max check is: killing enemy reaches gold exp amount, manaact levels up from 1->2
        BrainTest.NewTestCase("MinionExperience_Level1OneMoreExpPointToLevelUp_HittingAMarkedEnemyKillingItLevelsUpToLvl2", 1)
            .SetCharacterClass(CharacterClass.Warlock)
            .CreatePiece(BoardPieceId.WarlockMinion, Player2)
            .CreatePiece(enemy, Enemy4)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0);

        BrainTest.GetPiece(Player1).Init().SetPosition(12, 0);
        BrainTest.GetPiece(Player2).Init().SetPosition(13, 0);
        BrainTest.GetPiece(Enemy4).Init().SetPosition(15, 0)
            .SetStatusEffect(EffectStateType.ExposeEnergy, -1);
        SetPieceAssociatedWithAnother(Player2, Player1);
        // Seeding runs without levelling, so the kill must cross the level-1 threshold.
        SetMinionExpToAlmostFull(Player2);

        BrainTest.EndTurnsUntil(Player2);
        AssertMinionLevel(Player2, 1);
        BrainTest.CurrentPiece().Action1().Attack(BrainTest.E * 2, Dice.Outcome.Hit);
        AssertMinionLevel(Player2, 2);
        HasMoreThanZeroExp(Player2);
        BrainTest.GetPiece(Enemy4).AssertIsDead();


        // no exp tests 
        // no exp LVL4 test - killing enemy while associated with minion level 4 does not add exp to minion (blessing is max level)
        BrainTest.NewTestCase("MinionExperience_NoExperienceLevel4_HittingAMarkedEnemyKillingItYieldsNoExperience" , 1)
            .SetCharacterClass(CharacterClass.Warlock)
            .CreatePiece(BoardPieceId.WarlockMinion , Player2)
            .CreatePiece(enemy , Enemy4)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0);

        BrainTest.GetPiece(Player1).Init().SetPosition(12, 0);
        BrainTest.GetPiece(Player2).Init().SetPosition(13, 0);
        BrainTest.GetPiece(Enemy4).Init().SetPosition(15, 0)
            .SetStatusEffect(EffectStateType.ExposeEnergy, -1);
        SetPieceAssociatedWithAnother(Player2, Player1);
        // No seeding here: experience at level 4 is expected to be 0 already, as the assertion
        // before the attack checks.
        LevelUpMinion(Player2, 4);

        BrainTest.EndTurnsUntil(Player2);
        AssertMinionLevel(Player2, 4);
        AssertMinionExperience(Player2, 0, 4);
        BrainTest.CurrentPiece().Action1().Attack(BrainTest.E * 2, Dice.Outcome.Hit);
        AssertMinionExperience(Player2, 0, 4);
        BrainTest.GetPiece(Enemy4).AssertIsDead();

        // no exp LVL4 test - killing unmarked enemy while associated with minion level 4 does not add exp to minion (blessing is max level)
        BrainTest.NewTestCase("MinionExperience_NoExperienceLevel4_HittingAnUnmarkedEnemyKillingItYieldsNoExperience" , 1)
            .SetCharacterClass(CharacterClass.Warlock)
            .CreatePiece(BoardPieceId.WarlockMinion , Player2)
            .CreatePiece(enemy , Enemy4)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0);

        BrainTest.GetPiece(Player1).Init().SetPosition(12, 0);
        BrainTest.GetPiece(Player2).Init().SetPosition(13, 0);
        // No ExposeEnergy on the target: this is the unmarked variant of the level-4 kill.
        BrainTest.GetPiece(Enemy4).Init().SetPosition(15, 0);
        SetPieceAssociatedWithAnother(Player2, Player1);
        LevelUpMinion(Player2, 4);

        BrainTest.EndTurnsUntil(Player2);
        AssertMinionLevel(Player2, 4);
        AssertMinionExperience(Player2, 0, 4);
        BrainTest.CurrentPiece().Action1().Attack(BrainTest.E * 2, Dice.Outcome.Hit);
        AssertMinionExperience(Player2, 0, 4);
        BrainTest.GetPiece(Enemy4).AssertIsDead();

        // no exp LVL4 test - using miss ability on marked enemy while associated with minion level 4 does not add exp to minion (blessing is max level)
        BrainTest.NewTestCase("MinionExperience_NoExperienceLevel4_HittingAMarkedEnemyWithoutKillingYieldsNoExperience", 1)
            .SetCharacterClass(CharacterClass.Warlock)
            .CreatePiece(BoardPieceId.WarlockMinion, Player2)
            .CreatePiece(enemyHalfPower, Enemy4)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0);

        BrainTest.GetPiece(Player1).Init().SetPosition(12, 0);
        BrainTest.GetPiece(Player2).Init().SetPosition(13, 0);
        BrainTest.GetPiece(Enemy4).Init().SetPosition(15, 0)
            .SetStatusEffect(EffectStateType.ExposeEnergy, -1);
        SetPieceAssociatedWithAnother(Player2, Player1);
        LevelUpMinion(Player2, 4);

        BrainTest.EndTurnsUntil(Player2);
        AssertMinionLevel(Player2, 4);
        AssertMinionExperience(Player2, 0, 4);
        BrainTest.CurrentPiece().Action1().Attack(BrainTest.E * 2, Dice.Outcome.Hit);
        AssertMinionExperience(Player2, 0, 4);
        BrainTest.GetPiece(Enemy4).AssertIsAlive();

        // no exp LVL4 test - using miss ability on unmarked enemy while associated with minion level 4 does not add exp to minion (blessing is max level)
        BrainTest.NewTestCase("MinionExperience_NoExperienceLevel4_HittingAnUnmarkedEnemyWithoutKillingYieldsNoExperience", 1)
            .SetCharacterClass(CharacterClass.Warlock)
            .CreatePiece(BoardPieceId.WarlockMinion, Player2)
            .CreatePiece(enemyHalfPower, Enemy4)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0);

        BrainTest.GetPiece(Player1).Init().SetPosition(12, 0);
        BrainTest.GetPiece(Player2).Init().SetPosition(13, 0);
        // The unmarked, no-kill corner of the level-4 grid: neither condition for experience
        // holds, and the minion is also at max level.
        BrainTest.GetPiece(Enemy4).Init().SetPosition(15, 0);
        SetPieceAssociatedWithAnother(Player2, Player1);
        LevelUpMinion(Player2, 4);

        BrainTest.EndTurnsUntil(Player2);
        AssertMinionLevel(Player2, 4);
        AssertMinionExperience(Player2, 0, 4);
        BrainTest.CurrentPiece().Action1().Attack(BrainTest.E * 2, Dice.Outcome.Hit);
        AssertMinionExperience(Player2, 0, 4);
        BrainTest.GetPiece(Enemy4).AssertIsAlive();

        //Killing exp test
        // exp Lvl-3 test - killing a marked enemy with minion level 3 yields 5 experience towards level 4 - which will then apply its enchantment.
        BrainTest.NewTestCase("MinionExperience_NoExperienceLevel3_HittingAMarkedEnemyKillingItYieldsLv3MajorExperience" , 1)
            .SetCharacterClass(CharacterClass.Warlock)
            .CreatePiece(BoardPieceId.WarlockMinion , Player2)
            .CreatePiece(enemy , Enemy4)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0);

        BrainTest.GetPiece(Player1).Init().SetPosition(12, 0);
        BrainTest.GetPiece(Player2).Init().SetPosition(13, 0);
        BrainTest.GetPiece(Enemy4).Init().SetPosition(15, 0)
            .SetStatusEffect(EffectStateType.ExposeEnergy, -1);
        SetPieceAssociatedWithAnother(Player2, Player1);
        LevelUpMinion(Player2, 3);

        BrainTest.EndTurnsUntil(Player2);
        AssertMinionLevel(Player2, 3);
        AssertMinionExperience(Player2, 0, 3);
        BrainTest.CurrentPiece().Action1().Attack(BrainTest.E * 2, Dice.Outcome.Hit);
        // 1.5 is the raw amount. For example, here the minion's experience is compared with
        // GetExperiencedValueByLevel(1.5f, 3), and the level-2 and level-1 scenarios pass the same
        // 1.5 with their own level.
        AssertMinionExperience(Player2, 1.5f, 3);
        BrainTest.GetPiece(Enemy4).AssertIsDead();

        // exp Lvl-3 test - killing an unmarked enemy with minion level 3 yields no experience
        BrainTest.NewTestCase("MinionExperience_NoExperienceLevel3_HittingAnUnmarkedEnemyKillingItYieldsNoExperience" , 1)
            .SetCharacterClass(CharacterClass.Warlock)
            .CreatePiece(BoardPieceId.WarlockMinion , Player2)
            .CreatePiece(enemy , Enemy4)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0);

        BrainTest.GetPiece(Player1).Init().SetPosition(12, 0);
        BrainTest.GetPiece(Player2).Init().SetPosition(13, 0);
        // The unmarked variant: the target still dies from the one-health config, but no
        // experience is expected.
        BrainTest.GetPiece(Enemy4).Init().SetPosition(15, 0);
        SetPieceAssociatedWithAnother(Player2, Player1);
        LevelUpMinion(Player2, 3);

        BrainTest.EndTurnsUntil(Player2);
        AssertMinionLevel(Player2, 3);
        AssertMinionExperience(Player2, 0, 3);
        BrainTest.CurrentPiece().Action1().Attack(BrainTest.E * 2, Dice.Outcome.Hit);
        AssertMinionExperience(Player2, 0, 3);
        BrainTest.GetPiece(Enemy4).AssertIsDead();

        // exp Lvl-3 test - using miss ability on marked enemy while associated with minion Lvl-3 yields 2 experience
        BrainTest.NewTestCase("MinionExperience_NoExperienceLevel3_HittingAMarkedEnemyWithoutKillingYieldsLv3MinorExperience", 1)
            .SetCharacterClass(CharacterClass.Warlock)
            .CreatePiece(BoardPieceId.WarlockMinion, Player2)
            .CreatePiece(enemyHalfPower, Enemy4)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0);

        BrainTest.GetPiece(Player1).Init().SetPosition(12, 0);
        BrainTest.GetPiece(Player2).Init().SetPosition(13, 0);
        BrainTest.GetPiece(Enemy4).Init().SetPosition(15, 0)
            .SetStatusEffect(EffectStateType.ExposeEnergy, -1);
        SetPieceAssociatedWithAnother(Player2, Player1);
        LevelUpMinion(Player2, 3);

        BrainTest.EndTurnsUntil(Player2);
        AssertMinionLevel(Player2, 3);
        AssertMinionExperience(Player2, 0, 3);
        BrainTest.CurrentPiece().Action1().Attack(BrainTest.E * 2, Dice.Outcome.Hit);
        // 0.5 for a hit that leaves the hundred-health target alive, against 1.5 for a kill.
        AssertMinionExperience(Player2, 0.5f, 3);
        BrainTest.GetPiece(Enemy4).AssertIsAlive();

        // exp Lvl-3 test - using miss ability on unmarked enemy while associated with minion Lvl-3 yields no experience
        BrainTest.NewTestCase("MinionExperience_NoExperienceLevel3_HittingAnUnmarkedEnemyWithoutKillingYieldsNoExperience", 1)
            .SetCharacterClass(CharacterClass.Warlock)
            .CreatePiece(BoardPieceId.WarlockMinion, Player2)
            .CreatePiece(enemyHalfPower, Enemy4)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0);

        BrainTest.GetPiece(Player1).Init().SetPosition(12, 0);
        BrainTest.GetPiece(Player2).Init().SetPosition(13, 0);
        BrainTest.GetPiece(Enemy4).Init().SetPosition(15, 0);
        SetPieceAssociatedWithAnother(Player2, Player1);
        LevelUpMinion(Player2, 3);

        BrainTest.EndTurnsUntil(Player2);
        AssertMinionLevel(Player2, 3);
        AssertMinionExperience(Player2, 0, 3);
        BrainTest.CurrentPiece().Action1().Attack(BrainTest.E * 2, Dice.Outcome.Hit);
        AssertMinionExperience(Player2, 0, 3);
        // With neither a mark nor a kill, both the experience and the target's health-based
        // survival stay unchanged.
        BrainTest.GetPiece(Enemy4).AssertIsAlive();



        // exp Lvl-2 test - killing a marked enemy with minion level 2 yields 5 experience towards level 3 - which will then apply its enchantment.
        BrainTest.NewTestCase("MinionExperience_NoExperienceLevel2_HittingAMarkedEnemyKillingItYieldsLv2MajorExperience" , 1)
            .SetCharacterClass(CharacterClass.Warlock)
            .CreatePiece(BoardPieceId.WarlockMinion , Player2)
            .CreatePiece(enemy , Enemy4)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0);

        BrainTest.GetPiece(Player1).Init().SetPosition(12, 0);
        BrainTest.GetPiece(Player2).Init().SetPosition(13, 0);
        BrainTest.GetPiece(Enemy4).Init().SetPosition(15, 0)
            .SetStatusEffect(EffectStateType.ExposeEnergy, -1);
        SetPieceAssociatedWithAnother(Player2, Player1);
        LevelUpMinion(Player2, 2);

        BrainTest.EndTurnsUntil(Player2);
        AssertMinionLevel(Player2, 2);
        AssertMinionExperience(Player2, 0, 2);
        BrainTest.CurrentPiece().Action1().Attack(BrainTest.E * 2, Dice.Outcome.Hit);
        // Converted for level 2 by the helper, so the same raw 1.5 is expected as at level 3.
        AssertMinionExperience(Player2, 1.5f, 2);
        BrainTest.GetPiece(Enemy4).AssertIsDead();

        // exp Lvl-2 test - killing an unmarked enemy with minion level 2 yields no experience
        BrainTest.NewTestCase("MinionExperience_NoExperienceLevel2_HittingAnUnmarkedEnemyKillingItYieldsNoExperience" , 1)
            .SetCharacterClass(CharacterClass.Warlock)
            .CreatePiece(BoardPieceId.WarlockMinion , Player2)
            .CreatePiece(enemy , Enemy4)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0);

        BrainTest.GetPiece(Player1).Init().SetPosition(12, 0);
        BrainTest.GetPiece(Player2).Init().SetPosition(13, 0);
        BrainTest.GetPiece(Enemy4).Init().SetPosition(15, 0);
        SetPieceAssociatedWithAnother(Player2, Player1);
        LevelUpMinion(Player2, 2);

        BrainTest.EndTurnsUntil(Player2);
        AssertMinionLevel(Player2, 2);
        AssertMinionExperience(Player2, 0, 2);
        BrainTest.CurrentPiece().Action1().Attack(BrainTest.E * 2, Dice.Outcome.Hit);
        AssertMinionExperience(Player2, 0, 2);
        BrainTest.GetPiece(Enemy4).AssertIsDead();

        // exp Lvl-2 test - using miss ability on marked enemy while associated with minion Lvl-2 yields 2 experience
        BrainTest.NewTestCase("MinionExperience_NoExperienceLevel2_HittingAMarkedEnemyWithoutKillingYieldsLv2MinorExperience", 1)
            .SetCharacterClass(CharacterClass.Warlock)
            .CreatePiece(BoardPieceId.WarlockMinion, Player2)
            .CreatePiece(enemyHalfPower, Enemy4)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0);

        BrainTest.GetPiece(Player1).Init().SetPosition(12, 0);
        BrainTest.GetPiece(Player2).Init().SetPosition(13, 0);
        BrainTest.GetPiece(Enemy4).Init().SetPosition(15, 0)
            .SetStatusEffect(EffectStateType.ExposeEnergy, -1);
        SetPieceAssociatedWithAnother(Player2, Player1);
        LevelUpMinion(Player2, 2);

        BrainTest.EndTurnsUntil(Player2);
        AssertMinionLevel(Player2, 2);
        AssertMinionExperience(Player2, 0, 2);
        BrainTest.CurrentPiece().Action1().Attack(BrainTest.E * 2, Dice.Outcome.Hit);
        AssertMinionExperience(Player2, 0.5f, 2);
        BrainTest.GetPiece(Enemy4).AssertIsAlive();

        // exp Lvl-2 test - using miss ability on unmarked enemy while associated with minion Lvl-2 yields no experience
        BrainTest.NewTestCase("MinionExperience_NoExperienceLevel2_HittingAnUnmarkedEnemyWithoutKillingYieldsNoExperience", 1)
            .SetCharacterClass(CharacterClass.Warlock)
            .CreatePiece(BoardPieceId.WarlockMinion, Player2)
            .CreatePiece(enemyHalfPower, Enemy4)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0);

        BrainTest.GetPiece(Player1).Init().SetPosition(12, 0);
        BrainTest.GetPiece(Player2).Init().SetPosition(13, 0);
        BrainTest.GetPiece(Enemy4).Init().SetPosition(15, 0);
        SetPieceAssociatedWithAnother(Player2, Player1);
        LevelUpMinion(Player2, 2);

        BrainTest.EndTurnsUntil(Player2);
        AssertMinionLevel(Player2, 2);
        AssertMinionExperience(Player2, 0, 2);
        BrainTest.CurrentPiece().Action1().Attack(BrainTest.E * 2, Dice.Outcome.Hit);
        AssertMinionExperience(Player2, 0, 2);
        BrainTest.GetPiece(Enemy4).AssertIsAlive();



        // exp Lvl-1 test - killing marked enemy with minion level 1 yields 5 experience towards level 2 - which will then apply its enchantment.
        BrainTest.NewTestCase("MinionExperience_NoExperienceLevel1_HittingAMarkedEnemyKillingItYieldsMajorExperience", 1)
           .SetCharacterClass(CharacterClass.Warlock)
           .CreatePiece(BoardPieceId.WarlockMinion, Player2)
           .CreatePiece(enemy, Enemy4)
           .DisableEnemyAI()
           .SetRndAlwaysReturnValue(0);

        BrainTest.GetPiece(Player1).Init().SetPosition(12, 0);
        BrainTest.GetPiece(Player2).Init().SetPosition(13, 0);
        BrainTest.GetPiece(Enemy4).Init().SetPosition(15, 0)
            .SetStatusEffect(EffectStateType.ExposeEnergy, -1);
        SetPieceAssociatedWithAnother(Player2, Player1);

        BrainTest.EndTurnsUntil(Player2);
        AssertMinionLevel(Player2, 1);
        AssertMinionExperience(Player2, 0, 1);
        BrainTest.CurrentPiece().Action1().Attack(BrainTest.E * 2, Dice.Outcome.Hit);
        // Compared as GetExperiencedValueByLevel(1.5f, 1), one raw amount across all three levels
        // below the cap.
        AssertMinionExperience(Player2, 1.5f, 1);
        BrainTest.GetPiece(Enemy4).AssertIsDead();


        // exp Lvl-1 test - killing unmarked enemy with minion level 1 yields 0 experience
        BrainTest.NewTestCase("MinionExperience_NoExperienceLevel1_HittingAnUnmarkedEnemyKillingItYieldsNoExperience" , 1)
            .SetCharacterClass(CharacterClass.Warlock)
            .CreatePiece(BoardPieceId.WarlockMinion , Player2)
            .CreatePiece(enemy , Enemy4)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0);

        BrainTest.GetPiece(Player1).Init().SetPosition(12, 0);
        BrainTest.GetPiece(Player2).Init().SetPosition(13, 0);
        BrainTest.GetPiece(Enemy4).Init().SetPosition(15, 0);
        SetPieceAssociatedWithAnother(Player2, Player1);

        BrainTest.EndTurnsUntil(Player2);
        AssertMinionLevel(Player2, 1);
        AssertMinionExperience(Player2, 0, 1);
        BrainTest.CurrentPiece().Action1().Attack(BrainTest.E * 2, Dice.Outcome.Hit);
        AssertMinionExperience(Player2, 0, 1);
        BrainTest.GetPiece(Enemy4).AssertIsDead();

        // exp Lvl-1 test - using miss ability on a marked enemy while associated with minion Lvl-1 yields 2 experience
        BrainTest.NewTestCase("MinionExperience_NoExperienceLevel1_HittingAMarkedEnemyWithoutKillingYieldsMinorExperience", 1)
            .SetCharacterClass(CharacterClass.Warlock)
            .CreatePiece(BoardPieceId.WarlockMinion, Player2)
            .CreatePiece(enemyHalfPower, Enemy4)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0);

        BrainTest.GetPiece(Player1).Init().SetPosition(12, 0);
        BrainTest.GetPiece(Player2).Init().SetPosition(13, 0);
        BrainTest.GetPiece(Enemy4).Init().SetPosition(15, 0)
            .SetStatusEffect(EffectStateType.ExposeEnergy, -1);
        SetPieceAssociatedWithAnother(Player2, Player1);

        BrainTest.EndTurnsUntil(Player2);
        AssertMinionLevel(Player2, 1);
        AssertMinionExperience(Player2, 0, 1);
        BrainTest.CurrentPiece().Action1().Attack(BrainTest.E * 2, Dice.Outcome.Hit);
        AssertMinionExperience(Player2, 0.5f, 1);
        BrainTest.GetPiece(Enemy4).AssertIsAlive();

        // exp Lvl-1 test - using miss ability on an unmarked enemy while associated with minion Lvl-1 yields 0 experience
        BrainTest.NewTestCase("MinionExperience_NoExperienceLevel1_HittingAnUnmarkedEnemyWithoutKillingYieldsNoExperience", 1)
            .SetCharacterClass(CharacterClass.Warlock)
            .CreatePiece(BoardPieceId.WarlockMinion, Player2)
            .CreatePiece(enemyHalfPower, Enemy4)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0);

        BrainTest.GetPiece(Player1).Init().SetPosition(12, 0);
        BrainTest.GetPiece(Player2).Init().SetPosition(13, 0);
        BrainTest.GetPiece(Enemy4).Init().SetPosition(15, 0);
        SetPieceAssociatedWithAnother(Player2, Player1);

        BrainTest.EndTurnsUntil(Player2);
        AssertMinionLevel(Player2, 1);
        AssertMinionExperience(Player2, 0, 1);
        BrainTest.CurrentPiece().Action1().Attack(BrainTest.E * 2, Dice.Outcome.Hit);
        AssertMinionExperience(Player2, 0, 1);
        BrainTest.GetPiece(Enemy4).AssertIsAlive();
        #endregion

        #region minion charge path tests

        // Here the warlock is created explicitly as Player2, rather than the scenarios above using
        // Player1. Enemy4 and Enemy5 are placed at (6,8) and (7,8), Enemy6 stays where the builder
        // puts it, and the charge is expected to kill all three.
        BrainTest.NewTestCase("TestMinionCharge_FollowsTargetingPathBeforeDeviating", 1)
            .SetCharacterClass(CharacterClass.Warlock)
            .CreatePiece(DataKeys.BoardPieceId.HeroWarlock, Player2)
            .CreatePiece(enemy, Enemy4)
            .CreatePiece(enemy, Enemy5)
            .CreatePiece(enemy, Enemy6)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0);

        BrainTest.GetPiece(Enemy4).Init().SetPosition(6, 8);
        BrainTest.GetPiece(Enemy5).Init().SetPosition(7, 8);
        BrainTest.EndTurnsUntil(Player2);

        //summon and then charge the minion
        BrainTest.CurrentPiece().Action1().UseAbility(AbilityKey.SummonMinion, BrainTest.S * 5 + BrainTest.E * 3, Dice.Outcome.None);
        BrainTest.CurrentPiece().Action2().UseAbility(AbilityKey.MinionCharge, BrainTest.S * 5, Dice.Outcome.None);
        BrainTest.AddPause(4); //wait for units to be hurt - and to get to the end point
        BrainTest.GetPiece(Enemy4).AssertIsDead();
        BrainTest.GetPiece(Enemy5).AssertIsDead();
        BrainTest.GetPiece(Enemy6).AssertIsDead();

        // This scenario takes two turns. The portal is placed first, then after a full round the
        // minion is summoned and charged toward the portal tile. The enemies must die from the
        // charge while the minion still travels on through the portal. There is no
        // SetRndAlwaysReturnValue call here.
        BrainTest.NewTestCase("TestMinionCharge_HurtsEnemiesBeforeEnteringPortal", 1)
            .SetCharacterClass(CharacterClass.Warlock)
            .CreatePiece(DataKeys.BoardPieceId.HeroWarlock, Player2)
            .CreatePiece(enemy, Enemy5)
            .CreatePiece(enemy, Enemy6)
            .DisableEnemyAI();

        BrainTest.EndTurnsUntil(Player2);

        //setup a portal where the warlock minion is gonna be charge towards 
        BrainTest.CurrentPiece().Action1().UseAbility(AbilityKey.Portal, BrainTest.S * 6, Dice.Outcome.None);
        // EndTurn followed by EndTurnsUntil returns control to Player2 on a new turn for the
        // summon and the charge.
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.EndTurnsUntil(Player2);
        //charge through the portal 
        BrainTest.CurrentPiece().Action1().UseAbility(AbilityKey.SummonMinion, BrainTest.S * 2, Dice.Outcome.None);
        BrainTest.CurrentPiece().Action2().UseAbility(AbilityKey.MinionCharge, BrainTest.S * 6, Dice.Outcome.None);

        BrainTest.AddPause(4); //wait for units to be hurt - and to get to the end point
        //expect the enemies to have been hit by the charge and status effects generated by it, and then still passed through 
        //the portal and reached the end location afterwards (end point on the other side of the portal)
        BrainTest.GetPiece(Enemy5).AssertIsDead();
        BrainTest.GetPiece(Enemy6).AssertIsDead();

        // No warlock tag is created. The scenario acts with whichever piece is current at the
        // start, and random rolls are pinned at 0.7 instead of 0. The kill assertions come before
        // the pause; the pause only lets the minion finish before the next scenario.
        BrainTest.NewTestCase("TestMinionCharge_ThroughPortal_CanHitEnemyInFrontOfEndPoint", 1)
            .SetCharacterClass(CharacterClass.Warlock)
            .CreatePiece(enemy, Enemy1)
            .CreatePiece(enemy, Enemy3)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(.7f);

        //summon a minion and then a portal somewhere, try and make the minion charge come out on a tile with an enemy in 
        //front of the target - expect it to hit that enemy on its way out of the portal
        BrainTest.CurrentPiece().Action1().UseAbility(AbilityKey.SummonMinion, BrainTest.W, Dice.Outcome.None);
        BrainTest.CurrentPiece().Action2().UseAbility(AbilityKey.Portal, BrainTest.W * 20, Dice.Outcome.None);
        BrainTest.EndTurnsUntil(Player1);
        BrainTest.CurrentPiece().Action1().UseAbility(AbilityKey.MinionCharge, BrainTest.W * 2, Dice.Outcome.None);
        BrainTest.GetPiece(Enemy1).AssertIsDead();
        BrainTest.GetPiece(Enemy3).AssertIsDead();
        BrainTest.AddPause(4); //wait for minion to be done 

        // Charging at an empty tile: Enemy4 survives while Enemy5 and Enemy6 die, and a piece must
        // be found at (5,7), the end of the straight charge.
        BrainTest.NewTestCase("TestMinionCharge_GoesInAStraightLineToEmptyTargetTile", 1)
            .SetCharacterClass(CharacterClass.Warlock)
            .CreatePiece(DataKeys.BoardPieceId.HeroWarlock, Player2)
            .CreatePiece(enemy, Enemy4)
            .CreatePiece(enemy, Enemy5)
            .CreatePiece(enemy, Enemy6)
            .DisableEnemyAI();

        BrainTest.EndTurnsUntil(Player2);

        //charge on exact location 
        BrainTest.CurrentPiece().Action1().UseAbility(AbilityKey.SummonMinion, BrainTest.S * 3, Dice.Outcome.None);
        BrainTest.CurrentPiece().Action2().UseAbility(AbilityKey.MinionCharge, BrainTest.S * 6, Dice.Outcome.None);

        BrainTest.GetPiece(Enemy4).AssertIsAlive();
        BrainTest.GetPiece(Enemy5).AssertIsDead();
        BrainTest.GetPiece(Enemy6).AssertIsDead();

        BrainTest.CustomFunc(context =>
        {
            // SearchPiece.All is passed so that any piece at the tile is found. A null result
            // means nothing ended up at the expected end point.
            var minionAtTargetPosition = BrainTest.gameContext.pieceAndTurnController.FindPieceWithPosition(new IntPoint2D(5,7), PieceAndTurnController.SearchPiece.All);
            context.AssertTrue(minionAtTargetPosition != null, $"Minion not found at 5,7!");
       });

        // Targeting an occupied tile whose far side is blocked: the charge kills Enemy5 and leaves
        // Enemy6 alive, and a piece is expected at (5,10).
        BrainTest.NewTestCase("TestMinionCharge_GoesInAStraightLineToOccupiedTargetTileAndStopsInFrontIfTileBehindIsBlocked", 1)
            .SetCharacterClass(CharacterClass.Warlock)
            .CreatePiece(DataKeys.BoardPieceId.HeroWarlock, Player2)
            .CreatePiece(enemy, Enemy5)
            .CreatePiece(enemy, Enemy6)
            .DisableEnemyAI();

        BrainTest.EndTurnsUntil(Player2);

        //target a tile that is blocked with an enemy, make sure the summon + spawn happens in front of the enemy 
        BrainTest.CurrentPiece().Action1().UseAbility(AbilityKey.SummonMinion, BrainTest.S * 2, Dice.Outcome.None);
        BrainTest.CurrentPiece().Action2().UseAbility(AbilityKey.MinionCharge, BrainTest.S * 4, Dice.Outcome.None);

        BrainTest.GetPiece(Enemy5).AssertIsDead();
        BrainTest.GetPiece(Enemy6).AssertIsAlive();

        BrainTest.CustomFunc(context =>
        {
            var minionAtTargetPosition = BrainTest.gameContext.pieceAndTurnController.FindPieceWithPosition(new IntPoint2D(5,10), PieceAndTurnController.SearchPiece.All);
            context.AssertTrue(minionAtTargetPosition != null, $"Minion not found at 5,10!");
       });

        // With only Enemy5 on the line, the charge kills it and a piece is expected at (5,8), the
        // tile past the target.
        BrainTest.NewTestCase("TestMinionCharge_GoesInAStraightLineToOccupiedTargetTileAndStopsBehindIfTileBehindIsFree", 1)
            .SetCharacterClass(CharacterClass.Warlock)
            .CreatePiece(DataKeys.BoardPieceId.HeroWarlock, Player2)
            .CreatePiece(enemy, Enemy5)
            .DisableEnemyAI();

        BrainTest.EndTurnsUntil(Player2);

        BrainTest.CurrentPiece().Action1().UseAbility(AbilityKey.SummonMinion, BrainTest.S * 2, Dice.Outcome.None);
        BrainTest.CurrentPiece().Action2().UseAbility(AbilityKey.MinionCharge, BrainTest.S * 4, Dice.Outcome.None);

        BrainTest.GetPiece(Enemy5).AssertIsDead();

        BrainTest.CustomFunc(context =>
        {
            var minionAtTargetPosition = BrainTest.gameContext.pieceAndTurnController.FindPieceWithPosition(new IntPoint2D(5,8), PieceAndTurnController.SearchPiece.All);
            context.AssertTrue(minionAtTargetPosition != null, $"Minion not found at 5,8!");
        });

        // Point-blank case with the warlock as Player3: the summon and the charge are one step
        // apart. Enemy7 must die, and a piece is expected at (3,3).
        BrainTest.NewTestCase("TestMinionCharge_PointBlankChargeWithNoSpaceToMoveToLeadsToNoMovement", 1)
            .SetCharacterClass(CharacterClass.Warlock)
            .CreatePiece(DataKeys.BoardPieceId.HeroWarlock, Player3)
            .CreatePiece(enemy, Enemy7)
            .DisableEnemyAI();

        BrainTest.EndTurnsUntil(Player3);

        //target a tile that is blocked with an enemy, make sure the summon + spawn happens in front of the enemy 
        BrainTest.CurrentPiece().Action1().UseAbility(AbilityKey.SummonMinion, BrainTest.S * 1, Dice.Outcome.None);
        BrainTest.CurrentPiece().Action2().UseAbility(AbilityKey.MinionCharge, BrainTest.S * 2, Dice.Outcome.None);

        BrainTest.GetPiece(Enemy7).AssertIsDead();
        BrainTest.CustomFunc(context =>
        {
            var minionAtTargetPosition = BrainTest.gameContext.pieceAndTurnController.FindPieceWithPosition(new IntPoint2D(3, 3), PieceAndTurnController.SearchPiece.All);
            context.AssertTrue(minionAtTargetPosition != null, $"Minion not found at 3,3!");
        });

        // The portal is placed first and the poison bomb after it. The tile check comes after two
        // EndTurn calls and expects Gas at (18,4).
        BrainTest.NewTestCase("TestPortal_GasSpreadsThroughPortal", 1)
            .SetCharacterClass(CharacterClass.Warlock)
            .DisableEnemyAI();

        BrainTest.CurrentPiece().Action2().UseAbility(AbilityKey.Portal, BrainTest.W * 5 + BrainTest.N * 5, Dice.Outcome.None);
        BrainTest.CurrentPiece().Action2().UseAbility(AbilityKey.PoisonBomb, BrainTest.W * 2, Dice.Outcome.None);
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.CurrentPiece().EndTurn();
        BrainTest.TileLayer().HasTileEffect(Gas, new IntPoint2D(18, 4));

        // There is no EndTurnsUntil: the piece that is current at the start places a portal and
        // shoots an Arrow. Enemy1 at (6,0) is expected to die, so the shot must resolve with the
        // portal in play.
        BrainTest.NewTestCase("TestPortal_NoValidMissConeTileHasFallback", 1)
            .SetCharacterClass(CharacterClass.Warlock)
            .CreatePiece(enemy, Enemy1)
            .DisableEnemyAI();
        BrainTest.GetPiece(Enemy1).Init().SetPosition(6, 0);
        BrainTest.CurrentPiece().Action2().UseAbility(AbilityKey.Portal, BrainTest.W * 18, Dice.Outcome.None);
        BrainTest.CurrentPiece().Action2().UseAbility(AbilityKey.Arrow, BrainTest.W * 1, Dice.Outcome.None);
        BrainTest.GetPiece(Enemy1).AssertIsDead();
        #endregion
            #region Struct Testing 

        // These scenarios inspect the minion's AI memory after a charge rather than damage on the
        // board. No character class is set, and the targets are ElvenMarauder pieces, except for
        // the Rat case.
        BrainTest.NewTestCase("CardMinionCharge_TwoFatEnemiesToChargeThrough_TargetingAnEmptyTileSetsCanasGuardStateOnThatTile", 1)
            .CreatePiece(DataKeys.BoardPieceId.HeroWarlock, Player2)
            .CreatePiece(DataKeys.BoardPieceId.ElvenMarauder , Enemy5)
            .CreatePiece(DataKeys.BoardPieceId.ElvenMarauder , Enemy6)
            .DisableEnemyAI();

        BrainTest.EndTurnsUntil(Player2);

        //charge toward the tile behind the last enemy 
        BrainTest.CurrentPiece().Action1()
            .UseAbility(DataKeys.AbilityKey.SummonMinion, BrainTest.S, Dice.Outcome.None);
        BrainTest.CurrentPiece().Action2()
            .UseAbility(DataKeys.AbilityKey.MinionCharge, BrainTest.S * 6, Dice.Outcome.None);

        BrainTest.CustomFunc(context =>
        {
            var thePlayer      = BrainTest.GetPieceFromTag(Player2);
            // GetMinionForPiece finds the minion by the warlock's networkID; its pieceAI.memory
            // holds the chase and patrol state under test.
            var warlockMinion  = BrainTest.gameContext.pieceAndTurnController.GetMinionForPiece(thePlayer.networkID);
            var associatedPlayer = warlockMinion.pieceAI.memory;
            // Targeting the empty tile behind the enemies must leave the minion not chasing, with
            // a valid patrol target of (5,7).
            context.AssertFalse(associatedPlayer.IsChasing , "");
            context.AssertTrue(associatedPlayer.HasValidPatrolTargetTile, "");
            context.AssertTrue(new IntPoint2D(5,7) == associatedPlayer.PatrolTargetTile, "");
        });


        //charge toward the last enemy 
        BrainTest.NewTestCase("CardMinionCharge_TwoFatEnemiesToChargeThrough_TargetingTheLastEnemyInTheChargeLineSetsCanasChaseStateOnThatEnemy",                          1)
            .CreatePiece(DataKeys.BoardPieceId.HeroWarlock , Player2)
            .CreatePiece(DataKeys.BoardPieceId.ElvenMarauder , Enemy5)
            .CreatePiece(DataKeys.BoardPieceId.ElvenMarauder , Enemy6)
            .DisableEnemyAI();

        BrainTest.EndTurnsUntil(Player2);

        BrainTest.CurrentPiece().Action1()
            .UseAbility(DataKeys.AbilityKey.SummonMinion, BrainTest.S, Dice.Outcome.None);
        BrainTest.CurrentPiece().Action2()
            .UseAbility(DataKeys.AbilityKey.MinionCharge, BrainTest.S * 5, Dice.Outcome.None);

        BrainTest.CustomFunc(context =>
        {
            var thePlayer      = BrainTest.GetPieceFromTag(Player2);
            var warlockMinion  = BrainTest.gameContext.pieceAndTurnController.GetMinionForPiece(thePlayer.networkID);
            var associatedPlayer = warlockMinion.pieceAI.memory;
            context.AssertTrue(associatedPlayer.IsChasing , "");
            context.AssertTrue(associatedPlayer.ChasingPiece == BrainTest.GetPieceFromTag(Enemy6).networkID , "");
            context.AssertFalse(associatedPlayer.HasValidPatrolTargetTile , "");
        });

        //charge toward the first enemy 
        BrainTest.NewTestCase("CardMinionCharge_TwoFatEnemiesToChargeThrough_TargetingTheFirstEnemyInTheChargeLineSetsCanasChaseStateOnThatEnemy" ,
                              1)
            .CreatePiece(DataKeys.BoardPieceId.HeroWarlock , Player2)
            .CreatePiece(DataKeys.BoardPieceId.ElvenMarauder , Enemy5)
            .CreatePiece(DataKeys.BoardPieceId.ElvenMarauder , Enemy6)
            .DisableEnemyAI();

        BrainTest.EndTurnsUntil(Player2);

        BrainTest.CurrentPiece().Action1()
            .UseAbility(DataKeys.AbilityKey.SummonMinion, BrainTest.S, Dice.Outcome.None);
        BrainTest.CurrentPiece().Action2()
            .UseAbility(DataKeys.AbilityKey.MinionCharge, BrainTest.S * 4, Dice.Outcome.None);

        BrainTest.CustomFunc(context =>
        {
            var thePlayer      = BrainTest.GetPieceFromTag(Player2);
            var warlockMinion  = BrainTest.gameContext.pieceAndTurnController.GetMinionForPiece(thePlayer.networkID);
            var associatedPlayer = warlockMinion.pieceAI.memory;
            context.AssertTrue(associatedPlayer.IsChasing , "");
            context.AssertTrue(associatedPlayer.ChasingPiece == BrainTest.GetPieceFromTag(Enemy5).networkID , "");
            context.AssertFalse(associatedPlayer.HasValidPatrolTargetTile , "");
        });

        // Rats are expected to die from the charge, and with its target gone the minion must end
        // with neither a chase nor a patrol tile.
        BrainTest.NewTestCase("CardMinionCharge_TwoSmallEnemiesToChargeThroughThatWillDieFromTheAttack_TargetingTheLastEnemyInTheChargeLineDoesNotSetAnyStateOnCana" ,
                              1)
            .CreatePiece(DataKeys.BoardPieceId.HeroWarlock , Player2)
            .CreatePiece(DataKeys.BoardPieceId.Rat , Enemy5)
            .CreatePiece(DataKeys.BoardPieceId.Rat , Enemy6)
            .DisableEnemyAI();

        BrainTest.EndTurnsUntil(Player2);

        BrainTest.CurrentPiece().Action1()
            .UseAbility(DataKeys.AbilityKey.SummonMinion, BrainTest.S, Dice.Outcome.None);
        BrainTest.CurrentPiece().Action2()
            .UseAbility(DataKeys.AbilityKey.MinionCharge, BrainTest.S * 5, Dice.Outcome.None);

        BrainTest.CustomFunc(context =>
        {
            var thePlayer      = BrainTest.GetPieceFromTag(Player2);
            var warlockMinion  = BrainTest.gameContext.pieceAndTurnController.GetMinionForPiece(thePlayer.networkID);
            var associatedPlayer = warlockMinion.pieceAI.memory;
            context.AssertFalse(associatedPlayer.IsChasing , "");
            context.AssertFalse(associatedPlayer.HasValidPatrolTargetTile, "");
        });

#endregion
    }

    /// <summary>
    /// Builds the test AI fixture for the minion with a FollowPlayerMeleeBehaviour and stores the
    /// owner's networkID as its only associated piece. It then asserts that AssociatedPiece reads
    /// that ID back. Both tags are resolved inside the step, so both pieces must exist when it
    /// runs.
    /// </summary>
    private void SetPieceAssociatedWithAnother(TestTag.Tag minion , TestTag.Tag owner)
    {
        BrainTest.CustomFunc(context =>
        {
            var minionPiece   = TestAI.SetupTestFixture(minion , new FollowPlayerMeleeBehaviour());
            var ownerPiece    = BrainTest.GetPieceFromTag(owner);
            minionPiece.Memory.SetAssociatedPieces(new int[]{ownerPiece.networkID});
            context.AssertTrue(minionPiece.Memory.AssociatedPiece == ownerPiece.networkID , "Failed to set up associated piece for Warlock Minion when doing Warlock Minion braintest");
        });
    }

    /// <summary>
    /// Compares the minion's current experience with the expected raw amount converted by
    /// GetExperiencedValueByLevel for the expected level. Level 4 is special: a nonzero expected
    /// amount fails the first assert, and the comparison is always against 0f. For example,
    /// (Player2, 1.5f, 3) compares against GetExperiencedValueByLevel(1.5f, 3), while (Player2, 0,
    /// 4) compares against 0f without calling it.
    /// </summary>
    private void AssertMinionExperience(TestTag.Tag minion, float expectedExperienceValue, int expectedLevel)
    {
        BrainTest.CustomFunc(context => {
            if(expectedLevel == 4) //if manaact is Lvl-4 then it has the enchantment - should have no experience 
            {
                context.AssertEQ(expectedExperienceValue, 0f, $"Trying to get expected value for level 4 to be {expectedExperienceValue}, " +
                                                             $"when the only value that is valid is 0 due to level being maxed out. " +
                                                             $"Please check that your brain test makes sense.");
            }
            context.AssertEQ(MinionHelper.GetMinionExperiencePoints(BrainTest.GetPieceFromTag(minion), BrainTest.gameContext.pieceAndTurnController), 
                                                                    expectedLevel == 4 ? 0f : MinionHelper.GetExperiencedValueByLevel(expectedExperienceValue, expectedLevel), "");
        });
    }

    /// <summary>
    /// Reads the level through MinionHelper with the piece controller when the step runs, and
    /// requires an exact match.
    /// </summary>
    private void AssertMinionLevel(TestTag.Tag minion, int expectedLevel)
    {
        BrainTest.CustomFunc(context => {
            var currentLevel = MinionHelper.GetMinionLevel(BrainTest.GetPieceFromTag(minion), BrainTest.gameContext.pieceAndTurnController);
            context.AssertEQ(currentLevel, expectedLevel, ""); 
        });
    }

    /// <summary>
    /// Calls MinionHelper.LevelUpMinion once for each missing level, counting up from the current
    /// one; going from 1 to 4 takes three calls. A desired level at or below the current one makes
    /// no call, so this never lowers a level. The range check accepts 1 to 4.
    /// </summary>
    private void LevelUpMinion(TestTag.Tag minion, int desiredLevel)
    {
        BrainTest.CustomFunc(context => {
            context.AssertTrue(desiredLevel > 0 && desiredLevel <= 4, $"Trying to set level for minion with invalid level {desiredLevel}, " +
                $"accepted range is from 1 to 4");
            var currentMinion = BrainTest.GetPieceFromTag(minion);
            for(int currentLevel = MinionHelper.GetMinionLevel(currentMinion, BrainTest.gameContext.pieceAndTurnController); currentLevel < desiredLevel; ++currentLevel)
            {
                MinionHelper.LevelUpMinion(currentMinion, BrainTest.gameContext.pieceAndTurnController, true);
            }
        });
    }

    /// <summary>
    /// Writes expAlmostFull straight into the minion's experience, unconverted, in place of its
    /// current value.
    /// </summary>
    private void SetMinionExpToAlmostFull(TestTag.Tag minion)
    {
        BrainTest.CustomFunc(context => {
            MinionHelper.SetMinionExperiencePoints(BrainTest.GetPieceFromTag(minion), expAlmostFull, BrainTest.gameContext.pieceAndTurnController);
        });
    }

    /// <summary>
    /// Used where the exact leftover after a level-up below the cap is not pinned down: the check
    /// only requires experience above 0.
    /// </summary>
    private void HasMoreThanZeroExp(TestTag.Tag minion)
    {
        BrainTest.CustomFunc(context =>
        {
            context.AssertTrue(MinionHelper.GetMinionExperiencePoints(BrainTest.GetPieceFromTag(minion), BrainTest.gameContext.pieceAndTurnController) > 0,
                          $"There should be more than 0 exp for minion with tag {minion}!");
        });
    }
}
