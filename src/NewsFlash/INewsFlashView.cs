/*
 * Declares the news panel view: showing and hiding it, filling it from a NewsItem, switching its
 * TMP font, toggling a loading symbol and read state, and wiring close and paging callbacks passed
 * as Action delegates.
 */
namespace NewsFlash
{
    using System;
    using TMPro;
    using UnityEngine;

    public interface INewsFlashView
    {
        bool BehaviorExists();
        void UpdateNews( NewsItem newsItem );
        void UpdateFont( TMP_FontAsset font );
        void Show();
        void Hide();
        void OnCloseButtonClicked( Action callback );
        /// <summary>
        /// Both paging callbacks are passed in one call, older page first; SetPageButtonVisibility
        /// keeps the same older-then-newer order.
        /// </summary>
        void SetPageButtonCallbacks( Action olderPageCallback, Action newerPageCallback );
        void SetPageButtonVisibility( bool olderPageButtonVisibility, bool newerPageButtonVisibility );

        void ShowLoadingSymbol();
        void HideLoadingSymbol();

        void ShowReadState( bool state );
        void ChangePageByDelta( int delta );
    }
}
