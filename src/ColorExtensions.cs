/*
 * Returns a copy of a color with only its alpha channel replaced.
 */
using UnityEngine;

public static class ColorExtensions
{
    public static Color WithAlpha(this in Color color, float alpha)
    {
        Color result = color;
        result.a = alpha;
        return result;
    }
}
