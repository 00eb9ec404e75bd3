/*
 * Runs HTTP GET requests for news as coroutines on this component and reports the result through
 * one of two callbacks. Each request runs on its own coroutine, so several requests can be pending
 * at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace NewsFlash
{
    public class NewsFlashWebRequest : MonoBehaviour
    {
        private const string logCat = "NewsFlashWebRequest";

        public void SendNewsFlashRequest(string uri, int timeout, Action<DownloadHandler> onSuccess, Action<string> onError)
        {
            // Unity cannot start a coroutine on an inactive object, so the object is activated
            // first.
            if (gameObject.activeSelf == false)
            {
                gameObject.SetActive(true);
            }

            StartCoroutine(GetRequest(uri, timeout, onSuccess, onError));
        }

        private IEnumerator GetRequest(string uri, int timeout, Action<DownloadHandler> onSuccess, Action<string> onError)
        {
            // Disposing the request at the end of this block also disposes its download handler,
            // so `onSuccess` has to read the data inside the callback.
            using (UnityWebRequest www = UnityWebRequest.Get(uri))
            {
                // `UnityWebRequest.timeout` is in seconds, and 0 means no timeout.
                www.timeout = timeout;
                yield return www.SendWebRequest();

                // Only these two results take the error path; any other finished result, such as a
                // data processing error, goes to `onSuccess`.
                if (www.result == UnityWebRequest.Result.ConnectionError ||
                    www.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogError("NewsFlashWebRequest: Error when sending web request: " + www.error);
                    onError.Invoke(www.error);
                }
                else
                {
                    Debug.Log("NewsFlashWebRequest: Web request successful.");
                    onSuccess.Invoke(www.downloadHandler);
                }
            }
        }
    }
}
