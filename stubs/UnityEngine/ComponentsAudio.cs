// Stand-in for the Unity engine (audio: sources, clips, listener, mixers, reverb): keeps values and play state, plays nothing.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioReverbPreset
    {
        Off = 0, Generic = 1, PaddedCell = 2, Room = 3, Bathroom = 4, Livingroom = 5, Stoneroom = 6, Auditorium = 7, Concerthall = 8,
        Cave = 9, Arena = 10, Hangar = 11, CarpetedHallway = 12, Hallway = 13, StoneCorridor = 14, Alley = 15, Forest = 16, City = 17,
        Mountains = 18, Quarry = 19, Plain = 20, ParkingLot = 21, SewerPipe = 22, Underwater = 23, Drugged = 24, Dizzy = 25, Psychotic = 26, User = 27
    }

    public sealed class AudioClip : Object
    {
        float[] data = new float[0];
        public float length => frequency > 0 && channels > 0 ? (float)samples / frequency : 0f;
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0) throw new ArgumentException("Invalid AudioClip dimensions");
            var c = new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
            return c;
        }
        public bool GetData(float[] buffer, int offsetSamples)
        {
            if (buffer == null) return false;
            for (int i = 0; i < buffer.Length; i++) { int j = offsetSamples * channels + i; buffer[i] = j < data.Length ? data[j] : 0f; }
            return true;
        }
        public bool SetData(float[] buffer, int offsetSamples)
        {
            if (buffer == null) return false;
            for (int i = 0; i < buffer.Length; i++) { int j = offsetSamples * channels + i; if (j < data.Length) data[j] = buffer[i]; }
            return true;
        }
    }

    public class AudioBehaviour : Behaviour { }

    // Keeps its settings and a play position that advances with game time.
    public class AudioSource : AudioBehaviour
    {
        AudioClip theClip;
        float startedAt, startOffset, pausedPos = -1f;
        bool playing;

        public AudioClip clip { get => theClip; set { theClip = value; } }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float panStereo { get; set; }
        public float spread { get; set; }
        public int priority { get; set; } = 128;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        float Elapsed => (Time.time - startedAt) * Mathf.Abs(pitch) + startOffset;
        public bool isPlaying
        {
            get
            {
                if (!playing) return false;
                if (theClip == null) return false;
                if (loop || theClip.length <= 0f) return true;
                if (Elapsed < theClip.length) return true;
                playing = false; return false;
            }
        }
        public float time
        {
            get
            {
                if (theClip == null) return 0f;
                if (pausedPos >= 0f) return pausedPos;
                if (!isPlaying) return 0f;
                float len = theClip.length;
                return len > 0f ? (loop ? Elapsed % len : Mathf.Min(Elapsed, len)) : 0f;
            }
            set
            {
                if (pausedPos >= 0f) pausedPos = value;
                else { startOffset = value; startedAt = Time.time; }
            }
        }
        public int timeSamples
        {
            get => theClip != null ? (int)(time * theClip.frequency) : 0;
            set { if (theClip != null) time = (float)value / theClip.frequency; }
        }

        public void Play() { playing = true; pausedPos = -1f; startedAt = Time.time; startOffset = 0f; }
        /// <summary>
        /// The delay is ignored here and playback starts at once, whereas Unity waits that many
        /// samples at 44.1 kHz.
        /// </summary>
        public void Play(ulong delay) => Play();
        public void Stop() { playing = false; pausedPos = -1f; startOffset = 0f; }
        public void Pause() { if (!isPlaying) return; pausedPos = time; playing = false; }
        public void UnPause()
        {
            if (pausedPos < 0f) return;
            startOffset = pausedPos; startedAt = Time.time; pausedPos = -1f; playing = true;
        }
        // Stand-in record of the one-shots fired on this source (not engine API).
        public readonly List<AudioClip> oneShotsPlayed = new List<AudioClip>();
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale) { if (clip != null) oneShotsPlayed.Add(clip); }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => PlayClipAtPoint(clip, position, 1f);
        /// <summary>
        /// Plays nothing, whereas Unity creates a temporary GameObject with an AudioSource at the
        /// position to play the clip.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
    }

    public class AudioListener : AudioBehaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public class AudioReverbZone : Behaviour
    {
        public float minDistance { get; set; } = 10f;
        public float maxDistance { get; set; } = 15f;
        public AudioReverbPreset reverbPreset { get; set; } = AudioReverbPreset.Generic;
        public int room { get; set; } = -1000;
        public int reverb { get; set; } = 200;
    }

    public static class AudioSettings
    {
        public delegate void AudioConfigurationChangeHandler(bool deviceWasChanged);
        public static event AudioConfigurationChangeHandler OnAudioConfigurationChanged;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        /// <summary>
        /// Accepts any name and always returns true, whereas Unity returns false when the mixer
        /// exposes no parameter of that name.
        /// </summary>
        public bool SetFloat(string name, float value) { parameters[name] = value; return true; }
        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object
    {
        AudioMixer mixer;
        /// <summary>
        /// Each group gets its own new mixer here, created on first access, rather than the mixer
        /// that owns it as in Unity.
        /// </summary>
        public AudioMixer audioMixer => mixer ??= new AudioMixer { name = name };
    }
}
