/*
 * Sends a list of string values to a web form as a POST, one value per form field, from a
 * MonoBehaviour that runs the request as a coroutine. SpawnSheetsLogger creates the host
 * GameObject. PostDataToSheet maps the values onto fieldAdressArray by position and starts
 * PostDataAsync, which sends the form and reports the outcome to the Unity console.
 */
using System.Collections;
using System.Collections.Generic;
using Boardgame;
using DataKeys;
using UnityEngine;
using UnityEngine.Networking;

public class SheetsLogger : MonoBehaviour
{
    private const string targetURL = "https://forms.example/forms/d/e/FORM_ID_PLACEHOLDER/formResponse";
    
    List<string> postData;
    WWWForm      form;
    /// <summary>
    /// Value i of a posted list goes to element i here, so this order must match the caller's
    /// column order. The 50 entries set the cut-off used in PostDataToSheet.
    /// </summary>
    readonly string[] fieldAdressArray = {
        "entry.887714926",
        "entry.624009765",
        "entry.1519547818",
        "entry.1744726185",
        "entry.1859954736",
        "entry.846521645",
        "entry.3992694",
        "entry.540217831",
        "entry.987300148",
        "entry.222631921",
        "entry.2120006798",
        "entry.670297786",
        "entry.1073396915",
        "entry.1957535481",
        "entry.1755707426",
        "entry.1687696605",
        "entry.610868606",
        "entry.357528870",
        "entry.142572379",
        "entry.1368837215",
        "entry.1359676334",
        "entry.1529548254",
        "entry.809010512",
        "entry.145987977",
        "entry.1398325129",
        "entry.1181385522",
        "entry.512675860",
        "entry.730968673",
        "entry.1848646896",
        "entry.327698939",
        "entry.362700644",
        "entry.1703754510",
        "entry.677000693",
        "entry.1166119208",
        "entry.2086412013",
        "entry.251052696",
        "entry.1928858991",
        "entry.1272549995",
        "entry.800948565",
        "entry.1012974648",
        "entry.1385634657",
        "entry.1090647123",
        "entry.799472426",
        "entry.379478214",
        "entry.351028590",
        "entry.1457015301",
        "entry.522923712",
        "entry.1842345781",
        "entry.851073954",
        "entry.1835298766"
    };

    /// <summary>
    /// StartCoroutine needs a MonoBehaviour on a GameObject, so a new named object is created to
    /// host this component.
    /// </summary>
    public static SheetsLogger SpawnSheetsLogger()
    {
        GameObject go = new GameObject();
        go.name = "GoogleSheetsLogger";
        var logger = go.AddComponent<SheetsLogger>();

        return logger;
    }

    /// <summary>
    /// Values past the 50th are dropped with a warning; a shorter list leaves the later fields out
    /// of the form.
    /// </summary>
    public void PostDataToSheet(List<string> postData)
    {
        this.postData = postData;
        form = new WWWForm();
        for (int i = 0; i < postData.Count; i++)
        {
            if (i >= 50)
            {
                Debug.LogWarning("Tried posting more than 50 fields to google sheets, message was cut off");
                break;
            }

            form.AddField(fieldAdressArray[i], postData[i]);
        }

        // StartCoroutine runs PostDataAsync up to its first yield at once, so the request is built
        // from this form before a later call replaces the form field.
        StartCoroutine(PostDataAsync());
    }

    IEnumerator PostDataAsync()
    {
        using (UnityWebRequest www = UnityWebRequest.Post(targetURL, form))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.Log(www.error);
            }
            else
            {
                Debug.Log("Form upload complete!");
            }
            // The wait sits inside the using block, so the request is disposed only after this one
            // second of real time has passed.
            yield return new WaitForSecondsRealtime(1.0f);
        }
    }
}
