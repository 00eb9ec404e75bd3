using System;
using Boardgame.BoardEntities;
using Prototyping;
using UnityEngine;

namespace Boardgame.NonVR.CameraControl
{
    /// <summary>
    /// Free-roaming camera. While it is active, leaving the bounds moves the free camera to the
    /// player's avatar.
    /// </summary>
    public class CameraBehaviorFreedom : CameraBehaviorBase
    {
        public CameraBehaviorFreedom(NonVrCameraUtils utils) : base(utils)
        {
        }

        public override void Activate(bool activate)
        {
            // Subscribing only while active, and unsubscribing on deactivate, stops an inactive
            // behaviour from moving the free camera.
            IsActive = activate;
            if (activate)
            {
                // Move free camera to position where player would be when leaving the bounds
                utils.gameContext.outOfBoundsController.OnExitBounds += OnExitBounds;
            }
            else
            {
                utils.gameContext.outOfBoundsController.OnExitBounds -= OnExitBounds;
            }
        }

        public override void Cancel(Action onComplete)
        {}

        public override void OnGrabStatusChanged(Grabbable who, bool status)
        {}

        public override void Update(float deltaTime)
        {}

        /// <summary>
        /// Places the free camera at the avatar root. If an active piece exists, the camera is
        /// angled toward it; otherwise the avatar's own euler rotation is used.
        /// </summary>
        private void OnExitBounds()
        {
            Transform avatarRoot = utils.gameContext.avatarController.GetAvatarRoot(PlayerHub.MyPlayerSlot);
            Vector3 rotationEulerAngles = avatarRoot.rotation.eulerAngles;

            Piece activePieceForPlayer = utils.gameContext.pieceAndTurnController.GetActivePieceForPlayer(PlayerHub.MyPlayerID);
            if (activePieceForPlayer != null)
            {
                var activePiece = activePieceForPlayer.GameObject;
                if (activePiece != null)
                {
                    Vector3 lookDirection = activePiece.transform.position - avatarRoot.position;
                    
                    
                    // This value is the horizontal heading from world forward to the piece,
                    // despite its name. Vector3.SignedAngle keeps left and right apart.
                    float pitchAngle = Vector3.SignedAngle(Vector3.forward,
                        Vector3.ProjectOnPlane(lookDirection, Vector3.up), Vector3.up);
                    
                    float yawAngle = Vector3.Angle(Vector3.ProjectOnPlane(avatarRoot.forward, avatarRoot.right), 
                        Vector3.ProjectOnPlane(lookDirection, avatarRoot.right));
                    rotationEulerAngles = new Vector3(yawAngle, pitchAngle, 0);
                }
            }
            
            settings.FreeCameraPosition = avatarRoot.position;
            // As in euler angles, x holds the vertical angle (pitch) and y the horizontal
            // angle (yaw).
            data.YawAngle = rotationEulerAngles.y;
            data.PitchAngle = rotationEulerAngles.x;
        }
    }
}
