/*
 * Holds one news entry: its id and timestamp, plus per-locale text versions.
 */
using System;

namespace NewsFlash
{
    [Serializable]
    public class NewsItemEntry
    {
        public string timestamp;
        public string newsId;
        public LocalizedNewsItem[] localizedNewsItems;
    }
}
