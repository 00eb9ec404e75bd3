/*
 * Shows one news page on a Unity object: date, title and body text, older and newer page buttons,
 * a close button and a loading indicator. The controller owns the callbacks and only tells this
 * view what to display. The loading indicator and the text are toggled opposite each other, and
 * `ChangePageByDelta` pages by reusing the button callbacks.
 */
using System;
using TMPro;
using UnityEngine;

namespace NewsFlash
{
    public class NewsFlashView : MonoBehaviour, INewsFlashView
    {
        [SerializeField] private TextMeshPro dateText;
        [SerializeField] private TextMeshPro titleText;
        [SerializeField] private TextMeshPro bodyText;
        [SerializeField] private ClickableButton olderPageButton;
        [SerializeField] private ClickableButton newerPageButton;
        [SerializeField] private ClickableButton closeButton;
        [SerializeField] private GameObject loadingGo;


        /// <summary>
        /// Unity's overloaded equality makes this false once the component is destroyed, even
        /// though the C# reference is still held.
        /// </summary>
        public bool BehaviorExists()
        {
            return this != null;
        }

        public void UpdateNews(NewsItem newsItem)
        {
            titleText.text = newsItem.title;
            bodyText.text = newsItem.body;
            dateText.text = newsItem.timestamp;
        }

        public void UpdateFont(TMP_FontAsset font)
        {
            titleText.font = font;
            bodyText.font = font;
            dateText.font = font;
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void OnCloseButtonClicked(Action callback)
        {
            // Any earlier close callback is replaced.
            closeButton.clickCallback = () => { callback(); };
        }

        public void SetPageButtonCallbacks(Action olderPageCallback, Action newerPageCallback)
        {
            olderPageButton.clickCallback = olderPageCallback;
            newerPageButton.clickCallback = newerPageCallback;
        }

        public void SetPageButtonVisibility(bool olderPageButtonVisibility, bool newerPageButtonVisibility)
        {
            olderPageButton.gameObject.SetActive(olderPageButtonVisibility);
            newerPageButton.gameObject.SetActive(newerPageButtonVisibility);
        }

        /// <summary>
        /// Showing the spinner hides the text, and hiding it shows the text again, so the two are
        /// never visible together.
        /// </summary>
        public void ShowLoadingSymbol()
        {
            loadingGo.SetActive(true);
            HideContent();
        }

        public void HideLoadingSymbol()
        {
            loadingGo.SetActive(false);
            ShowContent();
        }

        private void HideContent()
        {
            dateText.gameObject.SetActive(false);
            titleText.gameObject.SetActive(false);
            bodyText.gameObject.SetActive(false);
        }

        private void ShowContent()
        {
            dateText.gameObject.SetActive(true);
            titleText.gameObject.SetActive(true);
            bodyText.gameObject.SetActive(true);
        }

        public void ShowReadState(bool state)
        {
        }

        /// <summary>
        /// A negative delta pages older and a positive delta pages newer; 0 does nothing. Paging
        /// happens only when that button is active, so the bounds set through
        /// `SetPageButtonVisibility` apply, and on the newest page a positive delta is ignored.
        /// </summary>
        public void ChangePageByDelta(int delta)
        {
            if (delta < 0 && olderPageButton.isActiveAndEnabled)
            {
                olderPageButton.clickCallback?.Invoke();
            }
            else if (delta > 0 && newerPageButton.isActiveAndEnabled)
            {
                newerPageButton.clickCallback?.Invoke();
            }
        }
    }
}
