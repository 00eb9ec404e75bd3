using System.Collections.Generic;
using UnityEngine;
using Localization;

namespace Boardgame.Ui.LobbyMenu {
	/// <summary>Informs and handles the logic which languages are selectable in the Bowser Lobby/Settings Menu.</summary>
	public class SelectableLanguagesController {
		/// <summary>
		/// Shared with the caller: the constructor keeps the passed list itself, and Reset clears
		/// and refills it, so the caller's list changes too.
		/// </summary>
		private readonly List<LocalizedLanguageName> selectableLanguages;

		/// <summary>Which locale is currently selected by the user in the Bowser Lobby/Settings Menu? NOT necessarily the user's current locale</summary>
		private int currentLanguageIndex;

		/// <summary>What is the device's default language? Which language do we want to revert back to if the user changes locale language but doesn't want to save it?</summary>
		private int defaultLanguageIndex;
		/// <summary>
		/// Cached count of selectableLanguages, refreshed only in Setup; every bounds check below
		/// relies on it matching the list.
		/// </summary>
		private int numOfSelectableLanguages;

		/// <param name="selectableLanguages">Which locales does The Hangar app have translations for?</param>
		/// <param name="currentLocaleCode">Which locale is the user currently using in the Hangar app right now?</param>
		public SelectableLanguagesController(List<LocalizedLanguageName> selectableLanguages, string currentLocaleCode) {
			// The list must be stored before Setup, which reads its count and entries.
			this.selectableLanguages = selectableLanguages;
			Setup(currentLocaleCode);
		}

		/// <param name="selectableLanguages">Which locales does The Hangar app have translations for?</param>
		/// <param name="currentLocaleCode">Which locale is the user currently using in the Hangar app right now?</param>
		public void Reset(List<LocalizedLanguageName> selectableLanguages, string currentLocaleCode) {
			// Clear before AddRange; if the caller passes the same list it already gave, it is
			// kept as it is.
			if(!ReferenceEquals(this.selectableLanguages, selectableLanguages)) {
				this.selectableLanguages.Clear();
				this.selectableLanguages.AddRange(selectableLanguages);
			}
			// Stored only here; the constructor leaves this field null.
			defaultLocaleCode = currentLocaleCode;
			Setup(currentLocaleCode);
		}

		// This must be a string, NOT LocalizedLanguageName object
		// Because in Lobby Menu, player has selected locale locally but might not be the same as global locale
		private string defaultLocaleCode;

		/// <summary>
		/// Both indices fall back to 0 when the code is not found, so an unknown locale selects the
		/// first entry; with an empty list both stay 0 and must not be used to index.
		/// </summary>
		private void Setup(string defaultLocaleCode) {
			numOfSelectableLanguages = selectableLanguages.Count;
			currentLanguageIndex = 0;
			defaultLanguageIndex = 0;
			for(int i = 0; i < numOfSelectableLanguages; i++) {
				if(selectableLanguages[i].locale == defaultLocaleCode) {
					currentLanguageIndex = i;
					defaultLanguageIndex = i;
					break;
				}
			}
		}

		/// <summary>Changes the currently selected locale using the Bowser Lobby/Settings menu to the previous language (if there is one, clamps to first).</summary>
		public void ChangeToPreviousLanguage() {
			// An empty list leaves the index at 0; decrementing then clamping keeps it at 0, so
			// the guard is only an early exit.
			if(numOfSelectableLanguages == 0) return;
			--currentLanguageIndex;
			if(currentLanguageIndex < 0) currentLanguageIndex = 0;
		}

		/// <summary>Changes the currently selected locale using the Bowser Lobby/Settings menu to the next language (if there is one, clamps to last).</summary>
		public void ChangeToNextLanguage() {
			if(numOfSelectableLanguages == 0) return;
			++currentLanguageIndex;
			// Clamps instead of wrapping: on a list of 3, pressing next at index 2 stays at 2.
			if(currentLanguageIndex >= numOfSelectableLanguages) currentLanguageIndex = numOfSelectableLanguages - 1;
		}

		/// <summary>Changes the currently selected locale using the Bowser Lobby/Settings menu to the specified language by locale code
		/// (if we can find a match).</summary>
		/// <returns>(bool) Returns true if we found and selected a matching locale in the menu.</returns>
		public bool ChangeToLanguageByLocale(string locale) {
			// Only the current selection changes; the default index is left alone so
			// ResetCurrentLanguageToDefault still returns to the saved language.
			for(int i = 0; i < numOfSelectableLanguages; i++) {
				if(selectableLanguages[i].locale == locale) {
					currentLanguageIndex = i;
					return true;
				}
			}
			return false;
		}

		/// <summary>Get the language currently selected in the Bowser Lobby/Settings menu.</summary>
		/// <returns>(LocalizedLanguageName) object containing the locale and the language name (or empty object if none selected).</returns>
		public LocalizedLanguageName GetCurrentlySelectedLanguage() {
			// A fresh placeholder is returned, because indexing an empty list would throw.
			if(numOfSelectableLanguages == 0) return new LocalizedLanguageName {
				locale = "",
				languageName = ""
			};
			return selectableLanguages[currentLanguageIndex];
		}

		/// <summary>Get the index of the locale in our list of selectable locale that is currently selected by the user. <para/>
		/// Use this to set e.g.: an index on a carousel that goes through the list of selectableLanguages with 
		/// List&lt;LocalizedLanguageName&gt; GetAllLanguageOptions()</summary>
		/// <returns>(int)index </returns>
		public int GetCurrentLocaleIndex() {
			return currentLanguageIndex;
		}

		/// <summary>Get all locales that we have a translated version for (and might possibly let the user select). Can geenerate a carousel
		/// of language options, for instance, that lets the user select their preferred locale.</summary>
		public List<LocalizedLanguageName> GetAllLanguageOptions() {
			// Returns the live list, not a copy, so edits by the caller change what this
			// controller indexes without updating the cached count.
			return selectableLanguages;
		}

		/// <summary>Resets the currentLanguageIndex to whatever the default one is (ie: if this was the player's saved language: selectableLanguages[defaultLanguageIndex]).</summary>
		public void ResetCurrentLanguageToDefault() {
			currentLanguageIndex = defaultLanguageIndex;
		}

		/// <summary>Changes the locale that ResetCurrentLanguageToDefault() returns to.</summary>
		/// <param name="localeCode">new locale to default to/return to.</param>
		public void SetDefaultLocale(string localeCode) {
			// An unknown code leaves the previous default in place, with no error reported.
			for(int i = 0; i < numOfSelectableLanguages; i++) {
				if(selectableLanguages[i].locale == localeCode) {
					defaultLanguageIndex = i;
					break;
				}
			}
		}
	}
}
