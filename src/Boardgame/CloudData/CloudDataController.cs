/*
 * Keeps the player's progress in step with a cloud copy. SyncLocalDataWithCloud is a coroutine
 * that waits for version validation, logs in through the provider, fetches the cloud record and
 * passes it to MergeData. MergeData raises each local counter to the larger of the two values and
 * reports which side is behind, and that side is then saved. The isSynchronized flag, set only
 * after a fetch has been merged, gates SaveLocalDataToCloud, and the cloudData field holds a clone
 * of the last successful upload so unchanged data is not uploaded again. Update ticks the provider
 * every frame so its login work can advance.
 */
using System.Collections;
using System.Diagnostics;
using TMPro;
using UnityEngine;
using Prototyping;
using Boardgame.Ui;
using Boardgame.PlayerData;

namespace Boardgame.CloudData
{
    public class CloudDataController : StartupBehaviour
    {
        public NotificationPromptController notificationPrompt;
        
        /// <summary>
        /// Created in Init; Update and every sync or save call assume Init has already assigned it.
        /// </summary>
        private ICloudDataProvider cloudDataProvider;
        /// <summary>
        /// Milliseconds to wait for the cloud fetch to answer before giving up.
        /// </summary>
        private const long timeout = 8000;
        /// <summary>
        /// String id handed to the notification prompt rather than the text itself.
        /// </summary>
        private const string syncedDataPrompMsg = "Ui/mainMenu/account/cloudSaveInfo";

        /// <summary>
        /// Clone of the last player data uploaded successfully. It is null until the first upload
        /// succeeds, and while null ShouldUpdateCloudData answers true.
        /// </summary>
        private SynchronizedPlayerData cloudData;
        /// <summary>
        /// False until a cloud fetch has been merged. Each sync resets it, so saves requested while
        /// a fetch is in flight are refused.
        /// </summary>
        private bool isSynchronized = false;

        public override void Init()
        {
            cloudDataProvider = new PlayFabCloudDataProvider();
        }

        public override void InternalSetup()
        {
        }

        void Update()
        {
            // Advances the provider's pending work once per frame; the PlayFab provider's login
            // handler only moves forward when ticked.
            cloudDataProvider.Tick();
        }

        public IEnumerator SyncLocalDataWithCloud(string userId)
        {
            // Brain tests or a disabled debug switch end the coroutine before any login happens.
            if (MotherbrainGlobalVars.isRunningBrainTests || !DebugSettings.EnableCloudSyncing) yield break;
            
            // Login is deferred one frame at a time until the version check finishes.
            while (gameContext.versionValidator.IsValidating)
            {
                yield return null;
            }
            
            yield return cloudDataProvider.Login(userId, gameContext.playerDataController);

            // The PS5 check comes after login, so the backend login still runs there; only
            // fetching, merging and saving are skipped.
            if (MotherbrainGlobalVars.IsRunningOnPlayStation5)
            {
                Log("Cloud sync is not allowed on PS5");
                yield break;
            }
            
            // Cleared before fetching so SaveLocalDataToCloud refuses uploads until the merged
            // result exists.
            isSynchronized = false;
            Log("Sync local data with cloud");
            // MergeData writes the winning values into this object, and this object is what gets
            // saved locally and to the cloud.
            var playerLocalData = gameContext.playerDataController.PlayerData;

            // Locals captured by the callbacks below; the polling loop reads isSynchronizing to
            // learn that a callback has run.
            var isSynchronizing = true;
            bool isLocalDataSynced = false;
            
            void OnPlayerDataRetrieved(SynchronizedPlayerData playerCloudData)
            {
                // Cloud values are validated before they can be copied into local data.
                playerCloudData.Validate();

                MergeData(playerLocalData, playerCloudData, out isLocalDataSynced, out var isCloudDataSynced);
                
                // Set before SaveLocalDataToCloud is called below; otherwise that method would
                // refuse the upload as unsynchronized.
                isSynchronized = true;
                
                // Save locally when merged data is newer than local one.
                if (isLocalDataSynced == false)
                {
                    // Example: local experience 100 and cloud 150 leaves local at 150 with
                    // isLocalDataSynced false, so the merged data is written to storage.
                    gameContext.playerDataController.SavePlayerDataToStorage(
                        () => { Log("Player data saved successfully."); }, () => { LogError("Player data save failed."); });
                }
                else
                {
                    Log("Local data is already synchronized");
                }
                
                // Save in cloud when merged data is newer than cloud one.
                if (isCloudDataSynced == false)
                {
                    // Uploads the merged local object, which now holds the larger of each pair of
                    // counters.
                    SaveLocalDataToCloud(playerLocalData);
                }
                else
                {
                    Log("Cloud data is already synchronized");
                }

                isSynchronizing = false;
            }

            void OnGetDataFailed(GetDataError errorCode)
            {
                LogError($"Failed to load player data, reason: {errorCode}");
                isSynchronizing = false;
            }
            cloudDataProvider.GetPlayerData(gameContext.playerDataController.PlayerData.accountID, OnPlayerDataRetrieved, OnGetDataFailed);

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            
            // Polls once per frame until a callback clears the flag or 8000 ms pass.
            while (isSynchronizing && stopwatch.ElapsedMilliseconds < timeout)
            {
                yield return null;
            }

            stopwatch.Stop();
            Log($"Synchronized in: {stopwatch.ElapsedMilliseconds}[ms]");

            // Still true only when neither callback ran before the loop ended.
            if (isSynchronizing)
            {
                // The timeout suffix is added when the elapsed time has reached the limit.
                LogError("Unable to synchronize the player data." + (stopwatch.Elapsed.TotalMilliseconds < timeout ? "" : " Reason: timeout"));
                yield break;
            }

            Log("Player data synchronization complete.");

            // The prompt appears only when merging changed local data, the notification option is
            // on and no level is set to auto-start.
            if (!isLocalDataSynced && MotherbrainGlobalVars.showCloudSyncNotification && !MotherbrainGlobalVars.HasAutoStartLoadLevelIntent)
            {
                yield return ShowPromptAfterGameStartup();
            }
        }

        /// <summary>
        /// Uploads player data unless tests are running, the platform is PS5, no merge has happened
        /// yet, or the data matches the last upload.
        /// </summary>
        public void SaveLocalDataToCloud(PlayerData.PlayerData updatedPlayerData)
        {
            if (MotherbrainGlobalVars.isRunningBrainTests)
            {
                Log("Can't save local data to cloud - reason: running brain tests");
                return;
            }

            if (MotherbrainGlobalVars.IsRunningOnPlayStation5)
            {
                Log("Cloud sync is not allowed on PS5");
                return;
            }
            
            // Validation runs before the sync check, so the passed object is validated even when
            // the upload is then refused.
            updatedPlayerData.Validate();
            Log("Saving local data to cloud using: " + cloudDataProvider.GetType().Name);
            if (isSynchronized == false)
            {
                Log("Can't save local data to cloud - reason: game is unsynchronized");
                return;
            }

            if (ShouldUpdateCloudData(updatedPlayerData) == false)
            {
                Log("Player data already synchronized with cloud provider");
                return;
            }
           
            void OnDataSaveFailed(SaveDataError errorCode)
            {
                LogError($"Failed to save data using: {cloudDataProvider.GetType().Name}, error code {errorCode}");
            }

            void OnDataSaveSuccess()
            {
                Log("Successfully saved player data to the cloud using: " + cloudDataProvider.GetType().Name);
                // The clone becomes the baseline that ShouldUpdateCloudData compares against on
                // the next save.
                cloudData = updatedPlayerData.Clone();
            }

            cloudDataProvider.SavePlayerData(updatedPlayerData, OnDataSaveSuccess, OnDataSaveFailed);
        }

        private bool ShouldUpdateCloudData(PlayerData.PlayerData updatedPlayerData)
        {
            // Example: the last upload had experience 200, playtime 30 and name "Ann". An update
            // with 200, 30 and "ann" returns false because names compare case-insensitively, while
            // playtime 31 returns true.
            return cloudData == null
                || cloudData.experience != updatedPlayerData.experience
                || cloudData.totalPlaytimeMinutes != updatedPlayerData.totalPlaytimeMinutes
                || !cloudData.cloudUserName.Equals((updatedPlayerData.cloudUserName), System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Both flags start true and each field can only turn one of them false; for each counter
        /// the larger value wins and equal values change nothing.
        /// </summary>
        public void MergeData(PlayerData.PlayerData localData, SynchronizedPlayerData cloudData, out bool isLocalDataSynced, out bool isCloudDataSynced)
        {
            // by default we assume synchronization
            isLocalDataSynced = true;
            isCloudDataSynced = true;
            
            // overwrite experience or total playtime
            if (localData.experience < cloudData.experience)
            {
                localData.experience = cloudData.experience;
                // Validate data in case values exceeds the game limit (probabaly unnecessary)
                localData.Validate(); 
                isLocalDataSynced = false;
            }
            else if (localData.experience > cloudData.experience)
            {
                isCloudDataSynced = false;
            }
            
            // Playtime follows the same rule, checked independently. Local experience 300 vs cloud
            // 200 together with local playtime 10 vs cloud 40 clears both flags.
            if (localData.totalPlaytimeMinutes < cloudData.totalPlaytimeMinutes)
            {
                localData.totalPlaytimeMinutes = cloudData.totalPlaytimeMinutes;
                isLocalDataSynced = false;
            }
            else if (localData.totalPlaytimeMinutes > cloudData.totalPlaytimeMinutes)
            {
                isCloudDataSynced = false;
            }
            
            // name data syncing
            if (!string.IsNullOrEmpty(cloudData.cloudUserName))
            {
                if (!localData.cloudUserName.Equals(cloudData.cloudUserName, System.StringComparison.OrdinalIgnoreCase))
                {
                    localData.cloudUserName = cloudData.cloudUserName;
                    // prevent running rename flow when new name is different when last known name
                    // by design name can change when duplicated!
                }
            }
            
            // check whether cloudUserName is the same as user typed name
            if (string.IsNullOrEmpty(cloudData.cloudUserName)
                || !localData.accountName.Equals(cloudData.cloudUserName, System.StringComparison.OrdinalIgnoreCase))
            {
                isCloudDataSynced = false;
            }
        }

        /// <summary>
        /// On VR platforms shows the synced-data prompt and waits for confirmation, then fades the
        /// camera out if a level is set to auto-start.
        /// </summary>
        private IEnumerator ShowPromptAfterGameStartup()
        {
            var notificationPrompt = Instantiate(gameContext.commonRegistry.notificationPromptPrefab);

            var promptHidden = false;
            // Settings start from the prefab defaults; only the button layout and string id are
            // overridden.
            var settings = notificationPrompt.defaultSettings;
            settings.buttonsLayout = NotificationPromptController.ButtonsLayoutType.OneAtTheBottom;
            settings.stringID = syncedDataPrompMsg;

            if (!MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                notificationPrompt.Show(ref settings);
                // Confirming hides and destroys the prompt and ends the wait loop below.
                notificationPrompt.NotificationConfirmed += () =>
                {
                    notificationPrompt.HideAndDestroy();
                    promptHidden = true;
                };

                gameContext.cameraFadeController.FadeIn(0.4f);

                while (!promptHidden)
                {
                    yield return null;
                }
            }

            // Prevent showing cloud prompt in case user already has started another scene during loading (i.e. bug report notification)
            if (MotherbrainGlobalVars.HasAutoStartLoadLevel)
            {
                var fadedOut = false;
                // Waits for the fade-out callback, so the caller resumes only once the fade has
                // finished.
                gameContext.cameraFadeController.FadeOut(() =>
                {
                    fadedOut = true;
                });
                
                while (!fadedOut)
                {
                    yield return null;
                }
            }
        }

        private void Log(string msg)
        {
            // Prefixes messages with the runtime class name, e.g. "[CloudDataController] - Sync
            // local data with cloud".
            RG.Log($"[{GetType().Name}] - {msg}");
        }

        private void LogError(string msg)
        {
            RG.LogError($"[{GetType().Name}] - {msg}");
        }
   }
}
