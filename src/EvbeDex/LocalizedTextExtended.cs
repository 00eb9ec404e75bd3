using Fidelity.Localization;
using TMPro;
using UnityEngine;

namespace EvbeDex
{
    /// <summary>
    /// A LocalizedTextAppendRaw that also rescales the text box to fit whatever text is shown on it
    /// </summary>
    [DisallowMultipleComponent]
    public class LocalizedTextExtended : LocalizedTextAppendRaw
    {
        [Header("Text Field Settings")]
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private TMP_Text textField;//Can be replaced with input if need be
        [SerializeField] private float widthAdjustment;


        public override void Refresh()
        {
            base.Refresh();
            Rescale();
        }

        /// <summary>
        /// Sizes the box to the text width, with a minimum of 30, plus widthAdjustment.
        /// </summary>
        private void Rescale()
        {
            //This can get called very early in some cases, which NREs, this prevents that
            if (this == null)
            {
                return;
            }
            // Forces a mesh update so textBounds reflects the text that was just set.
            textField.ForceMeshUpdate();
            float width = Mathf.Clamp(textField.textBounds.size.x, 30, float.PositiveInfinity);
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width + widthAdjustment);
        }

        public override void ShowString(string stringID)
        {
            base.ShowString(stringID);
            Rescale();
        }

        public override void ShowRawText(string text)
        {
            base.ShowRawText(text);
            Rescale();
        }
    }
}
