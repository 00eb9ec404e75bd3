/*
 * Tweens one colour property on this object's renderer material toward a target, one Step per
 * frame from Update. When the target is reached it clears its callback and then runs it.
 * AnimateMaterialProperty sets the start colour, target, duration and easing and resets the
 * elapsed time. A new call replaces any running animation, together with its pending callback,
 * which then never runs.
 */
using System;
using Fidelity.Easing;
using UnityEngine;

namespace Bowser.Interactables.States
{
    /// <summary>
    /// Animates a colour property of this renderer's material from its current value to a target
    /// over a duration; onComplete runs when the target is reached.
    /// </summary>
    public class SelectableAnimator : MonoBehaviour
    {
        private Renderer targetRenderer;
        private Material material;
        private int propertyId;
        private Color from;
        private Color to;
        private float duration;
        private float elapsed;
        private EasingType easing;
        private Action onComplete;
        private bool animating;

        public void AnimateMaterialProperty(int propertyId, Color target, float duration, EasingType easing, Action onComplete, bool useSharedMaterial)
        {
            // The renderer is looked up once and cached. With no Renderer or no material the call
            // does nothing and onComplete is never run.
            if (targetRenderer == null) targetRenderer = GetComponent<Renderer>();
            if (targetRenderer == null) return;
            // sharedMaterial changes every renderer using that material, while material gives this
            // renderer its own instance, so the change stays local.
            material = useSharedMaterial ? targetRenderer.sharedMaterial : targetRenderer.material;
            if (material == null) return;
            this.propertyId = propertyId;
            // A material without the property starts from the target, so the colour stays at the
            // target and only the callback waits for the duration.
            from = material.HasProperty(propertyId) ? material.GetColor(propertyId) : target;
            to = target;
            this.duration = duration;
            this.easing = easing;
            this.onComplete = onComplete;
            elapsed = 0f;
            animating = true;
            // A zero or negative duration finishes at once: Step sets the target and runs
            // onComplete before this method returns.
            if (duration <= 0f) Step(0f);
        }

        private void Update()
        {
            // Time.deltaTime is scaled time, so a time scale of 0 pauses the animation.
            if (animating) Step(Time.deltaTime);
        }

        private void Step(float deltaTime)
        {
            elapsed += deltaTime;
            // Progress is the elapsed share of the duration, capped at 1; with a duration of 2, t
            // is 0.25 after 0.5 s.
            float t = duration <= 0f ? 1f : Mathf.Clamp01(elapsed / duration);
            material.SetColor(propertyId, Color.Lerp(from, to, Ease(t)));
            if (t < 1f) return;
            animating = false;
            // The callback is cleared before it runs, so it can start a new animation without that
            // animation's callback being wiped afterwards.
            var done = onComplete;
            onComplete = null;
            done?.Invoke();
        }

        private float Ease(float t)
        {
            switch (easing)
            {
                case EasingType.Linear:
                default:
                    return t;
            }
        }
    }
}
