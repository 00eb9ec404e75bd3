/*
 * Collects the spawn requests of one spawn iteration: PrepareSpawner clears the queue, SpawnPiece
 * marks the tile as taken in the transient board state and queues the settings, and callers read
 * the queue through GetPiecesToSpawn. Two helpers find candidate tiles, one by sampling the
 * level-entry heatmap and one by scanning a square around a point.
 */
using Data.GameData;
using Boardgame.BoardEntities;
using Boardgame.Board;
using Boardgame.Board.HeatMaps;
using Boardgame.Data;
using Prototyping;
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Boardgame.AIDirector
{
    public class AIDirectorSpawner
    {
        /*** PUBLIC METHODS ***/
        /// <summary>
        /// Prepares the spawner for a new spawn iteration
        /// </summary>
        public void PrepareSpawner()
        {
            piecesToSpawn.Clear();
        }

        /// <summary>
        /// Returns the live list, not a copy; the next PrepareSpawner empties it.
        /// </summary>
        public List<PieceSpawnSettings> GetPiecesToSpawn()
        {
            return piecesToSpawn;
        }

        public void SpawnPiece(AIDirectorContext context, PieceSpawnSettings spawnSettings, ref TransientBoardState boardState)
        {
            // The config switch returns before the tile is marked, so the board state stays
            // unchanged.
            if (AlmeTo.Config.Bool("DisableEnemySpawns", false)) return;

            boardState.MarkTileAsOccupied(spawnSettings.pos);
            piecesToSpawn.Add(spawnSettings);
        }

        public IntPoint2D FindRandomSpawnTileFromEntry(AIDirectorContext context, float minThresholdFromEntry, float maxThresholdFromEntry, IRnd rng, ref TransientBoardState boardState)
        {
            LevelHeatMaps levelHeatMaps = context.dataHelper.GetLevelHeatMaps();
            int maxSteps = levelHeatMaps.GetEntranceMaxSteps();
            HeatMap entranceHeatmap = levelHeatMaps.LevelEntryHeatmap;
            // Thresholds are fractions of the largest entrance step count; with 50 steps, 0.2 and
            // 0.6 accept heat values strictly between 10 and 30.
            int minSteps = Mathf.RoundToInt(maxSteps * minThresholdFromEntry);
            int maxSteps_real = Mathf.RoundToInt(maxSteps * maxThresholdFromEntry);

            int safetyCounter = 999;
            // Up to 998 random samples over coordinates drawn with rng.Range(0, 40), then
            // IntPoint2D.Invalid.
            while (--safetyCounter > 0)
            {
                int rand_x = rng.Range(0, 40);
                int rand_y = rng.Range(0, 40);
                int heatvalue = entranceHeatmap.GetHeatValue(rand_x, rand_y);

                if (heatvalue > minSteps && heatvalue < maxSteps_real)
                {
                    var spawnPoint = new IntPoint2D(rand_x, rand_y);

                    if (boardState.CanSpawn(spawnPoint, TransientBoardState.Flag.LevelEntry))
                    {
                        return spawnPoint;
                    }
                }
            }

            return IntPoint2D.Invalid;
        }

        public List<IntPoint2D> GetRandomSpawnableTilesWithinDist(IntPoint2D point, int radius, ref TransientBoardState boardState, IRnd rng)
        {
            var positions = new List<IntPoint2D>();

            int minY = point.y - radius;
            int maxY = point.y + radius;

            int minX;
            int maxX;

            // Scans a square of side 2 × radius + 1 around the point, keeping tiles that pass
            // CanSpawn with the LevelEntry flag.
            for (int y = minY; y <= maxY; y++)
            {
                minX = point.x - radius;
                maxX = point.x + radius;

                for (int x = minX; x <= maxX; x++)
                {
                    var spawnPoint = new IntPoint2D(x, y);

                    if (boardState.CanSpawn(spawnPoint, TransientBoardState.Flag.LevelEntry))
                    {
                        positions.Add(spawnPoint);
                    }
                }
            }

            // Shuffles in place by swapping each slot with one drawn from that slot onward.
            for (int index = 0; index < positions.Count; index++)
            {
                var pickedIndex = rng.Range(index, positions.Count);
                var item = positions[pickedIndex];
                positions[pickedIndex] = positions[index];
                positions[index] = item;
            }

            return positions;
        }
        
        /*** PRIVATE VARIABLES ***/
        List<PieceSpawnSettings> piecesToSpawn = new List<PieceSpawnSettings>();
    }
}
