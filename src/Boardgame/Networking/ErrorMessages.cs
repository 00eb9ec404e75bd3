/*
 * Connection error kinds; NoError is 0 and the default.
 */
namespace Boardgame.Networking
{
    public enum ErrorMessages
    {
        NoError,
        SignedOut,
        NoInternet,
        PremiumNeeded,
        Kicked,
        Blocked
    }
}
