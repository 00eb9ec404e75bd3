/*
 * Forwards button events from a name tag to its HandTurnIndicator. Hovering shows that tag's text
 * and may start a skip, and returning to the regular state hides the hover texts; other button
 * events do nothing.
 */
using UnityEngine;
using Prototyping.Gui;
using Boardgame;

public class HandTurnIndicatorHover : MonoBehaviour, IButtonEffect
{
    [SerializeField] NameTag nameTag;
    public void Init()
    {
    }

    public void OnButtonDisable()
    {
    }

    public void OnButtonDown()
    {
    }

    public void OnButtonEnable()
    {
    }

    public void OnButtonHover(IButtonEffect.ControllerHandedness h)
    {
        // Inactive tags are ignored so hidden ring slots don't raise labels.
        if (nameTag != null && nameTag.handTurnIndicator != null && nameTag.isActiveAndEnabled)
        {
            nameTag.handTurnIndicator.ShowHoverText(nameTag);
        }
    }

    public void OnButtonOther()
    {
    }

    public void OnButtonRegular()
    {
        if (nameTag != null && nameTag.handTurnIndicator != null && nameTag.isActiveAndEnabled)
        {
            nameTag.handTurnIndicator.HideHoverTexts();
        }
    }

    public void OnClicked(IButtonEffect.ControllerHandedness h)
    {
    }
}
