/*
 * Provides an editor-created asset holding the locale-to-language-name table that
 * `LocalizationFacade` receives and searches.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Localization
{
    [CreateAssetMenu(menuName = "ScriptableObjects/LocalizedLanguageNameMappings")]
    public class LocalizedLanguageNameMappings : ScriptableObject
    {
        /// <summary>
        /// The serialized list itself is returned, so callers share it with the asset.
        /// </summary>
        public List<LocalizedLanguageName> GetMappings()
        {
            return mappings;
        }


        [SerializeField] [Header("Add a locale code and the localized name of the language.")] private List<LocalizedLanguageName> mappings = new List<LocalizedLanguageName>();
    }
}
