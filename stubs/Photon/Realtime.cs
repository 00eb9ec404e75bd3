// Stand-in for Photon Realtime (Photon.Realtime): players, rooms, options and callback interfaces; online rooms live on the room server (RoomClient).
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Newtonsoft.Json.Linq;
using Photon.Pun;

namespace Photon.Realtime
{
    public enum DisconnectCause
    {
        None, ExceptionOnConnect, Exception, ServerTimeout, ClientTimeout, DisconnectByServerLogic,
        DisconnectByServerReasonUnknown, InvalidAuthentication, CustomAuthenticationFailed, AuthenticationTicketExpired,
        MaxCcuReached, InvalidRegion, OperationNotAllowedInCurrentState, DisconnectByClientLogic
    }

    public enum ClientState
    {
        PeerCreated, Authenticating, Authenticated, JoiningLobby, JoinedLobby, DisconnectingFromMasterServer,
        ConnectingToGameServer, ConnectedToGameServer, Joining, Joined, Leaving, DisconnectingFromGameServer,
        ConnectingToMasterServer, Disconnecting, Disconnected, ConnectedToMasterServer, ConnectingToNameServer,
        ConnectedToNameServer, DisconnectingFromNameServer, ConnectWithFallbackProtocol
    }

    public enum ReceiverGroup : byte { Others = 0, All = 1, MasterClient = 2 }

    public enum LobbyType : byte { Default = 0, SqlLobby = 2, AsyncRandomLobby = 3 }

    public static class ErrorCode
    {
        public const int GameIdAlreadyExists = 32766;
        public const int GameFull = 32765;
        public const int GameClosed = 32764;
        public const int NoRandomMatchFound = 32760;
        public const int GameDoesNotExist = 32758;
    }

    public class TypedLobby
    {
        public static readonly TypedLobby Default = new TypedLobby();
        public string Name;
        public LobbyType Type;

        public TypedLobby() { Name = string.Empty; }
        public TypedLobby(string name, LobbyType type) { Name = name; Type = type; }
        public bool IsDefault => string.IsNullOrEmpty(Name);
        public override string ToString() => $"lobby '{Name}'[{Type}]";
    }

    public class RoomOptions
    {
        public bool IsVisible = true;
        public bool IsOpen = true;
        public int MaxPlayers;
        public int EmptyRoomTtl;
        public bool CleanupCacheOnLeave = true;
        public Hashtable CustomRoomProperties;
        public string[] CustomRoomPropertiesForLobby = new string[0];
    }

    public class RaiseEventOptions
    {
        public static readonly RaiseEventOptions Default = new RaiseEventOptions();
        public ReceiverGroup Receivers;
    }

    /// <summary>A player in a room (or the local player outside of one).</summary>
    public class Player
    {
        internal Room RoomReference;

        internal Player(string nickName, int actorNumber, bool isLocal)
        {
            NickName = nickName;
            ActorNumber = actorNumber;
            IsLocal = isLocal;
        }

        public int ActorNumber { get; internal set; }
        public bool IsLocal { get; }
        public bool IsInactive { get; internal set; }

        public string NickName { get; set; }

        public bool IsMasterClient => RoomReference != null ? RoomReference.MasterClientId == ActorNumber : PhotonNetwork.OfflineMode && IsLocal;

        public override string ToString() => $"#{ActorNumber:00} '{NickName}'" + (IsInactive ? " (inactive)" : "") + (IsMasterClient ? "(master)" : "");
    }

    /// <summary>What the lobby lists about a room.</summary>
    public class RoomInfo
    {
        protected string name;
        protected int maxPlayers;
        protected bool isOpen = true;
        protected bool isVisible = true;

        internal RoomInfo(string roomName, Hashtable properties)
        {
            name = roomName;
            CustomProperties = properties ?? new Hashtable();
        }

        /// <summary>A room as the server's room list tells of it (visible rooms only).</summary>
        internal RoomInfo(string roomName, Hashtable listedProperties, bool open, int max, int playerCount, bool removed) : this(roomName, listedProperties)
        {
            maxPlayers = max;
            isOpen = open;
            PlayerCount = playerCount;
            RemovedFromList = removed;
        }

        public bool RemovedFromList { get; internal set; }
        public Hashtable CustomProperties { get; }
        public string Name => name;
        public virtual int PlayerCount { get; internal set; }
        public int MaxPlayers => maxPlayers;
        public bool IsOpen => isOpen;
        public bool IsVisible => isVisible;

        public override string ToString() => $"Room: '{name}' {(isVisible ? "visible" : "hidden")},{(isOpen ? "open" : "closed")} {maxPlayers} max, {PlayerCount} players";
    }

    /// <summary>The room the client is in: its own in offline mode, else the client's copy of a room of the room server.</summary>
    public class Room : RoomInfo
    {
        internal readonly RoomOptions Options;
        internal readonly TypedLobby Lobby;
        internal readonly bool Offline;
        internal readonly List<PhotonView.BufferedRpc> BufferedRpcs = new List<PhotonView.BufferedRpc>();
        internal DateTime EmptySince;
        private readonly Dictionary<int, Player> players = new Dictionary<int, Player>();

        internal Room(string roomName, RoomOptions options, TypedLobby lobby, bool offline) : base(roomName, new Hashtable())
        {
            Options = options ?? new RoomOptions();
            Lobby = lobby ?? TypedLobby.Default;
            Offline = offline;
            maxPlayers = Options.MaxPlayers;
            isOpen = Options.IsOpen;
            isVisible = Options.IsVisible;
            if (Options.CustomRoomProperties != null) Merge(CustomProperties, Options.CustomRoomProperties);
        }

        public Dictionary<int, Player> Players => players;
        public override int PlayerCount => players.Count;
        public int MasterClientId { get; internal set; }
        internal int EmptyRoomTtl => Options.EmptyRoomTtl;

        public new int MaxPlayers { get => maxPlayers; set { maxPlayers = value; SendFlags(new JObject { ["max"] = value }); } }
        public new bool IsOpen { get => isOpen; set { isOpen = value; SendFlags(new JObject { ["open"] = value }); } }
        public new bool IsVisible { get => isVisible; set { isVisible = value; SendFlags(new JObject { ["visible"] = value }); } }

        private void SendFlags(JObject flags)
        {
            if (PhotonNetwork.CurrentRoom != this) return;
            flags["op"] = "flags";
            flags["to"] = "others";
            PhotonNetwork.SendInRoom(flags);
        }

        internal void SetFlags(bool? open, bool? visible, int? max)
        {
            if (open.HasValue) isOpen = open.Value;
            if (visible.HasValue) isVisible = visible.Value;
            if (max.HasValue) maxPlayers = max.Value;
        }

        public Player GetPlayer(int id) => players.TryGetValue(id, out var player) ? player : null;

        /// <summary>Merges the given properties (a null value removes a key); OnRoomPropertiesUpdate follows on a later frame (online for every client of the room, through the server).</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedProperties = null, object webFlags = null)
        {
            if (propertiesToSet == null || propertiesToSet.Count == 0) return false;
            if (!Matches(CustomProperties, expectedProperties)) return false;
            var changed = Merge(CustomProperties, propertiesToSet);
            if (PhotonNetwork.CurrentRoom == this && PhotonNetwork.SendInRoom(new JObject { ["op"] = "props", ["set"] = Wire.EncodeTable(changed) })) return true;
            PhotonNetwork.Deliver(() => PhotonNetwork.Callbacks<IInRoomCallbacks>(c => c.OnRoomPropertiesUpdate(changed)));
            return true;
        }

        public bool SetMasterClient(Player masterClientPlayer)
        {
            if (masterClientPlayer == null || !players.ContainsKey(masterClientPlayer.ActorNumber)) return false;
            if (MasterClientId == masterClientPlayer.ActorNumber) return true;
            if (PhotonNetwork.CurrentRoom == this && PhotonNetwork.SendInRoom(new JObject { ["op"] = "master", ["actor"] = masterClientPlayer.ActorNumber })) return true;
            MasterClientId = masterClientPlayer.ActorNumber;
            PhotonNetwork.Deliver(() => PhotonNetwork.Callbacks<IInRoomCallbacks>(c => c.OnMasterClientSwitched(masterClientPlayer)));
            return true;
        }

        internal void AddPlayer(Player player)
        {
            players[player.ActorNumber] = player;
            player.RoomReference = this;
            player.IsInactive = false;
            if (MasterClientId == 0 || !players.ContainsKey(MasterClientId)) MasterClientId = player.ActorNumber;
        }

        internal void RemovePlayer(Player player)
        {
            players.Remove(player.ActorNumber);
            player.RoomReference = null;
            if (MasterClientId == player.ActorNumber)
            {
                MasterClientId = 0;
                foreach (var id in players.Keys) if (MasterClientId == 0 || id < MasterClientId) MasterClientId = id;
            }
            if (players.Count == 0) EmptySince = DateTime.UtcNow;
        }

        internal static bool Matches(Hashtable properties, Hashtable expected)
        {
            if (expected == null) return true;
            foreach (var pair in expected)
                if (!Equals(properties[pair.Key], pair.Value)) return false;
            return true;
        }

        internal static Hashtable Merge(Hashtable target, Hashtable changes)
        {
            var changed = new Hashtable(changes.Count);
            foreach (var pair in changes)
            {
                if (pair.Value == null) target.Remove(pair.Key);
                else target[pair.Key] = pair.Value;
                changed[pair.Key] = pair.Value;
            }
            return changed;
        }

        public override string ToString() => $"Room: '{name}' {(isVisible ? "visible" : "hidden")},{(isOpen ? "open" : "closed")} {maxPlayers} max, {players.Count} players, master {MasterClientId}";
    }

    public class AppSettings
    {
        public string AppIdRealtime;
        public string AppIdVoice;
        public string AppVersion;
        public bool UseNameServer = true;
        public string FixedRegion;
        public string Server;
        public int Port;

        public AppSettings CopyTo(AppSettings target)
        {
            target.AppIdRealtime = AppIdRealtime;
            target.AppIdVoice = AppIdVoice;
            target.AppVersion = AppVersion;
            target.UseNameServer = UseNameServer;
            target.FixedRegion = FixedRegion;
            target.Server = Server;
            target.Port = Port;
            return target;
        }
    }

    public interface IConnectionCallbacks
    {
        void OnConnected();
        void OnConnectedToMaster();
        void OnDisconnected(DisconnectCause cause);
    }

    public interface ILobbyCallbacks
    {
        void OnJoinedLobby();
        void OnLeftLobby();
        void OnRoomListUpdate(List<RoomInfo> roomList);
    }

    public interface IMatchmakingCallbacks
    {
        void OnCreatedRoom();
        void OnCreateRoomFailed(short returnCode, string message);
        void OnJoinedRoom();
        void OnJoinRoomFailed(short returnCode, string message);
        void OnJoinRandomFailed(short returnCode, string message);
        void OnLeftRoom();
    }

    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
        void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged);
        void OnMasterClientSwitched(Player newMasterClient);
    }

    public interface IOnEventCallback
    {
        void OnEvent(EventData photonEvent);
    }

    /// <summary>The voice client, as used by the voice stand-in (no voice is sent).</summary>
    public class LoadBalancingClient
    {
        public ClientState State { get; internal set; } = ClientState.PeerCreated;
        public Room CurrentRoom { get; internal set; }
        public byte GlobalInterestGroup;
        public AppSettings AppSettings;

        public bool IsConnected => State != ClientState.PeerCreated && State != ClientState.Disconnected;

        /// <summary>Connects again to the master server with the settings known from before; false without settings.</summary>
        public bool ReconnectToMaster()
        {
            if (AppSettings == null) return false;
            CurrentRoom = null;
            // The state jumps to ConnectedToMasterServer at once, and nothing is connected and no
            // callback is raised. Photon's ReconnectToMaster only starts connecting, and the
            // client reaches the master server later.
            State = ClientState.ConnectedToMasterServer;
            return true;
        }

        internal void JoinVoiceRoom(string roomName)
        {
            CurrentRoom = new Room(roomName, null, null, offline: false);
            State = ClientState.Joined;
        }

        public void Disconnect()
        {
            CurrentRoom = null;
            // The state is set to Disconnected at once. Photon's Disconnect first moves to
            // Disconnecting, and Disconnected follows once the peer has closed.
            State = ClientState.Disconnected;
        }
    }
}
