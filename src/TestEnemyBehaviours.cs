/*
 * Builds a scripted suite of enemy-behaviour test cases when Unity calls Awake, using the helpers
 * imported statically from BrainTest. Awake first prepares reusable piece configurations. It then
 * opens each case with NewTestCase, chooses a character class, places tagged pieces and fixes the
 * random value. The calls after it drive turns and abilities, pause, and assert on pieces found by
 * tag. Some checks need more than the tag assertions offer, so CustomFunc lambdas read gameContext
 * directly. They use AssertPieceNameContains to identify spawned pieces by their GameObject name
 * and share locals through closures.
 */
using System.Collections.Generic;
using Boardgame.Data;
using Boardgame.Testing.Impl;
using UnityEngine;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Testing;
using UnityEngine.Assertions;
using UnityEngine.TestTools;
using static Boardgame.Testing.BrainTest;


using PieceDTO = Boardgame.Testing.BrainTest.PieceConfigDTOConfigurer;


/// <summary>
/// Has no fields. The whole script is built inside Awake, and values that several steps share are
/// kept in locals captured by lambdas.
/// </summary>
public class TestEnemyBehaviours : MonoBehaviour
{



    /// <summary>
    /// Unity invokes Awake once when the script instance loads, so every test case below is
    /// declared in a single pass, in the order written.
    /// </summary>
    public void Awake() {
        // Enemy configuration with a death-panic chance of 1, reused by the panic cases below.
        PieceDTO enemy_disease= ConfigurePieceConfigDTO()
                                                .SetupEnemy()
                                                .SetChanceOfDeathPanic(1);

        // Enemy configuration that spawns rats through the SpawnBuildUp behaviour, so its cases
        // expect a SpawnBuildUp effect state before the rat appears.
        PieceDTO enemy_rat = ConfigurePieceConfigDTO()
                                    .SetupEnemy()
                                    .AddAbility(DataKeys.AbilityKey.SpawnRat)
                                    .AddBehaviour(DataKeys.Behaviour.SpawnBuildUp);

        // Enemy configuration that spawns slimes through the SpawnPiece behaviour. Its case checks
        // for the slime after a single EndTurn and asserts no build-up state first.
        PieceDTO enemy_slime = ConfigurePieceConfigDTO()
                                    .SetupEnemy()
                                    .AddAbility(DataKeys.AbilityKey.SpawnSlime)
                                    .AddBehaviour(DataKeys.Behaviour.SpawnPiece);

        PieceDTO enemy_archer = ConfigurePieceConfigDTO().SetupEnemy();

        // The statements under each NewTestCase chain, up to the next NewTestCase, belong to that
        // case; the random value is pinned to 0 here.
        NewTestCase("Test_Reptile_archer_Behaviour_ChargeUp_AbsorbCorruption_Leap")
            .SetCharacterClass(DataKeys.CharacterClass.Guardian)
            .CreatePiece(DataKeys.BoardPieceId.ReptileArcher, TestTag.Tag.Enemy3)
            .SetRndAlwaysReturnValue(0);//Reptile Archer always flees. Prevent that for this test.;

        // The player's first action throws CorruptionBomb. The three EndTurn calls that follow
        // each check the next stage of the archer's reaction.
        CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.CorruptionBomb, N * 3 + E);
        CurrentPiece().EndTurn();
        // After the first turn end the archer is expected to be building up an ability.
        GetPiece(TestTag.Tag.Enemy3).AssertHasEffectState(DataKeys.EffectStateType.AbilityBuildUp);

        CurrentPiece().EndTurn();
        // One turn later the build-up is expected to have become CorruptedRage.
        GetPiece(TestTag.Tag.Enemy3).AssertHasEffectState(DataKeys.EffectStateType.CorruptedRage);

        CurrentPiece().EndTurn();
        // After the third turn end, the player's health of 5 is the sign that the leap landed.
        GetPiece(TestTag.Tag.Player1).AssertHasHealth(5);


        // A sand pile and a sand scorpion start on the board, and the pile is expected to release
        // a second scorpion.
        NewTestCase("Test_Sand_pile_emerge_behaviour")
            .SetCharacterClass(DataKeys.CharacterClass.Guardian)
            .CreatePiece(DataKeys.BoardPieceId.ScorpionSandPile, TestTag.Tag.Enemy2)
            .CreatePiece(DataKeys.BoardPieceId.SandScorpion, TestTag.Tag.Enemy4);
        // The pre-placed scorpion starts at 2 health, yet both scorpions checked below are
        // expected at 5.
        GetPiece(TestTag.Tag.Enemy4)
            .Init().SetHealth(2);

        // Six turn ends in a row give the pile the turns it needs before the check runs.
        CurrentPiece().EndTurn();
        CurrentPiece().EndTurn();
        CurrentPiece().EndTurn();
        CurrentPiece().EndTurn();
        CurrentPiece().EndTurn();
        CurrentPiece().EndTurn();

        CustomFunc(context => {
            // Team.Two holds the enemy pieces; the count check guards the two index reads that
            // follow.
            List<Piece> scorpions = gameContext.pieceAndTurnController.GetTeamPieces(Team.Two);
            context.AssertTrue(scorpions.Count>1, "Number of enemies > 1, was: " + scorpions.Count);

            AssertPieceNameContains(context,scorpions[0],"SandScorpion");
            AssertPieceNameContains(context,scorpions[1],"SandScorpion");

            // The bool from TryGetStat is ignored, so the equality asserts below are what catch a
            // missing or wrong health value.
            scorpions[0].effectSink.TryGetStat(Stats.Type.Health, out int health1);
            scorpions[1].effectSink.TryGetStat(Stats.Type.Health, out int health2);
            
            context.AssertEQ(health1, 5, "Health matching");
            context.AssertEQ(health2, 5, "Health matching");
        });


        {//FRENZY Scenario
            // Frenzy case: a lone scorpion at 4 health takes two Bone throws, and afterwards it is
            // expected to have burrowed into a sand pile.
            NewTestCase("Test_Scorpion_Frenzy_and_Burrow_behaviour")
                .SetCharacterClass(DataKeys.CharacterClass.Guardian)
                .CreatePiece(DataKeys.BoardPieceId.SandScorpion, TestTag.Tag.Enemy2);
            
            GetPiece(TestTag.Tag.Enemy2)
                .Init().SetHealth(4);

            CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Bone, N * 3 + E);
            AddPause(0.5f);
            // The half-second pause lets the first hit's reaction settle before checking that the
            // player is marked as the frenzy target.
            GetPiece(TestTag.Tag.Player1).AssertHasEffectState(DataKeys.EffectStateType.ScorpionFrenzyTarget);

            CurrentPiece().Action2().UseAbility(DataKeys.AbilityKey.Bone, N * 3 + E);
            // The second throw still leaves the turn with Player1.
            CurrentPiece().AssertIsPiece(TestTag.Tag.Player1);

            CurrentPiece().EndTurn();
            CurrentPiece().EndTurn();
            CustomFunc(context => {
                // The predicate returns false for every piece that is not a sand pile. For each
                // pile, FindRemovedPiece looks for a SandScorpion that was removed at the pile's
                // lowest grid cell. Finding it with 3 health passes and returns true; any other
                // health, or no piece, records a failure.
                gameContext.pieceAndTurnController.GetPieces(PieceAndTurnController.SearchPiece.All,
                    piece => {
                        if (piece.boardPieceId == DataKeys.BoardPieceId.ScorpionSandPile) {

                            Piece foundPiece = gameContext.pieceAndTurnController.FindRemovedPiece(piece.gridPos.min,
                                DataKeys.BoardPieceId.SandScorpion);
                            if (foundPiece != null) {

                                foundPiece.effectSink.TryGetStat(Stats.Type.Health, out int health);
                                
                                // The scorpion started this case at 4 health, so 3 is the value
                                // expected once it is found under the pile.
                                if (health == 3) {

                                    AssertPieceNameContains(context, foundPiece, "SandScorpion");
                                    return true;

                                } else {
                                    // Compares 1 with 2, so reaching this branch reports "HP
                                    // Mismatch." as a failed assertion.
                                    context.AssertEQ(1, 2, "HP Mismatch.");
                                }
                                
                                return false;
                            }
                            // Same device as above, reached when a pile exists but no removed
                            // scorpion sits at its cell.
                            context.AssertEQ(1, 2, "Couldnt find piece");

                            return false;
                            

                        } return false;
                    }
                );
            });
        }
        
        
        NewTestCase("Test_RootHoundMaster_behaviour_SpawnHound")
            .SetCharacterClass(DataKeys.CharacterClass.Assassin)
            .CreatePiece(DataKeys.BoardPieceId.DruidHoundMaster, TestTag.Tag.Enemy3);

        // The player uses LetItRain, then ends the turn so the hound master can act.
        CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.LetItRain, N * 3);
        CurrentPiece().EndTurn();

        AddPause(0.5f);

        IntPoint2D dogPos = IntPoint2D.Invalid;
        CustomFunc(context => {

            List<Piece> rootHounds = gameContext.pieceAndTurnController.GetTeamPieces(Team.Two);
            // A second Team.Two piece must exist before index 1 is read; its name must contain
            // RootHound.
            context.AssertTrue(rootHounds.Count > 1, "Number of enemies > 1, was: " + rootHounds.Count);
            dogPos = rootHounds[1].gridPos.min;
            AssertPieceNameContains(context, rootHounds[1], "RootHound");
        });

        NewTestCase("Test_RootHoundMaster_behaviour_HealHound")
            .SetCharacterClass(DataKeys.CharacterClass.Assassin)
            .CreatePiece(DataKeys.BoardPieceId.DruidHoundMaster, TestTag.Tag.Enemy3)
            .CreatePiece(DataKeys.BoardPieceId.RootHound, TestTag.Tag.Enemy2)
            .SetRndAlwaysReturnValue(0);//Always Heal

        // The hound starts at 1 health. With the random value fixed at 0 the master heals it, and
        // one turn end should bring it to 3.
        GetPiece(TestTag.Tag.Enemy2).Init().SetHealth(1);
        CurrentPiece().EndTurn();
        
        GetPiece(TestTag.Tag.Enemy2).AssertHasHealth(3);

        NewTestCase("Test_RootHoundMaster_behaviour_RetakeHound")
            .SetCharacterClass(DataKeys.CharacterClass.Assassin)
            .CreatePiece(DataKeys.BoardPieceId.DruidHoundMaster, TestTag.Tag.Enemy3)
            .CreatePiece(DataKeys.BoardPieceId.RootHound, TestTag.Tag.Enemy2);

        // The hound's base team is switched to the player's team, and after one turn end the
        // master is expected to have taken it back to Team.Two.
        CustomFunc(ctx => GetPieceFromTag(TestTag.Tag.Enemy2).UncharmedBaseTeam = Team.One);  //force control
        CurrentPiece().EndTurn();
        GetPiece(TestTag.Tag.Enemy2).AssertHasTeam(Team.Two);  //it has retaken control
        AddPause(.5f);

        
        NewTestCase("Test_ExplosiveOrb_behaviour").Ignore("test breaking")
            .SetCharacterClass(DataKeys.CharacterClass.Assassin)
            .CreatePiece(DataKeys.BoardPieceId.RootGolem, TestTag.Tag.Enemy2);
        
        
        // Golem case: the golem should be building up after the first turn end. The player then
        // steps once E and ends the turn, and is checked for health 5 at (9,5).
        CurrentPiece().EndTurn();
        GetPiece(TestTag.Tag.Enemy2).AssertHasEffectState(DataKeys.EffectStateType.AbilityBuildUp);
        CurrentPiece().Action1().MoveRel(E);
        CurrentPiece().EndTurn();
        AddPause(.5f);

        GetPiece(TestTag.Tag.Player1).AssertHasHealth(5);
        GetPiece(TestTag.Tag.Player1).AssertPosition(9,5);
        AddPause(.5f);
        
        
        NewTestCase("Test_Pike_Unit_Behaviour")
            .SetCharacterClass(DataKeys.CharacterClass.Assassin)
            .CreatePiece(DataKeys.BoardPieceId.RootBeast, TestTag.Tag.Enemy2);

        // The player steps E, then attacks with a forced Hit, which should leave the root beast at
        // 4 health.
        CurrentPiece().Action1().MoveRel(E);
        CurrentPiece().Action1().Attack(N * 3, Dice.Outcome.Hit);
        
        GetPiece(TestTag.Tag.Enemy2).AssertHasHealth(4);
        CurrentPiece().EndTurn();
        AddPause(1);
        
        // After the enemy turn and a one-second pause the beast is expected at (8,12) with 9
        // health.
        GetPiece(TestTag.Tag.Enemy2).AssertPosition(8,12);
        GetPiece(TestTag.Tag.Enemy2).AssertHasHealth(9);
        AddPause(.5f);

        // The player moves N and ends the turn; the beast's reply is checked below.
        CurrentPiece().Action1().MoveRel(N);
        CurrentPiece().EndTurn();
        
        CustomFunc(context => {
            // Takes the first piece owned by player 1 and requires its health to be below 10,
            // showing the beast dealt damage.
            List<Piece> player = gameContext.pieceAndTurnController.GetPlayerPieces(new PlayerId(1));
            context.AssertTrue(player[0].GetHealth() < 10, "Hp < 10. PLayer has taken damage ");
        });
        // The player is expected to finish at (11,3) after the beast's turn.
        GetPiece(TestTag.Tag.Player1).AssertPosition(11,3);
        AddPause(1);

        
        NewTestCase("Test_ChargeToSafety_Behaviour_with_AOE_HEAL")
        .SetCharacterClass(DataKeys.CharacterClass.Guardian)
            .CreatePiece(DataKeys.BoardPieceId.Sigataur, TestTag.Tag.Enemy3)
            .CreatePiece(DataKeys.BoardPieceId.Sigataur, TestTag.Tag.Enemy1)
            .CreatePiece(DataKeys.BoardPieceId.Sigataur, TestTag.Tag.Enemy5);
    
        // The player is placed at (8,10) before the three centaurs act.
        GetPiece(TestTag.Tag.Player1).Init().SetPosition(8, 10);

        // All three centaurs start at 2 health, and each is expected at 11 after two turn ends.
        GetPiece(TestTag.Tag.Enemy3).Init().SetHealth(2);
        GetPiece(TestTag.Tag.Enemy1).Init().SetHealth(2);
        GetPiece(TestTag.Tag.Enemy5).Init().SetHealth(2);

        // The player casts God on itself, then two turn ends let the centaurs run to safety and
        // heal.
        CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.God,SELF);
        CurrentPiece().EndTurn();
        AddPause(0.5f);//Wait for update
        CurrentPiece().EndTurn();
        GetPiece(TestTag.Tag.Enemy3).AssertHasHealth(11);
        GetPiece(TestTag.Tag.Enemy1).AssertHasHealth(11);
        GetPiece(TestTag.Tag.Enemy5).AssertHasHealth(11);
        
                    
        NewTestCase("Test_KeepDistance_behaviour").Ignore("Currently not active")
            .SetCharacterClass(DataKeys.CharacterClass.Assassin)
            .CreatePiece(DataKeys.BoardPieceId.Sigataur, TestTag.Tag.Enemy2);
    
        // The player starts at (8,5), and after one turn end the centaur is expected to have kept
        // its distance by standing at (8,12).
        GetPiece(TestTag.Tag.Player1).Init().SetPosition(8, 5);
        CurrentPiece().EndTurn();

        AddPause(0.5f);//Wait for update

        GetPiece(TestTag.Tag.Enemy2).AssertPosition(8,12);
        
        NewTestCase("Test_Centaur_Javelin_and_Charge").Ignore("Dependency of whether or not Javelin has a chargeup")
            .SetCharacterClass(DataKeys.CharacterClass.Guardian)
            .CreatePiece(DataKeys.BoardPieceId.Sigataur, TestTag.Tag.Enemy2);
    
        // Three turn ends with pauses between them leave room for a javelin build-up and the
        // charge. The player's health of 7 is the expected result.
        CurrentPiece().EndTurn();
        AddPause(0.5f);//Wait for update
        CurrentPiece().EndTurn();

        AddPause(0.5f);//Wait for update
        CurrentPiece().EndTurn();

        GetPiece(TestTag.Tag.Player1).AssertHasHealth(7);
        AddPause(0.5f);//Wait for update
        
        NewTestCase("Test_Centaur_AOE_Heal").Ignore("New Behaviour is coming")
            .SetCharacterClass(DataKeys.CharacterClass.Guardian)
            .CreatePiece(DataKeys.BoardPieceId.Sigataur, TestTag.Tag.Enemy2)
            .CreatePiece(DataKeys.BoardPieceId.Sigataur, TestTag.Tag.Enemy4);
    
        // The two centaurs start at 2 health, the second moved to (9,7). After one turn end they
        // are expected at 5 and 8 respectively.
        GetPiece(TestTag.Tag.Enemy2).Init().SetHealth(2);
        GetPiece(TestTag.Tag.Enemy4).Init().SetHealth(2).SetPosition(9,7);
        CurrentPiece().EndTurn();
        AddPause(0.5f);//Wait for update
        
        GetPiece(TestTag.Tag.Enemy2).AssertHasHealth(5);
        GetPiece(TestTag.Tag.Enemy4).AssertHasHealth(8);
        AddPause(0.5f);//Wait for update
        
        //=======================================================================//
        //      SPAWN RAT ON TICK TEST
        //=======================================================================//
        NewTestCase("TestSpawnRatOnTick")
            .SetRndAlwaysReturnValue(0)
            .CreatePiece(enemy_rat, TestTag.Tag.Enemy1);
        // First turn end: the rat spawner should enter SpawnBuildUp. Two more turn ends let the
        // spawn complete.
        CurrentPiece().EndTurn();
        GetPiece(TestTag.Tag.Enemy1).AssertHasEffectState(DataKeys.EffectStateType.SpawnBuildUp);
        CurrentPiece().EndTurn();
        CurrentPiece().EndTurn();

        CustomFunc(context => {
            List<Piece> rats = gameContext.pieceAndTurnController.GetTeamPieces(Team.Two);
            // A second Team.Two piece must exist, and its name must contain "Rat".
            context.AssertTrue(rats.Count > 1, "Number of enemies > 1, was: " + rats.Count);
            AssertPieceNameContains(context, rats[1], "Rat");
        });
        AddPause(0.5f);//Wait for update
        
        NewTestCase("TestSpawnRatOnTick_outOfSight")
            .SetRndAlwaysReturnValue(0)
            .CreatePiece(enemy_rat, TestTag.Tag.Enemy1)
            ;
        // The player is moved to (4,5), so this variant checks spawning while the spawner may not
        // see the player.
        GetPiece(TestTag.Tag.Player1).Init().SetPosition(4,5);
        CurrentPiece().EndTurn();
        GetPiece(TestTag.Tag.Enemy1).AssertHasEffectState(DataKeys.EffectStateType.SpawnBuildUp);
        CurrentPiece().EndTurn();
        CurrentPiece().Action1().MoveRel(N*2);
        // After the player moves N*2, the spawner is expected to still carry SpawnBuildUp, checked
        // with an extra argument of 1.
        GetPiece(TestTag.Tag.Enemy1).AssertHasEffectState(DataKeys.EffectStateType.SpawnBuildUp,1);
        
        CurrentPiece().EndTurn();
        CustomFunc(context => {
            List<Piece> rats = gameContext.pieceAndTurnController.GetTeamPieces(Team.Two);
            context.AssertTrue(rats.Count > 1, "Number of enemies > 1, was: " + rats.Count);
            AssertPieceNameContains(context, rats[1], "Rat");
        });
        AddPause(0.5f);//Wait for update
        
        
        

        //=======================================================================//
        //      PANIC TESTS
        //=======================================================================//
        
        NewTestCase("TestPanic_dontEndUpOnTopOfEachOther")
            .CreatePiece(enemy_disease, TestTag.Tag.Enemy1)
            .CreatePiece(enemy_disease, TestTag.Tag.Enemy5)
            .CreatePiece(enemy_disease, TestTag.Tag.Enemy6)
            .SetRndAlwaysReturnValue(0);//enemies do the same every time.
        
        // Enemy1 is left at 1 health before the forced Hit, so the attack can trigger the death
        // panic configured on enemy_disease.
        GetPiece(TestTag.Tag.Enemy1).Init().SetHealth(1);
        CurrentPiece().Action1().Attack(E, Dice.Outcome.Hit);
        // The four-second pause gives the panicking pieces time to finish moving before their
        // tiles are compared.
        AddPause(4f);
        CustomFunc(context => {
            IntPoint2D enemy5 = GetPieceTileCoordinates(TestTag.Tag.Enemy5);
            IntPoint2D enemy6 = GetPieceTileCoordinates(TestTag.Tag.Enemy6);
            // Enemy5 and Enemy6 must end on different tiles.
            context.AssertFalse(enemy5.Equals(enemy6), "Don't panic to same tile!!");
        });
        
        NewTestCase("TestPanic")
            .CreatePiece(enemy_disease, TestTag.Tag.Enemy1)
            .CreatePiece(enemy_disease, TestTag.Tag.Enemy2)
            .CreatePiece(enemy_disease, TestTag.Tag.Enemy3)
            .CreatePiece(enemy_disease, TestTag.Tag.Enemy4)
            .SetRndAlwaysReturnValue(0);//enemies do the same every time.
        
        // Same setup as above with four enemies. Enemy2 and Enemy4 are expected to panic, and
        // Enemy3 is not.
        GetPiece(TestTag.Tag.Enemy1).Init().SetHealth(1);
        CurrentPiece().Action1().Attack(E, Dice.Outcome.Hit);
        GetPiece(TestTag.Tag.Enemy2).AssertHasEffectState(DataKeys.EffectStateType.Panic);
        GetPiece(TestTag.Tag.Enemy4).AssertHasEffectState(DataKeys.EffectStateType.Panic);
        GetPiece(TestTag.Tag.Enemy3).AssertDontHaveEffectState(DataKeys.EffectStateType.Panic);

        AddPause(1f);
        
        //=======================================================================//
        //      Dead pieces cannot panic?
        //=======================================================================//

        NewTestCase("TestPanic_deadPiecesCannotPanic")
            .SetCharacterClass(DataKeys.CharacterClass.Sorcerer)
            .CreatePiece(DataKeys.BoardPieceId.OilLamp, TestTag.Tag.Enemy2)
            .CreatePiece(enemy_disease, TestTag.Tag.Enemy1)
            .CreatePiece(enemy_disease, TestTag.Tag.Enemy3);
        
        // Captured by both lambdas, so the piece read in the first CustomFunc is the one checked
        // after the Fireball.
        Piece deadPieceToTest = null;
        CustomFunc(context => {
            deadPieceToTest = GetPieceFromTag(TestTag.Tag.Enemy3);
             });
        // Enemy1 and Enemy3 are placed at (7,8) and (9,8) with 1 health, so a single Fireball can
        // reach both.
        GetPiece(TestTag.Tag.Enemy1)
            .Init().SetPosition(7, 8)
            .SetHealth(1);
        GetPiece(TestTag.Tag.Enemy3)
            .Init().SetPosition(9, 8)
            .SetHealth(1);

        AddPause(5f);
        
        // After the five-second pause the Sorcerer casts Fireball; the captured Enemy3 must be
        // dead and still at (9,8).
        CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Fireball, N*3);
        
        
        CustomFunc(context => {
            context.AssertNotNull(deadPieceToTest, "");
            context.AssertTrue(deadPieceToTest.IsDead(), "");
            context.AssertEQ(deadPieceToTest.gridPos.min, new IntPoint2D(9, 8),  "You are not allowed to run away in panic, you are DEAD!"); //run away? It's dead!!
        });
        AddPause(5f);
        
        
        
        
        NewTestCase("TestEnemyGetsPanicedByEyeOfAvalon")
            .SetRndAlwaysReturnValue(0)
            .CreatePiece(DataKeys.BoardPieceId.GoblinFighter, TestTag.Tag.Enemy1)
            .CreatePiece(DataKeys.BoardPieceId.GoblinFighter, TestTag.Tag.Enemy2);//enemies do the same every time.
        
        // DetectEnemies places an EyeOfAvalon piece. The next step finds it by board piece id
        // among all pieces and drops its health to 0 before the turn ends.
        CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.DetectEnemies,N*5);
        CustomFunc(context => { //Kill the Eye of Avalon
            Piece? ovelay_player = gameContext.pieceAndTurnController.FindFirstPiece(p => p.boardPieceId == DataKeys.BoardPieceId.EyeOfAvalon,
                PieceAndTurnController.SearchPiece.All);
            ovelay_player.effectSink.TrySetStatScaled(Stats.Type.Health, 0);
        });
        CurrentPiece().EndTurn();
        
        NewTestCase("TestEnemyGetsPanicedByPoisonGas2")
            .SetRndAlwaysReturnValue(0)
            .CreatePiece(DataKeys.BoardPieceId.GoblinFighter, TestTag.Tag.Enemy1)
            .CreatePiece(DataKeys.BoardPieceId.GoblinFighter, TestTag.Tag.Enemy2);//enemies do the same every time.
        
        
        // Enemy1 starts at 1 health and Diseased. The player then moves N*3 + W*3 and ends the
        // turn.
        GetPiece(TestTag.Tag.Enemy1)
            .Init().SetHealth(1)
            .SetStatusEffect(DataKeys.EffectStateType.Diseased);
 
        CurrentPiece().Action1().MoveRel(N*3 + W*3);
        
        CurrentPiece().EndTurn();
        
        
        
        
        
        NewTestCase("TestEnemyGetsPanicedByExplodingLamp")
            .SetRndAlwaysReturnValue(0)
            .CreatePiece(DataKeys.BoardPieceId.GoblinFighter, TestTag.Tag.Enemy1)
            .CreatePiece(DataKeys.BoardPieceId.GoblinFighter, TestTag.Tag.Enemy2);//enemies do the same every time.
        
        GetPiece(TestTag.Tag.Enemy2)
            .Init().SetHealth(1);
        
        CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.OilLamp, N*3);//Sorcerer Throws OilLamp on enemy2 adjacent to enemy1
        CurrentPiece().Action2().UseAbility(DataKeys.AbilityKey.Arrow, N*3); //1st Fighter throws Arrow on the OilLamp killing enemey 2 and making enemey 1 run.
        
        
        //=======================================================================//
        //      TEST SPAWN SLIME ON TICK TEST
        //=======================================================================//
        NewTestCase("TestSpawnSlimeOnTick")
            .SetRndAlwaysReturnValue(0)
            .CreatePiece(enemy_slime, TestTag.Tag.Enemy1);
        // A single turn end is enough here: a second Team.Two piece whose name contains "Slime" is
        // expected right after it.
        CurrentPiece().EndTurn();
        CustomFunc(context => {
            List<Piece> rats = gameContext.pieceAndTurnController.GetTeamPieces(Team.Two);
            context.AssertTrue(rats.Count > 1, "Number of enemies > 1, was: " + rats.Count);
            AssertPieceNameContains(context, rats[1], "Slime");
        });
        AddPause(0.5f);//Wait for update
        
        
        
        //=======================================================================//
        //      TEST CHARGE-UP ON BOSS: AttackOnHit
        //=======================================================================//
        NewTestCase("Test_BossSnake_StunnedWhenHitTail")
            .SetCharacterClass(DataKeys.CharacterClass.Hunter)
            .CreatePiece(DataKeys.BoardPieceId.SnakeTailBoss, TestTag.Tag.Enemy1)
            .CreatePiece(DataKeys.BoardPieceId.SnakeBoss, TestTag.Tag.Enemy2);

        // The Hunter fires an arrow E, and the boss head, Enemy2, is expected to be Stunned as a
        // result.
        CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Arrow, E);
        GetPiece(TestTag.Tag.Enemy2).AssertHasEffectState(DataKeys.EffectStateType.Stunned);

    }

    /// <summary>
    /// Fails the test when the piece has no GameObject or its name lacks partOfName. The check is a
    /// case-sensitive substring match, so a name such as "RootHound_2" passes for "RootHound" but
    /// "roothound_2" does not.
    /// </summary>
    private void AssertPieceNameContains(TestContext context, Piece p, string partOfName) {
        GameObject go = p.GameObject;
        // Unity's overloaded == also treats a destroyed GameObject as null, and returning here
        // keeps go.name from being read on it.
        if (go == null) {
            context.CriticalError("Piece has not gameObject!");
            return;
        }

        if (go.name.Contains(partOfName)) {
            return;
        }
        // Both the expected fragment and the actual name go into the message, so a failed spawn
        // shows what appeared instead.
        context.CriticalError("Piece name should contain "+partOfName+", but did not. Name was " + go.name);
    }


}
