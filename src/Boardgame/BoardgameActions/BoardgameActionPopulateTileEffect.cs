/*
 * Scatters an infinite tile effect over the grid using a random source built from randomSeed. All
 * coordinates are first listed in row order. Then, for each of sizeX times sizeY rolls, the list
 * is reshuffled and the effect is added at points[x] when the random value is below spawnChance.
 * For example, a 4 by 3 grid gives 12 points and 12 shuffles, and each roll uses index x from 0 to
 * 3.
 */
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using Boardgame.Board;
using Boardgame.Data;
using UnityEngine;
using Random = UnityEngine.Random;
using Utils;

namespace Boardgame.BoardgameActions {

    public class BoardgameActionPopulateTileEffect : BoardgameAction {
        public BoardgameActionPopulateTileEffect(GameContext gameContext, Board.TileEffect tileEffect, float spawnChance, LevelGrid grid, int randomSeed) {
            IRnd rndInstance = Rnd.Factory.Invoke(randomSeed);
            List<IntPoint2D> points = new List<IntPoint2D>(grid.sizeX * grid.sizeY);
            for (int y = 0; y < grid.sizeY; y++) {
                for (int x = 0; x < grid.sizeX; x++) {
                    points.Add(new IntPoint2D(x, y));
                }
            }

            for (int x = 0; x < grid.sizeX; x++) {
                for (int y = 0; y < grid.sizeY; y++) {
                    rndInstance.DeterministicShuffle(ref points);
                    if (rndInstance.Value < spawnChance) {
                        gameContext.boardModel.AddInfiniteTileLayer(tileEffect, new TileRect(points[x]));
                    }
                }
            }
        }
    }
}
