/*
 * Shows the mana held by a CardPowder as a fill meter and adds a discard mode. Initialize
 * subscribes OnValueChanged to the powder's change callback, and the queued fills run through the
 * base class's Tick. ShowDiscard and HideDiscard swap the default and discard groups, scale the
 * meter up or back, and set the preview amount. While discarding, Tick enlarges the meter further
 * whenever the cursor is over the discard target rect. Display and preview updates are merged into
 * one rich-text line for the discard group.
 */
using System;
using Fidelity.VectorExtensions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Boardgame.NonVR.Ui
{
    public class NonVrFillableMeterMana : NonVrFillableMeterBase
    {
        [SerializeField] TMP_Text discardFractionText;

        [SerializeField] GameObject defaultGroup;
        [SerializeField] GameObject discardGroup;

        [SerializeField] RectTransform discardTargetRect;
        
        [SerializeField] Color refundColor;
        
        /// <summary>
        /// Starts true so that the HideDiscard call in Initialize passes its early return and
        /// actually resets the groups, scale and preview.
        /// </summary>
        bool discarding = true;

        CardPowder cardPowder;
        
        /// <summary>
        /// The same delegate instance is added in Initialize and removed in OnDestroy.
        /// </summary>
        CardPowder.PowderChangedCallback powderChangedDelegate;

        //To understand whether has action in progress on scale manipulation
        bool hovering;

        string discardFractionString = "";
        string discardRefundString = "";

        protected override bool CanShowPreview => discarding;
        protected override int MaximumValueRange => 100;
        
        //scale animations
        Vector3 initialScale;
        Vector3 activeScale;
        Vector3 hoverScale;
        
        //Amount to multiply with initialScale
        const float activeScaleFactor = 1.075f;
        const float hoverScaleFactor = 1.125f;

        protected override void Awake()
        {
            powderChangedDelegate = OnValueChanged;
            // base.Awake writes DisplayValue and PreviewValue, which already call this class's
            // overrides and fill in the discard text.
            base.Awake();

            initialScale = transform.localScale;
            // Example: a scale of 1 becomes 1.075 while discarding and 1.125 while hovered.
            activeScale = initialScale * activeScaleFactor;
            hoverScale = initialScale * hoverScaleFactor;
        }
        
        public void Initialize(CardPowder cardPowder)
        {
            this.cardPowder = cardPowder;
            
            this.cardPowder.OnPowderChanged += powderChangedDelegate;
            //Must start closed since it's the manas "default state"
            HideDiscard();
        }

        private void OnDestroy()
        {
            this.cardPowder.OnPowderChanged -= powderChangedDelegate;
        }

        public void ShowDiscard(float value)
        {
            discarding = true;
            
            // discarding is set first, so CanShowPreview is true and the preview bar sits on top
            // of the current fill.
            PreviewValue = value;
            transform.localScale = activeScale;

            defaultGroup.SetActive(false);
            discardGroup.SetActive(true);
        }

        public void HideDiscard(bool preservePreview = false)
        {
            // Repeated calls do nothing, so the groups, scale and preview are reset only once per
            // discard session.
            if (!discarding)
            {
                return;
            }
            
            discarding = false;
            
            discardGroup.SetActive(false);
            defaultGroup.SetActive(true);
            transform.localScale = initialScale;
            
            if (!preservePreview)
            {
                // Because discarding is already false, a 0 preview sets the preview fill to 0
                // rather than to the display value.
                PreviewValue = 0f;
            }
        }

        //Logic to handle the scale changes regarding cursor position over the mana meter
        public bool DetectCursorOverDiscard(Vector3 screenPosition)
        {
            var cam = Prototyping.RG.ActiveCamera;
            // A null camera makes the conversion treat the point as screen-space overlay; the
            // active camera only supplies its near clip plane.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(discardTargetRect,
                screenPosition.WithZ(cam.nearClipPlane), null, out var localPoint))
            {
                return discardTargetRect.rect.Contains(localPoint);
            }
            return false;
        }
        
        public override void Tick()
        {
            if (discarding)
            {
                //Handle Mana Discard hover animation
                if (DetectCursorOverDiscard(NonVrInput.MousePosition))
                {
                    // The hovering flag limits scale writes to the moments when the cursor enters
                    // or leaves.
                    if (!hovering)
                    {
                        transform.localScale = hoverScale;
                        hovering = true;
                    }
                }
                else if (hovering)
                {
                    transform.localScale = activeScale;
                    hovering = false;
                }
            }
            base.Tick();
        }

        protected override void OnDisplayValueUpdated(string newValue)
        {
            discardFractionString = newValue;
            UpdateDiscardText();
        }

        protected override void OnPreviewValueUpdated(string newValue)
        {
            discardRefundString = newValue;
            UpdateDiscardText();
        }
        private void UpdateDiscardText()
        {
            // Example output: "40/100 <color=#RRGGBB> +25</color>", where the fraction comes from
            // DisplayValue and the refund amount from PreviewValue.
            discardFractionText.text = $"{discardFractionString} <color=#{ColorUtility.ToHtmlStringRGB(refundColor)}> +{discardRefundString}</color>";
            discardFractionText.ForceMeshUpdate();
        }
    }
}
