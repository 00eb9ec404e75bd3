/*
 * Draws one decimal digit as debug line segments in world space, centred on a position and laid
 * out along the given up and right vectors. Each digit is a fixed set of straight strokes between
 * six corner points. The lines are drawn for a single frame, so callers must repeat the call every
 * frame to keep the digit visible.
 */
using UnityEngine;

namespace Bowser
{
    public static class DebugDrawUtil
    {
        public static void DrawNumber(int n, Vector3 position, Vector3 up, Vector3 right, float width, float height, Color color, bool depthTest = true)
        {
            // bl and br lie on the bottom edge, tl and tr at half height, cl and cr on the top
            // edge; for example, width 1 and height 2 at the origin with up = Y and right = X give
            // bl (-0.5, -1), tl (-0.5, 0) and cl (-0.5, 1).
            var bl = position - right * width * 0.5f - up * height * 0.5f;
            var br = bl + right * width;
            var tl = bl + up * height * 0.5f;
            var tr = bl + right * width + up * height * 0.5f;
            var cl = bl + up * height;
            var cr = bl + right * width + up * height;

            // There is no default case, so any n outside 0 to 9, including negatives and
            // multi-digit numbers, draws nothing.
            switch (n)
            {
                // A rectangle with a diagonal from the top-left to the bottom-right corner, which
                // keeps zero distinct from eight.
                case 0:
                    Debug.DrawLine(bl, cl, color, 0f, depthTest);
                    Debug.DrawLine(cl, cr, color, 0f, depthTest);
                    Debug.DrawLine(cr, br, color, 0f, depthTest);
                    Debug.DrawLine(br, bl, color, 0f, depthTest);
                    Debug.DrawLine(cl, br, color, 0f, depthTest);
                    break;
                // A single full-height stroke on the right edge.
                case 1:
                    Debug.DrawLine(br, cr, color, 0f, depthTest);
                    break;
                case 2:
                    Debug.DrawLine(cl, cr, color, 0f, depthTest);
                    Debug.DrawLine(bl, cr, color, 0f, depthTest);
                    Debug.DrawLine(bl, br, color, 0f, depthTest);
                    break;
                case 3:
                    Debug.DrawLine(cl, cr, color, 0f, depthTest);
                    Debug.DrawLine(cr, br, color, 0f, depthTest);
                    Debug.DrawLine(tl, tr, color, 0f, depthTest);
                    Debug.DrawLine(bl, br, color, 0f, depthTest);
                    break;
                case 4:
                    Debug.DrawLine(cl, tl, color, 0f, depthTest);
                    Debug.DrawLine(cr, br, color, 0f, depthTest);
                    Debug.DrawLine(tl, tr, color, 0f, depthTest);
                    break;
                case 5:
                    Debug.DrawLine(cl, cr, color, 0f, depthTest);
                    Debug.DrawLine(cl, tl, color, 0f, depthTest);
                    Debug.DrawLine(tl, tr, color, 0f, depthTest);
                    Debug.DrawLine(tr, br, color, 0f, depthTest);
                    Debug.DrawLine(bl, br, color, 0f, depthTest);
                    break;
                case 6:
                    Debug.DrawLine(cl, cr, color, 0f, depthTest);
                    Debug.DrawLine(cl, bl, color, 0f, depthTest);
                    Debug.DrawLine(tl, tr, color, 0f, depthTest);
                    Debug.DrawLine(tr, br, color, 0f, depthTest);
                    Debug.DrawLine(bl, br, color, 0f, depthTest);
                    break;
                // The top edge plus a diagonal from the top-right corner down to the bottom-left,
                // the same diagonal that two uses.
                case 7:
                    Debug.DrawLine(cl, cr, color, 0f, depthTest);
                    Debug.DrawLine(bl, cr, color, 0f, depthTest);
                    break;
                // A full rectangle split by a bar at half height.
                case 8:
                    Debug.DrawLine(bl, cl, color, 0f, depthTest);
                    Debug.DrawLine(cl, cr, color, 0f, depthTest);
                    Debug.DrawLine(cr, br, color, 0f, depthTest);
                    Debug.DrawLine(br, bl, color, 0f, depthTest);
                    Debug.DrawLine(tl, tr, color, 0f, depthTest);
                    break;
                case 9:
                    Debug.DrawLine(tl, cl, color, 0f, depthTest);
                    Debug.DrawLine(cl, cr, color, 0f, depthTest);
                    Debug.DrawLine(cr, br, color, 0f, depthTest);
                    Debug.DrawLine(tl, tr, color, 0f, depthTest);
                    break;
            }
        }
    }
}
