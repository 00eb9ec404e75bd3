using UnityEngine;

//This needs to be in it's own .cs file, otherwise attribute does not work properly
public class PieceConfigEditorDebug : MonoBehaviour
{
    /// <summary>
    /// Text area shows between five and twenty lines in the inspector.
    /// </summary>
    [Header("This is the PieceConfig data for this piece"), TextArea(5, 20)]
    public string config;
}
