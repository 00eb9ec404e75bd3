/*
 * Sets the text and color of a marker's child TextMeshPro named "Text", which is found on first
 * use and cached.
 */
using UnityEngine;
using TMPro;
using Fidelity.UnityMisc;

public class TileMarker : MonoBehaviour
{
    TextMeshPro tmPro;

    TextMeshPro GetTF()
    {
        // Looks again if the cached component was destroyed, since destroyed Unity objects compare
        // equal to null.
        if (tmPro == null)
        {
            tmPro = Find.ComponentOnChild<TextMeshPro>(this, "Text");
        }

        return tmPro;
    }

    public void SetText(string s)
    {
        GetTF().text = s;
    }

    public void SetColor(Color c)
    {
        GetTF().color = c;
    }

    public void SetTextAndColor(string s, Color c)
    {
        var tf = GetTF();
        tf.text = s;
        tf.color = c;
    }
}
