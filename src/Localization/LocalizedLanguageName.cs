/*
 * Pairs a locale code with the display name of its language, serializable so it can be edited in
 * Unity assets.
 */
using System;
using UnityEngine;

namespace Localization
{
    [Serializable]
    public class LocalizedLanguageName
    {
        public string locale;
        public string languageName;
    }

}
