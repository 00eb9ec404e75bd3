/*
 * Static factory that returns a new Steam-backed account ID provider or account name provider on
 * every call.
 */
using Prototyping;

namespace Boardgame.Networking
{
    public static class AccountProviderFactory
    {
        public static IAccountIDProvider CreateAccountIdProvider()
        {
            return new SteamAccountIDProvider();
        }

        public static IAccountNameProvider CreateAccountNameProvider(AlmeTo.IConfig config)
        {
            return new SteamAccountNameProvider();
        }
    }
}
