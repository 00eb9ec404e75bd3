/*
 * Only in the editor, draws the debug text in a 250×100 box near the top-left corner on every
 * OnGUI call.
 */
using UnityEngine;

public class OBS_Debug : MonoBehaviour {
    [TextArea(20, 30)]
    public string debug;

    private void OnGUI()
    {
        if (Application.isEditor)
        {
            GUI.Box(new Rect(15, 15, 250, 100), debug);
        }
    }
}
