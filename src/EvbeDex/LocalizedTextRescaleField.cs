using Fidelity.Localization;
using TMPro;
using UnityEngine;

namespace EvbeDex
{
    /// <summary>
    /// It's basically the same as just using LocalizedText, but with any string that goes onto it, it rescales the text box appropriately
    /// </summary>
    [DisallowMultipleComponent]
    public class LocalizedTextRescaleField : LocalizedText
    {
        [Header("Text Field Settings")]
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private TMP_Text textField;//Can be replaced with input if need be
        [Tooltip("How much padding to put on the ends of the text field, divided evenly between them")]
        [SerializeField] private float widthAdjustment;
        

        public override void Refresh()
        {
            base.Refresh();
            
            //This can get called very early in some cases, which NREs, this prevents that
            if (this == null)
            {
                return;
            }
            textField.ForceMeshUpdate();
            // The width never drops below 30, even for empty text.
            float width = Mathf.Clamp(textField.textBounds.size.x, 30, float.PositiveInfinity);
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width + widthAdjustment);
        }
    }
}
