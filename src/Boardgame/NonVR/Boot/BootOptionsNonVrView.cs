/*
 * Runs the non-VR boot menu for BootOptionsController through IBootOptionsView. Show fades the
 * startup overlay out after a delay. Only then does it mark the view visible, run the caller's
 * callback, select the non-VR button and hook both buttons. A click unhooks both buttons and
 * raises BootOptionSelected once. Hide fades in the loading overlay and calls back 0.2 seconds
 * after the fade ends. EnableLaunchInVrButton switches the VR button's interactable state and
 * moves the default selection to match.
 */
using System;
using Boardgame.Boot;
using Boardgame.NonVR.Ui;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace Boardgame.NonVR.Boot
{
    public class BootOptionsNonVrView : MonoBehaviour, IBootOptionsView
    {

        [SerializeField] private float showAnimationTime = 0.75f;
        [SerializeField] private float hideAnimationTime = 1f;
        [SerializeField] private float fadeOutAnimationDelay = 0.5f;
        [SerializeField] private LeanTweenType showAnimationType = LeanTweenType.linear;
        [SerializeField] private LeanTweenType hideAnimationType = LeanTweenType.linear;
        
        [SerializeField] private NonVrButton vrBootButton;
        [SerializeField] private NonVrButton nonVrBootButton;

        [SerializeField] private DefaultSelection defaultSelectionNonVR;
        [SerializeField] private DefaultSelection defaultSelectionVR;
        
        [SerializeField] private CanvasGroup overlayInit;
        [SerializeField] private CanvasGroup overlayLoading;
        [SerializeField] private Image backgroundImage;
        private Material backgroundMat;
        
        public event Action<BootOptionType> BootOptionSelected;
        public bool IsVisible { get; set; }

        private void Awake()
        {
            overlayLoading.gameObject.SetActive(false);
            
            overlayInit.alpha = 1f;
            overlayInit.gameObject.SetActive(true);
            
            IsVisible = false;
            
            // The background uses its own copy of the material, so changes to it do not reach the
            // shared asset or other images.
            backgroundMat = new Material(backgroundImage.material);
            backgroundImage.material = backgroundMat;
        }

        public void Show(Action onComplete)
        {
            overlayLoading.gameObject.SetActive(false);
            overlayInit.alpha = 1;
            overlayInit.gameObject.SetActive(true);
            
             // With the defaults, the overlay stays opaque for 0.5 seconds and then fades to clear
             // over 0.75 seconds.
             LeanTween.value(0f, 1f, showAnimationTime)
                 .setDelay(fadeOutAnimationDelay)
                 .setOnUpdate(t => { overlayInit.alpha = Mathf.LerpUnclamped(1f, 0f, t); })
                 .setOnComplete(() =>
                 {
                     IsVisible = true;
                     overlayInit.gameObject.SetActive(false);
                     onComplete?.Invoke();
            
                     defaultSelectionNonVR.ApplyDefaultSelectable(true);
                     // Buttons are hooked only after the fade ends, so clicks during the show
                     // animation select nothing.
                     vrBootButton.clickCallback += OnVrBootOptionSelected;
                     nonVrBootButton.clickCallback += OnNonVrBootOptionSelected;
                 })
                 .setEase(showAnimationType);
        }

        public void Hide(Action onComplete)
        {
            // Cleared at once rather than at the end of the fade; the controller's presence
            // polling loop stops on this flag.
            IsVisible = false;
            
            overlayLoading.alpha = 0f;
            overlayLoading.gameObject.SetActive(true);
            LeanTween.value(0f, 1f, hideAnimationTime)
                .setOnUpdate(t => { overlayLoading.alpha = Mathf.LerpUnclamped(0f, 1f, t); })
                .setOnComplete(() =>
                {
                    { 
                        LeanTween.delayedCall(0.2f, () =>
                        {
                            onComplete?.Invoke(); 
                        });
                    }
                })
                .setEase(hideAnimationType);
        }
        
        /// <summary>
        /// Acts only when the state actually changes, so repeated calls from the polling loop do
        /// not keep resetting the selection. Enabling moves the selection to the VR button;
        /// disabling moves it back to the non-VR button.
        /// </summary>
        public void EnableLaunchInVrButton(bool enable)
        {
            if (enable && !vrBootButton.interactable)
            {
                vrBootButton.interactable = true;
                defaultSelectionVR.ApplyDefaultSelectable(true);
            }
            else if (!enable && vrBootButton.interactable)
            {
                vrBootButton.interactable = false;
                defaultSelectionNonVR.ApplyDefaultSelectable(true);
            }
        }

        private void OnVrBootOptionSelected()
        {
            SelectBootOption(BootOptionType.VR);
        }
        
        private void OnNonVrBootOptionSelected()
        {
            SelectBootOption(BootOptionType.NonVR);
        }

        /// <summary>
        /// Both callbacks are removed before the event fires, so a second click gives no further
        /// selection until Show runs again.
        /// </summary>
        private void SelectBootOption(BootOptionType bootOptionType)
        {
            vrBootButton.clickCallback -= OnVrBootOptionSelected;
            nonVrBootButton.clickCallback -= OnNonVrBootOptionSelected;

            BootOptionSelected?.Invoke(bootOptionType);
        }
    }
}
