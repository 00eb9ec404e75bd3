// Stand-in for the MasterAudio sound manager (DarkTonic.MasterAudio): keeps groups, buses, playlists and play states; plays nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    /// <summary>
    /// Variations here start their AudioSource, but whether they are still playing is judged by the
    /// unscaled clock against the clip length or a fade's stop time, rather than by the AudioSource
    /// itself.
    /// </summary>
    public class PlaySoundResult
    {
        public bool SoundPlayed;
        public bool SoundScheduled;
        public SoundGroupVariation ActingVariation;
    }

    public class GroupBus
    {
        public string busName;
        public float volume = 1f;
        public bool isMuted;
    }

    [Serializable]
    public class MusicSetting
    {
        public string songName;
        public AudioClip clip;
        public float volume = 1f;
    }

    /// <summary>One variation (a clip) of a sound group; a child object of its group.</summary>
    public class SoundGroupVariation : MonoBehaviour
    {
        internal bool playing, paused;
        internal float startTime, pausedAt, stopAt = float.MaxValue;
        internal Transform triggeredBy;

        public AudioSource VarAudio => GetComponent<AudioSource>();

        internal static float Now => Time.unscaledTime;

        public bool IsPlaying
        {
            get
            {
                if (!playing) return false;
                float now = paused ? pausedAt : Now;
                if (now >= stopAt) { Finish(); return false; }
                var source = VarAudio;
                if (source != null && source.clip != null && !source.loop && now - startTime >= source.clip.length) { Finish(); return false; }
                return true;
            }
        }

        internal void Play(Transform from, float volume, float delay)
        {
            playing = true;
            paused = false;
            startTime = Now + Math.Max(0f, delay);
            stopAt = float.MaxValue;
            triggeredBy = from;
            var source = VarAudio;
            if (source != null)
            {
                source.volume = volume;
                source.Play();
            }
        }

        internal void Stop() => Finish();

        internal void FadeOut(float fadeTime)
        {
            if (!IsPlaying) return;
            if (fadeTime <= 0f) { Finish(); return; }
            // A fade only sets a stop time, so the volume stays level and then cuts off when that
            // time passes; MasterAudio lowers the volume over fadeTime.
            stopAt = Math.Min(stopAt, (paused ? pausedAt : Now) + fadeTime);
        }

        internal void Pause()
        {
            if (!IsPlaying || paused) return;
            paused = true;
            pausedAt = Now;
            VarAudio?.Pause();
        }

        internal void Unpause()
        {
            if (!paused) return;
            float shift = Now - pausedAt;
            startTime += shift;
            if (stopAt < float.MaxValue) stopAt += shift;
            paused = false;
            VarAudio?.UnPause();
        }

        private void Finish()
        {
            playing = false;
            paused = false;
            triggeredBy = null;
            var source = VarAudio;
            if (source != null) source.Stop();
        }
    }

    /// <summary>A sound group: a child object of the MasterAudio object, named after the group, holding its variations.</summary>
    public class MasterAudioGroup : MonoBehaviour
    {
        public string busName;
        public float groupMasterVolume = 1f;
        public bool isMuted;

        public List<SoundGroupVariation> groupVariations => GetComponentsInChildren<SoundGroupVariation>(true).ToList();
    }

    public class MasterAudio : MonoBehaviour
    {
        public class AudioInfo
        {
            public SoundGroupVariation Variation;
            public AudioSource Source;

            public AudioInfo(SoundGroupVariation variation, AudioSource source)
            {
                Variation = variation;
                Source = source;
            }
        }

        public class AudioGroupInfo
        {
            public List<AudioInfo> Sources;
            public MasterAudioGroup Group;

            public AudioGroupInfo(List<AudioInfo> sources, MasterAudioGroup group)
            {
                Sources = sources;
                Group = group;
            }
        }

        [Serializable]
        public class Playlist
        {
            public string playlistName;
            public List<MusicSetting> MusicSettings = new List<MusicSetting>();
        }

        public List<GroupBus> groupBuses = new List<GroupBus>();
        public List<Playlist> musicPlaylists = new List<Playlist>();

        private static MasterAudio instance;
        private static bool mixerMuted;
        private static readonly System.Random random = new System.Random();

        public static MasterAudio Instance
        {
            get
            {
                if (instance == null) instance = FindObjectOfType<MasterAudio>();
                return instance;
            }
            set => instance = value;
        }

        public static MasterAudio SafeInstance => Instance;

        public static bool MixerMuted
        {
            get => mixerMuted;
            set => mixerMuted = value;
        }

        protected virtual void Awake()
        {
            if (instance == null) instance = this;
        }

        protected virtual void OnDestroy()
        {
            if (ReferenceEquals(instance, this)) instance = null;
        }

        // ---- groups ----

        private static IEnumerable<MasterAudioGroup> AllGroups =>
            Instance == null ? Enumerable.Empty<MasterAudioGroup>() : Instance.GetComponentsInChildren<MasterAudioGroup>(true);

        private static IEnumerable<SoundGroupVariation> AllVariations => AllGroups.SelectMany(g => g.groupVariations);

        public static MasterAudioGroup GrabGroup(string sType, bool logIfMissing = true)
        {
            var group = string.IsNullOrEmpty(sType) ? null : AllGroups.FirstOrDefault(g => g.gameObject.name == sType);
            if (group == null && logIfMissing) Debug.LogError("Could not grab Sound Group '" + sType + "' because it does not exist in this scene.");
            return group;
        }

        public static AudioGroupInfo GetGroupInfo(string soundGroupName)
        {
            var group = GrabGroup(soundGroupName, false);
            if (group == null) return null;
            return new AudioGroupInfo(group.groupVariations.Select(v => new AudioInfo(v, v.VarAudio)).ToList(), group);
        }

        public static List<AudioInfo> GetAllVariationsOfGroup(string sType, bool logIfMissing = true)
        {
            var group = GrabGroup(sType, logIfMissing);
            return group?.groupVariations.Select(v => new AudioInfo(v, v.VarAudio)).ToList();
        }

        public static float GetVariationLength(string sType, string variationName)
        {
            var group = GrabGroup(sType);
            var variation = group?.groupVariations.FirstOrDefault(v => v.name == variationName);
            var clip = variation == null ? null : variation.VarAudio == null ? null : variation.VarAudio.clip;
            return clip == null ? -1f : clip.length;
        }

        // ---- playing ----

        private static PlaySoundResult Play(string sType, Transform from, float volumePercentage, float delaySeconds, string variationName)
        {
            var group = GrabGroup(sType);
            if (group == null) return null;
            var candidates = group.groupVariations.Where(v => v.VarAudio != null && v.VarAudio.clip != null).ToList();
            if (!string.IsNullOrEmpty(variationName)) candidates = candidates.Where(v => v.name == variationName).ToList();
            if (candidates.Count == 0) return null;
            var idle = candidates.Where(v => !v.IsPlaying).ToList();
            var pool = idle.Count > 0 ? idle : candidates;
            var variation = pool[random.Next(pool.Count)];
            // Only the group's master volume scales the requested volume: with 0.5 requested and a
            // group volume of 0.8, the source gets 0.4. Bus volume and mute, the group's isMuted
            // and MixerMuted play no part here, while MasterAudio applies bus settings and mutes
            // to what it plays.
            variation.Play(from, volumePercentage * group.groupMasterVolume, delaySeconds);
            bool scheduled = delaySeconds > 0f;
            return new PlaySoundResult { SoundPlayed = !scheduled, SoundScheduled = scheduled, ActingVariation = variation };
        }

        /// <summary>
        /// pitch is accepted and ignored; MasterAudio applies it to the variation.
        /// </summary>
        public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f, float? pitch = null, float delaySeconds = 0f,
            string variationName = null) =>
            Play(sType, null, volumePercentage, delaySeconds, variationName);

        /// <summary>
        /// sourcePosition is ignored, so the sound is not placed at that point, as it is in
        /// MasterAudio; the result records no trigger transform.
        /// </summary>
        public static PlaySoundResult PlaySound3DAtVector3(string sType, Vector3 sourcePosition, float volumePercentage = 1f, float? pitch = null,
            float delaySeconds = 0f, string variationName = null) =>
            Play(sType, null, volumePercentage, delaySeconds, variationName);

        public static PlaySoundResult PlaySound3DAtTransform(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null,
            float delaySeconds = 0f, string variationName = null) =>
            Play(sType, sourceTrans, volumePercentage, delaySeconds, variationName);

        /// <summary>
        /// sourceTrans is only recorded as the trigger, and nothing moves the sound to follow it.
        /// </summary>
        public static PlaySoundResult PlaySound3DFollowTransform(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null,
            float delaySeconds = 0f, string variationName = null) =>
            Play(sType, sourceTrans, volumePercentage, delaySeconds, variationName);

        public static bool PlaySound3DAtTransformAndForget(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null,
            float delaySeconds = 0f, string variationName = null) =>
            Play(sType, sourceTrans, volumePercentage, delaySeconds, variationName) != null;

        public static bool IsTransformPlayingSoundGroup(string sType, Transform sourceTrans)
        {
            var group = GrabGroup(sType, false);
            return group != null && group.groupVariations.Any(v => v.IsPlaying && v.triggeredBy == sourceTrans);
        }

        // ---- stopping, fading, pausing ----

        private static IEnumerable<SoundGroupVariation> OfGroup(string sType)
        {
            var group = GrabGroup(sType, false);
            return group == null ? Enumerable.Empty<SoundGroupVariation>() : group.groupVariations;
        }

        private static IEnumerable<SoundGroupVariation> OfTransform(Transform sourceTrans) =>
            AllVariations.Where(v => v.IsPlaying && v.triggeredBy == sourceTrans);

        public static void StopAllOfSound(string sType)
        {
            foreach (var v in OfGroup(sType)) v.Stop();
        }

        public static void FadeOutAllOfSound(string sType, float fadeTime)
        {
            foreach (var v in OfGroup(sType)) v.FadeOut(fadeTime);
        }

        public static void StopSoundGroupOfTransform(Transform sourceTrans, string sType)
        {
            foreach (var v in OfGroup(sType).Where(v => v.triggeredBy == sourceTrans)) v.Stop();
        }

        public static void FadeOutSoundGroupOfTransform(Transform sourceTrans, string sType, float fadeTime)
        {
            foreach (var v in OfGroup(sType).Where(v => v.triggeredBy == sourceTrans)) v.FadeOut(fadeTime);
        }

        public static void StopAllSoundsOfTransform(Transform sourceTrans)
        {
            foreach (var v in OfTransform(sourceTrans).ToList()) v.Stop();
        }

        public static void FadeOutAllSoundsOfTransform(Transform sourceTrans, float fadeTime)
        {
            foreach (var v in OfTransform(sourceTrans).ToList()) v.FadeOut(fadeTime);
        }

        public static void PauseAllSoundsOfTransform(Transform sourceTrans)
        {
            foreach (var v in OfTransform(sourceTrans).ToList()) v.Pause();
        }

        public static void UnpauseAllSoundsOfTransform(Transform sourceTrans)
        {
            foreach (var v in AllVariations.Where(v => v.paused && v.triggeredBy == sourceTrans).ToList()) v.Unpause();
        }

        public static void PauseEverything()
        {
            foreach (var v in AllVariations) v.Pause();
            foreach (var pc in PlaylistController.Instances) pc.PausePlaylist();
        }

        public static void UnpauseEverything()
        {
            foreach (var v in AllVariations) v.Unpause();
            foreach (var pc in PlaylistController.Instances) pc.UnpausePlaylist();
        }

        public static void MuteEverything()
        {
            // The flag is only stored; no play path reads it, so sounds started later still play,
            // while MasterAudio silences all output.
            mixerMuted = true;
            MuteAllPlaylists();
        }

        public static void UnmuteEverything()
        {
            mixerMuted = false;
            foreach (var pc in PlaylistController.Instances) pc.isMuted = false;
        }

        // ---- buses ----

        public static GroupBus GrabBusByName(string busName) =>
            Instance == null ? null : Instance.groupBuses.FirstOrDefault(b => b.busName == busName);

        public static void MuteBus(string busName)
        {
            var bus = GrabBusByName(busName);
            // Only the flag is set; Play never checks bus mute, so the bus's groups still start
            // sounds.
            if (bus != null) bus.isMuted = true;
        }

        public static void StopBus(string busName)
        {
            foreach (var group in AllGroups.Where(g => g.busName == busName))
                foreach (var v in group.groupVariations) v.Stop();
        }

        // ---- playlists ----

        public static Playlist GrabPlaylist(string playlistName, bool logErrorIfNotFound = true)
        {
            var playlist = Instance == null ? null : Instance.musicPlaylists.FirstOrDefault(p => p.playlistName == playlistName);
            if (playlist == null && logErrorIfNotFound) Debug.LogError("Could not find Playlist '" + playlistName + "'.");
            return playlist;
        }

        public static void StartPlaylist(string playlistName)
        {
            if (PlaylistController.Instances.Count == 0)
            {
                Debug.LogError("There is no Playlist Controller in the scene to start Playlist '" + playlistName + "'.");
                return;
            }
            PlaylistController.Instances[0].ChangePlaylist(playlistName, true);
        }

        public static void StopPlaylist()
        {
            foreach (var pc in PlaylistController.Instances) pc.StopPlaylist();
        }

        public static void MuteAllPlaylists()
        {
            foreach (var pc in PlaylistController.Instances) pc.isMuted = true;
        }

        public static void FadePlaylistToVolume(float targetVolume, float fadeTime)
        {
            // The volume is set at once and fadeTime is ignored; MasterAudio fades to the target
            // over fadeTime.
            foreach (var pc in PlaylistController.Instances) pc.PlaylistVolume = targetVolume;
        }
    }

    /// <summary>Plays the songs of a playlist one after another (in time only; no sound is made).</summary>
    public class PlaylistController : MonoBehaviour
    {
        /// <summary>
        /// Crossfading is never entered here; songs switch at once in PlaySong.
        /// </summary>
        public enum PlaylistStates { NotInScene, Stopped, Playing, Paused, Crossfading }

        public delegate void SongChangedEventHandler(string newSongName, MusicSetting song);

        public static readonly List<PlaylistController> Instances = new List<PlaylistController>();

        public event SongChangedEventHandler SongChanged;

        public string startPlaylistName;
        public bool isShuffle;
        public bool isAutoAdvance = true;
        public bool isMuted;
        public float _playlistVolume = 1f;

        private MasterAudio.Playlist currentPlaylist;
        private MusicSetting currentSong;
        private PlaylistStates state = PlaylistStates.Stopped;
        private bool stopAfterCurrent;
        private float songStart, pausedAt;
        private readonly System.Random random = new System.Random();

        public MasterAudio.Playlist CurrentPlaylist => currentPlaylist;
        public PlaylistStates PlaylistState => state;
        public AudioClip CurrentPlaylistClip => currentSong?.clip;

        public AudioSource ActiveAudioSource
        {
            get
            {
                var source = GetComponent<AudioSource>();
                return source != null ? source : gameObject.AddComponent<AudioSource>();
            }
        }

        public float PlaylistVolume
        {
            get => _playlistVolume;
            set
            {
                _playlistVolume = Mathf.Clamp01(value);
                ActiveAudioSource.volume = _playlistVolume;
            }
        }

        protected virtual void Awake()
        {
            if (!Instances.Contains(this)) Instances.Add(this);
        }

        protected virtual void Start()
        {
            if (currentPlaylist == null && !string.IsNullOrEmpty(startPlaylistName)) ChangePlaylist(startPlaylistName, true);
        }

        protected virtual void OnDestroy() => Instances.Remove(this);

        public void ChangePlaylist(string playlistName, bool playFirstClip = true)
        {
            var playlist = MasterAudio.GrabPlaylist(playlistName);
            if (playlist == null) return;
            currentPlaylist = playlist;
            stopAfterCurrent = false;
            if (playFirstClip && playlist.MusicSettings.Count > 0)
                PlaySong(isShuffle ? playlist.MusicSettings[random.Next(playlist.MusicSettings.Count)] : playlist.MusicSettings[0]);
            else
                StopPlaylist();
        }

        public bool TriggerPlaylistClip(string clipName)
        {
            var song = currentPlaylist?.MusicSettings.FirstOrDefault(s => s.songName == clipName || (s.clip != null && s.clip.name == clipName));
            if (song == null)
            {
                Debug.LogError("Could not find clip '" + clipName + "' in current Playlist.");
                return false;
            }
            PlaySong(song);
            return true;
        }

        public void StopPlaylist()
        {
            state = PlaylistStates.Stopped;
            currentSong = null;
            ActiveAudioSource.Stop();
        }

        public void StopPlaylistAfterCurrentSong() => stopAfterCurrent = true;

        public void PausePlaylist()
        {
            if (state != PlaylistStates.Playing) return;
            state = PlaylistStates.Paused;
            pausedAt = Time.unscaledTime;
            ActiveAudioSource.Pause();
        }

        public void UnpausePlaylist()
        {
            if (state != PlaylistStates.Paused) return;
            songStart += Time.unscaledTime - pausedAt;
            state = PlaylistStates.Playing;
            ActiveAudioSource.UnPause();
        }

        private void PlaySong(MusicSetting song)
        {
            currentSong = song;
            state = PlaylistStates.Playing;
            songStart = Time.unscaledTime;
            var source = ActiveAudioSource;
            source.clip = song.clip;
            source.volume = _playlistVolume * song.volume;
            source.Play();
            SongChanged?.Invoke(song.songName ?? song.clip?.name, song);
        }

        protected virtual void Update()
        {
            if (state != PlaylistStates.Playing || currentSong?.clip == null) return;
            // A song ends once its clip length has passed on the unscaled clock since songStart,
            // which UnpausePlaylist pushes forward by the paused span; the AudioSource's own state
            // is not checked.
            if (Time.unscaledTime - songStart < currentSong.clip.length) return;
            var songs = currentPlaylist.MusicSettings;
            if (stopAfterCurrent || !isAutoAdvance || songs.Count == 0)
            {
                stopAfterCurrent = false;
                StopPlaylist();
                return;
            }
            int index = songs.IndexOf(currentSong);
            PlaySong(isShuffle ? songs[random.Next(songs.Count)] : songs[(index + 1) % songs.Count]);
        }
    }
}
