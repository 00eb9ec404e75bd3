/*
 * Moves the avatar rig from keyboard and scroll-wheel input using a damped velocity. W/S push
 * along the camera's forward vector flattened to the horizontal, A/D push along the camera's right
 * vector as it is, and the scroll wheel pushes along the up vector of the camera's parent. Each
 * Update adds the input to cameraVelocity, moves the rig by that velocity, then damps and caps it,
 * so motion eases out over a few frames after a key is released.
 */
using UnityEngine;

namespace Boardgame.CameraControls
{
    public class KeyboardControls : CameraController
    {
        Transform avatarRoot;

        Vector3 cameraVelocity = Vector3.zero;

        float cameraAcceleration = 2.4f / 10;
        float cameraHeightAcceleration = 12f / 10;
        float cameraInertiaMultiplier = 3f / 10;

        bool lockController;

        float deltaTimeCompensation = 60;

        public KeyboardControls(Transform avatarRoot)
        {
            this.avatarRoot = avatarRoot;
        }

        public void Start()
        {
        }



        public void Update()
        {
            if (lockController)
            {
                return;
            }

            // Holding left Shift or having a modal text input open leaves velocity untouched, so
            // typing W/A/S/D does not move the camera.
            if (Input.GetKey(KeyCode.LeftShift) || Prototyping.RG.HasModalTextInput)
            {
                return;
            }

            var camForwardDirection = Prototyping.RG.ActiveCamera.transform.forward;
            // Zeroing y keeps W/S horizontal when the camera pitches; looking straight down leaves
            // a zero vector after Normalize, so W/S then do nothing.
            camForwardDirection.y = 0;
            camForwardDirection.Normalize();

            if (Input.GetKey(KeyCode.W))
            {
                cameraVelocity += camForwardDirection * cameraAcceleration;
            }
            if (Input.GetKey(KeyCode.S))
            {
                cameraVelocity += camForwardDirection * -1* cameraAcceleration;
            }
            if (Input.GetKey(KeyCode.A))
            {
                cameraVelocity += Prototyping.RG.ActiveCamera.transform.right * -1* cameraAcceleration;
            }
            if (Input.GetKey(KeyCode.D))
            {
                cameraVelocity += Prototyping.RG.ActiveCamera.transform.right *  cameraAcceleration;
            }

            if (Input.mouseScrollDelta.y > 0)
            {
                cameraVelocity += Prototyping.RG.ActiveCamera.transform.parent.up * cameraHeightAcceleration;
            }
            if (Input.mouseScrollDelta.y < 0)
            {
                cameraVelocity += Prototyping.RG.ActiveCamera.transform.parent.up * -1 * cameraHeightAcceleration;
            }

            // Input is still added to velocity above when avatarRoot is null, but the move,
            // damping and cap below are skipped.
            if (avatarRoot == null)
            {
                return;
            }

            // The rig's parent is moved when there is one, otherwise avatarRoot itself.
            Transform rootParentMostTransform = avatarRoot.transform.parent == null ? avatarRoot.transform : avatarRoot.transform.parent;

            // Velocity is a step per frame at 60 fps: at 1/60 s a velocity of 0.24 moves 0.24
            // units, and at 1/30 s it moves 0.48; unscaled time keeps this independent of
            // Time.timeScale.
            rootParentMostTransform.position += cameraVelocity * Time.unscaledDeltaTime * deltaTimeCompensation;
            cameraVelocity *= cameraInertiaMultiplier;

            // The cap of 0.48 mainly limits scrolling: one scroll frame damps to 0.36, a second to
            // 0.468, and a third would reach about 0.5 and is clamped.
            if (cameraVelocity.magnitude > 2 * cameraAcceleration)
            {
                cameraVelocity = cameraVelocity.normalized *  2 * cameraAcceleration;
            }

        }

        public void End()
        {
        }

    }

}
