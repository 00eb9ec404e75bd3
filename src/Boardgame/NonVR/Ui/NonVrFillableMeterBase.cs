/*
 * Animates a fill meter whose values are fill fractions, where 1 is a full bar. Subclasses call
 * OnValueChanged, which queues targets and splits values of 1 or more into a full fill followed by
 * a drop to empty. Each Tick starts a LeanTween toward the next queued target, but only when no
 * tween is running. The tween writes DisplayValue, which updates the fill image and the "N/max"
 * text. PreviewValue drives a second image, offset by the display value when the subclass allows a
 * preview. ForceFinishUpdate, called on disable, jumps to the final value and clears the queue and
 * the tween.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.NonVR.Ui
{
    public class NonVrFillableMeterBase : MonoBehaviour
    {
        [SerializeField] protected Image fillImage;
        [SerializeField] protected Image fillPreviewImage;
        [SerializeField] private TMP_Text defaultFractionText;

        /// <summary>
        /// Pending targets in order; Tick takes from the front and ForceFinishUpdate jumps to the
        /// back.
        /// </summary>
        protected List<float> queuedTargetValues;
        /// <summary>
        /// Target of the running tween, or null when none runs; Tick waits while it is set.
        /// </summary>
        float? tweeningTargetValue;

        float previousTargetValue;

        //Exposed this outside so other scripts can read the onGoing animation state
        public bool IsAnimating { get; private set; } = false;

        public event Action AnimationStarted;

        public event Action AnimationEnded;

        /// <summary>
        /// Handle of the last started tween, used by ForceFinishUpdate to cancel it.
        /// </summary>
        LTDescr activeTween;
        //Stores the amounts of full fill finish we need in order to go the value of the list one by one adding one at a time
        int queuedMeterFillCounter;
        
        //Determines if preview should be visible. i.e. ManaMeter during hand card discard
        protected virtual bool CanShowPreview => true;
        
        //Value that represents the 100% - 0% of mana/xp
        protected virtual int MaximumValueRange => 100;

        //Will restrict the meter to fill up fully every time it reaches the value it should not pass its max value range to work properly
        protected int QueuedMeterFillCount => queuedMeterFillCounter;

        protected virtual void Awake()
        {
            queuedTargetValues = new List<float>(8);

            DisplayValue = 0f;
            PreviewValue = 0f;
            previousTargetValue = 0f;

            IsAnimating = false;
            // IsAnimating follows these events, so every path that starts or ends a tween has to
            // raise them, including the catch block in StartTransition.
            AnimationStarted += () => IsAnimating = true;
            AnimationEnded += () => IsAnimating = false;
        }

        protected virtual void OnDisable()
        {
            ForceFinishUpdate();
        }

        protected void ForceFinishUpdate()
        {
            bool hasQueuedValues = (queuedTargetValues.Count > 0);
            bool activeTweenExists = (activeTween != null);
            
            if (hasQueuedValues)
            {
                // The last pending target is where the meter would settle, so it is shown directly
                // and the steps before it are skipped.
                DisplayValue = queuedTargetValues[^1];
                queuedTargetValues.Clear();
            }
            else if (activeTweenExists)
            {
                // the active tween should complete after it's cancelled. the tween already performs actions that update the display and UI.
                // if i add the same actions here, it can overwrite changes when the new turn starts.
                // this ensures that the value gets updated.
                float newDisplayValue = tweeningTargetValue ?? DisplayValue;
                DisplayValue = newDisplayValue;
            }

            if (hasQueuedValues || activeTweenExists)
            {
                // The counter is reset because the skipped full-fill steps will never complete to
                // decrement it.
                previousTargetValue = DisplayValue;
                queuedMeterFillCounter = 0;
                if (activeTweenExists)
                {
                    LeanTween.cancel(activeTween.uniqueId);
                }
                activeTween = null;
                tweeningTargetValue = null;
                AnimationEnded?.Invoke();
            }
        }

        protected void OnValueChanged(float newValue)
        {
            // Acts as an if: with nothing queued, a value within 0.001 of the running tween's
            // target is ignored, so a repeated update doesn't queue the same target again.
            while (queuedTargetValues.Count == 0 && tweeningTargetValue.HasValue && 
                   Mathf.Abs(newValue - tweeningTargetValue.Value) < .001f)
            {
                return;
            }
            
            // Example: 1.3 queues 1 then 0, raises the counter once and leaves 0.3.
            while (newValue >= 1f)
            {
                queuedTargetValues.Add(1f);
                queuedTargetValues.Add(0f);
                queuedMeterFillCounter++;
                newValue -= 1f;
            }

            // make sure gauge animates to 0 before increasing
            int lastIndex = queuedTargetValues.Count - 1;
            if (lastIndex >= 0)
            {
                var lastValue = queuedTargetValues[lastIndex];
                // Read as (last > 0 and new >= last) or new ≈ last. Queue [0.4] plus 0.6 becomes
                // [0.6], while [0.4] plus 0.2 stays [0.4, 0.2]. A trailing 0 left by a full fill
                // is replaced only by another 0, so the 1, 0 pair in the 1.3 example is followed
                // by 0.3.
                if (lastValue > 0f && newValue >= lastValue || Mathf.Abs(newValue - lastValue) < .001f)
                {
                    queuedTargetValues.RemoveAt(lastIndex);
                }
            }

            // Negative values are clamped, so the meter never targets below empty.
            queuedTargetValues.Add(Mathf.Max(0f, newValue));
        }

        public virtual void Tick()
        {
            // Only one transition runs at a time; queued targets wait until the running tween's
            // completion clears tweeningTargetValue.
            if (tweeningTargetValue != null || queuedTargetValues.Count == 0)
            {
                return;
            }

            var targetValue = queuedTargetValues[0];
            queuedTargetValues.RemoveAt(0);

            StartTransition(targetValue);
        }

        private void StartTransition(float targetValue)
        {
            // The tween starts from what is currently shown, so direct DisplayValue writes by
            // subclasses become the starting point.
            previousTargetValue = DisplayValue;

            bool goingUp = targetValue > previousTargetValue;
            bool goingDown = targetValue < previousTargetValue;
            if (!goingUp && !goingDown)
            {
                // For an equal target no tween starts and tweeningTargetValue stays null, so the
                // next Tick moves on to the following entry.
                return;
            }

            // Drops take 0.2 s. Rises take the fill delta in seconds, with a minimum of 0.5 s: 0.2
            // to 1 takes 0.8 s, and 0.1 to 0.3 takes 0.5 s.
            float animationTime = goingDown ? 0.2f : Mathf.Max(0.5f, targetValue - previousTargetValue);
            LeanTweenType easingType = goingDown ? LeanTweenType.easeOutExpo : LeanTweenType.easeInOutCubic;

            tweeningTargetValue = targetValue;

            Transform audioTransform = NonVRCameraAudio.Transform;

            try
            {
                AnimationStarted?.Invoke();

                activeTween = LeanTween.value(gameObject, previousTargetValue, targetValue, animationTime)
                    .setEase(easingType)
                    .setOnUpdate(animatedValue => { DisplayValue = animatedValue; })
                    .setOnComplete(() =>
                    {
                        DisplayValue = targetValue;
                        tweeningTargetValue = null;
                        PreviewValue = 0f;
                        // Only the drop from a full bar to empty, the second half of a queued full
                        // fill, uses up one counted fill.
                        if (queuedMeterFillCounter > 0 &&  targetValue <= 0 && previousTargetValue >= 1)
                        {
                            queuedMeterFillCounter--;
                        }
                        
                        if (goingUp)
                        {
                            MotherbrainAudio.OnCardMeterXpFillStop(audioTransform);
                        }
                        AnimationEnded?.Invoke();
                    });

                if (goingUp)
                {
                    activeTween.setOnStart(() => MotherbrainAudio.OnCardMeterXpFillStart(audioTransform));
                }
            }
            catch (Exception)
            {
                // Clears the target and the animation state so Tick isn't blocked after a failed
                // start, then lets the exception continue.
                tweeningTargetValue = null;
                AnimationEnded?.Invoke();
                throw;
            }
        }

        protected float DisplayValue
        {
            get => fillImage.fillAmount;
            set
            {
                // Example: 0.456 with a range of 100 gives "46/100".
                var valueString = Mathf.RoundToInt(value * MaximumValueRange) + "/" + MaximumValueRange;
                defaultFractionText.text = valueString;
                fillImage.fillAmount = value;
                // fillImage is set first, so resetting the preview here places it at the new
                // display value; a preview is dropped once the fill passes it.
                if (value > PreviewValue && PreviewValue > 0f)
                {
                    PreviewValue = 0f;
                }
                OnDisplayValueUpdated(valueString);
            }
        }
        protected virtual void OnDisplayValueUpdated(string newValue) { }
        protected float PreviewValue
        {
            get => fillPreviewImage.fillAmount;
            set
            {
                // The text holds only the preview amount, taken before the offset. A preview of
                // 0.25 over a display of 0.4 shows "25", and the preview fill sits at 0.65.
                var valueString = Mathf.RoundToInt(value * MaximumValueRange).ToString();
                if (CanShowPreview)
                {
                    // When no preview is allowed the raw value is used, so 0 empties the preview
                    // bar completely.
                    value += DisplayValue;
                }
                fillPreviewImage.fillAmount = value;
                OnPreviewValueUpdated(valueString);
            }
        }
        protected virtual void OnPreviewValueUpdated(string newValue) { }
    }
}
