// Stand-in for Photon PUN 2 (Photon.Pun): a client of the room server (RoomClient: in this process, or the room server
// program on this machine); offline mode stays in this process. Callbacks arrive on a later frame, on the frame loop.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ExitGames.Client.Photon;
using Newtonsoft.Json.Linq;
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

        private static readonly List<object> callbackTargets = new List<object>();
        private static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static readonly HashSet<byte> interestGroups = new HashSet<byte>();
        private static readonly HashSet<byte> sendingDisabledGroups = new HashSet<byte>();
        private static readonly HashSet<GameObject> instantiated = new HashSet<GameObject>();
        private static readonly Dictionary<int, string> lastSerialized = new Dictionary<int, string>();
        private static bool serializationHooked;
        private static float nextSerialization;
        private static ServerSettings serverSettings;
        private static ClientState state = ClientState.PeerCreated;
        private static AppSettings connectedSettings;
        private static TypedLobby currentLobby;
        private static Room currentRoom;
        private static bool offlineMode;
        private static bool leavingRoom;
        private static RoomClient server;
        private static int countOfRooms;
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

        /// <summary>The fixed region of the connection's settings; the room server has no other region.</summary>
        public static string CloudRegion => offlineMode || !IsConnected ? null : string.IsNullOrEmpty(connectedSettings?.FixedRegion) ? "local" : connectedSettings.FixedRegion;

        /// <summary>The number of rooms on the server, as of its last room list or room count message.</summary>
        public static int CountOfRooms => offlineMode || !IsConnected ? 0 : countOfRooms;

        /// <summary>
        /// Milliseconds of this process's own stopwatch, counted from when the class first ran; it
        /// is not a server clock shared by the clients in the room.
        /// </summary>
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
            string address = RoomClient.Address(connectedSettings);
            server = RoomClient.Open(address, message => { if (current == connection) Receive(message); }, out string error);
            if (server == null)
            {
                Debug.LogWarning($"Photon: could not connect to the room server at {address}: {error}");
                state = ClientState.Disconnected;
                Deliver(current, () => Callbacks<IConnectionCallbacks>(c => c.OnDisconnected(DisconnectCause.ExceptionOnConnect)));
                return true;
            }
            server.Send(new JObject { ["op"] = "count" });
            Deliver(current, () =>
            {
                state = ClientState.ConnectedToMasterServer;
                Callbacks<IConnectionCallbacks>(c => c.OnConnected());
                Callbacks<IConnectionCallbacks>(c => c.OnConnectedToMaster());
            });
            return true;
        }

        /// <summary>Closes the connection at once; a room left by it raises OnLeftRoom (at once in offline mode), and OnDisconnected follows on a later frame unless a new connection started meanwhile.</summary>
        public static void Disconnect()
        {
            bool leftRoom = currentRoom != null || leavingRoom;
            leavingRoom = false;
            if (offlineMode)
            {
                LeaveCurrentRoom();
                offlineMode = false;
                if (leftRoom) Callbacks<IMatchmakingCallbacks>(c => c.OnLeftRoom());
                leftRoom = false;
            }
            else if (!IsConnected)
            {
                return;
            }
            CloseConnection();
            int current = ++connection;
            Deliver(current, () =>
            {
                if (leftRoom) Callbacks<IMatchmakingCallbacks>(c => c.OnLeftRoom());
                Callbacks<IConnectionCallbacks>(c => c.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
            });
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
            server.Send(new JObject { ["op"] = "lobby", ["lobby"] = currentLobby.Name ?? "" });
            return true;
        }

        /// <summary>
        /// The expectedUsers argument is ignored here, while PUN 2 reserves room slots for those
        /// user ids.
        /// </summary>
        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null, TypedLobby typedLobby = null, string[] expectedUsers = null)
        {
            if (!CanEnterRoom("CreateRoom")) return false;
            return StartEnter(roomName, roomOptions, typedLobby, create: true, join: false);
        }

        /// <summary>
        /// The expectedUsers argument is ignored here, while PUN 2 reserves room slots for those
        /// user ids.
        /// </summary>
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

        /// <summary>Leaves the room at once; OnLeftRoom is raised at once in offline mode, online it (and OnConnectedToMaster) follow on a later frame, or with the disconnect that comes first.</summary>
        public static bool LeaveRoom(bool becomeInactive = true)
        {
            if (currentRoom == null)
            {
                Debug.LogWarning("LeaveRoom() failed: not in a room.");
                return false;
            }
            LeaveCurrentRoom();
            if (offlineMode)
            {
                Callbacks<IMatchmakingCallbacks>(c => c.OnLeftRoom());
                return true;
            }
            server.Send(new JObject { ["op"] = "leave" });
            state = ClientState.ConnectedToMasterServer;
            leavingRoom = true;
            Deliver(connection, () =>
            {
                leavingRoom = false;
                Callbacks<IMatchmakingCallbacks>(c => c.OnLeftRoom());
                Callbacks<IConnectionCallbacks>(c => c.OnConnectedToMaster());
            });
            return true;
        }

        public static bool SetMasterClient(Player masterClientPlayer)
        {
            if (currentRoom == null || !IsMasterClient) return false;
            return currentRoom.SetMasterClient(masterClientPlayer);
        }

        /// <summary>Sends a room message to the server when online in a room; false offline (the caller then acts in this process).</summary>
        internal static bool SendInRoom(JObject message)
        {
            if (offlineMode || server == null || currentRoom == null) return false;
            server.Send(message);
            return true;
        }

        /// <summary>
        /// The body is empty, unlike PUN 2, which sends the queued commands to the server at once.
        /// Messages in this stub go out through RoomClient.Send when they are made.
        /// </summary>
        public static void SendAllOutgoingCommands() { }

        /// <summary>
        /// The group is only recorded in a set kept in this process, while PUN 2 asks the server to
        /// change which interest groups' messages this client receives.
        /// </summary>
        public static void SetInterestGroups(byte group, bool enabled)
        {
            if (enabled) interestGroups.Add(group); else interestGroups.Remove(group);
        }

        public static void SetSendingEnabled(byte group, bool enabled)
        {
            if (enabled) sendingDisabledGroups.Remove(group); else sendingDisabledGroups.Add(group);
        }

        /// <summary>Sends the event through the server; offline it is delivered to the local IOnEventCallback targets on a later frame when the receivers include this client.</summary>
        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (currentRoom == null)
            {
                Debug.LogWarning("RaiseEvent() failed: not in a room.");
                return false;
            }
            var receivers = (raiseEventOptions ?? RaiseEventOptions.Default).Receivers;
            string to = receivers == ReceiverGroup.All ? "all" : receivers == ReceiverGroup.MasterClient ? "master" : "others";
            if (SendInRoom(new JObject { ["op"] = "event", ["to"] = to, ["code"] = eventCode, ["content"] = Wire.Encode(eventContent) })) return true;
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
            var ids = new JArray();
            foreach (var view in instance.GetComponentsInChildren<PhotonView>(true))
            {
                view.ViewID = AllocateViewID(LocalPlayer.ActorNumber);
                view.SetCreator(LocalPlayer.ActorNumber, data, group);
                ids.Add(view.ViewID);
            }
            instantiated.Add(instance);
            if (!instance.activeSelf) instance.SetActive(true);
            SendInRoom(new JObject
            {
                ["op"] = "inst", ["to"] = "others", ["cache"] = true, ["prefab"] = prefabName, ["views"] = ids, ["group"] = group,
                ["pos"] = Wire.Encode(position), ["rot"] = Wire.Encode(rotation), ["data"] = Wire.EncodeAll(data),
            });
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
            var ids = new JArray(targetViews.Select(v => v.ViewID));
            SendInRoom(new JObject { ["op"] = "destroy", ["to"] = "others", ["views"] = ids, ["uncache"] = ids });
            RemoveViews(targetGo, targetViews);
        }

        private static void RemoveViews(GameObject targetGo, PhotonView[] targetViews)
        {
            foreach (var view in targetViews)
            {
                currentRoom?.BufferedRpcs.RemoveAll(rpc => rpc.ViewId == view.ViewID);
                Unregister(view);
            }
            if (instantiated.Remove(targetGo)) PrefabPool.Destroy(targetGo);
            else Object.Destroy(targetGo);
        }

        // ---- rooms: offline in this process, online on the room server ----

        private static bool CanEnterRoom(string operation)
        {
            if (offlineMode ? currentRoom == null : state == ClientState.ConnectedToMasterServer || state == ClientState.JoiningLobby || state == ClientState.JoinedLobby) return true;
            Debug.LogError($"{operation}() failed: client is in state {state}" + (currentRoom != null ? " and already in a room" : "") + ".");
            return false;
        }

        private static ClientState stateBeforeEnter;

        private static bool StartEnter(string roomName, RoomOptions options, TypedLobby lobby, bool create, bool join)
        {
            if (offlineMode)
            {
                var offlineRoom = new Room(string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName, options, lobby, offline: true);
                LocalPlayer.ActorNumber = 1;
                EnterRoom(offlineRoom);
                Deliver(connection, () =>
                {
                    if (create) Callbacks<IMatchmakingCallbacks>(c => c.OnCreatedRoom());
                    Callbacks<IMatchmakingCallbacks>(c => c.OnJoinedRoom());
                });
                return true;
            }
            stateBeforeEnter = state;
            state = ClientState.Joining;
            var o = options ?? new RoomOptions();
            server.Send(new JObject
            {
                ["op"] = "enter", ["room"] = roomName, ["create"] = create, ["join"] = join, ["lobby"] = (lobby ?? TypedLobby.Default).Name ?? "",
                ["nick"] = LocalPlayer.NickName,
                ["options"] = new JObject
                {
                    ["open"] = o.IsOpen, ["visible"] = o.IsVisible, ["max"] = o.MaxPlayers, ["ttl"] = o.EmptyRoomTtl, ["cleanup"] = o.CleanupCacheOnLeave,
                    ["props"] = Wire.EncodeTable(o.CustomRoomProperties),
                    ["lobbyKeys"] = new JArray((o.CustomRoomPropertiesForLobby ?? new string[0]).Select(k => Wire.Encode(k))),
                },
            });
            return true;
        }

        private static void EnterRoom(Room room)
        {
            room.AddPlayer(LocalPlayer);
            currentRoom = room;
            if (offlineMode) state = ClientState.Joined;
            lastSerialized.Clear();
            if (serializationHooked) return;
            serializationHooked = true;
            EngineLoop.BeforeUpdate += SerializeViews;
        }

        /// <summary>
        /// Every 1/SerializationRate seconds, online in a room with others: each active view this client controls has its
        /// observed components write their values, sent to the other clients when they differ from the view's last sent ones.
        /// </summary>
        private static void SerializeViews()
        {
            if (offlineMode || currentRoom == null || currentRoom.PlayerCount < 2 || Time.time < nextSerialization) return;
            nextSerialization = Time.time + 1f / SerializationRate;
            foreach (var view in views.Values.ToArray())
            {
                if (view == null || !view.IsMine || !view.gameObject.activeInHierarchy || sendingDisabledGroups.Contains(view.Group)) continue;
                var stream = new PhotonStream(true, null);
                if (!view.Serialize(stream, new PhotonMessageInfo(LocalPlayer, ServerTimestamp, view))) continue;
                var values = Wire.EncodeAll(stream.ToArray());
                string written = values.ToString();
                if (lastSerialized.TryGetValue(view.ViewID, out var last) && last == written) continue;
                lastSerialized[view.ViewID] = written;
                SendInRoom(new JObject { ["op"] = "serialize", ["to"] = "others", ["view"] = view.ViewID, ["values"] = values });
            }
        }

        /// <summary>Takes the local player out of its room and removes the objects instantiated there.</summary>
        private static void LeaveCurrentRoom()
        {
            if (currentRoom == null) return;
            var room = currentRoom;
            foreach (var view in views.Values.Where(v => v != null && v.IsInstantiated).ToArray()) Unregister(view);
            foreach (var instance in instantiated.ToArray())
                if (instance != null) PrefabPool.Destroy(instance);
            instantiated.Clear();
            room.RemovePlayer(LocalPlayer);
            currentRoom = null;
            LocalPlayer.ActorNumber = -1;
            if (offlineMode) state = ClientState.ConnectedToMasterServer;
        }

        private static void CloseConnection()
        {
            LeaveCurrentRoom();
            server?.Close();
            server = null;
            currentLobby = null;
            state = ClientState.Disconnected;
        }

        /// <summary>Handles a message of the room server (on the frame loop); null when the connection was lost.</summary>
        private static void Receive(JObject m)
        {
            if (m == null)
            {
                bool wasInRoom = currentRoom != null;
                Debug.LogWarning("Photon: the connection to the room server was lost.");
                CloseConnection();
                ++connection;
                if (wasInRoom) Callbacks<IMatchmakingCallbacks>(c => c.OnLeftRoom());
                Callbacks<IConnectionCallbacks>(c => c.OnDisconnected(DisconnectCause.ServerTimeout));
                return;
            }
            var room = currentRoom;
            switch ((string)m["op"])
            {
                case "count":
                    countOfRooms = (int)m["rooms"];
                    break;
                case "roomList":
                    countOfRooms = (int)m["count"];
                    if (state != ClientState.JoiningLobby && state != ClientState.JoinedLobby) break;
                    var listing = m["rooms"].Select(r => new RoomInfo((string)r["room"], Wire.DecodeTable(r["props"]), (bool?)r["open"] ?? false, (int?)r["max"] ?? 0, (int?)r["count"] ?? 0, (bool?)r["removed"] ?? false)).ToList();
                    if (state == ClientState.JoiningLobby)
                    {
                        state = ClientState.JoinedLobby;
                        Callbacks<ILobbyCallbacks>(c => c.OnJoinedLobby());
                    }
                    Callbacks<ILobbyCallbacks>(c => c.OnRoomListUpdate(listing));
                    break;
                case "enterFailed":
                    state = stateBeforeEnter == ClientState.Joining ? ClientState.ConnectedToMasterServer : stateBeforeEnter;
                    short code = (short)m["code"];
                    string message = (string)m["message"];
                    if ((bool)m["create"]) Callbacks<IMatchmakingCallbacks>(c => c.OnCreateRoomFailed(code, message));
                    else Callbacks<IMatchmakingCallbacks>(c => c.OnJoinRoomFailed(code, message));
                    break;
                case "joined":
                    var joined = new Room((string)m["room"], new RoomOptions { IsOpen = (bool)m["open"], IsVisible = (bool)m["visible"], MaxPlayers = (int)m["max"], EmptyRoomTtl = (int)m["ttl"] }, currentLobby, offline: false);
                    Room.Merge(joined.CustomProperties, Wire.DecodeTable(m["props"]));
                    LocalPlayer.ActorNumber = (int)m["actor"];
                    foreach (var p in m["players"])
                        if ((int)p["actor"] != LocalPlayer.ActorNumber) joined.AddPlayer(new Player((string)p["nick"], (int)p["actor"], false));
                    EnterRoom(joined);
                    joined.MasterClientId = (int)m["master"];
                    bool wasInLobby = stateBeforeEnter == ClientState.JoinedLobby;
                    state = ClientState.Joined;
                    if (wasInLobby) Callbacks<ILobbyCallbacks>(c => c.OnLeftLobby());
                    if ((bool)m["created"]) Callbacks<IMatchmakingCallbacks>(c => c.OnCreatedRoom());
                    Callbacks<IMatchmakingCallbacks>(c => c.OnJoinedRoom());
                    // The room's kept messages follow as messages of their own (RoomClient).
                    break;
                case "entered":
                    if (room == null) break;
                    var entered = new Player((string)m["nick"], (int)m["actor"], false);
                    room.AddPlayer(entered);
                    // The newcomer gets every observed view's values with the next serialization.
                    lastSerialized.Clear();
                    Callbacks<IInRoomCallbacks>(c => c.OnPlayerEnteredRoom(entered));
                    break;
                case "left":
                    var left = room?.GetPlayer((int)m["actor"]);
                    if (left == null || left.IsLocal) break;
                    room.Players.Remove(left.ActorNumber);
                    // As Photon's client does, a master client that left is followed at once by the remaining actor with the lowest number.
                    if (room.MasterClientId == left.ActorNumber && room.Players.Count > 0) room.MasterClientId = room.Players.Keys.Min();
                    foreach (var instance in instantiated.Where(i => i != null && i.GetComponent<PhotonView>()?.CreatorActorNr == left.ActorNumber).ToArray())
                    {
                        instantiated.Remove(instance);
                        RemoveViews(instance, instance.GetComponentsInChildren<PhotonView>(true));
                    }
                    Callbacks<IInRoomCallbacks>(c => c.OnPlayerLeftRoom(left));
                    left.RoomReference = null;
                    break;
                case "master":
                    if (room == null) break;
                    room.MasterClientId = (int)m["actor"];
                    var master = room.GetPlayer(room.MasterClientId);
                    Callbacks<IInRoomCallbacks>(c => c.OnMasterClientSwitched(master));
                    break;
                case "props":
                    if (room == null) break;
                    var changed = Room.Merge(room.CustomProperties, Wire.DecodeTable(m["set"]));
                    Callbacks<IInRoomCallbacks>(c => c.OnRoomPropertiesUpdate(changed));
                    break;
                case "flags":
                    room?.SetFlags((bool?)m["open"], (bool?)m["visible"], (int?)m["max"]);
                    break;
                case "rpc":
                    var target = Find((int)m["view"]);
                    if (target == null) Debug.LogWarning($"Photon: received RPC \"{m["method"]}\" for view {m["view"]}, which does not exist here.");
                    else target.Execute((string)m["method"], Wire.DecodeAll(m["params"]), room?.GetPlayer((int)m["sender"]), (int)m["ts"]);
                    break;
                case "serialize":
                    var observedView = Find((int)m["view"]);
                    observedView?.Serialize(new PhotonStream(false, Wire.DecodeAll(m["values"])), new PhotonMessageInfo(room?.GetPlayer((int)m["sender"]), (int)m["ts"], observedView));
                    break;
                case "event":
                    var data = new EventData { Code = (byte)m["code"] };
                    data.Parameters[EventData.CustomDataKey] = Wire.Decode((string)m["content"]);
                    data.Parameters[EventData.SenderKey] = (int)m["sender"];
                    Callbacks<IOnEventCallback>(c => c.OnEvent(data));
                    break;
                case "inst":
                    InstantiateRemote(m);
                    break;
                case "destroy":
                    var first = Find((int)m["views"][0]);
                    if (first == null) break;
                    var go = first.gameObject;
                    RemoveViews(go, go.GetComponentsInChildren<PhotonView>(true));
                    break;
                case "owner":
                    Find((int)m["view"])?.SetOwnerFromServer((int)m["owner"]);
                    break;
            }
        }

        /// <summary>Another client's PhotonNetwork.Instantiate: the same prefab with the same view ids, created by that actor.</summary>
        private static void InstantiateRemote(JObject m)
        {
            var instance = PrefabPool.Instantiate((string)m["prefab"], (Vector3)Wire.Decode((string)m["pos"]), (Quaternion)Wire.Decode((string)m["rot"]));
            if (instance == null) return;
            var ids = (JArray)m["views"];
            var data = Wire.DecodeAll(m["data"]);
            int i = 0;
            foreach (var view in instance.GetComponentsInChildren<PhotonView>(true))
            {
                if (i < ids.Count) view.ViewID = (int)ids[i++];
                view.SetCreator((int)m["sender"], data.Length == 0 && m["data"] == null ? null : data, (byte)m["group"]);
            }
            instantiated.Add(instance);
            if (!instance.activeSelf) instance.SetActive(true);
        }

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
