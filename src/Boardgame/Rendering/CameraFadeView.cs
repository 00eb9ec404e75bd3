/*
 * Holds scene references to the fader and vignette mesh renderers used for camera fading.
 */
using UnityEngine;

namespace Boardgame.Rendering
{
    public class CameraFadeView : MonoBehaviour
    {
        public MeshRenderer faderMeshRenderer;
        public MeshRenderer vignetteMeshRenderer;
    }
}
