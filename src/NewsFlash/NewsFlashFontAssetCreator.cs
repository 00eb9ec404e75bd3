/*
 * Creates TextMesh Pro font assets from the settings for a locale and caches them for reuse. The
 * cache key is the locale of the returned settings, not the locale that was requested. Cached
 * assets are never removed, so they live as long as this creator does.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.TextCore.LowLevel;

namespace NewsFlash
{
    public class NewsFlashFontAssetCreator
    {
        public NewsFlashFontAssetCreator(NewsFlashFontAssetCreationSettings newsFlashFontAssetCreationSettings)
        {
            creationSettings = newsFlashFontAssetCreationSettings;
        }

        /// <summary>
        /// Example: if neither "fr-FR" nor "de-DE" has an override, both resolve to the default
        /// settings and share one cached asset.
        /// </summary>
        public TMP_FontAsset CreateFontAsset(string locale)
        {
            var settings = creationSettings.GetSettingsForLocale(locale);
            TMP_FontAsset fontAsset = GetFontAssetForLocale(settings.locale);

            if (fontAsset == null)
            {
                fontAsset = CreateFontAssetFromSetting(settings);
                createdFontAtlases.Add(new FontAssetsPerLocale()
                {
                    locale = settings.locale,
                    fontAsset = fontAsset
                });
            }

            return fontAsset;
        }

        private TMP_FontAsset CreateFontAssetFromSetting(NewsFlashFontAssetCreationSettings.Settings settings)
        {
            var createParameters = settings.parameters;

            // A dynamic, multi-atlas SDF asset adds glyphs from the base font as text needs them,
            // so its atlases can grow with the characters used.
            TMP_FontAsset fontAsset = TMP_FontAsset.CreateFontAsset(
                settings.font,
                createParameters.samplingPointSize,
                createParameters.padding,
                renderMode,
                createParameters.atlasWidth,
                createParameters.atlasHeight,
                atlasPopulationMode,
                enableMultiAtlasSupport
            );

            // The name gets a local-time "HHmmss" suffix, so base font "Base" created at 14:25:30
            // is named "Base142530".
            fontAsset.name = settings.font.name + System.DateTime.Now.ToString("HHmmss");
        
            return fontAsset;
        }

        private TMP_FontAsset GetFontAssetForLocale(string locale)
        {
            for (int i = 0; i < createdFontAtlases.Count; i++)
            {
                if (createdFontAtlases[i].locale == locale)
                {
                    return createdFontAtlases[i].fontAsset;
                }
            }

            return null;
        }
        
        
        private class FontAssetsPerLocale
        {
            public string locale;
            public TMP_FontAsset fontAsset;
        }

        private NewsFlashFontAssetCreationSettings creationSettings;
        private GlyphRenderMode renderMode = GlyphRenderMode.SDFAA;
        private AtlasPopulationMode atlasPopulationMode = AtlasPopulationMode.Dynamic;
        private bool enableMultiAtlasSupport = true;
        private List<FontAssetsPerLocale> createdFontAtlases = new List<FontAssetsPerLocale>();
    }
}
