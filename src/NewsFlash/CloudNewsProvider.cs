/*
 * Downloads a JSON list of news entries, keeps it in memory and turns entries into NewsItem
 * objects for a requested locale. A successful FetchNews must come first: it stores the parsed
 * response and picks the entry with the newest timestamp as the latest. GetLatestNews and
 * GetNewsPage then choose a translation, falling back to the settings' default locale, and format
 * the timestamp with a pattern the caller supplies. CloudStoreNewsProviderSettings is an asset
 * that holds the URL, the timeout and the fallback locale.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace NewsFlash
{
    public class CloudStoreNewsProvider : INewsProvider
    {
        /// <summary>
        /// JsonUtility fills newsItems from a top-level JSON field of the same name; if that field
        /// is absent, newsItems stays null.
        /// </summary>
        [Serializable]
        public class NewsWebResponse
        {
            public NewsItemEntry[] newsItems;
        }

        private const string logCat = "CloudStoreNewsProvider";

        private readonly NewsFlashWebRequest newsFlashWebRequest;
        private readonly CloudStoreNewsProviderSettings settings;

        private NewsWebResponse fetchedResponse;

        private NewsItemEntry latestNewsEntry;

        public CloudStoreNewsProvider(NewsFlashWebRequest newsFlashWebRequest,
                                        CloudStoreNewsProviderSettings settings)
        {
            this.newsFlashWebRequest = newsFlashWebRequest;
            this.settings = settings;
        }

        public void FetchNews(Action onFetchSuccess, Action<string> onFetchFail)
        {
            // Only the latest entry is cleared here; fetchedResponse keeps the previous result
            // until this request either succeeds or finds no news.
            latestNewsEntry = null;

            // The first callback receives the downloaded body, and the second passes the request's
            // error text unchanged to onFetchFail.
            newsFlashWebRequest.SendNewsFlashRequest(settings.newsURL, settings.timeoutInSeconds,
                downloadHandler =>
                {
                    try
                    {
                        var newsWebResponse = JsonUtility.FromJson<NewsWebResponse>(downloadHandler.text);
                        // An empty list counts as a failure and clears both cached values.
                        if (newsWebResponse.newsItems == null || newsWebResponse.newsItems.Length == 0)
                        {
                            fetchedResponse = null;
                            latestNewsEntry = null;
                            onFetchFail?.Invoke("No news found.");
                        }
                        else
                        {
                            fetchedResponse = newsWebResponse;
                            latestNewsEntry = GetLatestNewsItemEntry(newsWebResponse);
                            onFetchSuccess?.Invoke();
                            Debug.Log($"CloudStoreNewsProvider: Fetched news response with {newsWebResponse.newsItems.Length} pages");
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError($"{logCat}: Exception caught when fetching web response. Error: {e}");
                        onFetchFail?.Invoke("Exception caught when fetching news.");
                    }
                }, error => onFetchFail?.Invoke(error)
            );
        }

        public NewsItem GetLatestNews(string locale, string dateFormat)
        {
            try
            {
                // This is null until a fetch succeeds, and again from the start of each new fetch.
                if (latestNewsEntry == null)
                {
                    return null;
                }

                return GetLatestNewsItemForLocale(locale, dateFormat);
            }
            catch (Exception e)
            {
                Debug.LogError($"{logCat}: Exception caught when creating news items from web response. Error: {e}");
                return null;
            }
        }

        /// <summary>
        /// page is a zero-based index into the entries in the order the server sent them, not
        /// sorted by date; an out-of-range page returns null.
        /// </summary>
        public NewsItem GetNewsPage(string locale, string dateFormat, int page)
        {
            try
            {
                return GetNewsPageItemForLocale(locale, dateFormat, page);
            }
            catch (Exception e)
            {
                Debug.LogError($"{logCat}: Exception caught when creating news items from web response. Error: {e}");
                return null;
            }
        }

        /// <summary>
        /// Scans for the greatest parsed timestamp, starting from a fixed early floor, so an entry
        /// dated at or before the floor is never chosen. On equal timestamps the earlier entry
        /// wins. DateTime.Parse uses the current culture and throws on unparsable text, which
        /// FetchNews catches.
        /// </summary>
        private NewsItemEntry GetLatestNewsItemEntry(NewsWebResponse response)
        {
            if (response == null || response.newsItems == null)
            {
                return null;
            }

            var newsItemCount = response.newsItems.Length;
            var greatestTime = new DateTime(1900, 1, 1);
            NewsItemEntry latestNewsItem = null;
            for (var i = 0; i < newsItemCount; i++)
            {
                var itemTime = DateTime.Parse(response.newsItems[i].timestamp);

                if (itemTime > greatestTime)
                {
                    greatestTime = itemTime;
                    latestNewsItem = response.newsItems[i];
                }
            }
            return latestNewsItem;
        }

        private NewsItem GetLatestNewsItemForLocale(string locale, string dateFormat)
        {
            return GetNewsItemForLocale(locale, dateFormat, latestNewsEntry);
        }

        private NewsItem GetNewsPageItemForLocale(string locale, string dateFormat, int page)
        {
            return FetchedPageExists(page) ? GetNewsItemForLocale(locale, dateFormat, fetchedResponse.newsItems[page]) : null;
        }

        /// <summary>
        /// Takes the first translation whose locale equals the request exactly, otherwise the first
        /// one equal to settings.defaultLocale, and returns null if neither exists. For example, a
        /// request for "pt-BR" on an entry with only en-US and fr-FR, with default en-US, returns
        /// the en-US text with locale "en-US".
        /// </summary>
        private NewsItem GetNewsItemForLocale(string locale, string dateFormat, NewsItemEntry source)
        {
            var index = -1;
            for (var i = 0; i < source.localizedNewsItems.Length; i++)
            {
                if (source.localizedNewsItems[i].locale == locale)
                {
                    index = i;
                    break;
                }
            }

            if (index == -1)
            {
                for (var i = 0; i < source.localizedNewsItems.Length; i++)
                {
                    if (source.localizedNewsItems[i].locale == settings.defaultLocale)
                    {
                        index = i;
                        break;
                    }
                }
            }

            if (index > -1)
            {
                return new NewsItem
                {
                    timestamp = FormatTimestamp(source.timestamp, locale, dateFormat),
                    newsId = source.newsId,
                    title = source.localizedNewsItems[index].title,
                    body = source.localizedNewsItems[index].body,
                    locale = source.localizedNewsItems[index].locale
                };
            }

            return null;
        }

        /// <summary>
        /// The locale argument appears only in the error log, and ToString formats with the current
        /// culture. An invalid pattern throws FormatException and falls back to the short date; an
        /// unparsable timestamp throws before the try block and reaches the caller's catch.
        /// </summary>
        private string FormatTimestamp(string timestamp, string locale, string dateFormat)
        {
            var date = DateTime.Parse(timestamp);
            try
            {
                return date.ToString(dateFormat);
            }
            catch
            {
                Debug.LogError($"CloudStoreNewsProvider: Could not create date formatting for locale '{locale}' and dateFormat {dateFormat}. Will use default short date formatting.");
                return date.ToShortDateString();
            }
        }

        /// <summary>
        /// Stays zero until a non-empty response has been stored.
        /// </summary>
        public int GetNewsPageCount()
        {
            return fetchedResponse != null ? fetchedResponse.newsItems.Length : 0;
        }

        public string GetLatestNewsId()
        {
            return latestNewsEntry?.newsId;
        }

        public string GetNewsPageId(int page)
        {
            return FetchedPageExists(page) ? fetchedResponse.newsItems[page].newsId : null;
        }

        /// <summary>
        /// Checks every page-indexed lookup, including negative indexes.
        /// </summary>
        private bool FetchedPageExists(int page)
        {
            return fetchedResponse != null && page >= 0 && page < fetchedResponse.newsItems.Length;
        }
    }

    /// <summary>
    /// Created as an editor asset from this menu path and passed into the provider's constructor.
    /// </summary>
    [CreateAssetMenu(menuName = "ScriptableObjects/NewsFlash/CloudStoreNewsProviderSettings")]
    public class CloudStoreNewsProviderSettings : ScriptableObject
    {
        [Tooltip("The URL to the news file")]
        public string newsURL;
        [Tooltip("The timeout in seconds")]
        public int timeoutInSeconds;
        [Tooltip("The default translation to look for if a news item does not include a translation in the prefered language")]
        public string defaultLocale;
    }

}
