/*
 * Asset pairing one VFX id with a quest prefab and a rift prefab.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "VfxDef_Definition", menuName = "ScriptableObjects/VFXMappingDefinition", order = 1)]
public class VFXMappingDefinition : ScriptableObject
{
    public DataKeys.VFXId vfxId;
    public GameObject questAsset;
    public GameObject riftAsset;
}
