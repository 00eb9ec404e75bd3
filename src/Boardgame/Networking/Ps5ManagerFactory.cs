/*
 * Returns the shared IPs5Manager held in a static field. While that field is null, the call throws
 * NotImplementedException instead of creating one.
 */
namespace Boardgame.Networking
{
    public static class Ps5ManagerFactory
    {
        private static IPs5Manager ps5Manager;

        public static IPs5Manager GetOrCreatePs5Manager()
        {
            if (ps5Manager == null)
            {
                throw new System.NotImplementedException("This shouldn't be called on this platform");
            }
            return ps5Manager;
        }
    }
}
