/*
 * Shows hoverObject while the button reports hover and hides it when the button returns to its
 * regular state; every other button callback does nothing.
 */
using Prototyping.Gui;
using UnityEngine;

public class ProgressionItemHoverEffect : MonoBehaviour, IButtonEffect
{
    /// <summary>
    /// Must be assigned, since both the hover and regular callbacks use it.
    /// </summary>
    public GameObject hoverObject;
    
    #region IButtonEffect Methods
    public void Init() {}

    public void OnButtonDisable() {}

    public void OnButtonDown() {}

    public void OnButtonEnable() {}

    public void OnButtonHover(IButtonEffect.ControllerHandedness h)
    {
        hoverObject.SetActive(true);
    }

    public void OnButtonOther() {}

    public void OnButtonRegular()
    {
        hoverObject.SetActive(false);
    }

    public void OnClicked(IButtonEffect.ControllerHandedness h) {}
    
    #endregion
}
