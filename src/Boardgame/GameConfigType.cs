/*
 * Lists the game configurations that the config lookups are keyed by; None is 0 and the default.
 */
namespace Boardgame
{
    public enum GameConfigType
    {
        None = 0,
        Elven = 1,
        Sewers = 2,
        Forest = 3,
        HeroesHangout = 4,
        Desert = 5,
        PVP = 6,
        Town = 7,
    }
}
