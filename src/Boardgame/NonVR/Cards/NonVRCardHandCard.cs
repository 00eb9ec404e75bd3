/*
 * Wraps one card in the non-VR hand. It builds the card's NonVRCard from the child Card2DGUI and
 * shows or hides the card together with a blurred mask image behind it. It also animates that
 * mask's colour on selection. Selecting tweens the mask to the selection colour, and when that
 * tween completes it starts an endlessly repeating pulse of the blue and alpha channels.
 * Deselecting cancels any tween on the mask and fades it back to a half-transparent black shadow.
 * Initialize must run before SetVisible, because SetVisible reads Card.
 */
using Boardgame.Data;
using Fidelity.Singleton;
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.NonVR.Cards
{
    public class NonVRCardHandCard : MonoBehaviour
    {
        internal NonVRCard Card { get; private set; }

        [SerializeField]
        private Image blurredMaskImage;

        [SerializeField]
        private Card2DGUI card2DGui;

        /// <summary>
        /// Built once in Awake and passed to every LeanTween call below, so the tweens reuse these
        /// delegate instances instead of wrapping the methods on each call.
        /// </summary>
        private System.Action startPulsingSelectedAnimationDelegate;
        private System.Action<float> updatePulsingSelectedAnimationDelegate;
        private System.Action<Color> updateBlurredMaskImageColorDelegate;
        /// <summary>
        /// Last state applied by SetSelected; it starts false, so a first SetSelected(false) does
        /// nothing.
        /// </summary>
        private bool selectedDisplay;

        private const float CardSelectionAnimationTime = 0.08f;

        private static readonly Color CardShadowColor = new Color(0.0f, 0.0f, 0.0f, 0.5f);
        private static readonly Color CardSelectionInitialColor = new Color(0.0f, 1.0f, 0.7f, 0.7f);

        private void Awake()
        {
            startPulsingSelectedAnimationDelegate = new System.Action(StartPulsingSelectedAnimation);
            updatePulsingSelectedAnimationDelegate = new System.Action<float>(UpdatePulsingSelectedAnimation);
            updateBlurredMaskImageColorDelegate = new System.Action<Color>(UpdateBlurredMaskImageColor);
        }

        /// <summary>
        /// Card stays null until this runs, so SetVisible and any other caller that reads Card
        /// depends on this call first.
        /// </summary>
        public void Initialize(int indexInHand)
        {
            Card = NonVRCard.BuildCardOnHand(card2DGui.gameObject, indexInHand);

            Card.SetVisible(true);
        }

        public void SetVisible(bool visible)
        {
            blurredMaskImage.enabled = visible;

            Card.SetVisible(visible);
        }

        public void SetSelected(bool selected)
        {
            // Skipping an unchanged state keeps a running selection fade or pulse from being
            // restarted from scratch by repeated calls.
            if (selected == selectedDisplay)
            {
                return;
            }

            if (selected)
            {
                TransitionToSelectedState();
            }
            else
            {
                TransitionToDeselectedState();
            }

            selectedDisplay = selected;
        }

        public void CenterAtPosition(Vector3 screenPosition)
        {
            // The offset is minus half the rect height along local y, converted by TransformVector
            // so scale and rotation apply. For example, height 200 with no scale or rotation gives
            // (0, -100, 0), so the rect lands 100 units below screenPosition.
            RectTransform rectTransform = (RectTransform)transform;
            Vector3 centerOffset = rectTransform.TransformVector(new Vector3(0.0f, rectTransform.rect.height * -0.5f, 0.0f));

            rectTransform.position = screenPosition + centerOffset;
        }

        public Vector3 GetCenterOffset()
        {
            // Same offset that CenterAtPosition adds, returned so callers can account for it
            // themselves.
            RectTransform rectTransform = (RectTransform)transform;
            Vector3 centerOffset = rectTransform.TransformVector(new Vector3(0.0f, rectTransform.rect.height * -0.5f, 0.0f));
            return centerOffset;
        }

        private void TransitionToSelectedState()
        {
            var maskObject = blurredMaskImage.gameObject;

            // Cancelling first stops a running fade or pulse from writing the colour at the same
            // time as the new tween.
            LeanTween.cancel(maskObject);
            // Starting from the current colour lets an interrupted deselect continue without a
            // jump. Completion hands over to the pulse.
            LeanTween.value(maskObject, blurredMaskImage.color, CardSelectionInitialColor, CardSelectionAnimationTime)
                .setEase(LeanTweenType.easeOutCubic)
                .setOnUpdate(updateBlurredMaskImageColorDelegate)
                .setOnComplete(startPulsingSelectedAnimationDelegate);
        }

        private void TransitionToDeselectedState()
        {
            var maskObject = blurredMaskImage.gameObject;

            // This also cancels the pulse, and there is no completion step, so the mask rests at
            // the shadow colour.
            LeanTween.cancel(maskObject);
            LeanTween.value(maskObject, blurredMaskImage.color, CardShadowColor, CardSelectionAnimationTime)
                .setEase(LeanTweenType.easeOutCubic)
                .setOnUpdate(updateBlurredMaskImageColorDelegate);
        }

        private void StartPulsingSelectedAnimation()
        {
            var maskObject = blurredMaskImage.gameObject;

            // With callOnComplete false, the just-finished selection tween is removed without
            // firing its completion again.
            LeanTween.cancel(maskObject, false);
            // Runs 0 to 10 over 10 seconds, so t grows one unit per second. A repeat count of -1
            // loops until the mask's tweens are cancelled.
            LeanTween.value(maskObject, 0.0f, 10.0f, 10.0f)
                .setOnUpdate(updatePulsingSelectedAnimationDelegate)
                .setRepeat(-1);
        }

        private void UpdatePulsingSelectedAnimation(float t)
        {
            Color initialColor = CardSelectionInitialColor;

            // Maps sin(πt) from [-1, 1] to [0, 1], a 2-unit cycle. At t = 0 the factor is 0.5 and
            // blue is 0.85; at t = 0.5 blue is 1.0; at t = 1.5 blue is back to 0.7.
            float blueFactor = (Mathf.Sin(Mathf.PI * t) + 1.0f) * 0.5f;
            float blueChannel = Mathf.LerpUnclamped(initialColor.b, 1.0f, blueFactor);

            // This factor ranges from -0.5 to 1.5, and LerpUnclamped lets alpha go past both ends:
            // 0.7 - 0.15 = 0.55 at the low end and 0.7 + 0.45 = 1.15 at the high end. At t = 0 it
            // is 0.5, giving an alpha of 0.85.
            float alphaFactor = Mathf.Sin(3.7699115f * t) + 0.5f;
            float alphaChannel = Mathf.LerpUnclamped(initialColor.a, 1.0f, alphaFactor);

            Color pulseColor = new Color(initialColor.r, initialColor.g, blueChannel, alphaChannel);
            UpdateBlurredMaskImageColor(pulseColor);
        }

        private void UpdateBlurredMaskImageColor(Color color)
        {
            blurredMaskImage.color = color;
        }

        /// <summary>
        /// Preview cards are drawn through the card GUI's inactive rendering.
        /// </summary>
        public void SetIsPreview(bool isPreview)
        {
            card2DGui.RenderAsInactive(isPreview);
        }
    }
}
