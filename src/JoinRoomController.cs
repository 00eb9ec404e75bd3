/*
 * Joins Photon rooms in three ways: by a known code, by join-or-create, or by walking a queue of
 * matchmaking codes. It routes the shared JoinedRoom, JoinRoomFailed and RandomJoinFailed events
 * to the callbacks of whichever attempt is active. The activeJoinType field and the four stored
 * callbacks are the shared state: each Try method sets them, the event handlers read them, and
 * Clear resets them. Once the player is in a room, it also sends the join, cosmetics, rank, game
 * hub and block-list events. It can leave a room and wait until the client is connected and ready
 * again.
 */
using Boardgame;
using System;
using System.Collections;
using Boardgame.Networking;
using Photon.Realtime;
using Photon.Pun;

public class JoinRoomController : IDisposable
{
    private LobbyMatchmakingController matchmakingController;
    private INetworkController networkController;
    private SerializableEventQueue serializableEventQueue;
    private Boardgame.PlayerData.PlayerDataController playerDataController;
    private UserBlockingController userBlocking;
    private VoiceSettings voiceSettings;
    private AvatarController avatarController;

    private Action OnJoinMatchmakingRoomSuccess;
    private Action OnJoinMatchmakingRoomFailed;

    private Action OnJoinSingleRoomSuccess;
    private Action<short, string> OnJoinSingleRoomFailed;

    private UnityEngine.Coroutine leaveRoomCoroutine;

    /// <summary>
    /// Decides which callback set the network events go to; it is None after Clear, and then join
    /// events invoke nothing.
    /// </summary>
    private JoinType activeJoinType;

    public JoinRoomController(LobbyMatchmakingController matchmakingController, INetworkController networkController, SerializableEventQueue serializableEventQueue, Boardgame.PlayerData.PlayerDataController playerDataController, UserBlockingController userBlocking, VoiceSettings voiceSettings, AvatarController avatarController)
    {
        this.matchmakingController = matchmakingController;
        this.networkController = networkController;
        this.serializableEventQueue = serializableEventQueue;
        this.playerDataController = playerDataController;
        this.userBlocking = userBlocking;
        this.voiceSettings = voiceSettings;
        this.avatarController = avatarController;

        AddCallbacks();
    }

    public void Dispose()
    {
        Clear();

        RemoveCallbacks();
    }

    public void AddCallbacks()
    {
        networkController.JoinedRoom += OnJoinedRoom;
        networkController.JoinRoomFailed += OnJoinRoomFailed;
        // A failed random join is handled the same way as a failed join by code.
        networkController.RandomJoinFailed += OnJoinRoomFailed;
    }

    public void RemoveCallbacks()
    {
        networkController.JoinedRoom -= OnJoinedRoom;
        networkController.JoinRoomFailed -= OnJoinRoomFailed;
        networkController.RandomJoinFailed -= OnJoinRoomFailed;
    }

    public void TryJoinRoomCode(string roomCode, Action onSuccess, Action<short, string> onFail)
    {
        activeJoinType = JoinType.RoomCode;

        this.OnJoinSingleRoomSuccess = onSuccess;
        this.OnJoinSingleRoomFailed = onFail;

        PhotonNetwork.JoinRoom(roomCode);
    }

    public void TryJoinOrCreateRoom(string roomCode, RoomOptions roomOptions, Action onSuccess, Action<short, string> onFail)
    {
        activeJoinType = JoinType.JoinOrCreate;

        this.OnJoinSingleRoomSuccess = onSuccess;
        this.OnJoinSingleRoomFailed = onFail;

        PhotonNetwork.JoinOrCreateRoom(roomCode, roomOptions, TypedLobby.Default);
    }

    public void TryJoinAnyMatchmakingRoom(Action onSuccess, Action onFail)
    {
        activeJoinType = JoinType.AnyMatchmaking;
        this.OnJoinMatchmakingRoomSuccess = onSuccess;
        this.OnJoinMatchmakingRoomFailed = onFail;

        TryJoinNextMatchmakingRoom();
    }

    /// <summary>
    /// Pulls the next code off the lobby controller's queue; HasRoomCode is checked first because
    /// Dequeue on an empty Queue throws. Each failed join comes back through OnJoinRoomFailed and
    /// calls this again. With codes A, B and C queued, it tries A, then B, then C, and it reports
    /// failure only when the queue is empty.
    /// </summary>
    private void TryJoinNextMatchmakingRoom()
    {
        if (matchmakingController.HasRoomCode)
        {
            PhotonNetwork.JoinRoom(matchmakingController.DequeueRoomCode);
        }
        else
        {
            OnJoinMatchmakingRoomFailed?.Invoke();
        }
    }

    private void OnJoinRoomFailed(short returnCode, string message)
    {
        Prototyping.RG.Log("Connection", $"OnPhotonJoinRoomFailed err: '{returnCode}', msg: '{message}'");

        switch (activeJoinType)
        {
            case JoinType.RoomCode:
            case JoinType.JoinOrCreate:
                OnJoinSingleRoomFailed?.Invoke(returnCode, message);
                break;
            case JoinType.AnyMatchmaking:
                TryJoinNextMatchmakingRoom();
                break;
        }
    }

    private void OnJoinedRoom()
    {
        switch (activeJoinType)
        {
            case JoinType.RoomCode:
            case JoinType.JoinOrCreate:
                OnJoinSingleRoomSuccess?.Invoke();
                break;
            case JoinType.AnyMatchmaking:
                OnJoinMatchmakingRoomSuccess?.Invoke();
                break;
        }

        // Runs after the success callback and drops all stored callbacks, so a later JoinedRoom
        // raised by another path does not invoke them again.
        Clear();
    }

    public void AddJoinedRoomEvents()
    {
        AddJoinedRoomEvents(networkController, serializableEventQueue, playerDataController, userBlocking);
    }

    /// <summary>
    /// Static so it can run with explicit dependencies; the instance overload above forwards this
    /// controller's own dependencies.
    /// </summary>
    public static void AddJoinedRoomEvents(INetworkController networkController, SerializableEventQueue serializableEventQueue, Boardgame.PlayerData.PlayerDataController playerDataController, UserBlockingController userBlocking)
    {
        Prototyping.RG.Log($"Joined room. My playerID: {networkController.PlayerID}");
        // Sets the queue's skip flag before any event is requested, then sends the new-player
        // event ahead of the cosmetics, rank, game hub and blocked-user events.
        serializableEventQueue.skipEventsUntilNewPlayerJoin = true;
        serializableEventQueue.SendEventRequest(new Boardgame.SerializableEvents.SerializableEventNewPlayerJoin(networkController.PlayerID, playerDataController.GetAccountID(), playerDataController.GetPlayerNickName(), playerDataController.GetPlayerBackendId(), playerDataController.GetPlayerPlatform()));
        serializableEventQueue.SendEventRequest(new Boardgame.SerializableEvents.SerializableEventSetPlayerCosmetics(networkController.PlayerID, playerDataController.GetPlayerCosmetics(), DataKeys.CosmeticType.MaskCosmetic));
        serializableEventQueue.SendEventRequest(new Boardgame.SerializableEvents.SerializableEventSetRank(networkController.PlayerID, playerDataController.GetSavedRank()));
        serializableEventQueue.SendEventRequest(new Boardgame.SerializableEvents.SerializableEventUpdateGameHub());
        serializableEventQueue.SendEventRequest(new Boardgame.SerializableEvents.SerializableEventUpdateBlockedUsers(playerDataController.GetAccountID(), userBlocking.GetPlayerBlockedUsers));
    }

    public void Clear()
    {
        // Also stops a pending leave coroutine, so if Clear is called while
        // LeaveRoomAndWaitForReady is still waiting, its onComplete never runs.
        Prototyping.RG.StopCoroutineAndNullify(ref leaveRoomCoroutine);

        activeJoinType = JoinType.None;
        OnJoinMatchmakingRoomSuccess = null;
        OnJoinMatchmakingRoomFailed = null;
        OnJoinSingleRoomSuccess = null;
        OnJoinSingleRoomFailed = null;
    }

    public void LeaveRoomAndWaitForReady(Action onComplete)
    {
        leaveRoomCoroutine = Prototyping.RG.StartCoroutine(LeaveRoomAndWaitForReadyCoroutine(onComplete));
    }

    private IEnumerator LeaveRoomAndWaitForReadyCoroutine(Action onComplete)
    {
        if (PhotonNetwork.InRoom)
        {
            PhotonNetwork.LeaveRoom(true);
            //Refresh the player hub when leaving the room.
            PlayerHub.Init(PlayerHub.MaxSlot);
            voiceSettings.DestroyAllPhotonVoice();

            // Voice, the team chat info and the hands are switched back only in PVP mode and only
            // when the player is in team chat.
            if (GameHub.GetGameMode == GameHub.GameMode.PVP && voiceSettings.IsPlayerInTeamChat())
            {
                voiceSettings.GoToDefaultChatRoom();
                GameUI.ShowTeamChatInfo(false);
                avatarController.ShowHands(true);
            }
        }

        // Polls once per frame until the client is out of the room and IsConnectedAndReady is
        // true. The same wait applies when no room was joined, so the callback can still be
        // delayed until the connection is ready.
        while (PhotonNetwork.InRoom || !PhotonNetwork.IsConnectedAndReady)
        {
            yield return null;
        }

        onComplete?.Invoke();
        leaveRoomCoroutine = null;
    }

    private enum JoinType
    {
        None,
        RoomCode,
        JoinOrCreate,
        AnyMatchmaking,
    }
}
