/*
 * Keeps the lobby's room list and turns it into a queue of room codes the local player may join.
 * Each room list update replaces the cached list and filters it by the current Configuration,
 * blocked users and rooms the player is banned from. It then optionally shuffles the names,
 * rebuilds the queue and raises OnRoomCodesUpdated. Connecting, entering the lobby and
 * disconnecting each empty both the list and the queue, so codes from an earlier session are not
 * reused.
 */
using Boardgame;
using static Boardgame.LevelSequence;
using Boardgame.Networking;
using Boardgame.PlayerData;
using Fidelity.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Realtime;
using Photon.Pun;

public class LobbyMatchmakingController : IDisposable
{
    /// <summary>
    /// Matchmaking filter. A null or empty allowedGameStates list lets any state through, and
    /// matchMakeAnyGame skips the game type check.
    /// </summary>
    public class Configuration
    {
        public GameType matchMakingGameType;
        public List<GameStates> allowedGameStates;
        public bool matchMakeAnyGame;
        public bool shuffleResults = true;
    }

    public event Action OnRoomCodesUpdated;

    public bool HasRoomCode => availableRoomCodes.Any();
    /// <summary>
    /// Queue.Dequeue throws when the queue is empty, so callers check HasRoomCode first.
    /// </summary>
    public string DequeueRoomCode => availableRoomCodes.Dequeue();

    /// <summary>
    /// Starts as a default Configuration, so filtering works before SetConfiguration is called.
    /// </summary>
    private Configuration configuration = new Configuration();

    private readonly INetworkController networkController;
    private readonly UserBlockingController userBlocking;
    private readonly ReconnectController reconnectController;
    private readonly ConnectionStringProvider connectionStringProvider;

    private List<RoomInfo> roomList = new List<RoomInfo>();
    private Queue<string> availableRoomCodes = new Queue<string>();

    public LobbyMatchmakingController(INetworkController networkController, UserBlockingController userBlocking, ReconnectController reconnectController, ConnectionStringProvider connectionStringProvider)
    {
        this.networkController = networkController;
        this.userBlocking = userBlocking;
        this.reconnectController = reconnectController;
        this.connectionStringProvider = connectionStringProvider;

        AddCallbacks();
    }

    public void Dispose()
    {
        RemoveCallbacks();
    }

    private void AddCallbacks()
    {
        networkController.ReceivedRoomListUpdate += OnRoomListUpdated;
        networkController.ConnectedToServer += OnConnectedToNetworkServer;
        networkController.LobbyEntered += OnLobbyEntered;
        networkController.Disconnected += OnLocalPlayerDisconneced;
    }

    private void RemoveCallbacks()
    {
        networkController.ReceivedRoomListUpdate -= OnRoomListUpdated;
        networkController.ConnectedToServer -= OnConnectedToNetworkServer;
        networkController.LobbyEntered -= OnLobbyEntered;
        networkController.Disconnected -= OnLocalPlayerDisconneced;
    }

    public void SetConfiguration(Configuration newConfiguration)
    {
        configuration = newConfiguration;
    }

    public void ConnectToLobby()
    {
        // When disconnected, it switches offline mode off and connects. Otherwise it only joins
        // the lobby on the existing connection.
        if (!networkController.Connected)
        {
            networkController.IsOfflineMode = false;

            networkController.Connect(connectionStringProvider.GetConnectionString());
        }
        else
        {
            PhotonNetwork.JoinLobby();
        }
    }

    private void OnRoomListUpdated(List<RoomInfo> roomInfos)
    {
        UpdateCachedRoomList(roomInfos);
        RefreshMatchmakingRoomCodes();
    }

    private void UpdateCachedRoomList(List<RoomInfo> rooms)
    {
        // Copies the incoming list, replacing the cache rather than merging into it.
        roomList = new List<RoomInfo>(rooms);
    }

    private void OnConnectedToNetworkServer()
    {
        ClearMatchmaking();
    }

    private void OnLobbyEntered()
    {
        ClearMatchmaking();
    }

    private void OnLocalPlayerDisconneced(DisconnectCause cause)
    {
        ClearMatchmaking();
    }

    private void ClearMatchmaking()
    {
        roomList.Clear();
        availableRoomCodes.Clear();
    }

    private void RefreshMatchmakingRoomCodes()
    {
        var roomList = this.roomList
            .Where(IsRoomValidWithCurrentConfiguration)
            .Select(r => r.Name)
            .ToList();

        if (configuration.shuffleResults)
        {
            roomList.ShuffleList();
        }

        // A new queue is built each time. Codes already dequeued reappear if their rooms still
        // pass the filter, and untried codes from the older list are dropped.
        availableRoomCodes = new Queue<string>(roomList);

        OnRoomCodesUpdated?.Invoke();
    }

    private bool IsRoomValidWithCurrentConfiguration(RoomInfo room)
    {
        // Closed, hidden, removed or full rooms are rejected first; a room with MaxPlayers 4 and
        // PlayerCount 4 fails here.
        if (!room.IsOpen || !room.IsVisible || room.RemovedFromList || room.PlayerCount >= room.MaxPlayers)
        {
            return false;
        }

        bool hasGameType = room.CustomProperties.TryGetValue("at", out var gameTypeAsObject);
        bool hasFloorIndex = room.CustomProperties.TryGetValue("fi", out var floorIndexAsObject);
        bool hasGameState = room.CustomProperties.TryGetValue("st", out var gameStateAsObject);

        // Rooms lacking either the 'at' or the 'fi' property are skipped; the 'fi' value itself is
        // never compared.
        if (!hasGameType || !hasFloorIndex)
        {
            return false;
        }

        GameType gameType = (GameType)gameTypeAsObject;

        if (gameType != configuration.matchMakingGameType && !configuration.matchMakeAnyGame)
        {
            return false;
        }

        // Excludes rooms that hold a player the local user has blocked, and rooms the reconnect
        // controller lists as banned for this player.
        var roomUserHashes = GetUserAccountsInRoom(room);

        if (IsAnyUserBlockedByMe(roomUserHashes) || AmIBannedInRoom(room.Name))
        {
            return false;
        }

        if (configuration.allowedGameStates?.Any() == true)
        {
            // When a state list is set, a room that does not publish 'st' cannot be checked and is
            // rejected.
            if (!hasGameState)
            {
                return false;
            }

            GameStates gameState = (GameStates)gameStateAsObject;

            if (!configuration.allowedGameStates.Contains(gameState))
            {
                return false;
            }
        }

        return true;
    }

    private HashSet<string> GetUserAccountsInRoom(RoomInfo room)
    {
        var result = new HashSet<string>();

        // Reads the account entries for slots 0 to 3. Null or empty values are skipped, and the
        // set drops duplicates, so two slots holding the same account count once.
        for (int i = 0; i < 4; i++)
        {
            if (room.CustomProperties.TryGetValue(GameStateMachine.GetUserAccountHashKey(i), out var userAccount))
            {
                var userAccountString = userAccount == null ? null : userAccount.ToString();
                if (!string.IsNullOrEmpty(userAccountString))
                {
                    result.Add(userAccountString);
                }
            }
        }

        return result;
    }

    private bool IsAnyUserBlockedByMe(HashSet<string> users)
    {
        foreach (var user in users)
        {
            if (userBlocking.GetPlayerBlockedUsers.Contains(user))
            {
                return true;
            }
        }

        return false;
    }

    private bool AmIBannedInRoom(string roomName)
    {
        return reconnectController.RoomsWhereImBanned.Contains(roomName);
    }
}
