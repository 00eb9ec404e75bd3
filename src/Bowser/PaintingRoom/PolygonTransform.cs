/*
 * Editor polygon defined by localPoints in the object's own space. Helpers lay the points on a
 * unit circle or centre them, and gizmo drawing refreshes the world-space copies held in points
 * and center.
 */
namespace Bowser.PaintingRoom
{
    using InspectorToolkit;
    using UnityEngine;

    public class PolygonTransform : MonoBehaviour
    {
        public int count = 8;
        public Color color;

        public Vector2[] localPoints;
        public Vector2[] points;
        public Vector2 center;

        public bool opposite = false;

        public void UpdateWorldPoints()
        {
            // Reallocates only when the point count has changed, so repeated gizmo calls reuse the
            // array.
            if (points == null || points.Length != localPoints.Length)
            {
                points = new Vector2[localPoints.Length];
            }
            Transform tr = transform;
            for (int i = 0; i < localPoints.Length; i++)
            {
                // Each 2D point is transformed as (x, y, 0) and stored back as 2D, dropping the
                // world z.
                points[i] = tr.TransformPoint(localPoints[i]);
            }
            center = tr.position;
        }

        [ButtonMethod(drawOrder: ButtonMethodDrawOrder.BeforeInspector)]
        public void SetToCircle()
        {
            localPoints = new Vector2[count];

            // Under opposite the step is negative, which winds the points clockwise instead of
            // counter-clockwise.
            float angleStep = 360f / count * (opposite ? -1 : 1);

            for (int i = 0; i < count; i++)
            {
                // Point i sits at i + 1 steps, so with count 8 the first point is at 45 degrees
                // and the last at 360, which is (1, 0).
                float angle = (angleStep + angleStep * i) * Mathf.Deg2Rad;
                float x = Mathf.Cos(angle);
                float y = Mathf.Sin(angle);
                localPoints[i] = new Vector2(x, y);
            }
        }

        [ButtonMethod(drawOrder: ButtonMethodDrawOrder.BeforeInspector)]
        public void Recenter()
        {
            Vector2 center = Vector2.zero;

            for (int i = 0; i < localPoints.Length; i++)
            {
                center += localPoints[i];
            }

            // Subtracting the average of all points moves their centroid to the local origin; with
            // no points both loops are skipped and nothing changes.
            center /= localPoints.Length;

            for (int i = 0; i < localPoints.Length; i++)
            {
                localPoints[i] -= center;
            }
        }

        private void OnDrawGizmos()
        {
            // Fewer than two points cannot form an edge, so nothing is drawn.
            if (localPoints == null || localPoints.Length < 2)
            {
                return;
            }
            UpdateWorldPoints();
            for (int i = 0, count = points.Length; i < count; i++)
            {
                Vector3 pos = points[i];
                // The modulo links the last point back to the first, closing the outline.
                Vector3 pos2 = points[(i + 1 + count) % count];

                Gizmos.color = color;
                Gizmos.DrawLine(pos, pos2);
            }
        }
    }
}
