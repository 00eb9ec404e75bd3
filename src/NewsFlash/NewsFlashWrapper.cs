/*
 * Gives static, app-wide access to a single `NewsFlashController` and coordinates loading. A load
 * builds the news page only after both the fetch has succeeded and `OnLocaleUpdated` has been
 * called, in either order. `Init` must run before the other methods, because they call the stored
 * controller directly.
 */
using System;
using UnityEngine;

namespace NewsFlash
{
    public static class NewsFlashWrapper
    {
        /// <summary>
        /// Loading stays true until both the locale signal and the fetch result have arrived.
        /// </summary>
        public static bool IsLoading => isWaitingForLocale || isWaitingForNewsToLoad;
        public static bool UnreadNewsExists => controller?.UnreadNewsExists == true;
        public static bool UnreadNewsCount { get; private set; }
        public static bool IsInitialized { get; private set; }

        public static void Init(NewsFlashController newsFlashController)
        {
            // Only the first `Init` is used; later controllers are ignored.
            if (IsInitialized)
            {
                return;
            }

            controller = newsFlashController;
            IsInitialized = true;
        }

        public static void SetNewsFlashView(INewsFlashView view, Action onCloseButtonClicked)
        {
            controller.SetNewsFlashView(view, onCloseButtonClicked);
        }

        public static void HideNews()
        {
            controller.HideNews();
        }

        public static void ShowNews()
        {
            controller.ShowNews();
        }

        public static bool IsNewsVisible()
        {
            return controller.IsVisible();
        }

        public static void ShowLoadingScreen()
        {
            controller.ShowLoadingScreen();
        }

        public static void LoadNews()
        {
            // A call made while a load is pending is dropped, so overlapping fetches are not
            // started from here.
            if (IsLoading)
            {
                return;
            }

            isWaitingForLocale = true;
            isWaitingForNewsToLoad = true;

            controller.LoadNews(OnLoadSuccess, OnLoadFail);
        }

        /// <summary>
        /// Example: if the fetch succeeds first, the locale flag still blocks creation, and this
        /// call then builds the page. With no load pending, it rebuilds at once for the new locale.
        /// </summary>
        public static void OnLocaleUpdated()
        {
            Debug.Log("NewsFlashWrapper: Locale updated.");
            isWaitingForLocale = false;

            TryCreateNews();
        }

        private static void TryCreateNews()
        {
            if (IsLoading == false)
            {
                Debug.Log("NewsFlashWrapper: Creating news and font for current locale");
                // With no page argument this builds the latest page, index 0.
                controller.CreateNewsForCurrentLocale();
                
            }
        }

        private static void OnLoadSuccess()
        {
            isWaitingForNewsToLoad = false;
            TryCreateNews();
            Debug.Log("NewsFlashWrapper: Loading Success");
        }

        /// <summary>
        /// Clearing both flags lets a later `LoadNews` start again; no page is built after a
        /// failure.
        /// </summary>
        private static void OnLoadFail()
        {
            isWaitingForNewsToLoad = false;
            isWaitingForLocale = false;
            Debug.Log("NewsFlashWrapper: Loading Fail");
        }

        private static NewsFlashController controller;
        private static bool isWaitingForLocale;
        private static bool isWaitingForNewsToLoad;
        private const string logCat = "NewsFlashWrapper";
    }
}
