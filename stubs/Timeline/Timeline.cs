// Stand-in for the Unity Timeline package (signals): keeps signal assets and reactions with real UnityEvents; a timeline
// asset is its length and its signal markers (no tracks are played), which the director sends to its signal receivers.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public class SignalAsset : ScriptableObject
    {
    }

    /// <summary>A signal marker on a timeline: at its time the director's signal receiver runs the reaction to its asset.</summary>
    public class SignalEmitter : INotification
    {
        public double time;
        public SignalAsset asset;
    }

    public class TimelineAsset : PlayableAsset
    {
        public double length;
        public List<SignalEmitter> markers = new List<SignalEmitter>();
        public override double duration => length;
        public override void CollectNotifications(double from, double to, List<INotification> into)
        {
            foreach (var m in markers) if (m.time > from && m.time <= to) into.Add(m);
        }
    }

    public class SignalReceiver : MonoBehaviour, INotificationReceiver
    {
        public void OnNotify(Playable origin, INotification notification, object context)
        {
            if (notification is SignalEmitter e && e.asset != null) GetReaction(e.asset)?.Invoke();
        }

        readonly List<SignalAsset> m_Signals = new List<SignalAsset>();
        readonly List<UnityEvent> m_Events = new List<UnityEvent>();

        public int Count() => m_Signals.Count;

        public void AddReaction(SignalAsset asset, UnityEvent reaction)
        {
            if (asset == null) throw new System.ArgumentNullException(nameof(asset));
            if (m_Signals.Contains(asset)) throw new System.ArgumentException("SignalReceiver already contains a reaction for " + asset.name);
            m_Signals.Add(asset);
            m_Events.Add(reaction);
        }

        public UnityEvent GetReaction(SignalAsset key)
        {
            int index = m_Signals.IndexOf(key);
            return index < 0 ? null : m_Events[index];
        }

        public void Remove(SignalAsset asset)
        {
            int index = m_Signals.IndexOf(asset);
            if (index < 0) return;
            m_Signals.RemoveAt(index);
            m_Events.RemoveAt(index);
        }
    }
}
