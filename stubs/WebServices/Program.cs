// Stand-in for the game's web services, on this machine only (http://127.0.0.1:PORT/). The game's requests reach it through
// the UnityWebRequest stand-in, which sends a request for https://HOST/PATH to GAME_SERVICES_URL/HOST/PATH. It serves only
// what the game's code calls on the desktop player:
//   GET  news.invalid/news.json                 the news flash pages (NewsFlash.CloudStoreNewsProvider): Data/news.json
//   GET  title-selector.example/GAME/VERSION     the title and version check (PlayFabTitleIdComponent): Data/versions.json
//   PUT  log-storage.example/logs/...           log files (saveLog, the pause menu's bug report, saveState: RGLogging.SaveLogFile)
//                                                 stored under the store folder at the same path
//   POST api.rooms.example/privateRooms/rooms/   a group's private room code (StringToRoomCode): PrivateRooms.cs
//   the lounge's sign-in, leaderboards and photo uploads: see Lounge.cs
// Options: --port N (0 picks a free one; default 8765), --data DIR (default: Data beside the executable), --store DIR
// (default: Uploads beside the executable).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace WebServices
{
    public sealed partial class GameServices : IDisposable
    {
        readonly string m_Data;
        readonly HttpListener m_Listener = new HttpListener();
        readonly PrivateRooms m_Rooms;

        /// <summary>The folder uploaded files are stored in.</summary>
        public string Store { get; }

        /// <summary>The base URL the service answers on (set GAME_SERVICES_URL to it).</summary>
        public string Url { get; private set; }

        public GameServices(string dataFolder, string storeFolder)
        {
            m_Data = Path.GetFullPath(dataFolder);
            Store = Path.GetFullPath(storeFolder);
            m_Rooms = new PrivateRooms(Store);
        }

        public static void Main(string[] args)
        {
            string Option(string name, string fallback)
            {
                int i = Array.IndexOf(args, name);
                return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
            }
            var home = AppContext.BaseDirectory;
            using var services = new GameServices(Option("--data", Path.Combine(home, "Data")), Option("--store", Path.Combine(home, "Uploads")));
            services.Start(int.Parse(Option("--port", "8765")));
            Console.WriteLine($"[WebServices] listening on {services.Url} (data: {services.m_Data}, store: {services.Store})");
            Console.WriteLine($"[WebServices] start the game with GAME_SERVICES_URL={services.Url}");
            // Runs until the process is stopped.
            new System.Threading.ManualResetEvent(false).WaitOne();
        }

        /// <summary>Starts answering on the loopback port (0: a free one) and returns at once.</summary>
        public void Start(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = $"http://127.0.0.1:{port}";
            m_Listener.Prefixes.Add(Url + "/");
            m_Listener.Start();
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await m_Listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { Answer(context); }
                catch (Exception e) { Reply(context, 500, "text/plain", e.Message); }
            }
        }

        void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            // The first path segment is the host the game named; the rest is its path.
            var segments = request.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            string host = segments.FirstOrDefault() ?? "";
            var path = segments.Skip(1).ToArray();
            string method = request.HttpMethod;
            Console.WriteLine($"[WebServices] {method} {request.Url.AbsolutePath}");

            if (host == "news.invalid" && method == "GET" && path.Length == 1 && path[0] == "news.json")
                Reply(context, 200, "application/json", File.ReadAllText(Path.Combine(m_Data, "news.json")));
            else if (host == "title-selector.example" && method == "GET" && path.Length == 2)
                Reply(context, 200, "application/json", TitleSelection(path[0], path[1]));
            else if (host == "log-storage.example" && method == "PUT" && path.Length >= 2 && path[0] == "logs")
                Reply(context, StoreUpload(path, request), "text/plain", "");
            else if (host == PrivateRooms.Host && method == "POST" && path.SequenceEqual(new[] { "privateRooms", "rooms" }))
                Reply(context, 200, "application/json", m_Rooms.Room(new StreamReader(request.InputStream).ReadToEnd()));
            else if (IsLoungeHost(host))
                AnswerLounge(context, host, path);
            else
                Reply(context, 404, "text/plain", "Not found");
        }

        /// <summary>
        /// The title the game signs in to and whether its version is behind: a version lower than the latest released one
        /// (the data's latestVersion) is told to upgrade, one lower than minimumVersion must. A platform suffix ("1.2-Pico")
        /// is compared by its number.
        /// </summary>
        string TitleSelection(string game, string version)
        {
            var data = JsonNode.Parse(File.ReadAllText(Path.Combine(m_Data, "versions.json")));
            var asked = Version(version);
            var answer = new JsonObject
            {
                ["name"] = game,
                ["title_id"] = (string)data["titleId"],
                ["recommend_version_upgrade"] = asked < Version((string)data["latestVersion"]),
                ["require_version_upgrade"] = asked < Version((string)data["minimumVersion"]),
            };
            return answer.ToJsonString();
        }

        static Version Version(string text)
        {
            var number = (text ?? "").Split('-')[0];
            return System.Version.TryParse(number.Contains('.') ? number : number + ".0", out var v) ? v : new Version(0, 0);
        }

        /// <summary>Stores the uploaded file at its path under the store folder (an existing file of that name is replaced).</summary>
        int StoreUpload(string[] path, HttpListenerRequest request)
        {
            if (path.Any(p => p == ".." || p == "." || p.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)) return 400;
            var file = Path.Combine(new[] { Store }.Concat(path).ToArray());
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var output = File.Create(file)) request.InputStream.CopyTo(output);
            Console.WriteLine($"[WebServices] stored {file} ({new FileInfo(file).Length} bytes)");
            return 200;
        }

        static void Reply(HttpListenerContext context, int status, string contentType, string body)
        {
            var bytes = Encoding.UTF8.GetBytes(body ?? "");
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType + "; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            if (m_Listener.IsListening) m_Listener.Stop();
            m_Listener.Close();
        }
    }
}
