/*
 * Returns the dread levels of one game config that satisfy the given predicate.
 */
using Boardgame;
using System;
using System.Collections.Generic;

public interface IDreadLevelsProvider
{
    List<DreadLevelsData> FindDreadLevels(GameConfigType config, Func<DreadLevelsData, bool> pred);
}
