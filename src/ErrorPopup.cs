/*
 * Popup with one button and two localized texts. Show and Hide switch the whole object on and off,
 * and the properties forward directly to the button's callback and the texts.
 */
using Fidelity.Localization;
using UnityEngine;

public class ErrorPopup : MonoBehaviour
{
    public ClickableButton button;
    public LocalizedText statusText;
    public LocalizedText descriptionText;

    virtual public void Hide()
    {
        gameObject.SetActive(false);
    }

    virtual public void Show()
    {
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Reads and writes the button's own callback, so setting it replaces any earlier one.
    /// </summary>
    virtual public System.Action ButtonClickCallback
    {
        get => button.clickCallback;
        set => button.clickCallback = value;
    }

    virtual public GameObject GetButton => button.gameObject;

    /// <summary>
    /// Write-only; the value is handed to ShowString.
    /// </summary>
    virtual public string StatusText
    {
        set { statusText.ShowString(value); }
    }

    virtual public string DescriptionText
    {
        set { descriptionText.ShowString(value); }
    }
}
