/*
 * Holds a reference to an animated lobby menu view; Start does no work.
 */
using Boardgame.Ui.LobbyMenu;

public class AnimatedMenuTestController : UnityEngine.MonoBehaviour
{
    public AnimatedLobbyMenuView lobbyMenuView;

    void Start()
    {
    }
}
