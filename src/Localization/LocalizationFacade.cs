/*
 * Builds the list of selectable languages from the locales reported by `Locale.Instance` and lets
 * UI code switch the active locale by code or by list index. The constructor runs `Setup` at once,
 * so the locale system must already be usable at construction time. `Setup` records the locale
 * current at that moment as the default. It then pairs each available locale with a display name
 * from the supplied mappings. Later calls read and change the live locale through
 * `Locale.Instance`, while the list and the default stay as captured.
 */
using Fidelity.Localization;
using Fidelity.Singleton;
using Prototyping;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Localization
{
    // Facade class that hides the implementation from UI Code
    public class LocalizationFacade : ILocalizationFacade
    {
        /// <summary>
        /// The mapping list is stored before `Setup` runs because `Setup` looks display names up in
        /// it.
        /// </summary>
        public LocalizationFacade(List<LocalizedLanguageName> localizedLanguageNames)
        {
            allLocalizedLanguagesNames = localizedLanguageNames;
            Setup();
        }

        private void Setup()
        {
            // This is captured once, so `GetDefaultLocale` keeps returning it even after
            // `SetCurrentLocale` changes the live locale.
            defaultLocale = Locale.Instance.GetCurrentLocale();

            availableLanguageNames = new List<LocalizedLanguageName>();
            numOfAvailableLanguageNames = 0;

            string[] availableLocales = Locale.Instance.GetAvailableLocales();

            // With no reported locales the list stays empty and the count stays 0, so
            // `IsLocaleAvailable` returns false and `SetCurrentLocaleByIndex` logs an error for
            // every index.
            if(availableLocales == null)
            {
                return;
            }

            foreach (string locale in availableLocales)
            {
                // The "dummy" locale is left out, so it gets no index and can never be selected
                // through this class.
                if (locale == "dummy")
                {
                    continue;
                }

                // The list order follows `GetAvailableLocales` with "dummy" removed, and
                // `SetCurrentLocaleByIndex` relies on that order.
                LocalizedLanguageName localeAndLanguageName = GetLocaleAndLanguageNameMapping(locale);
                availableLanguageNames.Add(localeAndLanguageName);
                numOfAvailableLanguageNames++;
            }
        }


        /// <summary>
        /// The first mapping whose locale matches wins. An unmapped locale falls back to using its
        /// own code as the name, so "xx" gives languageName "xx".
        /// </summary>
        private LocalizedLanguageName GetLocaleAndLanguageNameMapping(string locale)
        {
            for (int i = 0; i < allLocalizedLanguagesNames.Count; i++)
            {
                LocalizedLanguageName localizedLanguageName = allLocalizedLanguagesNames[i];
            
                if (localizedLanguageName.locale == locale)
                {
                    return new LocalizedLanguageName()
                    {
                        locale = locale,
                        languageName = localizedLanguageName.languageName
                    };
                }
            }

            return new LocalizedLanguageName()
            {
                locale = locale,
                languageName = locale
            };
        }

        public List<LocalizedLanguageName> GetAvailableLocalizedLanguageNames()
        {
            return availableLanguageNames;
        }


        /// <summary>
        /// This reads the live value on every call, unlike `GetDefaultLocale`.
        /// </summary>
        public string GetCurrentLocale()
        {
            return Locale.Instance.GetCurrentLocale();
        }

        public bool IsLocaleAvailable(string locale)
        {
            if (numOfAvailableLanguageNames == 0)
            {
                return false;
            }

            // The count is raised together with each `Add` in `Setup`, so it always equals the
            // list's length here.
            for(int i = 0; i < numOfAvailableLanguageNames; i++)
            {
                if(availableLanguageNames[i].locale == locale)
                {
                    return true;
                }
            }

            return false;
        }

        public void SetCurrentLocale(string locale)
        {
            // An unchanged locale skips both the log line and the `SetLocale` call.
            if (GetCurrentLocale() == locale)
            {
                return;
            }

            RG.Log(LOG_CAT, "Set current locale to " + locale);
            Locale.Instance.SetLocale(locale);
        }

        public void SetCurrentLocaleByIndex(int index)
        {
            // Example: with 3 available languages, only indices 0 to 2 pass this check; -1 or 3
            // log an error and leave the locale unchanged.
            if (numOfAvailableLanguageNames == 0 || 
                index < 0 || index >= numOfAvailableLanguageNames)
            {
                RG.LogError($"Index {index} was out of bounds in {LOG_CAT}. Number of available locales: {numOfAvailableLanguageNames}. Will not update currentLocale");
                return;
            }

            LocalizedLanguageName localizedLanguageName = availableLanguageNames[index];

            if (GetCurrentLocale() == localizedLanguageName.locale)
            {
                return;
            }

            RG.Log(LOG_CAT, "Set current locale to " + localizedLanguageName.locale);
            Locale.Instance.SetLocale(localizedLanguageName.locale);
        }

        public string GetDefaultLocale()
        {
            return defaultLocale;
        }

        List<LocalizedLanguageName> availableLanguageNames;
        readonly List<LocalizedLanguageName> allLocalizedLanguagesNames;
        /// <summary>
        /// Kept equal to `availableLanguageNames.Count`.
        /// </summary>
        int numOfAvailableLanguageNames;

        private const string LOG_CAT = "LocalizationFacade";

        private string defaultLocale;
    }
}
