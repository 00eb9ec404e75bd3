// Stand-in for the lounge's web services (part of the web services stand-in, see Program.cs), on this machine only:
//   POST auth.example/authTokens                               the sign-in's token service: a platform account (platform, userId,
//                                                                displayName) gets an access token (tokens last as long as the service)
//   POST api.services.example/leaderboards/gameplay              a finished arcade game's score, by the token's player: stored
//   GET  api.services.example/leaderboards/leaderboard/GAME/N    the game's N best scores, best first (an earlier game first on a tie)
//   POST api.services.example/discord/messages/send/secure       a lounge photo (PNG, base64) with its message, by the token's player:
//                                                                stored under photos/ in the store folder
// The scores are kept in leaderboards.json in the store folder, so they outlive the service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;

namespace WebServices
{
    public sealed partial class GameServices
    {
        /// <summary>
        /// Every request is handled under one lock, so the token table and the score and photo
        /// files are never used by two requests at once; tokens live only in this dictionary, while
        /// gameplay ids come from the count of stored scores and photo ids from the count of PNG
        /// files already in photos.
        /// </summary>
        readonly Dictionary<string, JsonObject> m_Accounts = new Dictionary<string, JsonObject>();
        readonly object m_Lock = new object();

        bool IsLoungeHost(string host) => host == "auth.example" || host == "api.services.example";

        void AnswerLounge(HttpListenerContext context, string host, string[] path)
        {
            string method = context.Request.HttpMethod;
            lock (m_Lock)
            {
                if (host == "auth.example" && method == "POST" && path.SequenceEqual(new[] { "authTokens" }))
                {
                    Reply(context, 200, "application/json", SignIn(JsonNode.Parse(Body(context.Request))));
                    return;
                }
                var account = Account(context.Request);
                if (account == null)
                    Reply(context, 401, "text/plain", "Not signed in");
                else if (method == "POST" && path.SequenceEqual(new[] { "leaderboards", "gameplay" }))
                    Reply(context, 200, "application/json", PostScore(account, JsonNode.Parse(Body(context.Request))));
                else if (method == "GET" && path.Length == 4 && path[0] == "leaderboards" && path[1] == "leaderboard" && int.TryParse(path[3], out int limit))
                    Reply(context, 200, "application/json", Leaderboard(path[2], limit));
                else if (method == "POST" && path.SequenceEqual(new[] { "discord", "messages", "send", "secure" }))
                    Reply(context, 200, "application/json", StorePhoto(account, JsonNode.Parse(Body(context.Request))));
                else
                    Reply(context, 404, "text/plain", "Not found");
            }
        }

        static string Body(HttpListenerRequest request)
        {
            using var reader = new StreamReader(request.InputStream, request.ContentEncoding);
            return reader.ReadToEnd();
        }

        /// <summary>The account a request's bearer token was given to; none without a known token.</summary>
        JsonObject Account(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"] ?? "";
            return header.StartsWith("Bearer ") && m_Accounts.TryGetValue(header.Substring(7), out var account) ? account : null;
        }

        string SignIn(JsonNode credentials)
        {
            string platform = (string)credentials["platform"], user = (string)credentials["userId"];
            if (string.IsNullOrEmpty(platform) || string.IsNullOrEmpty(user)) throw new InvalidDataException("no platform account");
            var token = Guid.NewGuid().ToString("N");
            m_Accounts[token] = new JsonObject
            {
                ["rg_user_id"] = platform + "-" + user,
                ["display_name"] = (string)credentials["displayName"] ?? user,
            };
            Console.WriteLine($"[WebServices] signed in {platform}-{user} ({(string)m_Accounts[token]["display_name"]})");
            return new JsonObject { ["token"] = token }.ToJsonString();
        }

        string ScoresFile => Path.Combine(Store, "leaderboards.json");

        JsonArray Scores() => File.Exists(ScoresFile) ? JsonNode.Parse(File.ReadAllText(ScoresFile)).AsArray() : new JsonArray();

        string PostScore(JsonObject account, JsonNode play)
        {
            var scores = Scores();
            int id = scores.Count + 1;
            scores.Add(new JsonObject
            {
                ["gameplay_id"] = id,
                ["game_code"] = (string)play["game_code"],
                ["rg_user_id"] = (string)account["rg_user_id"],
                ["display_name"] = (string)account["display_name"],
                ["score"] = (int)play["score"],
                ["game_completed"] = DateTime.UtcNow.ToString("o"),
            });
            Directory.CreateDirectory(Store);
            File.WriteAllText(ScoresFile, scores.ToJsonString());
            Console.WriteLine($"[WebServices] score {(int)play["score"]} in {(string)play["game_code"]} by {(string)account["display_name"]} stored (gameplay {id})");
            return new JsonObject { ["gameplay_id"] = id }.ToJsonString();
        }

        string Leaderboard(string game, int limit)
        {
            var best = Scores().Select(s => s.AsObject()).Where(s => (string)s["game_code"] == game)
                .OrderByDescending(s => (int)s["score"]).ThenBy(s => (string)s["game_completed"], StringComparer.Ordinal).Take(Math.Max(0, limit)).ToList();
            var leaders = new JsonArray();
            for (int i = 0; i < best.Count; i++)
                leaders.Add(new JsonObject
                {
                    ["rank"] = i + 1,
                    ["rg_user_id"] = (string)best[i]["rg_user_id"],
                    ["display_name"] = (string)best[i]["display_name"],
                    ["score"] = (int)best[i]["score"],
                    ["game_completed"] = (string)best[i]["game_completed"],
                });
            return new JsonObject { ["updated"] = DateTime.UtcNow.ToString("o"), ["game_code"] = game, ["leaders"] = leaders }.ToJsonString();
        }

        string StorePhoto(JsonObject account, JsonNode message)
        {
            var image = Convert.FromBase64String((string)message["image"] ?? "");
            var folder = Directory.CreateDirectory(Path.Combine(Store, "photos")).FullName;
            int id = Directory.GetFiles(folder, "*.png").Length + 1;
            var file = Path.Combine(folder, $"photo{id}.png");
            File.WriteAllBytes(file, image);
            File.WriteAllText(Path.ChangeExtension(file, ".txt"),
                $"channel: {(string)message["channel"]}\nfrom: {(string)account["display_name"]} ({(string)account["rg_user_id"]})\nmessage: {(string)message["message"]}\n");
            Console.WriteLine($"[WebServices] stored {file} ({image.Length} bytes): {(string)message["message"]}");
            return new JsonObject { ["message_id"] = id }.ToJsonString();
        }
    }
}
