/*
 * Team ids; None is 0, so default(Team) is None.
 */
namespace Boardgame.BoardEntities
{
    public enum Team
    {
        None = 0,
        One = 1,
        Two = 2
    }
}
