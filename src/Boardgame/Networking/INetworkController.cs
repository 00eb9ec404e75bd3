/*
 * Wraps the networking session built on Photon: connection state, player list, room settings and
 * custom properties, network id allocation, host migration and connection events.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;


namespace Boardgame.Networking
{
    public interface INetworkController
    {
        PlayerId PlayerID { get; }
        bool IsMasterClient { get; }

        bool Connected { get; }
        bool IsOfflineMode { get; set; }
        List<NetworkPlayer> PlayerList { get; }
        bool LocalPlayerExistsInPlayerList { get; }
        int RoomMaxPlayers { get; }

        int AllocateNetworkID();

        void Connect(string connectionString);
        void Disconnect();
        void TryTriggerHostMigration();

        bool HasRoom();
        void SetRoomVisibile(bool visible);
        bool GetRoomVisibile();
        void SetRoomOpen(bool open);
        bool GetRoomOpen();
        object GetCustomRoomProperty(string key);
        /// <summary>
        /// Generic form of GetCustomRoomProperty that gives the value typed as T through an out
        /// parameter and reports through a bool whether it succeeded, instead of returning an
        /// untyped object.
        /// </summary>
        bool TryGetCustomRoomProperty<T>(string key, out T value);

        # region delegates
        /// <summary>
        /// Events raised for connection, lobby, room and player changes; the short and string pairs
        /// on the failure events carry a return code and a message.
        /// </summary>
        event Action LobbyEntered;
        event Action ConnectedToServer;
        event Action JoinedRoom;
        event Action<short, string> CreateRoomFailed;
        event Action<DisconnectCause> Disconnected;
        event Action<short, string> JoinRoomFailed;
        event Action<NetworkPlayer> MasterClientChanged;
        event Action<NetworkPlayer> OtherPlayerDisconnected;
        event Action<NetworkPlayer> OtherPlayerJoined;
        event Action<short, string> RandomJoinFailed;
        event Action LocalPlayerLeftRoom;
        event Action<List<RoomInfo>> ReceivedRoomListUpdate;
        #endregion
    }
}
