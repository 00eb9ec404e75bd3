// Stand-in for the LeanTween tweening library: tweens run for real on the engine's frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tweens here run only for the kinds listed in LTDescr.Kind, and each frame's ratio is eased
/// through LeanTween.Ease01, so the easing differences noted there carry over to every tween.
/// </summary>
public class LTDescrOptional
{
    public Action onStart;
    public Action onComplete;
    public Action<object> onCompleteObject;
    public object onCompleteParam;
    public Action<float> onUpdateFloat;
    public Action<Vector3> onUpdateVector3;
    public Action<Color> onUpdateColor;
}

/// <summary>One running tween; its fluent setters configure it before or while it runs.</summary>
public class LTDescr
{
    internal enum Kind
    {
        Value, ValueColor, Delayed,
        Move, MoveLocal, MoveX, MoveY, MoveZ, MoveLocalX, MoveLocalY, MoveAnchoredX,
        Rotate, RotateLocal, RotateAround, RotateAroundLocal,
        Scale, ScaleY, AlphaCanvas, SplineLocal
    }

    public int uniqueId { get; internal set; }
    public int id => uniqueId;
    public float time;
    public float delay;
    internal float passed;
    internal float speed = -1f;
    internal float direction = 1f;
    internal int loopCount;
    internal LeanTweenType tweenType = LeanTweenType.linear;
    internal LeanTweenType loopType = LeanTweenType.once;
    internal Vector3 from;
    internal Vector3 to;
    internal Transform trans;
    public LTDescrOptional _optional = new LTDescrOptional();

    internal Kind kind;
    internal GameObject target;
    internal bool hasTarget;
    internal bool started, finished, paused, fromSet;
    internal float delayLeft;
    internal Color fromColor, toColor;
    internal CanvasGroup canvasGroup;
    internal RectTransform rect;
    internal Vector3[] path;
    internal Vector3 axis;
    private float lastAngle;

    public LTDescr setEase(LeanTweenType easeType)
    {
        tweenType = easeType == LeanTweenType.notUsed ? LeanTweenType.linear : easeType;
        return this;
    }

    public LTDescr setEaseInQuad() => setEase(LeanTweenType.easeInQuad);
    public LTDescr setEaseOutQuad() => setEase(LeanTweenType.easeOutQuad);
    public LTDescr setEaseInOutQuad() => setEase(LeanTweenType.easeInOutQuad);
    public LTDescr setEaseInCubic() => setEase(LeanTweenType.easeInCubic);
    public LTDescr setEaseOutCubic() => setEase(LeanTweenType.easeOutCubic);
    public LTDescr setEaseInQuart() => setEase(LeanTweenType.easeInQuart);
    public LTDescr setEaseInQuint() => setEase(LeanTweenType.easeInQuint);
    public LTDescr setEaseInSine() => setEase(LeanTweenType.easeInSine);
    public LTDescr setEaseOutSine() => setEase(LeanTweenType.easeOutSine);
    public LTDescr setEaseInOutSine() => setEase(LeanTweenType.easeInOutSine);
    public LTDescr setEaseInExpo() => setEase(LeanTweenType.easeInExpo);
    public LTDescr setEaseOutBounce() => setEase(LeanTweenType.easeOutBounce);
    public LTDescr setEaseOutBack() => setEase(LeanTweenType.easeOutBack);
    public LTDescr setEaseOutElastic() => setEase(LeanTweenType.easeOutElastic);

    public LTDescr setDelay(float delay)
    {
        this.delay = delay;
        if (!started) delayLeft = delay;
        return this;
    }

    public LTDescr setTime(float time)
    {
        if (started && this.time > 0f) passed = passed / this.time * time;
        this.time = time;
        return this;
    }

    public LTDescr setSpeed(float speed)
    {
        this.speed = speed;
        if (started) ApplySpeed();
        return this;
    }

    /// <summary>Plays the tween there and back; loops &gt; 0 is the number of round trips, otherwise it never ends.</summary>
    public LTDescr setLoopPingPong(int loops = -1)
    {
        loopType = LeanTweenType.pingPong;
        loopCount = loops > 0 ? loops * 2 - 1 : -1;
        return this;
    }

    public LTDescr setLoopType(LeanTweenType loopType)
    {
        this.loopType = loopType;
        if (loopType != LeanTweenType.once && loopCount == 0) loopCount = -1;
        return this;
    }

    /// <summary>Number of plays; a negative count repeats for ever.</summary>
    public LTDescr setRepeat(int repeat)
    {
        if (loopType == LeanTweenType.once) loopType = LeanTweenType.clamp;
        loopCount = repeat < 0 ? -1 : Math.Max(0, repeat - 1);
        if (loopType == LeanTweenType.pingPong && repeat > 0) loopCount = repeat * 2 - 1;
        return this;
    }

    internal LTDescr setFrom(Vector3 from)
    {
        this.from = from;
        fromSet = true;
        return this;
    }

    public LTDescr setOnStart(Action onStart)
    {
        _optional.onStart = onStart;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        _optional.onComplete = onComplete;
        return this;
    }

    public LTDescr setOnComplete(Action<object> onComplete, object onCompleteParam = null)
    {
        _optional.onCompleteObject = onComplete;
        _optional.onCompleteParam = onCompleteParam;
        return this;
    }

    public LTDescr setOnUpdate(Action<float> onUpdate)
    {
        _optional.onUpdateFloat = onUpdate;
        return this;
    }

    public LTDescr setOnUpdate(Action<Vector3> onUpdate)
    {
        _optional.onUpdateVector3 = onUpdate;
        return this;
    }

    public LTDescr setOnUpdate(Action<Color> onUpdate)
    {
        _optional.onUpdateColor = onUpdate;
        return this;
    }

    internal void pause() => paused = true;

    internal void resume() => paused = false;

    internal bool TargetLost => hasTarget && target == null;

    private void ApplySpeed()
    {
        if (speed <= 0f) return;
        float distance;
        if (kind == Kind.SplineLocal && path != null)
        {
            distance = 0f;
            for (int i = 1; i < path.Length; i++) distance += Vector3.Distance(path[i - 1], path[i]);
        }
        else distance = Vector3.Distance(from, to);
        time = distance / speed;
    }

    /// <summary>Reads the start values when the tween begins (after its delay).</summary>
    private void Begin()
    {
        if (!fromSet)
        {
            switch (kind)
            {
                case Kind.Move: from = trans.position; break;
                case Kind.MoveLocal: from = trans.localPosition; break;
                case Kind.MoveX: from = new Vector3(trans.position.x, 0f, 0f); break;
                case Kind.MoveY: from = new Vector3(trans.position.y, 0f, 0f); break;
                case Kind.MoveZ: from = new Vector3(trans.position.z, 0f, 0f); break;
                case Kind.MoveLocalX: from = new Vector3(trans.localPosition.x, 0f, 0f); break;
                case Kind.MoveLocalY: from = new Vector3(trans.localPosition.y, 0f, 0f); break;
                case Kind.MoveAnchoredX: from = new Vector3(rect.anchoredPosition.x, 0f, 0f); break;
                case Kind.Rotate: from = trans.eulerAngles; break;
                case Kind.RotateLocal: from = trans.localEulerAngles; break;
                case Kind.RotateAround:
                case Kind.RotateAroundLocal: from = Vector3.zero; break;
                case Kind.Scale: from = trans.localScale; break;
                case Kind.ScaleY: from = new Vector3(trans.localScale.y, 0f, 0f); break;
                case Kind.AlphaCanvas: from = new Vector3(canvasGroup.alpha, 0f, 0f); break;
            }
        }
        lastAngle = 0f;
        ApplySpeed();
    }

    /// <summary>Advances the tween by dt seconds; returns false once it has ended.</summary>
    internal bool Step(float dt)
    {
        if (finished || TargetLost) return false;
        if (paused) return true;
        if (!started)
        {
            if (delayLeft > 0f)
            {
                delayLeft -= dt;
                if (delayLeft > 0f) return true;
                dt = -delayLeft;
            }
            started = true;
            Begin();
            _optional.onStart?.Invoke();
            if (finished || TargetLost) return false;
        }

        passed += dt;
        bool legDone = time <= 0f || passed >= time;
        float ratio = time <= 0f ? 1f : Mathf.Clamp01(passed / time);
        if (direction < 0f) ratio = 1f - ratio;
        Apply(LeanTween.Ease01(tweenType, ratio));
        if (finished || TargetLost) return false;
        if (!legDone) return true;

        if (loopType == LeanTweenType.once || loopCount == 0) return false;
        if (loopCount > 0) loopCount--;
        passed = time > 0f ? Math.Min(passed - time, time) : 0f;
        if (loopType == LeanTweenType.pingPong) direction = -direction;
        return true;
    }

    private void Apply(float e)
    {
        Vector3 v = Vector3.LerpUnclamped(from, to, e);
        float scalar = e;
        switch (kind)
        {
            case Kind.Value: scalar = v.x; break;
            case Kind.Move: trans.position = v; break;
            case Kind.MoveLocal: trans.localPosition = v; break;
            case Kind.MoveX: { var p = trans.position; p.x = v.x; trans.position = p; break; }
            case Kind.MoveY: { var p = trans.position; p.y = v.x; trans.position = p; break; }
            case Kind.MoveZ: { var p = trans.position; p.z = v.x; trans.position = p; break; }
            case Kind.MoveLocalX: { var p = trans.localPosition; p.x = v.x; trans.localPosition = p; break; }
            case Kind.MoveLocalY: { var p = trans.localPosition; p.y = v.x; trans.localPosition = p; break; }
            case Kind.MoveAnchoredX: { var p = rect.anchoredPosition; p.x = v.x; rect.anchoredPosition = p; break; }
            case Kind.Rotate: trans.eulerAngles = v; break;
            case Kind.RotateLocal: trans.localEulerAngles = v; break;
            case Kind.RotateAround:
            case Kind.RotateAroundLocal:
            {
                float delta = v.x - lastAngle;
                lastAngle = v.x;
                if (kind == Kind.RotateAround) trans.rotation = Quaternion.AngleAxis(delta, axis) * trans.rotation;
                else trans.localRotation = trans.localRotation * Quaternion.AngleAxis(delta, axis);
                break;
            }
            case Kind.Scale: trans.localScale = v; break;
            case Kind.ScaleY: { var s = trans.localScale; s.y = v.x; trans.localScale = s; break; }
            case Kind.AlphaCanvas: canvasGroup.alpha = v.x; break;
            case Kind.SplineLocal: v = PointOnPath(e); trans.localPosition = v; break;
        }
        var o = _optional;
        o.onUpdateFloat?.Invoke(scalar);
        o.onUpdateVector3?.Invoke(v);
        if (o.onUpdateColor != null)
            o.onUpdateColor(kind == Kind.ValueColor ? Color.LerpUnclamped(fromColor, toColor, e) : new Color(v.x, v.y, v.z, 1f));
    }

    /// <summary>Catmull-Rom curve through path[1..n-2]; the first and last points only shape the ends.</summary>
    private Vector3 PointOnPath(float t)
    {
        if (path == null || path.Length == 0) return trans.localPosition;
        if (path.Length < 4) return Vector3.LerpUnclamped(path[0], path[path.Length - 1], t);
        // t is split evenly across the segments whatever their lengths: with 6 points there are 3
        // segments, so t 0.5 lands halfway through the middle segment, and speed along the curve
        // changes wherever segment lengths differ. LeanTween's LTSpline measures the curve by
        // length by default, so it moves at a constant speed.
        int segments = path.Length - 3;
        float s = Mathf.Clamp01(t) * segments;
        int i = Math.Min((int)s, segments - 1);
        float u = s - i;
        Vector3 p0 = path[i], p1 = path[i + 1], p2 = path[i + 2], p3 = path[i + 3];
        return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u) + (3f * p1 - p0 - 3f * p2 + p3) * (u * u * u));
    }

    internal void RunComplete()
    {
        _optional.onComplete?.Invoke();
        _optional.onCompleteObject?.Invoke(_optional.onCompleteParam);
    }
}
