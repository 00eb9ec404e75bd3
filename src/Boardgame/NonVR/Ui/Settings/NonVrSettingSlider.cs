/*
 * A settings slider that works in whole numbers. It updates its value label and reports values
 * rounded to int through ValueChanged while the value changes, and through EndDragging when
 * dragging ends. With autoInitialize the serialized range is applied in Awake and the slider
 * starts at maxValue. ChangeValue gives stepped input in multiples of sliderChangeFactor and
 * raises both callbacks.
 */
using System;
using TMPro;
using Boardgame.Ui;
using UnityEngine;

namespace Boardgame.NonVR.Ui.Settings
{
    public class NonVrSettingSlider : NonVrSettingBase
    {
        public Action<int> EndDragging = null;
        public Action<int> ValueChanged = null;

        [SerializeField] protected SettingSlider slider = null;
        [SerializeField] protected TMP_Text sliderValue = null;
        [SerializeField] protected bool showValueAsPercentage = false;

        [Header("Auto initialize")]
        [SerializeField] private bool autoInitialize = false;
        [SerializeField] private int minValue = 0;
        [SerializeField] private int maxValue;

        /// <summary>
        /// Step size for ChangeValue. Values snap to multiples of it.
        /// </summary>
        private const float sliderChangeFactor = 5f;

        protected override void Awake()
        {
            if (autoInitialize)
            {
                Setup(minValue, maxValue);
                // An auto-initialized slider starts at its maximum value.
                Initialize(maxValue);
            }
        }

        public void Setup(int min, int max)
        {
            slider.minValue = min;
            slider.maxValue = max;
            slider.wholeNumbers = true;
        }

        private void OnEndDragging(float value)
        {
            UpdateValueText(value);
            EndDragging?.Invoke(Mathf.RoundToInt(value));
        }

        private void OnValueChanged(float value)
        {
            UpdateValueText(value);
            ValueChanged?.Invoke(Mathf.RoundToInt(value));
        }

        /// <summary>
        /// SetValue runs before the listeners are added, so the starting value does not raise
        /// ValueChanged or EndDragging.
        /// </summary>
        public void Initialize(float value)
        {
            SetValue(value);
            slider.onValueChanged.AddListener(OnValueChanged);
            slider.EndDragging += OnEndDragging;
        }

        public void SetValue(float value)
        {
            slider.value = value;
            UpdateValueText(value);
        }

        public void ChangeValue(float changeDelta)
        {
            if (changeDelta == 0)
                return;

            // prevent slider value from being rounded to next transitional at transitions between +/-
            float actualValue = Mathf.Floor((slider.value + (changeDelta * sliderChangeFactor)) / sliderChangeFactor) * sliderChangeFactor;

            slider.value = Mathf.Clamp(actualValue, slider.minValue, slider.maxValue);
            // A stepped change counts as both a change and a finished drag, so listeners of either
            // action see it.
            OnValueChanged(slider.value);
            OnEndDragging(slider.value);
        }

        private void UpdateValueText(float value)
        {
            string text = value.ToString();
            // With the percentage option a value of 45 shows as "45%".
            if (showValueAsPercentage)
                text += "%";

            sliderValue.text = text;
        }
    }
}
