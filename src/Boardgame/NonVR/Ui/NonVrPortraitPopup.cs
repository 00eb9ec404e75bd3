/*
 * Shows the popup for one player portrait: the player's name in the player's color, a mute/unmute
 * button pair and a kick button. Button actions are injected as callbacks by the popup controller,
 * which also decides which buttons are usable. The popup hides and shows popupElements, while the
 * cached graphics, inactive ones included, serve hit tests for mouse hovering. Gamepad navigation
 * is supported through explicit selection of the mute or kick button.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Boardgame.NonVR.Ui
{
    /// <summary>
    /// Hover-popup menu for a player portrait.
    /// </summary>
    public class NonVrPortraitPopup : MonoBehaviour
    {
        [SerializeField] private GameObject popupElements;
        [SerializeField] private TMP_Text playerNameText;
        [SerializeField] private NonVrButton muteButton;
        [SerializeField] private NonVrButton unmuteButton;
        [SerializeField] private NonVrButton kickButton;
        [SerializeField] private UIImageSpriteSwapper muteMicIconSwapper;
        [SerializeField] private UIImageSpriteSwapper unmuteMicIconSwapper;
        [SerializeField] private UIElementSwitcher selectControlPromptSwitcher;

        private Graphic[] graphics;

        private void Awake() {
            // Passing true includes inactive children, so the hit test still covers graphics that
            // are hidden when Awake runs. The popup then starts hidden.
            graphics = GetComponentsInChildren<Graphic>(true);
            IsVisible = false;
        }

        public bool IsVisible
        {
            get { return popupElements.activeSelf; }
            set { popupElements.SetActive(value); }
        }

        public bool ContainsScreenPoint(Vector3 screenPoint, Camera camera)
        {
            return GraphicUtils.ContainsScreenPoint(graphics, screenPoint, camera);
        }

        public void SetMuteButtonClickCallback(Action onMuteButtonClick)
        {
            muteButton.clickCallback = onMuteButtonClick;
        }

        public void SetUnmuteButtonClickCallback(Action onUnmuteButtonClick)
        {
            unmuteButton.clickCallback = onUnmuteButtonClick;
        }

        public void SetKickButtonClickCallback(Action onKickButtonClick)
        {
            kickButton.clickCallback = onKickButtonClick;
        }

        public void SetPosition(Vector3 position)
        {
            transform.position = position;
        }

        public void SetPlayerName(string playerName, Color playerColor)
        {
            playerNameText.text = playerName;
            playerNameText.color = playerColor;
        }

        /// <summary>
        /// The muted state is read from which button is showing. The setter keeps exactly one of
        /// the mute and unmute buttons active.
        /// </summary>
        public bool IsMuted
        {
            get { return unmuteButton.IsActive(); }
            set
            {
                muteButton.gameObject.SetActive(!value);
                unmuteButton.gameObject.SetActive(value);
            }
        }

        public bool CanUseMuteButton
        {
            // The setter always sets both buttons alike. The getter still reports true only when
            // both are interactable.
            get { return muteButton.interactable && unmuteButton.interactable; }
            set { muteButton.interactable = unmuteButton.interactable = value; }
        }

        public bool CanUseKickButton
        {
            get { return kickButton.interactable; }
            set { kickButton.interactable = value; }
        }

        /// <summary>
        /// Mic buttons are disabled under push-to-talk and in Skirmish. Both icon swappers still
        /// switch between the local and the remote look.
        /// </summary>
        public void UpdateMicrophoneState(bool isLocal, bool pushToTalkEnabled)
        {
            bool allowMicButtons = !pushToTalkEnabled && !GameHub.GameModeSkirmish;
            muteMicIconSwapper.Swap(isLocal);
            unmuteMicIconSwapper.Swap(isLocal);
            muteButton.interactable = allowMicButtons;
            unmuteButton.interactable = allowMicButtons;
        }

        /// <summary>
        /// Selects whichever of the mute and unmute buttons is currently shown. It returns false,
        /// selecting nothing, when the pair is not interactable.
        /// </summary>
        public bool TrySelectMuteButton()
        {
            if (!CanUseMuteButton)
                return false;

            NonVrButton interactableButton = muteButton.IsActive() ? muteButton : unmuteButton;
            NonVrUiUtils.SetCurrentSelectedObject(interactableButton.gameObject);
            return true;
        }

        public void SelectKickButton()
        {
            NonVrUiUtils.SetCurrentSelectedObject(kickButton.gameObject);
        }

        public void SetWhetherSelectPromptActive(bool isActive)
        {
            // Activate1 is the state with the prompt shown, and Activate2 the state with it
            // hidden.
            if (isActive)
            {
                selectControlPromptSwitcher.Activate1();
            }
            else
            {
                selectControlPromptSwitcher.Activate2();
            }
        }
    }
}
