/*
 * Returns the spawn categories of one game config that satisfy the given predicate.
 */
using Boardgame;
using System.Collections.Generic;

public interface ISpawnCategoryProvider
{
    List<SpawnCategoryData> FindSpawnCategory(GameConfigType config, System.Func<SpawnCategoryData, bool> pred);
}
