/*
 * Declares a news source: FetchNews reports through a success callback or a failure callback with
 * a string. Items are requested with a locale and date format, and pages and their ids are looked
 * up by index.
 */
namespace NewsFlash
{
    using System;
    using AlmeTo;

    public interface INewsProvider
    {
        NewsItem GetLatestNews( string locale, string dateFormat );
        NewsItem GetNewsPage( string locale, string dateFormat, int page );
        int GetNewsPageCount();

        string GetLatestNewsId();
        string GetNewsPageId( int page );
        void FetchNews( Action onSuccess, Action<string> onFail );
    }
}
