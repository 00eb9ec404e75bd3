/*
 * Keeps a row of point markers instantiated from a prefab under this transform. SetupPoints grows
 * or shrinks the row to a given count and repositions every marker, and SetCurrentPoints then
 * shows the first N markers and hides the rest.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Boardgame.Ui
{
	public class PointUIController : MonoBehaviour
	{
		[SerializeField]
		private PointUI pointPrefab = default;

		[SerializeField]
		private PointAlignment pointAlignment = default;

		[SerializeField]
		private float spaceBetweenPoints = 0.5f;

		private readonly List<PointUI> points = new List<PointUI>();

		private enum PointAlignment
		{
			Undefined,
			Left = 1,
			Middle,
			Right
		}

		private int currentPointCount;
		private float alignmentModifier;
		private Transform tf;

		public void SetupPoints(int pointCount)
		{
			if (tf == null)
			{
				tf = transform;
			}

			// Because of this early return, a changed alignment setting only takes effect when the
			// count also changes; alignmentModifier is computed after it.
			if (pointCount == currentPointCount)
			{
				return;
			}

			alignmentModifier = GetAlignmentModifier();
			currentPointCount = pointCount;
			// Points are added or removed one at a time, and every step repositions all points.
			int difference = Mathf.Abs(currentPointCount - points.Count);

			if (currentPointCount > points.Count)
			{
				for (int i = 0; i < difference; i++)
				{
					AddPoint();
				}
			}
			else
			{
				for (int i = 0; i < difference; i++)
				{
					RemovePoint();
				}
			}
		}

		public void SetCurrentPoints(int actionPoints)
		{
			for (int i = 0; i < points.Count; i++)
			{
				// A value above the count shows all points, and zero or a negative value hides
				// them all.
				if (i < actionPoints)
				{
					points[i].Show();
				}
				else
				{
					points[i].Hide();
				}
			}
		}

		private void AddPoint()
		{
			PointUI point = Instantiate(pointPrefab, tf);
			points.Add(point);
			point.name = "Point" + (points.Count - 1);
			UpdatePointPositions();
		}

		private void RemovePoint()
		{
			int count = points.Count;

			if (count == 0)
			{
				return;
			}

			// Points are removed from the end, so the names of the remaining points (Point0,
			// Point1 and so on) stay in sequence.
			PointUI pointTmp = points[count - 1];
			Destroy(pointTmp.gameObject);
			points.Remove(pointTmp);
			UpdatePointPositions();
		}

		private void UpdatePointPositions()
		{
			int count = points.Count;

			if (count == 0)
			{
				return;
			}

			// Each slot is the prefab's x scale plus the spacing, and points step toward negative
			// x from an offset. For example, 3 points of width 1 with Middle (0.5) give an offset
			// of 1 and positions 1, 0, -1. Left gives 2, 1, 0 and Right gives 0, -1, -2.
			float widthOfAPoint = pointPrefab.transform.localScale.x + spaceBetweenPoints;
			float alignmentOffset = ((count - 1) * alignmentModifier) * widthOfAPoint;
			
			for (int i = 0; i < count; i++)
			{
				float positionX = -(i * widthOfAPoint) + alignmentOffset;
				points[i].transform.localPosition = new Vector3(positionX, 0f, 0f);
			}
		}

		private float GetAlignmentModifier()
		{
			switch (pointAlignment)
			{
				case PointAlignment.Left:
				{
					return 1f;
				}
				case PointAlignment.Middle:
				{
					return 0.5f;
				}
				case PointAlignment.Right:
				{
					return 0f;
				}
				// Undefined, the enum's default value, lands here and behaves like Middle.
				default:
					Debug.LogWarning("Invalid point alignment. Using middle alignment.");
					return 0.5f;
			}
		}
	}
}
