/*
 * Holds a parent object and two asset root folder paths as inspector-editable settings, with no
 * behaviour of its own.
 */
using UnityEngine;

public class PlatformAssetReplacer : MonoBehaviour
{
    public GameObject objectParent;
    public string questAssetsRoot = @"Assets\RG\Art\Environment\Props\BakedProps\Quest";
    public string riftAssetsRoot = @"Assets\RG\Art\Environment\Props\BakedProps\Rift";
}
