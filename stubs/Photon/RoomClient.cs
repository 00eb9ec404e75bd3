// Stand-in for the Photon client's connection to its room server: the room host in this process, or the room
// server program (stubs/RoomServer) over TCP at the address of the setting PHOTON_SERVER (or the connection's
// AppSettings.Server/Port, loopback only); messages from the server are queued and handled on the frame loop. Also the Photon
// wire format of the values the game sends (primitives, strings, arrays, Hashtable, Vector2/3, Quaternion and
// the custom types registered with PhotonPeer.RegisterType), written with their registered serializers.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Photon.RoomServer;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Photon.Realtime
{
    internal sealed class RoomClient
    {
        public const string Setting = "PHOTON_SERVER";
        private static readonly RoomHost InProcessHost = new RoomHost();

        private readonly ConcurrentQueue<JObject> incoming = new ConcurrentQueue<JObject>();
        private readonly Action<JObject> handle;
        private RoomHost.Client local;
        private TcpClient socket;
        private StreamWriter writer;
        private volatile bool closed;

        private RoomClient(Action<JObject> handle) { this.handle = handle; }

        /// <summary>The server address: PHOTON_SERVER, else the settings' Server:Port, else null for the room host in this process.</summary>
        public static string Address(AppSettings settings)
        {
            var address = Environment.GetEnvironmentVariable(Setting);
            if (!string.IsNullOrEmpty(address)) return address;
            return string.IsNullOrEmpty(settings?.Server) ? null : settings.Server + ":" + (settings.Port == 0 ? 5055 : settings.Port);
        }

        /// <summary>Connects; messages are handed to the handler on the frame loop, a null message when the connection is lost.</summary>
        public static RoomClient Open(string address, Action<JObject> handle, out string error)
        {
            error = null;
            var client = new RoomClient(handle);
            if (address == null)
            {
                client.local = InProcessHost.Connect(m => client.Receive(JObject.Parse(m.ToString(Formatting.None))));
                return client;
            }
            try
            {
                int colon = address.LastIndexOf(':');
                var host = address.Substring(0, colon);
                // The room server runs on this machine: only loopback addresses are reached.
                var ip = Array.Find(Dns.GetHostAddresses(host), IPAddress.IsLoopback);
                // Unlike the Photon client, which reaches remote servers by name or address, a
                // host that resolves to no loopback address fails here, so Open returns null with
                // this message as its error.
                if (ip == null) throw new InvalidOperationException($"{host} is not an address of this machine (loopback).");
                client.socket = new TcpClient();
                client.socket.Connect(ip, int.Parse(address.Substring(colon + 1)));
                var stream = client.socket.GetStream();
                client.writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
                new Thread(() => client.ReadLoop(new StreamReader(stream, Encoding.UTF8))) { IsBackground = true, Name = "Photon room client" }.Start();
                return client;
            }
            catch (Exception e)
            {
                error = e.Message;
                return null;
            }
        }

        public void Send(JObject message)
        {
            if (closed) return;
            if (local != null) { InProcessHost.Receive(local, message); return; }
            try { lock (writer) writer.WriteLine(message.ToString(Formatting.None)); }
            catch (Exception) { Lost(); }
        }

        public void Close()
        {
            if (closed) return;
            closed = true;
            if (local != null) InProcessHost.Disconnect(local);
            socket?.Close();
        }

        private void ReadLoop(StreamReader reader)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null) Receive(JObject.Parse(line));
            }
            catch (Exception) { }
            Lost();
        }

        private void Lost()
        {
            if (closed) return;
            closed = true;
            socket?.Close();
            Receive(null);
        }

        private void Receive(JObject message)
        {
            // As Photon's client gets them, a room's cached messages come after its join, each on its own: they wait while
            // the message queue is paused (as a join callback may do).
            var cache = (string)message?["op"] == "joined" ? message["cache"] as JArray : null;
            if (cache != null) message.Remove("cache");
            incoming.Enqueue(message);
            if (cache != null) foreach (JObject cached in cache) incoming.Enqueue(cached);
            EngineLoop.Post(Pump);
        }

        /// <summary>Handles the queued messages while the message queue runs (PhotonNetwork.IsMessageQueueRunning).</summary>
        private void Pump()
        {
            while (Photon.Pun.PhotonNetwork.IsMessageQueueRunning && incoming.TryDequeue(out var message))
            {
                try { handle(message); }
                catch (Exception e) { Debug.LogException(e); }
            }
            if (!incoming.IsEmpty) EngineLoop.Post(Pump);
        }
    }

    /// <summary>The values the game sends, written as tagged binary (base64 in the messages).</summary>
    internal static class Wire
    {
        public static string Encode(object value)
        {
            var stream = new MemoryStream();
            Write(new BinaryWriter(stream), value);
            return Convert.ToBase64String(stream.ToArray());
        }

        public static object Decode(string text) => text == null ? null : Read(new BinaryReader(new MemoryStream(Convert.FromBase64String(text))));

        public static JArray EncodeAll(object[] values)
        {
            var array = new JArray();
            foreach (var v in values ?? new object[0]) array.Add(Encode(v));
            return array;
        }

        public static object[] DecodeAll(JToken values)
        {
            if (!(values is JArray array)) return new object[0];
            var result = new object[array.Count];
            for (int i = 0; i < result.Length; i++) result[i] = Decode((string)array[i]);
            return result;
        }

        /// <summary>A property table as JSON: each key encoded, each value encoded (null removes the key).</summary>
        public static JObject EncodeTable(Hashtable table)
        {
            var json = new JObject();
            if (table == null) return json;
            foreach (DictionaryEntry pair in (IDictionary)table) json[Encode(pair.Key)] = pair.Value == null ? JValue.CreateNull() : (JToken)Encode(pair.Value);
            return json;
        }

        public static Hashtable DecodeTable(JToken json)
        {
            var table = new Hashtable();
            if (json is JObject o)
                foreach (var p in o) table[Decode(p.Key)] = p.Value.Type == JTokenType.Null ? null : Decode((string)p.Value);
            return table;
        }

        private static void Write(BinaryWriter w, object value)
        {
            switch (value)
            {
                case null: w.Write((byte)'*'); return;
                case bool b: w.Write((byte)'o'); w.Write(b); return;
                case byte b: w.Write((byte)'b'); w.Write(b); return;
                case short s: w.Write((byte)'k'); w.Write(s); return;
                case int i: w.Write((byte)'i'); w.Write(i); return;
                case long l: w.Write((byte)'l'); w.Write(l); return;
                case float f: w.Write((byte)'f'); w.Write(f); return;
                case double d: w.Write((byte)'d'); w.Write(d); return;
                case string s: w.Write((byte)'s'); w.Write(s); return;
                case byte[] bytes: w.Write((byte)'x'); w.Write(bytes.Length); w.Write(bytes); return;
                case Vector2 v: w.Write((byte)'W'); w.Write(v.x); w.Write(v.y); return;
                case Vector3 v: w.Write((byte)'V'); w.Write(v.x); w.Write(v.y); w.Write(v.z); return;
                case Quaternion q: w.Write((byte)'Q'); w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w); return;
                case Hashtable table:
                    w.Write((byte)'h'); w.Write(table.Count);
                    foreach (var pair in table) { Write(w, pair.Key); Write(w, pair.Value); }
                    return;
            }
            var custom = PhotonPeer.Custom(value.GetType());
            if (custom != null)
            {
                var buffer = new StreamBuffer();
                custom.Serialize(buffer, value);
                var bytes = buffer.ToArray();
                w.Write((byte)'c'); w.Write(custom.Code); w.Write(bytes.Length); w.Write(bytes);
                return;
            }
            if (value is Array array)
            {
                var elementType = array.GetType().GetElementType();
                w.Write((byte)'y'); w.Write((elementType.IsEnum ? Enum.GetUnderlyingType(elementType) : elementType).AssemblyQualifiedName); w.Write(array.Length);
                foreach (var item in array) Write(w, item);
                return;
            }
            if (value.GetType().IsEnum)
            {
                // As Photon does, an enum goes as its underlying integer.
                Write(w, Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType())));
                return;
            }
            throw new NotSupportedException($"Photon cannot serialize a value of type {value.GetType()}.");
        }

        private static object Read(BinaryReader r)
        {
            switch ((char)r.ReadByte())
            {
                case '*': return null;
                case 'o': return r.ReadBoolean();
                case 'b': return r.ReadByte();
                case 'k': return r.ReadInt16();
                case 'i': return r.ReadInt32();
                case 'l': return r.ReadInt64();
                case 'f': return r.ReadSingle();
                case 'd': return r.ReadDouble();
                case 's': return r.ReadString();
                case 'x': return r.ReadBytes(r.ReadInt32());
                case 'W': return new Vector2(r.ReadSingle(), r.ReadSingle());
                case 'V': return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                case 'Q': return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                case 'h':
                {
                    int count = r.ReadInt32();
                    var table = new Hashtable(count);
                    for (int i = 0; i < count; i++) { var key = Read(r); table[key] = Read(r); }
                    return table;
                }
                case 'c':
                {
                    var custom = PhotonPeer.Custom(r.ReadByte());
                    var bytes = r.ReadBytes(r.ReadInt32());
                    var buffer = new StreamBuffer(bytes.Length);
                    buffer.Write(bytes, 0, bytes.Length);
                    buffer.Position = 0;
                    return custom.Deserialize(buffer, (short)bytes.Length);
                }
                case 'y':
                {
                    var type = Type.GetType(r.ReadString());
                    var array = Array.CreateInstance(type, r.ReadInt32());
                    for (int i = 0; i < array.Length; i++) array.SetValue(Read(r), i);
                    return array;
                }
            }
            throw new InvalidDataException("Unknown Photon value tag.");
        }
    }
}
