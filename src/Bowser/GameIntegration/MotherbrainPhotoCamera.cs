/*
 * Reacts to photo camera events for every avatar. Before a frame is captured, each active avatar's
 * name tag is turned toward the capturing camera instead of its usual target. When the camera
 * checks for a button press, the holder's index finger bend is read from its avatar visuals and
 * returned as the press amount. If the holder is the local player, the same value is also used to
 * blend the local hand toward the camera press pose.
 */
using Bowser.Core;
using Bowser.PhotoCamera;
using UnityEngine;

namespace Bowser.GameIntegration
{
    public class MotherbrainPhotoCamera : IPhotoCameraListener
    {
        /// <summary>
        /// Implemented by avatar visuals that can report how far an index finger is bent; other
        /// visuals give a press amount of 0.
        /// </summary>
        public interface PhotoCameraEnabledAvatar
        {
            float GetAvatarIndexFingerBend(bool isLeft);
        }

        private LocalPlayer localPlayer;
        private AvatarHandler avatarHandler;
        private MotherbrainPhotoCameraData data;
        private int localPlayerId;

        public MotherbrainPhotoCamera(MotherbrainPhotoCameraData data, LocalPlayer localPlayer, AvatarHandler avatarHandler, int localPlayerId)
        {
            this.data = data;
            this.localPlayer = localPlayer;
            this.avatarHandler = avatarHandler;
            this.localPlayerId = localPlayerId;
        }

        void IPhotoCameraListener.OnBeforeCaptureFrame(Transform cameraTargetCamera)
        {
            foreach (PlayerData bowserAvatar in avatarHandler.ActiveAvatars)
            {
                // The cast expects every active avatar's visuals to be
                // BowserMotherbrainAvatarVisuals and throws InvalidCastException otherwise.
                FaceLocalPlayer nameTagToRotate = ((BowserMotherbrainAvatarVisuals)bowserAvatar.visualsInstance).GetNameTagToRotate();
                nameTagToRotate.overrideTarget = true;
                nameTagToRotate.lookAtTarget = cameraTargetCamera;
            }
        }

        float IPhotoCameraListener.OnCheckForButtonPress(int heldBy, bool isLeft)
        {
            // Stays 0 when the holder has no visuals or its visuals do not implement
            // PhotoCameraEnabledAvatar.
            float index = 0;
            IBowserAvatarVisuals visual = avatarHandler.TryGettingAvatarVisuals(heldBy);
            if (visual != null)
            {
                if (visual is PhotoCameraEnabledAvatar pcAvatar)
                {
                    index = pcAvatar.GetAvatarIndexFingerBend(isLeft);
                }
            }

            // Only the local player's hand pose is driven here, while the bend value is returned
            // for any holder.
            if (heldBy == localPlayerId)
            {
                localPlayer.SetBlendHandGesture(isLeft, data.cameraPressHandPose, index);
            }

            return index;
        }
    }
}
