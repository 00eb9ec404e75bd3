/*
 * Reads the Steam persona name, builds a new string character by character that drops surrogate
 * and unassigned characters, and passes it to onSuccess. Without an initialized
 * MotherbrainSteamManager, it calls onError instead.
 */
using System;
using System.Globalization;
using Steamworks;

namespace Boardgame.Networking
{
    public class SteamAccountNameProvider : IAccountNameProvider
    {
        public void GetAccountName(Action<string> onSuccess, Action<string> onError)
        {
            if (MotherbrainSteamManager.Initialized)
            {
                var steamName = SteamFriends.GetPersonaName();
                string accountName = "";

                for (int i = 0; i < steamName.Length; i++)
                {
                    var c = steamName[i];
                    // Both halves of a surrogate pair are dropped, so "Bob😀" becomes "Bob". Code
                    // points with no assigned category are removed as well.
                    switch(char.GetUnicodeCategory(c))
                    {
                        case UnicodeCategory.Surrogate:
                            continue;
                        case UnicodeCategory.OtherNotAssigned:
                            continue;
                    }

                    if (!Char.IsHighSurrogate(c))
                    {
                        // Builds the result by repeated string concatenation, which is fine for
                        // names of persona length.
                        accountName += c.ToString();
                    }
                }

                onSuccess(accountName);
            }
            else
            {
                onError("Could not retrieve steam account name. MotherbrainSteamManager not initialized");
            }
        }
    }
}
