/*
 * An IButtonEffect that only raises Clicked with itself when clicked; every other callback is
 * empty. ToggleButtonsGroup subscribes to it to reset its members to their defaults.
 */
using Prototyping.Gui;
using UnityEngine;

namespace Boardgame.Ui
{
    public class ToggleResetButton : MonoBehaviour, IButtonEffect
    {
        public delegate void ClickedDelegate(ToggleResetButton resetButton);
        public event ClickedDelegate Clicked;

        public void Init() {}

        public void OnButtonDisable() {}

        public void OnButtonDown() {}

        public void OnButtonEnable() {}

        public void OnButtonHover(IButtonEffect.ControllerHandedness h) {}

        public void OnButtonOther() {}

        public void OnButtonRegular() {}

        public void OnClicked(IButtonEffect.ControllerHandedness h)
        {
            Clicked?.Invoke(this);
        }
    }
}
