/*
 * Plane and rounding helpers. ProjectPointOnPlane uses the signed distance and a rescaled normal
 * to move a point onto a plane.
 */
using System;
using UnityEngine;

namespace Boardgame
{
	public static class MathUtils
	{

		public static Vector3 ProjectPointOnPlane(Vector3 planeNormal, Vector3 planePoint, Vector3 point)
		{
			float distance;
			Vector3 translationVector;

			distance = SignedDistancePlanePoint(planeNormal, planePoint, point);

			distance *= -1;

			translationVector = SetVectorLength(planeNormal, distance);

			return point + translationVector;
		}

		public static float SignedDistancePlanePoint(Vector3 planeNormal, Vector3 planePoint, Vector3 point)
		{
			return Vector3.Dot(planeNormal, (point - planePoint));
		}

		public static Vector3 SetVectorLength(Vector3 vector, float size)
		{
			Vector3 vectorNormalized = Vector3.Normalize(vector);
			return vectorNormalized *= size;
		}

		public static int RoundToInt(float fVal)
		{
			float fFrac = fVal > 0f ? 0.5f : -0.5f;
			// Adds half away from zero, then the cast truncates toward zero. So 2.5 gives 3, -2.5
			// gives -3, and -2.4 gives (int)-2.9 = -2.
			return (int)(fVal + fFrac);
		}
	}
}
