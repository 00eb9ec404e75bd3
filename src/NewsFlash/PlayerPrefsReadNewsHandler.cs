/*
 * Stores which news ids have been read as a JSON list under a single PlayerPrefs key. Each call
 * reads and parses the stored string fresh, so no state is held in memory between calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Random = System.Random;

namespace NewsFlash
{
    public class PlayerPrefsReadNewsHandler
    {
        private const string playerPrefsKey = "ReadNewsIds";
        /// <summary>
        /// A sentinel default lets a missing key be told apart from a stored list.
        /// </summary>
        private const string keyNotFound = "ReadNewsIdsNotFound";
        private const string logCat = "PlayerPrefsReadNewsHandler";

        public void MarkNewsAsRead(string newsId)
        {
            Debug.Log("PlayerPrefsReadNewsHandler: Marking news with id " + newsId + " as read.");
            string savedValue = PlayerPrefs.GetString(playerPrefsKey, keyNotFound);
            
            // On the first mark, the list is created holding just this id.
            if (savedValue == keyNotFound)
            {
                Debug.Log("PlayerPrefsReadNewsHandler:No read news found. Saving new entry in PlayerPrefs.");
                NewsIdsWrapper wrapper = new NewsIdsWrapper
                {
                    newsIds = new List<string>(){newsId}
                };

                string wrapperString = JsonUtility.ToJson(wrapper);
                PlayerPrefs.SetString(playerPrefsKey, wrapperString);
                return;
            }

            var savedNewsIds = JsonUtility.FromJson<NewsIdsWrapper>(savedValue);

            // Ids that are already present are not added again, so the list holds no duplicates.
            if (savedNewsIds.newsIds.Contains(newsId))
            {
                Debug.Log("PlayerPrefsReadNewsHandler:News has already been marked as read.");
                return;
            }
            
            savedNewsIds.newsIds.Add(newsId);
            
            string updatedNewsIds = JsonUtility.ToJson(savedNewsIds);
            PlayerPrefs.SetString(playerPrefsKey, updatedNewsIds);
            
            Debug.Log("PlayerPrefsReadNewsHandler:News was marked as read and saved to PlayerPrefs.");
        }

        public bool HasReadNews(string newsId)
        {
            Debug.Log("PlayerPrefsReadNewsHandler: Checking if news with id " + newsId + " has been read.");
            string savedValue = PlayerPrefs.GetString(playerPrefsKey, keyNotFound);

            if (savedValue == keyNotFound)
            {
                Debug.Log("PlayerPrefsReadNewsHandler:No read news found.");
                return false;
            }

            // The whole stored list is parsed on every check.
            bool hasReadNews = JsonUtility.FromJson<NewsIdsWrapper>(savedValue).newsIds.Contains(newsId);

            if (hasReadNews)
            {
                Debug.Log("PlayerPrefsReadNewsHandler:News has been read.");
                return true;
            }

            Debug.Log("PlayerPrefsReadNewsHandler:News has not been read.");
            return false;
        }

        public void ClearReadNewsList()
        {
            // Deleting the key makes every `HasReadNews` call return false until the next mark, so
            // the next `LoadNews` reports unread news.
            PlayerPrefs.DeleteKey(playerPrefsKey);
            Debug.Log("PlayerPrefsReadNewsHandler:List of read news was cleared.");
        }

        // We can only save JSON strings, but we want a list of ids. To work around this we basically save a list of ids in a json wrapper, which we can then save.

        [Serializable]
        class NewsIdsWrapper
        {
            public List<string> newsIds = new List<string>();
        }
    }
}
