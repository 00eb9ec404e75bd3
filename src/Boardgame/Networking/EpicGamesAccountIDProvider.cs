/*
 * Reports the Epic Games user ID when MotherbrainEpicGamesManager has user info; otherwise calls
 * onError with a fixed message.
 */
using System;

namespace Boardgame.Networking
{
    public class EpicGamesAccountIDProvider : IAccountIDProvider
    {
        public void GetAccountID(Action<string> onSuccess, Action<string> onError)
        {
            if (MotherbrainEpicGamesManager.HasUserInfo)
            {
                onSuccess?.Invoke(MotherbrainEpicGamesManager.UserId);
                return;
            }

            onError("Failed to fetch Epic Store user id");
        }
    }
}
