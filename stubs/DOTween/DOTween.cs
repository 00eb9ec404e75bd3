// Stand-in for the DOTween tweening library (DG.Tweening): the rotation tween the game uses, run for real on the frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Unset, Linear, OutQuad }

    public enum LoopType { Restart, Yoyo, Incremental }

    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

    public abstract class Tween
    {
        internal float duration, elapsed;
        internal int loops = 1, loopsDone;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal Action onComplete;
        internal bool started, killed;

        internal abstract void Begin();
        internal abstract void Apply(float eased, int loopIndex);

        internal float Eased(float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                default: return t * (2f - t);
            }
        }

        /// <summary>Advances the tween; returns false once all loops are done.</summary>
        internal bool Step(float dt)
        {
            if (!started) { started = true; Begin(); }
            elapsed += dt;
            while (true)
            {
                bool loopDone = duration <= 0f || elapsed >= duration;
                float t = duration <= 0f ? 1f : Mathf.Clamp01(elapsed / duration);
                if (loopType == LoopType.Yoyo && loopsDone % 2 == 1) t = 1f - t;
                Apply(Eased(t), loopsDone);
                if (!loopDone) return true;
                loopsDone++;
                if (loops >= 0 && loopsDone >= loops) return false;
                elapsed = duration <= 0f ? 0f : elapsed - duration;
                if (duration <= 0f || elapsed < duration) return true;
            }
        }
    }

    public class Tweener : Tween
    {
        private readonly Transform target;
        private readonly Vector3 endValue;
        private readonly RotateMode mode;
        private Quaternion startRotation;
        private Vector3 startEuler;

        internal Tweener(Transform target, Vector3 endValue, float duration, RotateMode mode)
        {
            this.target = target;
            this.endValue = endValue;
            this.duration = duration;
            this.mode = mode;
        }

        internal bool TargetLost => target == null;

        internal override void Begin()
        {
            startRotation = target.rotation;
            startEuler = target.eulerAngles;
        }

        internal override void Apply(float eased, int loopIndex)
        {
            if (target == null) return;
            int step = loopType == LoopType.Incremental ? loopIndex : 0;
            switch (mode)
            {
                case RotateMode.Fast:
                {
                    Quaternion end = Quaternion.Euler(endValue);
                    Quaternion delta = end * Quaternion.Inverse(startRotation);
                    Quaternion from = startRotation, to = end;
                    for (int i = 0; i < step; i++) { from = delta * from; to = delta * to; }
                    target.rotation = Quaternion.SlerpUnclamped(from, to, eased);
                    break;
                }
                case RotateMode.FastBeyond360:
                {
                    Vector3 change = endValue - startEuler;
                    target.eulerAngles = startEuler + change * step + change * eased;
                    break;
                }
                case RotateMode.WorldAxisAdd:
                    target.rotation = Quaternion.Euler(endValue * (step + eased)) * startRotation;
                    break;
                case RotateMode.LocalAxisAdd:
                    target.rotation = startRotation * Quaternion.Euler(endValue * (step + eased));
                    break;
            }
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> Running = new List<Tween>();
        private static bool hooked;

        internal static T Add<T>(T tween) where T : Tween
        {
            if (!hooked)
            {
                hooked = true;
                EngineLoop.BeforeUpdate += Update;
            }
            Running.Add(tween);
            return tween;
        }

        private static void Update()
        {
            foreach (var tween in Running.ToArray())
            {
                if (tween.killed) continue;
                if (tween is Tweener t && t.TargetLost) { tween.killed = true; Running.Remove(tween); continue; }
                bool running;
                try { running = tween.Step(Time.deltaTime); }
                catch (Exception e) { Debug.LogException(e); running = false; }
                if (running || tween.killed) continue;
                tween.killed = true;
                Running.Remove(tween);
                tween.onComplete?.Invoke();
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            DOTween.Add(new Tweener(target, endValue, duration, mode));
    }

    public static class TweenSettingsExtensions
    {
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            // Zero becomes one and any negative count loops forever, as in DOTween. Unlike
            // DOTween, where SetLoops has no effect once the tween has started, this stub stores
            // the count and loop type at any time, and Step reads them on every frame.
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            // Unset always becomes OutQuad in this stub. DOTween instead takes
            // DOTween.defaultEaseType, which starts as OutQuad but can be changed. Any other value
            // is kept as given.
            t.ease = ease == Ease.Unset ? Ease.OutQuad : ease;
            return t;
        }

        public static T OnComplete<T>(this T t, Action action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }
}
