/*
 * Returns the enemy hit-chance entries of one game config that satisfy the given predicate.
 */
using Boardgame;
using System;
using System.Collections.Generic;

public interface IEnemyHitChanceProvider
{
    List<EnemyHitChanceData> FindEnemyHitChance(GameConfigType config, Func<EnemyHitChanceData, bool> pred);
}
