/*
 * Registers, from Awake, an ordered series of BrainTest cases that build movement heatmaps on the
 * test board and assert their per-tile heat values, scores, step counts and the paths found over
 * them. Each case builds its map in the same order: the board model creates an empty map, a
 * HeatMapFactory is attached to it with a piece lookup mode, hotspot tiles are added, and
 * UpdateMoveMap fills it for a step limit, team, control flag and door flag. The factory sits in a
 * shared field that the first case and CreateHeatmap replace, while many later cases reuse
 * whatever instance is there, so the cases depend on running in order. Debug tiles and path
 * markers drawn for inspection are tracked in one list that OnTeardown empties.
 */
using Boardgame;
using Boardgame.Board;
using Boardgame.Board.HeatMaps;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.Testing;
using Boardgame.Testing.Impl;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using UnityEngine;

/// <summary>
/// Has to sit on a scene object with both prefab fields assigned, because the visualizers
/// instantiate them for every tile or path entry; the test cases themselves are registered through
/// BrainTest's static calls in Awake.
/// </summary>
public class TestHeatmapGeneration : MonoBehaviour
{
    /// <summary>
    /// Instantiated once per heatmap tile by VisualizeHeatmap; it needs a child named Text carrying
    /// a TextMeshPro component, which receives the value and score.
    /// </summary>
    public GameObject visualizeHeatmapPrefab;
    /// <summary>
    /// Instantiated once per path entry by VisualizePath and labelled with its 1-based position in
    /// the path.
    /// </summary>
    public TileMarker visualizePathPrefab;

    /// <summary>
    /// Parent objects of every visualization; each visualizer call adds one parent, and destroying
    /// a parent takes its instantiated children with it. Only OnTeardown clears the list, so
    /// objects drawn by cases that register no teardown stay until a later case's teardown removes
    /// them all.
    /// </summary>
    List<GameObject> debugObjects = new List<GameObject>();

    /// <summary>
    /// Registered as teardown on most cases. Unity's Destroy takes effect at the end of the frame,
    /// so the list is cleared straight away rather than left holding objects the next teardown
    /// would pass to Destroy again.
    /// </summary>
    void OnTeardown()
    {
        for(int i = 0; i < debugObjects.Count; ++i)
        {
            Destroy(debugObjects[i]);
        }
        debugObjects.Clear();
    }

    /// <summary>
    /// Wraps AssertEQ so every heat-value check reports the tile coordinates and the expected value
    /// in its message; it reads GetHeatValue, not GetHeatScore or GetSteps.
    /// </summary>
    void AssertHeatValueAtPos(TestContext context, HeatMap map, int x, int y, int heatVal)
    {
        context.AssertEQ(map.GetHeatValue(x, y), heatVal, $"Expected tile <{x},{y}> should have numSteps {heatVal}");
    }

    /// <summary>
    /// Shared factory. It is null until the first case's body or CreateHeatmap assigns it, and
    /// cases that call heatmapFactory.AttachTo directly reuse the instance left by the most recent
    /// assignment, so those cases need an earlier case to have run.
    /// </summary>
    HeatMapFactory heatmapFactory;

    /// <summary>
    /// Each NewTestCase is followed by builder calls that configure that case, then the actions it
    /// performs on the board, then a CustomFunc whose lambda builds a heatmap and asserts on it,
    /// and usually an AddPause before the next case.
    /// </summary>
    void Awake()
    {
        BrainTest.NewTestCase("TestAllocateHeatmap");

        BrainTest.AddPause(2f);

        // Timing only: no assertion is made here. It also creates the shared factory that later
        // cases reuse.
        BrainTest.CustomFunc(context => 
        {
            var enemyOne = BrainTest.GetPieceFromTag(TestTag.Tag.Player1);

            var newHeatmap = BrainTest.gameContext.boardModel.CreateHeatMap();
            heatmapFactory = new HeatMapFactory(BrainTest.gameContext.pieceAndTurnController, BrainTest.gameContext.boardModel);

            Stopwatch stopwatch = Stopwatch.StartNew();
            // Forty full rebuilds against the same map: each pass re-attaches the factory, adds
            // the player's tile as the hotspot and reruns UpdateMoveMap with int.MaxValue as the
            // step limit, so the logged time covers forty complete updates, not one.
            for (int runI = 0; runI < 40; ++runI)
            {
                heatmapFactory.AttachTo(newHeatmap, HeatMapFactory.PieceLookupType.AllPieces);
                heatmapFactory.AddHotSpot(enemyOne.gridPos.min.x, enemyOne.gridPos.min.y);
                heatmapFactory.UpdateMoveMap(BrainTest.gameContext.boardModel.tileSet, int.MaxValue, global::Boardgame.BoardEntities.Team.One, true, true);
            }
            stopwatch.Stop();
            var result = stopwatch.ElapsedTicks;
            // ElapsedTicks counts Stopwatch ticks, whose length depends on Stopwatch.Frequency, so
            // the milliseconds figure is the one that compares across machines.
            UnityEngine.Debug.Log($"Ticks NEW ====> {result}, milliseconds: {stopwatch.ElapsedMilliseconds}");
        });

        BrainTest.AddPause(2f);

        BrainTest.NewTestCase("TestHeatmaps_Enemy6_40x40")
        .OnTeardown(OnTeardown);

        BrainTest.CustomFunc(context =>
        {
            // Flood from Enemy6's tile for team Two, not player controlled, doors allowed and
            // int.MaxValue as the limit; the expected values grow with distance, from 0 at <11,13>
            // to 38 at <24,26>.
            CreateHeatmap(TestTag.Tag.Enemy6, int.MaxValue, false, global::Boardgame.BoardEntities.Team.Two, true, out HeatMap newHeatmap);
            VisualizeHeatmap(newHeatmap);

            AssertHeatValueAtPos(context, newHeatmap, 11, 13, 0);
            AssertHeatValueAtPos(context, newHeatmap, 14, 17, 7);
            AssertHeatValueAtPos(context, newHeatmap, 15, 9, 5);
            AssertHeatValueAtPos(context, newHeatmap, 23, 27, 35);
            AssertHeatValueAtPos(context, newHeatmap, 24, 26, 38);
        });

        BrainTest.AddPause(2f);

        BrainTest.NewTestCase("TestHeatmap_enemiesCanWalkOverGold")
        .OnTeardown(OnTeardown)
        .CreatePiece(DataKeys.BoardPieceId.GoldPile, TestTag.Tag.Enemy1)
        .CreatePiece(DataKeys.BoardPieceId.GoldPile, TestTag.Tag.Enemy10);    

        BrainTest.CustomFunc(context =>
        {
            // Gold piles are placed at the Enemy1 and Enemy10 tags before the flood from Enemy4;
            // the chest case below checks the same tile <14,15> and expects 97 instead of 1.
            CreateHeatmap(TestTag.Tag.Enemy4, int.MaxValue, false, global::Boardgame.BoardEntities.Team.Two, true, out HeatMap newHeatmap);
            VisualizeHeatmap(newHeatmap);

            AssertHeatValueAtPos(context, newHeatmap, 14, 15, 1);
        });

        BrainTest.AddPause(2f);

        BrainTest.NewTestCase("TestHeatmap_enemiesCanNOTWalkOverChests")
        .OnTeardown(OnTeardown)
        .CreatePiece(DataKeys.BoardPieceId.TreasureChest, TestTag.Tag.Enemy1)
        .CreatePiece(DataKeys.BoardPieceId.TreasureChest, TestTag.Tag.Enemy10);

        BrainTest.CustomFunc(context =>
        {
            CreateHeatmap(TestTag.Tag.Enemy4, int.MaxValue, false, global::Boardgame.BoardEntities.Team.Two, true, out HeatMap newHeatmap);
            VisualizeHeatmap(newHeatmap);

            // Expected 97 where the gold case expects 1 at the same tile; the only setup
            // difference is the piece kind placed at Enemy1 and Enemy10.
            AssertHeatValueAtPos(context, newHeatmap, 14, 15, 97);
        });

        BrainTest.AddPause(2f);

        BrainTest.NewTestCase("TestHeatmaps_Enemy6__CHARMED")
        .OnTeardown(OnTeardown);

        BrainTest.CustomFunc(context =>
        {
            // The effect state is enabled with -1 as its second argument before the map is built,
            // so the flood for Enemy6 runs with it active; the limit here is 6 steps rather than
            // int.MaxValue.
            BrainTest.GetPieceFromTag(TestTag.Tag.Enemy6).EnableEffectState(DataKeys.EffectStateType.Confused, -1);

            CreateHeatmap(TestTag.Tag.Enemy6, 6, false, Team.Two, true, out HeatMap newHeatmap);
            VisualizeHeatmap(newHeatmap);

            AssertHeatValueAtPos(context, newHeatmap, 15,13, 4);
        });

        BrainTest.AddPause(5f);

        BrainTest.NewTestCase("TestHeatmaps_Player1_40x40")
        .OnTeardown(OnTeardown);

        BrainTest.CustomFunc(context =>
        {
            // Player-controlled flood for team One. <15,16> and <15,17> are neighbouring tiles
            // expected to read 3 and 94, so a heat value can jump by far more than one between
            // adjacent tiles.
            CreateHeatmap(TestTag.Tag.Player1, int.MaxValue, true, Team.One, true, out HeatMap newHeatmap);
            VisualizeHeatmap(newHeatmap);

            AssertHeatValueAtPos(context, newHeatmap, 15, 15, 2);
            AssertHeatValueAtPos(context, newHeatmap, 15, 16, 3);
            AssertHeatValueAtPos(context, newHeatmap, 15, 17, 94);
            AssertHeatValueAtPos(context, newHeatmap, 15, 10, 3);
            AssertHeatValueAtPos(context, newHeatmap, 15, 9, 4);
        });

        BrainTest.AddPause(3f);

        BrainTest.NewTestCase("TestHeatmaps_Enemy4_cannotOpenDoor_10x10")
        .OnTeardown(OnTeardown);

        BrainTest.CustomFunc(context =>
        {
            // Door flag off and a 10-step limit. <15,10> reads 6 while its neighbour <15,9> reads
            // -1, and <12,26> reads 10, equal to the limit, while its neighbour <11,26> reads -1.
            CreateHeatmap(TestTag.Tag.Enemy4, 10, false, global::Boardgame.BoardEntities.Team.Two, false, out HeatMap newHeatmap);
            VisualizeHeatmap(newHeatmap);

            AssertHeatValueAtPos(context, newHeatmap, 15, 10, 6);
            AssertHeatValueAtPos(context, newHeatmap, 15, 9,  -1);
            AssertHeatValueAtPos(context, newHeatmap, 12, 26, 10);
            AssertHeatValueAtPos(context, newHeatmap, 11, 26, -1);

        });


        BrainTest.AddPause(3f);

        #region RESOLVED: Heat level bug that underestimates from correct score (What should be indexed by steps is not) (Sword of Avalon passthrough)
        BrainTest.NewTestCase("CanMoveThroughSwordOfAvalon");

        // The ability targets an offset built from direction vectors, two east plus one north of
        // the acting piece, before the player heatmap is checked at <18,14>.
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.DetectEnemies, BrainTest.E * 2 + BrainTest.N, Dice.Outcome.None);

        BrainTest.CustomFunc(context =>
        {
            CreateHeatmap(TestTag.Tag.Player1, 10, true, global::Boardgame.BoardEntities.Team.One, true, out HeatMap newHeatmap);


            context.AssertEQ(newHeatmap.GetHeatValue(18, 14), 3, "");
        });
        #endregion

        BrainTest.NewTestCase("CheckScoreBasedPathfinding")
        .OnTeardown(OnTeardown);

        // The current piece first moves two tiles south, so the 22-entry path below is measured on
        // the board after that move.
        BrainTest.CurrentPiece().Action1().MoveRel(BrainTest.S*2);

        BrainTest.CustomFunc(context =>
        {
            var newHeatmap = BrainTest.gameContext.boardModel.CreateHeatMap();
            heatmapFactory.AttachTo(newHeatmap, HeatMapFactory.PieceLookupType.AllPieces);

            // Hotspots are the tiles around <10,21> picked by this call, not <10,21> itself;
            // IntPoint2D.Invalid is passed as the last argument.
            heatmapFactory.AddHotSpotNonOccupiedAdjacentTiles(10, 21, BrainTest.gameContext.boardModel.tileSet, IntPoint2D.Invalid);
            // Uses the shared factory left by the previous case's CreateHeatmap; AttachTo rebinds
            // it to this new map before any hotspot is added, the order every case here keeps.
            heatmapFactory.UpdateMoveMap(BrainTest.gameContext.boardModel.tileSet, 50, global::Boardgame.BoardEntities.Team.Two, false, false);


            // FindPath takes a start tile, a step limit and the board controllers; the returned
            // list leaves out the start tile and ends on a hotspot, as the expected strings in the
            // thin-wall and magic-wall cases show.
            var finalPath = newHeatmap.FindPath(BrainTest.GetPieceFromTag(TestTag.Tag.Enemy6).gridPos.min, 50, BrainTest.gameContext.pieceAndTurnController, BrainTest.gameContext.boardModel, false);

            VisualizePath(finalPath);
            VisualizeHeatmap(newHeatmap);

            context.AssertEQ(finalPath.Count, 22, "");
        });

        BrainTest.AddPause(4f);

        BrainTest.NewTestCase("CheckScoreBasedPathfinding_TileEffects")
        .DisableEnemyAI()
        .OnTeardown(OnTeardown);

        // Throws a poison bomb four tiles west and four south of the acting piece so gas lies near
        // the route; this case is configured with DisableEnemyAI.
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.PoisonBomb, BrainTest.W * 4 + BrainTest.S * 4, Dice.Outcome.None);

        BrainTest.CustomFunc(context =>
        {
            var newHeatmap = BrainTest.gameContext.boardModel.CreateHeatMap();
            heatmapFactory.AttachTo(newHeatmap, HeatMapFactory.PieceLookupType.AllPieces);

            heatmapFactory.AddHotSpot(10, 5);
            heatmapFactory.UpdateMoveMap(BrainTest.gameContext.boardModel.tileSet, 50, global::Boardgame.BoardEntities.Team.Two, false, false);


            var finalPath = newHeatmap.FindPath(BrainTest.GetPieceFromTag(TestTag.Tag.Enemy6).gridPos.min, 50, BrainTest.gameContext.pieceAndTurnController, BrainTest.gameContext.boardModel, false);

            VisualizePath(finalPath);
            VisualizeHeatmap(newHeatmap);

            // Checks every entry of the returned path, including the final hotspot, against the
            // gas tile effect through the tile layer.
            for (int i = 0; i < finalPath.Count; ++i)
            {
                BrainTest.TileLayer().DontHaveTileEffect(TileEffect.Gas, finalPath[i]);
            }
        });

        BrainTest.AddPause(6f);

        #region Adjacent tiles
        BrainTest.NewTestCase("CheckScoreBasedPathFinding_AdjacantTiles")
        .DisableEnemyAI()
        .OnTeardown(OnTeardown);

        BrainTest.CustomFunc(context =>
        {
            var newHeatmap = BrainTest.gameContext.boardModel.CreateHeatMap();
            heatmapFactory.AttachTo(newHeatmap, HeatMapFactory.PieceLookupType.AllPieces);
            // Hotspots around <12,8>; the path from Player1 is expected to have 4 entries and stop
            // at <13,9>, a diagonal neighbour of the centre, rather than at <12,8>.
            heatmapFactory.AddHotSpotNonOccupiedAdjacentTiles(12, 8, BrainTest.gameContext.boardModel.tileSet, IntPoint2D.Invalid);
            heatmapFactory.UpdateMoveMap(BrainTest.gameContext.boardModel.tileSet, 20, global::Boardgame.BoardEntities.Team.One, true, true);

            var finalPath = newHeatmap.FindPath(BrainTest.GetPieceFromTag(TestTag.Tag.Player1).gridPos.min, 20, BrainTest.gameContext.pieceAndTurnController, BrainTest.gameContext.boardModel, false);

            VisualizePath(finalPath);
            VisualizeHeatmap(newHeatmap);

            context.AssertEQ(finalPath.Count, 4, "");
            context.AssertEQ(finalPath[finalPath.Count - 1], new IntPoint2D(13, 9), "");
        });

        #endregion


        BrainTest.AddPause(6f);

        BrainTest.NewTestCase("TestAdjacentTilesWhenStandingInPoisonGas_hugeGasCloud");


        // Gas is added over a TileRect built from two points before the heatmap is made; the score
        // checks below are measured with it in place.
        BrainTest.TileLayer().AddTileEffect(TileEffect.Gas, new TileRect(new IntPoint2D(4, 6), new IntPoint2D(6, 6)));//big


        BrainTest.CustomFunc(context =>
        {
            var newHeatmap = BrainTest.gameContext.boardModel.CreateHeatMap();
            heatmapFactory.AttachTo(newHeatmap, HeatMapFactory.PieceLookupType.AllPieces);
            heatmapFactory.AddHotSpotNonOccupiedAdjacentTiles(7, 9, BrainTest.gameContext.boardModel.tileSet, IntPoint2D.Invalid);

            heatmapFactory.UpdateMoveMap(BrainTest.gameContext.boardModel.tileSet, int.MaxValue, global::Boardgame.BoardEntities.Team.One, true, true);


            VisualizeHeatmap(newHeatmap);

            // <6,8> is one of the seeded neighbours of <7,9> and reads 0. Scores at <5,9>, <4,9>
            // and <3,9> read 5, 10 and 13 heading west, rising by 5, 5 and then 3, while the heat
            // value at <7,12> is only 2, so scores and step counts grow at different rates.
            context.AssertEQ(newHeatmap.GetHeatValue(6, 8), 0, "");
            context.AssertEQ(newHeatmap.GetHeatValue(7, 12), 2, "");
            context.AssertEQ(newHeatmap.GetHeatScore(5, 9), 5, "");
            context.AssertEQ(newHeatmap.GetHeatScore(4, 9), 10, "");
            context.AssertEQ(newHeatmap.GetHeatScore(3, 9), 13, "");
        });

        BrainTest.AddPause(4f);

        BrainTest.NewTestCase("TestAdjacentTilesWhenStandingInPoisonGas");

        BrainTest.TileLayer().AddTileEffect(TileEffect.Gas, new TileRect(new IntPoint2D(6, 8), new IntPoint2D(3, 3)));//big
        BrainTest.TileLayer().RemoveTileEffect(TileEffect.Gas, new IntPoint2D(6,8));//remove to force another wave

        BrainTest.CustomFunc(context =>
        {
            var newHeatmap = BrainTest.gameContext.boardModel.CreateHeatMap();
            heatmapFactory.AttachTo(newHeatmap, HeatMapFactory.PieceLookupType.AllPieces);
            heatmapFactory.AddHotSpotNonOccupiedAdjacentTiles(7, 9, BrainTest.gameContext.boardModel.tileSet, IntPoint2D.Invalid);

            heatmapFactory.UpdateMoveMap(BrainTest.gameContext.boardModel.tileSet, int.MaxValue, global::Boardgame.BoardEntities.Team.One, true, true);


            VisualizeHeatmap(newHeatmap);

            // Every checked tile is a neighbour of <7,9> seeded by the call above, and each must
            // still read 0 with the gas changes made before this body runs.
            context.AssertEQ(0, newHeatmap.GetHeatValue(6, 8), "");
            context.AssertEQ(0, newHeatmap.GetHeatValue(6, 9), "");
            context.AssertEQ(0, newHeatmap.GetHeatValue(6, 10), "");
            context.AssertEQ(0, newHeatmap.GetHeatValue(7, 8), "");
            //skip the middle cause we just got out of it
            context.AssertEQ(0, newHeatmap.GetHeatValue(7, 10), "");
            context.AssertEQ(0, newHeatmap.GetHeatValue(8, 8), "");
            context.AssertEQ(0, newHeatmap.GetHeatValue(8, 9), "");
            context.AssertEQ(0, newHeatmap.GetHeatValue(8, 10), "");
        });

        BrainTest.AddPause(4f);

        BrainTest.NewTestCase("TestAdjacentTilesWhenStandingInPoisonGas");

        BrainTest.TileLayer().AddTileEffect(TileEffect.Gas, new TileRect(new IntPoint2D(6, 8), new IntPoint2D(3, 3)));//big
        BrainTest.TileLayer().RemoveTileEffect(TileEffect.Gas, new IntPoint2D(6, 8));//remove to force another wave

        BrainTest.CustomFunc(context =>
        {
            var newHeatmap = BrainTest.gameContext.boardModel.CreateHeatMap();
            heatmapFactory.AttachTo(newHeatmap, HeatMapFactory.PieceLookupType.AllPieces);
            heatmapFactory.AddHotSpotNonOccupiedAdjacentTiles(7, 9, BrainTest.gameContext.boardModel.tileSet, IntPoint2D.Invalid);

            heatmapFactory.UpdateMoveMap(BrainTest.gameContext.boardModel.tileSet, int.MaxValue, global::Boardgame.BoardEntities.Team.One, true, true);


            VisualizeHeatmap(newHeatmap);

            context.AssertEQ(0, newHeatmap.GetHeatValue(6, 8), "");
            context.AssertEQ(0, newHeatmap.GetHeatValue(6, 9), "");
            context.AssertEQ(0, newHeatmap.GetHeatValue(6, 10), "");
            context.AssertEQ(0, newHeatmap.GetHeatValue(7, 8), "");
            //skip the middle cause we just got out of it
            context.AssertEQ(0, newHeatmap.GetHeatValue(7, 10), "");
            context.AssertEQ(0, newHeatmap.GetHeatValue(8, 8), "");
            context.AssertEQ(0, newHeatmap.GetHeatValue(8, 9), "");
            context.AssertEQ(0, newHeatmap.GetHeatValue(8, 10), "");
        });

        BrainTest.AddPause(4f);

        BrainTest.NewTestCase("TestRespectThinWalls")
        .OnTeardown(OnTeardown);

        BrainTest.CustomFunc(context =>
        {
            var newHeatmap = BrainTest.gameContext.boardModel.CreateHeatMap();
            // PieceLookupType.None here, unlike the AllPieces used by the gameplay cases above.
            heatmapFactory.AttachTo(newHeatmap, HeatMapFactory.PieceLookupType.None);
            heatmapFactory.AddHotSpot(4, 4);


            heatmapFactory.UpdateMoveMap(BrainTest.gameContext.boardModel.tileSet, 10, global::Boardgame.BoardEntities.Team.One, true, true);

            VisualizeHeatmap(newHeatmap);

            // <4,5> is directly beside the hotspot <4,4> yet must read 10 in both heat value and
            // steps, so the count follows the walkable route, not grid distance.
            context.AssertEQ(newHeatmap.GetHeatValue(4, 5), 10, "");
            context.AssertEQ(newHeatmap.GetSteps(4, 5), 10, "");
        });

        BrainTest.AddPause(4f);



        BrainTest.NewTestCase("TestRespectThinWalls_whenOccupied")
        .OnTeardown(OnTeardown)
        .CreatePiece(DataKeys.BoardPieceId.Rat, TestTag.Tag.Enemy1);

        // Places the rat on <36,1>, the tile checked below, before building a map with
        // PieceLookupType.None.
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(36, 1);

        BrainTest.CustomFunc(context =>
        {
            var newHeatmap = BrainTest.gameContext.boardModel.CreateHeatMap();
            heatmapFactory.AttachTo(newHeatmap, HeatMapFactory.PieceLookupType.None);
            heatmapFactory.AddHotSpot(36, 0);


            heatmapFactory.UpdateMoveMap(BrainTest.gameContext.boardModel.tileSet, 10, global::Boardgame.BoardEntities.Team.One, true, true);

            VisualizeHeatmap(newHeatmap);

            // Expected 6 for the tile next to the hotspot <36,0>, with the rat standing on it.
            context.AssertEQ(newHeatmap.GetHeatValue(36, 1), 6, "");
        });


        BrainTest.AddPause(14f);

        #region TestingNewPathFinding
        
        BrainTest.NewTestCase("TestPathFinding_ThroughThinWalls")
        .OnTeardown(OnTeardown);

        BrainTest.CustomFunc(context =>
        {
            var newHeatmap = BrainTest.gameContext.boardModel.CreateHeatMap();
            heatmapFactory.AttachTo(newHeatmap, HeatMapFactory.PieceLookupType.None);
            heatmapFactory.AddHotSpot(4, 2);

            heatmapFactory.UpdateMoveMap(BrainTest.gameContext.boardModel.tileSet, 10, global::Boardgame.BoardEntities.Team.One, true, true);

            var finalPath = newHeatmap.FindPath(new IntPoint2D(2, 2), 10, BrainTest.gameContext.pieceAndTurnController, BrainTest.gameContext.boardModel, false);

            // <2,2> and the hotspot <4,2> are two tiles apart in x, yet the path must have 4
            // entries.
            context.AssertEQ(finalPath.Count, 4, "number of steps from 2,2 to 4,2 should be 4, not 1!");
        });

        BrainTest.NewTestCase("TestPathFinding_ThroughAdjacantThinWalls")
        .OnTeardown(OnTeardown);

        BrainTest.CustomFunc(context =>
        {
            var newHeatmap = BrainTest.gameContext.boardModel.CreateHeatMap();
            heatmapFactory.AttachTo(newHeatmap, HeatMapFactory.PieceLookupType.None);
            heatmapFactory.AddHotSpot(4, 2);

            heatmapFactory.UpdateMoveMap(BrainTest.gameContext.boardModel.tileSet, 10, global::Boardgame.BoardEntities.Team.One, true, true);

            var finalPath = newHeatmap.FindPath(new IntPoint2D(3, 2), 10, BrainTest.gameContext.pieceAndTurnController, BrainTest.gameContext.boardModel, false);

            // <3,2> is beside the hotspot <4,2>, yet 5 entries are expected.
            context.AssertEQ(finalPath.Count, 5, "number of steps from 3,2 to 4,2 should be 7, not 1!");
        });

        BrainTest.NewTestCase("TestPathFinding_DontWalkThroughThinWalls")
        .OnTeardown(OnTeardown);

        BrainTest.CustomFunc(context =>
        {


            var newHeatmap = BrainTest.gameContext.boardModel.CreateHeatMap();
            heatmapFactory.AttachTo(newHeatmap, HeatMapFactory.PieceLookupType.None);
            heatmapFactory.AddHotSpot(1, 12);

            heatmapFactory.UpdateMoveMap(BrainTest.gameContext.boardModel.tileSet, 10, global::Boardgame.BoardEntities.Team.One, true, true);

            var finalPath = newHeatmap.FindPath(new IntPoint2D(2,7), 5, BrainTest.gameContext.pieceAndTurnController, BrainTest.gameContext.boardModel, false);

            // Expected route as text: each entry as <x,y> plus a space, start tile <2,7> excluded,
            // ending on the hotspot <1,12>. The search limit is 5 while the map was built with 10,
            // and the route has exactly 5 entries.
            StringBuilder compareStr = new StringBuilder("<2,8> <2,9> <1,10> <1,11> <1,12> ");
            StringBuilder allStepsBuilder = new StringBuilder("");
            // Building the same format from the result lets one equality check compare both the
            // order and the coordinates of every step.
            for(int i = 0; i <  finalPath.Count; ++i)
            {
                allStepsBuilder.AppendFormat("<{0},{1}> ", finalPath[i].x, finalPath[i].y);
            }

            context.AssertEQ(allStepsBuilder.ToString(), compareStr.ToString(), "");
        });

        BrainTest.NewTestCase("TestPathfindToAdjacantTile_onSelf_returnsZeroSteps");

        BrainTest.CustomFunc(context =>
        {
            var newHeatmap = BrainTest.gameContext.boardModel.CreateHeatMap();
            // A local factory, so this case neither needs nor changes the shared field.
            var heatMapFactory = new HeatMapFactory(BrainTest.gameContext.pieceAndTurnController, BrainTest.gameContext.boardModel);
            heatMapFactory.AttachTo(newHeatmap, HeatMapFactory.PieceLookupType.None);
            heatMapFactory.AddHotSpotNonOccupiedAdjacentTiles(11, 11, BrainTest.gameContext.boardModel.tileSet, IntPoint2D.Invalid);

            heatMapFactory.UpdateMoveMap(BrainTest.gameContext.boardModel.tileSet, 5, global::Boardgame.BoardEntities.Team.Two, false, false);

            VisualizeHeatmap(newHeatmap);

            // Starts on the centre of the seeded ring with a limit of 4 and must get back an empty
            // list.
            var finalPath = newHeatmap.FindPath(new IntPoint2D(11, 11), 4, BrainTest.gameContext.pieceAndTurnController, BrainTest.gameContext.boardModel, false);

            context.AssertEQ(finalPath.Count, 0, "");
        });

        BrainTest.AddPause(2f);

        BrainTest.NewTestCase("TestPathFinding_DontWalkThroughMagicWalls")
        .OnTeardown(OnTeardown);

        // Places a magic barrier four south and four west of the acting piece, then checks the
        // exact route from <12,10> to <10,8>.
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.MagicBarrier, BrainTest.S*4 + BrainTest.W*4, Dice.Outcome.None);

        BrainTest.CustomFunc(context =>
        {
            var newHeatmap = BrainTest.gameContext.boardModel.CreateHeatMap();
            heatmapFactory.AttachTo(newHeatmap, HeatMapFactory.PieceLookupType.AllPieces);
            heatmapFactory.AddHotSpot(10, 8);


            heatmapFactory.UpdateMoveMap(BrainTest.gameContext.boardModel.tileSet, 10, global::Boardgame.BoardEntities.Team.One, true, true);

            var finalPath = newHeatmap.FindPath(new IntPoint2D(12, 10), 5, BrainTest.gameContext.pieceAndTurnController, BrainTest.gameContext.boardModel, false);

            VisualizeHeatmap(newHeatmap);
            VisualizePath(finalPath);

            // The route holds diagonal moves such as <10,11> to <9,10> and turns back east from
            // <9,10> to <10,9>: five entries for a start two tiles away diagonally.
            StringBuilder compareStr = new StringBuilder("<11,11> <10,11> <9,10> <10,9> <10,8> ");
            StringBuilder allStepsBuilder = new StringBuilder("");
            for (int i = 0; i < finalPath.Count; ++i)
            {
                allStepsBuilder.AppendFormat("<{0},{1}> ", finalPath[i].x, finalPath[i].y);
            }

            context.AssertEQ(allStepsBuilder.ToString(), compareStr.ToString(), "");

        });

        BrainTest.AddPause(3f);

        BrainTest.NewTestCase("TestPathFinding_DontWalkThroughMagicWalls2")
        .OnTeardown(OnTeardown);

        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.MagicBarrier, BrainTest.S * 3 + BrainTest.W * 3, Dice.Outcome.None);

        BrainTest.CustomFunc(context =>
        {
            var newHeatmap = BrainTest.gameContext.boardModel.CreateHeatMap();
            heatmapFactory.AttachTo(newHeatmap, HeatMapFactory.PieceLookupType.AllPieces);
            heatmapFactory.AddHotSpot(12, 9);


            heatmapFactory.UpdateMoveMap(BrainTest.gameContext.boardModel.tileSet, 10, global::Boardgame.BoardEntities.Team.One, true, true);

            var finalPath = newHeatmap.FindPath(new IntPoint2D(12, 11), 5, BrainTest.gameContext.pieceAndTurnController, BrainTest.gameContext.boardModel, false);

            VisualizeHeatmap(newHeatmap);
            VisualizePath(finalPath);


            // Four entries from <12,11> to <12,9>, which are two tiles apart in y, detouring west
            // through <10,11>.
            StringBuilder compareStr = new StringBuilder("<11,12> <10,11> <11,10> <12,9> ");
            StringBuilder allStepsBuilder = new StringBuilder("");
            for (int i = 0; i < finalPath.Count; ++i)
            {
                allStepsBuilder.AppendFormat("<{0},{1}> ", finalPath[i].x, finalPath[i].y);
            }

            context.AssertEQ(allStepsBuilder.ToString(), compareStr.ToString(), "");
        });

        BrainTest.AddPause(7f);

        BrainTest.NewTestCase("TestLampBlocksNarrowPathForEnemies")
        .OnTeardown(OnTeardown);

        // A gas lamp is placed thirteen west and three south of the acting piece, and a pause
        // follows before the map is built.
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.GasLamp, BrainTest.W*13 + BrainTest.S*3, Dice.Outcome.None);

        BrainTest.AddPause(5f);

        BrainTest.CustomFunc(context =>
        {
            var newHeatmap = BrainTest.gameContext.boardModel.CreateHeatMap();
            heatmapFactory.AttachTo(newHeatmap, HeatMapFactory.PieceLookupType.AllPieces);
            heatmapFactory.AddHotSpot(0, 10);


            heatmapFactory.UpdateMoveMap(BrainTest.gameContext.boardModel.tileSet, 10, global::Boardgame.BoardEntities.Team.One, true, true);

            VisualizeHeatmap(newHeatmap);

            // With the hotspot at <0,10>, GetSteps must read -1 at <2,9> and <2,11>, and the path
            // from <3,10> must come back empty.
            context.AssertEQ(newHeatmap.GetSteps(2, 9), -1, "");
            context.AssertEQ(newHeatmap.GetSteps(2, 11), -1, "");

            var finalPath = newHeatmap.FindPath(new IntPoint2D(3, 10), 10, BrainTest.gameContext.pieceAndTurnController, BrainTest.gameContext.boardModel, false);
            VisualizePath(finalPath);

            context.AssertEQ(finalPath.Count, 0, "");
        });


        BrainTest.AddPause(5f);

        BrainTest.NewTestCase("TestBarricadeHindersDiagonalMovement")
        .OnTeardown(OnTeardown)
        .CreatePiece(DataKeys.BoardPieceId.ElvenHound, TestTag.Tag.Enemy1);


        // Positions are set before the barricade goes down two east of the acting piece; the flood
        // then starts from the hound at <11,29> with doors off and a 10-step limit, and <9,30>
        // must read -1.
        BrainTest.GetPiece(TestTag.Tag.Player1).Init().SetPosition(7, 29);
        BrainTest.GetPiece(TestTag.Tag.Enemy1).Init().SetPosition(11, 29);

        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.Barricade, BrainTest.E * 2, Dice.Outcome.None);

        BrainTest.CustomFunc(context => 
        {
            CreateHeatmap(TestTag.Tag.Enemy1, 10, false, global::Boardgame.BoardEntities.Team.Two, false, out HeatMap newHeatmap);
            VisualizeHeatmap(newHeatmap);

            context.AssertEQ(newHeatmap.GetHeatValue(9, 30), -1, "not allowed to walk past diagonally!");
        });
        #endregion


        #region ENEMY_AI
        BrainTest.AddPause(3f);

        BrainTest.NewTestCase("TestHeatmaps_Enemy4_magicWall")
        .OnTeardown(OnTeardown)
        .DisableEnemyAI();

        // Poison bomb and magic barrier are both aimed one tile north of the acting piece; <14,13>
        // must then read -1 for Enemy4.
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.PoisonBomb, BrainTest.N, Dice.Outcome.None);
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.MagicBarrier, BrainTest.N, Dice.Outcome.None);

        BrainTest.CustomFunc(context =>
        {
            CreateHeatmap(TestTag.Tag.Enemy4, 10, false, global::Boardgame.BoardEntities.Team.Two, false, out HeatMap newHeatmap);
            VisualizeHeatmap(newHeatmap);

            AssertHeatValueAtPos(context, newHeatmap, 14, 13, -1);
        });

        BrainTest.AddPause(2f);

        BrainTest.NewTestCase("TestHeatmap_playerCanWalkBySpawnedBallista", 1)
        .OnTeardown(OnTeardown);


        // The target is given as an IntPoint2D rather than a direction offset, and the check uses
        // the board's move set for Player1 instead of a heatmap.
        BrainTest.CurrentPiece().Action1().UseAbility(DataKeys.AbilityKey.RepeatingBallista, new IntPoint2D(2, 1), Dice.Outcome.None);
        BrainTest.CustomFunc(context =>
        {
            var playerOne = BrainTest.GetPieceFromTag(TestTag.Tag.Player1);
            var playerMoveSet = BrainTest.gameContext.boardModel.GetMovesInRange(playerOne);


            context.AssertTrue(playerMoveSet.IsMove(new IntPoint2D(18, 14)), "18,14 was not in the player's move set, player could not walk by friendly ballista");
        });
        #endregion
    }

    void SetupPlayerHeatmap(int x, int y, int maxSteps, out HeatMap heatmap)
    {
        heatmap = BrainTest.gameContext.boardModel.CreateHeatMap();
        heatmapFactory.AttachTo(heatmap, HeatMapFactory.PieceLookupType.AllPieces);
        heatmapFactory.AddHotSpot(x, y);

        heatmapFactory.UpdateMoveMap(BrainTest.gameContext.boardModel.tileSet, maxSteps, global::Boardgame.BoardEntities.Team.One, true, true);
    }

    /// <summary>
    /// Builds a fresh factory each call and stores it in the shared field, so later cases that call
    /// heatmapFactory directly inherit this one. The single hotspot is the min corner of the tagged
    /// piece's gridPos, and the remaining arguments go straight to UpdateMoveMap.
    /// </summary>
    void CreateHeatmap(TestTag.Tag pieceTag, int maxsteps, bool isPlayerControlled, Team team, bool canOpenDoors, out HeatMap heatmap)
    {
        var enemyFour = BrainTest.GetPieceFromTag(pieceTag);
        heatmapFactory = new HeatMapFactory(BrainTest.gameContext.pieceAndTurnController, BrainTest.gameContext.boardModel);
        heatmap = BrainTest.gameContext.boardModel.CreateHeatMap();
        heatmapFactory.AttachTo(heatmap, HeatMapFactory.PieceLookupType.AllPieces);
        heatmapFactory.AddHotSpot(enemyFour.gridPos.min.x, enemyFour.gridPos.min.y);

        heatmapFactory.UpdateMoveMap(BrainTest.gameContext.boardModel.tileSet, maxsteps, team, isPlayerControlled, canOpenDoors);
    }

    /// <summary>
    /// Draws one prefab instance per tile, SizeX times SizeY of them, so a 40 by 40 map yields 1600
    /// instances under one parent. Each label shows the heat value on the first line and the score
    /// on an orange second line using TextMeshPro color tags, and each tile is placed at the
    /// board's local position for its coordinates.
    /// </summary>
    void VisualizeHeatmap(HeatMap heatmap)
    {
        var parent = new GameObject("CompareHeatmaps");
        debugObjects.Add(parent);

        int widthX = heatmap.SizeX;
        int widthY = heatmap.SizeY;

        for (int x = 0; x < widthX; ++x)
        {
            for (int y = 0; y < widthY; ++y)
            {
                int heatmapAmount = heatmap.GetHeatValue(x, y);
                GameObject tile = Instantiate(visualizeHeatmapPrefab, parent.transform) as GameObject;

                var textMesh = Fidelity.UnityMisc.Find.ComponentOnChild<TMPro.TextMeshPro>(this, tile, "Text");
                textMesh.text = heatmapAmount.ToString() + "\n<color=orange>s: " + heatmap.GetHeatScore(x,y).ToString() +"</color>";



                tile.transform.position = BrainTest.gameContext.boardModel.GetLocalPosForTile(new IntPoint2D(x, y));
            }
        }
    }

    /// <summary>
    /// Marks each path entry with its 1-based index, so the first step after the start reads 1, and
    /// an empty path draws nothing but the parent object.
    /// </summary>
    void VisualizePath(List<IntPoint2D> path)
    {
        var parent = new GameObject("visualizePath");
        debugObjects.Add(parent);


        for (int stepI = 0; stepI < path.Count; ++stepI)
        {
            var step = Instantiate(visualizePathPrefab, parent.transform) as TileMarker;
            step.transform.position = BrainTest.gameContext.boardModel.GetLocalPosForTile(path[stepI]);
            step.SetText((stepI + 1).ToString() ?? "");
        }
    }
}
