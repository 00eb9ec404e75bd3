/*
 * A single random category, EnemyMiss, passed to IRnd.PassRandomChance.
 */
namespace Utils
{
    public enum RndCat
    {
        EnemyMiss,
    }
}
