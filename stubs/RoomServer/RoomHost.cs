// Stand-in for the game's Photon room server: the rooms and their actors, kept by one host that its clients
// (the Photon stand-in of each Player) reach in process or over TCP on this machine. Messages are JSON objects
// with an "op"; the values the game sends (properties, RPC parameters, event contents) stay encoded as the
// clients wrote them: the host only keeps and forwards them.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Photon.RoomServer
{
    public sealed class RoomHost
    {
        public sealed class Client
        {
            internal readonly Action<JObject> Send;
            internal Room Room;
            internal int ActorNr;
            internal string Lobby;
            internal HashSet<string> ListedRooms = new HashSet<string>();
            internal Action Close;
            internal Client(Action<JObject> send, Action close) { Send = send; Close = close; }
        }

        internal sealed class Actor
        {
            public int Nr;
            public string NickName;
            public string UserId;
            public Client Client;
        }

        internal sealed class Room
        {
            public string Name, Lobby;
            public bool Open = true, Visible = true, CleanupCacheOnLeave = true;
            public int MaxPlayers, EmptyRoomTtl, NextActorNr = 1, MasterClientId;
            public JObject Properties = new JObject();
            public JArray LobbyKeys = new JArray();
            public readonly SortedDictionary<int, Actor> Actors = new SortedDictionary<int, Actor>();
            /// <summary>Cached messages (instantiations, buffered RPCs) a joining client replays, in order.</summary>
            public readonly List<JObject> Cache = new List<JObject>();
            public DateTime EmptySince;
        }

        private readonly object gate = new object();
        private readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
        private readonly List<Client> clients = new List<Client>();

        public Action<string> Log = _ => { };

        public Client Connect(Action<JObject> send, Action close = null)
        {
            var client = new Client(send, close);
            lock (gate) clients.Add(client);
            return client;
        }

        /// <summary>A dropped or closed connection: the client's actor leaves its room.</summary>
        public void Disconnect(Client client)
        {
            lock (gate)
            {
                Leave(client);
                clients.Remove(client);
            }
        }

        /// <summary>Drops the connection of the actor in the room (a lost connection, as the network would lose it); false when there is none.</summary>
        public bool Drop(string roomName, int actorNr)
        {
            Client client;
            lock (gate)
            {
                if (!rooms.TryGetValue(roomName, out var room) || !room.Actors.TryGetValue(actorNr, out var actor) || actor.Client.Close == null) return false;
                client = actor.Client;
            }
            client.Close();
            return true;
        }

        public void Receive(Client client, JObject message)
        {
            lock (gate)
            {
                try { Handle(client, message); }
                catch (Exception e) { Log($"message {message["op"]} failed: {e.Message}"); }
            }
        }

        private void Handle(Client client, JObject m)
        {
            var room = client.Room;
            switch ((string)m["op"])
            {
                case "lobby":
                    client.Lobby = (string)m["lobby"] ?? "";
                    client.ListedRooms.Clear();
                    SendRoomList(client);
                    break;
                case "count":
                    DropExpiredRooms();
                    client.Send(new JObject { ["op"] = "count", ["rooms"] = rooms.Count });
                    break;
                case "enter":
                    Enter(client, m);
                    break;
                case "leave":
                    Leave(client);
                    break;
                case "props":
                    if (room == null) break;
                    foreach (var p in (JObject)m["set"])
                    {
                        if (p.Value.Type == JTokenType.Null) room.Properties.Remove(p.Key);
                        else room.Properties[p.Key] = p.Value;
                    }
                    ToRoom(room, new JObject { ["op"] = "props", ["set"] = m["set"] }, null);
                    UpdateLobbies();
                    break;
                case "flags":
                    if (room == null) break;
                    if (m["open"] != null) room.Open = (bool)m["open"];
                    if (m["visible"] != null) room.Visible = (bool)m["visible"];
                    if (m["max"] != null) room.MaxPlayers = (int)m["max"];
                    m["op"] = "flags";
                    ToRoom(room, m, client);
                    UpdateLobbies();
                    break;
                case "master":
                    if (room == null || !room.Actors.ContainsKey((int)m["actor"])) break;
                    room.MasterClientId = (int)m["actor"];
                    ToRoom(room, new JObject { ["op"] = "master", ["actor"] = room.MasterClientId }, null);
                    break;
                case "rpc":
                case "event":
                case "inst":
                case "destroy":
                case "owner":
                case "serialize":
                    if (room != null) Forward(client, room, m);
                    break;
            }
        }

        /// <summary>
        /// Sends the message to its receivers ("to": others, all, master, or one actor number) with the sender's actor
        /// number and the server time; "cache" keeps it for clients that join later, "uncache" drops cached messages
        /// of the named views.
        /// </summary>
        private void Forward(Client client, Room room, JObject m)
        {
            m["sender"] = client.ActorNr;
            m["ts"] = Environment.TickCount;
            if (m["uncache"] is JArray views)
            {
                var ids = new HashSet<int>(views.Select(v => (int)v));
                room.Cache.RemoveAll(c => c["view"] != null && ids.Contains((int)c["view"]) || c["views"] is JArray vs && vs.Any(v => ids.Contains((int)v)));
            }
            if ((bool?)m["cache"] == true) room.Cache.Add(m);
            var to = (string)m["to"] ?? "others";
            foreach (var actor in room.Actors.Values.ToArray())
            {
                bool send = to == "all" || to == "others" && actor.Nr != client.ActorNr
                    || to == "master" && actor.Nr == room.MasterClientId || to == actor.Nr.ToString();
                if (send) actor.Client.Send(m);
            }
        }

        private void Enter(Client client, JObject m)
        {
            Leave(client);
            DropExpiredRooms();
            string name = (string)m["room"];
            bool create = (bool)m["create"], join = (bool)m["join"];
            if (string.IsNullOrEmpty(name)) name = Guid.NewGuid().ToString();
            rooms.TryGetValue(name, out var room);
            short failure = 0;
            string message = null;
            if (room == null && !create) { failure = 32758; message = "Game does not exist"; }
            else if (room != null && !join) { failure = 32766; message = "A game with the specified id already exist."; }
            else if (room != null && !room.Open) { failure = 32764; message = "Game closed"; }
            else if (room != null && room.MaxPlayers > 0 && room.Actors.Count >= room.MaxPlayers) { failure = 32765; message = "Game full"; }
            if (failure != 0)
            {
                client.Send(new JObject { ["op"] = "enterFailed", ["code"] = failure, ["message"] = message, ["create"] = create && !join });
                return;
            }
            bool created = room == null;
            if (created)
            {
                var o = (JObject)m["options"] ?? new JObject();
                room = new Room
                {
                    Name = name, Lobby = (string)m["lobby"] ?? "",
                    Open = (bool?)o["open"] ?? true, Visible = (bool?)o["visible"] ?? true,
                    MaxPlayers = (int?)o["max"] ?? 0, EmptyRoomTtl = (int?)o["ttl"] ?? 0,
                    CleanupCacheOnLeave = (bool?)o["cleanup"] ?? true,
                    Properties = (JObject)o["props"] ?? new JObject(), LobbyKeys = (JArray)o["lobbyKeys"] ?? new JArray(),
                };
                rooms[name] = room;
                Log($"room '{name}' created ({(room.Visible ? "visible" : "hidden")}, {room.MaxPlayers} max)");
            }
            var actor = new Actor { Nr = room.NextActorNr++, NickName = (string)m["nick"], UserId = (string)m["user"], Client = client };
            if (room.MasterClientId == 0 || !room.Actors.ContainsKey(room.MasterClientId)) room.MasterClientId = actor.Nr;
            room.Actors[actor.Nr] = actor;
            client.Room = room;
            client.ActorNr = actor.Nr;
            Log($"actor {actor.Nr} '{actor.NickName}' joined room '{name}'");
            client.Send(new JObject
            {
                ["op"] = "joined", ["created"] = created, ["room"] = name, ["actor"] = actor.Nr, ["master"] = room.MasterClientId,
                ["open"] = room.Open, ["visible"] = room.Visible, ["max"] = room.MaxPlayers, ["ttl"] = room.EmptyRoomTtl,
                ["props"] = room.Properties, ["players"] = Players(room), ["cache"] = new JArray(room.Cache),
            });
            ToRoom(room, new JObject { ["op"] = "entered", ["actor"] = actor.Nr, ["nick"] = actor.NickName, ["user"] = actor.UserId }, client);
            UpdateLobbies();
        }

        /// <summary>Takes the client's actor out of its room; the others are told, the master passes to the lowest actor number.</summary>
        private void Leave(Client client)
        {
            var room = client.Room;
            if (room == null) return;
            client.Room = null;
            int nr = client.ActorNr;
            room.Actors.Remove(nr);
            Log($"actor {nr} left room '{room.Name}'");
            if (room.CleanupCacheOnLeave) room.Cache.RemoveAll(c => (int?)c["sender"] == nr && (string)c["op"] == "inst" || (int?)c["owner"] == nr);
            ToRoom(room, new JObject { ["op"] = "left", ["actor"] = nr }, null);
            if (room.MasterClientId == nr && room.Actors.Count > 0)
            {
                room.MasterClientId = room.Actors.Keys.First();
                ToRoom(room, new JObject { ["op"] = "master", ["actor"] = room.MasterClientId }, null);
            }
            if (room.Actors.Count == 0)
            {
                room.EmptySince = DateTime.UtcNow;
                DropExpiredRooms();
            }
            UpdateLobbies();
        }

        private static JArray Players(Room room) =>
            new JArray(room.Actors.Values.Select(a => new JObject { ["actor"] = a.Nr, ["nick"] = a.NickName, ["user"] = a.UserId }));

        private static void ToRoom(Room room, JObject message, Client except)
        {
            foreach (var actor in room.Actors.Values.ToArray())
                if (actor.Client != except) actor.Client.Send(message);
        }

        /// <summary>Drops the rooms that have been empty for longer than their EmptyRoomTtl.</summary>
        private void DropExpiredRooms()
        {
            var now = DateTime.UtcNow;
            foreach (var room in rooms.Values.Where(r => r.Actors.Count == 0 && (now - r.EmptySince).TotalMilliseconds >= r.EmptyRoomTtl).ToArray())
            {
                rooms.Remove(room.Name);
                Log($"room '{room.Name}' closed");
            }
        }

        private void UpdateLobbies()
        {
            foreach (var client in clients.Where(c => c.Lobby != null && c.Room == null)) SendRoomList(client);
        }

        /// <summary>The visible rooms of the client's lobby (with the properties listed for the lobby), and those gone since the last list.</summary>
        private void SendRoomList(Client client)
        {
            DropExpiredRooms();
            var list = new JArray();
            var listed = new HashSet<string>();
            foreach (var room in rooms.Values.Where(r => r.Visible && r.Lobby == client.Lobby))
            {
                var props = new JObject();
                foreach (var key in room.LobbyKeys.Select(k => (string)k))
                    if (room.Properties[key] != null) props[key] = room.Properties[key];
                list.Add(new JObject { ["room"] = room.Name, ["open"] = room.Open, ["max"] = room.MaxPlayers, ["count"] = room.Actors.Count, ["props"] = props });
                listed.Add(room.Name);
            }
            foreach (var gone in client.ListedRooms.Except(listed)) list.Add(new JObject { ["room"] = gone, ["removed"] = true });
            client.ListedRooms = listed;
            client.Send(new JObject { ["op"] = "roomList", ["rooms"] = list, ["count"] = rooms.Count });
        }
    }
}
