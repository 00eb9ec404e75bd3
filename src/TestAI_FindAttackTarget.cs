/*
 * Registers scenario tests for the AI routine that chooses an attack target, all inside Awake
 * through the BrainTest fluent helpers. Each case opens with NewTestCase, which spawns pieces from
 * a configurer or a BoardPieceId under a tag. GetPiece(...).Init() calls that follow adjust
 * position, stats or status effects, and a CustomFunc lambda then queries TestAI and asserts on
 * the result through its context. No handle ties these calls to their case, so statement order
 * alone decides which case each setup and check belongs to. PVP cases switch global values on at
 * the start of their lambda and reset them at its end.
 */
using System;
using System.Linq;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Board;
using Boardgame.Data;
using Boardgame.Testing;
using Boardgame.Testing.Impl;
using DataKeys;
using UnityEngine;

using Piece = Boardgame.BoardEntities.Piece;
using static Boardgame.Testing.BrainTest;

/// <summary>
/// A MonoBehaviour, so Unity calls Awake when the component loads, and that single call registers
/// every case in order.
/// </summary>
public class TestAI_FindAttackTarget : MonoBehaviour
{
    /// <summary>
    /// The checks sit in lambdas handed to CustomFunc, which BrainTest calls with the context the
    /// asserts go through. Outer locals such as the configurers are shared by reference across
    /// cases.
    /// </summary>
    private void Awake()
    {
        // Base enemy template, with vision range 20 and move range 2. The same configurer variable
        // is passed to most cases below, so changing these settings changes all of those cases at
        // once.
        var enemyTemplateConfigurer = BrainTest.ConfigurePieceConfigDTO()
                                            .SetupEnemy()
                                            .SetVisionRange(20)
                                            .SetMoveRange(2);

        // Same settings as the base enemy template plus SetTeam(Team.One). Only
        // TestCharmedEnemiesDontAttackEachOtherWhenNoEnemies uses it, and there a HeroBot must
        // find no target among two pieces built from it.
        var enemyTemplateConfigurer2 = BrainTest.ConfigurePieceConfigDTO()
                                            .SetupEnemy()
                                            .SetVisionRange(20)
                                            .SetMoveRange(2)
                                            .SetTeam(Boardgame.BoardEntities.Team.One);

        // Player template with no extra settings. It adds player pieces beside the default
        // Player1, and in the frenzy cases it is spawned under the Enemy6 tag.
        var playerTemplateConfigurer = BrainTest.ConfigurePieceConfigDTO()
                                            .SetupPlayer();

        // Most cases pin the random value to 0 and disable enemy AI, so the chosen target can be
        // compared against one fixed expected outcome.
        BrainTest.NewTestCase("TestPieceInMeleeRange", 1)
                 .DisableEnemyAI()
                 .SetRndAlwaysReturnValue(0)
                 .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy1);

        // GetAttackTargetForPiece returns a record whose piece, pieceVisible, inMeleeAttackRange
        // and Valid members are what every check below reads.
        BrainTest.CustomFunc(context =>
        {
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy1);
            // Player1 is never passed to CreatePiece in this file, yet every case can fetch it by
            // tag, so it comes with each case's starting board.
            var player1 = BrainTest.GetPieceFromTag(TestTag.Tag.Player1);
            // Identity is compared through networkID and location through gridPos.min. Together
            // they confirm the exact piece, not just one standing on the same tile.
            context.AssertEQ(attackTarget.piece.networkID, player1.networkID, "photonViewId");
            context.AssertEQ(attackTarget.piece.gridPos.min, player1.gridPos.min, "gridPos");
            context.AssertTrue(attackTarget.inMeleeAttackRange, "inMeleeAttackRange");
            context.AssertTrue(attackTarget.pieceVisible, "isVisible");
        });

        // Same template, but spawned at the Enemy5 tag. The target stays Player1 and visible,
        // while melee flips to false, showing that sight and melee reach are judged separately.
        BrainTest.NewTestCase("TestPieceOutOfMeleeRange", 1)
                 .DisableEnemyAI()
                 .SetRndAlwaysReturnValue(0)
                 .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy5);
        BrainTest.CustomFunc(context =>
        {
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy5);
            var player1 = BrainTest.GetPieceFromTag(TestTag.Tag.Player1);
            // Here the piece objects themselves are compared, rather than their network ids.
            context.AssertEQ(attackTarget.piece, player1, "piece");
            context.AssertEQ(attackTarget.piece.gridPos.min, player1.gridPos.min, "tile");
            context.AssertFalse(attackTarget.inMeleeAttackRange, "inMeleeAttackRange");
            context.AssertTrue(attackTarget.pieceVisible, "isVisible");
        });

        // Enemy4's spawn has terrain between it and Player1. This non-bloodhound case must come
        // back with no piece and no visibility.
        BrainTest.NewTestCase("TestEnemyDontTargetThroughTerrain_seeThroughHeight", 1)
                 .DisableEnemyAI()
                 .SetRndAlwaysReturnValue(0)
                 .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy4);
        BrainTest.CustomFunc(context =>
        {
            var enemy = BrainTest.GetPieceFromTag(TestTag.Tag.Enemy4);
            // Woken first because, as the comment further down notes, a sleeping AI does not
            // recalculate its targets.
            enemy.pieceAI.memory.WakeUp();
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy4);
            context.AssertTrue(attackTarget.piece == null, "attackTarget.piece == null");
            context.AssertFalse(attackTarget.pieceVisible, "this piece is actually not visible, terrain in the way");
        });

        // Same layout as the case before. The only change is bloodhound mode, which is why a
        // target is now found even though sight is still blocked.
        BrainTest.NewTestCase("TestEnemyDontTargetThroughTerrain_seeThroughHeight_BLOODHOUND", 1)
                 .DisableEnemyAI()
                 .SetRndAlwaysReturnValue(0)
                 .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy4);
        BrainTest.CustomFunc(context =>
        {
            var enemy = BrainTest.GetPieceFromTag(TestTag.Tag.Enemy4);
            enemy.pieceAI.memory.EnableBloodhoundAndWakeUp();
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy4);
            // The target must sit on Player1's tile while pieceVisible stays false. Bloodhound
            // tracking supplies a target without line of sight.
            context.AssertEQ(attackTarget.piece.gridPos.min, BrainTest.GetPieceTileCoordinates(TestTag.Tag.Player1), "");
            context.AssertFalse(attackTarget.pieceVisible, "this piece is actually not visible, terrain in the way");
        });

        // Builds 13 cases, one for each player distance from 1 to 13 tiles, along a single column.
        for (int increasingPlayerY = 1; increasingPlayerY <= 13; increasingPlayerY++)
        {
            // The copy is required. A C# for loop has one shared variable, so lambdas capturing
            // increasingPlayerY would all read 14 once the loop ends. playerY is a fresh variable
            // in each iteration.
            int playerY = increasingPlayerY;
            // Case names embed the distance, for example playerY 5 gives
            // "TestEnemySeeThroughTerrain_<20,0>to<20,5>".
            BrainTest.NewTestCase("TestEnemySeeThroughTerrain_<20,0>to<20," + playerY + ">", 1)
                     .DisableEnemyAI()
                     .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy1)
                     .SetRndAlwaysReturnValue(0);

            // Enemy at (20,0) and player at (20,playerY) share x = 20, so they are exactly playerY
            // tiles apart. These calls run after CreatePiece, so they override the spawn
            // positions.
            BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(20, 0).WakeUp();
            BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(20, playerY);

            BrainTest.CustomFunc(context =>
            {
                var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy1);
                // The target is expected on the player's tile for every distance, including those
                // where it is not visible.
                context.AssertEQ(attackTarget.piece.gridPos.min, new IntPoint2D(20, playerY), "");
                // Distances 1 to 8 must be visible and 9 to 13 not. Every distance is below the
                // template's vision range of 20, so the cut between 8 and 9 does not come from
                // that range.
                if (playerY <= 8)
                {
                    context.AssertTrue(attackTarget.pieceVisible, "target visible");
                }
                else
                {
                    context.AssertFalse(attackTarget.pieceVisible, "pieceVisible");
                }
            });
        }

        // First of four cases with the same shape: a status effect on Player1 must leave Enemy1
        // with no piece, no visibility and no melee. Only the effect changes, here Petrified.
        BrainTest.NewTestCase("TestEnemyDontTargetPetrified", 1)
                 .DisableEnemyAI()
                 .SetRndAlwaysReturnValue(0)
                 .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy1);
        // Init returns a chainable handle, and SetStatusEffect applies the effect during setup,
        // before the check runs.
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetStatusEffect(EffectStateType.Petrified, -1);

        BrainTest.CustomFunc(context =>
        {
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy1);
            context.AssertTrue(attackTarget.piece == null, "no valid piece to attack");
            context.AssertFalse(attackTarget.pieceVisible, "");
            context.AssertFalse(attackTarget.inMeleeAttackRange, "");
        });

        // Same shape with Untargetable.
        BrainTest.NewTestCase("TestEnemyDontTargetUntargetable", 1)
                 .DisableEnemyAI()
                 .SetRndAlwaysReturnValue(0)
                 .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy1);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetStatusEffect(EffectStateType.Untargetable, -1);

        BrainTest.CustomFunc(context =>
        {
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy1);
            context.AssertTrue(attackTarget.piece == null, "no valid piece to attack");
            context.AssertFalse(attackTarget.pieceVisible, "");
            context.AssertFalse(attackTarget.inMeleeAttackRange, "");
        });

        // Same shape with Invisible.
        BrainTest.NewTestCase("TestEnemyDontTargetInvisible", 1)
                 .DisableEnemyAI()
                 .SetRndAlwaysReturnValue(0)
                 .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy1);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetStatusEffect(EffectStateType.Invisible, -1);

        BrainTest.CustomFunc(context =>
        {
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy1);
            context.AssertTrue(attackTarget.piece == null, "no valid piece to attack");
            context.AssertFalse(attackTarget.pieceVisible, "");
            context.AssertFalse(attackTarget.inMeleeAttackRange, "");
        });

        // Same shape with PVPStealthed. A later PVP case shows that this effect also blocks a
        // remembered target.
        BrainTest.NewTestCase("TestEnemyDontTargetPVPStealthed", 1)
                 .DisableEnemyAI()
                 .SetRndAlwaysReturnValue(0)
                 .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy1);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetStatusEffect(EffectStateType.PVPStealthed, -1);

        BrainTest.CustomFunc(context =>
        {
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy1);
            context.AssertTrue(attackTarget.piece == null, "no valid piece to attack");
            context.AssertFalse(attackTarget.pieceVisible, "");
            context.AssertFalse(attackTarget.inMeleeAttackRange, "");
        });

        // Enemy4 moved to (8,4) with Player4 nearby. Player4 must still be chosen as the target,
        // but the height difference must keep melee false.
        BrainTest.NewTestCase("NoMeleeAttackOnHighGround", 1)
                 .DisableEnemyAI()
                 .SetRndAlwaysReturnValue(0)
                 .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy4)
                 .CreatePiece(playerTemplateConfigurer, TestTag.Tag.Player4);

        BrainTest.GetPiece(TestTag.Tag.Enemy4).Init().SetPosition(8, 4);

        BrainTest.CustomFunc(context =>
        {
            BrainTest.gameContext.boardModel.tileSet.WallInTheWayOfMove(new Boardgame.Data.IntPoint2D(8, 4),
                                                                        new Boardgame.Data.IntPoint2D(8, 5));

            // Targeting and melee reach are separate results here: the piece is picked even though
            // it cannot be struck in melee.
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy4);
            context.AssertEQ(attackTarget.piece,
                            BrainTest.GetPieceFromTag(TestTag.Tag.Player4),
                            "piece to attack is player4");
            context.AssertFalse(attackTarget.inMeleeAttackRange,
                            "meleeRange should be false, piece is on high ground");
        });

        // Mirror of the high-ground case. Enemy at (9,5) and player at (9,4) differ by only one y
        // step, yet melee must be false because the enemy stands lower.
        BrainTest.NewTestCase("NoMeleeAttackOnLowGround", 1)
                 .DisableEnemyAI()
                 .SetRndAlwaysReturnValue(0)
                 .CreatePiece(playerTemplateConfigurer, TestTag.Tag.Player4)
                 .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy4);

        BrainTest.GetPiece(TestTag.Tag.Enemy4).Init().SetPosition(9, 5);
        BrainTest.GetPiece(TestTag.Tag.Player4).Init().SetPosition(9, 4);

        BrainTest.CustomFunc(context =>
        {
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy4);
            context.AssertEQ(attackTarget.piece,
                            BrainTest.GetPieceFromTag(TestTag.Tag.Player4),
                            "piece to attack is player4");
            context.AssertFalse(attackTarget.inMeleeAttackRange,
                            "meleeRange should be false, piece is on low ground");
        });

        BrainTest.NewTestCase("MoveUpstairsAndAttack_regression", 1)
                 .DisableEnemyAI()
                 .CreatePiece(playerTemplateConfigurer, TestTag.Tag.Player4)
                 .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy4);

        // Move range raised from the template's 2 to 4, with the enemy at (11,3). Here melee is
        // expected true, which the assertion message ties to climbing the stairs onto the target's
        // level.
        BrainTest.GetPiece(TestTag.Tag.Enemy4).Init().SetStat(Stats.Type.MoveRange, 4).SetPosition(11, 3);

        BrainTest.CustomFunc(context =>
        {
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy4);
            context.AssertEQ(attackTarget.piece,
                            BrainTest.GetPieceFromTag(TestTag.Tag.Player4),
                            "piece to attack is player4");
            context.AssertTrue(attackTarget.inMeleeAttackRange,
                            "meleeRange should be true, we have walked up the stairs and are on same level");
        });

        // Enemy3's spawn has no player in view, so every field must come back empty and Valid
        // false, with Valid matching the missing piece.
        BrainTest.NewTestCase("TestNoPlayersInSight", 1)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0)
            .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy3);

        BrainTest.CustomFunc(context =>
        {
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy3);
            context.AssertTrue(attackTarget.piece == null, "piece==null");
            context.AssertFalse(attackTarget.inMeleeAttackRange, "inMeleeAttackRange");
            context.AssertFalse(attackTarget.pieceVisible, "pieceVisible");
            context.AssertFalse(attackTarget.Valid, "Valid");
        });

        // Adds Player3 beside Player1. The check expects the chosen target to stand at (10,10).
        BrainTest.NewTestCase("Test2PlayersDifferentDist", 1)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0)
            .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy1)
            .CreatePiece(playerTemplateConfigurer, TestTag.Tag.Player3);

        BrainTest.CustomFunc(context =>
        {
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy1);
            var enemyPosition = new IntPoint2D(10, 10);
            var playerPosition = new IntPoint2D(8, 8);
            context.AssertEQ(attackTarget.piece.gridPos.min, enemyPosition, "");
        });

        // Player1's health drops to 4 and Player2 moves to (9,13). The target must be Player2's
        // tile, so this layout fixes how health and distance trade off against each other.
        BrainTest.NewTestCase("Test2PlayersDifferentDist_Regression", 1)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0)
            .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy1)
            .CreatePiece(playerTemplateConfigurer, TestTag.Tag.Player2);

        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetHealth(4);
        BrainTest.GetPiece(TestTag.Tag.Player2).Init().SetPosition(9, 13);

        // enemy, enemyPosition and playerPosition are the locals here. Only playerPosition feeds
        // the assertion.
        BrainTest.CustomFunc(context =>
        {
            var enemy = BrainTest.GetPieceFromTag(TestTag.Tag.Enemy1);
            var enemyPosition = new IntPoint2D(10, 10);
            var playerPosition = new IntPoint2D(9, 13);
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy1);
            context.AssertEQ(attackTarget.piece.gridPos.min, playerPosition, "");
        });

        BrainTest.NewTestCase("Test2PlayersAtSameDist", 1)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0)
            .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy1)
            .CreatePiece(playerTemplateConfigurer, TestTag.Tag.Player2);

        // Health is set inside the lambda, so each query sees the values written just before it.
        BrainTest.CustomFunc(context =>
        {
            var player1 = BrainTest.GetPieceFromTag(TestTag.Tag.Player1);
            var player2 = BrainTest.GetPieceFromTag(TestTag.Tag.Player2);
            // Worked tie-break at equal distance: health 3 against 2 picks Player2. After the swap
            // to 2 against 3, Player1 is picked. The lower health wins, and each call recomputes
            // from the current stats.
            player1.SetStatAbsoluteValue(Stats.Type.Health, 3);
            player2.SetStatAbsoluteValue(Stats.Type.Health, 2);

            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy1);
            context.AssertEQ(attackTarget.piece.gridPos.min, player2.gridPos.min, "Attack player 2 (lowest health)");

            player1.SetStatAbsoluteValue(Stats.Type.Health, 2);
            player2.SetStatAbsoluteValue(Stats.Type.Health, 3);

            attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy1);
            context.AssertEQ(attackTarget.piece.gridPos.min, player1.gridPos.min, "Attack player 1 (lowest health)");
        });

        // Three GetStrongestTarget cases share this layout: two Cavetrolls, Enemy2 moved to
        // (7,11), and a confused ChestGoblin at (9,14) doing the asking. Confusion is what makes
        // the other enemies its candidates.
        BrainTest.NewTestCase("TestGetStrongestClosestEnemy_whenEqual", 1)
                 .DisableEnemyAI()
                 .SetRndAlwaysReturnValue(0)
                 .CreatePiece(BoardPieceId.Cavetroll, TestTag.Tag.Enemy1)
                 .CreatePiece(BoardPieceId.Cavetroll, TestTag.Tag.Enemy2)
                 .CreatePiece(BoardPieceId.ChestGoblin, TestTag.Tag.Enemy3);

        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(7, 11);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).Init().SetPosition(9, 14)
                                                   .SetStatusEffect(EffectStateType.Confused, -1);

        BrainTest.CustomFunc(context =>
        {
            // With both trolls at full health, Enemy1 must be chosen.
            context.AssertEQ(TestAI.GetStrongestTarget(TestTag.Tag.Enemy3), BrainTest.GetPieceFromTag(TestTag.Tag.Enemy1), "");
        });

        BrainTest.NewTestCase("TestGetStrongestEnemy_whenClosestIsHurt", 1)
                 .DisableEnemyAI()
                 .SetRndAlwaysReturnValue(0)
                 .CreatePiece(BoardPieceId.Cavetroll, TestTag.Tag.Enemy1)
                 .CreatePiece(BoardPieceId.Cavetroll, TestTag.Tag.Enemy2)
                 .CreatePiece(BoardPieceId.ChestGoblin, TestTag.Tag.Enemy3);

        // Enemy1 drops to health 1, and GetStrongestTarget must then switch to the unhurt Enemy2.
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetHealth(1);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(7, 11);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).Init().SetPosition(9, 14)
                                                   .SetStatusEffect(EffectStateType.Confused, -1);

        BrainTest.CustomFunc(context =>
        {
            context.AssertEQ(TestAI.GetStrongestTarget(TestTag.Tag.Enemy3), BrainTest.GetPieceFromTag(TestTag.Tag.Enemy2), "");
        });

        // Same hurt Enemy1 as the case before, but GetStrongestTargetWithMostDamage must now pick
        // Enemy1. Damage taken counts for it where plain strength counted against it.
        BrainTest.NewTestCase("TestGetStrongestEnemyWithDamage_whenClosestIsHurt", 1)
                 .DisableEnemyAI()
                 .SetRndAlwaysReturnValue(0)
                 .CreatePiece(BoardPieceId.Cavetroll, TestTag.Tag.Enemy1)
                 .CreatePiece(BoardPieceId.Cavetroll, TestTag.Tag.Enemy2)
                 .CreatePiece(BoardPieceId.ChestGoblin, TestTag.Tag.Enemy3);

        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetHealth(1);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(7, 11);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).Init().SetPosition(9, 14)
                                                   .SetStatusEffect(EffectStateType.Confused, -1);

        BrainTest.CustomFunc(context =>
        {
            context.AssertEQ(TestAI.GetStrongestTargetWithMostDamage(TestTag.Tag.Enemy3), BrainTest.GetPieceFromTag(TestTag.Tag.Enemy1), "");
        });

        // Now the farther troll, Enemy2 at (7,11), is the hurt one and must be chosen. So damage
        // decides regardless of which troll won the even case.
        BrainTest.NewTestCase("TestGetStrongestEnemyWithDamage_whensFurthestIsHurt", 1)
                 .DisableEnemyAI()
                 .SetRndAlwaysReturnValue(0)
                 .CreatePiece(BoardPieceId.Cavetroll, TestTag.Tag.Enemy1)
                 .CreatePiece(BoardPieceId.Cavetroll, TestTag.Tag.Enemy2)
                 .CreatePiece(BoardPieceId.ChestGoblin, TestTag.Tag.Enemy3);

        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetPosition(7, 11).SetHealth(1);
        BrainTest.GetPiece(TestTag.Tag.Enemy3).Init().SetPosition(9, 14)
                                                   .SetStatusEffect(EffectStateType.Confused, -1);

        BrainTest.CustomFunc(context =>
        {
            context.AssertEQ(TestAI.GetStrongestTargetWithMostDamage(TestTag.Tag.Enemy3), BrainTest.GetPieceFromTag(TestTag.Tag.Enemy2), "");
        });

        // The Downed effect is enabled inside the lambda, just before the query. Player1 must be
        // skipped and Player3 chosen instead.
        BrainTest.NewTestCase("TestIgnoreDowned", 1)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0)
            .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy1)
            .CreatePiece(playerTemplateConfigurer, TestTag.Tag.Player3);

        BrainTest.CustomFunc(context =>
        {
            // GetPieceTileCoordinates gives the tile that gridPos.min is compared against.
            var player3 = BrainTest.GetPieceTileCoordinates(TestTag.Tag.Player3);
            var player1 = BrainTest.GetPieceFromTag(TestTag.Tag.Player1);
            player1.EnableEffectState(EffectStateType.Downed, -1);
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy1);
            context.AssertEQ(attackTarget.piece.gridPos.min, player3, "");
        });

        // Same as TestIgnoreDowned, but with Stealthed on Player1.
        BrainTest.NewTestCase("TestIgnoreStealthed", 1)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0)
            .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy1)
            .CreatePiece(playerTemplateConfigurer, TestTag.Tag.Player3);

        BrainTest.CustomFunc(context =>
        {
            var player3 = BrainTest.GetPieceTileCoordinates(TestTag.Tag.Player3);
            var player1 = BrainTest.GetPieceFromTag(TestTag.Tag.Player1);
            player1.EnableEffectState(EffectStateType.Stealthed, -1);
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy1);
            context.AssertEQ(attackTarget.piece.gridPos.min, player3, "");
        });

        BrainTest.NewTestCase("TestMonsterBait", 1)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0)
            .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy1);

        // The current piece uses Lure with BrainTest.W and Dice.Outcome.None during setup, before
        // Enemy1 is queried.
        BrainTest.CurrentPiece().Action1().UseAbility(AbilityKey.Lure, BrainTest.W, Dice.Outcome.None);

        BrainTest.CustomFunc(context =>
        {
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy1);
            // The target is expected at (9,10) even though a player is on the board.
            context.AssertEQ(attackTarget.piece.gridPos.min, new IntPoint2D(9, 10), "");
        });

        BrainTest.NewTestCase("TestMonsterBaitPlayerClose", 1)
                .DisableEnemyAI()
                .SetRndAlwaysReturnValue(0)
                .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy1);

        BrainTest.CurrentPiece().Action1().UseAbility(AbilityKey.Lure, BrainTest.W, Dice.Outcome.None);
        // After the lure, a second action moves the current piece with MoveRel(BrainTest.N). The
        // target must remain the tile at (9,10).
        BrainTest.CurrentPiece().Action2().MoveRel(BrainTest.N);

        BrainTest.CustomFunc(context =>
        {
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy1);
            context.AssertEQ(attackTarget.piece.gridPos.min, new IntPoint2D(9, 10), "Monster Bait Pos");
        });

        //Testing various effects and way they interact with attackTarget

        BrainTest.NewTestCase("TestConfused", 1)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0)
            .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy1)
            .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy5);

        // Confused Enemy1 must target Enemy5, another piece built from the same enemy template.
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetStatusEffect(EffectStateType.Confused, -1);

        BrainTest.CustomFunc(context =>
        {
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy1);
            context.AssertEQ(attackTarget.piece,
                            BrainTest.GetPieceFromTag(TestTag.Tag.Enemy5),
                            "");
            context.AssertEQ(attackTarget.piece.gridPos.min,
                            BrainTest.GetPieceTileCoordinates(TestTag.Tag.Enemy5),
                            "");
        });

        // Tags are used as they stand here: the player template is spawned as Enemy6 and the enemy
        // template as Player3. The assertions refer to pieces only by these tags.
        BrainTest.NewTestCase("TestFrenzyPrioritizeFrenzyTargetAboveAllElse", 1)
                .DisableEnemyAI()
                .SetRndAlwaysReturnValue(0)
                .CreatePiece(playerTemplateConfigurer, TestTag.Tag.Enemy6)
                .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Player3);

        // Enemy6 is marked FrenzyTarget and Player3 is put in Frenzy. Player3 must pick Enemy6
        // even though pieceVisible is false.
        BrainTest.GetPiece(TestTag.Tag.Enemy6).Init().SetStatusEffect(EffectStateType.FrenzyTarget, -1);
        BrainTest.GetPiece(TestTag.Tag.Player3).Init().SetStatusEffect(EffectStateType.Frenzy, -1);

        BrainTest.CustomFunc(context =>
        {
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Player3);
            context.AssertEQ(attackTarget.piece,
                            BrainTest.GetPieceFromTag(TestTag.Tag.Enemy6),
                            "");
            context.AssertFalse(attackTarget.pieceVisible, "");
        });

        BrainTest.NewTestCase("TestFrenzyWithMultipleTargetsChoosesClosest", 1)
                .DisableEnemyAI()
                .SetRndAlwaysReturnValue(0)
                .CreatePiece(playerTemplateConfigurer, TestTag.Tag.Enemy6)
                .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Player3);

        // Player1 and Enemy6 are both marked FrenzyTarget. Player3 must pick Player1, which is
        // reported visible.
        BrainTest.GetPiece(TestTag.Tag.Enemy6).Init().SetStatusEffect(EffectStateType.FrenzyTarget, -1);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetStatusEffect(EffectStateType.FrenzyTarget, -1);
        BrainTest.GetPiece(TestTag.Tag.Player3).Init().SetStatusEffect(EffectStateType.Frenzy, -1);

        BrainTest.CustomFunc(context =>
        {
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Player3);
            context.AssertEQ(attackTarget.piece,
                            BrainTest.GetPieceFromTag(TestTag.Tag.Player1),
                            "");
            context.AssertTrue(attackTarget.pieceVisible, "");
        });

        BrainTest.NewTestCase("TestFrenzyPrioritizeFrenzyTargetOverMonsterBait", 1)
                .DisableEnemyAI()
                .SetRndAlwaysReturnValue(0)
                .CreatePiece(playerTemplateConfigurer, TestTag.Tag.Enemy6)
                .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Player3);

        // Same marks as the first frenzy case, with the same expected unseen Enemy6.
        BrainTest.GetPiece(TestTag.Tag.Enemy6).Init().SetStatusEffect(EffectStateType.FrenzyTarget, -1);
        BrainTest.GetPiece(TestTag.Tag.Player3).Init().SetStatusEffect(EffectStateType.Frenzy, -1);

        BrainTest.CustomFunc(context =>
        {
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Player3);
            context.AssertEQ(attackTarget.piece,
                            BrainTest.GetPieceFromTag(TestTag.Tag.Enemy6),
                            "");
            context.AssertFalse(attackTarget.pieceVisible, "");
        });

        BrainTest.NewTestCase("TestMonsterBaitWhenConfused", 1)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0)
            .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy1)
            .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy5);

        // Setup matches TestConfused, and Enemy5 is expected again.
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetStatusEffect(EffectStateType.Confused, -1);

        BrainTest.CustomFunc(context =>
        {
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy1);
            context.AssertEQ(attackTarget.piece,
                            BrainTest.GetPieceFromTag(TestTag.Tag.Enemy5),
                            "");
            context.AssertEQ(attackTarget.piece.gridPos.min,
                            BrainTest.GetPieceTileCoordinates(TestTag.Tag.Enemy5),
                            "");
        });

        // A SpiderEgg spawns as Enemy2. Confused Enemy1 must skip it and pick Enemy3, which is the
        // reverse of the PVP case further down.
        BrainTest.NewTestCase("TestConfusedDontAttackSpiderEggs", 1)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0)
            .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy1)
            .CreatePiece(BoardPieceId.SpiderEgg, TestTag.Tag.Enemy2)
            .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy3);

        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetStatusEffect(EffectStateType.Confused, -1);

        BrainTest.CustomFunc(context =>
        {
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy1);
            context.AssertEQ(attackTarget.piece,
                            BrainTest.GetPieceFromTag(TestTag.Tag.Enemy3),
                            "");
            context.AssertEQ(attackTarget.piece.gridPos.min,
                            BrainTest.GetPieceTileCoordinates(TestTag.Tag.Enemy3),
                            "");
        });

        // Between a Rat and a ScabRat, confused Enemy1 must pick the ScabRat. The PVP version
        // below expects the Rat instead.
        BrainTest.NewTestCase("TestConfusedPrioritizesStrongerEnemiesInsteadOfWeaker", 1)
        .DisableEnemyAI()
        .SetRndAlwaysReturnValue(0)
        .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy1)
        .CreatePiece(BoardPieceId.Rat, TestTag.Tag.Enemy5)
        .CreatePiece(BoardPieceId.ScabRat, TestTag.Tag.Enemy3);

        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetStatusEffect(EffectStateType.Confused, -1);

        BrainTest.CustomFunc(context =>
        {
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy1);
            context.AssertEQ(attackTarget.piece,
                            BrainTest.GetPieceFromTag(TestTag.Tag.Enemy3),
                            "");
            context.AssertEQ(attackTarget.piece.gridPos.min,
                            BrainTest.GetPieceTileCoordinates(TestTag.Tag.Enemy3),
                            "");
        });

        BrainTest.NewTestCase("TestConfusedEnemyAttacksNonConfusedTargets", 1)
                 .DisableEnemyAI()
                 .SetRndAlwaysReturnValue(0)
                 .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy1)
                 .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy2)
                 .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy3);

        // Enemy1 and Enemy2 are both confused. Enemy1 must pass over Enemy2 and target the
        // unconfused Enemy3.
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetStatusEffect(EffectStateType.Confused, -1);
        BrainTest.GetPiece(TestTag.Tag.Enemy2).Init().SetStatusEffect(EffectStateType.Confused, -1);

        BrainTest.CustomFunc(context =>
        {
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy1);
            context.AssertEQ(attackTarget.piece, BrainTest.GetPieceFromTag(TestTag.Tag.Enemy3), "Enemy2 is charmed, so attack enemy3 instead");
        });

        // A HeroBot as Player2, with Enemy1 confused. The bot must leave Enemy1 alone and target
        // Enemy2.
        BrainTest.NewTestCase("TestBotsDontAttackConfusedAllies", 1)
                 .DisableEnemyAI()
                 .SetRndAlwaysReturnValue(0)
                 .CreatePiece(BoardPieceId.HeroBot, TestTag.Tag.Player2)
                 .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy1)
                 .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy2);

        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetStatusEffect(EffectStateType.Confused, -1);

        BrainTest.CustomFunc(context =>
        {
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Player2);
            context.AssertEQ(attackTarget.piece,
                            BrainTest.GetPieceFromTag(TestTag.Tag.Enemy2), "Enemy1 is charmed, so attack enemy2 instead");
        });

        // Both enemies come from the Team.One template and none is confused. The bot must find no
        // piece and no melee.
        BrainTest.NewTestCase("TestCharmedEnemiesDontAttackEachOtherWhenNoEnemies", 1)
                 .DisableEnemyAI()
                 .SetRndAlwaysReturnValue(0)
                 .CreatePiece(BoardPieceId.HeroBot, TestTag.Tag.Player2)
                 .CreatePiece(enemyTemplateConfigurer2, TestTag.Tag.Enemy1)
                 .CreatePiece(enemyTemplateConfigurer2, TestTag.Tag.Enemy2);

        BrainTest.CustomFunc(context =>
        {
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Player2);
            context.AssertTrue(attackTarget.piece == null, "Both enemies are charmed, should not attack anyone");
            context.AssertFalse(attackTarget.inMeleeAttackRange, "meleeRange");
        });

        BrainTest.NewTestCase("TestEnemyAlertsNearbyFriends", 1)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0)
            .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy1)
            .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy3)
            .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy6);

        // Player1 moved to (10,11) before the alert test.
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(10, 11);

        BrainTest.CustomFunc(context =>
        {
            var enemy3 = BrainTest.GetPieceFromTag(TestTag.Tag.Enemy3);
            // Enemy3 starts asleep, and in the next two checks neither Enemy3 nor Enemy6 has a
            // target.
            context.AssertFalse(enemy3.pieceAI.memory.isAwake, "");

            context.AssertFalse(TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy3).Valid, "Enemy3 don't have any attack target");
            context.AssertFalse(TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy6).Valid, "Enemy6 don't have any attack target");

            //Enemy3 get alerted and moves towards enemy based on information from nearby enemies
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy1);
            // The Enemy1 query just above runs only for its effect on the other enemies' memory,
            // and its result is overwritten here. Reversing the two calls would ask Enemy3 before
            // it had been told anything.
            attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy3);
            context.AssertEQ(attackTarget.piece.gridPos.min,
                            BrainTest.GetPieceTileCoordinates(TestTag.Tag.Player1),
                            "Enemy3 has been alerted of our position!");

            // Enemy6 must still have no target after Enemy1's query.
            context.AssertFalse(TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy6).Valid, "Enemy6 did not get alerted, it is out of sight from enemy1");
            // A fresh query for Enemy3 must report melee reach to Player1.
            context.AssertTrue(TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy3).inMeleeAttackRange, "Enemy3 is not within melee range");
        });

        BrainTest.NewTestCase("TestEnemyAlertsNearbyFriends_meleeRangeTrue", 1)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0)
            .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy1)
            .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy3);

        // Player1 moved to (11,12). Both enemies get bloodhound, and Enemy1 is queried first, so
        // Enemy3 can then report melee reach.
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(11, 12);

        BrainTest.CustomFunc(context =>
        {
            BrainTest.GetPieceFromTag(TestTag.Tag.Enemy1).pieceAI.memory.EnableBloodhound();
            BrainTest.GetPieceFromTag(TestTag.Tag.Enemy3).pieceAI.memory.EnableBloodhound();

            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy1);
            attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy3);
            context.AssertTrue(attackTarget.inMeleeAttackRange, "Enemy3 is within melee range");
        });

        BrainTest.NewTestCase("TestDontAttackRememberedPieceIfStealthed", 1)
            .CreatePiece(BoardPieceId.Rat, TestTag.Tag.Enemy3);

        // Case without DisableEnemyAI or a pinned random value. Player1 sits at (11,12) and is
        // Stealthed.
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(11, 12).SetStatusEffect(EffectStateType.Stealthed, -1);

        BrainTest.CustomFunc(context =>
        {
            // The Rat's memory is alerted to the exact tile Player1 occupies. A null target shows
            // that the stealth effect overrides what the Rat remembers.
            BrainTest.GetPieceFromTag(TestTag.Tag.Enemy3).pieceAI.memory.AlertPlayerPosition(new IntPoint2D(11, 12));
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy3);
            context.AssertTrue(attackTarget.piece == null, "");
        });

        BrainTest.NewTestCase("TestDontAttackRememberedPieceIfDowned", 1)
            .CreatePiece(BoardPieceId.Rat, TestTag.Tag.Enemy3);

        // Same as the stealth case, but with Downed, and the target must again be null.
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(11, 12).SetStatusEffect(EffectStateType.Downed, -1);

        BrainTest.CustomFunc(context =>
        {
            BrainTest.GetPieceFromTag(TestTag.Tag.Enemy3).pieceAI.memory.AlertPlayerPosition(new IntPoint2D(11, 12));
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy3);
            context.AssertTrue(attackTarget.piece == null, "");
        });

        // A SpiderEgg, a Rat and a HeroBot. The bot must choose the Rat, whose boardPieceId is
        // compared.
        BrainTest.NewTestCase("TestBotShouldNotAttackSpiderEggs", 1)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0)
            .CreatePiece(BoardPieceId.SpiderEgg, TestTag.Tag.Enemy1)
            .CreatePiece(BoardPieceId.Rat, TestTag.Tag.Enemy5)
            .CreatePiece(BoardPieceId.HeroBot, TestTag.Tag.Player3);

        BrainTest.CustomFunc(context =>
        {
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Player3);
            context.AssertEQ(attackTarget.piece.boardPieceId, BoardPieceId.Rat, "NOT the spiderEgg, even though it's closer!");
        });

        BrainTest.NewTestCase("TestEnableBloodHound", 1)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0)
            .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy3);

        BrainTest.CustomFunc(context =>
        {
            // Bloodhound alone finds Player1 with no sight and no melee, as long as the piece has
            // been woken.
            BrainTest.GetPieceFromTag(TestTag.Tag.Enemy3).pieceAI.memory.EnableBloodhound();
            BrainTest.GetPieceFromTag(TestTag.Tag.Enemy3).pieceAI.memory.WakeUp();//atm, the ai will not recalculate its targets while its sleeping, thus we wake it up

            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy3);
            context.AssertTrue(attackTarget.piece == BrainTest.GetPieceFromTag(TestTag.Tag.Player1), "Player 1 is our target");
            context.AssertFalse(attackTarget.inMeleeAttackRange, "inMeleeAttackRange");
            context.AssertFalse(attackTarget.pieceVisible, "pieceVisible");
            context.AssertEQ(attackTarget.piece.gridPos.min, BrainTest.GetPieceTileCoordinates(TestTag.Tag.Player1), "");
        });

        BrainTest.NewTestCase("TestBloodhoundWithVisibleTargets", 1)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0)
            .CreatePiece(playerTemplateConfigurer, TestTag.Tag.Player2)
            .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy3);

        // Player2 moved to (19,20). The bloodhound Enemy3 must prefer the visible Player2 over
        // Player1, and report pieceVisible true.
        BrainTest.GetPiece(TestTag.Tag.Player2).Init().SetPosition(19, 20);

        BrainTest.CustomFunc(context =>
        {
            BrainTest.GetPieceFromTag(TestTag.Tag.Enemy3).pieceAI.memory.EnableBloodhoundAndWakeUp();

            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy3);
            context.AssertTrue(attackTarget.piece == BrainTest.GetPieceFromTag(TestTag.Tag.Player2), "playerPiece player2");
            context.AssertFalse(attackTarget.inMeleeAttackRange, "inMeleeAttackRange");
            context.AssertTrue(attackTarget.pieceVisible, "pieceVisible");
            context.AssertEQ(attackTarget.piece.gridPos.min, BrainTest.GetPieceTileCoordinates(TestTag.Tag.Player2), "");
        });

        BrainTest.NewTestCase("TestBloodhound_ignoreDowned", 1)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0)
            .CreatePiece(playerTemplateConfigurer, TestTag.Tag.Player3)
            .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy3);

        // Downed Player1 is skipped even in bloodhound mode. The unseen Player3 is chosen instead.
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetStatusEffect(EffectStateType.Downed, -1);

        BrainTest.CustomFunc(context =>
        {
            BrainTest.GetPieceFromTag(TestTag.Tag.Enemy3).pieceAI.memory.EnableBloodhoundAndWakeUp();

            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy3);
            context.AssertTrue(attackTarget.piece == BrainTest.GetPieceFromTag(TestTag.Tag.Player3), "playerPiece player3");
            context.AssertFalse(attackTarget.inMeleeAttackRange, "inMeleeAttackRange");
            context.AssertFalse(attackTarget.pieceVisible, "pieceVisible");
            context.AssertEQ(attackTarget.piece.gridPos.min, BrainTest.GetPieceTileCoordinates(TestTag.Tag.Player3), "");
        });

        BrainTest.NewTestCase("TestBloodhound_ignoreStealthed", 1)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0)
            .CreatePiece(playerTemplateConfigurer, TestTag.Tag.Player3)
            .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy3);

        // Same as the bloodhound Downed case, but with Stealthed.
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetStatusEffect(EffectStateType.Stealthed, -1);

        BrainTest.CustomFunc(context =>
        {
            BrainTest.GetPieceFromTag(TestTag.Tag.Enemy3).pieceAI.memory.EnableBloodhoundAndWakeUp();

            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy3);
            context.AssertTrue(attackTarget.piece == BrainTest.GetPieceFromTag(TestTag.Tag.Player3), "playerPiece player3");
            context.AssertFalse(attackTarget.inMeleeAttackRange, "inMeleeAttackRange");
            context.AssertFalse(attackTarget.pieceVisible, "pieceVisible");
            context.AssertEQ(attackTarget.piece.gridPos.min, BrainTest.GetPieceTileCoordinates(TestTag.Tag.Player3), "");
        });

        //Test PVP-version
        BrainTest.NewTestCase("TestPVPConfusedAttackSpiderEggs", 1)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0)
            .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy1)
            .CreatePiece(BoardPieceId.SpiderEgg, TestTag.Tag.Enemy2)
            .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy3);

        // Same board as TestConfusedDontAttackSpiderEggs, with PVP values switched on inside the
        // lambda.
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetStatusEffect(EffectStateType.Confused, -1);

        BrainTest.CustomFunc(context =>
        {
            // Must run before the query. Each PVP lambda pairs this call with
            // ResetGlobalPVPValuesForTesting at its end, so the global values do not carry into
            // the cases that follow.
            PVPTestHelper.SetGlobalPVPValuesForTesting();

            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy1);
            // Under PVP, the confused Enemy1 must target the SpiderEgg, Enemy2.
            context.AssertEQ(attackTarget.piece,
                            BrainTest.GetPieceFromTag(TestTag.Tag.Enemy2),
                            "");
            context.AssertEQ(attackTarget.piece.gridPos.min,
                            BrainTest.GetPieceTileCoordinates(TestTag.Tag.Enemy2),
                            "");

            PVPTestHelper.ResetGlobalPVPValuesForTesting();
        });

        BrainTest.NewTestCase("TestPVPBotShouldAttackSpiderEggs", 1)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0)
            .CreatePiece(BoardPieceId.SpiderEgg, TestTag.Tag.Enemy1)
            .CreatePiece(BoardPieceId.Rat, TestTag.Tag.Enemy5)
            .CreatePiece(BoardPieceId.HeroBot, TestTag.Tag.Player3);

        BrainTest.CustomFunc(context =>
        {
            PVPTestHelper.SetGlobalPVPValuesForTesting();

            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Player3);
            // Under PVP, the bot must pick the SpiderEgg over the Rat, the reverse of
            // TestBotShouldNotAttackSpiderEggs.
            context.AssertEQ(attackTarget.piece.boardPieceId, BoardPieceId.SpiderEgg, "Attack the spiderEgg, even though it's closer!");
            PVPTestHelper.ResetGlobalPVPValuesForTesting();
        });

        BrainTest.NewTestCase("TestPVPEnemyTargetThroughTerrain_seeThroughHeight", 1)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0)
            .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy4);

        BrainTest.CustomFunc(context =>
        {
            PVPTestHelper.SetGlobalPVPValuesForTesting();

            var enemy = BrainTest.GetPieceFromTag(TestTag.Tag.Enemy4);
            enemy.pieceAI.memory.WakeUp();
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy4);
            // Same Enemy4 layout as the terrain case without PVP. Here a piece must be found while
            // pieceVisible stays false.
            context.AssertFalse(attackTarget.piece == null, "attackTarget.piece != null");
            context.AssertFalse(attackTarget.pieceVisible, "this piece is actually visible, terrain in the way");

            PVPTestHelper.ResetGlobalPVPValuesForTesting();
        });

        BrainTest.NewTestCase("TestPVPEnemyTargetPetrified", 1)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0)
            .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy1);
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetStatusEffect(EffectStateType.Petrified, -1);

        BrainTest.CustomFunc(context =>
        {
            PVPTestHelper.SetGlobalPVPValuesForTesting();

            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy1);
            // Under PVP, a Petrified Player1 must be targeted, visible and in melee reach. Every
            // one of these results is the reverse of the case without PVP.
            context.AssertFalse(attackTarget.piece == null, "no valid piece to attack");
            context.AssertTrue(attackTarget.pieceVisible, "");
            context.AssertTrue(attackTarget.inMeleeAttackRange, "");

            PVPTestHelper.ResetGlobalPVPValuesForTesting();
        });

        BrainTest.NewTestCase("TestPVPConfusedDontPrioritizesStrongerEnemiesInsteadOfWeaker", 1)
        .DisableEnemyAI()
        .SetRndAlwaysReturnValue(0)
        .CreatePiece(enemyTemplateConfigurer, TestTag.Tag.Enemy1)
        .CreatePiece(BoardPieceId.Rat, TestTag.Tag.Enemy5)
        .CreatePiece(BoardPieceId.ScabRat, TestTag.Tag.Enemy3);

        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetStatusEffect(EffectStateType.Confused, -1);

        BrainTest.CustomFunc(context =>
        {
            PVPTestHelper.SetGlobalPVPValuesForTesting();

            // Under PVP, the weaker Rat, Enemy5, must be chosen over the ScabRat.
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy1);
            context.AssertEQ(attackTarget.piece,
                            BrainTest.GetPieceFromTag(TestTag.Tag.Enemy5),
                            "");
            context.AssertEQ(attackTarget.piece.gridPos.min,
                            BrainTest.GetPieceTileCoordinates(TestTag.Tag.Enemy5),
                            "");

            PVPTestHelper.ResetGlobalPVPValuesForTesting();
        });

        BrainTest.NewTestCase("TestPVPAttackRememberedPieceIfStealthed", 1)
            .CreatePiece(BoardPieceId.Rat, TestTag.Tag.Enemy3);

        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(11, 12).SetStatusEffect(EffectStateType.PVPStealthed, -1);

        BrainTest.CustomFunc(context =>
        {
            PVPTestHelper.SetGlobalPVPValuesForTesting();

            BrainTest.GetPieceFromTag(TestTag.Tag.Enemy3).pieceAI.memory.AlertPlayerPosition(new IntPoint2D(11, 12));
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy3);
            // PVPStealthed still hides the remembered tile under PVP, so the piece stays null.
            context.AssertTrue(attackTarget.piece == null, "");

            PVPTestHelper.ResetGlobalPVPValuesForTesting();
        });

        BrainTest.NewTestCase("TestPVPAttackRememberedPieceIfDowned", 1)
            .CreatePiece(BoardPieceId.Rat, TestTag.Tag.Enemy3);

        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(11, 12).SetStatusEffect(EffectStateType.Downed, -1);

        BrainTest.CustomFunc(context =>
        {
            PVPTestHelper.SetGlobalPVPValuesForTesting();

            BrainTest.GetPieceFromTag(TestTag.Tag.Enemy3).pieceAI.memory.AlertPlayerPosition(new IntPoint2D(11, 12));
            var attackTarget = TestAI.GetAttackTargetForPiece(TestTag.Tag.Enemy3);
            // A Downed Player1 at the remembered tile must produce a piece under PVP, whereas the
            // case without PVP expects null.
            context.AssertFalse(attackTarget.piece == null, "");

            PVPTestHelper.ResetGlobalPVPValuesForTesting();
        });
    }
}
