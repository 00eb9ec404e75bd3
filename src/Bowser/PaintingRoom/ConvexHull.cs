using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Bowser.PaintingRoom
{
    /// <summary>
    /// Convex hull of a set of 2D points (Andrew's monotone chain), listed counter-clockwise
    /// without repeating the first point. Collinear points on the hull's edges are left out.
    /// </summary>
    public static class ConvexHull
    {
        /// <summary>A list whose indexer wraps around, so index Count is the first item again.</summary>
        public class CircularList<T> : IList<T>
        {
            private readonly List<T> items = new List<T>();

            public T this[int index]
            {
                get => items[Wrap(index)];
                set => items[Wrap(index)] = value;
            }

            private int Wrap(int index) => items.Count == 0 ? index : ((index % items.Count) + items.Count) % items.Count;

            public int Count => items.Count;
            public bool IsReadOnly => false;
            public void Add(T item) => items.Add(item);
            public void Clear() => items.Clear();
            public bool Contains(T item) => items.Contains(item);
            public void CopyTo(T[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);
            public int IndexOf(T item) => items.IndexOf(item);
            public void Insert(int index, T item) => items.Insert(index, item);
            public bool Remove(T item) => items.Remove(item);
            public void RemoveAt(int index) => items.RemoveAt(Wrap(index));
            public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
        }

        private static readonly Comparison<Vector2> ByXThenY = (a, b) => a.x != b.x ? a.x.CompareTo(b.x) : a.y.CompareTo(b.y);

        /// <summary>
        /// Fills output (a new list when null) with the hull of points and returns it. With
        /// sortInPlace a List input is sorted where it is; otherwise a sorted copy is used.
        /// </summary>
        public static CircularList<Vector2> ComputeConvexHull(IList<Vector2> points, CircularList<Vector2> output, bool sortInPlace)
        {
            output ??= new CircularList<Vector2>();
            output.Clear();
            if (points == null || points.Count == 0) return output;

            List<Vector2> sorted = sortInPlace && points is List<Vector2> list ? list : new List<Vector2>(points);
            sorted.Sort(ByXThenY);

            int n = sorted.Count;
            if (n < 3)
            {
                output.Add(sorted[0]);
                if (n == 2 && sorted[1] != sorted[0]) output.Add(sorted[1]);
                return output;
            }

            var hull = new Vector2[2 * n];
            int k = 0;
            for (int i = 0; i < n; i++)
            {
                while (k >= 2 && Cross(hull[k - 2], hull[k - 1], sorted[i]) <= 0f) k--;
                hull[k++] = sorted[i];
            }
            for (int i = n - 2, lower = k + 1; i >= 0; i--)
            {
                while (k >= lower && Cross(hull[k - 2], hull[k - 1], sorted[i]) <= 0f) k--;
                hull[k++] = sorted[i];
            }

            for (int i = 0; i < k - 1; i++) output.Add(hull[i]);
            return output;
        }

        private static float Cross(Vector2 o, Vector2 a, Vector2 b) => (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);
    }
}
