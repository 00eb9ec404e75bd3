/*
 * Holds a folder and a text fragment as inspector settings, with no behaviour.
 */
using UnityEngine;

public class RemoveStringFromAssetName : MonoBehaviour
{
    public string folder;
    public string stringToRemove;
}
