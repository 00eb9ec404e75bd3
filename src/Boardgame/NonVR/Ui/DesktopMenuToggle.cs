/*
 * Non-VR toggle tagged with a lobby menu button id, with optional manual handling of value
 * changes.
 */
using Boardgame.Ui.LobbyMenu;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Boardgame.NonVR.Ui
{
    public class DesktopMenuToggle : NonVrToggle
    {
        public LobbyMenu.ButtonId buttonId = LobbyMenu.ButtonId.None;
        public bool allowAutoDeselect = true;

        public bool manualSelect = false;

        /// <summary>
        /// With manualSelect on, a value change that happens while the pointer is not over the
        /// button goes straight to ToggleButton instead of the base handling.
        /// </summary>
        protected override void OnValueChanged(bool isToggle)
        {
            if (manualSelect && !isPointerOverButton)
            {
                ToggleButton(isToggle, true);
            }
            else
            {
                base.OnValueChanged(isToggle);
            }

        }
    }
}
