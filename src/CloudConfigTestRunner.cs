/*
 * Shows an IMGUI panel that starts a cloud configuration fetch and reports how long the fetch
 * took, whether it succeeded, and the resulting config serialized as JSON.
 */
using System.Diagnostics;
using Newtonsoft.Json;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class CloudConfigTestRunner : MonoBehaviour
{
    DemeoCloudConfigurationController cloudConfig;

    Stopwatch stopwatch = new Stopwatch();
    bool isFetching;
    bool lastResult;
    string lastConfig;
    
    void Start()
    {
        cloudConfig = new DemeoCloudConfigurationController(true);
        // Shows the controller's starting config before any fetch has run.
        lastConfig = JsonConvert.SerializeObject(cloudConfig.Config);
    }

    void OnGUI()
    {
        // The button is hidden while isFetching is set, so no second fetch can start until the
        // callback clears the flag.
        if (!isFetching)
        {
            if (GUILayout.Button("Fetch"))
            {
                stopwatch.Restart();
                isFetching = true;
                StartCoroutine(cloudConfig.Fetch((r, config) =>
                {
                    // The stopwatch stops inside the callback, so the elapsed time covers the
                    // whole coroutine.
                    stopwatch.Stop();
                    lastResult = r;
                    lastConfig = JsonConvert.SerializeObject(config);
                    isFetching = false;
                }));
            }
        }
        else
        {
            GUILayout.Label("Fetching...");
        }

        GUILayout.Label($"Elapsed ms: {stopwatch.ElapsedMilliseconds}");
        GUILayout.Label($"Last result: {lastResult}");
        GUILayout.Label($"Last config: {lastConfig}");
    }
}
