/*
 * Editor-creatable asset for one controller type that maps input binding names to a TextMesh Pro
 * sprite asset and a sprite name within it.
 */
using TMPro;
using UnityEngine;

namespace Boardgame.NonVR
{
    [CreateAssetMenu(fileName = "GamepadGlyphConfig_NAME", menuName = "ScriptableObjects/Non VR/GamepadGlyphConfig", order = 1)]
    public class GamepadGlyphConfig : ScriptableObject
    {
        public ControllerType controllerType;

        public Entry[] entries;

        [System.Serializable]
        public struct Entry
        {
            public string bindingName;
            public TMP_SpriteAsset spriteAsset;
            public string spriteName;
        }
    }
}
