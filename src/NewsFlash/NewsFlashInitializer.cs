/*
 * Sets up news flash once at startup: it builds the web-request host, the provider, the controller
 * and its helpers, registers the controller with `NewsFlashWrapper`, and starts loading.
 */
using Fidelity.UnityMisc;
using UnityEngine;

namespace NewsFlash
{
    public class NewsFlashInitializer : MonoBehaviour
    {
        [SerializeField] private CloudStoreNewsProviderSettings newsProviderSettings;
        [SerializeField] private NewsFlashFontAssetCreationSettings fontCreationSettings;

        public void InitializeNewsFlash()
        {
            Debug.Log("Initializing news flash");
            // Repeat calls return here, so only one request host and one controller are ever
            // created.
            if (NewsFlashWrapper.IsInitialized)
            {
                return;
            }

            // Create GameObject to hold web requests.
            GameObject newsFlashWebRequestGameObject = new GameObject("NewsFlashWebRequest");
            // Keeping the coroutine host across scene loads lets a pending fetch finish after a
            // scene change.
            DontDestroyOnLoad(newsFlashWebRequestGameObject);
            newsFlashWebRequestGameObject.AddComponent<NewsFlashWebRequest>();

            INewsProvider newsProvider = new CloudStoreNewsProvider(newsFlashWebRequestGameObject.GetComponent<NewsFlashWebRequest>(), newsProviderSettings);

            NewsFlashController newsFlashController = new NewsFlashController(new NewsFlashFontAssetCreator(fontCreationSettings),
                newsProvider, new PlayerPrefsReadNewsHandler());

            NewsFlashWrapper.Init(newsFlashController);

            Debug.Log("Loading news");
            // News is built only after `NewsFlashWrapper.OnLocaleUpdated` is also called.
            NewsFlashWrapper.LoadNews();
        }
    }
}
