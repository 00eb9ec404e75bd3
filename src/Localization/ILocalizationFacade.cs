/*
 * Locale contract: lists available language names, tests a locale, gets or sets the current
 * locale, and reads the default.
 */
using System.Collections.Generic;

namespace Localization
{
    public interface ILocalizationFacade
    {
        List<LocalizedLanguageName> GetAvailableLocalizedLanguageNames();
        bool IsLocaleAvailable( string locale );
        string GetCurrentLocale();
        void SetCurrentLocale( string locale );
        string GetDefaultLocale();
    }
}
