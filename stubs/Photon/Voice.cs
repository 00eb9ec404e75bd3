// Stand-in for Photon Voice (Photon.Voice, Photon.Voice.Unity, Photon.Voice.PUN): keeps its settings; no microphone is found and nothing is transmitted.
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using Photon.Voice.Unity;
using POpusCodec.Enums;
using UnityEngine;

namespace POpusCodec.Enums
{
    public enum SamplingRate { Sampling08000 = 8000, Sampling12000 = 12000, Sampling16000 = 16000, Sampling24000 = 24000, Sampling48000 = 48000 }
}

namespace Photon.Voice
{
    public static class OpusCodec
    {
        public enum FrameDuration { Frame2dot5ms = 2500, Frame5ms = 5000, Frame10ms = 10000, Frame20ms = 20000, Frame40ms = 40000, Frame60ms = 60000 }
    }

    public struct DeviceInfo
    {
        public DeviceInfo(int id, string name) { IDInt = id; IDString = name; Name = name; }
        public int IDInt { get; }
        public string IDString { get; }
        public string Name { get; }
        public override string ToString() => $"{Name} ({IDInt})";
    }

    /// <summary>Lists the audio input devices the engine reports (Microphone.devices).</summary>
    public class DeviceEnumerator
    {
        private readonly List<DeviceInfo> devices = new List<DeviceInfo>();

        public DeviceEnumerator() { Refresh(); }

        public IEnumerable<DeviceInfo> Devices => devices;

        public void Refresh()
        {
            devices.Clear();
            var names = Microphone.devices ?? new string[0];
            for (int i = 0; i < names.Length; i++) devices.Add(new DeviceInfo(i, names[i]));
        }

        internal int Count => devices.Count;
    }
}

namespace Photon.Voice.Unity
{
    /// <summary>Records the microphone for transmission; recording only starts when a microphone exists, which here it never does.</summary>
    public class Recorder : MonoBehaviour
    {
        public enum MicType { Unity, Photon }

        private Photon.Voice.DeviceEnumerator microphonesEnumerator;

        public bool AutoStart = true;
        public MicType MicrophoneType;
        public bool TransmitEnabled;
        public bool VoiceDetection;
        public float VoiceDetectionThreshold = 0.01f;
        public int Bitrate = 30000;
        public Photon.Voice.OpusCodec.FrameDuration FrameDuration = Photon.Voice.OpusCodec.FrameDuration.Frame20ms;
        public SamplingRate SamplingRate = SamplingRate.Sampling24000;
        public bool ReactOnSystemChanges;
        public string UnityMicrophoneDevice;
        public int PhotonMicrophoneDeviceId = -1;
        public byte InterestGroup;
        public bool DebugEchoMode;

        public Photon.Voice.DeviceEnumerator MicrophonesEnumerator => microphonesEnumerator ?? (microphonesEnumerator = new Photon.Voice.DeviceEnumerator());
        public bool IsRecording { get; private set; }

        private void Start()
        {
            if (AutoStart) RestartRecording(true);
        }

        /// <summary>Starts recording again with the current settings; it stays off when no input device is found.</summary>
        public void RestartRecording(bool force = false)
        {
            MicrophonesEnumerator.Refresh();
            IsRecording = MicrophonesEnumerator.Count > 0;
        }
    }

    /// <summary>Audio processing settings (echo cancellation, noise suppression, gain, voice detection); kept only.</summary>
    public class WebRtcAudioDsp : MonoBehaviour
    {
        public bool AEC;
        public bool NoiseSuppression;
        public bool AGC;
        public bool VAD;
    }
}

namespace Photon.Voice.PUN
{
    /// <summary>The voice connection that follows the PUN room; offline or outside a room it does not connect.</summary>
    public class PhotonVoiceNetwork : MonoBehaviour
    {
        private static PhotonVoiceNetwork instance;
        private AppSettings settings;

        public static PhotonVoiceNetwork Instance
        {
            get
            {
                if (instance == null) instance = FindObjectOfType<PhotonVoiceNetwork>();
                if (instance == null) instance = new GameObject("PhotonVoiceNetwork").AddComponent<PhotonVoiceNetwork>();
                return instance;
            }
        }

        public LoadBalancingClient Client { get; } = new LoadBalancingClient();
        public ClientState ClientState => Client.State;

        public AppSettings Settings
        {
            get => settings;
            set { settings = value; Client.AppSettings = value; }
        }

        private void Awake()
        {
            if (instance == null) instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this) instance = null;
        }

        /// <summary>Joins the voice room of the current PUN room; false when offline, not in a room or without settings.</summary>
        public bool ConnectAndJoinRoom()
        {
            if (PhotonNetwork.OfflineMode || !PhotonNetwork.InRoom || settings == null) return false;
            Client.JoinVoiceRoom(PhotonNetwork.CurrentRoom.Name + "_voice_");
            return true;
        }

        public void Disconnect() => Client.Disconnect();
    }

    /// <summary>The voice of one networked player: recording when its Recorder records and transmits; it speaks only in echo mode, as nothing is received.</summary>
    public class PhotonVoiceView : MonoBehaviour
    {
        public bool IsRecording
        {
            get
            {
                var recorder = GetComponent<Recorder>();
                return recorder != null && recorder.IsRecording && recorder.TransmitEnabled;
            }
        }

        public bool IsSpeaking => IsRecording && GetComponent<Recorder>().DebugEchoMode;
    }
}
