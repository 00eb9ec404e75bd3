/*
 * Drives the news popup: it fetches news through an `INewsProvider`, builds the page for the
 * current locale with a matching font, and pushes it into an `INewsFlashView`. Read state is
 * stored through `PlayerPrefsReadNewsHandler` and is used to decide whether unread news exists.
 * The expected call order is `SetNewsFlashView`, then `LoadNews`, then
 * `CreateNewsForCurrentLocale`, then `ShowNews`. `ShowNews` does nothing until a page has been
 * built. Page index 0 is the newest page, and higher indices are older pages.
 */
using System;
using Fidelity.Localization;
using TMPro;
using UnityEngine;

namespace NewsFlash
{
    public class NewsFlashController
    {
        public bool UnreadNewsExists { get; private set; }
        public bool UnreadNewsCount { get; private set; }
        private INewsFlashView view;

        private readonly NewsFlashFontAssetCreator fontAssetCreator;
        private readonly INewsProvider newsProvider;
        private readonly PlayerPrefsReadNewsHandler readNewsHandler;
        private const string logCat = "NewsFlashController";

        private NewsItem currentNews;
        private TMP_FontAsset currentFont;

        private const string dateFormatLocalizationKey = "Ui/newsFlash/dateFormat";
        private int currentNewsPageIndex;
        private bool visible = false;

        public NewsFlashController(NewsFlashFontAssetCreator fontAssetCreator, INewsProvider newsProvider, PlayerPrefsReadNewsHandler readNewsHandler)
        {
            this.fontAssetCreator = fontAssetCreator;
            this.newsProvider = newsProvider;
            this.readNewsHandler = readNewsHandler;
        }

        /// <summary>
        /// Closing marks the displayed page as read before the caller's callback runs, and the page
        /// buttons route to the private paging methods below.
        /// </summary>
        public void SetNewsFlashView(INewsFlashView view, Action onCloseButtonClicked)
        {
            this.view = view;
            view.OnCloseButtonClicked(() =>
            {
                MarkNewsAsRead();
                onCloseButtonClicked?.Invoke();
            });

            view.SetPageButtonCallbacks(ShowOlderNewsPage, ShowNewerNewsPage);
        }

        /// <summary>
        /// On success this only computes the unread flag and resets to page 0; no page is built
        /// until `CreateNewsForCurrentLocale` is called.
        /// </summary>
        public void LoadNews(Action onLoadSuccess, Action onLoadFail)
        {
            // `BehaviorExists` lets a view whose Unity object has been destroyed be skipped
            // instead of used.
            if (view?.BehaviorExists() == true)
            {
                view.ShowLoadingSymbol();
            }

            newsProvider.FetchNews(() =>
            {
                Debug.Log("NewsFlashController: Latest news fetched successfully.");

                if (view?.BehaviorExists() == true)
                {
                    view.HideLoadingSymbol();
                }

                string latestNewsId = newsProvider.GetLatestNewsId();

                // News counts as unread when the latest id is missing from the stored read list.
                UnreadNewsExists = readNewsHandler.HasReadNews(latestNewsId) == false;
                currentNewsPageIndex = 0;

                onLoadSuccess?.Invoke();

            }, errorMsg =>
            {
                Debug.LogError("NewsFlashController: Failed to fetch news. Error message: " + errorMsg);

                if (view?.BehaviorExists() == true)
                {
                    view.HideLoadingSymbol();
                }

                // Clearing `currentNews` makes `ShowNews` a no-op until a later successful build.
                currentNews = null;
                UnreadNewsExists = false;

                onLoadFail?.Invoke();
            });
        }

        public void CreateNewsForCurrentLocale(int page = 0)
        {
            // 0 or a negative page means the latest news, and a negative value is clamped to 0
            // before it is used.
            bool defaultToLatestNews = page <= 0;

            if (page < 0)
            {
                page = 0;
            }

            string dateFormatString = Locale.Instance.GetString(dateFormatLocalizationKey);

            // Getting the key itself back is treated as a missing translation, and a fixed
            // month-day-year pattern is used instead.
            if (dateFormatString == dateFormatLocalizationKey)
            {
                dateFormatString = "MM-dd-yyyy";
                Debug.LogWarning("NewsFlashController: String " + dateFormatLocalizationKey + " not found, using " +
                                 dateFormatString + " instead.");
            }

            string locale = Locale.Instance.GetCurrentLocale();

            
            if (defaultToLatestNews)
            {
                Debug.Log("NewsFlashController: Getting latest news for " + locale + ".");
            }
            else
            {
                Debug.Log("NewsFlashController: Getting news page " + page + " for " + locale + ".");
            }

            currentNewsPageIndex = page;

            // A null result means there is no valid page for this locale and index; the index is
            // still stored.
            currentNews = newsProvider.GetNewsPage(Locale.Instance.GetCurrentLocale(), dateFormatString, page);

            if (currentNews != null)
            {
                // The font is chosen by the news item's own locale, and the creator reuses a
                // cached asset when one exists.
                currentFont = fontAssetCreator.CreateFontAsset(currentNews.locale);
            }
            else
            {
                Debug.Log("NewsFlashController: Found news page for " + locale + " was invalid!");
            }
        }

        /// <summary>
        /// A page must already exist for anything to happen. The page is then rebuilt with the live
        /// locale, so a locale change since the last build is picked up; if the rebuild yields
        /// nothing, nothing is shown.
        /// </summary>
        public void ShowNews()
        {
            if (currentNews != null && view?.BehaviorExists() == true)
            {
                visible = true;
                CreateNewsForCurrentLocale(currentNewsPageIndex);

                if (currentNews == null)
                {
                    return;
                }

                view.UpdateFont(currentFont);
                view.UpdateNews(currentNews);
                view.Show();

                // Example: with 3 pages, index 0 shows only the older button, index 1 shows both,
                // and index 2 shows only the newer button.
                bool shouldShowOlderPageButton = currentNewsPageIndex < newsProvider.GetNewsPageCount() - 1;
                bool shouldShowNewerPageButton = currentNewsPageIndex > 0;


                view.SetPageButtonVisibility(shouldShowOlderPageButton, shouldShowNewerPageButton);
                view.ShowReadState(readNewsHandler.HasReadNews(currentNews.newsId));
                // The in-memory unread flag clears on display, but the stored read list changes
                // only on close or page change.
                UnreadNewsExists = false;
            }
        }

        public void HideNews()
        {
            if (view?.BehaviorExists() == true)
            {
                visible = false;
                view.Hide();
            }
        }

        public bool IsVisible()
        {
            return visible;
        }

        public void ShowLoadingScreen()
        {
            if (view?.BehaviorExists() == true)
            {
                view.Show();
                view.ShowLoadingSymbol();
            }
        }

        // clears the read news list, so all news will be shown as unread, and the new news icon will show up
        public void ClearReadNewsList()
        {
            readNewsHandler.ClearReadNewsList();
        }

        private void MarkNewsAsRead()
        {
            if (currentNews == null)
            {
                return;
            }

            readNewsHandler.MarkNewsAsRead(currentNews.newsId);
        }

        private void ShowOlderNewsPage()
        {
            if (currentNewsPageIndex < newsProvider.GetNewsPageCount() - 1)
            {
                // `currentNews` is still the page being left when `MarkNewsAsRead` runs, so it is
                // the page left behind that gets recorded as read.
                currentNewsPageIndex++;
                MarkNewsAsRead();
                UpdateNewsPage();
            }
        }

        private void ShowNewerNewsPage()
        {
            if (currentNewsPageIndex > 0)
            {
                currentNewsPageIndex--;
                MarkNewsAsRead();
                UpdateNewsPage();
            }
        }

        /// <summary>
        /// `ShowNews` rebuilds the same page again before it displays it.
        /// </summary>
        private void UpdateNewsPage()
        {
            CreateNewsForCurrentLocale(currentNewsPageIndex);
            ShowNews();
        }
    }
}
