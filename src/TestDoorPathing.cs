/*
 * Registers scripted AI scenarios with the BrainTest harness when the component wakes. Each one
 * checks the sequence of events an enemy plans when doors and other interactables lie between it
 * and its goal. Every case follows the same order: name the case and create tagged pieces, then
 * place and tune them, optionally move Player1 through chained Teleportation hops, end turns until
 * the piece under test is current, pause, and run a custom check. That check builds a fixture for
 * the tagged piece with a behaviour object and calls WakeUpPiece, PlanNextAction and CreatePlan in
 * that order. Only after those calls does it read the events array. The two fields are shared by
 * the teleport cases, which compute relative hops from them.
 */
using Newtonsoft.Json;
using UnityEngine;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.AI;
using static Boardgame.Player;
using Boardgame.SerializableEvents;
using Boardgame.Testing;
using Boardgame.Testing.Impl;
using Boardgame.Data;
using System;
using Random = UnityEngine.Random;
using static TestAI;
using Fidelity.Singleton;

/// <summary>
/// Has no per-frame logic; the whole suite is declared from Awake, so no case is registered unless
/// Unity wakes this component on an active object in the test scene.
/// </summary>
public class TestDoorPathing : MonoBehaviour
{
    /// <summary>
    /// Tile where the teleport cases assume Player1 stands before its first hop. Every hop chain
    /// starts with an offset away from this point and ends with one back to it. If the level spawns
    /// Player1 anywhere else, every hop lands on the wrong tile. Example: the first hop is (20,23)
    /// minus (2,1), which is (18,22) when subtracted per component.
    /// </summary>
    IntPoint2D playerStartPos = new IntPoint2D(2, 1);
    /// <summary>
    /// Tiles Player1 visits in array order. The cases use a growing prefix: Altar visits element 0,
    /// GoldenChest elements 0 to 1, Chest 0 to 2 and GoldPile 0 to 3. Each hop passes the
    /// difference between the next tile and the current one, so reordering or editing one entry
    /// changes every later hop in those cases.
    /// </summary>
    IntPoint2D[] moveToRevealSpots = new IntPoint2D[]
    {
        new IntPoint2D(20, 23),
        new IntPoint2D(20, 3),
        new IntPoint2D(22, 7),
        new IntPoint2D(22, 5),
    };

    /// <summary>
    /// Steps after each NewTestCase call configure that case, in the order written. The three
    /// config calls below come before the first NewTestCase.
    /// </summary>
    public void Awake()
    {
        // NOTE these tests depend on the priority of the movement. at the time of writing, GUIDING KEY + PLAYER + PIED PIPER are the highest priority, so they need to be kept unique from each other

        BrainTest
            .ConfigurePieceConfigDTO()
            .SetupEnemy()
            .SetStartHealth(5); // pied piper - highest priority
        // The three configs differ only in start health, plus attack damage on the last. The NOTE
        // above says movement priority must keep these pieces apart, so changing one of these
        // values can change which piece moves first.
        BrainTest
            .ConfigurePieceConfigDTO()
            .SetupEnemy()
            .SetStartHealth(30); // guiding light - lowest priority
        // This is the only config that also sets attack damage, here to 1, alongside the largest
        // start health of the three.
        BrainTest
            .ConfigurePieceConfigDTO()
            .SetupEnemy()
            .SetAttackDamage(1)
            .SetStartHealth(100); // guiding key - highest priority
        // GuidingLight as Enemy1 with two Rats. Enemy AI is disabled and the harness random value
        // is pinned to 0.0f. Both are needed for the exact event-count assertions to give the same
        // result on every run.
        BrainTest
            .NewTestCase("GuidingLightRetargetsIfKeyholderTargetsPathIsBlocked")
            .SetCharacterClass(DataKeys.CharacterClass.Assassin) // highest agro range - but standard mobility
            .CreatePiece(DataKeys.BoardPieceId.GuidingLight, TestTag.Tag.Enemy1)
            .CreatePiece(DataKeys.BoardPieceId.Rat, TestTag.Tag.Enemy2)
            .CreatePiece(DataKeys.BoardPieceId.Rat, TestTag.Tag.Enemy3)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0.0f);
        // MoveRange 100 is far above the largest coordinate used in this file (23), so the move
        // range should not be what limits the plan. The same value is used for every piece under
        // test below.
        BrainTest
            .GetPiece(TestTag.Tag.Enemy1)
            .Init()
            .SetPosition(23, 14)
            .SetStat(Boardgame.BoardEntities.Stats.Type.MoveRange, 100);
        // Enemy2 gets no Key status effect, unlike Enemy3, so only Enemy3 is kept from going for
        // the key in this case.
        BrainTest
            .GetPiece(TestTag.Tag.Enemy2)
            .Init()
            .SetPosition(15, 5);
        // Same row as Enemy2, five tiles east of it at (20,5).
        BrainTest
            .GetPiece(TestTag.Tag.Enemy3)
            .Init()
            .SetPosition(20, 5)
            .SetStatusEffect(DataKeys.EffectStateType.Key, -1); // so they don't go for the key
        // Turns end until Enemy1 is current, so the fixture built in the check plans for the piece
        // whose turn it is.
        BrainTest
            .EndTurnsUntil(TestTag.Tag.Enemy1);
        // Inserts a 1.0f pause between the turn hand-off and the check; every case uses the same
        // value.
        BrainTest
            .AddPause(1.0f);
        // The check runs as a PieceTestCommand; its lambda receives the context that every
        // assertion in the case goes through.
        BrainTest
            .CustomFunc(new PieceTestCommand(context =>
            {
                // ACT
                var testSetup = SetupTestFixture(TestTag.Tag.Enemy1, new GuidingLightBehaviour());
                // The fixture targets Enemy1 with a fresh GuidingLightBehaviour, so no plan state
                // carries over from another case.
                testSetup.WakeUpPiece();
                // Must come after WakeUpPiece and before CreatePlan; the events asserted below are
                // whatever the fixture holds after all three calls.
                testSetup.PlanNextAction();
                testSetup.CreatePlan(); // just need to reset the agro to make sure everything plans correctly

                // ASSERT
                context.AssertEQ(testSetup.events.Length, 4, "");
                // Four events are expected: one Move followed directly by Ability, EndAction and
                // EndTurn. Index 0 must be the Move, because the path check below reads its target
                // tile from events[0].
                context.AssertEQ(testSetup.events[0].type, SerializableEvent.Type.Move, ""); // no try interact because they will path from outside the finish and end their turn
                context.AssertEQ(testSetup.events[1].type, SerializableEvent.Type.Ability, "");
                context.AssertEQ(testSetup.events[2].type, SerializableEvent.Type.EndAction, "");
                context.AssertEQ(testSetup.events[3].type, SerializableEvent.Type.EndTurn, "");

                // The `as` cast yields null if event 0 is not a SerializableEventMove, and the
                // targetTile access below would then throw a NullReferenceException.
                var moveEvent = testSetup.GetEvent(0) as SerializableEventMove;
                var board = BrainTest.gameContext.boardModel;
                var p = BrainTest.GetPieceFromTag(TestTag.Tag.Enemy1);
                // Rebuilds a path map for Enemy1 toward the tile its planned Move chose. FindPath
                // then searches from the piece's grid position within its move range. An empty
                // path means the destination the plan picked is not reachable, which fails the
                // case.
                var pathMap = board.levelHeatMaps.UpdatePathMap(p, moveEvent.targetTile.x, moveEvent.targetTile.y, true);
                var path = pathMap.FindPath(p.gridPos.min, p.GetMoveRange(), BrainTest.gameContext.pieceAndTurnController, board, false);
                context.AssertTrue(path.Count != 0, ""); // is able to reach
            }));

        // NOTE same as test above but the enemy preceding the key target is not the keyholder
        BrainTest
            .NewTestCase("GuidingLightRetargetsIfFirstNonKeyholderTargetsPathIsBlocked")
            .SetCharacterClass(DataKeys.CharacterClass.Assassin) // highest agro range - but standard mobility
            .CreatePiece(DataKeys.BoardPieceId.GuidingLight, TestTag.Tag.Enemy1)
            .CreatePiece(DataKeys.BoardPieceId.Rat, TestTag.Tag.Enemy2)
            .CreatePiece(DataKeys.BoardPieceId.Rat, TestTag.Tag.Enemy3)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0.0f);
        // Enemy1 starts at (0,23), on the top row, instead of the (23,14) used in the first case.
        BrainTest
            .GetPiece(TestTag.Tag.Enemy1)
            .Init()
            .SetPosition(0, 23)
            .SetStat(Boardgame.BoardEntities.Stats.Type.MoveRange, 100);
        // Enemy2 is on the same row as Enemy1, nine tiles east at (9,23).
        BrainTest
            .GetPiece(TestTag.Tag.Enemy2)
            .Init()
            .SetPosition(9, 23);
        // Enemy3 is directly below Enemy2 at (9,22). Neither Rat gets the Key status effect in
        // this case, unlike Enemy3 in the first case.
        BrainTest
            .GetPiece(TestTag.Tag.Enemy3)
            .Init()
            .SetPosition(9, 22);
        // Enemy1 must be current before the check, the same as in the first case.
        BrainTest
            .EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest
            .AddPause(1.0f);
        // The check is the same as in the first case: four events and a planned destination that
        // the path map can reach.
        BrainTest
            .CustomFunc(new PieceTestCommand(context =>
            {
                // ACT
                var testSetup = SetupTestFixture(TestTag.Tag.Enemy1, new GuidingLightBehaviour());
                testSetup.WakeUpPiece();
                testSetup.PlanNextAction();
                testSetup.CreatePlan(); // just need to reset the agro to make sure everything plans correctly

                // ASSERT
                context.AssertEQ(testSetup.events.Length, 4, "");
                // As before, events[0] must be a Move for the cast and the path check below to
                // work.
                context.AssertEQ(testSetup.events[0].type, SerializableEvent.Type.Move, ""); // no try interact because they will path from outside the finish and end their turn
                context.AssertEQ(testSetup.events[1].type, SerializableEvent.Type.Ability, "");
                context.AssertEQ(testSetup.events[2].type, SerializableEvent.Type.EndAction, "");
                context.AssertEQ(testSetup.events[3].type, SerializableEvent.Type.EndTurn, "");

                // If this is null because event 0 is not a move, reading targetTile below throws.
                var moveEvent = testSetup.GetEvent(0) as SerializableEventMove;
                var board = BrainTest.gameContext.boardModel;
                var p = BrainTest.GetPieceFromTag(TestTag.Tag.Enemy1);
                // Recomputes the path to the planned Move's tile from Enemy1's current grid
                // position; the assertion only requires a non-empty path.
                var pathMap = board.levelHeatMaps.UpdatePathMap(p, moveEvent.targetTile.x, moveEvent.targetTile.y, true);
                var path = pathMap.FindPath(p.gridPos.min, p.GetMoveRange(), BrainTest.gameContext.pieceAndTurnController, board, false);
                context.AssertTrue(path.Count != 0, ""); // is able to reach
            }));

        // NOTE these tests should be sufficient to cover everything related to targeting, the rest should be in data (simpler tests) rather than AI code
        BrainTest
            .NewTestCase("GuidingLightNavigatingTowardsKey")
            .SetCharacterClass(DataKeys.CharacterClass.Assassin) // standard affinity - but highest mobility
            .CreatePiece(DataKeys.BoardPieceId.GuidingLight, TestTag.Tag.Enemy2)
            .CreatePiece(DataKeys.BoardPieceId.Rat, TestTag.Tag.Enemy3)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0.0f);
        // No SetPosition call here, so Enemy2 keeps the tile the level gives it. The expected
        // final tile below depends on that placement.
        BrainTest
            .GetPiece(TestTag.Tag.Enemy2)
            .Init()
            .SetStat(Boardgame.BoardEntities.Stats.Type.MoveRange, 100);
        // Enemy3 also keeps its level position; only its Key status effect is changed.
        BrainTest
            .GetPiece(TestTag.Tag.Enemy3)
            .Init()
            .SetStatusEffect(DataKeys.EffectStateType.Key, -1); // so they don't go for the key
        // The GuidingLight here is tagged Enemy2, so turns end until Enemy2 is current.
        BrainTest
            .EndTurnsUntil(TestTag.Tag.Enemy2);
        BrainTest
            .AddPause(1.0f);
        // Plans for Enemy2 with GuidingLightBehaviour.
        BrainTest
            .CustomFunc(new PieceTestCommand(context =>
            {
                // ACT
                var testSetup = SetupTestFixture(TestTag.Tag.Enemy2, new GuidingLightBehaviour());
                testSetup.WakeUpPiece();
                testSetup.PlanNextAction();
                testSetup.CreatePlan(); // just need to reset the agro to make sure everything plans correctly

                // ASSERT
                context.AssertEQ(testSetup.events.Length, 10, "");
                // Ten events are expected: three Move and Interact pairs at indices 0 to 5, then a
                // final Move at 6, and Ability, EndAction and EndTurn at 7 to 9. Adding or
                // removing a door on the route shifts every index after it.
                context.AssertEQ(testSetup.events[0].type, SerializableEvent.Type.Move, "");
                context.AssertEQ(testSetup.events[1].type, SerializableEvent.Type.Interact, "");
                context.AssertEQ(testSetup.events[2].type, SerializableEvent.Type.Move, "");
                context.AssertEQ(testSetup.events[3].type, SerializableEvent.Type.Interact, "");
                context.AssertEQ(testSetup.events[4].type, SerializableEvent.Type.Move, "");
                context.AssertEQ(testSetup.events[5].type, SerializableEvent.Type.Interact, "");
                context.AssertEQ(testSetup.events[6].type, SerializableEvent.Type.Move, "");
                context.AssertEQ(testSetup.events[7].type, SerializableEvent.Type.Ability, "");
                context.AssertEQ(testSetup.events[8].type, SerializableEvent.Type.EndAction, "");
                context.AssertEQ(testSetup.events[9].type, SerializableEvent.Type.EndTurn, "");

                // A direct cast throws InvalidCastException if events[6] is not a move, instead of
                // yielding null.
                var moveLocationEvent = (SerializableEventMove)testSetup.events[6];
                // Only the single tile (22,0) is accepted as the final Move's destination.
                context.AssertTrue(moveLocationEvent.targetTile.x == 22 && moveLocationEvent.targetTile.y == 0, ""); // ends around the trigger
            }));

        // close the remaining door and move to the exit
        BrainTest
            .NewTestCase("GuidingLightNavigatingTowardsExit")
            .SetCharacterClass(DataKeys.CharacterClass.Assassin) // standard affinity - but highest mobility
            .CreatePiece(DataKeys.BoardPieceId.GuidingLight, TestTag.Tag.Enemy2)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0.0f);
        // This case has only the GuidingLight and no Rat; Player1 is the one given the Key status
        // effect instead.
        BrainTest
            .GetPiece(TestTag.Tag.Enemy2)
            .Init()
            .SetStat(Boardgame.BoardEntities.Stats.Type.MoveRange, 100);
        // Player1 is changed here and not moved, so it stays wherever the level places it.
        BrainTest
            .GetPiece(TestTag.Tag.Player1)
            .Init()
            .SetStatusEffect(DataKeys.EffectStateType.Key, -1); // so they don't go for the key
        // No teleport steps in this case; turns go straight to Enemy2.
        BrainTest
            .EndTurnsUntil(TestTag.Tag.Enemy2);
        BrainTest
            .AddPause(1.0f);
        BrainTest
            .CustomFunc(new PieceTestCommand(context =>
            {
                // ACT
                var testSetup = SetupTestFixture(TestTag.Tag.Enemy2, new GuidingLightBehaviour());
                testSetup.WakeUpPiece();
                testSetup.PlanNextAction();
                testSetup.CreatePlan(); // just need to reset the agro to make sure everything plans correctly

                // ASSERT
                context.AssertEQ(testSetup.events.Length, 10, "");
                context.AssertEQ(testSetup.events[0].type, SerializableEvent.Type.Move, "");
                context.AssertEQ(testSetup.events[1].type, SerializableEvent.Type.Interact, "");
                context.AssertEQ(testSetup.events[2].type, SerializableEvent.Type.Move, "");
                context.AssertEQ(testSetup.events[3].type, SerializableEvent.Type.Interact, "");
                context.AssertEQ(testSetup.events[4].type, SerializableEvent.Type.Move, "");
                context.AssertEQ(testSetup.events[5].type, SerializableEvent.Type.Interact, "");
                context.AssertEQ(testSetup.events[6].type, SerializableEvent.Type.Move, "");
                context.AssertEQ(testSetup.events[7].type, SerializableEvent.Type.Ability, "");
                context.AssertEQ(testSetup.events[8].type, SerializableEvent.Type.EndAction, "");
                context.AssertEQ(testSetup.events[9].type, SerializableEvent.Type.EndTurn, "");

                var moveLocationEvent = (SerializableEventMove)testSetup.events[6];
                // Either of two tiles is accepted: x 21 with y 22 or y 23.
                context.AssertTrue(moveLocationEvent.targetTile.x == 21 && (moveLocationEvent.targetTile.y == 22 || moveLocationEvent.targetTile.y == 23), ""); // ends around the trigger
            }));

        // navigating towards altar, while the key room is closed off
        BrainTest
            .NewTestCase("GuidingLightNavigatingTowardsAltar")
            .SetCharacterClass(DataKeys.CharacterClass.Assassin) // standard affinity - but highest mobility
            .CreatePiece(DataKeys.BoardPieceId.Rat, TestTag.Tag.Enemy1)
            .CreatePiece(DataKeys.BoardPieceId.GuidingLight, TestTag.Tag.Enemy2)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0.0f);
        // A Rat at (0,6) carries the Key status effect in this case, and Player1 does not.
        BrainTest
            .GetPiece(TestTag.Tag.Enemy1)
            .Init()
            .SetStatusEffect(DataKeys.EffectStateType.Key, -1) // so they don't go for the key
            .SetPosition(0, 6);
        BrainTest
            .GetPiece(TestTag.Tag.Enemy2)
            .Init()
            .SetStat(Boardgame.BoardEntities.Stats.Type.MoveRange, 100);
        // Player1 gets Init only, with no Key status effect, because it is the piece that
        // teleports below.
        BrainTest
            .GetPiece(TestTag.Tag.Player1)
            .Init();
        // Turns end until Player1 is current, so both Teleportation actions below run on its turn.
        BrainTest
            .EndTurnsUntil(TestTag.Tag.Player1);
        // First hop: (20,23) minus (2,1) gives (18,22), taking Player1 from playerStartPos to
        // moveToRevealSpots[0]. Dice.Outcome.None is passed for every hop.
        BrainTest
            .CurrentPiece()
            .Action1()
            .UseAbility(DataKeys.AbilityKey.Teleportation, moveToRevealSpots[0] - playerStartPos, Dice.Outcome.None);
        // Negated offset (-18,-22), which returns Player1 to playerStartPos on the same turn
        // before the enemy plans.
        BrainTest
            .CurrentPiece()
            .Action2()
            .UseAbility(DataKeys.AbilityKey.Teleportation, playerStartPos - moveToRevealSpots[0], Dice.Outcome.None);
        // After the hops, turns pass to Enemy2 for the check.
        BrainTest
            .EndTurnsUntil(TestTag.Tag.Enemy2);
        BrainTest
            .AddPause(1.0f);
        // Plans for Enemy2 after Player1 has visited moveToRevealSpots[0] and returned.
        BrainTest
            .CustomFunc(new PieceTestCommand(context =>
            {
                // ACT
                var testSetup = SetupTestFixture(TestTag.Tag.Enemy2, new GuidingLightBehaviour());
                testSetup.WakeUpPiece();
                testSetup.PlanNextAction();
                testSetup.CreatePlan(); // just need to reset the agro to make sure everything plans correctly

                // ASSERT
                context.AssertEQ(testSetup.events.Length, 10, "");
                context.AssertEQ(testSetup.events[0].type, SerializableEvent.Type.Move, "");
                context.AssertEQ(testSetup.events[1].type, SerializableEvent.Type.Interact, "");
                context.AssertEQ(testSetup.events[2].type, SerializableEvent.Type.Move, "");
                context.AssertEQ(testSetup.events[3].type, SerializableEvent.Type.Interact, "");
                context.AssertEQ(testSetup.events[4].type, SerializableEvent.Type.Move, "");
                context.AssertEQ(testSetup.events[5].type, SerializableEvent.Type.Interact, "");
                context.AssertEQ(testSetup.events[6].type, SerializableEvent.Type.Move, "");
                context.AssertEQ(testSetup.events[7].type, SerializableEvent.Type.Ability, "");
                context.AssertEQ(testSetup.events[8].type, SerializableEvent.Type.EndAction, "");
                context.AssertEQ(testSetup.events[9].type, SerializableEvent.Type.EndTurn, "");

                var moveLocationEvent = (SerializableEventMove)testSetup.events[6];
                // Accepts x 22 with y 3 or y 2; y 3 is the row of moveToRevealSpots[1], which this
                // case did not visit.
                context.AssertTrue(moveLocationEvent.targetTile.x == 22 && (moveLocationEvent.targetTile.y == 3 || moveLocationEvent.targetTile.y == 2), ""); // ends around the trigger
            }));

        // Same pieces as the Exit case, plus two Player1 turns of teleports covering
        // moveToRevealSpots[0] and [1].
        BrainTest
            .NewTestCase("GuidingLightNavigatingTowardsGoldenChest")
            .SetCharacterClass(DataKeys.CharacterClass.Assassin) // standard affinity - but highest mobility
            .CreatePiece(DataKeys.BoardPieceId.GuidingLight, TestTag.Tag.Enemy2)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0.0f);
        BrainTest
            .GetPiece(TestTag.Tag.Enemy2)
            .Init()
            .SetStat(Boardgame.BoardEntities.Stats.Type.MoveRange, 100);
        // Player1 has the Key status effect and also performs the hops.
        BrainTest
            .GetPiece(TestTag.Tag.Player1)
            .Init()
            .SetStatusEffect(DataKeys.EffectStateType.Key, -1); // so they don't go for the key
        BrainTest
            .EndTurnsUntil(TestTag.Tag.Player1);
        // Hop one: (18,22), from (2,1) to (20,23).
        BrainTest
            .CurrentPiece()
            .Action1()
            .UseAbility(DataKeys.AbilityKey.Teleportation, moveToRevealSpots[0] - playerStartPos, Dice.Outcome.None);
        // Hop two: (20,3) minus (20,23) is (0,-20), straight down the same column.
        BrainTest
            .CurrentPiece()
            .Action2()
            .UseAbility(DataKeys.AbilityKey.Teleportation, moveToRevealSpots[1] - moveToRevealSpots[0], Dice.Outcome.None);
        // Both actions of this turn are used, so turns must cycle back to Player1 before the
        // return hop.
        BrainTest
            .EndTurnsUntil(TestTag.Tag.Player1);
        // Return hop: (2,1) minus (20,3) is (-18,-2). It is issued as Action2 with no Action1 on
        // this turn.
        BrainTest
            .CurrentPiece()
            .Action2()
            .UseAbility(DataKeys.AbilityKey.Teleportation, playerStartPos - moveToRevealSpots[1], Dice.Outcome.None);
        // Turns pass to Enemy2 only after Player1 is back at playerStartPos.
        BrainTest
            .EndTurnsUntil(TestTag.Tag.Enemy2);
        BrainTest
            .AddPause(1.0f);
        BrainTest
            .CustomFunc(new PieceTestCommand(context =>
            {
                // ACT
                var testSetup = SetupTestFixture(TestTag.Tag.Enemy2, new GuidingLightBehaviour());
                testSetup.WakeUpPiece();
                testSetup.PlanNextAction();
                testSetup.CreatePlan(); // just need to reset the agro to make sure everything plans correctly

                // ASSERT
                context.AssertEQ(testSetup.events.Length, 10, "");
                context.AssertEQ(testSetup.events[0].type, SerializableEvent.Type.Move, "");
                context.AssertEQ(testSetup.events[1].type, SerializableEvent.Type.Interact, "");
                context.AssertEQ(testSetup.events[2].type, SerializableEvent.Type.Move, "");
                context.AssertEQ(testSetup.events[3].type, SerializableEvent.Type.Interact, "");
                context.AssertEQ(testSetup.events[4].type, SerializableEvent.Type.Move, "");
                context.AssertEQ(testSetup.events[5].type, SerializableEvent.Type.Interact, "");
                context.AssertEQ(testSetup.events[6].type, SerializableEvent.Type.Move, "");
                context.AssertEQ(testSetup.events[7].type, SerializableEvent.Type.Ability, "");
                context.AssertEQ(testSetup.events[8].type, SerializableEvent.Type.EndAction, "");
                context.AssertEQ(testSetup.events[9].type, SerializableEvent.Type.EndTurn, "");

                var moveLocationEvent = (SerializableEventMove)testSetup.events[6];
                // The tile (22,7) equals moveToRevealSpots[2], the first spot Player1 did not
                // visit in this case.
                context.AssertTrue(moveLocationEvent.targetTile.x == 22 && moveLocationEvent.targetTile.y == 7, ""); // ends around the trigger
            }));
        // Extends the GoldenChest case by one hop, visiting moveToRevealSpots[0] to [2].
        BrainTest
            .NewTestCase("GuidingLightNavigatingTowardsChest")
            .SetCharacterClass(DataKeys.CharacterClass.Assassin) // standard affinity - but highest mobility
            .CreatePiece(DataKeys.BoardPieceId.GuidingLight, TestTag.Tag.Enemy2)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0.0f);
        BrainTest
            .GetPiece(TestTag.Tag.Enemy2)
            .Init()
            .SetStat(Boardgame.BoardEntities.Stats.Type.MoveRange, 100);
        // Player1 again has the Key status effect and does the hops.
        BrainTest
            .GetPiece(TestTag.Tag.Player1)
            .Init()
            .SetStatusEffect(DataKeys.EffectStateType.Key, -1); // so they don't go for the key
        BrainTest
            .EndTurnsUntil(TestTag.Tag.Player1);
        // Hop one: (18,22).
        BrainTest
            .CurrentPiece()
            .Action1()
            .UseAbility(DataKeys.AbilityKey.Teleportation, moveToRevealSpots[0] - playerStartPos, Dice.Outcome.None);
        // Hop two: (0,-20).
        BrainTest
            .CurrentPiece()
            .Action2()
            .UseAbility(DataKeys.AbilityKey.Teleportation, moveToRevealSpots[1] - moveToRevealSpots[0], Dice.Outcome.None);
        // New Player1 turn for the third hop and the return.
        BrainTest
            .EndTurnsUntil(TestTag.Tag.Player1);
        // Hop three: (22,7) minus (20,3) is (2,4).
        BrainTest
            .CurrentPiece()
            .Action1()
            .UseAbility(DataKeys.AbilityKey.Teleportation, moveToRevealSpots[2] - moveToRevealSpots[1], Dice.Outcome.None);
        // Return hop: (2,1) minus (22,7) is (-20,-6), which uses this turn's second action.
        BrainTest
            .CurrentPiece()
            .Action2()
            .UseAbility(DataKeys.AbilityKey.Teleportation, playerStartPos - moveToRevealSpots[2], Dice.Outcome.None);
        // Enemy2 plans after all three spots have been visited.
        BrainTest
            .EndTurnsUntil(TestTag.Tag.Enemy2);
        BrainTest
            .AddPause(1.0f);
        BrainTest
            .CustomFunc(new PieceTestCommand(context =>
            {
                // ACT
                var testSetup = SetupTestFixture(TestTag.Tag.Enemy2, new GuidingLightBehaviour());
                testSetup.WakeUpPiece();
                testSetup.PlanNextAction();
                testSetup.CreatePlan(); // just need to reset the agro to make sure everything plans correctly

                // ASSERT
                context.AssertEQ(testSetup.events.Length, 10, "");
                context.AssertEQ(testSetup.events[0].type, SerializableEvent.Type.Move, "");
                context.AssertEQ(testSetup.events[1].type, SerializableEvent.Type.Interact, "");
                context.AssertEQ(testSetup.events[2].type, SerializableEvent.Type.Move, "");
                context.AssertEQ(testSetup.events[3].type, SerializableEvent.Type.Interact, "");
                context.AssertEQ(testSetup.events[4].type, SerializableEvent.Type.Move, "");
                context.AssertEQ(testSetup.events[5].type, SerializableEvent.Type.Interact, "");
                context.AssertEQ(testSetup.events[6].type, SerializableEvent.Type.Move, "");
                context.AssertEQ(testSetup.events[7].type, SerializableEvent.Type.Ability, "");
                context.AssertEQ(testSetup.events[8].type, SerializableEvent.Type.EndAction, "");
                context.AssertEQ(testSetup.events[9].type, SerializableEvent.Type.EndTurn, "");

                var moveLocationEvent = (SerializableEventMove)testSetup.events[6];
                // The tile (22,5) equals moveToRevealSpots[3], the only spot not visited here.
                context.AssertTrue(moveLocationEvent.targetTile.x == 22 && moveLocationEvent.targetTile.y == 5, ""); // ends around the trigger
            }));
        // Visits all four reveal spots over three Player1 turns before Enemy2 plans.
        BrainTest
            .NewTestCase("GuidingLightNavigatingTowardsGoldPile")
            .SetCharacterClass(DataKeys.CharacterClass.Assassin) // standard affinity - but highest mobility
            .CreatePiece(DataKeys.BoardPieceId.GuidingLight, TestTag.Tag.Enemy2)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0.0f);
        BrainTest
            .GetPiece(TestTag.Tag.Enemy2)
            .Init()
            .SetStat(Boardgame.BoardEntities.Stats.Type.MoveRange, 100);
        // Player1 has the Key status effect and performs all the hops.
        BrainTest
            .GetPiece(TestTag.Tag.Player1)
            .Init()
            .SetStatusEffect(DataKeys.EffectStateType.Key, -1); // so they don't go for the key
        BrainTest
            .EndTurnsUntil(TestTag.Tag.Player1);
        // Hop one: (18,22).
        BrainTest
            .CurrentPiece()
            .Action1()
            .UseAbility(DataKeys.AbilityKey.Teleportation, moveToRevealSpots[0] - playerStartPos, Dice.Outcome.None);
        // Hop two: (0,-20).
        BrainTest
            .CurrentPiece()
            .Action2()
            .UseAbility(DataKeys.AbilityKey.Teleportation, moveToRevealSpots[1] - moveToRevealSpots[0], Dice.Outcome.None);
        // Second Player1 turn, for hops three and four.
        BrainTest
            .EndTurnsUntil(TestTag.Tag.Player1);
        // Hop three: (2,4).
        BrainTest
            .CurrentPiece()
            .Action1()
            .UseAbility(DataKeys.AbilityKey.Teleportation, moveToRevealSpots[2] - moveToRevealSpots[1], Dice.Outcome.None);
        // Hop four: (22,5) minus (22,7) is (0,-2).
        BrainTest
            .CurrentPiece()
            .Action2()
            .UseAbility(DataKeys.AbilityKey.Teleportation, moveToRevealSpots[3] - moveToRevealSpots[2], Dice.Outcome.None);
        // Third Player1 turn, needed only for the return hop.
        BrainTest
            .EndTurnsUntil(TestTag.Tag.Player1);
        // Return hop: (2,1) minus (22,5) is (-20,-4).
        BrainTest
            .CurrentPiece()
            .Action2()
            .UseAbility(DataKeys.AbilityKey.Teleportation, playerStartPos - moveToRevealSpots[3], Dice.Outcome.None);
        // Enemy2 plans after every reveal spot has been visited.
        BrainTest
            .EndTurnsUntil(TestTag.Tag.Enemy2);
        BrainTest
            .AddPause(1.0f);
        BrainTest
            .CustomFunc(new PieceTestCommand(context =>
            {
                // ACT
                var testSetup = SetupTestFixture(TestTag.Tag.Enemy2, new GuidingLightBehaviour());
                testSetup.WakeUpPiece();
                testSetup.PlanNextAction();
                testSetup.CreatePlan(); // just need to reset the agro to make sure everything plans correctly

                // ASSERT
                context.AssertEQ(testSetup.events.Length, 10, "");
                context.AssertEQ(testSetup.events[0].type, SerializableEvent.Type.Move, "");
                context.AssertEQ(testSetup.events[1].type, SerializableEvent.Type.Interact, "");
                context.AssertEQ(testSetup.events[2].type, SerializableEvent.Type.Move, "");
                context.AssertEQ(testSetup.events[3].type, SerializableEvent.Type.Interact, "");
                context.AssertEQ(testSetup.events[4].type, SerializableEvent.Type.Move, "");
                context.AssertEQ(testSetup.events[5].type, SerializableEvent.Type.Interact, "");
                context.AssertEQ(testSetup.events[6].type, SerializableEvent.Type.Move, "");
                context.AssertEQ(testSetup.events[7].type, SerializableEvent.Type.Ability, "");
                context.AssertEQ(testSetup.events[8].type, SerializableEvent.Type.EndAction, "");
                context.AssertEQ(testSetup.events[9].type, SerializableEvent.Type.EndTurn, "");

                var moveLocationEvent = (SerializableEventMove)testSetup.events[6];
                // The tile (22,9) is not in moveToRevealSpots; with all four spots visited, the
                // plan ends there.
                context.AssertTrue(moveLocationEvent.targetTile.x == 22 && moveLocationEvent.targetTile.y == 9, ""); // ends around the trigger
            }));

        // A Bandit is the only created piece. No Player1 setup and no teleports are used.
        BrainTest
            .NewTestCase("EnemyNavigatingThroughDoors")
            .SetCharacterClass(DataKeys.CharacterClass.Assassin) // standard affinity - but highest mobility
            .CreatePiece(DataKeys.BoardPieceId.Bandit, TestTag.Tag.Enemy1)
            .DisableEnemyAI()
            .SetRndAlwaysReturnValue(0.0f);
        // The Bandit keeps its level position. Only its move range is raised, to the same 100 as
        // the other cases.
        BrainTest
            .GetPiece(TestTag.Tag.Enemy1)
            .Init()
            .SetStat(Boardgame.BoardEntities.Stats.Type.MoveRange, 100);
        // Turns end until the Bandit, tagged Enemy1, is current.
        BrainTest
            .EndTurnsUntil(TestTag.Tag.Enemy1);
        BrainTest
            .AddPause(1.0f);
        // This is the only case planned with MeleeAttackBehaviour instead of
        // GuidingLightBehaviour.
        BrainTest
            .CustomFunc(new PieceTestCommand(context =>
            {
                // ACT
                var testSetup = SetupTestFixture(TestTag.Tag.Enemy1, new MeleeAttackBehaviour());
                // The same wake, plan and create order as the GuidingLight cases.
                testSetup.WakeUpPiece();
                testSetup.PlanNextAction();
                testSetup.CreatePlan(); // just need to reset the agro to make sure everything plans correctly

                // ASSERT
                context.AssertEQ(testSetup.events.Length, 10, "");
                // The same ten-event layout as the GuidingLight cases, with three Move and
                // Interact pairs before the final Move.
                context.AssertEQ(testSetup.events[0].type, SerializableEvent.Type.Move, "");
                context.AssertEQ(testSetup.events[1].type, SerializableEvent.Type.Interact, "");
                context.AssertEQ(testSetup.events[2].type, SerializableEvent.Type.Move, "");
                context.AssertEQ(testSetup.events[3].type, SerializableEvent.Type.Interact, "");
                context.AssertEQ(testSetup.events[4].type, SerializableEvent.Type.Move, "");
                context.AssertEQ(testSetup.events[5].type, SerializableEvent.Type.Interact, "");
                context.AssertEQ(testSetup.events[6].type, SerializableEvent.Type.Move, "");
                // The final Move is followed by an Ability at index 7.
                context.AssertEQ(testSetup.events[7].type, SerializableEvent.Type.Ability, "");
                context.AssertEQ(testSetup.events[8].type, SerializableEvent.Type.EndAction, "");
                // Unlike the other ten-event cases, no target tile is checked; only the event
                // types are asserted.
                context.AssertEQ(testSetup.events[9].type, SerializableEvent.Type.EndTurn, "");
            }));
    }
}
