// Stand-in for the LeanTween tweening library (entry points): creates, runs, pauses and cancels tweens on the frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class LeanTween
{
    private static readonly List<LTDescr> tweens = new List<LTDescr>();
    private static readonly Dictionary<int, LTDescr> byId = new Dictionary<int, LTDescr>();
    private static int nextId;
    private static bool hooked;
    /// <summary>Prepares the runner; the stand-in has no fixed tween capacity.</summary>
    public static void init(int maxSimultaneousTweens) => Hook();

    private static void Hook()
    {
        if (hooked) return;
        hooked = true;
        EngineLoop.BeforeUpdate += Update;
    }

    private static void Update()
    {
        if (tweens.Count == 0) return;
        float scaled = Time.deltaTime;
        foreach (var tween in tweens.ToArray())
        {
            if (tween.finished) continue;
            bool running;
            // A tween whose step throws is logged and dropped here without running its completion,
            // while LeanTween itself does not catch exceptions raised inside its update.
            try { running = tween.Step(scaled); }
            catch (Exception e)
            {
                Debug.LogException(e);
                Remove(tween);
                continue;
            }
            if (running || tween.finished) continue; // still running, or cancelled by its own callbacks
            bool lost = tween.TargetLost;
            Remove(tween);
            if (!lost) tween.RunComplete();
        }
    }

    private static void Remove(LTDescr tween)
    {
        tween.finished = true;
        tweens.Remove(tween);
        byId.Remove(tween.uniqueId);
    }

    private static LTDescr Add(LTDescr.Kind kind, GameObject target, float time)
    {
        Hook();
        var tween = new LTDescr
        {
            kind = kind,
            target = target,
            hasTarget = !ReferenceEquals(target, null),
            trans = ReferenceEquals(target, null) ? null : target.transform,
            time = time,
            uniqueId = ++nextId
        };
        // Ids here are a plain running count that restarts at 0 after reaching int.MaxValue, while
        // LeanTween packs a slot index and a reuse counter into each id.
        if (nextId == int.MaxValue) nextId = 0;
        tweens.Add(tween);
        byId[tween.uniqueId] = tween;
        return tween;
    }

    private static LTDescr Add(LTDescr.Kind kind, GameObject target, float time, Vector3 to)
    {
        var tween = Add(kind, target, time);
        tween.to = to;
        return tween;
    }

    private static LTDescr Add(LTDescr.Kind kind, GameObject target, float time, float to) =>
        Add(kind, target, time, new Vector3(to, 0f, 0f));

    // ---- values ----

    public static LTDescr value(float from, float to, float time) => value(null, from, to, time);

    public static LTDescr value(GameObject gameObject, float from, float to, float time) =>
        Add(LTDescr.Kind.Value, gameObject, time, to).setFrom(new Vector3(from, 0f, 0f));

    public static LTDescr value(GameObject gameObject, Color from, Color to, float time)
    {
        var tween = Add(LTDescr.Kind.ValueColor, gameObject, time, new Vector3(to.r, to.g, to.b)).setFrom(new Vector3(from.r, from.g, from.b));
        tween.fromColor = from;
        tween.toColor = to;
        return tween;
    }

    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time) =>
        value(gameObject, from, to, time).setOnUpdate(callOnUpdate);

    public static LTDescr value(GameObject gameObject, Action<Color> callOnUpdate, Color from, Color to, float time) =>
        value(gameObject, from, to, time).setOnUpdate(callOnUpdate);

    // ---- delayed calls ----

    public static LTDescr delayedCall(float delayTime, Action callback) => delayedCall(null, delayTime, callback);

    public static LTDescr delayedCall(float delayTime, Action<object> callback, object callbackParam = null) =>
        delayedCall(null, delayTime, callback, callbackParam);

    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback) =>
        Add(LTDescr.Kind.Delayed, gameObject, delayTime).setOnComplete(callback);

    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action<object> callback, object callbackParam = null) =>
        Add(LTDescr.Kind.Delayed, gameObject, delayTime).setOnComplete(callback, callbackParam);

    // ---- transforms ----

    public static LTDescr move(GameObject gameObject, Vector3 to, float time) => Add(LTDescr.Kind.Move, gameObject, time, to);

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time) => Add(LTDescr.Kind.MoveLocal, gameObject, time, to);
    public static LTDescr moveX(GameObject gameObject, float to, float time) => Add(LTDescr.Kind.MoveX, gameObject, time, to);
    public static LTDescr moveY(GameObject gameObject, float to, float time) => Add(LTDescr.Kind.MoveY, gameObject, time, to);
    public static LTDescr moveZ(GameObject gameObject, float to, float time) => Add(LTDescr.Kind.MoveZ, gameObject, time, to);
    public static LTDescr moveLocalX(GameObject gameObject, float to, float time) => Add(LTDescr.Kind.MoveLocalX, gameObject, time, to);
    public static LTDescr moveLocalY(GameObject gameObject, float to, float time) => Add(LTDescr.Kind.MoveLocalY, gameObject, time, to);

    public static LTDescr moveX(RectTransform rectTrans, float to, float time)
    {
        var tween = Add(LTDescr.Kind.MoveAnchoredX, rectTrans.gameObject, time, to);
        tween.rect = rectTrans;
        return tween;
    }

    /// <summary>Moves along a curve through path[1..n-2] (path[0] and path[n-1] shape the ends), in local space.</summary>
    public static LTDescr moveSplineLocal(GameObject gameObject, Vector3[] path, float time)
    {
        var tween = Add(LTDescr.Kind.SplineLocal, gameObject, time, path != null && path.Length > 1 ? path[path.Length - 2] : Vector3.zero);
        tween.path = path == null ? null : (Vector3[])path.Clone();
        return tween;
    }

    public static LTDescr rotate(GameObject gameObject, Vector3 to, float time) => Add(LTDescr.Kind.Rotate, gameObject, time, to);
    public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time) => Add(LTDescr.Kind.RotateLocal, gameObject, time, to);

    public static LTDescr rotateAround(GameObject gameObject, Vector3 axis, float add, float time)
    {
        var tween = Add(LTDescr.Kind.RotateAround, gameObject, time, add);
        tween.axis = axis;
        return tween;
    }

    public static LTDescr rotateAroundLocal(GameObject gameObject, Vector3 axis, float add, float time)
    {
        var tween = Add(LTDescr.Kind.RotateAroundLocal, gameObject, time, add);
        tween.axis = axis;
        return tween;
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time) => Add(LTDescr.Kind.Scale, gameObject, time, to);
    public static LTDescr scale(RectTransform rectTrans, Vector3 to, float time) => Add(LTDescr.Kind.Scale, rectTrans.gameObject, time, to);
    public static LTDescr scaleY(GameObject gameObject, float to, float time) => Add(LTDescr.Kind.ScaleY, gameObject, time, to);

    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
    {
        var tween = Add(LTDescr.Kind.AlphaCanvas, canvasGroup.gameObject, time, to);
        tween.canvasGroup = canvasGroup;
        return tween;
    }

    // ---- control ----

    public static bool isTweening(int uniqueId) => byId.ContainsKey(uniqueId);

    public static bool isTweening(GameObject gameObject)
    {
        if (gameObject == null) return false;
        foreach (var tween in tweens)
            if (!tween.finished && tween.hasTarget && tween.target == gameObject) return true;
        return false;
    }

    public static void cancel(int id) => cancel(id, false);

    public static void cancel(int id, bool callOnComplete)
    {
        if (!byId.TryGetValue(id, out var tween)) return;
        Remove(tween);
        if (callOnComplete) tween.RunComplete();
    }

    public static void cancel(GameObject gameObject) => cancel(gameObject, false);

    public static void cancel(GameObject gameObject, bool callOnComplete)
    {
        if (ReferenceEquals(gameObject, null)) return;
        foreach (var tween in tweens.ToArray())
        {
            if (!tween.hasTarget || !ReferenceEquals(tween.target, gameObject)) continue;
            Remove(tween);
            if (callOnComplete) tween.RunComplete();
        }
    }

    public static void cancel(GameObject gameObject, int uniqueId, bool callOnComplete = false)
    {
        if (byId.TryGetValue(uniqueId, out var tween) && tween.hasTarget && ReferenceEquals(tween.target, gameObject))
            cancel(uniqueId, callOnComplete);
    }

    public static void cancel(RectTransform rect) => cancel(rect == null ? null : rect.gameObject, false);

    public static void cancelAll() => cancelAll(false);

    public static void cancelAll(bool callComplete)
    {
        foreach (var tween in tweens.ToArray())
        {
            Remove(tween);
            if (callComplete) tween.RunComplete();
        }
    }

    public static void pause(int uniqueId)
    {
        if (byId.TryGetValue(uniqueId, out var tween)) tween.pause();
    }

    public static void resume(int uniqueId)
    {
        if (byId.TryGetValue(uniqueId, out var tween)) tween.resume();
    }

}
