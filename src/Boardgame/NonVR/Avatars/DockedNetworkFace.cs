/*
 * Turns this object each frame to follow the non-VR camera. SetGameContext must run first to
 * supply the camera settings and the fixed-position behavior. In fixed-position mode, while that
 * behavior is not animating, the object copies the active camera's rotation. Otherwise it looks at
 * the camera focus point, or, with projectFocusOnPlane, at the point where the camera's forward
 * ray meets the horizontal plane through the world origin.
 */
using Boardgame.NonVR.CameraControl;
using UnityEngine;

namespace Boardgame.NonVR.Avatars
{
    public class DockedNetworkFace : MonoBehaviour
    {
        public bool projectFocusOnPlane;
        
        private CameraControlSettings cameraSettings;
        private CameraBehaviorFixedPosition cameraBehaviorFixedPosition;
        private Plane plane;
        private Ray ray;

        private void Awake()
        {
            plane = new Plane(Vector3.up, Vector3.zero);
        }
        
        public void SetGameContext(GameContext gameContext)
        {
            cameraSettings = gameContext.nonVr.settings.cameraControlSettings;
            // Assumes the FixedPosition entry in the behavior table is a
            // CameraBehaviorFixedPosition; any other type makes this cast throw.
            cameraBehaviorFixedPosition = (CameraBehaviorFixedPosition)cameraSettings.cameraBehaviors[CameraBehaviorState.FixedPosition];
        }
        
        public void Update()
        {
            if (cameraSettings.CurrentBehavior == CameraBehaviorState.FixedPosition && !cameraBehaviorFixedPosition.IsAnimating)
            {
                transform.rotation = Prototyping.RG.ActiveCamera.transform.rotation;
                return;
            }

            if (!projectFocusOnPlane)
            {
                transform.LookAt(cameraSettings.CameraFocusPosition);
            }
            else
            {
                ray.origin = Prototyping.RG.ActiveCamera.transform.position;
                ray.direction = Prototyping.RG.ActiveCamera.transform.forward;

                // Raycast fails when the camera looks parallel to or away from the plane; the
                // rotation is then left as it was.
                if (plane.Raycast(ray, out var rayDistance))
                {
                    transform.LookAt(ray.GetPoint(rayDistance));
                }
            }
        }
    }
}
