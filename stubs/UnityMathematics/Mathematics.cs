// Stand-in for Unity.Mathematics (the DOTS math package): plain working vector types and math functions.
using System;

namespace Unity.Mathematics
{
    /// <summary>
    /// Types compare component by component, and quaternion converts both ways with
    /// UnityEngine.Quaternion through the four components of its float4. Random advances its
    /// xorshift state once when built, so with seed s the first NextFloat uses the state one step
    /// after s. The top 23 bits of that word, divided by 2^23, give a value below 1.
    /// </summary>
    [Serializable]
    public struct int2 : IEquatable<int2>
    {
        public int x;
        public int y;

        public int2(int x, int y) { this.x = x; this.y = y; }

        public static int2 operator +(int2 a, int2 b) => new int2(a.x + b.x, a.y + b.y);
        public static int2 operator -(int2 a, int2 b) => new int2(a.x - b.x, a.y - b.y);
        public static int2 operator -(int2 a) => new int2(-a.x, -a.y);

        public bool Equals(int2 other) => x == other.x && y == other.y;
        public override bool Equals(object o) => o is int2 v && Equals(v);
        public override int GetHashCode() => x * 397 ^ y;
        public override string ToString() => $"int2({x}, {y})";
    }

    [Serializable]
    public struct int3 : IEquatable<int3>
    {
        public int x;
        public int y;
        public int z;

        public int3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }

        public int2 xy { get => new int2(x, y); set { x = value.x; y = value.y; } }

        public bool Equals(int3 other) => x == other.x && y == other.y && z == other.z;
        public override bool Equals(object o) => o is int3 v && Equals(v);
        public override int GetHashCode() => (x * 397 ^ y) * 397 ^ z;
        public override string ToString() => $"int3({x}, {y}, {z})";
    }

    [Serializable]
    public struct float4 : IEquatable<float4>
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public float4(float v) { x = v; y = v; z = v; w = v; }

        // A scalar fills all four components.
        public static implicit operator float4(float v) => new float4(v);

        public bool Equals(float4 other) => x == other.x && y == other.y && z == other.z && w == other.w;
        public override bool Equals(object o) => o is float4 v && Equals(v);
        public override int GetHashCode() => ((x.GetHashCode() * 397 ^ y.GetHashCode()) * 397 ^ z.GetHashCode()) * 397 ^ w.GetHashCode();
        public override string ToString() => $"float4({x}f, {y}f, {z}f, {w}f)";
    }

    [Serializable]
    public struct quaternion : IEquatable<quaternion>
    {
        public float4 value;

        public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }

        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);

        public static implicit operator UnityEngine.Quaternion(quaternion q) => new UnityEngine.Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);
        public static implicit operator quaternion(UnityEngine.Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);

        public bool Equals(quaternion other) => value.Equals(other.value);
        public override bool Equals(object o) => o is quaternion q && Equals(q);
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => $"quaternion({value.x}f, {value.y}f, {value.z}f, {value.w}f)";
    }

    // Xorshift32 generator; the seed must not be zero.
    [Serializable]
    public struct Random
    {
        public uint state;

        public Random(uint seed)
        {
            if (seed == 0) throw new ArgumentException("Seed must be non-zero", nameof(seed));
            state = seed;
            NextState();
        }

        private uint NextState()
        {
            uint t = state;
            state ^= state << 13;
            state ^= state >> 17;
            state ^= state << 5;
            return t;
        }

        // Uniform in [0, 1).
        public float NextFloat() => (NextState() >> 9) / 8388608f;
    }

    public static class math
    {
        public static float max(float x, float y) => float.IsNaN(y) || x > y ? x : y;
        public static int max(int x, int y) => x > y ? x : y;
    }
}
