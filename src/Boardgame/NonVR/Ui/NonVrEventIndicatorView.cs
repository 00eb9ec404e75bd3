/*
 * Shows one timed popup at a time, either for a skipped turn or for a player death. Each popup
 * activates its GameObject, fades the shared CanvasGroup in, holds it, fades it out and then
 * deactivates the popup, all from a coroutine kept in activeAnimation. A new popup first stops
 * that coroutine, cancels the group's tweens and hides the previous popup. HideAllPopups stops
 * everything at once and sets the alpha to zero.
 */
using Boardgame.Ui;
using Fidelity.Localization;
using UnityEngine;
using System.Collections;

namespace Boardgame.NonVR.Ui
{
    public class NonVrEventIndicatorView : BaseEventIndicatorView
    {
        [Header("Skip Turn Effect Popup")]
        [SerializeField] GameObject skipTurnPopup;
        [SerializeField] UnityEngine.UI.Image skipTurnStatusIcon;
        [SerializeField] LocalizedText skipTurnReasonLocalizer;
        [SerializeField] TMPro.TMP_Text skipTurnReasonText;
        
        [Header("Death Popup")]
        [SerializeField] GameObject deathPopup;
        
        [Header("Animation Settings")]
        [SerializeField] float fadeInTime = 0.25f;
        [SerializeField] float holdVisibleTime = 2f;
        [SerializeField] float fadeOutTime = 0.5f;
        
        
        /// <summary>
        /// The popup currently or most recently shown, hidden when a new one replaces it.
        /// </summary>
        GameObject lastPopup;
        CanvasGroup popupGroup;
        /// <summary>
        /// Kept after the coroutine ends. OnEnable restarts it, which resumes a stopped animation
        /// where it left off; a finished enumerator ends at once.
        /// </summary>
        IEnumerator activeAnimation;

        void Awake()
        {
            // Expects a CanvasGroup on this same object; the fades and HideAllPopups act on it.
            popupGroup = GetComponent<CanvasGroup>();
        }

        void OnEnable()
        {
            if (activeAnimation != null)
            {
                StartCoroutine(activeAnimation);
            }
        }

        public override void ShowStatusCondition(VisualStatusEffectData effectData)
        {
            skipTurnStatusIcon.sprite = effectData.image;
            skipTurnReasonLocalizer.ShowString(effectData.label);
            skipTurnReasonText.color = effectData.color;
            ShowPopup(skipTurnPopup);
        }

        public override void ShowPlayerDeath()
        {
            ShowPopup(deathPopup);
        }

        void ShowPopup(GameObject popup)
        {
            // Coroutines can't be started on an inactive object, so a popup requested while this
            // view is hidden is dropped.
            if (popup == null || !gameObject.activeInHierarchy)
            {
                return;
            }
            if (lastPopup != null)
            {
                if (activeAnimation != null)
                {
                    StopCoroutine(activeAnimation);
                }
                // Cancels the fades on the group so the new fade-in doesn't compete with a
                // fade-out still running from the old popup.
                LeanTween.cancel(popupGroup.gameObject);
                lastPopup.SetActive(false);
            }

            popup.SetActive(true);
            lastPopup = popup;
            
            activeAnimation = AnimatePopup(popup);
            StartCoroutine(activeAnimation);
        }

        IEnumerator AnimatePopup(GameObject targetPopup)
        {
            // The fade tweens are only cancelled when a new popup replaces this one, so a fade may
            // still finish after a disable or hide.
            LeanTween.alphaCanvas(popupGroup, 1f, fadeInTime);
            
            // The wait includes fadeInTime, so the hold starts once the fade-in ends; with the
            // defaults of 0.25 s and 2 s plus a 0.5 s fade-out, a popup lasts about 2.75 s.
            yield return new WaitForSeconds(fadeInTime + holdVisibleTime);
            
            LeanTween.alphaCanvas(popupGroup, 0f, fadeOutTime);
            yield return new WaitForSeconds(fadeOutTime);
            targetPopup.SetActive(false);
            yield return null;
        }

        public override void HideAllPopups()
        {
            if (activeAnimation != null)
            {
                StopCoroutine(activeAnimation);
                activeAnimation = null;
            }
            // Handles the case where no popup has been shown yet or the last one was already
            // cleared.
            lastPopup?.SetActive(false);
            lastPopup = null;
            popupGroup.alpha = 0f;
        }
    }
}
