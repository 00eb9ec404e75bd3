/*
 * Runs a modal query dialog that slides between an offscreen pose and its authored centered pose
 * while a screen cover fades in and out, using LeanTween. ShowDialog resets to the hidden state,
 * stores the result handler and starts the reveal. Clicking a button starts the conceal, and the
 * handler gets that button's index only once the conceal tween finishes. Initialize runs once,
 * lazily from ResetToHidden, and captures the cover's authored alpha and both poses before
 * anything moves. CancelTransition stops any running tween on the cover and dialog before each new
 * one starts.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.NonVR.Ui
{
    public class NonVrAnimatedQueryDialogController : MonoBehaviour
    {
        [SerializeField] private NonVrAnimatedQueryDialogSettings dialogSettings = null;
        [SerializeField] private Image screenCoverImage = null;
        [SerializeField] private RectTransform dialogRectTransform = null;

        [SerializeField] private NonVrButton[] buttons = null;

        // Dialog animates between one of two positions: the "offscreen" position, and the "center" position.
        // The former gets cached from the inspector. The latter gets calculated from initialized as the current
        // transform - since the view is initially hidden, the current transform saved on first initialization is
        // where the dialog should appear if visible.
        [Header("Tween Targets")]
        [SerializeField] private Transform dialogOffscreenLocation = null;

        private bool isInitialized;
        /// <summary>
        /// True from the start of a tween until its alpha tween completes; TryForceClose acts only
        /// while this is false.
        /// </summary>
        private bool isAnimating;

        // captured on init
        private float screenCoverAlpha;
        private Pose dialogOffscreenPose;
        private Pose dialogCenteredPose;

        /// <summary>
        /// Must run before any pose is changed, because the centered pose is read from the dialog's
        /// current transform; capturing it after ResetToHidden had moved the dialog offscreen would
        /// store the offscreen pose instead.
        /// </summary>
        private void Initialize()
        {
            if (isInitialized)
            {
                return;
            }

            isInitialized = true;

            screenCoverAlpha = screenCoverImage.color.a;
            dialogOffscreenPose = dialogOffscreenLocation.GetLocalPose();
            dialogCenteredPose = dialogRectTransform.GetLocalPose();

            for (int i = 0, len = buttons.Length; i < len; i++)
            {
                // Copies the loop index so each lambda captures its own button's index rather than
                // the single shared for-loop variable.
                int buttonIndex = i;
                // Plain assignment replaces any click callback these buttons already had.
                buttons[buttonIndex].clickCallback = () => TransitionFromVisibleToHidden(buttonIndex);
            }
        }

        /// <summary>
        /// The cover's enabled flag serves as visibility: it turns on when the reveal alpha tween
        /// starts and off when the conceal tween completes.
        /// </summary>
        public bool IsDialogVisible => screenCoverImage.enabled;

        [CanBeNull] private DialogResultHandler dialogResultHandler = null;

        public delegate void DialogResultHandler(int clickedButtonIndex, NonVrButton clickedButton);

        public void ShowDialog(DialogResultHandler dialogResultHandler)
        {
            gameObject.SetActive(true);

            // Resetting first cancels any running tween and clears the previous handler, so a
            // pending conceal from an earlier query cannot report its result to the new caller.
            ResetToHidden();
            this.dialogResultHandler = dialogResultHandler;
            TransitionFromHiddenToVisible();

            onQueryViewOpened?.Invoke();
        }

        public void ResetToHidden()
        {
            Initialize();
            CancelTransition();

            dialogResultHandler = null;

            screenCoverImage.enabled = false;
            // Alpha starts at 0 so the reveal fades up from transparent to the captured authored
            // alpha.
            screenCoverImage.color = screenCoverImage.color.WithAlpha(0);
            dialogRectTransform.SetLocalPose(dialogOffscreenPose);
        }
        
        private void TransitionFromHiddenToVisible()
        {
            CancelTransition();
            isAnimating = true;
            
            dialogRectTransform.gameObject.TweenLocalPose(dialogCenteredPose, dialogSettings.revealTweenDuration, dialogSettings.revealTweenType);

            // The cover is enabled when the fade starts, and isAnimating clears only when the fade
            // completes, so TryForceClose is ignored for the whole reveal.
            screenCoverImage.TweenAlpha(screenCoverAlpha, dialogSettings.revealTweenDuration,
                dialogSettings.revealTweenType).addOnStart(() =>
                screenCoverImage.enabled = true).addOnComplete(() => isAnimating = false);
        }

        private void TransitionFromVisibleToHidden(int clickedButtonIndex)
        {
            CancelTransition();
            isAnimating = true;
            
            dialogRectTransform.gameObject.TweenLocalPose(dialogOffscreenPose, dialogSettings.concealTweenDuration, dialogSettings.concealTweenType);

            screenCoverImage.TweenAlpha(0,
                    dialogSettings.concealTweenDuration, dialogSettings.concealTweenType).
                addOnComplete(() =>
                    {
                        screenCoverImage.enabled = false;

                        // A negative index marks a forced close. It hides the dialog without
                        // calling the result handler, while onQueryViewClosed still fires in both
                        // cases.
                        if (clickedButtonIndex >= 0)
                        {
                            dialogResultHandler?.Invoke(clickedButtonIndex, buttons[clickedButtonIndex]);
                        }

                        onQueryViewClosed?.Invoke();
                            
                        isAnimating = false;
                    });
        }

        private void CancelTransition()
        {
            // Cancelling also drops the pending onComplete callbacks, so an interrupted conceal
            // never invokes the handler or onQueryViewClosed.
            LeanTween.cancel(screenCoverImage.gameObject);
            LeanTween.cancel(dialogRectTransform.gameObject);

            isAnimating = false;
        }

        public void TryForceClose()
        {
            if (!isAnimating)
            {
                // Passes -1 so the close skips the result handler.
                TransitionFromVisibleToHidden(-1);
            }
        }

        public Action onQueryViewOpened;
        public Action onQueryViewClosed;
    }
}
