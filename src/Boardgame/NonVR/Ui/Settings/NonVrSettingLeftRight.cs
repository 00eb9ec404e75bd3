/*
 * A setting row with left and right buttons that reports a signed step through ValueChanged; the
 * owning page decides what the step means and sets the shown value text.
 */
using TMPro;
using UnityEngine;

#pragma warning disable 0649
namespace Boardgame.NonVR.Ui.Settings
{
    public class NonVrSettingLeftRight : NonVrSettingBase
    {
        public delegate void ValueChangedDelegate(NonVrSettingLeftRight sender, int ordinalChange);

        public event ValueChangedDelegate ValueChanged;

        [SerializeField]
        private NonVrButton leftButton;
        [SerializeField]
        private NonVrButton rightButton;
        [SerializeField]
        private TMP_Text valueText;
        private float lastChangeValueByDelta;

        protected override void Awake()
        {
            // Handlers are added in Awake and removed in OnDestroy, so each component life
            // registers exactly one pair.
            leftButton.clickCallback += OnLeftButtonClick;
            rightButton.clickCallback += OnRightButtonClick;
        }

        private void OnDestroy()
        {
            leftButton.clickCallback -= OnLeftButtonClick;
            rightButton.clickCallback -= OnRightButtonClick;
        }

        private void OnLeftButtonClick()
        {
            ValueChanged?.Invoke(this, -1);
        }

        private void OnRightButtonClick()
        {
            ValueChanged?.Invoke(this, 1);
        }

        public void ChangeValueByDelta(int changeDelta)
        {
            // Don't let it trigger every frame, but wait some time in between
            if (changeDelta != 0 && Time.realtimeSinceStartup - lastChangeValueByDelta > 0.25f)
            {
                // The time is stored only for an accepted step, so the 0.25 s wait counts from it:
                // calls at 1.0 s and 1.2 s send one step, a call at 1.3 s sends another; a zero
                // delta neither fires nor resets the timer, and button clicks skip this wait.
                lastChangeValueByDelta = Time.realtimeSinceStartup;
                ValueChanged?.Invoke(this, changeDelta);
            }
        }

        public void SetValueText(string text)
        {
            valueText.text = text;
        }
    }
}
