// Stand-in for the game's room code service (api.rooms.example), on this machine only: POST privateRooms/rooms/ with
// {"floorId": "1", "customId": "ID"} (Boardgame.Social.StringToRoomCode) answers the private room of that custom id:
// {"floorId", "photonRoomId", "accessCode", "customId"}. The first request for an id gives it a new five-digit access code
// that no other id holds; every later request for the id answers the same room. The rooms are kept in privateRooms.json
// in the store folder, so they outlive a restart of the service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace WebServices
{
    public sealed class PrivateRooms
    {
        public const string Host = "api.rooms.example";

        readonly string m_File;
        readonly Random m_Random = new Random();
        readonly Dictionary<string, string> m_CodeById;

        public PrivateRooms(string storeFolder)
        {
            m_File = Path.Combine(storeFolder, "privateRooms.json");
            m_CodeById = File.Exists(m_File)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(m_File))
                : new Dictionary<string, string>();
        }

        /// <summary>The room of the request's custom id (made on its first request), as the service's JSON answer.</summary>
        public string Room(string requestBody)
        {
            var request = JsonNode.Parse(requestBody);
            string floorId = (string)request?["floorId"];
            string customId = (string)request?["customId"];
            if (string.IsNullOrEmpty(customId)) throw new ArgumentException("customId is missing");
            lock (m_CodeById)
            {
                if (!m_CodeById.TryGetValue(customId, out var accessCode))
                {
                    var taken = new HashSet<string>(m_CodeById.Values);
                    do accessCode = m_Random.Next(0, 100000).ToString("D5"); while (taken.Contains(accessCode));
                    m_CodeById[customId] = accessCode;
                    Directory.CreateDirectory(Path.GetDirectoryName(m_File));
                    File.WriteAllText(m_File, JsonSerializer.Serialize(m_CodeById));
                    Console.WriteLine($"[WebServices] private room {accessCode} made for \"{customId}\"");
                }
                return new JsonObject
                {
                    ["floorId"] = floorId,
                    ["photonRoomId"] = "1" + accessCode,
                    ["accessCode"] = accessCode,
                    ["customId"] = customId,
                }.ToJsonString();
            }
        }
    }
}
