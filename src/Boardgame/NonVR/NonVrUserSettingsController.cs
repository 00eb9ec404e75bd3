/*
 * Owns the current non-VR settings and builds them from defaults and detected hardware. It loads
 * and saves them through a provider keyed by a lazily fetched account ID, and raises
 * SettingChanged, SettingsLoaded and AudioInputSorcesChanged. Construction fills the
 * screen-resolution and microphone state lists, then copies the defaults into Current.
 * LoadFromStorage replaces Current with loaded data after reconciling it against the defaults.
 * Each SetState or SwitchSettingState call writes the whole of Current back to storage. After
 * InjectContext, an audio device change rebuilds the microphone list and can re-select the device.
 */
using Boardgame.Networking;
using Boardgame.UserAdjustableSettings;
using Fidelity.UnityMisc;
using Photon.Voice.Unity;
using Prototyping;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity.Profiling;
using Boardgame.NonVR.Ui.Settings;
using UnityEngine;
using static UnityEngine.Object;
#pragma warning disable CS0108 // Member hides inherited member; missing new keyword

namespace Boardgame.NonVR
{
    public class NonVrUserSettingsController : INonVrUserSettingsController
    {
        public Action<NonVrSetting> SettingChanged; // States that one of the non-VR setting changed, independent on the type
        public Action<NonVrUserSettings> SettingsLoaded;
        public Action AudioInputSorcesChanged;

        public bool AreSettingsLoaded { get; private set; }
        public NonVrUserSettings Current { get; private set; }

        public AudioInputDevicesData microphonesData;

        private readonly NonVrUserDefaultSettings defaultSettings;
        private readonly INonVrUserSettingsProvider userSettingsProvider;
        private readonly IAccountIDProvider accountIDProvider;
        private const NonVrSettingType audioInputSourceSetting = NonVrSettingType.AudioInputSource;

        private readonly bool logSpam;

        private GameContext gameContext = null;
        private string userAccountID = string.Empty;

        /// <summary>
        /// Set while AudioConfigChangedCor is waiting and updating, so further device-change events
        /// in that window are ignored.
        /// </summary>
        private bool isAudioConfigChanging = false;

        public NonVrUserSettingsController(
            NonVrUserDefaultSettings defaultSettings,
            INonVrUserSettingsProvider userSettingsProvider,
            IAccountIDProvider accountIdProvider)
        {
            AreSettingsLoaded = false;

            this.defaultSettings = defaultSettings;
            this.userSettingsProvider = userSettingsProvider;

            this.accountIDProvider = accountIdProvider;
            microphonesData = new AudioInputDevicesData();

            this.defaultSettings.Validate();
            // Runs before the settings are built because it fills the resolution and microphone
            // state lists and can move their default states through ChangeDefaultState.
            // UpdateAudioInputSources gets false here, which skips its Current-dependent branch
            // while Current is still null.
            LoadHardwareDependendentSettings();
            // The validation inside AssignNewSettings does nothing here, because AreSettingsLoaded
            // is still false.
            AssignNewSettings(new NonVrUserSettings());
            ResetAllSettingsToDefault();
            // The only place AreSettingsLoaded becomes true is this handler, which runs when
            // SettingsLoaded fires.
            this.SettingsLoaded += OnSettingsLoaded;
        }
        public void InjectContext(GameContext gameContext)
        {
            this.gameContext = gameContext;
            // The device-change handler is subscribed only here, after gameContext is set, because
            // AudioConfigChangedCor reaches gameContext.voiceSettings.
            AudioSettings.OnAudioConfigurationChanged += OnAudioConfigChanged;
        }
        private void AssignNewSettings(NonVrUserSettings newSettings)
        {
            Current = newSettings;
            // Resets audio input and resolution states that point past their state lists, which
            // can happen when the detected hardware differs from when the settings were saved.
            ValidateSetting(audioInputSourceSetting);
            ValidateSetting(NonVrSettingType.ScreenResolution);
        }
        private void LoadHardwareDependendentSettings()
        {
            //Possible resolutions

            UpdateCustomSettingStates(NonVrSettingType.ScreenResolution, LoadScreenResolutionValuesToDefaults());

            //Microphone states
            UpdateAudioInputSources(false);
        }
        private List<CustomSettingStateData> LoadScreenResolutionValuesToDefaults()
        {
            List<ScreenResolutionStateData> states = new List<ScreenResolutionStateData>();
            // Walks the list backwards, so the last listed resolution becomes state 0. Repeated
            // sizes and widths under 1000 are skipped. Example: [1280x720, 1920x1080, 1920x1080]
            // gives state 0 = 1920x1080 and state 1 = 1280x720.
            for (int i = Screen.resolutions.Length - 1; i >= 0; i--)
            {
                int width = Screen.resolutions[i].width;
                int height = Screen.resolutions[i].height;
                bool resolutionAlreadyExists = false;
                for (int k = 0; k < states.Count; k++)
                {
                    if (states[k].width == width && states[k].height == height)
                    {
                        resolutionAlreadyExists = true;
                        break;
                    }
                }
                if (width < 1000 || resolutionAlreadyExists)
                {
                    continue;
                }

                if (Screen.currentResolution.width == width)
                {
                    if (Screen.currentResolution.height == height)
                    {
                        // states.Count is the index this entry is about to take, so the current
                        // screen size becomes the default state.
                        this.defaultSettings.ChangeDefaultState(states.Count, NonVrSettingType.ScreenResolution);
                    }
                }

                ScreenResolutionStateData newstate = new ScreenResolutionStateData();
                newstate.name = $"{width} x {height}";
                newstate.width = width;
                newstate.height = height;

                states.Add(newstate);
            }

            // Copied into a list of the base type that UpdateCustomSettingStates accepts.
            List<CustomSettingStateData> customStates = new List<CustomSettingStateData>();
            for (int i = 0; i < states.Count; i++)
                customStates.Add(states[i]);

            return customStates;
        }
        public void UpdateCustomSettingStates(NonVrSettingType settingType, List<CustomSettingStateData> states)
        {
            // Only the first definition of the given type is updated. Its state data and display
            // names are replaced together, so their indices match.
            for (int i = 0; i < this.defaultSettings.definitions.Length; i++)
            {
                if (this.defaultSettings.definitions[i].type == settingType)
                {
                    NonVrSettingDefinition definition = this.defaultSettings.definitions[i];
                    var stateNames = new List<string>();
                    for (int k = 0; k < states.Count; k++)
                        stateNames.Add(states[k].name);
                    definition.customStatesData = states.ToArray();
                    definition.statesNames = stateNames.ToArray();
                    // Assigned back so the changed definition is stored in the array.
                    this.defaultSettings.definitions[i] = definition;
                    break;
                }
            }
        }
        private void ValidateSetting(NonVrSettingType settingType)
        {
            // Does nothing until SettingsLoaded has set AreSettingsLoaded, or when Current has no
            // entry of this type.
            if (Current == null || !AreSettingsLoaded || !Current.HasSetting(settingType))
                return;


            LogSpam($"ValidateSetting: {settingType}");
            // A state at or above the state count is replaced with the default; for example, state
            // 3 when only 3 microphones remain (valid states 0 to 2). SetState also saves.
            if (Current.GetSetting(settingType).state >= defaultSettings.GetStatesCount(settingType))
            {
                LogSpam($"ValidateSetting: {settingType} has been restored to default");
                SetState(settingType, defaultSettings.GetDefaultState(settingType));
            }
        }
        private void OnSettingsLoaded(NonVrUserSettings loadedSettings)
        {
            this.AreSettingsLoaded = true;
        }
        private void ResetAllSettingsToDefault()
        {
            // NonVrSetting is a struct, so the entries are copied and later edits to Current leave
            // defaultSettings.defaults unchanged.
            Current.settings = new List<NonVrSetting>(defaultSettings.defaults);
            for (int i = 0; i < Current.settings.Count; i++)
            {
                // Entries with platform overrides take their state from GetDefaultState rather
                // than from the stored default entry.
                if (Current.settings[i].HasOverride)
                {
                    NonVrSetting setting = Current.settings[i];
                    setting.state = defaultSettings.GetDefaultState(setting.type);
                    Current.settings[i] = setting;
                }
            }
        }
        public void ResetSetting(NonVrSettingType settingType, out int defaultState)
        {
            // The setting is stored and saved only when the state actually changes; defaultState
            // is returned either way.
            int currentState = GetState(settingType);
            defaultState = defaultSettings.GetDefaultState(settingType);
            if (currentState != defaultState)
            {
                this.SetState(settingType, defaultState);
            }
        }
        private void VerifyAndUpdateSettingsStructure(NonVrUserSettings newNonVrUserSettings)
        {
            bool settingsAreTheSame = true;
            // The loaded list counts as matching only when it has the same length and, at every
            // index, the same type and action as the defaults. Any difference leads to the rebuild
            // below.
            if (this.defaultSettings.defaults.Count != newNonVrUserSettings.settings.Count)
            {
                settingsAreTheSame = false;
            }
            else
            {
                for (int i = 0; i < this.defaultSettings.defaults.Count; i++)
                {
                    if (newNonVrUserSettings.HasSetting(this.defaultSettings.defaults[i].type) == false ||
                        (this.defaultSettings.defaults[i].type != newNonVrUserSettings.settings[i].type ||
                         this.defaultSettings.defaults[i].action != newNonVrUserSettings.settings[i].action))
                    {
                        settingsAreTheSame = false;
                        break;
                    }
                }
            }

            // Types that appear in no settingsDisplayOrder group have their loaded state forced
            // back to the default, whether or not the structure matches.
            var displayedSettings = new HashSet<NonVrSettingType>();
            foreach (var order in defaultSettings.settingsDisplayOrder)
            {
                foreach (var setting in order.settings)
                {
                    displayedSettings.Add(setting);
                }
            }

            for (int i = 0; i < newNonVrUserSettings.settings.Count; i++)
            {
                if (displayedSettings.Contains(newNonVrUserSettings.settings[i].type) == false)
                {
                    var defaultState = this.defaultSettings.GetDefaultState(newNonVrUserSettings.settings[i].type);
                    if (defaultState != newNonVrUserSettings.settings[i].state)
                    {
                        var setting = newNonVrUserSettings.settings[i];
                        setting.state = defaultState;
                        newNonVrUserSettings.settings[i] = setting;

                        this.Log($"Setting <color=green>{newNonVrUserSettings.settings[i].type}</color> reverted to default");
                    }
                }
            }

            if (settingsAreTheSame)
            {
                AssignNewSettings(newNonVrUserSettings);
            }
            else
            {
                // Rebuilds the list in defaults order. A loaded entry is kept only when its type
                // exists and its action still equals the default's action; otherwise the default
                // entry is used. Loaded types that are absent from the defaults are dropped.
                var newSettings = new List<NonVrSetting>();
                for (int i = 0; i < this.defaultSettings.defaults.Count; i++)
                {
                    if (newNonVrUserSettings.HasSetting(this.defaultSettings.defaults[i].type, out NonVrSetting newValue) &&
                        newValue.action == this.defaultSettings.defaults[i].action)
                    {
                        newSettings.Add(newValue);
                    }
                    else
                    {
                        newSettings.Add(this.defaultSettings.defaults[i]);
                    }
                }

                newNonVrUserSettings.settings = newSettings;
                AssignNewSettings(newNonVrUserSettings);
                this.LogSpam("Default settings file was updated so it will be saved also to user settings");
                // The repaired list is written back so that the next load can take the matching
                // path.
                this.SaveUserSettingsToStorage(() =>
                {
                    this.Log("Updated settings were saved with SUCCESS");
                }, () =>
                {
                    this.LogError("Updated settings FAILED to save");
                });
            }
        }
        /// <summary>
        /// Every path (success, load failure or account ID failure) calls onLoadFinished and then
        /// SettingsLoaded. On failure, Current keeps the defaults set during construction.
        /// AreSettingsLoaded only turns true in the SettingsLoaded handler, so it is still false
        /// while VerifyAndUpdateSettingsStructure and onLoadFinished run.
        /// </summary>
        public void LoadFromStorage(Action onLoadFinished)
        {
            FetchAccountIDFromProvider(() =>
            {
                void onLoad(NonVrUserSettings userSettings)
                {
                    // New settings received from storage.
                    Log("User settings loaded successfully.");
                    VerifyAndUpdateSettingsStructure(userSettings);
                    onLoadFinished?.Invoke();
                    SettingsLoaded?.Invoke(userSettings);
                }

                void onFail(LoadUserSettingsError errorCode)
                {
                    if (errorCode == LoadUserSettingsError.NoPreviousUserSettingsExist)
                    {
                        Log("No previous user settings found. Default ones will be used");
                    }
                    else
                    {
                        LogError($"Failed to load user settings. Default ones will be used");
                    }

                    onLoadFinished?.Invoke();
                    SettingsLoaded?.Invoke(Current);
                }

                // The account ID fetched above selects the stored settings.
                userSettingsProvider.LoadNonVrUserSettings(userAccountID, onLoad, onFail);
            }, () =>
            {
                LogError($"Failed to load user settings. Default ones will be used");
                onLoadFinished?.Invoke();
                SettingsLoaded?.Invoke(Current);
            });
        }
        /// <summary>
        /// Saves the whole of Current, not only the changed entries. A failure to get the account
        /// ID is reported as a save failure.
        /// </summary>
        public void SaveUserSettingsToStorage(Action onSaveSuccess, Action onSaveFail)
        {
            FetchAccountIDFromProvider(() =>
            {
                void onSave()
                {
                    onSaveSuccess?.Invoke();
                }

                void onFail(SaveUserSettingsError errorCode)
                {
                    onSaveFail?.Invoke();
                }

                userSettingsProvider.SaveNonVrUserSettings(userAccountID, Current, onSave, onFail);
            }, () => onSaveFail?.Invoke());
        }
        /// <summary>
        /// The ID is fetched once and then cached. A failed fetch runs onFetchFailed instead of
        /// the pending action.
        /// </summary>
        private void FetchAccountIDFromProvider(Action onFinishedFetching, Action onFetchFailed)
        {
            if (string.IsNullOrEmpty(userAccountID))
            {
                LogSpam("AccountID not set, will fetch from provider.");
                accountIDProvider.GetAccountID(
                    id => {
                        LogSpam("AccountID fetched from provider successfully.");
                        userAccountID = id;
                        onFinishedFetching?.Invoke();
                    },
                    error => {
                        LogError("Unable to fetch account ID for user.");
                        onFetchFailed?.Invoke();
                    });
            }
            else
            {
                LogSpam("AccountID already set, no need to fetch it from provider.");
                onFinishedFetching?.Invoke();
            }
        }
        /// <summary>
        /// Cycles the state through the definition's state count and wraps at both ends: with 3
        /// states, increasing from 2 gives 0 and decreasing from 0 gives 2. It saves even when no
        /// entry of the type exists.
        /// </summary>
        public void SwitchSettingState(NonVrSettingType settingType, bool increase)
        {
            for (int i = 0; i < this.Current.settings.Count; i++)
            {
                if (this.Current.settings[i].type == settingType)
                {
                    var definition = Current.settings[i];
                    if (increase)
                    {
                        if (definition.state >= defaultSettings.GetStatesCount(settingType) - 1)
                        {
                            definition.state = 0;
                        }
                        else
                        {
                            definition.state++;
                        }
                    }
                    else
                    {
                        if (definition.state <= 0)
                        {
                            definition.state = defaultSettings.GetStatesCount(settingType) - 1;
                        }
                        else
                        {
                            definition.state--;
                        }
                    }

                    this.Current.settings[i] = definition;
                    // Listeners receive the updated struct copy, not a reference into the list.
                    this.SettingChanged?.Invoke(definition);
                    break;
                }
            }

            this.SaveUserSettingsToStorage(
                () => { this.Log("Game non VR settings saved successfully"); },
                () => { this.Log("Failed to save the non VR settings"); });
        }
        public void SetState(NonVrSettingType settingType, int newState)
        {
            for (int i = 0; i < this.Current.settings.Count; i++)
            {
                if (this.Current.settings[i].type == settingType)
                {
                    var definition = this.Current.settings[i];
                    NonVrSettingDefinition nonVrSettingDefinition = this.defaultSettings.GetSettingDefinition(settingType);
                    // Slider states are stored unchecked. For other button types, a state past the
                    // last name becomes 0; for example, 5 with 3 names stores 0.
                    if(nonVrSettingDefinition.buttonType != UserSettingButtonType.Slider)
                    {
                        var numberOfSettingStates = nonVrSettingDefinition.statesNames.Length;
                        if (newState >= numberOfSettingStates)
                        {
                            this.LogError($"State {newState} doesn't exist for {settingType}.");
                            newState = 0;
                        }
                    }
                   

                    definition.state = newState;
                    this.Current.settings[i] = definition;
                    this.SettingChanged?.Invoke(definition);
                    break;
                }
            }

            this.SaveUserSettingsToStorage(
                () => { this.Log("Game non VR settings saved successfully"); },
                () => { this.Log("Failed to save the non VR settings"); });
        }
        /// <summary>
        /// Returns -1 instead of throwing when the type is missing, unlike Current.GetState.
        /// </summary>
        public int GetState(NonVrSettingType type)
        {
            for (int i = 0; i < this.Current.settings.Count; i++)
            {
                if (this.Current.settings[i].type == type)
                {
                    return this.Current.settings[i].state;
                }
            }

            return -1;
        }
        public InputActionType GetAction(NonVrSettingType type)
        {
            for (int i = 0; i < this.Current.settings.Count; i++)
            {
                if (this.Current.settings[i].type == type)
                {
                    return this.Current.settings[i].action;
                }
            }

            return InputActionType.Undefined;
        }
        public string GetStateName(NonVrSettingType type)
        {
            // Current.GetState throws for a missing type, unlike this class's own GetState.
            int state = Current.GetState(type);
            return defaultSettings.GetStateName(type, state);
        }
        private void OnAudioConfigChanged(bool deviceWasChanged)
        {
            // Only an actual device change starts a refresh, and only when no refresh is already
            // running.
            if (isAudioConfigChanging == false && deviceWasChanged)
            {
                AudioConfigChangedCor();
            }
        }
        /// <summary>
        /// Being async void, it returns to OnAudioConfigChanged at the first await, and exceptions
        /// raised after that are not passed back to the caller.
        /// </summary>
        private async void AudioConfigChangedCor()
        {
            isAudioConfigChanging = true;
            Log("Audio configuration updated");
            await Task.Delay(300);
            microphonesData.lastUsedDevice = string.Empty;
            UpdateAudioInputSources(true);
            // The player's voice recorder is switched only in these in-game states.
            if(GameHub.GameState == GameStates.PlayingState || 
                GameHub.GameState == GameStates.ShoppingState || 
                GameHub.GameState == GameStates.PostGameState)
            {
                gameContext.voiceSettings.UpdateUserMicrophoneDevice(PlayerHub.MyPlayerSlot);
            }
            AudioInputSorcesChanged?.Invoke();
            // Cleared only after listeners have run, so events that arrive during the whole
            // refresh are ignored.
            isAudioConfigChanging = false;
        }
        private List<CustomSettingStateData> LoadAudioInputSources()
        {
            bool tempRecorderCreated = false;
            Recorder tempRecorder = null;
            // Reuses the local player's recorder when the context provides one. Otherwise it
            // creates a temporary, non-starting recorder just to list the devices and destroys it
            // at the end.
            if (gameContext?.voiceSettings != null && gameContext.voiceSettings.GetMyRecorder(out var recorder))
            {
                tempRecorder = recorder;
            }
            else
            {
                tempRecorder = new GameObject("Temp Photon Recorder for loading settings").AddComponent<Recorder>();
                tempRecorder.AutoStart = false;
                tempRecorder.MicrophoneType = microphonesData.GetMicType();
                tempRecorderCreated = true;
            }
            tempRecorder.MicrophonesEnumerator.Refresh(); //Refreshing the list of devices first
            
            List<CustomSettingStateData> states = new List<CustomSettingStateData>();
            List<string> allPluginDevicesNames = new List<string>();
            foreach (var deviceInfo in tempRecorder.MicrophonesEnumerator.Devices)
            {
                allPluginDevicesNames.Add(deviceInfo.Name);
                string state = deviceInfo.Name;
                // Long names are cut to 32 characters plus "...", 35 in total; a 40-character name
                // keeps its first 32. The full names stay in allPluginDevicesNames.
                if (state.Length > 35)
                {
                    state = state.Substring(0, 32);
                    state += "...";
                }
                states.Add(new CustomSettingStateData(state));
            }

            // An empty device list still yields one placeholder state, so the setting never has
            // zero states.
            if (states.Count == 0)
            {
                RG.LogError("This device don't have any plugged or enabled microphone");
                states.Add(new CustomSettingStateData("Missing audio input"));
            }
            else if (allPluginDevicesNames.Count > 0 && Microphone.devices.Length > 0)
            {
                // When Unity's first microphone is not the plugin's first device, the first plugin
                // device whose name contains Unity's name becomes the default audio input state.
                string unityDevice = Microphone.devices[0];
                //On MacOS there can be a unityDevice.Length <= 15 => checking if first device is default with .Contains instead of ==
                if (!allPluginDevicesNames[0].Contains(unityDevice, StringComparison.OrdinalIgnoreCase))
                {
                    for (int i = 0; i < allPluginDevicesNames.Count; i++)
                    {
                        if (allPluginDevicesNames[i].Contains(unityDevice))
                        {
                            defaultSettings.ChangeDefaultState(i, NonVrSettingType.AudioInputSource);
                            break;
                        }
                    }
                }
            }

            microphonesData.UpdatePluginVoiceSources(allPluginDevicesNames);
            microphonesData.UpdateUnityVoiceSources(Microphone.devices);
            if (tempRecorderCreated)
                Destroy(tempRecorder.gameObject);
            return states;
        }
        public void UpdateAudioInputSources(bool devicesListWasUpdated = false)
        {
            // The state list is rebuilt on every call; the device reconciliation below runs only
            // when the caller reports a changed device list.
            UpdateCustomSettingStates(NonVrSettingType.AudioInputSource, LoadAudioInputSources());

            if (devicesListWasUpdated)
            {
                // A microphone that is no longer present falls back to the system default before
                // the stored state is compared.
                if (!microphonesData.CheckIfCurrentMicrophoneExists())
                {
                    microphonesData.ResetToSystemDefault();
                }

                int audioInputValue = Current.GetState(NonVrSettingType.AudioInputSource); //audioInputValue states microphone ID in our game
                var micName = microphonesData.GetMicrophoneName(audioInputValue);
                // When the stored state's microphone name is empty or differs from the current
                // device, the state is moved to the plugin's device id. If
                // AssignCurrentMicrophoneName returns false, the id it outputs is used instead.
                // SetState then saves.
                if (micName.Equals(string.Empty) || !micName.Equals(microphonesData.CurrnetDeviceName))
                {
                    int devId = microphonesData.GetPluginDeviceId();
                    Log($"Updating current microphone, id: {devId} name: {microphonesData.GetMicrophoneName(devId)}");
                    if (microphonesData.AssignCurrentMicrophoneName(devId, out int newDeviceId) == false)
                    {
                        devId = newDeviceId;
                    }
                    SetState(audioInputSourceSetting, devId);
                }
            }
            // Runs on every call and resets a stored state that points past the end of a shorter
            // device list.
            ValidateSetting(audioInputSourceSetting);
        }

        #region Logging overrides
        private void LogSpam(string text)
        {
        }

        private void Log(string text)
        {
        }

        private void LogWarning(string text)
        {
            RG.LogWarn("[" + this.GetType().Name + "] - " + text);
        }

        private void LogError(string text)
        {
            RG.LogError("[" + this.GetType().Name + "] - " + text);
        }
        #endregion
    }
}
