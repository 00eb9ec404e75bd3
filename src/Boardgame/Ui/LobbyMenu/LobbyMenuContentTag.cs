/*
 * Holds the MenuContent value assigned to this lobby object.
 */
using UnityEngine;

namespace Boardgame.Ui.LobbyMenu
{
    public class LobbyMenuContentTag : MonoBehaviour
    {
        public LobbyMenuController.MenuContent contentTag;
    }
}
