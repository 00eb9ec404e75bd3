/*
 * Tests whether a screen point hits UI graphics under the same conditions a UI raycast checks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class GraphicUtils
{
	public static bool ContainsScreenPoint(Graphic graphic, Vector2 screenPoint, Camera camera)
	{
		// Cheap checks come first: raycastTarget, not culled, and inside the rect widened by
		// raycastPadding; Graphic.Raycast runs only if all pass.
		if (graphic.raycastTarget && !graphic.canvasRenderer.cull && RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, screenPoint, camera, graphic.raycastPadding))
		{
			return graphic.Raycast(screenPoint, camera);
		}
		return false;
	}

	/// <summary>
	/// Returns true at the first graphic that contains the point; an empty list gives false.
	/// </summary>
	public static bool ContainsScreenPoint(IReadOnlyList<Graphic> graphics, Vector2 screenPoint, Camera camera)
	{
		for (int i = 0; i < graphics.Count; i++)
		{
			if (ContainsScreenPoint(graphics[i], screenPoint, camera))
			{
				return true;
			}
		}
		return false;
	}
}
