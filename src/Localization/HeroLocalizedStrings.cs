/*
 * Holds four localized hero strings; [Serializable] lets Unity serialize the public fields.
 */
using System;
using DataKeys;
namespace Localization
{
    [Serializable]
    public struct HeroLocalizedStrings
    {
        public string Name;
        public string SubTitle;
        public string Lore;
        public string Title;
    }
}
