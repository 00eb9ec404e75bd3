/*
 * On start, unloads unused assets, forces garbage collection, optionally waits, then loads the
 * Lobby scene asynchronously.
 */
using Boardgame;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Bowser.GameIntegration
{
    public class UnloadUnusedAssetsThenLoadMotherbrainLobbyScene : MonoBehaviour
    {
        public float waitTime = -1;

        IEnumerator Start()
        {
            yield return Resources.UnloadUnusedAssets();
            GC.Collect();

            // The default of -1 skips the wait; the delay uses real time, ignoring time scale.
            if (waitTime > 0)
                yield return new WaitForSecondsRealtime(waitTime);

            yield return SceneManager.LoadSceneAsync(MotherbrainSceneUtil.GetSceneFullPath("Lobby"));
        }
    }
}
