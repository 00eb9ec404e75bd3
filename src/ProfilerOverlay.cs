using UnityEngine;

/// <summary>
/// Debug overlay with frame timings: the average and worst frame time and the frame rate over the
/// last second, drawn in the top left corner. Toggle creates it, or removes it when it is shown.
/// </summary>
public class ProfilerOverlay : MonoBehaviour
{
    private static ProfilerOverlay instance;

    private float windowTime;
    private int windowFrames;
    private float windowWorst;
    private string text = "";

    public static void Toggle()
    {
        if (instance != null)
        {
            Destroy(instance.gameObject);
            instance = null;
            return;
        }

        GameObject go = new GameObject("ProfilerOverlay");
        DontDestroyOnLoad(go);
        instance = go.AddComponent<ProfilerOverlay>();
    }

    private void Update()
    {
        float frameTime = Time.unscaledDeltaTime;
        windowTime += frameTime;
        windowFrames++;
        windowWorst = Mathf.Max(windowWorst, frameTime);

        // The figures are refreshed once a second from the frames of that second.
        if (windowTime >= 1f)
        {
            text = $"FPS: {windowFrames / windowTime:0.0}  avg: {windowTime / windowFrames * 1000f:0.0} ms  max: {windowWorst * 1000f:0.0} ms";
            windowTime = 0f;
            windowFrames = 0;
            windowWorst = 0f;
        }
    }

    private void OnGUI()
    {
        GUI.Label(new Rect(10, 10, 500, 25), text);
    }
}
