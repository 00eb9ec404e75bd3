using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Vector2 = UnityEngine.Vector2;
using System;

namespace QUAMETIX {
	public class Geometry {
		private const float PI = Mathf.PI;

		/// <summary>
		/// Closes the ring: the last vertex links back to the first, so 4 points give 4 edges. An
		/// empty array gives no edges.
		/// </summary>
		private static List<Edge> ComputeEdges(Vector2[] convexHull) {
			List<Edge> edges = new List<Edge>();
			for(int i = 0; i < convexHull.Length; i++) {
				edges.Add(new Edge(convexHull[i], convexHull[(i + 1) % convexHull.Length]));
			}
			return edges;
		}
		private static void DrawEdge(Edge edge, Color color) {
			Debug.DrawLine(new Vector3(edge.p.x, edge.p.y), new Vector3(edge.q.x, edge.q.y), color);
		}
		private static void DrawPoint(float x, float y, float size, Color color) {
			Debug.DrawLine(new Vector3(x + size / 2, y), new Vector3(x - size / 2, y), color);
			Debug.DrawLine(new Vector3(x, y + size / 2), new Vector3(x, y - size / 2), color);
		}

		/// <summary>
		/// A segment with cached bounds and the line y = m*x + b; m and b are unused by the shown
		/// intersection code.
		/// </summary>
		public struct Edge {
			public Vector2 p;
			public Vector2 q;


			public float xmin;
			public float xmax;
			public float ymin;
			public float ymax;

			public float m;
			public float b;

			public bool isTop;
			public bool isRight;

			public Edge(Vector2 p, Vector2 q) {
				this.p = p;
				this.q = q;

				xmin = Mathf.Min(p.x, q.x);
				xmax = Mathf.Max(p.x, q.x);
				ymin = Mathf.Min(p.y, q.y);
				ymax = Mathf.Max(p.y, q.y);

				// A vertical edge (p.x == q.x) divides by zero, giving infinity or NaN for m and
				// b, with no exception.
				m = (q.y - p.y) / (q.x - p.x);
				b = p.y - m * p.x;

				isTop = p.x > q.x;
				isRight = p.y > q.y;
			}
		}

		/// <summary>Get the center ("centroid") of the specified polygon, represented as an array of Vector2s.
		/// Easily done for regular shapes, but not so for irregular polygons.</summary>
		/// <param name="polygon">Vector2[] representing points of a polygon.</param>
		/// <returns>Vector2 representing the centroid ("center") of the polygon. Generally derived by averaging coordinates.</returns>
		public static Vector2 GetCentroid(Vector2[] polygon) {
			// Mean of the vertices, not the area centroid; uneven vertex spacing pulls it toward
			// dense points. An empty array divides by zero, giving NaN.
			Vector2 centroid = Vector2.zero;
			for(int j = 0; j < polygon.Length; j++) {
				centroid += polygon[j];
			}

			return centroid / polygon.Length;
		}
		#region Rotation
		/// <summary>Rotate a point in 2D space, represented as Vector2, around the specified pivot (another Vector2) by the specified angle.</summary>
		/// <param name="pivot">Vector2 point (an object) to rotate around (like a rotation center).</param>
		/// <param name="a">Angle to rotate by, in radians.</param>
		/// <param name="p">Vector2 Point (a random point in 2D space) to rotate around the pivot object specified in param #1.</param>
		/// <returns>(Vector2) representing a new point, the one resulting from rotating param #3 around object specified in param #1.</returns>
		public static Vector2 RotatePoint(Vector2 pivot, float a, Vector2 p) {
			// Positive angles turn counter-clockwise in a y-up frame: rotating (1,0) about the
			// origin by PI/2 gives (0,1).
			float s = Mathf.Sin(a);
			float c = Mathf.Cos(a);

			// translate point back to origin:
			p.x -= pivot.x;
			p.y -= pivot.y;

			// rotate point
			float xnew = p.x * c - p.y * s;
			float ynew = p.x * s + p.y * c;

			// translate point back:
			p.x = xnew + pivot.x;
			p.y = ynew + pivot.y;
			return p;
		}
		#endregion

		#region Intersections
		/// <summary>Check if 2 line segments, specified by params #1-4 intersect, and if so, write the point at which they intersect.</summary>
		/// <param name="line1p1">First point of the first line segment.</param>
		/// <param name="line1p2">Second point of the first line segment (together with first point, forms 1st line segment).</param>
		/// <param name="line2p1">First point of the second line segment.</param>
		/// <param name="line2p2">Second point of the second line segment (together with first point, forms 2nd line segment).</param>
		/// <param name="point">(out Vector2) Point where the 2 input lines intersect; zero if no intersection.</param>
		/// <returns>(bool) true if the segments intersect; false if they don't, or are parallel or collinear.</returns>
		public static bool LinesIntersect(Vector2 line1p1, Vector2 line1p2, Vector2 line2p1, Vector2 line2p2, out Vector2 point) {
			point = Vector2.zero;
			Func<Vector2, Vector2, float> cross = (v, w) => v.x * w.y - v.y * w.x;
			Vector2 p = line1p1;
			Vector2 q = line2p1;
			Vector2 r = line1p2 - line1p1;
			Vector2 s = line2p2 - line2p1;

			// t and u are computed before the zero check; when cross(r, s) is 0 they are infinite
			// or NaN, but the early returns below keep them from being used.
			float t = cross(q - p, s) / cross(r, s);
			float u = cross(q - p, r) / cross(r, s);

			if(cross(r, s) == 0 && cross(q - p, r) == 0) { // "If ... the two lines are collinear"
				return false;
			}

			if(cross(r, s) == 0) { // "If ... the two lines are parallel"
				return false;
			}
			// Endpoints count as hits (0 and 1 inclusive), so a ray through a vertex can match
			// both adjoining edges.
			if(t >= 0 && t <= 1 && u >= 0 && u <= 1) {
				point = p + r * t;
				return true;
			} else {
				return false;
			}
		}
		#endregion

		/// <summary>Get the bounds of the specified polygon, i.e.: minima and maxima of both axes, in the form of a rectangle/Bounds, takes Vector2 arrays to work with.</summary>
		/// <param name="polygon">Vector2 array of points in 2D space that construct the polygon we are trying to find the rectangular bounds for.</param>
		/// <returns>(Bounds) rectangle bounding the polygon.</returns>
		public static Bounds GetBounds(Vector2[] polygon) {
			// Starts as a zero-size Bounds at the first point, so only the polygon's points are
			// included; an empty array gives a zero-size Bounds at the origin.
			Bounds b = polygon.Length > 0 ? new Bounds(polygon[0], Vector3.zero) : new Bounds();
			foreach(var point in polygon) {
				b.Encapsulate(point);
			}
			return b;
		}

		public struct InteriorSquare {
			public Vector2 p1, p2, p3, p4;
			public Vector2 centroid;
			public float diagonal;
			public float diagonalAngle;
			public float sideLength;
		}

		/// <summary>Find the largest square that fully fits inside the specified polygon. It casts a straight line through the polygon's centroid
		/// and turns it in 180 steps over half a turn, measuring at each step the distance between the two points where the line meets the polygon's edge.
		/// The shortest of these lines through the centroid is taken as the diagonal of the largest square that fits into the polygon. It also returns the 
		/// corners of that square, as well as the diagonal length and length of a side of the square.</summary>
		/// <param name="polygon">Array of Vector2 points from which we want to find the largest interior square. Generally, the convex hull of our flat, detected plane.</param>
		/// <returns>(InteriorSquare) object containing data about the square, such as the points where its diagonal intersects polygon's edge, as well as the size of the diagonal 
		/// and the side length.</returns>
		public static InteriorSquare GetLargestInteriorSquare(Vector2[] polygon) {
			Vector2 centroid = GetCentroid(polygon);

			// Rays are 100 units long; any polygon edge farther than that from the centroid is
			// missed and that angle is skipped.
			float maxDist = 100;
			List<Edge> edges = ComputeEdges(polygon);

			// 180 steps over PI gives a 1-degree step; float accumulation means the final t == PI
			// sample may or may not run.
			float delta = 180;

			float bestD = float.MaxValue;
			float a = 0;
			for(float t = 0; t <= PI; t += PI / delta) {
				bool hit1 = false;
				bool hit2 = false;
				Vector2 h1 = Vector2.zero;
				Vector2 h2 = Vector2.zero;


				Vector2 r1 = new Vector2(Mathf.Cos(t) * maxDist, Mathf.Sin(t) * maxDist);
				Vector2 r2 = new Vector2(Mathf.Cos(t + PI) * maxDist, Mathf.Sin(t + PI) * maxDist);
				// Breaks on the first hit for each ray, which assumes a convex polygon where each
				// ray leaves the shape only once.
				foreach(Edge edge in edges) {
					Vector2 point;
					if(LinesIntersect(centroid, centroid + r1, edge.p, edge.q, out point)) {
						hit1 = true;
						h1 = point;
					}
					if(LinesIntersect(centroid, centroid + r2, edge.p, edge.q, out point)) {
						hit2 = true;
						h2 = point;
					}
					if(hit1 && hit2) break;
				}
				// Angles where either ray misses are ignored; if every angle misses, bestD stays
				// float.MaxValue and the corners come out infinite.
				if(hit1 && hit2) {
					float d = Vector2.Distance(h1, h2);
					if(d < bestD) {
						bestD = d;
						a = t;
					}
				}

			}
			// The square's corners lie on the shortest chord: p1 and p3 at its ends, p2 and p4 a
			// quarter turn around, giving side = diagonal / sqrt(2).
			Vector2 p1 = centroid + new Vector2(Mathf.Cos(a) * (bestD / 2), Mathf.Sin(a) * (bestD / 2));
			Vector2 p2 = centroid + new Vector2(Mathf.Cos(a + (PI / 2)) * (bestD / 2), Mathf.Sin(a + (PI / 2)) * (bestD / 2));
			Vector2 p3 = centroid + new Vector2(Mathf.Cos(a + PI) * (bestD / 2), Mathf.Sin(a + PI) * (bestD / 2));
			Vector2 p4 = centroid + new Vector2(Mathf.Cos(a - (PI / 2)) * (bestD / 2), Mathf.Sin(a - (PI / 2)) * (bestD / 2));
			return new InteriorSquare {
				p1 = p1, p2 = p2, p3 = p3, p4 = p4,
				centroid = centroid,
				diagonal = bestD,
				diagonalAngle = a,
				sideLength = Vector2.Distance(p1, p2)
			};
		}

		/// <summary>Find the largest axis-aligned square that fully fits inside the specified polygon. It starts by drawing an imaginary straight line angle that intersects 
		/// both the polygon's edge and it's centroid. It aligns these lines for axis-alignment (like x and y axis in regular 2D coordinate system). Then it measures the distance 
		/// of each line. The shortest diagonal, measured through the centroid, acros the polygon, is  the diagonal of the largest square that fits into the polygon. It also 
		/// returns the points at the intersections of these square's diagonal with the polygon edge, as well as that diagonal length and length of a side of the square.</summary>
		/// <param name="polygon">Array of Vector2 points from which we want to find the largest axis-aligned interior square. Generally, the convex hull of our flat, detected plane.</param>
		/// <returns>(InteriorSquare) object containing data about the square, such as the points where its diagonal intersects polygon's edge, as well as the size of the diagonal 
		/// and the side length.</returns>
		public static InteriorSquare GetLargestInteriorAxisAlignedSquare(Vector2[] polygon) {
			Vector2 centroid = GetCentroid(polygon);

			float maxDist = 100;
			List<Edge> edges = ComputeEdges(polygon);

			float bestD = float.MaxValue;
			float best = 0;

			// Rays at 45-degree steps make the square's diagonals diagonal, so its sides line up
			// with the x and y axes.
			const float desiredStartingAngle = PI / 4;

			bool hit1 = false, hit2 = false, hit3 = false, hit4 = false;
			Vector2 h1 = Vector2.zero, h2 = Vector2.zero, h3 = Vector2.zero, h4 = Vector2.zero;

			Vector2 r1 = new Vector2(Mathf.Cos(desiredStartingAngle) * maxDist, Mathf.Sin(desiredStartingAngle) * maxDist);
			Vector2 r2 = new Vector2(Mathf.Cos(desiredStartingAngle + PI) * maxDist, Mathf.Sin(desiredStartingAngle + PI) * maxDist);
			Vector2 r3 = new Vector2(Mathf.Cos(desiredStartingAngle + PI / 2) * maxDist, Mathf.Sin(desiredStartingAngle + PI / 2) * maxDist);
			Vector2 r4 = new Vector2(Mathf.Cos(desiredStartingAngle + 1.5f * PI) * maxDist, Mathf.Sin(desiredStartingAngle + 1.5f * PI) * maxDist);

			foreach(Edge edge in edges) {
				Vector2 point;
				if(LinesIntersect(centroid, centroid + r1, edge.p, edge.q, out point)) {
					hit1 = true;
					h1 = point;
				}
				if(LinesIntersect(centroid, centroid + r2, edge.p, edge.q, out point)) {
					hit2 = true;
					h2 = point;
				}
				if(LinesIntersect(centroid, centroid + r3, edge.p, edge.q, out point)) {
					hit3 = true;
					h3 = point;
				}
				if(LinesIntersect(centroid, centroid + r4, edge.p, edge.q, out point)) {
					hit4 = true;
					h4 = point;
				}
				if(hit1 && hit2 && hit3 && hit4) break;
			}
			if(hit1 && hit2 && hit3 && hit4) {

				float diag1 = (h1 - centroid).magnitude;
				float diag2 = (h2 - centroid).magnitude;
				float diag3 = (h3 - centroid).magnitude;
				float diag4 = (h4 - centroid).magnitude;

				float minDiagonal = Mathf.Min(diag1, diag2, diag3, diag4);

				// The shortest half-diagonal sets the size, so the square fits in its tightest
				// direction: half-lengths 3, 4, 5, 6 give a diagonal of 6.
				bestD = minDiagonal * 2;
				// Exact float comparison works because minDiagonal is one of these same values; if
				// two are equal, the earlier branch wins.
				if(minDiagonal == diag1) {
					best = desiredStartingAngle;
				} else if(minDiagonal == diag2) {
					best = desiredStartingAngle + PI;
				} else if(minDiagonal == diag3) {
					best = desiredStartingAngle + PI / 2;
				} else if(minDiagonal == diag4) {
					best = desiredStartingAngle + 3 * PI / 2;
				}

			}
			// If any ray missed, best is 0 and bestD is float.MaxValue, so the corners are
			// infinite.
			float a = best;
			Vector2 p1 = centroid + new Vector2(Mathf.Cos(a) * (bestD / 2), Mathf.Sin(a) * (bestD / 2));
			Vector2 p2 = centroid + new Vector2(Mathf.Cos(a + (PI / 2)) * (bestD / 2), Mathf.Sin(a + (PI / 2)) * (bestD / 2));
			Vector2 p3 = centroid + new Vector2(Mathf.Cos(a + PI) * (bestD / 2), Mathf.Sin(a + PI) * (bestD / 2));
			Vector2 p4 = centroid + new Vector2(Mathf.Cos(a - (PI / 2)) * (bestD / 2), Mathf.Sin(a - (PI / 2)) * (bestD / 2));
			return new InteriorSquare {
				p1 = p1, p2 = p2, p3 = p3, p4 = p4,
				centroid = centroid,
				diagonal = bestD,
				diagonalAngle = a,
				sideLength = Vector2.Distance(p1, p2)
			};
		}
		public struct RotatedRectangle {
			public Rect rect;
			public float rotation;
			public Vector2 pivot;
		}

		/// <summary>Find a rectangle that fully fits around the specified points, aligned with the convex hull edge that gives the largest bounding area.</summary>
		/// <param name="points">Points that we want to find a rectangle around.</param>
		/// <returns>RotatedRectangle object containing information about the bounds of the largest axis-aligned rectangle
		/// it could find, information about the angle of rotation of that rectangle, and the pivot of that rotation.</returns>
		public static RotatedRectangle GetRectangleContainingAllPoints(Vector2[] points) {
			Vector2 centroid = GetCentroid(points);

			// "Screen orientation" of the convex hull
			var hullPoints = new List<Vector2>();
			// Gift wrapping starts at the leftmost point, which is always on the hull.
			Vector2 pointOnHull = Vector2.positiveInfinity;
			foreach(var p in points) {
				if(p.x < pointOnHull.x) {
					pointOnHull = p;
				}
			}
			bool hull = false;
			while(hull == false) {
				hullPoints.Add(pointOnHull);
				var endpoint = points.First();
				foreach(var p in points) {
					float x0 = pointOnHull.x;
					float y0 = pointOnHull.y;
					float x1 = endpoint.x;
					float y1 = endpoint.y;
					float x2 = p.x;
					float y2 = p.y;
					// The sign of this cross product decides the turn; any point on the positive
					// side replaces the candidate, and collinear ties go to the farther point so
					// middle points are skipped.
					float cross = ((y2 - y1) * (x1 - x0)) - ((y1 - y0) * (x2 - x1));
					bool determinesConvexHull = cross > 0;
					bool isCollinear = cross == 0;
					if(endpoint == pointOnHull | determinesConvexHull | (isCollinear && Vector2.Distance(pointOnHull, p) > Vector2.Distance(pointOnHull, endpoint))) {
						endpoint = p;
					}
				}
				pointOnHull = endpoint;
				// Finishes once the walk returns to the start; duplicate or NaN points can keep it
				// from reaching the start, so the loop never ends.
				if(pointOnHull == hullPoints.First()) {
					hull = true;
				}
			}

			float bestArea = 0;
			Bounds bestBounds = new Bounds();
			float bestAngle = 0;

			for(int i = 0; i < hullPoints.Count; i++) {
				var p1 = hullPoints[i];
				var p2 = hullPoints[(i + 1) % hullPoints.Count];
				float angle = Mathf.Atan2(p2.y - p1.y, p2.x - p1.x);
				// Rotating by minus each edge's angle lines that edge up with the x axis; the bounds
				// then form a rectangle flush with the edge.
				var r = GetBounds(hullPoints.Select(p => RotatePoint(centroid, -angle, p)).ToArray());
				var area = r.size.x * r.size.y;
				// Keeps the largest area, not the smallest; bestArea starts at 0, so if every area
				// is 0 the result is a zero-size rect.
				if(area > bestArea) {
					bestArea = area;
					bestBounds = r;
					bestAngle = angle;
				}
			}

			// The rect is in rotated space: turn it by rotation about pivot to get back to world
			// space.
			var rect = new Rect(bestBounds.min, bestBounds.size);
			return new RotatedRectangle {
				rect = rect,
				rotation = bestAngle,
				pivot = centroid
			};
		}

		/// <summary>Fit an inner rectangle into an outer one: the inner rectangle is scaled so that its shorter side matches the outer rectangle's
		/// shorter side, centered on the outer rectangle, and turned a quarter turn if the two rectangles have different orientations (landscape vs portrait).</summary>
		/// <param name="outerRectangle">The rectangle we are trying to fit the inner rectangle into.</param>
		/// <param name="outerRectangleOrientation">Set this parameter to specify orientation in which we want to fit the inner rectangle into the outer one. I.e.: if set to room 
		/// centroid orientation angle, the inner rectangle will be aligned with the length of the room/y-axis of the room. If set to Vector3.up.z, inner rectangle will be aligned with
		/// standard x and y axes in 2D top-down view.</param>
		/// <param name="innerRectangle">The rectangle we are trying to fit into the outer one; we scale & move this to fit.</param>
		/// <returns>(RotatedRectangle) the scaled and centered inner rectangle, its rotation and its pivot.</returns>
		public static RotatedRectangle ScaleAndRotateRectangleToFit(Rect outerRectangle, float outerRectangleOrientation, Rect innerRectangle) {
			float o = 0;
			// A quarter turn is added when one rectangle is landscape and the other portrait; a
			// square (difference 0) gets sign 0, so it almost always differs and is turned.
			o = outerRectangleOrientation + (Mathf.Sign(outerRectangle.width - outerRectangle.height) == Mathf.Sign(innerRectangle.width - innerRectangle.height) ? 0 : PI / 2);


			// Matches shorter sides: outer 4x10 and inner 1x3 give ratio 4, so the inner becomes
			// 4x12 and may stick out past the longer side. A zero-size inner side divides by zero.
			float ratio = Mathf.Min(outerRectangle.width, outerRectangle.height) / Mathf.Min(innerRectangle.width, innerRectangle.height);
			innerRectangle.width *= ratio;
			innerRectangle.height *= ratio;
			// Centre is set after scaling, because changing width and height keeps the min corner
			// fixed and moves the center.
			innerRectangle.center = outerRectangle.center;

			return new RotatedRectangle {
				rect = innerRectangle,
				rotation = o,
				pivot = innerRectangle.center
			};
		}
	}
}
