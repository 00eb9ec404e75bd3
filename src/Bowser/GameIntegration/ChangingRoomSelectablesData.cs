/*
 * Scene list of buttons, each pairing a clickable selectable with the renderer that selectors tint
 * or give a material.
 */
using Bowser.Interaction;
using UnityEngine;

namespace Bowser.GameIntegration
{
    public class ChangingRoomSelectablesData : MonoBehaviour
    {
        [System.Serializable]
        public struct Entry
        {
            public Selectable3D selectable;
            public Renderer renderer;
        }
        public Entry[] entries;
    }
}
