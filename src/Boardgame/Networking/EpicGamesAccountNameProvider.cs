/*
 * Reports the Epic Games user name when MotherbrainEpicGamesManager has user info; otherwise calls
 * onError with a fixed message. The config is stored at construction.
 */
using System;

namespace Boardgame.Networking
{
    public class EpicGamesAccountNameProvider : IAccountNameProvider
    {
        private readonly AlmeTo.IConfig config;

        public void GetAccountName(Action<string> onSuccess, Action<string> onError)
        {
            if (MotherbrainEpicGamesManager.HasUserInfo)
            {
                onSuccess?.Invoke(MotherbrainEpicGamesManager.UserName);
                return;
            }

            onError("Failed to fetch Epic Store user id");
        }

        public EpicGamesAccountNameProvider(AlmeTo.IConfig config)
        {
            this.config = config;
        }
    }
}
