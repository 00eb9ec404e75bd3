/*
 * Abstract contract for card shop buttons: a price label, enabled, visible, preview and highlight
 * states, and a click callback, each implemented by subclasses.
 */
using System;
using TMPro;

public abstract class CardShopButtonBase : UnityEngine.MonoBehaviour
{
    public abstract void SetPriceLabel(int price);
    public abstract void SetButtonEnabled(bool buttonEnabled);
    public abstract void SetButtonVisible(bool buttonVisible);
    public abstract void SetIsPreviewed(bool isPreviewed);
    public abstract void SetButtonClickedCallback(Action callback);
    public abstract void SetHighlightedState(bool highlighted);
}
