/*
 * Registers a test case that times the visibility calculator. In each of 1000 passes it computes
 * visibility from every walkable single-cell position on the board, with no pieces present, and
 * then logs the total, average, maximum and minimum pass time. Timing uses realtimeSinceStartup,
 * so all values are in real seconds.
 */
using System.Collections.Generic;
using Boardgame.Data;
using Boardgame.Testing;
using Boardgame.Testing.Impl;
using UnityEngine;
using static Boardgame.Testing.BrainTest;

public class VisibilityBenchmark : MonoBehaviour
{
    public void Awake()
    {
        NewTestCase("RunBenchmark")
            .DisableEnemyAI();

        CustomFunc(new PieceTestCommand(context =>
        {
            // Create and init the visibility calculator
            VisibilityCalculator calculator = new VisibilityCalculator();
            var boardModel = BrainTest.gameContext.boardModel;
            // The calculator is initialized with an empty list, matching the empty piece list used
            // for every calculation.
            calculator.Initialize(boardModel.tileSet, new List<TileRect>());

            // Have an empty list of pieces
            List<TileRect> pieces = new List<TileRect>();

            // Each iteration is a full pass over the board, so the statistics describe pass times,
            // not single calculations.
            var iterations = 1000;
            // Max and min start at opposite extremes so the first pass sets both.
            var max = float.MinValue;
            var min = float.MaxValue;
            var total = 0f;
            
            for (var i = 0; i < iterations; i++)
            {
                var start = Time.realtimeSinceStartup;
                
                // Loop through all the available positions
                for (int j = 0; j < boardModel.tileSet.SizeX; j++)
                {
                    for (int k = 0; k < boardModel.tileSet.SizeY; k++)
                    {
                        // Each board cell becomes a TileRect built from its coordinates and tested
                        // for walkability.
                        var tileRect = new TileRect(j, k, 1);

                        // Calculate only on walkable positions
                        if (boardModel.IsWalkable(tileRect))
                        {
                            calculator.SetupAndCalculate(
                                BrainTest.gameContext.boardModel.tileSet, 
                                tileRect, 
                                pieces, 
                                30, 
                                false);
                        }
                    }
                }

                var end = Time.realtimeSinceStartup;
                var tick = end - start;
                total += tick;

                if (tick > max)
                {
                    max = tick;
                }

                if (tick < min)
                {
                    min = tick;
                }
            }

            // The total is divided by the fixed iteration count. For example, a total of 2.5
            // seconds gives 0.0025 seconds per pass.
            var average = total / iterations;
            
            Debug.Log($"Benchmark result for {iterations} iterations: total time = {total}, avg = {average}, max = {max}, min = {min}");
        }));
    }
}
