/*
 * Runs the non-VR save screen as a small state machine over SaveViewState values, and animates
 * every state change with LeanTween. Awake wires the button callbacks, builds a table of allowed
 * (from, to) transitions, and records the inspector-set poses, scales and alphas that the tweens
 * later return to. ResetToHiddenViewState snaps everything back to the hidden layout. Mouse clicks
 * and the gamepad navigate, confirm and cancel calls all go through TransitionToViewState, which
 * plays the matching animation and refreshes the gamepad selection when it ends. A save starts 1.5
 * seconds after the Saving animation completes, then moves to SaveSuccess or SaveError depending
 * on whether SaveToSlot throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boardgame.NonVR.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.NonVR.Save
{
    public class NonVrSaveViewController : MonoBehaviour
    {
        /// <summary>
        /// Supplies every tween duration, ease type and the per-item stagger (startTimeDifference)
        /// used by the transition methods.
        /// </summary>
        [SerializeField]
        private NonVrSaveViewSettings saveViewSettings;

        [SerializeField]
        private Image screenCoverImage;

        [SerializeField]
        private NonVrButton savePageCloseButton;

        [SerializeField]
        private GameObject savePage;

        [SerializeField]
        private TMP_Text slotSelectionText;

        /// <summary>
        /// Each entry is paired by index with saveSlotOffscreenLocations and with the recorded
        /// selection poses, so the arrays must line up one to one.
        /// </summary>
        [SerializeField]
        private NonVrSaveSlotView[] saveSlotViews;

        [SerializeField]
        private TMP_Text overwriteConfirmationText;

        [SerializeField]
        private NonVrButton overwriteConfirmationOverwriteButton;

        [SerializeField]
        private NonVrButton overwriteConfirmationCancelButton;

        [SerializeField]
        private TMP_Text savingText;

        [SerializeField]
        private GameObject savingBusyIndicator;

        [SerializeField]
        private GameObject savingSaveSlotCover;

        [SerializeField]
        private Image savingSaveSlotCoverImage;

        [SerializeField]
        private TMP_Text saveSuccessText;

        [SerializeField]
        private NonVrButton saveSuccessOkButton;

        /// <summary>
        /// Shown together with saveErrorImage at the same recorded alpha when a save fails.
        /// </summary>
        [SerializeField]
        private Image saveErrorQuestionMarkImage;

        [SerializeField]
        private Image saveErrorImage;

        [SerializeField]
        private TMP_Text saveErrorText;

        [SerializeField]
        private NonVrButton saveErrorRetryButton;

        [SerializeField]
        private NonVrButton saveErrorCancelButton;

        /// <summary>
        /// The scene positions of these transforms are read only once, in Awake, and are used as
        /// tween end points.
        /// </summary>
        [Header("Tween Targets")]
        [SerializeField]
        private Transform savePageOffscreenLocation;

        /// <summary>
        /// Indexed by slot position: slot i leaves toward entry i, and entry 0 also seeds the exit
        /// pose used after a successful save.
        /// </summary>
        [SerializeField]
        private Transform[] saveSlotOffscreenLocations;

        [SerializeField]
        private Transform topCenteredSaveSlotLocation;

        [SerializeField]
        private Transform middleCenteredSaveSlotLocation;

        private SaveGameManagerHolder saveGameManagerHolder;

        private GameStateMachine gameStateMachine;

        private PieceAndTurnController pieceAndTurnController;

        /// <summary>
        /// Maps each allowed (current state, target state) pair to its animation; each animation
        /// takes a callback to run once its final tween finishes.
        /// </summary>
        private Dictionary<(SaveViewState from, SaveViewState to), Action<Action>> viewStateTransitions;

        private Pose savePageOffscreenPose;

        private Pose savePageCenteredPose;

        /// <summary>
        /// Local pose and scale each slot view moves to when it is hidden, in the same order as
        /// saveSlotViews.
        /// </summary>
        private ScaledPose[] saveSlotOffscreenPoses;

        /// <summary>
        /// Local pose and scale each slot view had in the inspector; this is the layout used while
        /// choosing a slot.
        /// </summary>
        private ScaledPose[] saveSlotSelectionPoses;

        private ScaledPose topCenteredSaveSlotPose;

        private ScaledPose middleCenteredSaveSlotPose;

        /// <summary>
        /// Built in Awake from offscreen entry 0 with its x replaced by the middle-centered x, so a
        /// saved slot leaves from the centre without drifting sideways.
        /// </summary>
        private ScaledPose offscreenCenteredSaveSlotPose;

        /// <summary>
        /// Inspector scales of buttons and the busy indicator; reveal tweens grow these objects
        /// from zero back to these values.
        /// </summary>
        private Vector3 savePageCloseButtonScale;

        private Vector3 overwriteConfirmationOverwriteButtonScale;

        private Vector3 overwriteConfirmationCancelButtonScale;

        private Vector3 saveSuccessOkButtonScale;

        private Vector3 saveErrorRetryButtonScale;

        private Vector3 saveErrorCancelButtonScale;

        private Vector3 savingBusyIndicatorScale;

        /// <summary>
        /// Inspector alphas; the reveal fades return to these instead of to full opacity.
        /// </summary>
        private float savingSaveSlotCoverAlpha;

        private float saveErrorImageAlpha;

        private float screenCoverAlpha;

        public Action onSaveViewOpened;

        public Action onSaveViewClosed;

        private SaveViewState viewState;

        /// <summary>
        /// The slot chosen for saving by a click or a gamepad confirm; the overwrite, saving,
        /// success and error animations move or hide only this view.
        /// </summary>
        private NonVrSaveSlotView selectedSaveSlotView;

        /// <summary>
        /// Gamepad highlight index into saveSlotViews; it can differ from selectedSaveSlotView
        /// until confirm is pressed.
        /// </summary>
        private int selectedSlotIndex;

        /// <summary>
        /// Which of the two buttons (0 or 1) has gamepad focus in OverwriteConfirmation and
        /// SaveError; index 0 is Overwrite or Retry.
        /// </summary>
        private int selectedButtonIndex;

        private const int selectableButtonCount = 2;

        private bool inGamepadMode;

        public bool InGamepadMode
        {
            get { return inGamepadMode; }
            // Refreshes the selection only on a real change, so switching between mouse and
            // gamepad immediately moves or clears the highlight.
            set
            {
                if (inGamepadMode != value)
                {
                    inGamepadMode = value;
                    UpdateGamepadSelection();
                }
            }
        }

        /// <summary>
        /// True only in SlotSelection while no slot view is being tweened, which blocks hover and
        /// gamepad changes during the reveal and return animations.
        /// </summary>
        private bool CanChangeSelectedSlot
        {
            get { return viewState == SaveViewState.SlotSelection && !saveSlotViews.Any(x => LeanTween.isTweening(x.gameObject)); }
        }

        /// <summary>
        /// Runs once: wiring, the transition table, capture of the starting poses and values, then
        /// a snap to the hidden layout. The capture has to come before ResetToHiddenViewState,
        /// because the reset moves and shrinks the very objects being measured.
        /// </summary>
        private void Awake()
        {
            savePageCloseButton.clickCallback = OnSavePageCloseButtonClicked;

            overwriteConfirmationOverwriteButton.clickCallback = OnOverwriteConfirmationOverwriteButtonClicked;
            overwriteConfirmationCancelButton.clickCallback = OnOverwriteConfirmationCancelButtonClicked;

            saveSuccessOkButton.clickCallback = OnSaveSuccessOkButtonClicked;

            saveErrorRetryButton.clickCallback = OnSaveErrorRetryButtonClicked;
            saveErrorCancelButton.clickCallback = OnSaveErrorCancelButtonClicked;

            // saveSlotView is declared inside the loop body, so each lambda captures its own view
            // rather than a shared loop variable.
            for (int i = 0, n = saveSlotViews.Length; i < n; i++)
            {
                NonVrSaveSlotView saveSlotView = saveSlotViews[i];
                saveSlotView.SaveButtonAction = () => { OnSaveSlotViewSaveButtonClicked(saveSlotView); };
            }

            viewStateTransitions = new Dictionary<(SaveViewState from, SaveViewState to), Action<Action>>
            {
                { (SaveViewState.Hidden, SaveViewState.SlotSelection), TransitionFromHiddenToSlotSelectionViewState },
                { (SaveViewState.SlotSelection, SaveViewState.Hidden), TransitionFromSlotSelectionToHiddenViewState },
                { (SaveViewState.SlotSelection, SaveViewState.OverwriteConfirmation), TransitionFromSlotSelectionToOverwriteConfirmationViewState },
                { (SaveViewState.SlotSelection, SaveViewState.Saving), TransitionFromSlotSelectionToSavingViewState },
                { (SaveViewState.OverwriteConfirmation, SaveViewState.SlotSelection), TransitionFromOverwriteConfirmationToSlotSelectionViewState },
                { (SaveViewState.OverwriteConfirmation, SaveViewState.Saving), TransitionFromOverwriteConfirmationToSavingViewState },
                { (SaveViewState.Saving, SaveViewState.SaveSuccess), TransitionFromSavingToSaveSuccessViewState },
                { (SaveViewState.Saving, SaveViewState.SaveError), TransitionFromSavingToSaveErrorViewState },
                { (SaveViewState.SaveSuccess, SaveViewState.Hidden), TransitionFromSaveSuccessToHiddenViewState },
                { (SaveViewState.SaveError, SaveViewState.Saving), TransitionFromSaveErrorToSavingViewState },
                { (SaveViewState.SaveError, SaveViewState.SlotSelection), TransitionFromSaveErrorToSlotSelectionViewState }
            };

            // Calculate and store local poses (This allows this class to be moved to another parent in the hierarchy without modifying tween Vector3 targets):
            savePageOffscreenPose = savePageOffscreenLocation.GetLocalPose();
            // The page's inspector position is its on-screen position; record it before the reset
            // moves the page offscreen.
            savePageCenteredPose = savePage.transform.GetLocalPose();
            saveSlotOffscreenPoses = saveSlotOffscreenLocations.Select(x => x.GetLocalScaledPose()).ToArray();
            saveSlotSelectionPoses = saveSlotViews.Select(x => x.transform.GetLocalScaledPose()).ToArray();

            topCenteredSaveSlotPose = topCenteredSaveSlotLocation.GetLocalScaledPose();
            middleCenteredSaveSlotPose = middleCenteredSaveSlotLocation.GetLocalScaledPose();
            offscreenCenteredSaveSlotPose = saveSlotOffscreenLocations[0].GetLocalScaledPose();
            // Only x changes. The y and z, rotation and scale stay those of the first offscreen
            // location.
            offscreenCenteredSaveSlotPose.position.x = middleCenteredSaveSlotPose.position.x;

            // Store relevant scales and transparencies of objects that may have been modified via the inspector:
            savePageCloseButtonScale = savePageCloseButton.transform.localScale;
            overwriteConfirmationOverwriteButtonScale = overwriteConfirmationOverwriteButton.transform.localScale;
            overwriteConfirmationCancelButtonScale = overwriteConfirmationCancelButton.transform.localScale;
            saveSuccessOkButtonScale = saveSuccessOkButton.transform.localScale;
            saveErrorRetryButtonScale = saveErrorRetryButton.transform.localScale;
            saveErrorCancelButtonScale = saveErrorCancelButton.transform.localScale;
            savingBusyIndicatorScale = savingBusyIndicator.transform.localScale;

            savingSaveSlotCoverAlpha = savingSaveSlotCoverImage.color.a;
            saveErrorImageAlpha = saveErrorImage.color.a;
            screenCoverAlpha = screenCoverImage.color.a;

            // Ensure that these objects are not rendered when not transitioning (Along with other actions to initialize the view):
            topCenteredSaveSlotLocation.gameObject.SetActive(false);
            middleCenteredSaveSlotLocation.gameObject.SetActive(false);
            ResetToHiddenViewState();
        }

        /// <summary>
        /// Gives slot views consecutive save slots from the skirmish default each time the object
        /// is enabled. For example, a default of 10 with three views gives slots 10, 11 and 12.
        /// Initialize assigns the same numbers.
        /// </summary>
        private void OnEnable()
        {
            int defaultSaveSlot = SaveGameManager.GetDefaultSaveSlot(GameHub.GameModeSkirmish);
            for (int i = 0, n = saveSlotViews.Length; i < n; i++)
            {
                saveSlotViews[i].SaveSlot = defaultSaveSlot + i;
            }
        }

        /// <summary>
        /// In mouse mode, each frame shows a slot's save button only while the cursor is over that
        /// slot, and enables it only when the slot is writeable. Nothing changes while a state
        /// other than SlotSelection is active or while slots are animating. Gamepad mode drives
        /// these flags through SetCurrentSaveSlotSelectionState instead.
        /// </summary>
        private void Update()
        {
            if (!InGamepadMode)
            {
                if (CanChangeSelectedSlot)
                {
                    Vector3 cursorPosition = NonVrInput.MousePosition;
                    for (int i = 0, n = saveSlotViews.Length; i < n; i++)
                    {
                        NonVrSaveSlotView saveSlotView = saveSlotViews[i];
                        saveSlotView.SaveButtonEnabled = IsSlotWriteable(saveSlotView);
                        saveSlotView.SaveButtonVisible = saveSlotView.ContainsScreenPoint(cursorPosition, null);
                    }
                }
            }
        }

        /// <summary>
        /// A currentSlot of -1 makes every slot writeable; otherwise only the view whose SaveSlot
        /// equals currentSlot is. For example, with currentSlot 11, only the view on slot 11 gets
        /// an enabled save button.
        /// </summary>
        private bool IsSlotWriteable(NonVrSaveSlotView saveSlotView)
        {
            int currentSlot = saveGameManagerHolder.instance.currentSlot;
            return currentSlot == -1 || saveSlotView.SaveSlot == currentSlot;
        }

        /// <summary>
        /// Has to be called before the view is used. IsSlotWriteable, SaveToSelectedSlot and the
        /// leave-room path all dereference these references.
        /// </summary>
        public void Initialize(SaveGameManagerHolder saveGameManagerHolder, GameStateMachine gameStateMachine, PieceAndTurnController pieceAndTurnController)
        {
            this.saveGameManagerHolder = saveGameManagerHolder;
            this.gameStateMachine = gameStateMachine;
            this.pieceAndTurnController = pieceAndTurnController;

            int defaultSaveSlot = SaveGameManager.GetDefaultSaveSlot(GameHub.GameModeSkirmish);
            for (int i = 0, n = saveSlotViews.Length; i < n; i++)
            {
                NonVrSaveSlotView saveSlotView = saveSlotViews[i];
                saveSlotView.Initialize(saveGameManagerHolder);
                saveSlotView.SaveSlot = defaultSaveSlot + i;
            }
        }

        public bool IsSaveViewVisible => gameObject.activeSelf;

        /// <summary>
        /// Activates first so OnEnable assigns the slot numbers, then snaps to Hidden so the
        /// opening always starts from the hidden layout even if a previous closing was interrupted.
        /// The opened event fires right away, not when the animation ends.
        /// </summary>
        public void ShowSaveView()
        {
            gameObject.SetActive(true);
            ResetToHiddenViewState();

            TransitionToViewState(SaveViewState.SlotSelection);
            onSaveViewOpened?.Invoke();
        }

        /// <summary>
        /// Puts every element in its hidden-state value with no animation. The page goes offscreen,
        /// the cover is clear, every state label and button is invisible or at zero scale, and each
        /// slot sits at its own offscreen pose. The slot-selection text is left opaque so it is
        /// ready for the next opening. viewState is set directly here, without passing through the
        /// transition table.
        /// </summary>
        private void ResetToHiddenViewState()
        {
            CancelTransition();

            viewState = SaveViewState.Hidden;
            screenCoverImage.color = screenCoverImage.color.WithAlpha(0f);
            savePageCloseButton.transform.localScale = savePageCloseButtonScale;

            savePage.transform.SetLocalPose(savePageOffscreenPose);
            slotSelectionText.color = slotSelectionText.color.WithAlpha(1f);

            overwriteConfirmationText.color = overwriteConfirmationText.color.WithAlpha(0f);
            overwriteConfirmationOverwriteButton.transform.localScale = Vector3.zero;
            overwriteConfirmationCancelButton.transform.localScale = Vector3.zero;

            savingText.color = savingText.color.WithAlpha(0f);
            savingBusyIndicator.transform.localScale = Vector3.zero;

            savingSaveSlotCoverImage.color = savingSaveSlotCoverImage.color.WithAlpha(0f);
            saveSuccessText.color = saveSuccessText.color.WithAlpha(0f);
            saveSuccessOkButton.transform.localScale = Vector3.zero;

            saveErrorQuestionMarkImage.color = saveErrorQuestionMarkImage.color.WithAlpha(0f);
            saveErrorImage.color = saveErrorImage.color.WithAlpha(0f);
            saveErrorText.color = saveErrorText.color.WithAlpha(0f);
            saveErrorRetryButton.transform.localScale = Vector3.zero;
            saveErrorCancelButton.transform.localScale = Vector3.zero;

            for (int i = 0, n = saveSlotViews.Length; i < n; i++)
            {
                NonVrSaveSlotView saveSlotView = saveSlotViews[i];

                saveSlotView.SaveButtonVisible = false;
                saveSlotView.transform.SetLocalScaledPose(saveSlotOffscreenPoses[i]);
            }
        }

        /// <summary>
        /// Stops only the tweens on the page and the screen cover; tweens on the slot views, labels
        /// and buttons keep running.
        /// </summary>
        private void CancelTransition()
        {
            LeanTween.cancel(savePage);
            LeanTween.cancel(screenCoverImage.gameObject);
        }

        /// <summary>
        /// Looks up the animation for (current state, target state). A pair missing from the table,
        /// such as Hidden to Saving, throws NotImplementedException. viewState is set to the target
        /// as soon as the animation starts, not when it ends, so input handlers already see the new
        /// state while the tweens are still running. The completion wrapper runs the caller's
        /// action, then resets the gamepad focus to button 0 and reapplies the highlight.
        /// </summary>
        private void TransitionToViewState(SaveViewState viewState, Action onCompleteAction = null)
        {
            if (viewStateTransitions.TryGetValue((this.viewState, viewState), out Action<Action> transition))
            {
                CancelTransition();
                transition(() =>
                {
                    onCompleteAction?.Invoke();
                    selectedButtonIndex = 0;
                    UpdateGamepadSelection();
                });
            }
            else
            {
                throw new NotImplementedException(GetUnsupportedTransitionErrorMessage(this.viewState, viewState));
            }

            this.viewState = viewState;
        }

        /// <summary>
        /// Closing deactivates the object and raises onSaveViewClosed only after the slide-out
        /// animation has completed.
        /// </summary>
        private void OnSavePageCloseButtonClicked()
        {
            TransitionToViewState(SaveViewState.Hidden, DeactivateSaveView);
        }

        /// <summary>
        /// The save is chained as the completion action, so it runs only after the Saving animation
        /// has fully played.
        /// </summary>
        private void OnOverwriteConfirmationOverwriteButtonClicked()
        {
            TransitionToViewState(SaveViewState.Saving, DelayedSaveToSelectedSlot);
        }

        private void OnOverwriteConfirmationCancelButtonClicked()
        {
            TransitionToViewState(SaveViewState.SlotSelection);
        }

        /// <summary>
        /// After a successful save, OK hides the view and then leaves the room; the save error path
        /// offers no way to leave.
        /// </summary>
        private void OnSaveSuccessOkButtonClicked()
        {
            TransitionToViewState(SaveViewState.Hidden, DeactivateSaveViewAndLeaveRoom);
        }

        private void OnSaveErrorRetryButtonClicked()
        {
            TransitionToViewState(SaveViewState.Saving, DelayedSaveToSelectedSlot);
        }

        private void OnSaveErrorCancelButtonClicked()
        {
            TransitionToViewState(SaveViewState.SlotSelection);
        }

        /// <summary>
        /// Occupied slots ask for confirmation first; empty slots go straight to saving.
        /// </summary>
        private void OnSaveSlotViewSaveButtonClicked(NonVrSaveSlotView saveSlotView)
        {
            selectedSaveSlotView = saveSlotView;

            if (saveSlotView.IsSaveSlotOccupied)
            {
                TransitionToViewState(SaveViewState.OverwriteConfirmation);
            }
            else
            {
                TransitionToViewState(SaveViewState.Saving, DelayedSaveToSelectedSlot);
            }
        }

        /// <summary>
        /// The page and the cover animate at once. Slot i starts after half the reveal duration
        /// plus i staggers; for example, with a duration of 0.4 and a stagger of 0.1, the slots
        /// start at 0.2, 0.3 and 0.4. twn ends as the last slot's tween, so the callback fires when
        /// the last slot lands.
        /// </summary>
        private void TransitionFromHiddenToSlotSelectionViewState(Action onCompleteAction)
        {
            screenCoverImage.TweenAlpha(screenCoverAlpha, saveViewSettings.revealTweenDuration, saveViewSettings.revealTweenType);
            LTDescr twn = savePage.TweenLocalPose(savePageCenteredPose, saveViewSettings.revealTweenDuration, saveViewSettings.revealTweenType);
            for (int i = 0, n = saveSlotViews.Length; i < n; i++)
            {
                twn = saveSlotViews[i].gameObject.TweenLocalScaledPose(saveSlotSelectionPoses[i], saveViewSettings.revealTweenDuration, saveViewSettings.revealTweenType)
                    .setDelay((saveViewSettings.revealTweenDuration * 0.5f) + (i * saveViewSettings.startTimeDifference));
            }

            twn.maybeSetOnComplete(onCompleteAction);
        }

        /// <summary>
        /// Slots leave staggered by i times the stagger. The page and cover wait for slots count
        /// times the stagger, the point just after the last slot has started moving; for example, 3
        /// slots with a stagger of 0.1 wait 0.3. The callback is tied to the cover fade.
        /// </summary>
        private void TransitionFromSlotSelectionToHiddenViewState(Action onCompleteAction)
        {
            for (int i = 0, n = saveSlotViews.Length; i < n; i++)
            {
                NonVrSaveSlotView saveSlotView = saveSlotViews[i];
                saveSlotView.SaveButtonVisible = false;

                saveSlotView.gameObject.TweenLocalScaledPose(saveSlotOffscreenPoses[i], saveViewSettings.concealTweenDuration, saveViewSettings.concealTweenType)
                    .setDelay(i * saveViewSettings.startTimeDifference);
            }

            float delay = saveSlotViews.Length * saveViewSettings.startTimeDifference;

            savePage.TweenLocalPose(savePageOffscreenPose, saveViewSettings.concealTweenDuration, saveViewSettings.concealTweenType)
                .setDelay(delay);

            screenCoverImage.TweenAlpha(0f, saveViewSettings.concealTweenDuration, saveViewSettings.concealTweenType)
                .setDelay(delay)
                .maybeSetOnComplete(onCompleteAction);
        }

        /// <summary>
        /// The close button shrinks and the heading text cross-fades. The chosen slot moves to the
        /// top-centre pose at once, while the other slots exit staggered by 1, 2, and so on times
        /// the stagger. delay becomes the latest completion time among the text fade and all slot
        /// tweens. The Overwrite button then grows, Cancel follows one stagger later, and the
        /// callback is tied to Cancel.
        /// </summary>
        private void TransitionFromSlotSelectionToOverwriteConfirmationViewState(Action onCompleteAction)
        {
            LeanTween.scale(savePageCloseButton.gameObject, Vector3.zero, saveViewSettings.concealTweenDuration)
                .setEase(saveViewSettings.concealTweenType);

            slotSelectionText.TweenAlpha(0f, saveViewSettings.transitionTweenDuration, saveViewSettings.transitionTweenType);
            overwriteConfirmationText.TweenAlpha(1f, saveViewSettings.transitionTweenDuration, saveViewSettings.transitionTweenType);

            float delay = saveViewSettings.transitionTweenDuration;
            float nextStartTimeDifference = saveViewSettings.startTimeDifference;
            for (int i = 0, n = saveSlotViews.Length; i < n; i++)
            {
                NonVrSaveSlotView saveSlotView = saveSlotViews[i];
                bool isSelected = saveSlotView == selectedSaveSlotView;

                ScaledPose scaledPose = isSelected ? topCenteredSaveSlotPose : saveSlotOffscreenPoses[i];
                float duration = isSelected ? saveViewSettings.transitionTweenDuration : saveViewSettings.concealTweenDuration;
                LeanTweenType easing = isSelected ? saveViewSettings.transitionTweenType : saveViewSettings.concealTweenType;

                LTDescr tween = saveSlotView.gameObject.TweenLocalScaledPose(scaledPose, duration, easing);
                saveSlotView.SaveButtonVisible = false;

                if (!isSelected)
                {
                    tween.setDelay(nextStartTimeDifference);
                    nextStartTimeDifference += saveViewSettings.startTimeDifference;
                }

                // Keeps the largest end time, so the buttons wait for whichever slot finishes
                // last.
                delay = Mathf.Max(delay, tween.getCompletionTime());
            }

            LeanTween.scale(overwriteConfirmationOverwriteButton.gameObject, overwriteConfirmationOverwriteButtonScale, saveViewSettings.revealTweenDuration)
                .setEase(saveViewSettings.revealTweenType)
                .setDelay(delay);

            LeanTween.scale(overwriteConfirmationCancelButton.gameObject, overwriteConfirmationCancelButtonScale, saveViewSettings.revealTweenDuration)
                .setEase(saveViewSettings.revealTweenType)
                .setDelay(delay + saveViewSettings.startTimeDifference)
                .maybeSetOnComplete(onCompleteAction);
        }

        /// <summary>
        /// Same choreography as the overwrite confirmation, except that the chosen slot goes to the
        /// middle-centre pose. The saving cover and busy indicator appear after every slot tween
        /// has finished.
        /// </summary>
        private void TransitionFromSlotSelectionToSavingViewState(Action onCompleteAction)
        {
            LeanTween.scale(savePageCloseButton.gameObject, Vector3.zero, saveViewSettings.concealTweenDuration)
                .setEase(saveViewSettings.concealTweenType);

            slotSelectionText.TweenAlpha(0f, saveViewSettings.transitionTweenDuration, saveViewSettings.transitionTweenType);
            savingText.TweenAlpha(1f, saveViewSettings.transitionTweenDuration, saveViewSettings.transitionTweenType);

            float delay = saveViewSettings.transitionTweenDuration;
            float nextStartTimeDifference = saveViewSettings.startTimeDifference;
            for (int i = 0, n = saveSlotViews.Length; i < n; i++)
            {
                NonVrSaveSlotView saveSlotView = saveSlotViews[i];
                bool isSelected = saveSlotView == selectedSaveSlotView;

                ScaledPose scaledPose = isSelected ? middleCenteredSaveSlotPose : saveSlotOffscreenPoses[i];
                float duration = isSelected ? saveViewSettings.transitionTweenDuration : saveViewSettings.concealTweenDuration;
                LeanTweenType easing = isSelected ? saveViewSettings.transitionTweenType : saveViewSettings.concealTweenType;

                LTDescr tween = saveSlotView.gameObject.TweenLocalScaledPose(scaledPose, duration, easing);
                saveSlotView.SaveButtonVisible = false;

                if (!isSelected)
                {
                    tween.setDelay(nextStartTimeDifference);
                    nextStartTimeDifference += saveViewSettings.startTimeDifference;
                }

                delay = Mathf.Max(delay, tween.getCompletionTime());
            }

            savingSaveSlotCoverImage.TweenAlpha(savingSaveSlotCoverAlpha, saveViewSettings.revealTweenDuration, saveViewSettings.revealTweenType)
                .setDelay(delay);

            LeanTween.scale(savingBusyIndicator, savingBusyIndicatorScale, saveViewSettings.revealTweenDuration)
                        .setEase(saveViewSettings.revealTweenType)
                        .setDelay(delay)
                        .maybeSetOnComplete(onCompleteAction);
        }

        /// <summary>
        /// Shrinks Overwrite and then Cancel one stagger later; delay is when Cancel has finished
        /// shrinking. Every slot heads back to its selection pose. The chosen slot starts at once
        /// from the top-centre pose, and the others start from delay plus one stagger, one more
        /// stagger apart each. The close button reappears last.
        /// </summary>
        private void TransitionFromOverwriteConfirmationToSlotSelectionViewState(Action onCompleteAction)
        {
            overwriteConfirmationText.TweenAlpha(0f, saveViewSettings.transitionTweenDuration, saveViewSettings.transitionTweenType);
            slotSelectionText.TweenAlpha(1f, saveViewSettings.transitionTweenDuration, saveViewSettings.transitionTweenType);

            LeanTween.scale(overwriteConfirmationOverwriteButton.gameObject, Vector3.zero, saveViewSettings.concealTweenDuration)
                .setEase(saveViewSettings.concealTweenType);

            float delay = LeanTween.scale(overwriteConfirmationCancelButton.gameObject, Vector3.zero, saveViewSettings.concealTweenDuration)
                .setEase(saveViewSettings.concealTweenType)
                .setDelay(saveViewSettings.startTimeDifference)
                .getCompletionTime();

            float nextStartTimeDifference = delay + saveViewSettings.startTimeDifference;
            for (int i = 0, n = saveSlotViews.Length; i < n; i++)
            {
                NonVrSaveSlotView saveSlotView = saveSlotViews[i];
                bool isSelected = saveSlotView == selectedSaveSlotView;

                ScaledPose scaledPose = saveSlotSelectionPoses[i];
                float duration = isSelected ? saveViewSettings.transitionTweenDuration : saveViewSettings.revealTweenDuration;
                LeanTweenType easing = isSelected ? saveViewSettings.transitionTweenType : saveViewSettings.revealTweenType;

                LTDescr tween = saveSlotView.gameObject.TweenLocalScaledPose(scaledPose, duration, easing);

                if (!isSelected)
                {
                    tween.setDelay(nextStartTimeDifference);
                    nextStartTimeDifference += saveViewSettings.startTimeDifference;
                }

                delay = Mathf.Max(delay, tween.getCompletionTime());
            }

            LeanTween.scale(savePageCloseButton.gameObject, savePageCloseButtonScale, saveViewSettings.revealTweenDuration)
                .setEase(saveViewSettings.revealTweenType)
                .setDelay(delay)
                .maybeSetOnComplete(onCompleteAction);
        }

        /// <summary>
        /// The other slots are already offscreen here, so only the chosen slot moves, from
        /// top-centre to middle-centre, after both buttons have shrunk. The cover and busy
        /// indicator then fade and grow in from that point.
        /// </summary>
        private void TransitionFromOverwriteConfirmationToSavingViewState(Action onCompleteAction)
        {
            overwriteConfirmationText.TweenAlpha(0f, saveViewSettings.transitionTweenDuration, saveViewSettings.transitionTweenType);
            savingText.TweenAlpha(1f, saveViewSettings.transitionTweenDuration, saveViewSettings.transitionTweenType);

            LeanTween.scale(overwriteConfirmationOverwriteButton.gameObject, Vector3.zero, saveViewSettings.concealTweenDuration)
                .setEase(saveViewSettings.concealTweenType);

            float delay = LeanTween.scale(overwriteConfirmationCancelButton.gameObject, Vector3.zero, saveViewSettings.concealTweenDuration)
                .setEase(saveViewSettings.concealTweenType)
                .setDelay(saveViewSettings.startTimeDifference)
                .getCompletionTime();

            delay = selectedSaveSlotView.gameObject.TweenLocalScaledPose(middleCenteredSaveSlotPose, saveViewSettings.transitionTweenDuration, saveViewSettings.transitionTweenType)
                .setDelay(delay)
                .getCompletionTime();

            savingSaveSlotCoverImage
                .TweenAlpha(savingSaveSlotCoverAlpha, saveViewSettings.revealTweenDuration, saveViewSettings.revealTweenType)
                .setDelay(delay);

            LeanTween.scale(savingBusyIndicator, savingBusyIndicatorScale, saveViewSettings.revealTweenDuration)
                .setEase(saveViewSettings.revealTweenType)
                .setDelay(delay)
                .maybeSetOnComplete(onCompleteAction);
        }

        /// <summary>
        /// The cover and busy indicator shrink over the conceal duration. The text swap and the
        /// slot's move back to top-centre both start after that, and the OK button grows once the
        /// slot arrives.
        /// </summary>
        private void TransitionFromSavingToSaveSuccessViewState(Action action)
        {
            savingSaveSlotCoverImage.TweenAlpha(0f, saveViewSettings.concealTweenDuration, saveViewSettings.concealTweenType);

            LeanTween.scale(savingBusyIndicator, Vector3.zero, saveViewSettings.concealTweenDuration)
                .setEase(saveViewSettings.concealTweenType);

            savingText.TweenAlpha(0f, saveViewSettings.transitionTweenDuration, saveViewSettings.transitionTweenType)
                .setDelay(saveViewSettings.concealTweenDuration);

            saveSuccessText.TweenAlpha(1f, saveViewSettings.transitionTweenDuration, saveViewSettings.transitionTweenType)
                .setDelay(saveViewSettings.concealTweenDuration);

            float delay = selectedSaveSlotView.gameObject.TweenLocalScaledPose(topCenteredSaveSlotPose, saveViewSettings.transitionTweenDuration, saveViewSettings.transitionTweenType)
                .setDelay(saveViewSettings.concealTweenDuration)
                .getCompletionTime();

            LeanTween.scale(saveSuccessOkButton.gameObject, saveSuccessOkButtonScale, saveViewSettings.revealTweenDuration)
                .setEase(saveViewSettings.revealTweenType)
                .setDelay(delay)
                .maybeSetOnComplete(action);
        }

        /// <summary>
        /// Fades the saving cover to full opacity (1, not the recorded alpha), then hides both the
        /// chosen slot view and the cover object before revealing the error text, images and
        /// buttons. The callback is tied to the Cancel button, which grows one stagger after Retry.
        /// </summary>
        private void TransitionFromSavingToSaveErrorViewState(Action onCompleteAction)
        {
            LeanTween.scale(savingBusyIndicator, Vector3.zero, saveViewSettings.concealTweenDuration)
                .setEase(saveViewSettings.concealTweenType);

            savingText.TweenAlpha(0f, saveViewSettings.concealTweenDuration, saveViewSettings.concealTweenType);

            savingSaveSlotCoverImage.TweenAlpha(1f, saveViewSettings.concealTweenDuration, saveViewSettings.concealTweenType)
                .setOnComplete(() =>
                {
                    selectedSaveSlotView.gameObject.SetActive(false);
                    savingSaveSlotCover.SetActive(false);

                    saveErrorText.TweenAlpha(1f, saveViewSettings.revealTweenDuration, saveViewSettings.revealTweenType);
                    saveErrorQuestionMarkImage.TweenAlpha(saveErrorImageAlpha, saveViewSettings.revealTweenDuration, saveViewSettings.revealTweenType);
                    saveErrorImage.TweenAlpha(saveErrorImageAlpha, saveViewSettings.revealTweenDuration, saveViewSettings.revealTweenType);

                    LeanTween.scale(saveErrorRetryButton.gameObject, saveErrorRetryButtonScale, saveViewSettings.revealTweenDuration)
                        .setEase(saveViewSettings.revealTweenType);

                    LeanTween.scale(saveErrorCancelButton.gameObject, saveErrorCancelButtonScale, saveViewSettings.revealTweenDuration)
                        .setEase(saveViewSettings.revealTweenType)
                        .setDelay(saveViewSettings.startTimeDifference)
                        .maybeSetOnComplete(onCompleteAction);
                });
        }

        /// <summary>
        /// Only the chosen slot is on screen in this state, so it alone exits through the centred
        /// offscreen pose; the page and cover follow one stagger later.
        /// </summary>
        private void TransitionFromSaveSuccessToHiddenViewState(Action onCompleteAction)
        {
            selectedSaveSlotView.gameObject.TweenLocalScaledPose(offscreenCenteredSaveSlotPose, saveViewSettings.concealTweenDuration, saveViewSettings.concealTweenType);
            screenCoverImage.TweenAlpha(0f, saveViewSettings.concealTweenDuration, saveViewSettings.concealTweenType)
                .setDelay(saveViewSettings.startTimeDifference);

            savePage.TweenLocalPose(savePageOffscreenPose, saveViewSettings.concealTweenDuration, saveViewSettings.concealTweenType)
                .setDelay(saveViewSettings.startTimeDifference)
                .maybeSetOnComplete(onCompleteAction);
        }

        /// <summary>
        /// Reverses the error reveal. The buttons shrink, then the error text and images fade from
        /// the point Cancel has finished shrinking. After the fade, the slot view and cover are
        /// reactivated and the saving cover fades from its current full opacity to the recorded
        /// alpha.
        /// </summary>
        private void TransitionFromSaveErrorToSavingViewState(Action onCompleteAction)
        {
            LeanTween.scale(saveErrorRetryButton.gameObject, Vector3.zero, saveViewSettings.concealTweenDuration)
                    .setEase(saveViewSettings.concealTweenType);

            float delay = LeanTween.scale(saveErrorCancelButton.gameObject, Vector3.zero, saveViewSettings.concealTweenDuration)
                .setEase(saveViewSettings.concealTweenType)
                .setDelay(saveViewSettings.startTimeDifference)
                .getCompletionTime();

            saveErrorText.TweenAlpha(0f, saveViewSettings.concealTweenDuration, saveViewSettings.concealTweenType)
                .setDelay(delay);

            saveErrorQuestionMarkImage.TweenAlpha(0f, saveViewSettings.concealTweenDuration, saveViewSettings.concealTweenType)
                .setDelay(delay);

            saveErrorImage.TweenAlpha(0f, saveViewSettings.concealTweenDuration, saveViewSettings.concealTweenType)
                .setDelay(delay)
                .setOnComplete(() =>
                {
                    selectedSaveSlotView.gameObject.SetActive(true);
                    savingSaveSlotCover.SetActive(true);

                    savingText.TweenAlpha(1f, saveViewSettings.revealTweenDuration, saveViewSettings.revealTweenType);
                    savingSaveSlotCoverImage.TweenAlpha(savingSaveSlotCoverAlpha, saveViewSettings.revealTweenDuration, saveViewSettings.revealTweenType);

                    LeanTween.scale(savingBusyIndicator, savingBusyIndicatorScale, saveViewSettings.revealTweenDuration)
                        .setEase(saveViewSettings.revealTweenType)
                        .maybeSetOnComplete(onCompleteAction);
                });
        }

        /// <summary>
        /// Hides the error elements the same way, then reactivates the slot and cover and fades the
        /// cover to 0. The chosen slot moves back at delay and the others at delay plus 1, 2, and
        /// so on staggers. The close button waits for the latest slot completion.
        /// </summary>
        private void TransitionFromSaveErrorToSlotSelectionViewState(Action onCompleteAction)
        {
            LeanTween.scale(saveErrorRetryButton.gameObject, Vector3.zero, saveViewSettings.concealTweenDuration)
                .setEase(saveViewSettings.concealTweenType);

            float delay = LeanTween.scale(saveErrorCancelButton.gameObject, Vector3.zero, saveViewSettings.concealTweenDuration)
                .setEase(saveViewSettings.concealTweenType)
                .setDelay(saveViewSettings.startTimeDifference)
                .getCompletionTime();

            saveErrorText.TweenAlpha(0f, saveViewSettings.concealTweenDuration, saveViewSettings.concealTweenType)
                .setDelay(delay);

            saveErrorQuestionMarkImage.TweenAlpha(0f, saveViewSettings.concealTweenDuration, saveViewSettings.concealTweenType)
                .setDelay(delay);

            saveErrorImage.TweenAlpha(0f, saveViewSettings.concealTweenDuration, saveViewSettings.concealTweenType)
                .setDelay(delay)
                .setOnComplete(() =>
                {
                    selectedSaveSlotView.gameObject.SetActive(true);
                    savingSaveSlotCover.SetActive(true);

                    // This assigns the captured outer delay, because the value used from here on
                    // is the end of the cover fade, not the earlier button timing.
                    delay = savingSaveSlotCoverImage.TweenAlpha(0f, saveViewSettings.revealTweenDuration, saveViewSettings.revealTweenType)
                        .getCompletionTime();

                    float completionTime = delay;
                    float nextStartTimeDifference = delay;

                    for (int i = 0, n = saveSlotViews.Length; i < n; i++)
                    {
                        NonVrSaveSlotView saveSlotView = saveSlotViews[i];
                        bool isSelected = saveSlotView == selectedSaveSlotView;

                        ScaledPose scaledPose = saveSlotSelectionPoses[i];
                        float duration = isSelected ? saveViewSettings.transitionTweenDuration : saveViewSettings.revealTweenDuration;
                        LeanTweenType easing = isSelected ? saveViewSettings.transitionTweenType : saveViewSettings.revealTweenType;

                        LTDescr tween = saveSlotView.gameObject.TweenLocalScaledPose(scaledPose, duration, easing);

                        if (!isSelected)
                        {
                            nextStartTimeDifference += saveViewSettings.startTimeDifference;
                        }

                        tween.setDelay(isSelected ? delay : nextStartTimeDifference);
                        completionTime = Mathf.Max(completionTime, tween.getCompletionTime());
                    }

                    slotSelectionText.TweenAlpha(1f, saveViewSettings.transitionTweenDuration, saveViewSettings.transitionTweenType).setDelay(delay);

                    LeanTween.scale(savePageCloseButton.gameObject, savePageCloseButtonScale, saveViewSettings.revealTweenDuration)
                        .setEase(saveViewSettings.revealTweenType).setDelay(completionTime)
                        .maybeSetOnComplete(onCompleteAction);
                });
        }

        /// <summary>
        /// The timer is attached to this object, so it is tied to it in LeanTween. The save itself
        /// runs 1.5 seconds after this call.
        /// </summary>
        private void DelayedSaveToSelectedSlot()
        {
            LeanTween.delayedCall(gameObject, 1.5f, new Action(SaveToSelectedSlot));
        }

        /// <summary>
        /// SaveToSlot writes to the selected view's slot, and the view refreshes before the success
        /// animation so it already shows the new data. Any exception logs through both loggers and
        /// routes to SaveError, where Retry comes back through DelayedSaveToSelectedSlot.
        /// </summary>
        private void SaveToSelectedSlot()
        {
            try
            {
                saveGameManagerHolder.instance.SaveToSlot(gameStateMachine.RoomSession.DemeoAchievements, selectedSaveSlotView.SaveSlot);
                selectedSaveSlotView.RefreshView();
                TransitionToViewState(SaveViewState.SaveSuccess);
            }
            catch (Exception e)
            {
                Prototyping.RG.LogError("NonVrSaveViewController - Failed to save game. Exception: " + e);
                Debug.LogException(e);
                TransitionToViewState(SaveViewState.SaveError);
            }
        }

        /// <summary>
        /// The closed event is raised before the object is deactivated.
        /// </summary>
        private void DeactivateSaveView()
        {
            onSaveViewClosed?.Invoke();
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Order matters: the view is closed and the end-of-game tracking is sent before LeaveRoom
        /// is asked to leave.
        /// </summary>
        private void DeactivateSaveViewAndLeaveRoom()
        {
            DeactivateSaveView();
            TrackLeaveGame();
            gameStateMachine.LeaveRoom(false);
        }

        /// <summary>
        /// Reports dead and total player piece counts as a LeaveGame end of game with no disconnect
        /// cause.
        /// </summary>
        private void TrackLeaveGame()
        {
            int deadPlayerPieces = pieceAndTurnController.GetDeadPlayerPieces().Count;
            int totalPlayerPieces = pieceAndTurnController.GetPlayerPieces().Count;
            MotherTracker.TrackEndOfGame(deadPlayerPieces, totalPlayerPieces, MotherTracker.EndOfGameContext.LeaveGame, Photon.Realtime.DisconnectCause.None);
        }

        private static string GetUnsupportedTransitionErrorMessage(SaveViewState fromViewState, SaveViewState toViewState)
            => $"Unsupported transition from {fromViewState} to {toViewState}.";

        /// <summary>
        /// Wraps in both directions. With 3 slots, index 0 and delta -1 gives (0 - 1 + 3) % 3 = 2,
        /// and index 2 and delta +1 gives 0.
        /// </summary>
        private void ChangeSaveSlotSelectionByDelta(int delta)
        {
            int newIndex = (selectedSlotIndex + delta + saveSlotViews.Length) % saveSlotViews.Length;
            SetSaveSlotSelection(newIndex);
        }

        /// <summary>
        /// Ignored unless the view is active, in gamepad mode and allowed to change slot. The old
        /// highlight is cleared before the index changes, otherwise it would stay on the previous
        /// slot. Out-of-range input is clamped; for example, 7 with 3 slots selects index 2.
        /// </summary>
        public void SetSaveSlotSelection(int slot)
        {
            if (!isActiveAndEnabled || !InGamepadMode || !CanChangeSelectedSlot)
            {
                return;
            }

            SetCurrentSaveSlotSelectionState(false);
            selectedSlotIndex = Mathf.Clamp(slot, 0, saveSlotViews.Length - 1);
            SetCurrentSaveSlotSelectionState(true);
        }

        /// <summary>
        /// Does nothing when the button visibility already matches the request, so repeated calls
        /// are harmless. A highlighted but unwriteable slot shows its button disabled and not in
        /// the selected state.
        /// </summary>
        private void SetCurrentSaveSlotSelectionState(bool selected)
        {
            NonVrSaveSlotView saveSlotView = saveSlotViews[selectedSlotIndex];
            if (saveSlotView.SaveButtonVisible != selected)
            {
                bool isSlotWriteable = IsSlotWriteable(saveSlotView);
                saveSlotView.SaveButtonEnabled = isSlotWriteable;
                saveSlotView.SaveButtonVisible = selected;
                saveSlotView.SetSaveButtonSelectedState(selected && isSlotWriteable);
            }
        }

        /// <summary>
        /// Horizontal navigation moves between slots in SlotSelection, or toggles between the two
        /// buttons in the two dialog states. For example, with button 0 focused, deltaX -1 gives (0
        /// - 1 + 2) % 2 = 1, the Cancel button. Other states ignore navigation.
        /// </summary>
        public void HandleNavigateInput(int deltaX)
        {
            if (!isActiveAndEnabled || !InGamepadMode)
            {
                return;
            }

            switch (viewState)
            {
                case SaveViewState.SlotSelection:
                    if (CanChangeSelectedSlot)
                    {
                        ChangeSaveSlotSelectionByDelta(deltaX);
                    }

                    break;
                case SaveViewState.OverwriteConfirmation:
                case SaveViewState.SaveError:
                    selectedButtonIndex = (selectedButtonIndex + deltaX + selectableButtonCount) % selectableButtonCount;
                    UpdateGamepadSelection();
                    break;
            }
        }

        /// <summary>
        /// Only SlotSelection reacts here, by acting as a click on the highlighted slot when its
        /// save button is enabled; the other states ignore confirm.
        /// </summary>
        public void HandleConfirmInput()
        {
            if (!isActiveAndEnabled || !InGamepadMode)
            {
                return;
            }

            switch (viewState)
            {
                case SaveViewState.SlotSelection:
                    if (CanChangeSelectedSlot)
                    {
                        NonVrSaveSlotView saveSlotView = saveSlotViews[selectedSlotIndex];
                        if (saveSlotView.SaveButtonEnabled)
                        {
                            OnSaveSlotViewSaveButtonClicked(saveSlotView);
                        }
                    }

                    break;
                case SaveViewState.OverwriteConfirmation:
                case SaveViewState.Saving:
                case SaveViewState.SaveSuccess:
                case SaveViewState.SaveError:
                    break;
            }
        }

        /// <summary>
        /// Cancel closes the view from SlotSelection, and returns to SlotSelection from the
        /// overwrite and error dialogs. While saving, and on the success screen, it does nothing.
        /// </summary>
        public void HandleCancelInput()
        {
            if (!isActiveAndEnabled || !InGamepadMode)
            {
                return;
            }

            switch (viewState)
            {
                case SaveViewState.SlotSelection:
                    TransitionToViewState(SaveViewState.Hidden, DeactivateSaveView);
                    break;
                case SaveViewState.OverwriteConfirmation:
                case SaveViewState.SaveError:
                    TransitionToViewState(SaveViewState.SlotSelection);
                    break;
                case SaveViewState.Saving:
                case SaveViewState.SaveSuccess:
                    break;
            }
        }

        /// <summary>
        /// Always clears the slot highlight first, and clears the UI system's selected object while
        /// the view is visible. Only in gamepad mode does it then pick the focus for the current
        /// state: the highlighted slot, the focused dialog button, or OK. In mouse mode nothing is
        /// left selected. TransitionToViewState calls this on every completed transition.
        /// </summary>
        public void UpdateGamepadSelection()
        {
            SetCurrentSaveSlotSelectionState(false);
            if (isActiveAndEnabled && viewState != SaveViewState.Hidden)
            {
                NonVrUiUtils.ClearCurrentSelectedObject();
            }

            if (InGamepadMode)
            {
                switch (viewState)
                {
                    case SaveViewState.SlotSelection:
                        if (CanChangeSelectedSlot)
                        {
                            SetCurrentSaveSlotSelectionState(true);
                        }

                        break;
                    case SaveViewState.OverwriteConfirmation:
                        switch (selectedButtonIndex)
                        {
                            case 0:
                                SelectButton(overwriteConfirmationOverwriteButton);
                                break;
                            case 1:
                                SelectButton(overwriteConfirmationCancelButton);
                                break;
                        }

                        break;
                    case SaveViewState.SaveSuccess:
                        SelectButton(saveSuccessOkButton);
                        break;
                    case SaveViewState.SaveError:
                        switch (selectedButtonIndex)
                        {
                            case 0:
                                SelectButton(saveErrorRetryButton);
                                break;
                            case 1:
                                SelectButton(saveErrorCancelButton);
                                break;
                        }

                        break;
                    case SaveViewState.Saving: break;
                }
            }
        }

        /// <summary>
        /// Gamepad focus on buttons goes through the shared UI selection rather than through
        /// per-button state.
        /// </summary>
        private void SelectButton(NonVrButton button)
        {
            NonVrUiUtils.SetCurrentSelectedObject(button.gameObject);
        }
    }
}
