using Boardgame;
using Boardgame.Ui.LobbyMenu;
using UnityEngine;

/// <summary>
/// The menu room: shows and hides the lobby menu, gates its user input and writes the current room
/// code onto every room code sign.
/// </summary>
public class Lobby : MonoBehaviour
{
    public GameStateMachine gameStateMachine;

    private GameContext gameContext;
    private GameObject lobbyMenu;
    private BehindBackLobbyGUI behindBackLobbyGUI;
    private LobbyMenuController lobbyMenuController;

    public void Init(GameContext gameContext, GameObject lobbyMenu, BehindBackLobbyGUI behindBackLobbyGUI, LobbyMenuController lobbyMenuController)
    {
        this.gameContext = gameContext;
        this.lobbyMenu = lobbyMenu;
        this.behindBackLobbyGUI = behindBackLobbyGUI;
        this.lobbyMenuController = lobbyMenuController;
    }

    public void Show()
    {
        lobbyMenu.SetActive(true);
        behindBackLobbyGUI.gameObject.SetActive(true);
        if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
        {
            Boardgame.NonVR.Ui.GlobalCanvasSystem.SetState(Boardgame.NonVR.Ui.NonVrCanvasState.Lobby);
        }
    }

    public void HideMenu()
    {
        lobbyMenu.SetActive(false);
        behindBackLobbyGUI.gameObject.SetActive(false);
    }

    public void EnableUserInput()
    {
        lobbyMenuController.acceptUserInput = true;
    }

    public void DisableUserInput()
    {
        lobbyMenuController.acceptUserInput = false;
    }

    /// <summary>
    /// The code is shown in clear only when the user settings allow it; hidden signs still keep it
    /// for copying.
    /// </summary>
    public void SetRoomCodeSigns(string roomCode)
    {
        bool visible = gameContext.userSettingsController.ShowRoomCode;
        foreach (RoomCodeView sign in FindObjectsOfType<RoomCodeView>(true))
        {
            sign.SetRoomCode(roomCode, visible);
        }
    }
}
