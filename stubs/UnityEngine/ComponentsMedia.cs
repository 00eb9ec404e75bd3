// Stand-in for the Unity engine (video player, playable director): keeps state and a clock that runs with game time, shows nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip = 0, Url = 1 }

    public sealed class VideoClip : Object
    {
        public double length { get; set; }
        public double frameRate { get; set; } = 30.0;
        public ulong frameCount => (ulong)Math.Round(length * frameRate);
        public uint width { get; set; }
        public uint height { get; set; }
    }

    // Plays nothing: after Play its clock runs with game time; reaching the clip's end raises loopPointReached.
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler loopPointReached;
        public event EventHandler prepareCompleted;
        public event EventHandler started;

        static readonly List<VideoPlayer> active = new List<VideoPlayer>();
        static bool hooked;

        public VideoClip clip { get; set; }
        public string url { get; set; } = "";
        public VideoSource source { get; set; }
        public bool isLooping { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float playbackSpeed { get; set; } = 1f;
        public RenderTexture targetTexture { get; set; }
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public bool isPrepared { get; private set; }
        public double time { get; set; }
        /// <summary>
        /// A URL source always gives 0 here, so such a player reaches its end on the first tick
        /// after Play. In Unity the length of a URL video is known once it is prepared.
        /// </summary>
        public double length => source == VideoSource.VideoClip && clip != null ? clip.length : 0.0;
        public long frame { get => (long)(time * frameRate); set => time = frameRate > 0 ? value / frameRate : 0; }
        public ulong frameCount => (ulong)Math.Round(length * frameRate);
        public float frameRate => clip != null ? (float)clip.frameRate : 30f;
        public Texture texture => targetTexture;
        readonly Dictionary<ushort, float> volumes = new Dictionary<ushort, float>();

        /// <summary>
        /// Preparation finishes at once here, so prepareCompleted fires inside this call. In Unity
        /// preparation is asynchronous and the event comes on a later frame.
        /// </summary>
        public void Prepare()
        {
            if (isPrepared) return;
            isPrepared = true;
            prepareCompleted?.Invoke(this);
        }
        public void Play()
        {
            Prepare();
            if (isPlaying) return;
            isPlaying = true; isPaused = false;
            lock (active) { active.Add(this); if (!hooked) { hooked = true; EngineLoop.BeforeUpdate += Tick; } }
            started?.Invoke(this);
        }
        public void Pause() { if (!isPlaying) return; isPlaying = false; isPaused = true; lock (active) active.Remove(this); }
        public void Stop() { isPlaying = false; isPaused = false; isPrepared = false; time = 0; lock (active) active.Remove(this); }

        static void Tick()
        {
            VideoPlayer[] list;
            lock (active) list = active.ToArray();
            foreach (var v in list)
            {
                if (v == null || !v.isPlaying) { lock (active) active.Remove(v); continue; }
                if (!v.isActiveAndEnabled) continue;
                v.time += Time.deltaTime * v.playbackSpeed;
                if (v.time >= v.length)
                {
                    if (v.isLooping) v.time = v.length > 0 ? v.time % v.length : 0;
                    else { v.time = v.length; v.isPlaying = false; lock (active) active.Remove(v); }
                    v.loopPointReached?.Invoke(v);
                }
            }
        }
    }
}

namespace UnityEngine.Playables
{
    public enum PlayState { Paused = 0, Playing = 1, Delayed = 2 }
    public enum DirectorWrapMode { Hold = 0, Loop = 1, None = 2 }
    public enum DirectorUpdateMode { DSPClock = 0, GameTime = 1, UnscaledGameTime = 2, Manual = 3 }

    public interface IPlayableAsset
    {
        double duration { get; }
    }

    public abstract class PlayableAsset : ScriptableObject, IPlayableAsset
    {
        public virtual double duration => 0.0;
        /// <summary>The notifications (timeline markers) with a time in (from, to]; the director sends them to its object's receivers.</summary>
        public virtual void CollectNotifications(double from, double to, List<INotification> into) { }
    }

    public struct Playable { }
    public interface INotification { }
    public interface INotificationReceiver { void OnNotify(Playable origin, INotification notification, object context); }

    // Holds its asset and a clock; while playing the clock runs with game time and wraps or stops at the asset's duration.
    public class PlayableDirector : Behaviour
    {
        static readonly List<PlayableDirector> running = new List<PlayableDirector>();
        static bool hooked;

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> paused;
        public event Action<PlayableDirector> stopped;

        public PlayableAsset playableAsset { get; set; }
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.Hold;
        public DirectorUpdateMode timeUpdateMode { get; set; } = DirectorUpdateMode.GameTime;
        public bool playOnAwake { get; set; } = true;
        public double initialTime { get; set; }
        public double time { get; set; }
        public double duration => playableAsset != null ? playableAsset.duration : 0.0;
        public PlayState state { get; private set; } = PlayState.Paused;
        bool active;
        readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>();

        public void Play(PlayableAsset asset) { playableAsset = asset; Play(); }
        public void Play(PlayableAsset asset, DirectorWrapMode mode) { extrapolationMode = mode; Play(asset); }
        public void Play()
        {
            if (!active) time = initialTime;
            active = true;
            state = PlayState.Playing;
            lock (running) { if (!running.Contains(this)) running.Add(this); if (!hooked) { hooked = true; EngineLoop.BeforeUpdate += Tick; } }
            played?.Invoke(this);
        }
        public void Pause()
        {
            if (state != PlayState.Playing) return;
            state = PlayState.Paused;
            lock (running) running.Remove(this);
            paused?.Invoke(this);
        }
        public void Resume()
        {
            if (!active || state == PlayState.Playing) return;
            state = PlayState.Playing;
            lock (running) if (!running.Contains(this)) running.Add(this);
        }
        public void Stop()
        {
            bool wasActive = active;
            active = false; state = PlayState.Paused; time = initialTime;
            lock (running) running.Remove(this);
            if (wasActive) stopped?.Invoke(this);
        }
        /// <summary>
        /// Evaluate does nothing in this stub. In Unity it evaluates the timeline at the current
        /// time and applies it to the bound objects.
        /// </summary>
        public void Evaluate() { }

        // The markers passed this frame go to the notification receivers on the director's object.
        void Notify(double from, double to)
        {
            if (playableAsset == null || to <= from) return;
            var notes = new List<INotification>();
            playableAsset.CollectNotifications(from, to, notes);
            foreach (var n in notes)
                foreach (var c in GetComponents<Component>())
                    if (c is INotificationReceiver r) r.OnNotify(default, n, null);
        }

        static void Tick()
        {
            PlayableDirector[] list;
            lock (running) list = running.ToArray();
            foreach (var d in list)
            {
                if (d == null) { lock (running) running.Remove(d); continue; }
                if (d.state != PlayState.Playing || !d.isActiveAndEnabled || d.timeUpdateMode == DirectorUpdateMode.Manual) continue;
                double before = d.time;
                // DSPClock advances by Time.deltaTime here, the same as GameTime. In Unity it
                // follows the audio system's clock.
                d.time += d.timeUpdateMode == DirectorUpdateMode.UnscaledGameTime ? Time.unscaledDeltaTime : Time.deltaTime;
                double len = d.duration;
                d.Notify(before, Math.Min(d.time, len));
                if (d.time < len) continue;
                switch (d.extrapolationMode)
                {
                    case DirectorWrapMode.Loop: d.time = len > 0 ? d.time % len : 0; break;
                    case DirectorWrapMode.Hold: d.time = len; break;
                    default: d.Stop(); break;
                }
            }
        }
    }
}
