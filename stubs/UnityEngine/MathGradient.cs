// Stand-in for the Unity engine (UnityEngine math: Gradient and its keys): plain working color gradient.
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum GradientMode
    {
        Blend = 0,
        Fixed = 1
    }

    [Serializable, JsonObject(MemberSerialization.Fields)]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable, JsonObject(MemberSerialization.Fields)]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    // Colors and alphas are interpolated separately between their keys; outside the keys the end value holds.
    [Serializable, JsonObject(MemberSerialization.OptIn)]
    public class Gradient : IEquatable<Gradient>
    {
        private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        [JsonProperty]
        public GradientMode mode { get; set; } = GradientMode.Blend;

        [JsonProperty]
        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])m_ColorKeys.Clone();
            set
            {
                m_ColorKeys = (GradientColorKey[])(value ?? new GradientColorKey[0]).Clone();
                Array.Sort(m_ColorKeys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        [JsonProperty]
        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])m_AlphaKeys.Clone();
            set
            {
                m_AlphaKeys = (GradientAlphaKey[])(value ?? new GradientAlphaKey[0]).Clone();
                Array.Sort(m_AlphaKeys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            int n = m_ColorKeys.Length;
            if (n > 0)
            {
                int i = Segment(n, k => m_ColorKeys[k].time, time, out float t);
                c = i < 0 ? m_ColorKeys[0].color : i >= n - 1 ? m_ColorKeys[n - 1].color
                    : mode == GradientMode.Fixed ? m_ColorKeys[i + 1].color : Color.LerpUnclamped(m_ColorKeys[i].color, m_ColorKeys[i + 1].color, t);
            }
            float alpha = 1f;
            n = m_AlphaKeys.Length;
            if (n > 0)
            {
                int i = Segment(n, k => m_AlphaKeys[k].time, time, out float t);
                alpha = i < 0 ? m_AlphaKeys[0].alpha : i >= n - 1 ? m_AlphaKeys[n - 1].alpha
                    : mode == GradientMode.Fixed ? m_AlphaKeys[i + 1].alpha : Mathf.LerpUnclamped(m_AlphaKeys[i].alpha, m_AlphaKeys[i + 1].alpha, t);
            }
            c.a = alpha;
            return c;
        }

        // Index of the key that starts the segment holding time (-1 before the first, n-1 after the last).
        private static int Segment(int n, Func<int, float> timeOf, float time, out float t)
        {
            t = 0f;
            if (time <= timeOf(0)) return -1;
            if (time >= timeOf(n - 1)) return n - 1;
            int i = 0;
            while (time > timeOf(i + 1)) i++;
            float span = timeOf(i + 1) - timeOf(i);
            t = span > 0f ? (time - timeOf(i)) / span : 1f;
            return i;
        }

        public bool Equals(Gradient other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            if (mode != other.mode || m_ColorKeys.Length != other.m_ColorKeys.Length || m_AlphaKeys.Length != other.m_AlphaKeys.Length) return false;
            for (int i = 0; i < m_ColorKeys.Length; i++)
                if (!m_ColorKeys[i].color.Equals(other.m_ColorKeys[i].color) || m_ColorKeys[i].time != other.m_ColorKeys[i].time) return false;
            for (int i = 0; i < m_AlphaKeys.Length; i++)
                if (m_AlphaKeys[i].alpha != other.m_AlphaKeys[i].alpha || m_AlphaKeys[i].time != other.m_AlphaKeys[i].time) return false;
            return true;
        }

        public override bool Equals(object o) => o is Gradient g && Equals(g);
        public override int GetHashCode() => m_ColorKeys.Length ^ (m_AlphaKeys.Length << 4);
    }
}
