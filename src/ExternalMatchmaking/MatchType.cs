/*
 * Two match kinds: PVPCasual (0, the default) and PVPRanked.
 */
namespace ExternalMatchmaking
{
    public enum MatchType
    { 
        PVPCasual,
        PVPRanked
    }
}
