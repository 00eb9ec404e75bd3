/*
 * Implements the cloud provider on top of PlayFab. Login is a coroutine that builds a custom-id
 * login handler and waits up to 8000 ms for the PlayFab client to report a session. It then
 * requests the account info and stores the PlayFab id, or a fixed fallback id on failure, in the
 * PlayerDataController. The handler is kept in a field so Tick, called every frame from outside,
 * can keep advancing it. Reading and saving player data are handed straight to a
 * PlayFabPlayerDataProvider.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boardgame.PlayerData;
using JetBrains.Annotations;
using PlayFab;
using PlayFab.ClientModels;
using EvbeDex;
using EvbeDex.PlayFab;
using Button = UnityEngine.UI.Button;

namespace Boardgame.CloudData
{
    public class PlayFabCloudDataProvider : ICloudDataProvider
    {
        IPlayerDataProvider playerDataProvider;

        private const long timeout = 8000;
        
        /// <summary>
        /// Null until Login runs; Tick tolerates that through the null-conditional call.
        /// </summary>
        private PlayFabLoginHandler playFabLoginHandler;

        /// <summary>
        /// Backend id recorded when the login or the account lookup fails.
        /// </summary>
        private const string playFabUnknownUserId = "UnknownPlayFabUser";

        public PlayFabCloudDataProvider()
        {
            playerDataProvider = new PlayFabPlayerDataProvider();
        }

        public void Tick()
        {
            playFabLoginHandler?.Tick();
        }

        public IEnumerator Login(string userId, PlayerDataController playerDataController)
        {
            var playFabLoginData = new PlayFabLoginData(PlayFabReferenceData.GetDefaultEnvironment());
            
            var platformLoginData = new PlatformLoginData()
            {
                loginProvider = LoginProvider.CustomId,
                platformUserId = userId
            };
            // The state is set directly so the handler treats the platform user info as already
            // available.
            platformLoginData.state = PlatformLoginState.GotUserInfo;

            var loginFacade = new PlayFabLoginFacade(playFabLoginData, 10.0f, platformLoginData);

            var realTime = new RealTimeProvider();

            var demeoProjectVersion = "demeo";

            playFabLoginHandler = new PlayFabLoginHandler(playFabLoginData, platformLoginData, loginFacade, realTime,
                new MockPlayFabTitleIdComponent(), new GameVersionProvider(), demeoProjectVersion);

            // One Tick right after Initialize starts the login; later ticks arrive through Tick.
            playFabLoginHandler.Initialize();
            playFabLoginHandler.Tick();

            

            var loginWatch = new System.Diagnostics.Stopwatch();
            loginWatch.Start();
            
            // Polls once per frame; the check after the loop, not the loop condition, decides
            // success.
            while (!PlayFabClientAPI.IsClientLoggedIn() && loginWatch.Elapsed.TotalMilliseconds < timeout)
            {
                yield return null;
            }

            loginWatch.Stop();
            if (!PlayFabClientAPI.IsClientLoggedIn())
            {
                LogError("Failed to authenticate with Playfab, reason: timeout");
                // A fallback id is still stored so a backend id is set even after a timeout.
                playerDataController.SetPlayerBackendId(playFabUnknownUserId);
                yield break;
            }

            Log("PlayFab login time: " + loginWatch.Elapsed.TotalMilliseconds +
                "[ms]");

            // ------------ playfab username stuff ---------------
            var getAccountInfoRequest = new GetAccountInfoRequest();

            // Empty means no reply yet; the failure callback writes the fallback id so the wait
            // ends.
            var playFabUserId = string.Empty;
            PlayFabClientAPI.GetAccountInfo(getAccountInfoRequest,
                (result) =>
                {
                    playFabUserId = result?.AccountInfo?.PlayFabId;
                },
                (error) =>
                {
                    playFabUserId = playFabUnknownUserId;
                    Log("Failed to get PlayFab user id");
                });

            loginWatch.Restart();
            // If no reply arrives within 4000 ms, or the reply carries no PlayFab id, the wait
            // runs out and that empty or null id is passed on.
            while (string.IsNullOrEmpty(playFabUserId) && loginWatch.Elapsed.TotalMilliseconds < 4000)
            {
                yield return null;
            }

            loginWatch.Stop();
            
            playerDataController.SetPlayerBackendId(playFabUserId);
            Log($"Got PlayFabUserId: {playFabUserId} in {loginWatch.Elapsed.TotalMilliseconds}ms");
        }

        public void GetPlayerData(string userAccountID, Action<PlayerData.PlayerData> onSuccess, Action<GetDataError> onFail)
        {
            // Both data calls defer to PlayFabPlayerDataProvider, which runs its own login check.
            playerDataProvider.GetPlayerData(userAccountID, onSuccess, onFail);
        }

        public void SavePlayerData(PlayerData.PlayerData playerData, Action onSuccess, Action<SaveDataError> onFail)
        {
            playerDataProvider.SavePlayerData(playerData, onSuccess, onFail);
        }

        private void Log(string msg)
        {
            Prototyping.RG.Log($"[{GetType().Name}] - {msg}");
        }
        
        private void LogError(string msg)
        {
            Prototyping.RG.LogError($"[{GetType().Name}] - {msg}");
        }

        /// <summary>
        /// This class allows us to not break the demeo github rule of not including playfab code that
        /// doesn't serve any demeo-specific purpose, while still getting the extra/specific info needed
        /// by playfab for logging in. We don't need the code hook version of the login that we don't
        /// use in demeo, so we're overriding only what we need. Since this doesn't need project references,
        /// we can fandangle this class much more freely.
        /// </summary>
        public class GameVersionProvider : IGameVersionProvider
        {
            /// <summary>
            /// Reports the major and minor version string to the login handler.
            /// </summary>
            public string GetGameVersionString() { return VersionInformationExt.MajorMinorVersion; }
        }
    }
}
