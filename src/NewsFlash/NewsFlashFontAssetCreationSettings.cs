/*
 * Provides an editor asset with the font and atlas parameters used to generate news font assets,
 * plus optional per-locale overrides. `GetSettingsForLocale` returns the override whose locale
 * matches exactly, or the default settings otherwise.
 */
using System;
using UnityEngine;

namespace NewsFlash
{
    [CreateAssetMenu(menuName = "ScriptableObjects/NewsFlash/FontAssetCreationSettings")]
    public class NewsFlashFontAssetCreationSettings : ScriptableObject
    {
        [SerializeField] private Settings defaultSettings;
        [SerializeField][Tooltip("Locales that should use specific settings")] private Settings[] settingsPerLocale;

        /// <summary>
        /// Unity calls `Reset` when the asset is created or reset in the editor. This sets a
        /// 40-point sampling size, 5 padding and a 512x512 atlas, and clears all overrides.
        /// </summary>
        public void Reset()
        {
            defaultSettings = new Settings
            {
                locale = "default",
                parameters = new Parameters
                {
                    samplingPointSize = 40,
                    padding = 5,
                    atlasHeight = 512,
                    atlasWidth = 512,
                }
            };

            settingsPerLocale = null;
        }

        public NewsFlashFontAssetCreationSettings.Settings GetSettingsForLocale(string locale)
        {
            //Search for correct settings
            for (int i = 0, length = settingsPerLocale.Length; i < length; i++)
            {
                // The comparison is an exact string match, so "en-US" does not match "en".
                if (settingsPerLocale[i].locale == locale)
                {
                    Settings localeSpecificSettings = settingsPerLocale[i];
                    //Set parameter to default one in case specific ones were not set
                    if (localeSpecificSettings.parameters == null)
                    {
                        // This writes into the stored override object, so the defaults stay
                        // attached to it afterwards. Only the parameters fall back; the override's
                        // font does not.
                        localeSpecificSettings.parameters = defaultSettings.parameters;
                    }
                    return localeSpecificSettings;
                }
            }

            // Unmatched locales share this one object, whose locale is "default" after `Reset`.
            return defaultSettings;
        }

        [Serializable]
        public class Settings
        {
            [Tooltip("Locale code (en-US, ja-JP etc.).")]
            public string locale;
            [Tooltip("The font to use as the base when creating the font asset.")]
            public Font font;
            public Parameters parameters;
        }

        [Serializable]
        public class Parameters
        {
            public int samplingPointSize;
            public int padding;
            public int atlasWidth;
            public int atlasHeight;
        }
    }
}
