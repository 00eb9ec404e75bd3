/*
 * Moves the local player into and out of a changing room behind a fade, shows a mirrored copy of
 * their avatar there, and hides other players' avatars while they are inside. GoToChangingRoom
 * stores the return point, creates the mirror avatar, blocks a movement method and teleports
 * inside the fade, then sets the in-room flag. While that flag is set, Tick hides peers each frame
 * and LateTick updates the mirror. LeaveChangingRoom reverses these steps. A trigger counts the
 * colliders inside it to swap the mirrored room for a placeholder, and three selectors handle
 * body, colour and material picks.
 */
using System.Collections.Generic;
using Bowser.Core;
using Bowser.Interaction;
using Bowser.Interactables.States;
using Fidelity.Easing;
using UnityEngine;
using Animator = UnityEngine.Animator;
using Random = UnityEngine.Random;

namespace Bowser.GameIntegration
{
    public class ChangingRoom
    {
        /// <summary>
        /// Tag passed to HideLocally and ShowLocally, so this hiding reason can be removed on its
        /// own.
        /// </summary>
        private const string HIDE_PEERS_IN_CHANGING_ROOM_ID = "HidePeersInChangingRoomId";
        
        readonly AvatarHandler avatarHandler;
        readonly BlockManager blockManager;
        readonly ChangingRoomData data;
        readonly MuteManager muteManager;
        readonly LocalPlayer localPlayer;
        readonly MovementManager movement;
        readonly MovementBlockRequestManager movementBlockManager;
        readonly Fade fade;
        readonly MotherbrainBowserTracking tracking;
        BodySelector bodySelector;
        readonly ClothingColorSelector clothingColorSelector;
        readonly ClothingMaterialSelector clothingMaterialSelector;

        /// <summary>
        /// Set by GoToChangingRoom and read by LeaveChangingRoom to teleport back and report the
        /// leaving position.
        /// </summary>
        Transform returnTransform;

        /// <summary>
        /// Set only inside the fade callbacks, so Tick and LateTick act only after the teleport
        /// into the room has happened.
        /// </summary>
        bool localPlayerIsInChangingRoom = false;

        /// <summary>
        /// A new clone is made on each GoToChangingRoom and destroyed on leaving.
        /// </summary>
        MirrorPlayerAvatar mirrorAvatar;
        /// <summary>
        /// Keyed by collider instance ID. The count is what matters: zero means nothing is inside
        /// the mirror-verse trigger.
        /// </summary>
        readonly Dictionary<int, bool> collidersInMirrorVerse;


        private const string MOVEMENT_BLOCK_REASON_CHANGING_ROOM = "InChangingRoom";

        public ChangingRoom(ChangingRoomData data, LocalPlayer localPlayer, AvatarHandler avatarHandler, 
            BlockManager blockManager, MuteManager muteManager, MovementManager movement, Fade fade, 
            MotherbrainBowserTracking tracking, MovementBlockRequestManager movementBlockRequestManager)
        {
            this.data = data;
            this.fade = fade;
            this.movement = movement;
            movementBlockManager = movementBlockRequestManager;
            this.tracking = tracking;
            this.muteManager = muteManager;
            this.blockManager = blockManager;
            this.localPlayer = localPlayer;
            this.avatarHandler = avatarHandler;
            // The visuals instance and visuals data are cast to the Motherbrain types; their
            // option arrays and current indices seed the three selectors.
            var playerCustomization = localPlayer.PlayerData.visualsInstance as BowserMotherbrainAvatarVisuals;
            var customizationOptions = ((BowserMotherbrainAvatarVisualsData) localPlayer.PlayerData.visualsData).customizationOptions;

            clothingMaterialSelector = new ClothingMaterialSelector(data.clothingMaterialSelectables, playerCustomization,
                customizationOptions.materials, playerCustomization.GetPlayerMaterialCustomization(), tracking);
            // OnColorUpdated is handed in so that picking a colour also retints the material
            // buttons.
            clothingColorSelector = new ClothingColorSelector(data.clothingColorSelectables, playerCustomization,
                customizationOptions.colors, OnColorUpdated, playerCustomization.GetPlayerColorCustomization(), tracking);
            bodySelector = new BodySelector(data.bodyShapeSelectables, playerCustomization, 
                customizationOptions.bodies, playerCustomization.GetPlayerBodyCustomization(), tracking);

            collidersInMirrorVerse = new Dictionary<int, bool>();
            data.mirrorVerseCollider.onTriggerEnter += OnEnteredMirrorVerse;
            data.mirrorVerseCollider.onTriggerExit += OnLeftMirrorVerse;

            // Tints the material buttons with the saved colour before any button is pressed.
            OnColorUpdated(playerCustomization.GetPlayerColorCustomization());
            data.exitChangingRoomSelectable.AddOnClicked(LeaveChangingRoom);
        }

        public void Stop()
        {
            data.mirrorVerseCollider.Stop();
            clothingColorSelector.Stop();
        }

        void OnLeftMirrorVerse(Collider trigger, Collider other)
        { 
            if (collidersInMirrorVerse.ContainsKey(other.GetInstanceID()))
            {
                collidersInMirrorVerse.Remove(other.GetInstanceID());
            }
        
            // Only when the last collider leaves does the mirrored room come back. Example:
            // colliders A and B enter; A swaps the room out, B only adds; A leaving leaves a count
            // of 1, so nothing changes until B leaves.
            if (collidersInMirrorVerse.Count == 0)
            {
                data.changingRoomMirrored.gameObject.SetActive(true);
                data.mirrorPlaceholder.SetActive(false);
            }
        }

        void OnEnteredMirrorVerse(Collider trigger, Collider other)
        {
            // Only the first collider to enter swaps the mirrored room for the placeholder.
            if (collidersInMirrorVerse.Count == 0)
            {
                data.changingRoomMirrored.gameObject.SetActive(false);
                data.mirrorPlaceholder.SetActive(true);
            }
        
            collidersInMirrorVerse.Add(other.GetInstanceID(), true);
        }

        void OnColorUpdated(int colorIndex)
        {
            var colors = ((BowserMotherbrainAvatarVisualsData) localPlayer.PlayerData.visualsData).customizationOptions.colors;
            // Example: with 3 colours, index 3 logs the error and the material buttons keep their
            // old tint.
            if (colorIndex >= 0 && colorIndex < colors.Length)
            {
                var color = colors[colorIndex];
                clothingMaterialSelector.SetButtonsColor(color);
            }
            else
            {
                Debug.LogError($"OnPlayerCustomizationUpdated(colorIndex = {colorIndex}) but index out of range (count = {colors.Length})");
            }
        }

        private void LeaveChangingRoom()
        {
            // Send-to-spawn stays blocked during the fade; the second callback removes the reason
            // once the fade is finished.
            movementBlockManager.AddBlockReason(MovementManager.MovementMethod.SendToSpawn, MOVEMENT_BLOCK_REASON_CHANGING_ROOM);
            
            fade.FadeInOut(Fade.Priority.Local, () =>
            {
                // The player faces the same way as the return point. This uses the transform passed to
                // GoToChangingRoom, so that method must have run first.
                movement.TeleportCameraTo(returnTransform.position, returnTransform.rotation, false, true, false);
                localPlayerIsInChangingRoom = false;
                // Cleared because the player is leaving the room and the trigger counts start
                // again on the next visit.
                collidersInMirrorVerse.Clear();
                // Shows peers again and restores their mute setting, undoing what Tick did each
                // frame.
                EnabledPeersAvatars(true);
                mirrorAvatar.Destroy();
                tracking.TrackLeavingChangingRoom();
                BowserMotherbrainTriggerHandler.OnPlayerLeavingChangingRoom(returnTransform.position);
            }, 
            () =>
            {
                movementBlockManager.RemoveBlockReason(MovementManager.MovementMethod.SendToSpawn, MOVEMENT_BLOCK_REASON_CHANGING_ROOM);
            }, 0f, 0f);
        }

        public void Tick()
        {
            // Runs every frame rather than once, so avatars that appear while the player is inside
            // are hidden too.
            if (localPlayerIsInChangingRoom) EnabledPeersAvatars(false);
        }

        public void LateTick()
        {
            // Copies the local avatar's current head, hand and customization state onto the clone.
            if (localPlayerIsInChangingRoom) mirrorAvatar.Tick();
        }

        public void GoToChangingRoom(Transform senderTransform)
        {
            // Grabbed objects are dropped before the player is moved away.
            localPlayer.DropAllGrabbables();
            returnTransform = senderTransform;
            // The clone's root is placed at construction from the local avatar's position relative
            // to data.changingRoom, which happens here, before the teleport inside the fade.
            mirrorAvatar = new MirrorPlayerAvatar(data.changingRoom, data.changingRoomMirrored, avatarHandler.GetLocalAvatar());
            movementBlockManager.AddBlockReason(MovementManager.MovementMethod.SendToSpawn, MOVEMENT_BLOCK_REASON_CHANGING_ROOM);

            fade.FadeInOut(Fade.Priority.Local, () =>
            {
                tracking.TrackGoingToChangingRoom();
                movement.TeleportCameraTo(data.changingRoomSpawnPoint.position, data.changingRoomSpawnPoint.rotation, false, true, false);
                localPlayerIsInChangingRoom = true;
                // In VR the reason is lifted from joystick movement; otherwise it is lifted from
                // send-to-spawn, the method blocked above.
                var movementMethod = BowserApplication.VREnabled ? MovementManager.MovementMethod.Joystick : MovementManager.MovementMethod.SendToSpawn;
                movementBlockManager.RemoveBlockReason(movementMethod, MOVEMENT_BLOCK_REASON_CHANGING_ROOM);
                BowserMotherbrainTriggerHandler.OnPlayerGoingToChangingRoom(data.changingRoomSpawnPoint.position);
            }, null, 0f, 0f);
        }

        private void EnabledPeersAvatars(bool enable)
        {
            // Walked by index; every avatar in the list is visited.
            var activeAvatarsCopy = avatarHandler.ActiveAvatars;
            for (int i = 0; i < activeAvatarsCopy.Count; i++)
            {
                var avatar = activeAvatarsCopy[i];

                // Only remote avatars are changed; the local player's own avatar is left alone.
                if (!avatar.photonView.IsMine)
                {
                    if (!enable)
                    {
                        avatarHandler.HideLocally(avatar, HIDE_PEERS_IN_CHANGING_ROOM_ID);
                        // Hidden peers are also muted locally, so they can't be heard from inside
                        // the room.
                        avatar.speakerAudioSource.mute = true;
                    }
                    else
                    {
                        // Blocked players stay hidden, but their mute setting is still refreshed
                        // below.
                        if (!blockManager.HasBlockedPlayer(avatar.photonView.Owner))
                        {
                            avatarHandler.ShowLocally(avatar, HIDE_PEERS_IN_CHANGING_ROOM_ID);
                        }
                        
                        // enabled avatar. probably peer left changing room.
                        // restore mute state from our settings
                        muteManager.RefreshSpeakerMuteSetting(avatar.photonView.CreatorActorNr);
                    }
                }
            }
        }
    }
}
