/*
 * Dropdown row filled with plain string options that can set its value silently and size its width
 * from a character count.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

#pragma warning disable 0649
namespace Boardgame.NonVR.Ui.Settings
{
    public class NonVrSettingDropdown : NonVrSettingDropdownBase
    {
        [SerializeField]
        private RectTransform widthControl;

        [SerializeField]
        private int minWidth = 300;
        [SerializeField]
        private int maxWidth = 600;
        [SerializeField]
        private int characterWidth = 18;

        public void AddOption(string option)
        {
            TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData(option);
            dropdown.options.Add(optionData);
        }

        public void SetCurrentState(int state)
        {
            // Without notify, onValueChanged listeners do not run, so the caption is updated here
            // by hand instead of through OnValueChanged.
            dropdown.SetValueWithoutNotify(state);
            UpdateCustomCaption(state);
        }

        /// <summary>
        /// Sets the dropdown width from a character count
        /// </summary>
        /// <param name="charactersCnt">Number of characters to fit</param>
        public void SetWidth(int charactersCnt)
        {
            var size = widthControl.sizeDelta;
            // Width is characters times characterWidth, clamped: with defaults, 10 characters give
            // 180, raised to 300, and 40 give 720, cut to 600.
            size.x = Mathf.Clamp(charactersCnt * characterWidth, minWidth, maxWidth);
            widthControl.sizeDelta = size;
        }

        public int OptionsCount => dropdown.options.Count;
    }
}
