/*
 * Asset holding a serializable list of VFX id and prefab pairs.
 */
using System.Collections.Generic;
using UnityEngine;

public class VFXMappings : ScriptableObject
{
    public List<Mapping> vfxList;

    [System.Serializable]
    public class Mapping
    {
        public DataKeys.VFXId vfxId;
        public GameObject prefab;
    }
}
