/*
 * Turns gameplay events into MasterAudio sound playback for grabbing, buttons, the photo camera,
 * seating, menus, emotes, group launch, archery, books and the painting room. Interface members
 * are implemented explicitly, so they are reached only through the interface types; the internal
 * static methods are called directly by name, and a few interface members just forward to them.
 * Every sound is chosen by a string group name, so each string has to match a sound group
 * configured in MasterAudio. Some calls come in start/stop pairs (bow pull, bucket fill, airbrush,
 * changing room, painting room), where the stop call fades or stops what the start call began on
 * the same transform or sound name.
 */
using Bowser.Core;
using Bowser.EmoteWheel;
using Bowser.GameIntegration;
using Bowser.GroupLaunchParty;
using Bowser.InteractableFeedback;
using Bowser.Legacy;
using Bowser.PaintingRoom;
using Bowser.PhotoCamera;
using Bowser.SeatSystem;
using UnityEngine;
using DarkTonic.MasterAudio;

namespace Bowser.GameIntegration {

    public class BowserMotherbrainTriggerHandler : IGrabbableTriggerHandler, IBowserButtonTriggerHandler, IPhotoCameraTriggerHandlerListener, ISeatingTriggerHandler, IInteractableSoundListener, IPlayerMenuTriggerHandler, IEmoteTriggerHandler, IGroupLaunchTriggerHandler {
        /// <summary>
        /// Identifiers are matched exactly and case-sensitively; any identifier not listed here
        /// plays no sound. "Arrow" layers the generic grab sound with the arrow-specific one.
        /// </summary>
        void IGrabbableTriggerHandler.OnGrab(Transform transform, string identifier) {
            switch (identifier) {
                case "PlushQueen":
                case "SkullGoblet":
                case "Generic":
                case "Bow":
                case "Book":
                case "Cassette":
                case "AdventureLeaflet":
                case "RetroBoxJoystick":
                case "Camera":
                case "Brush":
                case "Airbrush":
                case "EyeDropper":
                case "PaletteTool":
                    MasterAudio.PlaySound3DAtTransform("grab", transform);
                    break;
                case "Arrow":
                    MasterAudio.PlaySound3DAtTransform("grab", transform);
                    MasterAudio.PlaySound3DAtTransform("Grabarrow", transform);
                    break;
            }
        }
        /// <summary>
        /// Picks the put-down sound from the grabbable's identifier alone; an identifier other than
        /// Generic, Soft or Hard is silent.
        /// </summary>
        void IGrabbableTriggerHandler.OnDroppedGrabbableHitObject(Transform transform, string identifier, Collider hitObject, float grabbableVelocity) {
            switch (identifier) {
                case "Generic":
                    MasterAudio.PlaySound3DAtTransform("PutDownSmallStuffSound", transform);
                    break;
                case "Soft":
                    MasterAudio.PlaySound3DAtTransform("PutDownSalladStuffSound", transform);
                    break;
                case "Hard":
                    MasterAudio.PlaySound3DAtTransform("PutDownBigStuffSound", transform);
                    break;
            }
        }
        /// <summary>
        /// Only the Button sound effect plays a click; every other SoundEffect value is silent
        /// here.
        /// </summary>
        void IBowserButtonTriggerHandler.OnButtonClicked(Vector3 position, BowserButtonData.SoundEffect pressSound) {
            if(pressSound == BowserButtonData.SoundEffect.Button) {
                MasterAudio.PlaySound3DAtVector3("clickbutton", position);
            }
        }
        void IBowserButtonTriggerHandler.OnButtonHover(Vector3 position) {
            MasterAudio.PlaySound3DAtVector3("Ui_Hoover", position);
        }
        void IPhotoCameraTriggerHandlerListener.OnCameraTakePhoto(Transform transform) {
            MasterAudio.PlaySound3DAtTransform("CameraTakePhoto", transform);
        }

        /// <summary>
        /// Starts the shop playlist and the non-positional room tone together.
        /// StopHobbyShopAmbience fades the room tone only.
        /// </summary>
        internal static void StartHobbyShopAmbience() {
            MasterAudio.StartPlaylist("HobbyShop");
            MasterAudio.PlaySound("RoomToneShop");
        }

        internal static void StopHobbyShopAmbience() {
            // The Music Player only persist when au are in the editor so in order to fade out the roomtone we need to check whether is has been destroyed first
            if(MasterAudio.SafeInstance != null) {
                // Fades out every playing instance of the room tone over 0.8 seconds rather than
                // cutting it off.
                MasterAudio.FadeOutAllOfSound("RoomToneShop", 0.8f);
            }
        }

        internal static void OnPlayerEnteredHobbyShop(Vector3 position) {
            MasterAudio.PlaySound3DAtVector3("DoorOpen", position);
        }

        internal static void OnPlayerLeftHobbyShop(Vector3 position) {
            MasterAudio.PlaySound3DAtVector3("DoorClose", position);
        }

        internal static void OnShirtChange(Transform transform) {
            MasterAudio.PlaySound3DAtTransform("ShirtChange", transform);
        }

        /// <summary>
        /// Curtain is positional, but the elevator music plays without a position. It keeps playing
        /// until OnPlayerLeavingChangingRoom fades it.
        /// </summary>
        internal static void OnPlayerGoingToChangingRoom(Vector3 position) {
            MasterAudio.PlaySound3DAtVector3("Curtain", position);
            MasterAudio.PlaySound("ElevatorMusic");
        }

        internal static void OnPlayerLeavingChangingRoom(Vector3 position) {
            MasterAudio.PlaySound3DAtVector3("Curtain", position);
            // A 0.2 second fade on every playing instance of the elevator music, so it also ends
            // if it was started more than once.
            MasterAudio.FadeOutAllOfSound("ElevatorMusic", 0.2f);
        }

        /// <summary>
        /// Which of the three score methods runs is decided by the caller; each plays its own group
        /// at the arrow's hit point.
        /// </summary>
        internal static void OnLowArrowScore(Vector3 hitPosition) {
            MasterAudio.PlaySound3DAtVector3("OnLowArrowScore", hitPosition);
        }

        internal static void OnMediumArrowScore(Vector3 hitPosition) {
            MasterAudio.PlaySound3DAtVector3("OnMediumArrowScore", hitPosition);
        }

        internal static void OnHighArrowScore(Vector3 hitPosition) {
            MasterAudio.PlaySound3DAtVector3("OnHighArrowScore", hitPosition);
        }

        internal static void OnRetroBoxButtonPressed(Vector3 position) {
            MasterAudio.PlaySound3DAtVector3("OnRetroBoxButtonPressed", position);
        }

        /// <summary>
        /// Layers two sounds on the same transform for one selection.
        /// </summary>
        internal static void OnGroupLaunchModuleSelected(Transform transform) {
            MasterAudio.PlaySound3DAtTransform("OnGroupLaunchModuleSelected", transform);
            MasterAudio.PlaySound3DAtTransform("GroupLaunchselectedMagic", transform);
        }

        /// <summary>
        /// Public rather than internal, unlike its neighbours, so it can be called from outside
        /// this assembly as well as through the interface member that forwards to it.
        /// </summary>
        public static void OnGroupLaunchCanceled(Transform transform) {
            MasterAudio.PlaySound3DAtTransform("negative", transform);
        }

        /// <summary>
        /// Forwards to the static handler, so interface callers and direct callers hear the same
        /// two layered sounds.
        /// </summary>
        void IGroupLaunchTriggerHandler.OnGroupLaunchLevelSelected(Transform transform) {
            OnGroupLaunchModuleSelected(transform);
        }

        /// <summary>
        /// The parameter is a world position despite its name; it is passed on as a position to the
        /// static overload.
        /// </summary>
        void IGroupLaunchTriggerHandler.OnGroupLaunchPlayerAddedToParty(Vector3 transform) {
            OnGroupLaunchPlayerAddedToParty(transform);
        }

        internal static void OnGroupLaunchLocalJoinProcessStarted(Vector3 position) {
            MasterAudio.PlaySound3DAtVector3("ScoreBoardChimes", position);
        }

        internal static void OnGroupLaunchLocalJoinProcessCancelled(Vector3 position) {
        }

        void IGroupLaunchTriggerHandler.OnGroupLaunchCanceled(Transform cameraTransform) {
            OnGroupLaunchCanceled(cameraTransform);
        }

        /// <summary>
        /// Shares the Unlock group with OnGroupLaunchComplete, which adds a second, magic layer on
        /// top.
        /// </summary>
        internal static void OnGroupLaunchPlayerAddedToParty(Vector3 position) {
            MasterAudio.PlaySound3DAtVector3("Unlock", position);
        }

        internal static void OnGroupLaunchComplete(Vector3 position) {
            MasterAudio.PlaySound3DAtVector3("Unlock", position);
            MasterAudio.PlaySound3DAtVector3("OnGroupLaunchCompleteMagic", position);
        }

        /// <summary>
        /// Uses the same Grabarrow group that OnGrab plays for the "Arrow" identifier.
        /// </summary>
        internal static void OnArrowNocked(Transform arrowTransform) {
            MasterAudio.PlaySound3DAtTransform("Grabarrow", arrowTransform);
        }

        /// <summary>
        /// Starts the pull-tension group on the string transform; BowHardPullStop must later
        /// receive that same transform to end it.
        /// </summary>
        internal static void BowHardPullStart(Transform stringTransform) {
            MasterAudio.PlaySound3DAtTransform("BowPullTension", stringTransform);
        }

        /// <summary>
        /// withFade defaults to true, giving a 0.3 second fade; passing false stops the group on
        /// that transform at once. Only the BowPullTension group on this transform is affected.
        /// </summary>
        internal static void BowHardPullStop(Transform stringTransform, bool withFade = true) {
            if(MasterAudio.SafeInstance == null) return; // When exiting play mode it can be destroyed before this get called
            if(withFade) {
                MasterAudio.FadeOutSoundGroupOfTransform(stringTransform, "BowPullTension", 0.3f);
            }
            else {
                MasterAudio.StopSoundGroupOfTransform(stringTransform, "BowPullTension");
            }
        }

        internal static void OnArrowFired(Transform arrow) {
            MasterAudio.PlaySound3DAtTransform("BowShot", arrow);
        }

        internal static void OnArrowFiredFailed(Transform arrow) {
            MasterAudio.PlaySound3DAtTransform("OnArrowFiredFailed", arrow);
        }

        internal static void OnStickyArrowAttach(Transform arrow) {
            MasterAudio.PlaySound3DAtTransform("OnStickyArrowAttach", arrow);
        }

        internal static void OnStickyArrowDeattach(Transform arrow) {
            MasterAudio.PlaySound3DAtTransform("OnStickyArrowDeattach", arrow);
        }

        internal static void OnBookPageFlip(Transform transform) {
            MasterAudio.PlaySound3DAtTransform("FlipPage", transform);
        }

        internal static void OnBookClosed(Transform transform) {
            MasterAudio.PlaySound3DAtTransform("BookClose", transform);
        }

        internal static void OnBookOpened(Transform transform) {
            MasterAudio.PlaySound3DAtTransform("BookOpen", transform);
        }

        internal static void OnRetroBoxJoystickMoved(Vector3 position) {
            MasterAudio.PlaySound3DAtVector3("JoyStickMove", position);
        }

        internal static void OnArcheryMinigameScoreReset(Vector3 position) {
            MasterAudio.PlaySound3DAtVector3("RestartButtonShotArrowGame", position);
        }

        /// <summary>
        /// The music plays at the given transform, so OnPlayerLeavingPaintingRoom has to receive
        /// the same transform to fade it.
        /// </summary>
        internal static void OnPlayergoingToPaintingRoom(Transform musicTransform, Vector3 doorPosition) {
            MasterAudio.PlaySound3DAtTransform("PaintingRoomMusic", musicTransform);
            MasterAudio.PlaySound3DAtVector3("DoorOpen", doorPosition);
        }

        internal static void OnPlayerLeavingPaintingRoom(Transform musicTransform, Vector3 doorPosition) {
            // Fades only the painting room music group on that transform over 0.2 seconds; the
            // door sound is a separate, positional one-shot.
            MasterAudio.FadeOutSoundGroupOfTransform(musicTransform, "PaintingRoomMusic", 0.2f);
            MasterAudio.PlaySound3DAtVector3("DoorClose", doorPosition);
        }

        internal static void StartFillBucketProcess(Transform transform) {
            MasterAudio.PlaySound3DAtTransform("BucketFill", transform);
        }

        /// <summary>
        /// Fades every sound attached to the transform, not only BucketFill, over 0.2 seconds.
        /// </summary>
        internal static void StopFillBucketProgress(Transform transform) {
            MasterAudio.FadeOutAllSoundsOfTransform(transform, 0.2f);
        }

        internal static void OnFillBucketActivated(Vector3 position) {
            MasterAudio.PlaySound3DAtVector3("BucketDone", position);
        }

        internal static void MiniatureSelected(Vector3 position) {
            MasterAudio.PlaySound3DAtVector3("MiniatureSelected", position);
        }

        internal static void OnColorSelected(Vector3 position) {
            MasterAudio.PlaySound3DAtVector3("ColourSelected", position);
        }

        /// <summary>
        /// Only the Brush feedback type produces a contact sound; every other type is silent.
        /// </summary>
        internal static void OnPaintingToolInContact(ToolData.AudioFeedbackType type, Vector3 position) {
            switch(type) {
                case ToolData.AudioFeedbackType.Brush:
                    MasterAudio.PlaySound3DAtVector3("OnPaintingToolInContact", position);
                    break;
            }
        }

        /// <summary>
        /// For AirBrush the spray loop follows the moving transform; other tool types play nothing
        /// at input start.
        /// </summary>
        internal static void ToolInputStart(ToolData.AudioFeedbackType type, Transform transform) {
            switch(type) {
                case ToolData.AudioFeedbackType.AirBrush:
                    MasterAudio.PlaySound3DFollowTransform("SprayLoop", transform);
                    break;
            }
        }

        /// <summary>
        /// Must receive the same transform passed to ToolInputStart, because the loop is found by
        /// transform. Every sound on that transform fades, not just the spray loop.
        /// </summary>
        internal static void ToolInputStop(ToolData.AudioFeedbackType type, Transform transform) {
            switch(type) {
                case ToolData.AudioFeedbackType.AirBrush:
                    MasterAudio.FadeOutAllSoundsOfTransform(transform, 0.2f);
                    break;
            }
        }

        internal static void OnEyeDropperGotNewColor(Vector3 position) {
            MasterAudio.PlaySound3DAtVector3("OnEyeDropperGotNewColor", position);
        }

        internal static void OnModelScaled(Transform transform) {
            MasterAudio.PlaySound3DAtTransform("Modelscale", transform);
        }

        /// <summary>
        /// Implemented publicly rather than explicitly. It plays the hover sound only when the
        /// trigger becomes visible, at the trigger's current world position; hiding is silent.
        /// </summary>
        public void OnWristMenuTriggerVisibilityChanged(WristMenuTriggerData trigger, bool isVisible) {
            if(isVisible) {
                MasterAudio.PlaySound3DAtVector3("Ui_Hoover", trigger.transform.position);
            }
        }

        /// <summary>
        /// Every chair uses the same sit sound; the identifier does not change the choice.
        /// </summary>
        void ISeatingTriggerHandler.OnPlayerSatDown(Transform chairTransform, string identifier) {
            MasterAudio.PlaySound3DAtTransform("ChairSit", chairTransform);
        }

        void ISeatingTriggerHandler.OnPlayerStoodUp(Transform chairTransform, string identifier) {
            MasterAudio.PlaySound3DAtTransform("ChairStand", chairTransform);
        }

        /// <summary>
        /// The caller's trigger name goes straight to MasterAudio as the sound group, so it has to
        /// name an existing group.
        /// </summary>
        void IInteractableSoundListener.PlaySound(string soundTrigger, Vector3 worldPosition) {
            MasterAudio.PlaySound3DAtVector3(soundTrigger, worldPosition);
        }

        /// <summary>
        /// Hiding and appearing of the player menu, and the exit popup, all share the same click
        /// sound.
        /// </summary>
        void IPlayerMenuTriggerHandler.OnPlayerMenuHidden(Transform transform) {
            MasterAudio.PlaySound3DAtTransform("clickbutton", transform);
        }

        void IPlayerMenuTriggerHandler.OnPlayerMenuAppear(Transform transform) {
            MasterAudio.PlaySound3DAtTransform("clickbutton", transform);
        }

        void IPlayerMenuTriggerHandler.OnExitBowserPopupAppear(Transform transform) {
            MasterAudio.PlaySound3DAtTransform("clickbutton", transform);
        }
        void IEmoteTriggerHandler.OnEmoteMenuHidden(Transform transform) {
            MasterAudio.PlaySound3DAtTransform("clickbutton", transform);
        }

        void IEmoteTriggerHandler.OnEmoteMenuAppear(Transform transform) {
            MasterAudio.PlaySound3DAtTransform("clickbutton", transform);
        }

        /// <summary>
        /// Spawning and despawning an emote play the same group.
        /// </summary>
        void IEmoteTriggerHandler.OnEmoteSpawned(Transform transform) {
            MasterAudio.PlaySound3DAtTransform("ColourSelected", transform);
        }

        void IEmoteTriggerHandler.OnEmoteDespawned(Transform transform) {
            MasterAudio.PlaySound3DAtTransform("ColourSelected", transform);
        }
    }
}
