/*
 * Maps normalized coordinates inside a rect to world space through its world corners, and tests
 * screen points against a rect.
 */
using UnityEngine;

public static class RectTransformExtensions
{
    public static Vector3 TransformNormalizedPosition(this RectTransform rectTransform, Vector2 normalizedPosition)
    {
        return rectTransform.TransformNormalizedPosition(normalizedPosition.x, normalizedPosition.y);
    }

    public static Vector3 TransformNormalizedPosition(this RectTransform rectTransform, float x, float y)
    {
        // A new four-element array on each call, as GetWorldCorners fills four corners.
        Vector3[] corners = new Vector3[4];

        rectTransform.GetWorldCorners(corners);
        return InterpolateBetweenCorners(corners, x, y);
    }

    /// <summary>
    /// Corners come as bottom-left, top-left, top-right, bottom-right. The result is bottom-left
    /// plus x times the top edge plus y times the left edge, so (0.5, 0.5) gives the centre and (1,
    /// 1) gives the top-right corner.
    /// </summary>
    private static Vector3 InterpolateBetweenCorners(Vector3[] corners, float x, float y)
    {
        ref Vector3 bottomLeft = ref corners[0];
        ref Vector3 topLeft = ref corners[1];
        var right = corners[2] - topLeft;
        var top = topLeft - bottomLeft;

        return bottomLeft + right * x + top * y;
    }

    public static bool ContainsScreenPoint(this RectTransform rectTransform, Vector3 screenPoint, Camera camera)
    {
        return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, screenPoint, camera);
    }
}
