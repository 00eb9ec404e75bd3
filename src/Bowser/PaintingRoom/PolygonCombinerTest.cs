/*
 * Draws editor gizmos for two polygons: yellow crosses at each polygon's centre, an orange cross
 * midway between them, and the gray outline of the convex hull of both polygons' world points.
 */
namespace Bowser.PaintingRoom
{
    using System.Collections.Generic;
    using UnityEngine;

    public class PolygonCombinerTest : MonoBehaviour
    {
        public PolygonTransform a;
        public PolygonTransform b;

        public bool reverseA;
        public bool reverseB;
        public bool sort = true;
        public bool visualise = true;

        public void OnDrawGizmos()
        {
            if (visualise == false)
            {
                return;
            }

            var center = Vector2.Lerp(a.center, b.center, 0.5f);

            Gizmos.color = Color.yellow;
            DrawCross(a.center, 0.1f);
            DrawCross(b.center, 0.1f);
            Gizmos.color = new Color(1f, 0.5f, 0f);
            DrawCross(center, 0.1f);
            Gizmos.color = Color.gray;

            List<Vector2> v = new List<Vector2>(a.points.Length + b.points.Length);
            v.AddRange(a.points);
            v.AddRange(b.points);
            // Uses the world points as each PolygonTransform last stored them, so they reflect its
            // most recent UpdateWorldPoints call.
            var hull = ConvexHull.ComputeConvexHull(v, null, true);

            int count = hull.Count;
            for (int i = 0; i < count; i++)
            {
                var pos = hull[i];
                // The modulo joins the last hull point back to the first, closing the outline.
                var pos2 = hull[(i + 1 + count) % count];
                Gizmos.DrawLine(pos, pos2);
            }
        }

        /// <summary>
        /// Draws a plus sign at p in the XY plane, reaching size in each direction.
        /// </summary>
        private void DrawCross(Vector3 p, float size)
        {
            Gizmos.DrawLine(p + Vector3.up * size, p - Vector3.up * size);
            Gizmos.DrawLine(p + Vector3.right * size, p - Vector3.right * size);
        }
    }
}
