/*
 * Drives a NonVR button as the card shop lock control. Visibility and the click callback pass
 * straight to the button, and the lock state switches every localized label and the lock icon.
 */
using System;
using Boardgame.NonVR.Ui;
using Fidelity.Localization;
using UnityEngine;

public class NonVrCardShopLockButton : CardShopLockButtonBase
{
    public NonVrButton button;

    [SerializeField]
    private LocalizedText[] localizedTexts;
    [SerializeField]
    private GameObject lockIcon;

    public override void SetButtonVisible(bool buttonVisible)
    {
        button.gameObject.SetActive(buttonVisible);
    }

    public override void SetButtonClickedCallback(Action callback)
    {
        button.clickCallback = callback;
    }

    public override void SetIsLocked(bool isLocked)
    {
        foreach (var text in localizedTexts)
        {
            // Labels show the unlock key while locked and the lock key otherwise, and the icon
            // follows the same flag.
            text.ShowString(isLocked ? "PVP/merchant/unlock" : "PVP/merchant/lock");
        }

        lockIcon.SetActive(isLocked);
    }
}
