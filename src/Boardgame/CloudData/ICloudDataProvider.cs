/*
 * Cloud storage for player data: an IEnumerator Login, callback-based load and save with typed
 * errors, and a Tick method.
 */
using System;
using System.Collections;
using Boardgame.PlayerData;


namespace Boardgame.CloudData
{
    public interface ICloudDataProvider
    {
        void Tick();
        IEnumerator Login(string userId, PlayerDataController playerDataController);
        void GetPlayerData(string userAccountID, Action<PlayerData.PlayerData> onSuccess, Action<GetDataError> onFail);
        void SavePlayerData(PlayerData.PlayerData playerData, Action onSuccess, Action<SaveDataError> onFail);
    }
}
