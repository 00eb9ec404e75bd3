/*
 * Unity helper extensions for layers, components, CameraControlTypes flags and screen rectangles.
 * Bounds go through a chain: GetBoundsCorners gives nine world points, GetBoundsPointsOnScreen
 * projects them through a camera, GetBoundsCornersOnScreen reduces them to four rectangle corners
 * in a fixed order, and the size and center helpers read that order.
 */
using UnityEngine;
using Boardgame.NonVR.CameraControl;

namespace Boardgame
{
	public static class EngineExtensions
	{
		/// <summary>
		/// Puts the object and every child below it, active or not, on the given layer.
		/// </summary>
		public static void SetLayerRecursively(this GameObject gameObject, int layer)
		{
			gameObject.layer = layer;
			foreach (Transform child in gameObject.transform)
			{
				child.gameObject.SetLayerRecursively(layer);
			}
		}

		/// <summary>
		/// Only the first T that GetComponent returns is destroyed. Other components of the same
		/// type stay, and nothing happens if there is none.
		/// </summary>
		public static void DestroyComponent<T>(this GameObject gameObject) where T : Component
		{
			T comp = gameObject.GetComponent<T>();
			if(comp != null)
			{
				GameObject.Destroy(comp);
			}
		}

		/// <summary>
		/// Returns nine points, not eight. Index 0 is the center, 1 and 2 are min and max, and 3 to
		/// 8 are the six mixed corners built from min and max components.
		/// </summary>
		public static Vector3[] GetBoundsCorners(this Bounds bounds)
		{
			Vector3[] corners = new Vector3[9];
			corners[0] = bounds.center;
			corners[1] = bounds.min;
			corners[2] = bounds.max;
			corners[3] = new Vector3(corners[1].x, corners[1].y, corners[2].z);
			corners[4] = new Vector3(corners[1].x, corners[2].y, corners[1].z);
			corners[5] = new Vector3(corners[2].x, corners[1].y, corners[1].z);
			corners[6] = new Vector3(corners[1].x, corners[2].y, corners[2].z);
			corners[7] = new Vector3(corners[2].x, corners[1].y, corners[2].z);
			corners[8] = new Vector3(corners[2].x, corners[2].y, corners[1].z);

			return corners;
		}

		public static Vector3[] GetBoundsPointsOnScreen(this Bounds bounds, Camera camera)
		{
			// The projection happens in place, so the center stays at index 0.
			Vector3[] screenCoords = GetBoundsCorners(bounds);

			for (int i = 0; i < screenCoords.Length; ++i)
			{
				screenCoords[i] = camera.WorldToScreenPoint(screenCoords[i]);
			}
			return screenCoords;
		}

		public static Vector3[] GetBoundsCornersOnScreen(this Bounds bounds, Camera camera)
		{
			return (Vector3[])GetBoundsCornersOnScreen(GetBoundsPointsOnScreen(bounds, camera));
		}

		/// <summary>
		/// Reduces the points to an axis-aligned rectangle in the order 0 = (maxX, maxY), 1 =
		/// (minX, maxY), 2 = (maxX, minY) and 3 = (minX, minY), with z left at 0. Each extreme
		/// starts at the opposite float limit, so the first point replaces it. An empty array
		/// returns those limits.
		/// </summary>
		public static Vector3[] GetBoundsCornersOnScreen(this Vector3[] boundsPointsOnScreen)
		{
			Vector3[] corners = new Vector3[]
				{
					new Vector3(float.MinValue, float.MinValue, 0),
					new Vector3(float.MaxValue, float.MinValue, 0),
					new Vector3(float.MinValue, float.MaxValue, 0),
					new Vector3(float.MaxValue, float.MaxValue, 0)
				};

			for (int i = 0; i < boundsPointsOnScreen.Length; ++i)
			{
				if (boundsPointsOnScreen[i].x > corners[0].x)
				{
					corners[0].x = corners[2].x = boundsPointsOnScreen[i].x;
				}
				if (boundsPointsOnScreen[i].x < corners[1].x)
				{
					corners[1].x = corners[3].x = boundsPointsOnScreen[i].x;
				}

				if (boundsPointsOnScreen[i].y > corners[0].y)
				{
					corners[0].y = corners[1].y = boundsPointsOnScreen[i].y;
				}
				if (boundsPointsOnScreen[i].y < corners[2].y)
				{
					corners[2].y = corners[3].y = boundsPointsOnScreen[i].y;
				}
			}

			return corners;
		}

		/// <summary>
		/// Needs the four-corner order above. For x from 10 to 30 and y from 5 to 25, size is (20,
		/// 20) and the center is (10 + 10, 5 + 10) = (20, 15).
		/// </summary>
		public static Vector2 GetBoundsCenterOnScreen(this Vector3[] corners)
		{
			Vector2 size = GetBoundsSizeOnScreen(corners) * 0.5f;

			return new Vector2(corners[3].x + size.x, corners[3].y + size.y);
		}

		public static Vector2 GetBoundsSizeOnScreen(this Vector3[] corners)
		{
			return new Vector2(corners[0].x - corners[1].x, corners[0].y - corners[2].y);
		}

		public static void DrawDebugRect(Vector3[] corners, Color color)
		{
			DrawDebugRect(corners, color, 0.2f);
		}

		public static void DrawDebugRect(Vector3[] corners)
		{
			DrawDebugRect(corners, Color.blue);
		}

		public static void DrawDebugRect(Vector3[] corners, Color color, float duration)
		{
			
		}

		/// <summary>
		/// True only when every bit of flag is set in self, so a combined flag needs all of its
		/// bits. A zero flag is always true.
		/// </summary>
		public static bool IsSet(this CameraControlTypes self, CameraControlTypes flag) 
		{
			return (self & flag) == flag;
		}
	}
}
