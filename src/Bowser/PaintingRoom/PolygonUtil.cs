/*
 * Holds static 2D polygon helpers. The point-in-polygon overloads all use the same even-odd ray
 * test, each over a different vertex container or coordinate type. PointToAngle turns an offset
 * into a 0 to 360 degree heading, and AngleComparer uses it to sort points by their angle around a
 * pivot. PolygonToString formats a vertex array as multi-line text.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Bowser.PaintingRoom
{
    public static class PolygonUtil
    {
        /// <summary>
        /// Returns if a point is inside a polygon.
        /// </summary>
        /// <param name="testPoint">Test point</param>
        /// <param name="polygon">Polygon-vertices</param>
        /// <returns>Point is inside polygon</returns>
        public static bool IsPointInPolygon(Vector2 testPoint, Vector2[] polygon, int polygonLength)
        {
            var isInside = false;
            // Starts with the closing edge, which runs from the last vertex to vertex 0.
            var previousVertex = polygonLength - 1;

            for (var vertex = 0; vertex < polygonLength; vertex++)
            {

                // Counts an edge only when one end is strictly below the test y and the other is
                // at or above it. A vertex lying exactly at the test y is therefore counted once,
                // not twice. Horizontal edges are never counted, so the division below never
                // divides by zero.
                if (((polygon[vertex].y < testPoint.y) && (polygon[previousVertex].y >= testPoint.y)) ||
                    ((polygon[previousVertex].y < testPoint.y) && (polygon[vertex].y >= testPoint.y)))
                {
                    // Finds the x where the edge meets the horizontal line through the point and
                    // counts the crossing if that x lies left of the point. Example: square
                    // (0,0),(2,0),(2,2),(0,2) with point (1,1). The edge from (0,2) to (0,0) meets
                    // at x=0, which is less than 1, so the result flips to true. The edge from
                    // (2,0) to (2,2) meets at x=2, which is not less than 1. All other edges are
                    // horizontal, so the final result is true.
                    if (polygon[vertex].x + ((testPoint.y - polygon[vertex].y) / (polygon[previousVertex].y - polygon[vertex].y)) * (polygon[previousVertex].x - polygon[vertex].x) < testPoint.x)
                    {
                        isInside = !isInside;
                    }
                }
                // The current vertex becomes the start of the next edge.
                previousVertex = vertex;
            }
            return isInside;
        }

        /// <summary>
        /// Returns if a point is inside a polygon.
        /// </summary>
        /// <param name="testPoint">Test point</param>
        /// <param name="polygon">Polygon-vertices</param>
        /// <returns>Point is inside polygon</returns>
        public static bool IsPointInPolygon(Vector2 testPoint, IList<Vector2> polygon, int polygonLength)
        {
            var isInside = false;
            var previousVertex = polygonLength - 1;
            for (var vertex = 0; vertex < polygonLength; vertex++)
            {

                if (((polygon[vertex].y < testPoint.y) && (polygon[previousVertex].y >= testPoint.y)) ||
                    ((polygon[previousVertex].y < testPoint.y) && (polygon[vertex].y >= testPoint.y)))
                {
                    if (polygon[vertex].x + ((testPoint.y - polygon[vertex].y) / (polygon[previousVertex].y - polygon[vertex].y)) * (polygon[previousVertex].x - polygon[vertex].x) < testPoint.x)
                    {
                        isInside = !isInside;
                    }
                }
                previousVertex = vertex;
            }
            return isInside;
        }

        /// <summary>
        /// Returns if a point is inside a polygon.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <param name="polygon">Polygon-vertices</param>
        /// <returns>Point is inside polygon</returns>
        public static bool IsPointInPolygon(int x, int y, IList<Vector2> polygon, int polygonLength)
        {
            var isInside = false;
            var previousVertex = polygonLength - 1;
            Vector2 v;
            // Reads the last vertex before the loop starts, so this overload needs polygonLength
            // of at least 1. Each vertex is then read once per step instead of indexing the list
            // repeatedly.
            Vector2 pv = polygon[previousVertex];

            for (var vertex = 0; vertex < polygonLength; vertex++)
            {
                v = polygon[vertex];
                if (((v.y < y) && (pv.y >= y)) ||
                    ((pv.y < y) && (v.y >= y)))
                {
                    if (v.x + ((y - v.y) / (pv.y - v.y)) * (pv.x - v.x) < x)
                    {
                        isInside = !isInside;
                    }
                }
                previousVertex = vertex;
                pv = polygon[previousVertex];
            }
            return isInside;
        }

        /// <summary>
        /// Returns if a point is inside a polygon.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <param name="polygon">Polygon-vertices</param>
        /// <returns>Point is inside polygon</returns>
        public static bool IsPointInPolygon(int x, int y, Vector2[] polygon, int polygonLength)
        {
            var isInside = false;
            var previousVertex = polygonLength - 1;
            for (var vertex = 0; vertex < polygonLength; vertex++)
            {

                if (((polygon[vertex].y < y) && (polygon[previousVertex].y >= y)) ||
                    ((polygon[previousVertex].y < y) && (polygon[vertex].y >= y)))
                {
                    if (polygon[vertex].x + ((y - polygon[vertex].y) / (polygon[previousVertex].y - polygon[vertex].y)) * (polygon[previousVertex].x - polygon[vertex].x) < x)
                    {
                        isInside = !isInside;
                    }
                }
                previousVertex = vertex;
            }
            return isInside;
        }

        /// <summary>
        /// Runs the same crossing test against the textureCoord of each PolygonPoint, so the test
        /// point must be in the same texture space.
        /// </summary>
        public static bool IsPointInPolygonOfPolygonPoints(Vector2 testPoint, PolygonPoint[] polygon, int polygonLength)
        {
            var isInside = false;
            var previousVertex = polygonLength - 1;
            for (var vertex = 0; vertex < polygonLength; vertex++)
            {

                if (((polygon[vertex].textureCoord.y < testPoint.y) && (polygon[previousVertex].textureCoord.y >= testPoint.y)) ||
                    ((polygon[previousVertex].textureCoord.y < testPoint.y) && (polygon[vertex].textureCoord.y >= testPoint.y)))
                {
                    if (polygon[vertex].textureCoord.x + ((testPoint.y - polygon[vertex].textureCoord.y) / (polygon[previousVertex].textureCoord.y - polygon[vertex].textureCoord.y)) * (polygon[previousVertex].textureCoord.x - polygon[vertex].textureCoord.x) < testPoint.x)
                    {
                        isInside = !isInside;
                    }
                }
                previousVertex = vertex;
            }
            return isInside;
        }

        /// <returns>0 to 360.</returns>
        public static float PointToAngle(Vector2 point)
        {
            // Atan2 gives -180 to 180 degrees; adding 360 and taking the remainder moves it into
            // [0, 360). Example: (0,-1) gives -90, then 270. (1,0) gives 0, then 360, then 0.
            return ((Mathf.Atan2(point.y, point.x) * Mathf.Rad2Deg) + 360) % 360;
        }

        /// <summary>
        /// Sorts points counterclockwise by their angle around the pivot, starting from the +x
        /// direction. Points with equal angles compare as equal whatever their distance from the
        /// pivot.
        /// </summary>
        public class AngleComparer : IComparer<Vector2>
        {
            private Vector2 pivotPoint;

            public AngleComparer(Vector2 pivotPoint)
            {
                this.pivotPoint = pivotPoint;
            }

            int IComparer<Vector2>.Compare(Vector2 a, Vector2 b)
            {
                var aAngleMap = a - pivotPoint;
                var bAngleMap = b - pivotPoint;

                var aAngle = PolygonUtil.PointToAngle(aAngleMap);
                var bAngle = PolygonUtil.PointToAngle(bAngleMap);

                return aAngle.CompareTo(bAngle);
            }
        }

        public struct PolygonShellResult
        {
            public int posIndex;
            public int negIndex;
        }

        /// <summary>
        /// Formats every point in the array at scale 1.
        /// </summary>
        public static string PolygonToString(Vector2[] points)
        {
            return PolygonToString(points, points.Length);
        }

        /// <summary>
        /// Writes a "[length] =" header line, then each point times scale on its own line,
        /// separated by commas, then a closing brace line. Example with length 2: the header, "
        /// (x0, y0),", " (x1, y1)", "}".
        /// </summary>
        public static string PolygonToString(Vector2[] points, int length, float scale = 1)
        {
            var str = new StringBuilder();
            str.AppendLine(string.Format("[{0}] =", length));

            for (var i = 0; i < length; i++)
            {
                if (i != 0)
                {
                    str.AppendLine(",");
                }
                str.Append(" ");
                str.Append(points[i] * scale);
            }
            str.AppendLine();
            str.Append("}");
            return str.ToString();
        }
    }

}
