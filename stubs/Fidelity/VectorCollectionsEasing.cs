// Stand-in for the studio library's small math and collection helpers (Fidelity.VectorExtensions, Fidelity.Collections, Fidelity.Easing).
using System.Collections.Generic;
using UnityEngine;

namespace Fidelity.VectorExtensions
{
    /// <summary>Copies of vectors with one component replaced, and component rearrangements.</summary>
    public static class VectorSwizzle
    {
        public static Vector3 WithX(this Vector3 v, float x) => new Vector3(x, v.y, v.z);
        public static Vector3 WithY(this Vector3 v, float y) => new Vector3(v.x, y, v.z);
        public static Vector3 WithZ(this Vector3 v, float z) => new Vector3(v.x, v.y, z);
        public static Vector2 WithX(this Vector2 v, float x) => new Vector2(x, v.y);
        public static Vector2 WithY(this Vector2 v, float y) => new Vector2(v.x, y);

        public static Vector2 SwizzleXY(this Vector3 v) => new Vector2(v.x, v.y);
        public static Vector2 SwizzleXY(this Vector2 v) => new Vector2(v.x, v.y);
        public static Vector2 SwizzleXZ(this Vector3 v) => new Vector2(v.x, v.z);
        public static Vector3 SwizzleX0Z(this Vector3 v) => new Vector3(v.x, 0f, v.z);
        public static Vector3 SwizzleX0Y(this Vector3 v) => new Vector3(v.x, 0f, v.y);
    }
}

namespace Fidelity.Collections
{
    /// <summary>In-place Fisher-Yates shuffles drawing from the engine's random numbers.</summary>
    public static class Shuffle
    {
        public static void ShuffleArray<T>(this T[] array) => ShuffleList(array);

        public static void ShuffleList<T>(this IList<T> list)
        {
            if (list == null) return;
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Random.Range(0, i + 1);
                T tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
        }
    }
}

namespace Fidelity.Easing
{
    public enum EasingType
    {
        Linear
    }
}
