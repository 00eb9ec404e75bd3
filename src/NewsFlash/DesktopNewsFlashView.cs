/*
 * Desktop UI that shows one news item at a time. It fills the date, title and body texts, grows
 * the body area to fit, and toggles a loading state, an unread marker and the page buttons. Click
 * events go back to the caller as callbacks. The caller owns paging; the view only stores the
 * older and newer callbacks, shows or hides their buttons, and ChangePageByDelta replays whichever
 * callback is currently visible.
 */
using System;
using Boardgame.NonVR.Ui;
using TMPro;
using UnityEngine;

namespace NewsFlash
{
    public class DesktopNewsFlashView : MonoBehaviour, INewsFlashView
    {
        [SerializeField] private TextMeshProUGUI dateText;
        [SerializeField] private TextMeshProUGUI titleText;
        [SerializeField] private TextMeshProUGUI bodyText;
        [SerializeField] private RectTransform bodyTextTransform;
        [SerializeField] private TMP_Text unreadText;
        [SerializeField] private NonVrButton closeButton;

        [SerializeField] private NonVrButton olderPageButton;
        [SerializeField] private NonVrButton newerPageButton;

        [SerializeField] private GameObject loadingGo;

        private const float minTextFieldHeight = 350;

        /// <summary>
        /// Unity's overloaded equality makes this false once the component has been destroyed, even
        /// while a C# reference is still held.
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
            ResizeBodyField();
        }

        public void UpdateFont(TMP_FontAsset font)
        {
            titleText.font = font;
            bodyText.font = font;
            dateText.font = font;
            ResizeBodyField();
        }

        /// <summary>
        /// ForceMeshUpdate makes textBounds reflect the text and font just set. The height never
        /// drops below minTextFieldHeight: a body measuring 200 gets 350, and one measuring 600
        /// keeps 600.
        /// </summary>
        private void ResizeBodyField()
        {
            bodyText.ForceMeshUpdate();
            var fieldHeight = Mathf.Clamp(bodyText.textBounds.size.y, minTextFieldHeight, float.PositiveInfinity);
            bodyTextTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, fieldHeight);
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
        /// Pair this with HideLoadingSymbol, which restores the content and the close button.
        /// </summary>
        public void ShowLoadingSymbol()
        {
            loadingGo.SetActive(true);
            HideContent();
            closeButton.gameObject.SetActive(false); // don't allow to force close when loading symbol is active.
        }

        public void HideLoadingSymbol()
        {
            loadingGo.SetActive(false);
            ShowContent();
            closeButton.gameObject.SetActive(true); // allow to close as normal.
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

        /// <summary>
        /// true means read, which hides the unread marker.
        /// </summary>
        public void ShowReadState(bool state)
        {
            unreadText.gameObject.SetActive(!state);
        }

        /// <summary>
        /// Lets other input page the same way as the buttons. A negative delta runs the older
        /// callback and a positive one runs the newer callback, each only while its button is
        /// active; zero does nothing.
        /// </summary>
        public void ChangePageByDelta(int delta)
        {
            if (delta < 0 && olderPageButton.isActiveAndEnabled)
            {
                olderPageButton.clickCallback?.Invoke();
            }
            else if(delta > 0 && newerPageButton.isActiveAndEnabled)
            {
                newerPageButton.clickCallback?.Invoke();
            }
        }
    }
}
