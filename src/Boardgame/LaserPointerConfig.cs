/*
 * Unity asset, created from the editor menu, that holds the two layer masks for a laser pointer:
 * one for interactable layers and one for prioritized interactable layers.
 */
using InspectorToolkit;
using UnityEngine;

namespace Boardgame
{
    /// <summary>
    /// Serializable, so the two masks are saved and shown as one nested block inside the asset.
    /// </summary>
    [System.Serializable]
    public class LaserPointerConfigData
    {
        public LayerMask interactableLayers;
        public LayerMask prioritizedInteractableLayers;
    }

    [CreateAssetMenu(menuName = "ScriptableObjects/LaserPointerConfig")]
    public class LaserPointerConfig : ScriptableObject
    {
        public LaserPointerConfigData laserPointerConfigData;

        [Header("Debug values")] 
        [SerializeField, ReadOnly, TextArea]
        private string interactableLayersClearText;

        [SerializeField, ReadOnly, TextArea] 
        private string prioritizedInteractableLayersClearText;
    }
}
