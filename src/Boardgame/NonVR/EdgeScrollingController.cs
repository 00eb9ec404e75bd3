/*
 * Turns the pointer's position near the screen borders into camera movement while the user is
 * grabbing and the pointer is visible. Initialize caches the camera control and desktop input
 * settings. Update, run every frame, builds a direction from the edge bands the pointer is in. It
 * scales that direction by screenEdgeAcceleration and feeds it to the FocusCamera move input.
 */
using Fidelity;
using UnityEngine;

namespace Boardgame.NonVR
{
    public class EdgeScrollingController
    {
        private CameraControl.CameraControlSettings cameraControlSettings;
        private DesktopInputSettings desktopInputSettings;

        public void Initialize(GameContext gameContext)
        {
            cameraControlSettings = gameContext.nonVr.settings.cameraControlSettings;
            desktopInputSettings = NonVrInput.Instance.inputSettings;
        }

        public void Update()
        {
            // Update does nothing until Initialize has cached both settings.
            if (cameraControlSettings == null || desktopInputSettings == null)
                return;

            if (!desktopInputSettings.IsGrabbing || !PointerController.Visible)
                return;

            if (!MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                // The platform check runs only after the grab and visibility checks pass, so it
                // throws only while edge scrolling would otherwise happen.
                throw new System.Exception("Unsupported platform");
            }

            // Compared against edgdeSize times screen width and height, so this is in pixels.
            Vector2 pointerPosition = PointerController.Position;

            Vector2 direction = new Vector2(0, 0);
            float topLeftThreshold = cameraControlSettings.edgdeSize;
            // With edgdeSize 0.05 and a screen 1920 pixels wide, the left band ends at 96 px and
            // the right band starts at 0.95 × 1920 = 1824 px.
            float bottomRightThreshold = 1 - cameraControlSettings.edgdeSize;
            if (pointerPosition.x < topLeftThreshold * Screen.width)
            {
                direction += new Vector2(-1, 0);
            }

            if (pointerPosition.x > bottomRightThreshold * Screen.width)
            {
                direction += new Vector2(1, 0);
            }

            if (pointerPosition.y < topLeftThreshold * Screen.height)
            {
                direction += new Vector2(0, -1);
            }

            if (pointerPosition.y > bottomRightThreshold * Screen.height)
            {
                direction += new Vector2(0, 1);
            }

            // A pointer in a corner sets both axes to (±1, ±1), which is not normalised. When the
            // pointer is away from every edge, a zero vector is still sent.
            Vector2 speed = direction * cameraControlSettings.screenEdgeAcceleration;
            NonVrInput.Instance.InputSystem.FocusCamera.move.Update(in speed);
        }
    }
}
