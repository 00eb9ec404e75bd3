/*
 * Pops an object in and out by tweening its Y scale between zero and the height taken from the
 * constructor's transform. Only one tween runs at a time, because each fade cancels the previous
 * one. IsFullyOrPartiallyVisible becomes true as a fade-in starts and false only when a fade-out
 * completes. Callers pass the GameObject to each fade, and the height always comes from the
 * constructor's transform.
 */
namespace Boardgame.BoardPiece
{
    using System;
    using UnityEngine;
    
    public class FowPopFade
    {
        /// <summary>
        /// -1 means no tween is running.
        /// </summary>
        private int tweenId = -1;
        float originalY;
        const float fadeDuration = 0.25f;
        public bool IsFullyOrPartiallyVisible { get; private set; }

        public FowPopFade(Transform transform)
        {
            IsFullyOrPartiallyVisible = false;
            originalY = transform.localScale.y;
        }

        private void CancelTween()
        {
            if (tweenId != -1)
            {
                LeanTween.cancel(tweenId);
                tweenId = -1;
            }
            return;
        }

        public void FadeIn(GameObject gameObject)
        {
            CancelTween();
            Vector3 localScale = gameObject.transform.localScale;
            // Set before the tween, so an object that is still growing already counts as visible.
            IsFullyOrPartiallyVisible = true;
            // Starts from zero height, so every fade-in grows from nothing, even when it
            // interrupts a fade-out.
            gameObject.transform.localScale = new Vector3(localScale.x, 0f, localScale.z);
            tweenId = LeanTween.scaleY(gameObject, originalY, fadeDuration)
                               .setEase(LeanTweenType.easeOutSine)
                               .id;
            return;
        }

        public void FadeOut(GameObject gameObject, Action whenFinished)
        {
            CancelTween();
            Vector3 localScale = gameObject.transform.localScale;
            // Starts from full height, so an interrupted fade-in jumps to full height before it
            // shrinks.
            gameObject.transform.localScale = new Vector3(localScale.x, originalY, localScale.z);
            tweenId = LeanTween.scaleY(gameObject, 0f, fadeDuration)
                .setEase(LeanTweenType.easeOutSine)
                .setOnComplete(()
                                   =>
                               {
                                   IsFullyOrPartiallyVisible = false;
                                   whenFinished?.Invoke();
                                   // After the callback the scale is set back to full height with
                                   // the x and z read at the start.
                                   gameObject.transform.localScale = new Vector3(localScale.x, originalY, localScale.z);
                               })
                                   .id;
            return;
        }
    }
}
