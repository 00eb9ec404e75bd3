/*
 * Drives the desktop onboarding tutorial UI. ShowText sends each message either to a persistent
 * current-goal panel or to a transient textbox view, and CloseTextBox hides them and runs the
 * stored close callback. The constructor hooks pointer click, submit, selection-style and
 * gamepad-connection events from the NonVrInput singleton. Input can then close the textbox or
 * press the goal button, but only while onboarding is running and the game is not paused. Tick
 * counts down an auto-close timer. isShowingView changes only inside InternalShowGUI, which also
 * pauses card interaction while the textbox is up.
 */
using System;

using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.NonVR;
using Boardgame.NonVR.Ui;

using Fidelity.Singleton;

using UnityEngine;

namespace Boardgame.Onboarding
{
    public class DesktopTutorialGUIController : global::Onboarding.ITutorialGUIController
    {
        private GameContext gameContext;

        private global::Onboarding.IDesktopTutorialView view;

        private DesktopTutorialCurrentGoalDisplay currentGoalView;

        private global::Onboarding.DesktopTutorialHighlightTile tileHighlight;

        private global::Onboarding.DesktopTutorialView.PortraitType currentPortraitType;

        private Action onTextboxCloseCallback;

        private bool isShowingView;

        private bool isShowingGamepadDisconnectPopup;

        private bool hasPersistentGoal;

        private float autoDisposeAfterTime;

        /// <summary>
        /// True unless the global canvas is in the Pause state; the input handlers check it so
        /// paused menus keep their input.
        /// </summary>
        private bool IsNotPaused => !(GlobalCanvasSystem.CurrentState == NonVrCanvasState.Pause);

        public void Tick()
        {
            // The countdown freezes only while the textbox itself is visible during pause; when
            // only a persistent goal is shown, its timer keeps running through a pause.
            if (isShowingView && GlobalCanvasSystem.CurrentState == NonVrCanvasState.Pause)
            {
                return;
            }

            // A value of zero or less means no auto-close. CloseTextBox resets the timer to 0, so
            // the countdown triggers it once.
            if (autoDisposeAfterTime > 0)
            {
                autoDisposeAfterTime -= Time.deltaTime;
                if (autoDisposeAfterTime <= 0)
                {
                    CloseTextBox();
                }
            }
        }

        public DesktopTutorialGUIController(global::Onboarding.IDesktopTutorialView view, DesktopTutorialCurrentGoalDisplay currentGoalDisplay, global::Onboarding.DesktopTutorialHighlightTile tileHighlight, GameContext gameContext)
        {
            this.view = view;
            currentGoalView = currentGoalDisplay;
            this.tileHighlight = tileHighlight;
            this.gameContext = gameContext;
            // Until a persistent-goal ShowText replaces it, the goal panel's button simply closes
            // the textbox.
            currentGoalView.SetButtonCallback(CloseTextBox);
            SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.Pointer.interact.performed += TryHandleClickInput;
            SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.GameplayCommon.commonSubmit.performed += TryHandleSubmitInput;
            SingleInstanceBehavior<NonVrInput>.Instance.NavigationStyleResetsSelection += ResetSelection;
            SingleInstanceBehavior<NonVrInput>.Instance.NavigationStyleClearsSelection += ClearSelection;
            // The disconnect popup sets isShowingGamepadDisconnectPopup, which TryCloseTextBox
            // checks so clicks and submits cannot close the textbox behind the popup.
            SingleInstanceBehavior<NonVrInput>.Instance.NoGamepadConnected += delegate
            {
                ShowGamepadDisconnectPopup(show: true);
            };
            SingleInstanceBehavior<NonVrInput>.Instance.GamepadReconnected += delegate
            {
                ShowGamepadDisconnectPopup(show: false);
            };
            view.AssignExitButtonCallback(ShowLoadingScreenAndLeaveCurrentGame);
        }

        private void TryHandleClickInput()
        {
            // A click only counts as a close request when pointer y, as a fraction of
            // Screen.height, is at most 0.2. For example, 150 / 1080 ≈ 0.14 closes, while 540 /
            // 1080 = 0.5 does nothing.
            float pointerY = PointerController.Position.y;
            float height = Screen.height;
            float closeAreaFraction = 0.2f;
            float pointerHeightFraction = pointerY / height;
            if (pointerHeightFraction <= closeAreaFraction)
            {
                TryCloseTextBox();
            }
        }

        private void TryHandleSubmitInput()
        {
            if (GameHub.IsOnboarding && IsNotPaused)
            {
                // While a persistent goal is active, submit does not close the textbox; it presses
                // the goal button instead, if the panel is showing.
                if (isShowingView && !hasPersistentGoal)
                {
                    TryCloseTextBox();
                }
                else if (currentGoalView.IsShowing)
                {
                    currentGoalView.TryPressButton();
                }
            }
        }

        /// <summary>
        /// Called when the navigation style changes; the goal button is reselected only while its
        /// panel is visible.
        /// </summary>
        private void ResetSelection()
        {
            if (GameHub.IsOnboarding && IsNotPaused && currentGoalView.IsShowing)
            {
                currentGoalView.SetButtonSelectionState(isSelected: true);
            }
        }

        private void ClearSelection()
        {
            if (GameHub.IsOnboarding && IsNotPaused && currentGoalView.IsShowing)
            {
                currentGoalView.SetButtonSelectionState(isSelected: false);
            }
        }

        private void ShowGamepadDisconnectPopup(bool show)
        {
            if (GameHub.IsOnboarding)
            {
                isShowingGamepadDisconnectPopup = show;
                this.view.SetGamepadDisconnectPopupVisible(show);
            }
        }

        /// <summary>
        /// Ignores allow and always returns false, so this controller never reports skip info as
        /// showable.
        /// </summary>
        public bool CanShowSkipInfo(bool allow)
        {
            return false;
        }

        public void ResetSkipAnimation()
        {
            this.view.ResetSkipAnimation();
        }

        public void SetGmExpression(global::Onboarding.GmExpression expression)
        {
            // The cast maps by numeric value, so each GmExpression becomes the PortraitType with
            // the same underlying number. It is only applied on the next non-persistent ShowText
            // that has text.
            currentPortraitType = (global::Onboarding.DesktopTutorialView.PortraitType)expression;
        }

        /// <summary>
        /// Does nothing off the non-VR platform. Every call overwrites the timer and the close
        /// callback, so a callback from an earlier message that never closed is dropped without
        /// running.
        /// </summary>
        public void ShowText(string text, float timeUntilAutoClose, bool showButton, float timeUntilButtonIsShown, Sprite img, global::Onboarding.TutorialAction action, bool isPersistentGoal, Action onCloseCallback = null)
        {
            if (!MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                return;
            }

            hasPersistentGoal = isPersistentGoal;
            autoDisposeAfterTime = timeUntilAutoClose;
            onTextboxCloseCallback = onCloseCallback;
            if (isPersistentGoal)
            {
                currentGoalView.ShowGUI(show: true);
                currentGoalView.SetGlyphsFromAction(action);
                currentGoalView.SetText(text);
                currentGoalView.ShowButton(showButton);
                // Preselects the button when the current navigation style needs an initialized
                // selection, so submit can press it right away.
                if (showButton && SingleInstanceBehavior<NonVrInput>.Instance.CurrentNavigationStyleRequiresInitializedSelection())
                {
                    currentGoalView.SetButtonSelectionState(isSelected: true);
                }

                // If the gamepad prompts can show the action's mapping for the current controller
                // type, the fallback image is cleared and hidden. Otherwise the prompts are
                // cleared and img is shown when it is not null.
                if (currentGoalView.gamepadControlPrompts.TryDisplayActionMappingForGamepadType(SingleInstanceBehavior<NonVrInput>.Instance.GetCurrentControllerType(), action))
                {
                    currentGoalView.SetImage(null);
                    currentGoalView.ShowImage(show: false);
                }
                else
                {
                    currentGoalView.gamepadControlPrompts.ClearDisplayedAction();
                    currentGoalView.SetImage(img);
                    currentGoalView.ShowImage(img != null);
                }

                // From here, the goal button invokes the caller's callback directly rather than
                // going through CloseTextBox.
                currentGoalView.SetButtonCallback(onTextboxCloseCallback);
                autoDisposeAfterTime = timeUntilAutoClose;
                // A persistent goal replaces the textbox, so the textbox is hidden and card
                // interaction is unpaused.
                InternalShowGUI(show: false);
                gameContext.nonVr.nonVrGameHud.SetWhetherTutorialPopupShown(isShown: true);
            }
            else
            {
                currentGoalView.ShowGUI(show: false);
                gameContext.nonVr.nonVrGameHud.SetWhetherTutorialPopupShown(isShown: false);
                bool isTextEmpty = string.IsNullOrEmpty(text);
                // Null or empty text hides the textbox; InternalShowGUI(false) then wipes its
                // text, image and button before the setters below run.
                InternalShowGUI(!isTextEmpty);
                this.view.SetGlyphsFromAction(action);
                this.view.SetText(text);
                this.view.SetImage(img);
                this.view.SetShowTextButton(showButton ? global::Onboarding.DesktopTutorialView.TextButtonType.Done : global::Onboarding.DesktopTutorialView.TextButtonType.None);
                if (!string.IsNullOrEmpty(text))
                {
                    this.view.SetCharacterPortrait(currentPortraitType);
                }
            }
        }

        public void TempSuspendTextbox(bool suspend)
        {
        }

        /// <summary>
        /// These checks apply only to user input; Tick and the goal button call CloseTextBox
        /// directly and bypass them.
        /// </summary>
        private void TryCloseTextBox()
        {
            if (GameHub.IsOnboarding && IsNotPaused && isShowingView && !isShowingGamepadDisconnectPopup)
            {
                CloseTextBox();
            }
        }

        /// <summary>
        /// Closing a plain textbox also hides the goal panel, but a persistent goal stays visible.
        /// The callback is cleared before invoking, so it runs at most once per ShowText.
        /// </summary>
        public void CloseTextBox()
        {
            InternalShowGUI(show: false);
            if (!hasPersistentGoal)
            {
                currentGoalView.ShowGUI(show: false);
            }

            // Clearing the field before invoking lets the callback call ShowText and register a
            // new callback without it being wiped afterwards.
            Action callback = onTextboxCloseCallback;
            onTextboxCloseCallback = null;
            // Stops Tick from counting down and closing again.
            autoDisposeAfterTime = 0f;
            callback?.Invoke();
        }

        public void MoveInFrontOfAvatar(float dist, float yOffset)
        {
            // dist and yOffset have no effect on desktop; this only makes the textbox visible.
            InternalShowGUI(show: true);
        }

        public void MoveTo(IntPoint2D tile, float height, bool showPointer)
        {
            // If a piece stands on the tile, the offset is its character height marker's y minus
            // the tile's y. For example, 1.8 - 0.3 = 1.5 is passed to the highlight along with the
            // tile position.
            Vector3 localPosForTile = gameContext.boardModel.GetLocalPosForTile(tile);
            float pieceHeightOffset = 0f;
            Piece piece = gameContext.pieceAndTurnController.FindPieceWithPosition(tile, PieceAndTurnController.SearchPiece.All);
            if (piece != null)
            {
                pieceHeightOffset = piece.GetPieceInternalAssets().characterHeightMarker.position.y - localPosForTile.y;
            }

            tileHighlight.HighlightTileShow(localPosForTile, showPointer, pieceHeightOffset);
        }

        public void MoveInPlayersFace(float dist = 20f, float yOffset = -7f)
        {
            // On desktop this only hides the tile highlight; the parameters are ignored.
            tileHighlight.HighlightTileHide();
        }

        /// <summary>
        /// True when either the textbox or the persistent goal panel is visible.
        /// </summary>
        public bool IsShowingText => isShowingView || currentGoalView.IsShowing;

        public Transform GetAudioTransform()
        {
            return view.GetTransformForAudio();
        }

        public void SetIsPaused(bool isPaused)
        {
        }

        private void InternalShowGUI(bool show)
        {
            // Acts only on a real change of state, so repeated calls with the same value skip the
            // view updates and the card-pause toggle.
            if (show != isShowingView)
            {
                isShowingView = show;
                if (!show)
                {
                    // Hiding first empties the text, image and button so stale content is not
                    // shown on the next open.
                    view.SetText("");
                    this.view.SetImage(null);
                    this.view.SetShowTextButton(global::Onboarding.DesktopTutorialView.TextButtonType.None);
                }

                view.ShowGUI(show);
                PauseCardReactToMousePointer(show);
            }
        }

        private void PauseCardReactToMousePointer(bool pause)
        {
            // Card pointer interaction stays paused exactly while the textbox is visible.
            gameContext.nonVr.settings.PauseCardInteractionFromOnboarding = pause;
        }

        public void DestroyOnboarding()
        {
            // Clears the popup and releases the card-interaction pause so cards respond normally
            // after onboarding.
            view.SetGamepadDisconnectPopupVisible(false);
            PauseCardReactToMousePointer(pause: false);
        }

        private void ShowLoadingScreenAndLeaveCurrentGame()
        {
            // The handler is attached before the loading state is requested. LeaveCurrentGame
            // removes itself, so the room is left once, after the loading screen finishes showing.
            GlobalCanvasSystem.GetCanvasData(NonVrCanvasId.Loading).showAnimationComplete += LeaveCurrentGame;
            GlobalCanvasSystem.SetLoadingState(false, false);
        }

        private void LeaveCurrentGame()
        {
            GlobalCanvasSystem.GetCanvasData(NonVrCanvasId.Loading).showAnimationComplete -= LeaveCurrentGame;
            gameContext.gameStateMachine.LeaveRoom();
        }
    }
}
