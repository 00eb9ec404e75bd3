/*
 * Exposes a single compile-time unsigned identifier constant, Id, from a static class.
 */
namespace Boardgame
{
    public static class MotherbrainSteamId
    {
        public const uint Id = 0;
    }
}
