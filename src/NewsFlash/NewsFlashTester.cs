/*
 * Provides a scene test harness that wires a controller straight to a view and drives it with
 * scene buttons and on-screen IMGUI buttons. It does not use `NewsFlashWrapper`, so loading here
 * does not wait for a locale update.
 */
using TMPro;
using UnityEngine;
using UnityEngine.TextCore.LowLevel;
using Fidelity.UnityMisc;

namespace NewsFlash
{
    public class NewsFlashTester : MonoBehaviour
    {
        public NewsFlashView newsFlashView;
        public NewsFlashWebRequest newsFlashWebRequest;

        private NewsFlashController newsFlashController;

        public ClickableButton clearReadNewsListBtn;
        public ClickableButton loadNewsBtn;
        public ClickableButton showBtn;
        public ClickableButton hideBtn;

        public NewsFlashFontAssetCreationSettings fontCreationSettings;
        public CloudStoreNewsProviderSettings newsProviderSettings;
        public TMP_FontAsset currentFont;

        void Awake()
        {
            SetupRGLogging();

            // This controller is separate from any one registered with `NewsFlashWrapper`, so the
            // two keep separate state.
            newsFlashController = new NewsFlashController(new NewsFlashFontAssetCreator(fontCreationSettings),
                new CloudStoreNewsProvider(newsFlashWebRequest, newsProviderSettings),
                new PlayerPrefsReadNewsHandler());

            newsFlashView.Hide();

            // The controller marks the page as read before this hide callback runs.
            newsFlashController.SetNewsFlashView(newsFlashView, () => { newsFlashController.HideNews(); });

            loadNewsBtn.clickCallback = () => LoadNews();
            showBtn.clickCallback = () => newsFlashController.ShowNews();
            hideBtn.clickCallback = () => newsFlashController.HideNews();
            clearReadNewsListBtn.clickCallback = () => newsFlashController.ClearReadNewsList();
        }

        private void LoadNews()
        {
            newsFlashController.LoadNews(() =>
            {
                // News opens automatically only when the latest item is unread; with the default
                // page 0, the latest page is built and shown.
                if (newsFlashController.UnreadNewsExists)
                {
                    newsFlashController.CreateNewsForCurrentLocale();
                    newsFlashController.ShowNews();
                }
            }, () =>
            {
                Prototyping.RG.LogError("Failed to load news");
            });
        }

        private void SetupRGLogging()
        {
            Prototyping.RG.InitializeAll();
        }

        private readonly int buttonWidth = 135;
        private readonly int buttonHeight = 25;

        /// <summary>
        /// Each IMGUI button is 135 wide with a 5 gap, placing them at x = 0, 140, 280 and 420. The
        /// last button is 30 wider, and all are 35 tall.
        /// </summary>
        private void OnGUI()
        {
            if (GUI.Button(new Rect(0, 0, buttonWidth, buttonHeight + 10), "Load News"))
            {
                LoadNews();
            }

            if (GUI.Button(new Rect(buttonWidth + 5, 0, buttonWidth, buttonHeight + 10), "Show"))
            {
                newsFlashController.ShowNews();
            }

            if (GUI.Button(new Rect((buttonWidth + 5) * 2, 0, buttonWidth, buttonHeight + 10), "Hide"))
            {
                newsFlashController.HideNews();
            }

            if (GUI.Button(new Rect((buttonWidth + 5) * 3, 0, buttonWidth + 30, buttonHeight + 10), "Mark All News As Read"))
            {
                // This clears the stored read list, so every news id counts as unread again.
                newsFlashController.ClearReadNewsList();
            }
        }
    }
}
