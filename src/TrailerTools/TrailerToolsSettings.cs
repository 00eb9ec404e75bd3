/*
 * Asset for the trailer tools; the controller loads it from Resources by name and instantiates
 * cameraPrefab if set.
 */
using UnityEngine;

namespace TrailerTools
{
    [CreateAssetMenu(fileName = "TrailerToolsSettings", menuName = "ScriptableObjects/TrailerTools/Settings")]
    public class TrailerToolsSettings : ScriptableObject
    {
        [Header("Those references should be empty on master stream!")]
        public GameObject cameraPrefab;
        public GameObject postProcessVolume;
    }
}
