/*
 * Creates a Photon room for the local player and reacts to the network controller's room events.
 * TryCreateRoom draws a random room code and uses the friends controller's secret code instead
 * when CheckState reports one. It then builds room options through GameStateMachine and asks
 * Photon to create the room. A creation failure arrives later through the CreateRoomFailed event
 * and is logged.
 */
using Boardgame;
using static Boardgame.LevelSequence;
using Boardgame.Networking;
using Boardgame.Social;
using Photon.Pun;
using Photon.Realtime;

public class CreateRoomController
{
    private INetworkController networkController;
    private PlayWithFriendsController playWithFriendsController;
    private CreateGameMode createGameMode;

    /// <summary>
    /// Subscribes to the network events at once, so the handlers are live as soon as the object
    /// exists.
    /// </summary>
    public CreateRoomController(INetworkController networkController, PlayWithFriendsController playWithFriendsController)
    {
        this.networkController = networkController;
        this.playWithFriendsController = playWithFriendsController;

        AddNetworkCallbacks();
    }

    ~CreateRoomController()
    {
        RemoveNetworkCallbacks();
    }

    public GameStates GameStateID
    {
        get => GameStates.CreatingGameState;
    }

    public void AddNetworkCallbacks()
    {
        networkController.JoinedRoom += OnJoinedRoom;
        networkController.CreateRoomFailed += OnCreateRoomFailed;
    }

    public void RemoveNetworkCallbacks()
    {
        networkController.JoinedRoom -= OnJoinedRoom;
        networkController.CreateRoomFailed -= OnCreateRoomFailed;
    }

    public void TryCreateRoom(GameType gameType, CreateGameMode createGameMode)
    {
        this.createGameMode = createGameMode;

        string roomCode = NetworkRoomUtils.GetRandomRoomCode();
        if (playWithFriendsController.CheckState(out string secretCode))
        {
            roomCode = secretCode;
        }

        // Options are built for the CreatingGameState state and the current floor index; the
        // public flag is true only for CreateGameMode.Public.
        RoomOptions roomOptions = GameStateMachine.GetPhotonRoomOptions(GameStateID, gameType, GameHub.CurrentFloorIndex, createGameMode == CreateGameMode.Public, false);

        PhotonNetwork.CreateRoom(roomCode, roomOptions, TypedLobby.Default);
    }

    public void OnJoinedRoom()
    {

    }

    public void OnCreateRoomFailed(short returnCode, string message)
    {
        Prototyping.RG.LogWarn("Could not create room, returnCode:  " + returnCode + ", message: " + message);
    }
}
