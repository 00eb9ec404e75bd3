namespace Boardgame
{
    /// <summary>
    /// Reasons for locking the hand menu and card hand; each is one bit of their lock mask, so
    /// several reasons can hold a lock at once.
    /// </summary>
    public static class LockType
    {
        public const int TableCollision = 1 << 0;
    }
}
