/*
 * Runs Photon Voice for up to four player slots. Init loads the voice network prefab and
 * subscribes to user restriction changes, and JoinVoiceChat then spawns a networked recorder
 * prefab for a slot, set up per platform. Spawned transmitters are tracked with their slot so the
 * local recorder can be found for microphone changes, and the most recent spawn is the one used
 * for muting and interest group changes. Muting the local slot toggles the recorder's transmit
 * flag, while other slots are muted through MotherbrainAudio. A VoiceChat restriction forces every
 * mute request to true, and it is applied again when restrictions change or a slot's voice view
 * registers.
 */
using System.Collections.Generic;
using System.Linq;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Networking;
using Boardgame.NonVR;
using POpusCodec;
using POpusCodec.Enums;
using Photon.Pun;
using Photon.Voice;
using Prototyping;
using UnityEngine;
using Photon.Voice.Unity;
using Photon.Voice.PUN;
using UnityEngine.Audio;

public class VoiceSettings : StartupBehaviour, IComponentRegistry<VoiceRegistration>
{
    /// <summary>
    /// Indexed by player slot and filled by the registry methods; the speaking and recording
    /// queries read it.
    /// </summary>
    private readonly PhotonVoiceView[] playerVoiceViews = new PhotonVoiceView[4];
    private const string voicePrefabName = "PhotonVoicePrefab";
    private const string voiceNetworkPrefabName = "PhotonVoiceNetworkPrefab";
    
    public delegate void MuteStateChangedDelegate(int playerSlot, bool isMuted);
    bool isMuted;
    public event MuteStateChangedDelegate MuteStateChanged;
    bool isInTeamChat;
    private UnityEngine.GameObject voiceGameObject;
    /// <summary>
    /// Suffixes appended to the voice prefab name, indexed by slot: slot 2 spawns
    /// "PhotonVoicePrefab" + "Voice3".
    /// </summary>
    private static readonly string[] voiceAudioMixerGroups = new string[]
    {
        "Voice1",
        "Voice2",
        "Voice3",
        "Voice4"
    };

    /// <summary>
    /// Set only by Init; while false, SpawnVoicePrefabAndTransmit does nothing.
    /// </summary>
    bool initSuccess = false;
    Boardgame.Networking.UserRestrictionsController userRestrictions;
    /// <summary>
    /// Interest group of the shared room; team rooms use the Team value cast to a byte instead.
    /// </summary>
    const byte defaultAudioGroupID = 56;
    Object photonVoiceNetworkPrefabInstance = null;

    /// <summary>
    /// Maps each spawned voice object to the slot it was spawned for; the destroy methods remove
    /// entries as they destroy objects.
    /// </summary>
    private Dictionary<UnityEngine.GameObject, int> spawnedVoiceTransmitters = new Dictionary<UnityEngine.GameObject, int>();

    public void JoinVoiceChat(int slot)
    {
        // Brain tests and offline mode skip voice entirely; otherwise the local mute starts from
        // the current VoiceChat restriction.
        if (MotherbrainGlobalVars.isRunningBrainTests ||
            PhotonNetwork.OfflineMode)
        {
            return;
        }
        isMuted = userRestrictions.IsRestricted(UserRestrictionType.VoiceChat);
        SpawnVoicePrefabAndTransmit(slot);
    }

    private void SpawnVoicePrefabAndTransmit(int playerSlot)
    {
        if (initSuccess)
        {
            // The slot indexes voiceAudioMixerGroups, so a slot outside 0-3 throws here;
            // voiceGameObject keeps the latest spawn, which MutePlayer and ChangeAudioGroup treat
            // as the local recorder.
            voiceGameObject = PhotonNetwork.Instantiate(voicePrefabName + voiceAudioMixerGroups[playerSlot], UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity);
            spawnedVoiceTransmitters.Add(voiceGameObject, playerSlot);
            Recorder recorder = voiceGameObject.GetComponent<Recorder>();
            recorder.TransmitEnabled = !isMuted;

            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                // PS5 keeps Photon's voice detection with a threshold, while other non-VR
                // platforms turn it off and add a WebRTC DSP with noise suppression and VAD, no
                // echo cancellation or gain control, and 10 ms frames.
                if (MotherbrainGlobalVars.SelectedPlatform == MotherbrainPlatform.NonVrPlayStation5)
                {
                    recorder.VoiceDetection = true;
                    recorder.VoiceDetectionThreshold = 0.1f; //Reduce microphone sensitivity on PS5
                }
                else
                {
                    recorder.VoiceDetection = false;
                    recorder.Bitrate = 300000;
                    recorder.FrameDuration = OpusCodec.FrameDuration.Frame10ms;
                    var dspSetings = recorder.gameObject.AddComponent<WebRtcAudioDsp>();
                    dspSetings.AEC = false;
                    dspSetings.NoiseSuppression = true;
                    dspSetings.AGC = false;
                    dspSetings.VAD = true;
                    recorder.ReactOnSystemChanges = false;
                }

                if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
                {
                    // A push-to-talk value above zero starts the slot muted, though MutePlayer
                    // changes nothing if the state already matches or the slot can't be muted. The
                    // microphone is then applied with reset true, so it is set even when it
                    // matches the last used device.
                    bool pushToTalkEnabled = gameContext.nonVr.userSettings.GetState(NonVrSettingType.PushToTalk) > 0;
                    MutePlayer(playerSlot, pushToTalkEnabled);
                    UpdatePhotonMicInputDevice(recorder, true);
                }
            }
            else
            {
                // VR takes the first Unity microphone and lets the recorder react to system device
                // changes.
                recorder.ReactOnSystemChanges = true;

                if (Microphone.devices.Length > 0)
                {
                    var device = Microphone.devices[0];
                    recorder.UnityMicrophoneDevice = device;
                }
                else
                {
                    RG.LogWarn("No microphone device found.");
                }
            }

            // The voice client reconnects after every spawn, on every platform.
            var client = PhotonVoiceNetwork.Instance.Client;
            client.ReconnectToMaster();
        }
    }

    public void DestroyPhotonVoice(PlayerId playerID)
    {
        try
        {
            // Only the master client destroys anything, and only objects whose PhotonView creator
            // matches the player; any exception, such as a tagged object with no PhotonView, is
            // swallowed.
            var voiceObjs = GameObject.FindGameObjectsWithTag("VoicePrefab");
            for (int i = 0; i < voiceObjs.Length; i++)
            {
                if (voiceObjs[i].GetComponent<PhotonView>().CreatorActorNr == playerID.Value && PhotonNetwork.IsMasterClient)
                {
                    spawnedVoiceTransmitters.Remove(voiceObjs[i]);
                    PhotonNetwork.Destroy(voiceObjs[i]);
                }
            }
        }
        catch (System.Exception)
        {
        }
    }

    public void DestroyAllPhotonVoice()
    {
        try
        {
            // Destroys every tagged voice object on this client with Unity's Destroy, whatever the
            // master status, and swallows any exception.
            var voiceObjs = GameObject.FindGameObjectsWithTag("VoicePrefab");
            for (int i = 0; i < voiceObjs.Length; i++)
            {
                spawnedVoiceTransmitters.Remove(voiceObjs[i]);

                Destroy(voiceObjs[i]);
            }
        }
        catch (System.Exception)
        {
        }
    }

    public void LeavePicoVoice()
    {
    }

    public override void InternalSetup()
    {        
    }

    public override void Init()
    {
        try
        {
            // userRestrictions must be assigned before OnUserRestrictionsChanged runs, because
            // MutePlayer reads it; a failure at any step leaves initSuccess false and voice
            // disabled.
            photonVoiceNetworkPrefabInstance = Instantiate(Resources.Load(voiceNetworkPrefabName));
            
            userRestrictions = gameContext.userRestrictions;
            userRestrictions.UserRestrictionsChanged += OnUserRestrictionsChanged;
            OnUserRestrictionsChanged(userRestrictions.Current);
            
            initSuccess = true;
        }
        catch
        {
            initSuccess = false;
        }
    }

    public void OnDestroy()
    {
        Destroy(photonVoiceNetworkPrefabInstance);
    }
    
    public bool IsPlayerSpeaking(int playerSlot)
    {
        // Slots out of range and slots with no registered view both report false.
        PhotonVoiceView voiceView = playerSlot >= 0 && playerSlot < playerVoiceViews.Length ? playerVoiceViews[playerSlot] : null;
        return voiceView != null && voiceView.IsSpeaking;
    }
    
    public bool IsPlayerRecording(int playerSlot)
    {
        PhotonVoiceView voiceView = playerSlot >= 0 && playerSlot < playerVoiceViews.Length ? playerVoiceViews[playerSlot] : null;
        return voiceView != null && voiceView.IsRecording;
    }

    public bool IsPlayerMuted(int playerSlot)
    {
        // The local slot's state is this object's flag; remote slots are read from
        // MotherbrainAudio.
        if (playerSlot == PlayerHub.MyPlayerSlot)
        {
            return isMuted;
        }
        
        return MotherbrainAudio.GetVoiceMutedForSlot(playerSlot);
    }

    public bool CanMutePlayer(int playerSlot)
    {
        return !GameHub.GameModeSkirmish && PlayerHub.SlotHasPlayer(playerSlot); 
    }

    public void MutePlayer(int slot, bool mute)
    {
        // The restriction notifies the provider and overrides any unmute request, so
        // MutePlayer(slot, false) still mutes.
        if (userRestrictions.IsRestricted(UserRestrictionType.VoiceChat))
        {
            userRestrictions.NotifyProvider(UserRestrictionType.VoiceChat);
            mute = true;
        }

        // Nothing changes and no event fires when the state already matches, or when the slot
        // can't be muted (skirmish mode or empty slot).
        if (mute == IsPlayerMuted(slot) || !CanMutePlayer(slot))
            return;

        // Before the local voice object exists, the local slot falls through to MotherbrainAudio
        // and isMuted is left unchanged.
        if (slot == PlayerHub.MyPlayerSlot && voiceGameObject != null)
        {
            voiceGameObject.GetComponent<Recorder>().TransmitEnabled = !mute;
            isMuted = mute;
        }
        else
        {
            MotherbrainAudio.SetVoiceMutedForSlot(slot, mute);
        }

        MuteStateChanged?.Invoke(slot, mute);
    }
    
    public bool IsPlayerInTeamChat()
    {
        return isInTeamChat;
    }

    public void GoToPrivateChatRoom(Team team)
    {
        // The Team value is cast to a byte and used directly as the interest group for both the
        // client and the recorder.
        ChangeAudioGroup((byte)team);
        isInTeamChat = true;
        UnityEngine.Debug.Log($"VoiceSettings: Going to private chat room. Team: {team} TeamByte: {(byte)team}");
    }

    public void GoToDefaultChatRoom()
    {
        ChangeAudioGroup(defaultAudioGroupID);
        isInTeamChat = false;
        UnityEngine.Debug.Log(nameof(VoiceSettings) + ": Going to default chat room");
    }

    private void ChangeAudioGroup(byte group)
    {
        PhotonVoiceNetwork.Instance.Client.GlobalInterestGroup = group;

        // The Unity null check skips the recorder when nothing was spawned or the object was
        // destroyed, but the client's global group still changes.
        if (voiceGameObject)
        {
            voiceGameObject.GetComponent<Recorder>().InterestGroup = group;
        }
    }

    public void ResetVoiceSettings()
    {
        // Each slot is set to the restriction state: all muted when restricted, all unmuted
        // otherwise, within MutePlayer's early-return rules.
        for (int slot = 0; slot < PlayerHub.MaxSlot; slot++)
        {
            bool mute = userRestrictions.IsRestricted(UserRestrictionType.VoiceChat);
            MutePlayer(slot, mute); // if restricted, will force mute, otherwise will unmute
        }
    }
    
    public void MuteAllIfVoiceChatIsRestricted()
    {
        if (userRestrictions.IsRestricted(UserRestrictionType.VoiceChat))
        {
            // Does nothing when unrestricted, unlike ResetVoiceSettings, which would unmute.
            for (int slot = 0; slot < PlayerHub.MaxSlot; slot++)
            {
                MutePlayer(slot, true);
            }
        }
    }

    #region IComponentRegistry

    void IComponentRegistry<VoiceRegistration>.RegisterComponent(VoiceRegistration voiceRegistration)
    {
        int playerSlot = voiceRegistration.playerSlot;
        PhotonVoiceView photonVoiceView = voiceRegistration.photonVoiceView;
        // The slot indexes a four-element array, so slots outside 0-3 throw; registering again for
        // the same slot replaces the earlier view.
        playerVoiceViews[playerSlot] = photonVoiceView;

        // check restriction state again, now that we have the registration
        // it's possible this is the first time we've registered this particula player's UI, and muting was attempted before the registration was ready
        if (userRestrictions.IsRestricted(UserRestrictionType.VoiceChat))
        {
            MutePlayer(playerSlot, true);
        }
    }

    void IComponentRegistry<VoiceRegistration>.UnregisterComponent(VoiceRegistration voiceRegistration)
    {
        int playerSlot = voiceRegistration.playerSlot;
        var photonVoiceView = voiceRegistration.photonVoiceView;
        // Clears the slot whichever view is passed in.
        playerVoiceViews[playerSlot] = null;
    }

    #endregion

    public void UpdateUserMicrophoneDevice(int playerSlot)
    {
        // Needs the non-VR context; only the first transmitter found for the slot is updated,
        // without reset, so an unchanged device is skipped.
        if (spawnedVoiceTransmitters.Count == 0 || gameContext.nonVr == null)
            return;

        foreach (KeyValuePair<GameObject, int> pair in spawnedVoiceTransmitters)
        {
            if (pair.Value == playerSlot && pair.Key != null)
            {
                Recorder recorder = pair.Key.GetComponent<Recorder>();
                UpdatePhotonMicInputDevice(recorder, false);
                return;
            }
        }
    }

    private void UpdatePhotonMicInputDevice(Recorder recorder, bool reset = false)
    {
        if (recorder == null)
        {
            LogError("Missing recorder for current player");
            return;
        }
        AudioInputDevicesData inputDevicesData = gameContext.nonVr.userSettings.microphonesData;

        if (!inputDevicesData.HasMicrophone)
        {
            LogError("None microphone device was detected!");
            return;
        }

        int detectedDeviceId = inputDevicesData.GetPluginDeviceId();
        string detectedDeviceName = inputDevicesData.CurrnetDeviceName;
        // The plugin device id must index into the recorder's enumerated devices: with 2 devices,
        // id 2 logs an error and stops.
        ICollection<DeviceInfo> devices = recorder.MicrophonesEnumerator.Devices as ICollection<DeviceInfo>;

        if (devices.Count <= detectedDeviceId)
        {
            LogError($"Device with id: {detectedDeviceId} doesn't exists. Devices count: {devices.Count}");
            return;
        }

        // Without reset, a device name equal to the last one used stops here; reset always
        // reconfigures.
        if (!reset && inputDevicesData.lastUsedDevice.Equals(detectedDeviceName))
        {
            Log("Microphone already set to: " + detectedDeviceName);
            return;
        }

        // The device name is stored before the rate is worked out, so a later call without reset
        // sees it as already applied.
        inputDevicesData.lastUsedDevice = detectedDeviceName;
        recorder.MicrophoneType = inputDevicesData.GetMicType();
        recorder.UnityMicrophoneDevice = detectedDeviceName;
        recorder.PhotonMicrophoneDeviceId = detectedDeviceId;
        Microphone.GetDeviceCaps(detectedDeviceName, out int minimum, out int maximum);
        Log($"Updating photon recorder to: {detectedDeviceName} ---  PhotonMicrophoneDeviceId: {recorder.PhotonMicrophoneDeviceId}");
        // Starts at 48000 and is lowered only when the device minimum is at least the first
        // supported rate and the caps range is valid.
        recorder.SamplingRate = SamplingRate.Sampling48000; //always set to max and update when opus codec supports other values
        
        if (minimum >= inputDevicesData.supportedSamplingRates[0] && minimum <= maximum)
        {
            Log($"This microphone sampling rate is in range {minimum} - {maximum}");
            // Scans supported rates from the end and takes the first one within [minimum,
            // maximum]. Example: rates {16000, 24000, 48000} with caps 16000-44100 skip 48000 and
            // take 24000.
            for (int i = inputDevicesData.supportedSamplingRates.Length - 1; i >= 0; i--)
            {
                if (inputDevicesData.supportedSamplingRates[i] <= maximum && inputDevicesData.supportedSamplingRates[i] >= minimum)
                {
                    recorder.SamplingRate = (SamplingRate)inputDevicesData.supportedSamplingRates[i];
                    break;
                }
            }
        }
        Log("Photon recorder sample rate set to: " + recorder.SamplingRate.ToString());
        // Restarting makes the recorder use the new device and rate.
        recorder.RestartRecording(true);
    }

    public bool GetMyRecorder(out Recorder recorder)
    {
        recorder = null;
        // If the local slot's object has no Recorder, the search stops and returns false without
        // checking any other entry.
        foreach (KeyValuePair<GameObject, int> pair in spawnedVoiceTransmitters)
        {
            if (pair.Value == PlayerHub.MyPlayerSlot && pair.Key != null)
            {
                Recorder pairRecorder = pair.Key.GetComponent<Recorder>();
                if (pairRecorder == null)
                {
                    break;
                }
                recorder = pairRecorder;
                return true;
            }
        }
        return false;
    }

    private void OnUserRestrictionsChanged(HashSet<UserRestrictionType> restrictions)
    {
        // Only a present restriction acts here, muting every slot; lifting it doesn't unmute,
        // which is left to ResetVoiceSettings.
        if (restrictions.Contains(UserRestrictionType.VoiceChat))
        {
            for (int slot = 0; slot < PlayerHub.MaxSlot; slot++)
            {
                MutePlayer(slot, true);
            }
        }
    }

    private void LogError(string text)
    {
        RG.LogError($"[{GetType().Name}] - {text}");
    }

    private void Log(string text)
    {
    }
}
