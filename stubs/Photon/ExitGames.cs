// Stand-in for the Photon client base library (ExitGames.Client.Photon): plain types; the custom type registrations write and read values sent to the room server (Photon.Realtime.Wire).
using System;
using System.Collections.Generic;
using System.IO;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's property table: a dictionary where a missing key reads as null.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }
        public Hashtable(int capacity) : base(capacity) { }

        public new object this[object key]
        {
            get => TryGetValue(key, out var value) ? value : null;
            set => base[key] = value;
        }

        public override string ToString()
        {
            var parts = new List<string>();
            foreach (var pair in this) parts.Add($"({pair.Key?.GetType().Name}){pair.Key}=({pair.Value?.GetType().Name}){pair.Value}");
            return "{" + string.Join(", ", parts) + "}";
        }
    }

    public struct SendOptions
    {
        public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };
        public bool Reliability;
    }

    /// <summary>An event as delivered to IOnEventCallback targets.</summary>
    public class EventData
    {
        internal const byte SenderKey = 254, CustomDataKey = 245;
        public byte Code;
        public readonly Dictionary<byte, object> Parameters = new Dictionary<byte, object>();

        public int Sender => Parameters.TryGetValue(SenderKey, out var sender) && sender is int actor ? actor : -1;
        public object CustomData => Parameters.TryGetValue(CustomDataKey, out var data) ? data : null;
    }

    /// <summary>A growable byte buffer with a position, used by custom type serializers.</summary>
    public class StreamBuffer
    {
        private readonly MemoryStream stream;

        public StreamBuffer(int size = 0) { stream = new MemoryStream(size); }

        public int Length => (int)stream.Length;
        public int Position { get => (int)stream.Position; set => stream.Position = value; }

        public void Write(byte[] buffer, int offset, int count) => stream.Write(buffer, offset, count);
        public int Read(byte[] buffer, int offset, int count) => stream.Read(buffer, offset, count);
        internal byte[] ToArray() => stream.ToArray();
    }

    public delegate short SerializeStreamMethod(StreamBuffer outStream, object customObject);
    public delegate object DeserializeStreamMethod(StreamBuffer inStream, short length);

    /// <summary>The client peer; here it keeps the custom type registrations (values never leave the process).</summary>
    public class PhotonPeer
    {
        internal sealed class CustomType
        {
            public readonly Type Type;
            public readonly byte Code;
            public readonly SerializeStreamMethod Serialize;
            public readonly DeserializeStreamMethod Deserialize;
            public CustomType(Type type, byte code, SerializeStreamMethod serialize, DeserializeStreamMethod deserialize)
            { Type = type; Code = code; Serialize = serialize; Deserialize = deserialize; }
        }

        private static readonly Dictionary<Type, CustomType> typesByType = new Dictionary<Type, CustomType>();
        private static readonly Dictionary<byte, CustomType> typesByCode = new Dictionary<byte, CustomType>();

        /// <summary>Registers a custom type; false when the type or the code is already taken.</summary>
        public static bool RegisterType(Type customType, byte code, SerializeStreamMethod serializeMethod, DeserializeStreamMethod constructor)
        {
            if (customType == null || typesByType.ContainsKey(customType) || typesByCode.ContainsKey(code)) return false;
            var entry = new CustomType(customType, code, serializeMethod, constructor);
            typesByType[customType] = entry;
            typesByCode[code] = entry;
            return true;
        }

        internal static CustomType Custom(Type type) => typesByType.TryGetValue(type, out var entry) ? entry : null;
        internal static CustomType Custom(byte code) => typesByCode.TryGetValue(code, out var entry) ? entry : throw new InvalidOperationException($"No custom type registered with code {code}.");
    }
}
