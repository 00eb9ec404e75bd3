/*
 * Non-VR button tagged with a lobby menu button id, which is None by default.
 */
using Boardgame.Ui.LobbyMenu;

namespace Boardgame.NonVR.Ui
{
    public class DesktopMenuButton : NonVrButton
    {
        public LobbyMenu.ButtonId buttonId = LobbyMenu.ButtonId.None;
    }
}
