/*
 * Stands in for a provider that does no remote work: login yields one frame, fetching returns a
 * fresh PlayerData and saving reports success at once, and neither failure callback is ever
 * invoked.
 */
using System;
using System.Collections;
using Boardgame.PlayerData;
using PlayFab;

namespace Boardgame.CloudData
{
    public class DisabledCloudDataProvider : ICloudDataProvider
    {
        public void Tick()
        {
        }

        public IEnumerator Login(string userId, PlayerDataController playerDataController)
        {
            // A single yielded frame, so a caller waiting on this coroutine resumes on the next
            // frame.
            yield return null;
        }

        public void GetPlayerData(string userAccountID, Action<PlayerData.PlayerData> onSuccess, Action<GetDataError> onFail)
        {
            onSuccess.Invoke(new PlayerData.PlayerData());
        }

        public void SavePlayerData(PlayerData.PlayerData playerData, Action onSuccess, Action<SaveDataError> onFail)
        {
            onSuccess.Invoke();
        }
    }
}
