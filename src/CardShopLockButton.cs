/*
 * Implements the shop lock toggle with a clickable button, a localized label and a lock icon. Init
 * registers the button with an empty handler, and SetButtonClickedCallback later swaps in the real
 * action by overwriting clickCallback. Visibility switches the button's renderer and the label on
 * and off but leaves the lock icon to SetIsLocked.
 */
using System;
using Fidelity.Localization;
using TMPro;
using UnityEngine;

public class CardShopLockButton : CardShopLockButtonBase {
    [SerializeField] private LocalizedText localizedText;
    [SerializeField] private ClickableButton clickableButton;
    [SerializeField] private MeshRenderer buttonRenderer;
    [SerializeField] private GameObject lockIcon;

    public void Init() {
        clickableButton.InitButton(0, "", () => { }, false);
    }

    private void Show() {
        if (!buttonRenderer.enabled) {
            buttonRenderer.enabled = true;
        }
        
        localizedText.gameObject.SetActive(true);
    }

    private void Hide() {
        if (buttonRenderer.enabled) {
            buttonRenderer.enabled = false;
        }
        
        localizedText.gameObject.SetActive(false);
    }

    public override void SetIsLocked(bool isLocked) {
        // The label names the action a click would take: locked shows the unlock text, unlocked
        // shows the lock text, and the icon appears only while locked.
        localizedText.ShowString(isLocked ? "PVP/merchant/unlock" : "PVP/merchant/lock");
        lockIcon.SetActive(isLocked);
    }

    public override void SetButtonVisible(bool buttonVisible) {
        if (buttonVisible) {
            Show();
        } else {
            Hide();
        }
    }

    public override void SetButtonClickedCallback(Action callback) {
        clickableButton.clickCallback = callback;
    }
}
