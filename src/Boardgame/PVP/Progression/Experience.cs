/*
 * Immutable record holding an integer experience amount.
 */
namespace Boardgame.PVP.Progression
{
    public record Experience(int Amount);
}
