/*
 * Hides a glove model once its on-screen size reaches the screen height, checking only every few
 * frames. Update skips non-VR and None platforms. CheckGloves caches the active camera and the
 * child renderer on first use, then measures the screen-space diagonal of the renderer's bounds.
 */
namespace Boardgame
{
    using Prototyping;

    using UnityEngine;

    public class NonVRGlovesVisibility : MonoBehaviour
    {
        public MotherbrainPlatform platform;

        private const int checkEachFrame = 10;
        private int frameCnt;

        private Camera currentCamera;
        private Renderer gloveRenderer;

        private void Update()
        {
            if(MotherbrainGlobalVars.IsNonVRPlatform(platform) || platform == MotherbrainPlatform.None)
                return;

            // frameCnt climbs from 0 to 11 before a check and resets, so a check runs every
            // twelfth frame.
            if(frameCnt > checkEachFrame)
            {
                frameCnt = 0;
                CheckGloves();
            }
            else
                frameCnt++;
        }

        private void CheckGloves()
        {
            if(currentCamera == null)
                currentCamera = RG.ActiveCamera;

            if(gloveRenderer == null)
                gloveRenderer = GetComponentInChildren<Renderer>();

            if(gloveRenderer == null || currentCamera == null)
                return;

            Bounds objectBounds = gloveRenderer.bounds;

            Vector3 minScreenSpace = currentCamera.WorldToScreenPoint(objectBounds.min);
            Vector3 maxScreenSpace = currentCamera.WorldToScreenPoint(objectBounds.max);

            float distance = Vector3.Distance(minScreenSpace, maxScreenSpace);

            // Example: a 1200-pixel diagonal on a 1000-pixel-high screen gives 1.2, so the glove
            // is hidden.
            distance /= Screen.height;
            gloveRenderer.enabled = distance < 1.0f;
        }
    }
}
