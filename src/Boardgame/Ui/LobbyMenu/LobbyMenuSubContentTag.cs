/*
 * Holds the MenuSubContent value assigned to this lobby object.
 */
using UnityEngine;

namespace Boardgame.Ui.LobbyMenu
{
    public class LobbyMenuSubContentTag : MonoBehaviour
    {
        public LobbyMenuController.MenuSubContent subContentTag;
    }
}
