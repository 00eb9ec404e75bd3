/*
 * Registers BrainTest cases in Awake that check where pieces appear when spawned. A piece lands on
 * a free tile, moves to a nearby free tile when the target is occupied, is refused when nothing
 * within range is free, cannot sit under a 2x2 piece, and is kept inside a closed room by RatBomb.
 * Most checks go through SpawnAndGetPos, which snapshots the board as a TransientBoardState, asks
 * FindFreeSpawnTile for a tile within maxDist of the target, and spawns objectToSpawn there on
 * Team.Two. Position checks log errors through the TestContext rather than stopping the run.
 */
using Boardgame;
using Boardgame.Board;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.Testing;
using Boardgame.Testing.Impl;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using Utils;
using Boardgame.Audio;
using DataKeys;
using static Boardgame.Testing.BrainTest;
using static TestTag.Tag;

public class TestSpawnObjects : MonoBehaviour
{
    /// <summary>
    /// Public, so Unity serializes it and it is set on the component. SpawnAndGetPos and the
    /// cannotFindWayOut case both spawn this piece type.
    /// </summary>
    public BoardPieceId objectToSpawn;
    void Awake()
    {
        // Uses a real random source instead of a stub, so the RatBomb result can vary between
        // runs. This case only runs the ability with pauses and makes no assertions.
        BrainTest.NewTestCase("TestSpawnWithDelay")
            .SetMockedRng(Rnd.NetworkUnsafeRandom())
            ;

        BrainTest.AddPause(3);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.RatBomb, N * 4);
        BrainTest.AddPause(5);

        // Should spawn on empty tile
        BrainTest.NewTestCase("SpawnOnUnoccupiedTile")
            .DisableEnemyAI();
        BrainTest.CustomFunc((context) =>
        {
            context.SetTestDescription("SpawnAt_10,10");
            var result = SpawnAndGetPos(context, 10, 10);
            AssertEquals(context, new IntPoint2D(10, 10), result, "Spawn on empty tile should give us object at same tile");
        });

        // Should spawn within one tile
        BrainTest.NewTestCase("SpawnOnOccupied_moveOneAway")
            .DisableEnemyAI()
            .CreatePiece(BoardPieceId.Rat, Enemy2);
        BrainTest.CustomFunc((context) =>
        {
            context.SetTestDescription("SpawnAt_6_8");
            var result = SpawnAndGetPos(context, 6, 8);
            // The rat created as Enemy2 holds (6,8), so the search moves one step out, and (7,9)
            // is the tile it is expected to pick.
            AssertEquals(context, new IntPoint2D(7, 9), result, "6,8 occupied, use 7,9 instead");
        });

        BrainTest.NewTestCase("SpawnOnOccupied_moveOut2Steps")
            .DisableEnemyAI()
            .CreatePiece(BoardPieceId.Rat, Enemy1);
        BrainTest.CustomFunc((context) =>
        {
            context.SetTestDescription("SpawnAt_13_8");
            var maxDist = 2;
            // With maxDist 2 the search may go two steps from (13,8); the expected answer is
            // (11,8), two columns away.
            var result = SpawnAndGetPos(context, 13, 8, maxDist);
            AssertEquals(context, new IntPoint2D(11, 8), result, "13,8 was occupied. 13,8 only available within 2 steps");
        });

        BrainTest.NewTestCase("SpawnOnOccupied_cannotFindWayOut")
            .DisableEnemyAI()
            .CreatePiece(BoardPieceId.Rat, Enemy1);
        BrainTest.CustomFunc((context) =>
        {
            context.SetTestDescription("SpawnAt_13_8");

            var transientBoardState = TransientBoardState.CreateTransientBoardState(BrainTest.gameContext.boardModel, BrainTest.gameContext.pieceAndTurnController);
            // maxDist 1 allows only tiles next to (13,8). If none is free, SpawnPiece must return
            // false, and a true result is logged as an error.
            if(BrainTest.gameContext.pieceAndTurnController.SpawnPiece(new PieceSpawnSettings(objectToSpawn, Team.Two).FindFreeSpawnTile(new TileRect(13, 8, 1), BrainTest.gameContext.gameDataAPI, ref transientBoardState, BrainTest.gameContext.boardModel, 1)))
            {
                context.LogError("Piece should not be able to spawn if it cannot find any clear tiles!");
            }
        });

        BrainTest.NewTestCase("TestCannotSpawnOnTopOf2x2Piece").DisableEnemyAI();
        BrainTest.CustomFunc((context) => {
            var transientBoardState = TransientBoardState.CreateTransientBoardState(BrainTest.gameContext.boardModel, BrainTest.gameContext.pieceAndTurnController);
            // The four points (9,13), (10,13), (9,14) and (10,14) form a 2x2 block. CanSpawn must
            // be false on each, so every tile of the large piece counts as taken, not just its
            // corner.
            context.AssertFalse(transientBoardState.CanSpawn(new IntPoint2D(9, 13)), "");
            context.AssertFalse(transientBoardState.CanSpawn(new IntPoint2D(10, 13)), "");
            context.AssertFalse(transientBoardState.CanSpawn(new IntPoint2D(9, 14)), "");
            context.AssertFalse(transientBoardState.CanSpawn(new IntPoint2D(10, 14)), "");
        });

        // Should spawn only within room
        BrainTest.NewTestCase("TestSpawnAbilityRandomInRangeRespectsDoors")
            .SetCharacterClass(DataKeys.CharacterClass.Guardian)
            .DisableEnemyAI()
            .SetMockedRng(new StubbedRandom(1234)); // lots of spawning rats - ensure enough
        // The fixed StubbedRandom seed makes the many rats land on the same tiles each run. The
        // player is placed at (7,18) inside the room before RatBomb is used at (0,0).
        BrainTest.GetPiece(Player1).Init().SetPosition(7, 18);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.RatBomb, new IntPoint2D(0, 0)); // spawn within rooms 7,18 & x 6-8 & y 18-20
        BrainTest.AddPause(3);
        BrainTest.CustomFunc((context) =>
        {
            // Starts true, and any Team.Two piece whose min corner fails Inside(6, 18, 2, 3)
            // clears it. Pieces on other teams are not checked.
            bool allInRoom = true;
            foreach (var p in BrainTest.gameContext.pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All))
            {
                if (p.Team == Team.Two && !p.gridPos.min.Inside(6, 18, 2, 3))
                {
                    allInRoom = false;
                }
            }
            context.AssertTrue(allInRoom, "All spawned enemies inside room with closed doors");

        });
    }

    /// <summary>
    /// Returns spawnSettings.pos even when SpawnPiece fails, after logging the error, so the
    /// caller's position check still runs against the tile FindFreeSpawnTile chose.
    /// </summary>
    Boardgame.Data.IntPoint2D SpawnAndGetPos(TestContext context, int x, int y, int maxDist = 1)
    {
        var transientBoardState = TransientBoardState.CreateTransientBoardState(BrainTest.gameContext.boardModel, BrainTest.gameContext.pieceAndTurnController);
        // FindFreeSpawnTile takes transientBoardState by ref and returns the settings, so the
        // chosen tile and the ID from AllocateNetworkID end up chained on one settings object.
        var spawnSettings = new PieceSpawnSettings(objectToSpawn, Team.Two).FindFreeSpawnTile(new TileRect(x, y, 1), BrainTest.gameContext.gameDataAPI, ref transientBoardState, BrainTest.gameContext.boardModel, maxDist).SetNetworkId(BrainTest.gameContext.networkController.AllocateNetworkID());
        if (!BrainTest.gameContext.pieceAndTurnController.SpawnPiece(spawnSettings))
            context.LogError($"Failed to spawn piece at position {spawnSettings}!");
        return spawnSettings.pos;
    }

    /// <summary>
    /// Logs rather than throws, so the steps that follow in the same check still run after a
    /// mismatch.
    /// </summary>
    void AssertEquals(TestContext context, Boardgame.Data.IntPoint2D expected, Boardgame.Data.IntPoint2D actual, string msg)
    {
        if(!expected.Equals(actual))
        {
            context.LogError($"{msg} expected {expected}, but was {actual}");
        }
    }

    /// <summary>
    /// Returns at the first match. With an empty list nothing can match, so it always logs the
    /// error.
    /// </summary>
    void AssertEqualsAnyOf(TestContext context, Boardgame.Data.IntPoint2D actual, List<Boardgame.Data.IntPoint2D> anyOf, string msg)
    {
        for (int i = 0; i < anyOf.Count; i++)
        {
            if (actual.Equals(anyOf[i]))
            {
                return;
            }
        }
        context.LogError(msg + " :: None of the intPoints matched " + actual.ToString());
    }
}
