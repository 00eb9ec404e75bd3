// Stand-in for the Unity Timeline package (signals): keeps signal assets and reactions with real UnityEvents; plays nothing.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Timeline
{
    public class SignalAsset : ScriptableObject
    {
    }

    public class SignalReceiver : MonoBehaviour
    {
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
