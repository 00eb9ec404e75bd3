/*
 * Returns the local Steam user's ID as a decimal string through onSuccess when
 * MotherbrainSteamManager is initialized. Otherwise it calls onError at once.
 */
using System;
using Steamworks;

namespace Boardgame.Networking
{
    public class SteamAccountIDProvider : IAccountIDProvider
    {
        public void GetAccountID(Action<string> onSuccess, Action<string> onError)
        {
            if (MotherbrainSteamManager.Initialized)
            {
                onSuccess(SteamUser.GetSteamID().ToString());
            }
            else
            {
                onError("Could not retrieve steam account ID. MotherbrainSteamManager not initialized");
            }
        }
    }
}
