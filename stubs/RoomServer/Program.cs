// Stand-in for the game's Photon room server: the room host (RoomHost.cs) served over TCP on this machine.
// Each line on a connection is one JSON message. The address comes from the setting PHOTON_SERVER
// (host:port, default 127.0.0.1:5055) or the first argument; only loopback addresses are served. A line
// "drop ROOM ACTOR" on standard input drops that actor's connection, as a lost network connection would.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Photon.RoomServer
{
    public static class Program
    {
        public const string Setting = "PHOTON_SERVER", DefaultAddress = "127.0.0.1:5055";

        public static int Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable(Setting) ?? DefaultAddress;
            int colon = address.LastIndexOf(':');
            if (colon < 0 || !IPAddress.TryParse(address.Substring(0, colon).Replace("localhost", "127.0.0.1"), out var ip) || !IPAddress.IsLoopback(ip)
                || !int.TryParse(address.Substring(colon + 1), out int port))
            {
                Console.Error.WriteLine($"[RoomServer] {Setting} must be a loopback host:port, not '{address}'.");
                return 2;
            }
            var host = new RoomHost { Log = line => Console.WriteLine("[RoomServer] " + line) };
            var listener = new TcpListener(ip, port);
            listener.Start();
            Console.WriteLine($"[RoomServer] listening on {ip}:{((IPEndPoint)listener.LocalEndpoint).Port}");
            new Thread(() => Commands(host)) { IsBackground = true }.Start();
            while (true)
            {
                var socket = listener.AcceptTcpClient();
                new Thread(() => Serve(host, socket)) { IsBackground = true }.Start();
            }
        }

        private static void Commands(RoomHost host)
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 3 && words[0] == "drop" && int.TryParse(words[2], out int actor))
                    Console.WriteLine(host.Drop(words[1], actor) ? $"[RoomServer] dropped actor {actor} of room '{words[1]}'" : $"[RoomServer] no actor {actor} in room '{words[1]}'");
            }
        }

        private static void Serve(RoomHost host, TcpClient socket)
        {
            var stream = socket.GetStream();
            var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
            var reader = new StreamReader(stream, Encoding.UTF8);
            var client = host.Connect(message =>
            {
                try { lock (writer) writer.WriteLine(message.ToString(Formatting.None)); }
                catch (Exception) { socket.Close(); }
            }, socket.Close);
            Console.WriteLine("[RoomServer] client connected");
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null) host.Receive(client, JObject.Parse(line));
            }
            catch (Exception) { }
            host.Disconnect(client);
            socket.Close();
            Console.WriteLine("[RoomServer] client disconnected");
        }
    }
}
