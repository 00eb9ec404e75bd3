/*
 * Helpers for LeanTween descriptors. They append start and completion callbacks instead of
 * replacing them, set a completion callback only when one is given, and compute when a tween
 * finishes.
 */
using System;

using UnityEngine;

public static class LeanTweenExtensions 
{
    /// <summary>
    /// Combines with any existing completion action, so both run with the existing one first;
    /// calling setOnComplete alone would replace it.
    /// </summary>
    public static LTDescr addOnComplete(this LTDescr ltDescr, Action onComplete)
    {
        var action = ltDescr._optional.onComplete;
        return ltDescr.setOnComplete(action == null ? onComplete : (Action)Delegate.Combine(action, onComplete));
    }

    public static LTDescr addOnComplete(this LTDescr ltDescr, Action<object> onComplete)
    {
        var action = ltDescr._optional.onCompleteObject;
        return ltDescr.setOnComplete(action == null ? onComplete : (Action<object>)Delegate.Combine(action, onComplete));
    }

    public static LTDescr addOnStart(this LTDescr ltDescr, Action onStart)
    {
        var action = ltDescr._optional.onStart;
        return ltDescr.setOnStart(action == null ? onStart : (Action)Delegate.Combine(action, onStart));
    }

    /// <summary>
    /// A null callback leaves the descriptor's current completion action in place.
    /// </summary>
    public static LTDescr maybeSetOnComplete(this LTDescr ltDescr, Action onComplete)
    {
        if (onComplete != null)
            return ltDescr.setOnComplete(onComplete);
        return ltDescr;
    }

    public static LTDescr maybeSetOnComplete(this LTDescr ltDescr, Action<object> onComplete)
    {
        if (onComplete != null)
            return ltDescr.setOnComplete(onComplete);
        return ltDescr;
    }

    /// <summary>
    /// Counts only duration and delay: a delay of 0.5 s and a time of 1 s give 1.5 s.
    /// </summary>
    public static float getCompletionTime(this LTDescr ltDescr)
    {
        return ltDescr.time + ltDescr.delay;
    }
}
