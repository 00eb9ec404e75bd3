/*
 * Drives one player's frame in the non-VR interface: a portrait, voice activity icons and a mute
 * button, bound to a player slot through SetReferencedPlayerSlot. Initialize must run first. It
 * takes the voice settings and user settings from the game context and subscribes to mute changes,
 * setting changes and the shared push-to-talk input, and OnDestroy removes these subscriptions.
 * Update polls the voice settings each frame for the speaking, recording and mute state of the
 * bound slot. On the local player's own frame, push-to-talk can replace click-to-toggle: pressing
 * and releasing the mute button unmutes and mutes the local player, while the input action only
 * flips a listening flag.
 */
using Fidelity.Singleton;
using Photon.Pun;
using Photon.Voice;
using Photon.Voice.PUN;
using Photon.Voice.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.NonVR.Ui
{
    public class NonVrPlayerFrameSimple : MonoBehaviour
    {
        [SerializeField] protected NonVrPlayerPortrait portrait;
        [SerializeField] protected PointerHoverTracker portraitHoverTracker;
        [SerializeField] protected NonVrButton muteToggleButton;
        [SerializeField] protected Image voiceIconUnmutedImage;
        [SerializeField] protected Image voiceIconMutedImage;
        [SerializeField] protected Image voiceIndicatorImage;
        [SerializeField] protected UIImageSpriteSwapper mutedMicIconSwapper;
        [SerializeField] protected UIImageSpriteSwapper unmutedMicIconSwapper;

    

        /// <summary>
        /// Captured from the unmuted icon's colour in Initialize; the audible colour is derived
        /// from it.
        /// </summary>
        private Color playerSilentVoiceIconColor;
        private Color playerAudibleVoiceIconColor;

        /// <summary>
        /// Kept in a field so OnDestroy removes the same delegate instance that Initialize added.
        /// </summary>
        private VoiceSettings.MuteStateChangedDelegate voiceSettingsMuteStateChangedDelegate;

        private VoiceSettings voiceSettings;
    
        /// <summary>
        /// -1 (playerSlotInactive) means the frame is bound to no player; it is set only through
        /// SetReferencedPlayerSlot.
        /// </summary>
        private int playerSlot;
        private int playerPieceIndex;
    
        public int PieceId { get; set; }

        public bool PushToTalkEnabled { get; private set; } = false;
        public bool IsPlayerWithoutPiece { get; set; }
        /// <summary>
        /// Starts true, so a button press (listen true) is only acted on after a release has set it
        /// false; PushToTalkListen compares against this flag to ignore repeated requests.
        /// </summary>
        private bool pushToTalkIsListening = true;
        /// <summary>
        /// True while the mute button is held in push-to-talk mode; while it is set,
        /// OnPushToTalkListen ignores the input action so the two sources do not conflict.
        /// </summary>
        private bool pushToTalkUIButtonPressed = false;

        private const NonVrSettingType pushToTalkSetting = NonVrSettingType.PushToTalk;

        private void OnDestroy()
        {
            if (voiceSettings)
            {
                voiceSettings.MuteStateChanged -= voiceSettingsMuteStateChangedDelegate;
            }

            // The input handler is removed only inside this check, i.e. only if Initialize reached
            // the point where userSettings was assigned.
            if (userSettings != null)
            {
                userSettings.SettingChanged -= OnSettingChanged;
                SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.Common.enableTalking.performed -= OnPushToTalkListen;
            }
        }

        public virtual void Initialize(GameContext gameContext)
        {
            voiceSettings = gameContext.voiceSettings;
            PieceId = -1;
            IsPlayerWithoutPiece = false;
            playerSilentVoiceIconColor = voiceIconUnmutedImage.color;
            // Moves 95% of the way from the silent colour to white, e.g. a silent (0.2, 0.4, 0.6)
            // gives about (0.96, 0.97, 0.98).
            playerAudibleVoiceIconColor = Color.Lerp(playerSilentVoiceIconColor, Color.white, 0.95f);
            voiceSettingsMuteStateChangedDelegate = OnVoiceSettingsMuteStateChanged;
            muteToggleButton.interactable = false;
            muteToggleButton.clickCallback = OnMuteToggleButtonClicked;
            // Starts unbound; this also clears push-to-talk state and sets the button's
            // interactability from the voice settings for slot -1.
            SetReferencedPlayerSlot(playerSlotInactive);
            voiceSettings.MuteStateChanged += voiceSettingsMuteStateChangedDelegate;
            userSettings = gameContext.nonVr.userSettings;
            userSettings.SettingChanged += OnSettingChanged;
            // This handler is added on the shared input instance and is removed in OnDestroy.
            SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.Common.enableTalking.performed += OnPushToTalkListen;
        }

        private NonVrUserSettingsController userSettings;

        private void Update()
        {
            bool isPlayerSpeaking = voiceSettings && voiceSettings.IsPlayerSpeaking(playerSlot);
            bool isRecording = voiceSettings && voiceSettings.IsPlayerRecording(playerSlot);
            // Either speaking or recording counts as mic use; the indicator also requires the slot
            // not to be muted.
            bool usingMic = isPlayerSpeaking || isRecording;
            bool isMuted = voiceSettings && voiceSettings.IsPlayerMuted(playerSlot);
            voiceIconUnmutedImage.color = usingMic ? playerAudibleVoiceIconColor : playerSilentVoiceIconColor;
            voiceIndicatorImage?.gameObject.SetActive(usingMic && !isMuted);
        }

        private void OnVoiceSettingsMuteStateChanged(int playerSlot, bool isMuted)
        {
            // Events arrive for every slot; only the slot bound to this frame updates its icons.
            if (playerSlot == this.playerSlot)
            {
                SetMuteIconState(isMuted);
            }
        }

        public bool PortraitContainsScreenPoint(Vector3 screenPoint, Camera camera)
        {
            return ((RectTransform) portrait.transform).ContainsScreenPoint(screenPoint, camera);
        }

        public void SetReferencedPlayerSlot(int playerSlot)
        {
            this.playerSlot = playerSlot;
            
            // used with PUN Push-To-Talk
            ResetPushToTalk();
            
            // Icon sprites depend on whether the frame shows the local player.
            mutedMicIconSwapper.Swap(IsLocalPlayer);
            unmutedMicIconSwapper.Swap(IsLocalPlayer);

            bool playerCanBeMuted = voiceSettings && voiceSettings.CanMutePlayer(PlayerSlot);
            bool playerIsMuted = voiceSettings && voiceSettings.IsPlayerMuted(PlayerSlot);

            // Refreshes the icons and the button for the new slot, because mute events for the
            // previous slot no longer reach this frame.
            SetMuteIconState(playerIsMuted);
            muteToggleButton.interactable = playerCanBeMuted;
        }

        public void SetReferencedPlayerPieceIndex(int referencedPlayerPieceIndex)
        {
            playerPieceIndex = referencedPlayerPieceIndex;
        }

        public void SetPortrait(PortraitSetting portraitSetting, CosmeticsArtConfig cosmeticsArtConfig)
        {
            portrait.SetPortrait(portraitSetting, cosmeticsArtConfig);
        }

        public void SetPortraitCheckmarkVisible(bool visible)
        {
            portrait.SetCheckmarkVisible(visible);
        }
    
        public void Reset()
        {
            // Returns the frame to its hidden, unbound state; binding to -1 also drops any
            // push-to-talk handlers.
            gameObject.SetActive(false);
            PieceId = -1;
            IsPlayerWithoutPiece = false;
            SetReferencedPlayerSlot(playerSlotInactive);
        }

        private void SetMuteIconState(bool isMuted)
        {
            // In skirmish mode both voice icons and the mute button are hidden, whatever the mute
            // state.
            bool isValidGameMode = !GameHub.GameModeSkirmish;
            voiceIconUnmutedImage.gameObject.SetActive(isValidGameMode && !isMuted);
            voiceIconMutedImage.gameObject.SetActive(isValidGameMode && isMuted);
            muteToggleButton.gameObject.SetActive(isValidGameMode);
        }

        public void EnablePushToTalkControl(bool enable)
        {
            // Enabling is refused on frames that are not the local player's own; disabling always
            // goes through.
            if (!IsMyFrame() && enable)
            { //prevents setting any remote PushToTalk
                PushToTalkEnabled = false;
                return;
            }
            PushToTalkEnabled = enable;
                
            // Press and release of the mute button now drive the local mute state, and the click
            // handler stands aside.
            if (enable)
            {
                muteToggleButton.onPointerDown += MuteToggleOnPointerDown;
                muteToggleButton.onPointerUp += MuteToggleOnPointerUp;
            }
            else
            {
                muteToggleButton.onPointerDown -= MuteToggleOnPointerDown;
                muteToggleButton.onPointerUp -= MuteToggleOnPointerUp;
            }
        }

        private void MuteToggleOnPointerUp(NonVrButton button)
        {
            pushToTalkUIButtonPressed = false;
            PushToTalkListen(listen:false,true);
        }

        private void MuteToggleOnPointerDown(NonVrButton button)
        {
            pushToTalkUIButtonPressed = true;
            PushToTalkListen(listen:true, true);
        }

        private void PushToTalkListen(bool listen, bool wasCallByButton = false)
        {
            // Returns early when asked to listen on another player's frame or in skirmish, when
            // there are no voice settings, or when the state would not change; releases (listen
            // false) skip the frame check.
            if ((listen && (!IsMyFrame() || GameHub.GameModeSkirmish) ) || (voiceSettings == null || listen == pushToTalkIsListening)) return;

            pushToTalkIsListening = listen;
            Log("Push-To-Talk listen: " + listen);
            // Only button presses change the real mute state: listen true unmutes the local player
            // and listen false mutes them, while the input-action path updates only the flag.
            if(wasCallByButton)voiceSettings.MutePlayer(PlayerHub.MyPlayerSlot, !listen);
        }

        private  void OnSettingChanged(NonVrSetting nonVrSetting)
        {
            // A setting state above zero means push-to-talk is on; other players' frames ignore
            // the change.
            if (IsMyFrame() && nonVrSetting.type == NonVrSettingType.PushToTalk)
                EnablePushToTalkControl(nonVrSetting.state > 0);
        }

        private const int playerSlotInactive = -1;
        

        private bool IsMyFrame()
        {
            // The slot check keeps an unbound frame (-1) from counting as local even if the local
            // slot were also -1.
            return playerSlot > playerSlotInactive && IsLocalPlayer;
        }

        private void ResetPushToTalk()
        {
            // Removing handlers that were never added does nothing, so this can run on every
            // rebind.
            muteToggleButton.onPointerDown -= MuteToggleOnPointerDown;
            muteToggleButton.onPointerUp -= MuteToggleOnPointerUp;
            PushToTalkEnabled = false;
            pushToTalkUIButtonPressed = false;
        }
        public void OnPushToTalkListen(bool listen)
        {
            
            // Listen requests are dropped while push-to-talk is off, and all input is ignored
            // while the UI button is held; releases still pass when push-to-talk is off.
            if ((listen && !PushToTalkEnabled) || pushToTalkUIButtonPressed)
            {
                return;
            }
            PushToTalkListen(listen);
        }

        private void OnMuteToggleButtonClicked()
        {
            // In push-to-talk mode the pointer handlers own the mute state, so clicks are ignored.
            if (PushToTalkEnabled)
            {
                return;
            }
            if (voiceSettings && voiceSettings.CanMutePlayer(playerSlot))
            {
                // Toggles the mute state: a muted slot becomes unmuted and an unmuted slot becomes
                // muted.
                bool mute = !voiceSettings.IsPlayerMuted(playerSlot);
                voiceSettings.MutePlayer(playerSlot, mute);
            }
        }

        protected int LocalPlayerSlot => PlayerHub.MyPlayerSlot;
        public bool IsLocalPlayer => PlayerHub.MyPlayerSlot == playerSlot;
        public int PlayerSlot => playerSlot;
        public int PlayerPieceIndex => playerPieceIndex;

        private void Log(string text)
        {
        }
    }
}
