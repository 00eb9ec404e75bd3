/*
 * Drives a desktop tutorial panel that shows a headline, glyph-formatted body text, an optional
 * image and an optional button. Awake clears both texts, hides the button and puts the panel at x
 * 220. ShowGUI then tweens it to x -230 to show it or to x 230 to hide it. A click runs a wrapper
 * set by SetButtonCallback, which hides the panel and then runs the caller's action. Hiding the
 * panel also clears the button callback.
 */
using System;
using Boardgame.NonVR.Ui;
using Fidelity.Localization;
using Fidelity.UnityMisc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.NonVR
{
    public class DesktopTutorialCurrentGoalDisplay : MonoBehaviour
    {
        [SerializeField] private LocalizedText textLocalizer;
        [SerializeField] private int textAreaBottomOffsetWithoutButton = 28;
        [SerializeField] private int textAreaBottomOffsetWithButton = 95;
        [SerializeField] private DesktopTutorialGlyphManager glyphManager;
        [SerializeField] private TextMeshProUGUI headline;
        [SerializeField] private Image image;
        [SerializeField] public OnboardingGamepadControlPromptView gamepadControlPrompts;
        [SerializeField] private NonVrButton button;
        RectTransform rectTrans;
        RectTransform textRectTransform;

        bool isShowing;
        public bool IsShowing { get { return isShowing; } }

        void Awake()
        {
            // Cached before the calls below so that ShowButton(false) can already set the text
            // area's bottom inset; ShowButton skips the inset while this is null.
            textRectTransform = textLocalizer.GetComponent<RectTransform>();
            SetHeadline("");
            SetText("");
            ShowButton(false);

            rectTrans = Find.ComponentOnGameObject<RectTransform>(this);
            rectTrans.anchoredPosition = new Vector2(220, rectTrans.anchoredPosition.y);
        }

        public void ShowGUI(bool show)
        {
            // A repeated call with the same value returns here, so no second tween starts. A hide
            // while already hidden also leaves the button callback in place.
            if (isShowing == show) { return; }

            isShowing = show;

            LeanTween.moveX(rectTrans, show ? -230 : 230, 0.4f).setEase(LeanTweenType.easeOutSine);

            if (!show)
            {
                // A stale action cannot fire after the panel hides, so SetButtonCallback has to be
                // called again for the next time the panel is shown.
                button.clickCallback = null;
            }
        }

        public void SetGlyphsFromAction(global::Onboarding.TutorialAction tutorialAction)
        {
            glyphManager.SetGlyphsFromAction(tutorialAction);
        }

        public void SetText(string text)
        {
            textLocalizer.ShowRawText(glyphManager.FormatTextWithGlyphs(text));
        }

        public void SetHeadline(string text)
        {
            headline.SetText(text);
        }

        public void ShowImage(bool show)
        {
            image.gameObject.SetActive(show);
        }

        public void SetImage(Sprite sprite)
        {
            image.sprite = sprite;
        }

        public void ShowButton(bool show)
        {
            button.gameObject.SetActive(show);
            if (textRectTransform != null)
            {
                var offsetMin = textRectTransform.offsetMin;
                // The bottom inset is larger with the button showing (95 against 28 with the
                // serialized defaults), so the text stops above the button.
                offsetMin.y = show ? textAreaBottomOffsetWithButton : textAreaBottomOffsetWithoutButton;
                textRectTransform.offsetMin = offsetMin;
            }
        }

        public void SetButtonSelectionState(bool isSelected)
        {
            if (button.isActiveAndEnabled)
            {
                button.animator.SetBool("Selected", isSelected);
            }
        }

        public bool TryPressButton()
        {
            // Returns true whenever the button is active and enabled, whether or not a callback is
            // set.
            if (button.isActiveAndEnabled)
            {
                button.clickCallback?.Invoke();
                return true;
            }
            return false;
        }

        public void SetButtonCallback(Action buttonCallback)
        {
            if (buttonCallback != null)
            {
                // ShowGUI(false) runs before the caller's action and clears clickCallback first.
                // The action can therefore install a new callback, and that callback stays in
                // place.
                this.button.clickCallback = () =>
                {
                    ShowGUI(false);
                    buttonCallback();
                };
            }
            else
            {
                this.button.clickCallback = null;
            }
        }
    }
}
