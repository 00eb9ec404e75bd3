// Stand-in for the LeanTween tweening library (ease curves): the easing functions computed for real.
using System;
using UnityEngine;

/// <summary>
/// Every easing formula here is computed in closed form from start, end and the ratio val, and
/// Ease01 picks one by LeanTweenType for the tween stepper; no formula clamps val, so a ratio
/// outside 0..1 extrapolates past start or end.
/// </summary>
public enum LeanTweenType
{
    notUsed, linear, easeOutQuad, easeInQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic,
    easeInQuart, easeOutQuart, easeInOutQuart, easeInQuint, easeOutQuint, easeInOutQuint,
    easeInSine, easeOutSine, easeInOutSine, easeInExpo, easeOutExpo, easeInOutExpo,
    easeInCirc, easeOutCirc, easeInOutCirc, easeInBounce, easeOutBounce, easeInOutBounce,
    easeInBack, easeOutBack, easeInOutBack, easeInElastic, easeOutElastic, easeInOutElastic,
    easeSpring, easeShake, punch, once, clamp, pingPong, animationCurve
}

public static partial class LeanTween
{
    private const float BackOvershoot = 1.70158f;

    /// <summary>
    /// Unclamped here: with start 0, end 10 and val 1.5 this gives 15, while LeanTween's linear
    /// goes through Mathf.Lerp, which clamps val and gives 10.
    /// </summary>
    public static float linear(float start, float end, float val) => start + (end - start) * val;

    public static float easeInQuad(float start, float end, float val) => start + (end - start) * val * val;
    public static float easeOutQuad(float start, float end, float val) => start + (end - start) * val * (2f - val);
    public static float easeInOutQuad(float start, float end, float val) =>
        start + (end - start) * (val < 0.5f ? 2f * val * val : 1f - 2f * (1f - val) * (1f - val));

    public static float easeInCubic(float start, float end, float val) => start + (end - start) * val * val * val;
    public static float easeOutCubic(float start, float end, float val) => start + (end - start) * (1f - Pow(1f - val, 3));
    public static float easeInOutCubic(float start, float end, float val) =>
        start + (end - start) * (val < 0.5f ? 4f * val * val * val : 1f - 4f * Pow(1f - val, 3));

    public static float easeInQuart(float start, float end, float val) => start + (end - start) * Pow(val, 4);
    public static float easeOutQuart(float start, float end, float val) => start + (end - start) * (1f - Pow(1f - val, 4));
    public static float easeInOutQuart(float start, float end, float val) =>
        start + (end - start) * (val < 0.5f ? 8f * Pow(val, 4) : 1f - 8f * Pow(1f - val, 4));

    public static float easeInQuint(float start, float end, float val) => start + (end - start) * Pow(val, 5);
    public static float easeOutQuint(float start, float end, float val) => start + (end - start) * (1f - Pow(1f - val, 5));
    public static float easeInOutQuint(float start, float end, float val) =>
        start + (end - start) * (val < 0.5f ? 16f * Pow(val, 5) : 1f - 16f * Pow(1f - val, 5));

    public static float easeInSine(float start, float end, float val) => start + (end - start) * (1f - (float)Math.Cos(val * Math.PI / 2));
    public static float easeOutSine(float start, float end, float val) => start + (end - start) * (float)Math.Sin(val * Math.PI / 2);
    public static float easeInOutSine(float start, float end, float val) => start + (end - start) * 0.5f * (1f - (float)Math.Cos(val * Math.PI));

    public static float easeInExpo(float start, float end, float val) => start + (end - start) * (val <= 0f ? 0f : (float)Math.Pow(2, 10 * (val - 1)));
    public static float easeOutExpo(float start, float end, float val) => start + (end - start) * (val >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * val));
    public static float easeInOutExpo(float start, float end, float val)
    {
        float t;
        if (val <= 0f) t = 0f;
        else if (val >= 1f) t = 1f;
        else if (val < 0.5f) t = 0.5f * (float)Math.Pow(2, 20 * val - 10);
        else t = 1f - 0.5f * (float)Math.Pow(2, -20 * val + 10);
        return start + (end - start) * t;
    }

    public static float easeInCirc(float start, float end, float val) => start + (end - start) * (1f - (float)Math.Sqrt(Math.Max(0f, 1f - val * val)));
    public static float easeOutCirc(float start, float end, float val) => start + (end - start) * (float)Math.Sqrt(Math.Max(0f, 1f - (val - 1f) * (val - 1f)));
    public static float easeInOutCirc(float start, float end, float val)
    {
        float t = val < 0.5f
            ? 0.5f * (1f - (float)Math.Sqrt(Math.Max(0f, 1f - 4f * val * val)))
            : 0.5f * (1f + (float)Math.Sqrt(Math.Max(0f, 1f - (2f * val - 2f) * (2f * val - 2f))));
        return start + (end - start) * t;
    }

    private static float BounceOut01(float t)
    {
        const float n = 7.5625f, d = 2.75f;
        if (t < 1f / d) return n * t * t;
        if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
        if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
        t -= 2.625f / d;
        return n * t * t + 0.984375f;
    }

    public static float easeOutBounce(float start, float end, float val) => start + (end - start) * BounceOut01(val);
    public static float easeInBounce(float start, float end, float val) => start + (end - start) * (1f - BounceOut01(1f - val));
    public static float easeInOutBounce(float start, float end, float val) =>
        start + (end - start) * (val < 0.5f ? 0.5f * (1f - BounceOut01(1f - 2f * val)) : 0.5f * (1f + BounceOut01(2f * val - 1f)));

    public static float easeInBack(float start, float end, float val)
    {
        const float s = BackOvershoot;
        return start + (end - start) * val * val * ((s + 1f) * val - s);
    }

    public static float easeOutBack(float start, float end, float val)
    {
        const float s = BackOvershoot;
        float t = val - 1f;
        return start + (end - start) * (t * t * ((s + 1f) * t + s) + 1f);
    }

    public static float easeInOutBack(float start, float end, float val)
    {
        const float s = BackOvershoot * 1.525f;
        float t = val * 2f, r;
        if (t < 1f) r = 0.5f * t * t * ((s + 1f) * t - s);
        else { t -= 2f; r = 0.5f * (t * t * ((s + 1f) * t + s) + 2f); }
        return start + (end - start) * r;
    }

    public static float easeInElastic(float start, float end, float val)
    {
        if (val <= 0f) return start;
        if (val >= 1f) return end;
        const float p = 0.3f, s = p / 4f;
        float t = val - 1f;
        return start - (end - start) * (float)(Math.Pow(2, 10 * t) * Math.Sin((t - s) * 2 * Math.PI / p));
    }

    public static float easeOutElastic(float start, float end, float val)
    {
        if (val <= 0f) return start;
        if (val >= 1f) return end;
        const float p = 0.3f, s = p / 4f;
        return start + (end - start) * (float)(Math.Pow(2, -10 * val) * Math.Sin((val - s) * 2 * Math.PI / p) + 1);
    }

    public static float easeInOutElastic(float start, float end, float val)
    {
        if (val <= 0f) return start;
        if (val >= 1f) return end;
        const float p = 0.45f, s = p / 4f;
        float t = val * 2f - 1f, r;
        if (t < 0f) r = -0.5f * (float)(Math.Pow(2, 10 * t) * Math.Sin((t - s) * 2 * Math.PI / p));
        else r = (float)(Math.Pow(2, -10 * t) * Math.Sin((t - s) * 2 * Math.PI / p) * 0.5 + 1);
        return start + (end - start) * r;
    }

    /// <summary>Overshoots the end a few times with shrinking swings and settles on it.</summary>
    public static float spring(float start, float end, float val)
    {
        val = Mathf.Clamp01(val);
        float t = ((float)Math.Sin(val * Math.PI * (0.2f + 2.5f * val * val * val)) * (float)Math.Pow(1f - val, 2.2f) + val) * (1f + 1.2f * (1f - val));
        return start + (end - start) * t;
    }

    private static float Pow(float v, int n)
    {
        float r = 1f;
        for (int i = 0; i < n; i++) r *= v;
        return r;
    }

    /// <summary>Eased fraction for a ratio in [0, 1]; punch and shake swing out and come back to 0.</summary>
    internal static float Ease01(LeanTweenType type, float t)
    {
        switch (type)
        {
            case LeanTweenType.easeOutQuad: return easeOutQuad(0, 1, t);
            case LeanTweenType.easeInQuad: return easeInQuad(0, 1, t);
            case LeanTweenType.easeInOutQuad: return easeInOutQuad(0, 1, t);
            case LeanTweenType.easeInCubic: return easeInCubic(0, 1, t);
            case LeanTweenType.easeOutCubic: return easeOutCubic(0, 1, t);
            case LeanTweenType.easeInOutCubic: return easeInOutCubic(0, 1, t);
            case LeanTweenType.easeInQuart: return easeInQuart(0, 1, t);
            case LeanTweenType.easeOutQuart: return easeOutQuart(0, 1, t);
            case LeanTweenType.easeInOutQuart: return easeInOutQuart(0, 1, t);
            case LeanTweenType.easeInQuint: return easeInQuint(0, 1, t);
            case LeanTweenType.easeOutQuint: return easeOutQuint(0, 1, t);
            case LeanTweenType.easeInOutQuint: return easeInOutQuint(0, 1, t);
            case LeanTweenType.easeInSine: return easeInSine(0, 1, t);
            case LeanTweenType.easeOutSine: return easeOutSine(0, 1, t);
            case LeanTweenType.easeInOutSine: return easeInOutSine(0, 1, t);
            case LeanTweenType.easeInExpo: return easeInExpo(0, 1, t);
            case LeanTweenType.easeOutExpo: return easeOutExpo(0, 1, t);
            case LeanTweenType.easeInOutExpo: return easeInOutExpo(0, 1, t);
            case LeanTweenType.easeInCirc: return easeInCirc(0, 1, t);
            case LeanTweenType.easeOutCirc: return easeOutCirc(0, 1, t);
            case LeanTweenType.easeInOutCirc: return easeInOutCirc(0, 1, t);
            case LeanTweenType.easeInBounce: return easeInBounce(0, 1, t);
            case LeanTweenType.easeOutBounce: return easeOutBounce(0, 1, t);
            case LeanTweenType.easeInOutBounce: return easeInOutBounce(0, 1, t);
            case LeanTweenType.easeInBack: return easeInBack(0, 1, t);
            case LeanTweenType.easeOutBack: return easeOutBack(0, 1, t);
            case LeanTweenType.easeInOutBack: return easeInOutBack(0, 1, t);
            case LeanTweenType.easeInElastic: return easeInElastic(0, 1, t);
            case LeanTweenType.easeOutElastic: return easeOutElastic(0, 1, t);
            case LeanTweenType.easeInOutElastic: return easeInOutElastic(0, 1, t);
            case LeanTweenType.easeSpring: return spring(0, 1, t);
            // Punch and shake are fixed decaying sine swings here, while LeanTween evaluates
            // built-in AnimationCurves for these types.
            case LeanTweenType.punch: return (float)Math.Sin(t * Math.PI * 5) * (1f - t);
            case LeanTweenType.easeShake: return (float)Math.Sin(t * Math.PI * 6) * (1f - t) * 0.5f;
            // animationCurve, notUsed and the loop types all land here and ease linearly, because
            // this stub holds no custom AnimationCurve to evaluate.
            default: return t;
        }
    }
}
