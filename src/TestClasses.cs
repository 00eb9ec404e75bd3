/*
 * Holds constant tuning values for critical failures: a ranged cone angle of 45, separate player
 * and enemy random weights for props, enemies, players and empty tiles, a behind multiplier of
 * 0.33, and self-damage of 1.
 */
using Boardgame.Cards;
using Boardgame.Data;

public static class CritFailConfig
{
    public const int rangedAngleForCone = 45;
    public const float playerRandomWeigthForProps = 1;
    public const float playerRandomWeightForEnemies = 1;
    public const float playerRandomWeightForPlayers = 1;
    /// <summary>
    /// Empty tiles get half the weight of each other kind of target, 0.5 against 1, and the enemy
    /// weights below repeat the same pattern.
    /// </summary>
    public const float playerRandomWeightForEmptyTiles = 0.5f;
    public const float enemyRandomWeigthForProps = 1;
    public const float enemyRandomWeightForEnemies = 1;
    public const float enemyRandomWeightForPlayers = 1;
    public const float enemyRandomWeightForEmptyTiles = 0.5f;
    public const float weightBehidMultiplier = 0.33f;
    public const int critSelfDamage = 1;
}

public struct TestClassMemberStruct
{
    private int gurra;
    private int kossa;
}
