// Stand-in for Photon PUN 2 (Photon.Pun): an in-process room server; callbacks arrive on a later frame, nothing leaves the process.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Object = UnityEngine.Object;

namespace Photon.Pun
{
    public class ServerSettings : ScriptableObject
    {
        public AppSettings AppSettings = new AppSettings();
        public bool StartInOfflineMode;
    }

    public static class PhotonNetwork
    {
        internal const int MaxViewIds = 1000;
        private const string ServerSettingsFileName = "PhotonServerSettings";

        private static readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
        private static readonly List<object> callbackTargets = new List<object>();
        private static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static readonly HashSet<byte> interestGroups = new HashSet<byte>();
        private static readonly HashSet<byte> sendingDisabledGroups = new HashSet<byte>();
        private static readonly HashSet<GameObject> instantiated = new HashSet<GameObject>();
        private static ServerSettings serverSettings;
        private static ClientState state = ClientState.PeerCreated;
        private static AppSettings connectedSettings;
        private static TypedLobby currentLobby;
        private static Room currentRoom;
        private static bool offlineMode;
        private static int connection;
        private static int lastSceneSubId;
        private static int lastInstantiatedSubId;

        public static Player LocalPlayer { get; } = new Player(string.Empty, -1, true);
        public static IPunPrefabPool PrefabPool { get; set; } = new DefaultPool();
        public static string GameVersion { get; set; }
        public static int SerializationRate { get; set; } = 10;
        public static bool IsMessageQueueRunning { get; set; } = true;

        public static ServerSettings PhotonServerSettings
        {
            get
            {
                if (serverSettings == null)
                    serverSettings = Resources.Load<ServerSettings>(ServerSettingsFileName) ?? ScriptableObject.CreateInstance<ServerSettings>();
                return serverSettings;
            }
        }

        /// <summary>Offline mode "connects" at once: OnConnectedToMaster is raised within the setter, as the real client does.</summary>
        public static bool OfflineMode
        {
            get => offlineMode;
            set
            {
                if (value == offlineMode) return;
                if (value && IsConnected) CloseConnection();
                if (!value) LeaveCurrentRoom();
                offlineMode = value;
                ++connection;
                state = value ? ClientState.ConnectedToMasterServer : ClientState.Disconnected;
                if (value) Callbacks<IConnectionCallbacks>(c => c.OnConnectedToMaster());
            }
        }

        public static bool IsConnected => offlineMode || (state != ClientState.PeerCreated && state != ClientState.Disconnected);
        public static bool IsConnectedAndReady => offlineMode || state == ClientState.ConnectedToMasterServer || state == ClientState.JoinedLobby || state == ClientState.Joined;
        public static bool InLobby => !offlineMode && state == ClientState.JoinedLobby;
        public static bool InRoom => currentRoom != null;
        public static TypedLobby CurrentLobby => InLobby ? currentLobby : null;
        public static Room CurrentRoom => currentRoom;
        public static bool IsMasterClient => offlineMode || (currentRoom != null && currentRoom.MasterClientId == LocalPlayer.ActorNumber);
        public static Player MasterClient => currentRoom?.GetPlayer(currentRoom.MasterClientId);
        public static Player[] PlayerList => currentRoom == null ? new Player[0] : currentRoom.Players.Values.OrderBy(p => p.ActorNumber).ToArray();
        public static Player[] PlayerListOthers => PlayerList.Where(p => !p.IsLocal).ToArray();

        /// <summary>The fixed region of the connection's settings; the in-process server has no other region.</summary>
        public static string CloudRegion => offlineMode || !IsConnected ? null : string.IsNullOrEmpty(connectedSettings?.FixedRegion) ? "local" : connectedSettings.FixedRegion;

        public static int CountOfRooms
        {
            get
            {
                if (offlineMode || !IsConnected) return 0;
                DropExpiredRooms();
                return rooms.Count;
            }
        }

        internal static int ServerTimestamp => (int)clock.ElapsedMilliseconds;

        public static bool ConnectUsingSettings(AppSettings appSettings, bool startInOfflineMode = false)
        {
            if (startInOfflineMode)
            {
                OfflineMode = true;
                return true;
            }
            if (offlineMode || IsConnected)
            {
                Debug.LogWarning("ConnectUsingSettings() failed: already connected (or in offline mode).");
                return false;
            }
            if (appSettings == null)
            {
                Debug.LogError("ConnectUsingSettings() failed: no AppSettings.");
                return false;
            }
            connectedSettings = new AppSettings();
            appSettings.CopyTo(connectedSettings);
            if (string.IsNullOrEmpty(connectedSettings.AppVersion)) connectedSettings.AppVersion = GameVersion;
            state = ClientState.ConnectingToMasterServer;
            int current = ++connection;
            Deliver(current, () =>
            {
                state = ClientState.ConnectedToMasterServer;
                Callbacks<IConnectionCallbacks>(c => c.OnConnected());
                Callbacks<IConnectionCallbacks>(c => c.OnConnectedToMaster());
            });
            return true;
        }

        /// <summary>Closes the connection at once; OnDisconnected follows on a later frame unless a new connection started meanwhile.</summary>
        public static void Disconnect()
        {
            if (offlineMode)
            {
                LeaveCurrentRoom();
                offlineMode = false;
            }
            else if (!IsConnected)
            {
                return;
            }
            CloseConnection();
            int current = ++connection;
            Deliver(current, () => Callbacks<IConnectionCallbacks>(c => c.OnDisconnected(DisconnectCause.DisconnectByClientLogic)));
        }

        public static bool JoinLobby(TypedLobby typedLobby = null)
        {
            if (offlineMode || state != ClientState.ConnectedToMasterServer)
            {
                Debug.LogError($"JoinLobby() failed: client is in state {state}" + (offlineMode ? " (offline mode)" : "") + ".");
                return false;
            }
            currentLobby = typedLobby ?? TypedLobby.Default;
            state = ClientState.JoiningLobby;
            Deliver(connection, () =>
            {
                state = ClientState.JoinedLobby;
                Callbacks<ILobbyCallbacks>(c => c.OnJoinedLobby());
                DropExpiredRooms();
                var listing = rooms.Values.Where(r => r.IsVisible && SameLobby(r.Lobby, currentLobby)).Select(r => r.ToListing(false)).ToList();
                Callbacks<ILobbyCallbacks>(c => c.OnRoomListUpdate(listing));
            });
            return true;
        }

        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null, TypedLobby typedLobby = null, string[] expectedUsers = null)
        {
            if (!CanEnterRoom("CreateRoom")) return false;
            return StartEnter(roomName, roomOptions, typedLobby, create: true, join: false);
        }

        public static bool JoinRoom(string roomName, string[] expectedUsers = null)
        {
            if (!CanEnterRoom("JoinRoom")) return false;
            if (string.IsNullOrEmpty(roomName))
            {
                Debug.LogError("JoinRoom() failed: a room name is required.");
                return false;
            }
            return StartEnter(roomName, null, null, create: false, join: true);
        }

        public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, string[] expectedUsers = null)
        {
            if (!CanEnterRoom("JoinOrCreateRoom")) return false;
            if (string.IsNullOrEmpty(roomName))
            {
                Debug.LogError("JoinOrCreateRoom() failed: a room name is required.");
                return false;
            }
            return StartEnter(roomName, roomOptions, typedLobby, create: true, join: true);
        }

        /// <summary>Leaves the room at once; OnLeftRoom (and, online, OnConnectedToMaster) follow on a later frame.</summary>
        public static bool LeaveRoom(bool becomeInactive = true)
        {
            if (currentRoom == null)
            {
                Debug.LogWarning("LeaveRoom() failed: not in a room.");
                return false;
            }
            LeaveCurrentRoom();
            if (!offlineMode) state = ClientState.ConnectedToMasterServer;
            bool online = !offlineMode;
            // The room is left even when the client disconnects before the answer arrives (as the client reports it then).
            Deliver(AnyConnection, () => Callbacks<IMatchmakingCallbacks>(c => c.OnLeftRoom()));
            if (online) Deliver(connection, () => Callbacks<IConnectionCallbacks>(c => c.OnConnectedToMaster()));
            return true;
        }

        public static bool SetMasterClient(Player masterClientPlayer)
        {
            if (currentRoom == null || !IsMasterClient) return false;
            return currentRoom.SetMasterClient(masterClientPlayer);
        }

        public static void SendAllOutgoingCommands() { }

        public static void SetInterestGroups(byte group, bool enabled)
        {
            if (enabled) interestGroups.Add(group); else interestGroups.Remove(group);
        }

        public static void SetSendingEnabled(byte group, bool enabled)
        {
            if (enabled) sendingDisabledGroups.Remove(group); else sendingDisabledGroups.Add(group);
        }

        /// <summary>Delivers the event to the local IOnEventCallback targets on a later frame when the receivers include this client.</summary>
        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (currentRoom == null)
            {
                Debug.LogWarning("RaiseEvent() failed: not in a room.");
                return false;
            }
            var receivers = (raiseEventOptions ?? RaiseEventOptions.Default).Receivers;
            bool toSelf = receivers == ReceiverGroup.All || (receivers == ReceiverGroup.MasterClient && IsMasterClient);
            if (!toSelf) return true;
            var data = new EventData { Code = eventCode };
            data.Parameters[EventData.CustomDataKey] = eventContent;
            data.Parameters[EventData.SenderKey] = LocalPlayer.ActorNumber;
            Deliver(connection, () => Callbacks<IOnEventCallback>(c => c.OnEvent(data)));
            return true;
        }

        public static void AddCallbackTarget(object target)
        {
            if (target == null || callbackTargets.Contains(target)) return;
            callbackTargets.Add(target);
        }

        public static void RemoveCallbackTarget(object target) => callbackTargets.Remove(target);

        /// <summary>Instantiates a prefab through the prefab pool and gives its PhotonViews new ids owned by the local player.</summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (currentRoom == null)
            {
                Debug.LogError($"PhotonNetwork.Instantiate() of '{prefabName}' failed: not in a room.");
                return null;
            }
            var instance = PrefabPool.Instantiate(prefabName, position, rotation);
            if (instance == null)
            {
                Debug.LogError($"PhotonNetwork.Instantiate() failed: the prefab pool returned no object for '{prefabName}'.");
                return null;
            }
            foreach (var view in instance.GetComponentsInChildren<PhotonView>(true))
            {
                view.ViewID = AllocateViewID(LocalPlayer.ActorNumber);
                view.SetCreator(LocalPlayer.ActorNumber, data, group);
            }
            instantiated.Add(instance);
            if (!instance.activeSelf) instance.SetActive(true);
            return instance;
        }

        public static void Destroy(PhotonView targetView)
        {
            if (targetView == null) Debug.LogError("Destroy(targetPhotonView) failed: the view is null.");
            else Destroy(targetView.gameObject);
        }

        /// <summary>Removes the networked object: its buffered RPCs go, and instantiated objects return to the prefab pool.</summary>
        public static void Destroy(GameObject targetGo)
        {
            if (targetGo == null) return;
            var targetViews = targetGo.GetComponentsInChildren<PhotonView>(true);
            var root = targetGo.GetComponent<PhotonView>();
            if (root != null && !root.IsMine && !IsMasterClient)
            {
                Debug.LogError($"Destroy() of '{targetGo.name}' failed: the object is not controlled by this client.");
                return;
            }
            foreach (var view in targetViews)
            {
                currentRoom?.BufferedRpcs.RemoveAll(rpc => rpc.ViewId == view.ViewID);
                Unregister(view);
            }
            if (instantiated.Remove(targetGo)) PrefabPool.Destroy(targetGo);
            else Object.Destroy(targetGo);
        }

        // ---- the in-process room server ----

        private static bool CanEnterRoom(string operation)
        {
            if (offlineMode ? currentRoom == null : state == ClientState.ConnectedToMasterServer || state == ClientState.JoinedLobby) return true;
            Debug.LogError($"{operation}() failed: client is in state {state}" + (currentRoom != null ? " and already in a room" : "") + ".");
            return false;
        }

        private static bool StartEnter(string roomName, RoomOptions options, TypedLobby lobby, bool create, bool join)
        {
            if (offlineMode)
            {
                var offlineRoom = new Room(string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName, options, lobby, offline: true);
                EnterRoom(offlineRoom);
                Deliver(connection, () =>
                {
                    if (create) Callbacks<IMatchmakingCallbacks>(c => c.OnCreatedRoom());
                    Callbacks<IMatchmakingCallbacks>(c => c.OnJoinedRoom());
                });
                return true;
            }
            var previous = state;
            state = ClientState.Joining;
            int current = connection;
            Deliver(current, () =>
            {
                DropExpiredRooms();
                string name = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
                rooms.TryGetValue(name, out var room);
                short failure = 0;
                string message = null;
                if (room == null && !create) { failure = ErrorCode.GameDoesNotExist; message = "Game does not exist"; }
                else if (room != null && !join) { failure = ErrorCode.GameIdAlreadyExists; message = "A game with the specified id already exist."; }
                else if (room != null && !room.IsOpen) { failure = ErrorCode.GameClosed; message = "Game closed"; }
                else if (room != null && room.MaxPlayers > 0 && room.PlayerCount >= room.MaxPlayers) { failure = ErrorCode.GameFull; message = "Game full"; }
                if (failure != 0)
                {
                    state = previous;
                    if (create && !join) Callbacks<IMatchmakingCallbacks>(c => c.OnCreateRoomFailed(failure, message));
                    else Callbacks<IMatchmakingCallbacks>(c => c.OnJoinRoomFailed(failure, message));
                    return;
                }
                bool created = room == null;
                if (created) rooms[name] = room = new Room(name, options, lobby, offline: false);
                if (previous == ClientState.JoinedLobby) Callbacks<ILobbyCallbacks>(c => c.OnLeftLobby());
                EnterRoom(room);
                state = ClientState.Joined;
                if (created) Callbacks<IMatchmakingCallbacks>(c => c.OnCreatedRoom());
                Callbacks<IMatchmakingCallbacks>(c => c.OnJoinedRoom());
                foreach (var rpc in room.BufferedRpcs.ToArray())
                {
                    var view = Find(rpc.ViewId);
                    if (view != null) view.Execute(rpc.MethodName, rpc.Parameters, rpc.Sender, rpc.Timestamp);
                }
            });
            return true;
        }

        private static void EnterRoom(Room room)
        {
            LocalPlayer.ActorNumber = 1;
            room.AddPlayer(LocalPlayer);
            currentRoom = room;
            if (offlineMode) state = ClientState.Joined;
        }

        /// <summary>Takes the local player out of its room, removes the objects it instantiated there, and drops an empty room without EmptyRoomTtl.</summary>
        private static void LeaveCurrentRoom()
        {
            if (currentRoom == null) return;
            var room = currentRoom;
            foreach (var view in views.Values.Where(v => v != null && v.IsInstantiated).ToArray()) Unregister(view);
            foreach (var instance in instantiated.ToArray())
                if (instance != null) PrefabPool.Destroy(instance);
            instantiated.Clear();
            room.RemovePlayer(LocalPlayer);
            if (room.PlayerCount == 0 && room.EmptyRoomTtl <= 0 && !room.Offline) rooms.Remove(room.Name);
            currentRoom = null;
            LocalPlayer.ActorNumber = -1;
            if (offlineMode) state = ClientState.ConnectedToMasterServer;
        }

        private static void CloseConnection()
        {
            LeaveCurrentRoom();
            currentLobby = null;
            state = ClientState.Disconnected;
        }

        private static void DropExpiredRooms()
        {
            var now = DateTime.UtcNow;
            foreach (var room in rooms.Values.Where(r => r.PlayerCount == 0 && (now - r.EmptySince).TotalMilliseconds >= r.EmptyRoomTtl).ToArray())
                rooms.Remove(room.Name);
        }

        private static bool SameLobby(TypedLobby a, TypedLobby b) => (a ?? TypedLobby.Default).Name == (b ?? TypedLobby.Default).Name && (a ?? TypedLobby.Default).Type == (b ?? TypedLobby.Default).Type;

        // ---- delivery of server messages ----

        internal static void Deliver(Action action) => Deliver(connection, action);

        /// <summary>Runs the action at the start of a later frame, while the message queue runs, if the connection is still the same.</summary>
        const int AnyConnection = -1;

        private static void Deliver(int forConnection, Action action)
        {
            EngineLoop.Post(() =>
            {
                if (forConnection != AnyConnection && forConnection != connection) return;
                if (!IsMessageQueueRunning) { Deliver(forConnection, action); return; }
                action();
            });
        }

        internal static void Callbacks<T>(Action<T> call) where T : class
        {
            foreach (var target in callbackTargets.ToArray())
            {
                if (target is Object unityObject && unityObject == null) { callbackTargets.Remove(target); continue; }
                if (!(target is T typed)) continue;
                try { call(typed); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        // ---- views ----

        internal static PhotonView Find(int viewId) => views.TryGetValue(viewId, out var view) && view != null ? view : null;

        internal static void Register(PhotonView view)
        {
            if (view.ViewID == 0) return;
            if (views.TryGetValue(view.ViewID, out var existing) && existing != view && existing != null)
                Debug.LogError($"PhotonView ID duplicate found: {view.ViewID}. New: {view.name}, old: {existing.name}.");
            views[view.ViewID] = view;
        }

        internal static void Unregister(PhotonView view)
        {
            if (views.TryGetValue(view.ViewID, out var existing) && existing == view) views.Remove(view.ViewID);
        }

        internal static int AllocateSceneViewID()
        {
            for (int i = 0; i < MaxViewIds - 1; i++)
            {
                lastSceneSubId = lastSceneSubId % (MaxViewIds - 1) + 1;
                if (!views.ContainsKey(lastSceneSubId)) return lastSceneSubId;
            }
            throw new InvalidOperationException("No free scene PhotonView ids.");
        }

        internal static int AllocateViewID(int ownerId)
        {
            int owner = Math.Max(ownerId, 1);
            for (int i = 0; i < MaxViewIds - 1; i++)
            {
                lastInstantiatedSubId = lastInstantiatedSubId % (MaxViewIds - 1) + 1;
                int id = owner * MaxViewIds + lastInstantiatedSubId;
                if (!views.ContainsKey(id)) return id;
            }
            throw new InvalidOperationException($"No free PhotonView ids for actor {owner}.");
        }
    }

    public interface IPunPrefabPool
    {
        GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);
        void Destroy(GameObject gameObject);
    }

    /// <summary>Loads prefabs by name through Resources and returns inactive instances (PhotonNetwork activates them once the views have ids).</summary>
    public class DefaultPool : IPunPrefabPool
    {
        private readonly Dictionary<string, GameObject> resourceCache = new Dictionary<string, GameObject>();

        public GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation)
        {
            if (!resourceCache.TryGetValue(prefabId, out var prefab) || prefab == null)
            {
                prefab = Resources.Load<GameObject>(prefabId);
                if (prefab == null)
                {
                    Debug.LogError($"DefaultPool failed to load \"{prefabId}\": no prefab with that name in Resources.");
                    return null;
                }
                resourceCache[prefabId] = prefab;
            }
            bool wasActive = prefab.activeSelf;
            if (wasActive) prefab.SetActive(false);
            var instance = Object.Instantiate(prefab, position, rotation);
            if (wasActive) prefab.SetActive(true);
            return instance;
        }

        public void Destroy(GameObject gameObject) => Object.Destroy(gameObject);
    }
}
