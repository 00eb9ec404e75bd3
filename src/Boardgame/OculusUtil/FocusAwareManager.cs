/*
 * Pauses time and audio and hides the local player's avatar on every client when input focus is
 * lost. It is active only on Quest, Rift or SteamVR outside brain tests, or when the
 * DebugOculusFocusAware config flag is set. Update compares focus against the hidden and paused
 * state. It never pauses while the game state machine forbids a zero timescale, and it
 * force-unpauses if that becomes forbidden while paused. OnApplicationPause can pause directly on
 * Quest or Rift. PollHasInputFocus returns true, so the pause that Update drives is always an
 * unpause.
 */
using System;
using DarkTonic.MasterAudio;
using Onboarding;
using PlayFab;
using PlayFab.ClientModels;
using Prototyping;
using UnityEngine;
using Logger = Prototyping.RG;

namespace Boardgame.OculusUtil
{
    public class FocusAwareManager : StartupBehaviour
    {
        bool focus = true;
        bool isPaused;
        bool isDebugPaused = false;
        bool editorHasHadFocus;

        bool IsDebugEnabled => AlmeTo.Config.Bool("DebugOculusFocusAware");

        bool handsHidden;

        /// <summary>
        /// This throttles Update's pause changes. When it reaches zero or below, the change is
        /// applied and the countdown is set to 1. PauseAndMuteGame then sets it back to 0 once the
        /// request is honored.
        /// </summary>
        float retryCountdown;

        public bool IsFocusAwareEnabled()
        {
            if (IsDebugEnabled) return true;

            MotherbrainPlatform platform = MotherbrainGlobalVars.SelectedPlatform;
            // Besides Quest and Rift, SteamVR also qualifies here.
            bool isQuestOrRift = platform == MotherbrainPlatform.Quest ||
                                 platform == MotherbrainPlatform.Rift ||
                                 platform == MotherbrainPlatform.SteamVR;
            bool notAI = !MotherbrainGlobalVars.isRunningBrainTests;
            return isQuestOrRift && notAI;
        }

        public override void InternalSetup()
        {
        }

        public override void Init()
        {
            if (!IsFocusAwareEnabled())
            {
                // Disabling stops Update, so on other platforms neither focus polling nor the
                // debug key runs.
                enabled = false;
            }
        }

        void OnEnable()
        {
        }

        void OnDisable()
        {
        }

        void Update()
        {
            bool hasKeyboardFocus = PollHasInputFocus();

            bool shouldHide = !hasKeyboardFocus;
            if (shouldHide != handsHidden)
            {
                ShowHideHands(hasKeyboardFocus);
            }

            // If the state machine forbids a zero timescale while the game is paused, the game
            // unpauses at once. The throttle and debug check are skipped for that frame.
            if (isPaused && !gameContext.gameStateMachine.AllowedToSetTimescaleToZero)
            {
                // Force unpause if game cannot be paused anymore
                PauseAndMuteGame(false);
                return;
            }
            else if (isPaused != shouldHide)
            {
                bool allowedToSetTimescaleToZero = gameContext.gameStateMachine.AllowedToSetTimescaleToZero;
                // A pause is never requested in a state that forbids a zero timescale; the
                // mismatch is simply retried on later frames.
                if (shouldHide && !allowedToSetTimescaleToZero)
                {
                    return;
                }

                if ((retryCountdown -= Time.deltaTime) <= 0f)
                {
                    retryCountdown = 1f;
                    PauseAndMuteGame(shouldHide);
                }
            }

            if (!IsDebugEnabled)
            {
                return;
            }

            DebugCheck();
        }

        /// <summary>
        /// This only pauses. Resuming is left to Update, which sees isPaused differ from the focus
        /// state and unpauses.
        /// </summary>
        public void OnApplicationPause(bool pause)
        {
            if (MotherbrainGlobalVars.IsRunningOnQuestOrRift)
            {
                bool allowedToSetTimescaleToZero = gameContext.gameStateMachine.AllowedToSetTimescaleToZero;
                if (pause && allowedToSetTimescaleToZero)
                {
                    PauseAndMuteGame(pause);
                }
            }
        }

        void PauseAndMuteGame(bool pauseGame)
        {
            if (pauseGame)
            {
                isPaused = true;
                Time.timeScale = 0;

                // Audio exceptions are swallowed so the timescale change still takes effect when
                // MasterAudio cannot pause.
                try
                {
                    MasterAudio.PauseEverything();
                }
                catch (Exception)
                {
                }
            }
            else
            {
                isPaused = false;
                Time.timeScale = 1;

                try
                {
                    MasterAudio.UnpauseEverything();
                }
                catch (Exception)
                {
                }
            }
            // Reset timer when pause request was honored
            if (isPaused == pauseGame)
            {
                retryCountdown = 0f;
            }
        }


        private void ShowHideHands(bool show)
        {
            // Nothing happens when the hands are already in the requested state.
            if (show == !handsHidden)
            {
                return;
            }
            handsHidden = !show;
            Photon.Pun.PhotonView photonView = gameContext.photonView;
            var mySlot = PlayerHub.MyPlayerSlot;
            // When connected with a valid slot, the RPC goes to all clients, including this one,
            // so everyone suspends this avatar. Offline, or with slot -1, it applies only locally.
            if (gameContext.networkController.Connected && mySlot != -1)
            {
                photonView.RPC(nameof(HandleFocusAwareChangedRPC), Photon.Pun.RpcTarget.All, mySlot, show);
            }
            else
            {
                HandleFocusAwareChangedRPC(mySlot, show);
            }
        }

        [Photon.Pun.PunRPC]
        void HandleFocusAwareChangedRPC(int playerSlot, bool isActiveInGame)
        {
            // If not in view, do not show hands, or possibly other things.
            var shouldHide = !isActiveInGame;

            // The slot comes from the sender, so each client suspends the avatar of the player
            // whose focus changed.
            gameContext.avatarController.TempSuspendAvatar(playerSlot, shouldHide);
        }

        public bool PollHasInputFocus()
        {
            return true;
        }

        /// <summary>
        /// The P key toggles a pause that ignores focus. It is reached only when the debug config
        /// flag is set.
        /// </summary>
        void DebugCheck()
        {
            if (Input.GetKeyUp(KeyCode.P))
            {
                isDebugPaused = !isDebugPaused;
                PauseAndMuteGame(isDebugPaused);
            }
        }
    }
}
