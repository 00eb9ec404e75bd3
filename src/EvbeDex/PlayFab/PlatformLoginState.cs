/*
 * Platform login stages, from Uninitialized (0, the default) through user info to retry and
 * entitlement failure.
 */
namespace EvbeDex.PlayFab
{
    public enum PlatformLoginState
    {
        Uninitialized,
        Initializing,
        GettingUserInfo,
        GotUserInfo,
        ErrorWaitForRetry,
        EntitlementFailed,
    }
}
