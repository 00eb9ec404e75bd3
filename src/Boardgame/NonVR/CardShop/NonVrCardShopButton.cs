/*
 * Drives one price button in the card shop: it writes the price into every localized label and
 * keeps the button clickable only while it is enabled and not previewed. SetButtonEnabled and
 * SetIsPreviewed each store their own flag and then recompute interactability from both, so either
 * call can come first without undoing the other.
 */
using Boardgame.NonVR.Ui;
using Fidelity.Localization;
using UnityEngine;

namespace Boardgame.NonVR.CardShop
{
    public class NonVrCardShopButton : CardShopButtonBase
    {
        [SerializeField]
        private NonVrButton button;
        [SerializeField]
        private LocalizedText[] localizedTexts;

        private bool isButtonEnabled = true;
        private bool isPreviewed;

        public override void SetPriceLabel(int price)
        {
            // The price text is prefixed with the rich-text sprite at index 0, so a price of 30
            // becomes "<sprite=0> 30", passed as template argument 0.
            string priceText = $"<sprite=0> {price}";
            for (int i = 0, iCount = localizedTexts.Length; i < iCount; i++)
            {
                localizedTexts[i].SetTemplateArgument(0, priceText);
            }
        }

        public override void SetButtonEnabled(bool buttonEnabled)
        {
            isButtonEnabled = buttonEnabled;
            UpdateButtonInteractable();
        }

        public override void SetIsPreviewed(bool isPreview)
        {
            isPreviewed = isPreview;
            UpdateButtonInteractable();
        }

        private void UpdateButtonInteractable()
        {
            // Both flags must allow it: an enabled button that is previewed stays
            // non-interactable.
            button.interactable = isButtonEnabled && !isPreviewed;
        }

        public override void SetButtonVisible(bool buttonVisible)
        {
            button.gameObject.SetActive(buttonVisible);
        }

        public override void SetButtonClickedCallback(System.Action callback)
        {
            button.clickCallback = callback;
        }

        public override void SetHighlightedState(bool highlighted)
        {
            // This drives only the animator's "Selected" bool, not the EventSystem selection.
            button.animator.SetBool("Selected", highlighted);
        }
    }
}
