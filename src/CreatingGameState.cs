/*
 * Creates a network room for a new game and, once the room is joined, hands the state machine to
 * the shared new-game setup. Enter builds the room options and creates the room at once, or
 * connects first and creates it from OnConnectedAndJoinedLobby. The canGoBackToMenu flag stays
 * true until a room or disconnect callback clears it. While it is true, a back-to-menu request
 * cancels to the menu and those callbacks do nothing.
 */
using Boardgame;
using Photon.Pun;
using Photon.Realtime;

public class CreatingGameState : GameState
{
    public const int PVP_MAX_PLAYERS = 4;

    public const int COOP_MAX_PLAYERS = 2;

    private GameStateMachine gsm;

    private RoomOptions roomOptions;

    private bool canGoBackToMenu;

    public override GameStates GameStateID => GameStates.CreatingGameState;

    /// <summary>
    /// Returns true for the menu, playing, reconnect, shopping, team-select and PVP shopping
    /// states, and false for any other target.
    /// </summary>
    public override bool AllowedTransitionTo(GameState toState)
    {
        if (!(toState is MenuState) && !(toState is PlayingState) && !(toState is ReconnectState) && !(toState is ShoppingState) && !(toState is TeamSelectState))
        {
            return toState is PVPShoppingState;
        }

        return true;
    }

    public override void Enter(GameStateMachine gsm)
    {
        this.gsm = gsm;
        gsm.onEnterGameState?.Invoke(GameStateID);
        canGoBackToMenu = true;
        // The game type comes from the level sequence when one is set, else from the hub, and the
        // last argument is true only in the public create mode.
        roomOptions = GameStateMachine.GetPhotonRoomOptions(GameStateID, gsm.levelSequence?.gameType ?? GameHub.GameType, GameHub.CurrentFloorIndex, gsm.createGameMode == Boardgame.Networking.CreateGameMode.Public);
        // Offline mode creates the room without a connection. Online, the room is created only
        // when already connected; otherwise the client connects and OnConnectedAndJoinedLobby
        // creates it.
        if (gsm.networkController.Connected && !gsm.networkController.IsOfflineMode || gsm.networkController.IsOfflineMode)
        {
            TryCreateRoom();
        }
        else
        {
            gsm.networkController.IsOfflineMode = false;
            gsm.networkController.Connect(gsm.connectionStringProvider.GetConnectionString());
        }

        // While this flag stays false, GoBackToMainMenu, called on disconnect, always takes its
        // menu branch.
        gsm.disconnectedInStartNewGame = false;
    }

    public override void Update(GameStateMachine gsm)
    {
        gsm.cameraMoveAndScaleControl.Tick();
        gsm.serializableEventQueue.Tick();
        if (UserHasRequestedToCancel())
        {
            gsm.lobby.HideMenu();
            gsm.GoToState(gsm.menuState);
        }
    }

    private void TryCreateRoom()
    {
        // A random code is the default name, and the play-with-friends group code replaces it when
        // the controller reports one.
        string roomName = NetworkRoomUtils.GetRandomRoomCode();
        if (gsm.playWithFriendsController.CheckState(out string roomCode))
        {
            roomName = roomCode;
        }

        PhotonNetwork.CreateRoom(roomName, roomOptions);
    }

    public override void OnJoinedRoom()
    {
        if (!UserHasRequestedToCancel())
        {
            canGoBackToMenu = false;
            GameStateMachineHelpers.PrepareGameStateMachineForNewGame(gsm);
        }
    }

    public override void OnCreateRoomFailed(short returnCode, string message)
    {
        if (!UserHasRequestedToCancel())
        {
            canGoBackToMenu = false;
            // A name clash on a random code is retried with a fresh random code. A group code
            // would give the same name again, so the state goes to the menu instead.
            if (returnCode == ErrorCode.GameIdAlreadyExists)
            {
                if (!gsm.playWithFriendsController.CheckState(out var _))
                {
                    TryCreateRoom();
                    return;
                }

                gsm.GoToState(gsm.menuState);
            }
            else
            {
                gsm.onCreateGameFailure?.Invoke();
                gsm.GoToState(gsm.menuState);
            }
        }
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        if (!UserHasRequestedToCancel())
        {
            GameStateMachineHelpers.GoBackToMainMenu(gsm, canGoBackToMenu);
            canGoBackToMenu = false;
        }
    }

    public override void OnConnectedAndJoinedLobby()
    {
        TryCreateRoom();
    }

    public override void Exit(GameStateMachine gsm)
    {
        gsm.lobby.EnableUserInput();
    }

    private bool UserHasRequestedToCancel()
    {
        if (gsm.goBackToMenuState)
        {
            return canGoBackToMenu;
        }

        return false;
    }
}
