/*
 * Holds one news page ready for display: its locale, id, preformatted timestamp text, title and
 * body.
 */
using System;
using UnityEngine;

namespace NewsFlash
{
    [Serializable]
    public class NewsItem
    {
        public string locale;
        public string newsId;
        public string timestamp;
        public string title;
        public string body;
    }
}
