/*
 * Language dropdown that keeps a list of locale codes alongside its options, turns a chosen option
 * index into a locale code for the game settings page, and sets each item's font from its locale
 * when the list opens.
 */
using System.Collections.Generic;
using Localization;
using TMPro;
using UnityEngine.Events;

#pragma warning disable 0649
namespace Boardgame.NonVR.Ui.Settings
{
    public class NonVrSettingDropdownLocale : NonVrSettingDropdownBase
    {
        private List<string> locales = new List<string>();

        private NonVrGameSettingsPageController controller;

        private UnityEvent<int> dropdownChanged;

        public void Setup(NonVrGameSettingsPageController controller, int currentIndex)
        {
            this.controller = controller;
            if (dropdown != null)
            {
                // The listener is added before the value is set, so a new index immediately
                // triggers ChangeLanguage for that locale.
                dropdownChanged = dropdown.onValueChanged;
                dropdownChanged.AddListener(ChangeLanguage);
                dropdown.value = currentIndex;
            }
        }

        /// <summary>Clears the locale codes with the options, so both lists keep the same order.</summary>
        public new void ClearOptions()
        {
            locales.Clear();
            base.ClearOptions();
        }

        public void AddOption(LocalizedLanguageName language)
        {
            if (dropdown != null)
            {
                // A locale already in the list is not added again, but its option still is.
                if (!locales.Contains(language.locale))
                {
                    locales.Add(language.locale);
                }

                TMP_Dropdown.OptionData optionData = new TMP_Dropdown.OptionData(language.languageName);
                dropdown.options.Add(optionData);
            }
        }

        private void ChangeLanguage(int lang)
        {
            // The dropdown index is used directly as the index into locales.
            controller.ChangeLanguage(locales[lang]);
        }

        protected override void OnOpened()
        {
            var allItems = GetAllOptionItems();
            // Item i takes locale i−1 and item 0 is skipped, e.g. with three languages items 1–3
            // take locales 0–2.
            for (int i = 1, length = allItems.Length; i < length; i++)
            {
                allItems[i].LocalizedText.OverrideFontWithLocale(locales[i - 1]);
            }
        }
    }
}
