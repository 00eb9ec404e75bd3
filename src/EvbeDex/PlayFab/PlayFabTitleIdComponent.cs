/*
 * Asks a title selector web service which PlayFab title this game name and version should use, and
 * returns a task that a Unity coroutine completes. On a connection or protocol error the task gets
 * the default environment and no upgrade flags; otherwise the JSON body supplies the title id and
 * upgrade flags.
 */
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace EvbeDex.PlayFab
{
  public class PlayFabTitleIdComponent : MonoBehaviour, IPlayFabTitleIdComponent
  {
    public Task<IPlayFabTitleIdComponent.Result> GetPlayFabEnvironment(string defaultPlayFabEnvironment, string gameName, string version)
    {
      var promise = new TaskCompletionSource<IPlayFabTitleIdComponent.Result>();
      StartCoroutine(GetPlayFabEnvironmentFromHttp(promise, defaultPlayFabEnvironment, gameName, version));
      return promise.Task;
    }

    private IEnumerator GetPlayFabEnvironmentFromHttp(TaskCompletionSource<IPlayFabTitleIdComponent.Result> promise, string defaultPlayFabEnvironment, string gameName, string version)
    {
      UnityWebRequest uwr = UnityWebRequest.Get("https://title-selector.example/" + gameName + "/" + version);
      // The timeout is in seconds and sits under the handler's 2.5-second wait, so a failed
      // request can still deliver the default before the handler's own fallback.
      uwr.timeout = 2;
      yield return uwr.SendWebRequest();
      if (uwr.result == UnityWebRequest.Result.ConnectionError || uwr.result == UnityWebRequest.Result.ProtocolError)
      {
        Debug.LogWarning("[PlayFab] Error (" + uwr.error + ") getting environment using default " + defaultPlayFabEnvironment);
        promise.SetResult(new IPlayFabTitleIdComponent.Result(defaultPlayFabEnvironment, false, false));
      }
      else
      {
        // JsonUtility maps JSON keys to fields by name, so the response class's fields must keep
        // the service's key spelling.
        var response = JsonUtility.FromJson<PlayFabTitleSelectorAPIResponse>(uwr.downloadHandler.text);
        promise.SetResult(new IPlayFabTitleIdComponent.Result(response.title_id, response.recommend_version_upgrade, response.require_version_upgrade));
      }
    }

    private class PlayFabTitleSelectorAPIResponse
    {
      public string name;
      public string title_id;
      public bool recommend_version_upgrade;
      public bool require_version_upgrade;
    }
  }
}
