/*
 * Adapts Photon PUN to the game's INetworkController. Queries read PhotonNetwork's static state,
 * and each PUN callback override re-raises its event as a plain C# event, turning Photon players
 * into NetworkPlayer values with filtered nicknames. Connect copies the project's Photon app
 * settings and optionally points them at a host and port read from a text file in persistent
 * storage. Once the master server answers, OnConnectedToMaster joins the lobby unless offline or
 * already in one. The visibility, open and max-player members dereference CurrentRoom directly, so
 * HasRoom should be true before calling them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Photon.Pun;
using Photon.Realtime;
using Prototyping;
using UnityEngine;

namespace Boardgame.Networking
{
    using Player = Photon.Realtime.Player;

    public class PhotonNetworkController : MonoBehaviourPunCallbacks, INetworkController
    {
        bool INetworkController.IsMasterClient => PhotonNetwork.IsMasterClient;
        bool INetworkController.Connected => PhotonNetwork.IsConnected;
        /// <summary>
        /// Reads and writes PUN's global OfflineMode flag, so a change affects all Photon use in
        /// the process, not just this component.
        /// </summary>
        public bool IsOfflineMode
        {
            get => PhotonNetwork.OfflineMode;
            set => PhotonNetwork.OfflineMode = value;

        }

        /// <summary>
        /// These are raised only from the callback overrides below. Each invocation is
        /// null-conditional, so having no subscribers is fine.
        /// </summary>
        public event Action LobbyEntered;
        public event Action ConnectedToServer;
        public event Action JoinedRoom;
        public event Action<short, string> CreateRoomFailed;
        public event Action<DisconnectCause> Disconnected;
        public event Action<short, string> JoinRoomFailed;
        public event Action<NetworkPlayer> MasterClientChanged;
        public event Action<NetworkPlayer> OtherPlayerDisconnected;
        public event Action<NetworkPlayer> OtherPlayerJoined;
        public event Action<short, string> RandomJoinFailed;
        public event Action LocalPlayerLeftRoom;
        public event Action<List<RoomInfo>> ReceivedRoomListUpdate;

        private void Awake()
        {

        }

        /// <summary>
        /// The local Photon actor number becomes the PlayerId used throughout the game.
        /// </summary>
        PlayerId INetworkController.PlayerID => new PlayerId(PhotonNetwork.LocalPlayer.ActorNumber);

        List<NetworkPlayer> INetworkController.PlayerList
        {
            get
            {
                // A new list is built on every read, so changing it does not affect Photon's
                // player list.
                var networkPlayers = new List<NetworkPlayer>();
                for (int i = 0; i < PhotonNetwork.PlayerList.Length; i++)
                {
                    Player photonPlayer = PhotonNetwork.PlayerList[i];
                    // The actor number serves both as the ID and as the key for the nickname
                    // lookup.
                    networkPlayers.Add(new NetworkPlayer
                    {
                        ID = new PlayerId(photonPlayer.ActorNumber),
                        nickname = GetPlayerNickName(new PlayerId(photonPlayer.ActorNumber)),
                        isMasterClient = photonPlayer.IsMasterClient
                    });
                }
                return networkPlayers;
            }
        }

        /// <summary>
        /// Compares actor numbers of PhotonNetwork.PlayerList against the local player's. False
        /// when no entry carries the local actor number.
        /// </summary>
        public bool LocalPlayerExistsInPlayerList => Array.Exists(PhotonNetwork.PlayerList, p => p.ActorNumber == PhotonNetwork.LocalPlayer.ActorNumber);

        /// <summary>
        /// Throws NullReferenceException when there is no current room.
        /// </summary>
        public int RoomMaxPlayers => PhotonNetwork.CurrentRoom.MaxPlayers;

        public int AllocateNetworkID()
        {
            // Only the master client reaches the ID generator; any other client gets an exception
            // instead of an ID.
            if (!PhotonNetwork.IsMasterClient)
            {
                throw new Exception("Not allowed to allocate network IDs: Not master client.");
            }

            return NetworkIDController.GenerateNetworkID();
        }

        public void Disconnect()
        {
            PhotonNetwork.Disconnect();
        }

        public void Connect(string connectionString)
        {
            // The copy lets the overrides below change only this connection attempt, leaving the
            // shared PhotonServerSettings asset untouched.
            var photonAppSettings = new AppSettings();
            PhotonNetwork.PhotonServerSettings.AppSettings.CopyTo(photonAppSettings);

            // Check for custom server config in persistent storage to override photon server settings, if available.
            if (GetCustomServerAddressFromFile(Path.Join(Application.persistentDataPath, "customphoton.txt"), out var customAddress, out var customPort))
            {
                photonAppSettings.Server = customAddress;
                photonAppSettings.Port = customPort;
                // With the name server off, PUN connects straight to the given server. FixedRegion
                // is emptied because region selection happens only through the name server.
                photonAppSettings.UseNameServer = false;
                photonAppSettings.FixedRegion = "";
            }

            PhotonNetwork.ConnectUsingSettings(photonAppSettings, PhotonNetwork.PhotonServerSettings.StartInOfflineMode);
            PhotonNetwork.GameVersion = connectionString;
        }

        /// <summary>
        /// Reads a "host:port" override. Returns true only when the file exists, is readable,
        /// splits on ':' into exactly two parts and the second part parses as an int. For
        /// "host:5055\n", port is 5055, because int.TryParse's default style accepts trailing white
        /// space. A value with more than one colon, such as an IPv6 address, is rejected.
        /// </summary>
        private static bool GetCustomServerAddressFromFile(string customPhotonPath, out string serverAddress, out int port)
        {
            // The out parameters must be set on every path; null and 0 are what callers see when
            // false is returned.
            serverAddress = null;
            port = 0;

            var fileContents = "";
            if (File.Exists(customPhotonPath))
            {
                try
                {
                    fileContents = File.ReadAllText(customPhotonPath);
                }
                catch (Exception e)
                {
                    // A read failure is logged and treated the same as having no override file.
                    RG.LogError("Can't read custom photon server file even though it is present.");
                    RG.LogError(e.ToString());
                    return false;
                }
            }
            // No custom file was found.
            else
            {
                return false;
            }

            var fileContentSplit = fileContents.Split(':');
            if (fileContentSplit.Length == 2)
            {
                serverAddress = fileContentSplit[0];
                // If the port does not parse, TryParse leaves port at 0 and returns false, while
                // serverAddress is already set. Callers should use the out values only on true.
                return int.TryParse(fileContentSplit[1], out port);
            }

            RG.LogError("Invalid format of custom photon server.");
            return false;
        }

        /// <summary>
        /// Hands the master role to the first entry of PlayerListOthers and does nothing when the
        /// local player is alone. SendAllOutgoingCommands pushes the request out now instead of
        /// waiting for the next regular dispatch. A false result means the request was not sent.
        /// The switch itself shows up later through OnMasterClientSwitched.
        /// </summary>
        public void TryTriggerHostMigration()
        {
            var playerList = PhotonNetwork.PlayerListOthers; // dont include self, aka. this master client, do include new master client

            if (playerList.Length > 0)
            {
                var sentMigrationRequest = PhotonNetwork.SetMasterClient(playerList[0]);
                PhotonNetwork.SendAllOutgoingCommands();

                if (sentMigrationRequest)
                {
                    RG.Log("Successfully sent hostmigration request.");
                }
                else
                {
                    RG.Log("Could not send host migration request.");
                }
            }
        }

        public bool HasRoom()
        {
            return PhotonNetwork.CurrentRoom != null;
        }

        public void SetRoomVisibile(bool visible)
        {
            PhotonNetwork.CurrentRoom.IsVisible = visible;
        }

        public bool GetRoomVisibile()
        {
            return PhotonNetwork.CurrentRoom.IsVisible;
        }

        public void SetRoomOpen(bool open)
        {
            PhotonNetwork.CurrentRoom.IsOpen = open;
        }

        public bool GetRoomOpen()
        {
            return PhotonNetwork.CurrentRoom.IsOpen;
        }

        /// <summary>
        /// Returns null when there is no room or the key is absent. The "?. == true" pattern turns
        /// a null room into false. A key stored with a null value is indistinguishable from a
        /// missing key.
        /// </summary>
        public object GetCustomRoomProperty(string key)
        {
            if (PhotonNetwork.CurrentRoom?.CustomProperties.ContainsKey(key) == true)
            {
                return PhotonNetwork.CurrentRoom.CustomProperties[key];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Succeeds only when the stored object is a T. "is" does no numeric conversion: a boxed
        /// int read with T = long returns false. A null value, a missing key or no room all give
        /// default and false.
        /// </summary>
        public bool TryGetCustomRoomProperty<T>(string key, out T value)
        {
            var valueObj = GetCustomRoomProperty(key);

            if (valueObj is T)
            {
                var propertyValue = (T)valueObj;
                value = propertyValue;
                return true;
            }

            value = default;
            return false;
        }

        #region MonoBehaviourPunCallbacks overrides

        public override void OnJoinedLobby()
        {
            LobbyEntered?.Invoke();
        }

        /// <summary>
        /// JoinLobby is asynchronous, so ConnectedToServer fires before LobbyEntered. The lobby is
        /// skipped in offline mode and when already inside one.
        /// </summary>
        public override void OnConnectedToMaster()
        {
            if (!PhotonNetwork.InLobby && !PhotonNetwork.OfflineMode)
            {
                PhotonNetwork.JoinLobby();
            }

            ConnectedToServer?.Invoke();
        }

        public override void OnJoinedRoom()
        {
            JoinedRoom?.Invoke();
        }

        public override void OnCreateRoomFailed(short returnCode, string message)
        {
            CreateRoomFailed?.Invoke(returnCode, message);
        }

        public override void OnDisconnected(DisconnectCause cause)
        {
            Disconnected?.Invoke(cause);
        }

        public override void OnJoinRoomFailed(short returnCode, string message)
        {
            JoinRoomFailed?.Invoke(returnCode, message);
        }

        public override void OnMasterClientSwitched(Player newMasterClient)
        {
            // isMasterClient reflects the new master's flag at the moment of the switch.
            MasterClientChanged?.Invoke(new NetworkPlayer
            {
                ID = new PlayerId(newMasterClient.ActorNumber),
                isMasterClient = newMasterClient.IsMasterClient,
                nickname = GetPlayerNickName(new PlayerId(newMasterClient.ActorNumber))
            });
        }

        public override void OnPlayerLeftRoom(Player otherPlayer)
        {
            // The nickname is still looked up by actor number through PlayerHub after the player
            // has left the room.
            OtherPlayerDisconnected?.Invoke(new NetworkPlayer
            {
                ID = new PlayerId(otherPlayer.ActorNumber),
                isMasterClient = otherPlayer.IsMasterClient,
                nickname = GetPlayerNickName(new PlayerId(otherPlayer.ActorNumber))
            });
        }

        public override void OnJoinRandomFailed(short returnCode, string message)
        {
            RandomJoinFailed?.Invoke(returnCode, message);
        }

        public override void OnLeftRoom()
        {
            LocalPlayerLeftRoom?.Invoke();
        }

        public override void OnRoomListUpdate(List<RoomInfo> rooms)
        {
            ReceivedRoomListUpdate?.Invoke(rooms);
        }

        public override void OnPlayerEnteredRoom(Player newPlayer)
        {
            OtherPlayerJoined?.Invoke(new NetworkPlayer
            {
                ID = new PlayerId(newPlayer.ActorNumber),
                isMasterClient = newPlayer.IsMasterClient,
                nickname = GetPlayerNickName(new PlayerId(newPlayer.ActorNumber))
            });
        }

        /// <summary>
        /// Every NetworkPlayer built here takes its name from PlayerHub's filtered lookup, keyed by
        /// the actor-number PlayerId, rather than from Photon's own NickName.
        /// </summary>
        private string GetPlayerNickName(PlayerId playerID)
        {
            return PlayerHub.GetFilteredPlayerNickName(playerID);
        }

        #endregion

    }
}
