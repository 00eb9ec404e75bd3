/*
 * Buy button for the card shop. It shows a localized price and accepts clicks only when enabled
 * and not previewed. Visibility switches the renderer and money sign on or off without
 * deactivating the object, and highlighting does nothing.
 */
using System;
using UnityEngine;

public class CardShopBuyButton : CardShopButtonBase
{
    [SerializeField]
    private Fidelity.Localization.LocalizedText localizedText;
    
    [SerializeField]
    private TMPro.TMP_Text moneySignText;
    
    public ClickableButton clickableButton;
    public MeshRenderer buttonRenderer;

    /// <summary>
    /// Both flags feed UpdateButtonInteractable, so changing either one recomputes clickability
    /// from both; the defaults leave the button clickable.
    /// </summary>
    private bool isButtonEnabled = true;
    private bool isPreviewed = false;

    public override void SetPriceLabel(int price)
    {
        this.localizedText.SetTemplateArgument(0, $"<sprite=0> {price}");
    }

    private void Show()
    {
        // Show and Hide act on the renderer's state, so the money sign text changes only when the
        // renderer actually switches.
        if (!this.buttonRenderer.enabled)
        {
            this.buttonRenderer.enabled = true;
            this.moneySignText.enabled = true;
        }
    }

    private void Hide()
    {
        if (this.buttonRenderer.enabled)
        {
            this.buttonRenderer.enabled = false;
            this.moneySignText.enabled = false;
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
        clickableButton.enabled = isButtonEnabled && !isPreviewed;
    }

    public override void SetButtonVisible(bool buttonVisible)
    {
        if  (buttonVisible)
        {
            this.Show();
        }
        else
        {
            this.Hide();
        }
    }

    public override void SetButtonClickedCallback(Action callback)
    {
        // Replaces any earlier callback instead of adding to it.
        this.clickableButton.clickCallback = callback;
    }

    public override void SetHighlightedState(bool highlighted)
    {
    }
}
