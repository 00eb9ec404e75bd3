/*
 * A mutable struct that pairs a region name with a latency value stored as a long.
 */
namespace ExternalMatchmaking
{
    public struct Latency
    {
        public string region;
        public long latency;
    }
}
