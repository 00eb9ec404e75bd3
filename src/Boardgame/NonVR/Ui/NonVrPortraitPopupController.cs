/*
 * Fills and drives the portrait popup. It copies a frame's player, name, color and permissions
 * into NonVrPortraitPopup, and routes the mute, unmute and kick clicks to voiceSettings and the
 * kick controller. playerSlot records whose popup is shown. It is set to -1 after a kick request,
 * which disables mute and kick until the popup is filled again. In controller mode, selectedItem
 * tracks the focused button: 0 for mute/unmute, 1 for kick, and -1 for none. Coroutines delay the
 * button selection by one or two frames after the popup or its buttons change. Initialize must run
 * before any method that reads gameContext.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Boardgame.NonVR.Ui
{
    /// <summary>
    /// Controller for portrait popup.
    /// </summary>
    public class NonVrPortraitPopupController : MonoBehaviour
    {
        [SerializeField] private NonVrPortraitPopup portraitPopup;

        private GameContext gameContext;

        private int playerSlot;
        private int displayedPlayerPieceId;

        private bool inControllerMode;
        private int selectedItem;
        private const int selectedItemCount = 2;

        /// <summary>
        /// Only a stored state of exactly 1 counts as enabled here.
        /// </summary>
        private bool PushToTalkIsEnabled => gameContext.nonVr.userSettings.GetState(NonVrSettingType.PushToTalk) == 1;

        public Action onPopupClosed;

        private void Awake()
        {
            portraitPopup.SetMuteButtonClickCallback(OnMuteButtonClick);
            portraitPopup.SetUnmuteButtonClickCallback(OnUnmuteButtonClick);
            portraitPopup.SetKickButtonClickCallback(OnKickButtonClick);
        }

        /// <summary>
        /// Unsubscribes from the mute event so that voiceSettings does not call into a destroyed
        /// controller.
        /// </summary>
        private void OnDestroy()
        {
            if (gameContext != null && gameContext.voiceSettings)
            {
                gameContext.voiceSettings.MuteStateChanged -= OnMuteStateChanged;
            }
        }

        public void Initialize(GameContext gameContext)
        {
            if (!MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                throw new Exception($"Unsupported platform - {MotherbrainGlobalVars.SelectedPlatform}");
            }

            this.gameContext = gameContext;
            gameContext.voiceSettings.MuteStateChanged += OnMuteStateChanged;
        }

        public bool IsPopupVisible => portraitPopup.IsVisible;

        /// <summary>
        /// onPopupClosed fires only when hiding with reportStateChange left true. Showing the popup
        /// in controller mode with push-to-talk on selects the mute button one frame later.
        /// </summary>
        public void SetPopupVisibility(bool state, bool reportStateChange = true)
        {
            portraitPopup.IsVisible = state;

            if (reportStateChange && !state)
                onPopupClosed?.Invoke();

            if (state && inControllerMode && PushToTalkIsEnabled)
            {
                StartCoroutine(SelectMuteButtonOnNextFrame());
            }
        }

        IEnumerator SelectMuteButtonOnNextFrame()
        {
            yield return null;
            portraitPopup.TrySelectMuteButton();
        }



        public bool PopupContainsScreenPoint(Vector3 screenPoint, Camera camera)
        {
            return portraitPopup.ContainsScreenPoint(screenPoint, camera);
        }

        /// <summary>
        /// The microphone state is refreshed even when the rest is skipped. The rest is skipped
        /// only if the same piece and slot are shown and no refresh is forced. Pieces still in the
        /// turn queue take their setting and slot from the piece. Otherwise the frame's slot and
        /// piece index build a placeholder setting.
        /// </summary>
        public void SetPopupFromPlayerFrame(NonVrPlayerFrameSimple playerFrame, bool forceInitialize=false)
        {
            var pieceId = playerFrame.PieceId;
            portraitPopup.UpdateMicrophoneState(playerFrame.IsLocalPlayer, playerFrame.PushToTalkEnabled);

            if (displayedPlayerPieceId == pieceId && playerSlot == playerFrame.PlayerSlot && !forceInitialize)
                return;

            PortraitSetting setting = null;

            if (gameContext.pieceAndTurnController.TryGetPiece(pieceId, out var piece, PieceAndTurnController.SearchPiece.TurnQueue))
            {
                setting = PortraitSetting.GetForPiece(piece, gameContext.pieceAndTurnController, gameContext.commonRegistry.cosmeticsArtConfigRegistry);
                gameContext.pieceAndTurnController.TryGetPlayerSlotFromPieceId(pieceId, out playerSlot);
            }
            else
            {
                playerSlot = playerFrame.PlayerSlot;
                var playerName = PlayerHub.GetFilteredPlayerNickName(PlayerHub.GetPlayerFromSlot(playerSlot));
                setting = PortraitSetting.GetForPlayer(playerSlot, playerFrame.PlayerPieceIndex, playerName, DataKeys.BoardPieceId.None, gameContext.commonRegistry.cosmeticsArtConfigRegistry);
            }

            bool isMuted = gameContext.voiceSettings.IsPlayerMuted(playerSlot);

            var position = playerFrame.transform.position;
			// For gamepad users, group frames place the popup at their own left anchor instead of
			// at the frame position.
			if (NonVrInput.IsGamepad && playerFrame is NonVrGroupFrame groupFrame)
			{
				position = groupFrame.popupLeftPlacement.position;
			}

            SetPopupPosition(position);
            portraitPopup.SetPlayerName(setting.name, setting.color);
            // Mute needs both voice permission and push-to-talk being off for that frame.
            portraitPopup.CanUseMuteButton = gameContext.voiceSettings.CanMutePlayer(playerSlot) && !playerFrame.PushToTalkEnabled;
            portraitPopup.CanUseKickButton = gameContext.nonVr.kickPlayerController.CanKickPlayer(playerSlot);
            portraitPopup.IsMuted = isMuted;

            displayedPlayerPieceId = pieceId;
        }


        public void SetPopupPosition(Vector3 newPosition)
        {
            portraitPopup.SetPosition(newPosition);
        }

        private void OnMuteButtonClick()
        {
            SetIsMuted(true);
        }

        private void OnUnmuteButtonClick()
        {
            SetIsMuted(false);
        }

        private void OnKickButtonClick()
        {
            if (playerSlot != -1)
            {
                gameContext.nonVr.kickPlayerController.ShowKickDialog(playerSlot);
                playerSlot = -1;
                SetPopupVisibility(false);
            }
        }

        /// <summary>
        /// Checks kick permission again before acting, because ConfirmSelected can reach this point
        /// even when the kick button is not interactable.
        /// </summary>
        private void TryKickPlayer()
        {
            if (gameContext.nonVr.kickPlayerController.CanKickPlayer(playerSlot))
            {
                OnKickButtonClick();
            }
        }

        /// <summary>
        /// The event can concern any player, so only a change for the slot shown here updates the
        /// buttons. The bool check on portraitPopup skips a popup object that Unity has destroyed.
        /// </summary>
        private void OnMuteStateChanged(int playerSlot, bool isMuted)
        {
            if (portraitPopup && this.playerSlot == playerSlot)
            {
                portraitPopup.IsMuted = isMuted;
            }
        }

        private void SetIsMuted(bool isMuted)
        {
            if (playerSlot != -1)
            {
                gameContext.voiceSettings.MutePlayer(playerSlot, isMuted);

                if (inControllerMode && IsPopupVisible)
                {
                    StartCoroutine(ReselectMuteButtonOnNextFrame());
                }
            }
        }

        /// <summary>
        /// Waits two frames so that mute and unmute have had time to swap, then focuses whichever
        /// button is showing by then.
        /// </summary>
        IEnumerator ReselectMuteButtonOnNextFrame()
        {
            yield return null;
            yield return null;
            portraitPopup.TrySelectMuteButton();
        }

        private void TryToggleMute()
        {
            if (playerSlot != -1)
            {
                SetIsMuted(!gameContext.voiceSettings.IsPlayerMuted(playerSlot));
            }
        }

        /// <summary>
        /// Entering controller mode focuses the mute button when it is usable. Otherwise, or when
        /// leaving the mode, the selection and the select prompt are cleared.
        /// </summary>
        public bool TrySetControllerMode(bool state)
        {
            inControllerMode = state;

            if (state && portraitPopup.TrySelectMuteButton())
            {
                selectedItem = 0;
                portraitPopup.SetWhetherSelectPromptActive(CanUseSelectedItem());
                return true;
            }

            selectedItem = -1;
            NonVrUiUtils.ClearCurrentSelectedObjectIfViewActive(this);
            portraitPopup.SetWhetherSelectPromptActive(false);
            
            return false;
        }

        public void ChangeSelectionByDelta(int delta)
        {
            // The index wraps over the two items. For example, 0 with delta -1 gives (0 - 1 + 2) %
            // 2 = 1, and -1 with delta +1 gives 0. An unusable kick button forces item 0, and an
            // unusable mute button then falls back to -1.
            selectedItem = (selectedItem + delta + selectedItemCount) % selectedItemCount;

            if (!portraitPopup.CanUseKickButton)
            {
                selectedItem = 0;
            }

            switch (selectedItem)
            {
                case 0:
                {
                    if(!portraitPopup.CanUseMuteButton || !portraitPopup.TrySelectMuteButton())
                        selectedItem = -1;
                    break;
                }
                case 1:
                {
                    portraitPopup.SelectKickButton();
                    break;
                }
            }

            portraitPopup.SetWhetherSelectPromptActive(CanUseSelectedItem());
        }

        public bool CanUseSelectedItem()
        {
            switch (selectedItem)
            {
                case 0:
                    return portraitPopup.CanUseMuteButton;
                case 1:
                    return portraitPopup.CanUseKickButton;
                default:
                    return false;
            }
        }

        public void ConfirmSelected()
        {
            if (gameContext.nonVr.kickPlayerController.IsOpen)
                return; // This is a workaround for an issue where a selected player popup is still around after the kick popup is displayed, and the user presses [A] to select the Kick button.

            // An item of -1 matches no case, so nothing happens.
            switch (selectedItem)
            {
                case 0:
                {
                    TryToggleMute();
                    break;
                }

                case 1:
                {
                    TryKickPlayer();
                    break;
                }
            }
        }
    }
}
