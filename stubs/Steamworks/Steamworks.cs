// Stand-in for the Steamworks client library: a local Steam client whose user comes from settings and whose stats live in a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace Steamworks
{
    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

    public enum EResult { k_EResultNone = 0, k_EResultOK = 1, k_EResultFail = 2, k_EResultNoConnection = 3 }

    public struct AppId_t : IEquatable<AppId_t>
    {
        public uint m_AppId;
        public AppId_t(uint value) { m_AppId = value; }
        public bool Equals(AppId_t other) => m_AppId == other.m_AppId;
        public override bool Equals(object obj) => obj is AppId_t o && Equals(o);
        public override int GetHashCode() => m_AppId.GetHashCode();
        public override string ToString() => m_AppId.ToString();
        public static bool operator ==(AppId_t a, AppId_t b) => a.m_AppId == b.m_AppId;
        public static bool operator !=(AppId_t a, AppId_t b) => a.m_AppId != b.m_AppId;
    }

    public struct CSteamID : IEquatable<CSteamID>
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
        public bool Equals(CSteamID other) => m_SteamID == other.m_SteamID;
        public override bool Equals(object obj) => obj is CSteamID o && Equals(o);
        public override int GetHashCode() => m_SteamID.GetHashCode();
        public override string ToString() => m_SteamID.ToString();
        public static bool operator ==(CSteamID a, CSteamID b) => a.m_SteamID == b.m_SteamID;
        public static bool operator !=(CSteamID a, CSteamID b) => a.m_SteamID != b.m_SteamID;
    }

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
        public CSteamID m_steamIDUser;
    }

    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }

    public static class Packsize { public static bool Test() => true; }

    public static class DllCheck { public static bool Test() => true; }

    /// <summary>Queue of callbacks that the local client hands out in SteamAPI.RunCallbacks.</summary>
    public static class CallbackDispatcher
    {
        private static readonly Dictionary<Type, List<Delegate>> handlers = new Dictionary<Type, List<Delegate>>();
        private static readonly Queue<Action> pending = new Queue<Action>();

        public static bool IsInitialized => SteamAPI.IsInitialized;

        internal static void Register<T>(Action<T> handler)
        {
            if (!handlers.TryGetValue(typeof(T), out var list)) handlers[typeof(T)] = list = new List<Delegate>();
            list.Add(handler);
        }

        internal static void Unregister<T>(Action<T> handler)
        {
            if (handlers.TryGetValue(typeof(T), out var list)) list.Remove(handler);
        }

        /// <summary>Queues a callback; it reaches the registered handlers at the next RunCallbacks.</summary>
        public static void Raise<T>(T message)
        {
            lock (pending) pending.Enqueue(() =>
            {
                if (!handlers.TryGetValue(typeof(T), out var list)) return;
                foreach (var d in list.ToArray()) ((Action<T>)d)(message);
            });
        }

        internal static void Run()
        {
            while (true)
            {
                Action next;
                lock (pending) { if (pending.Count == 0) return; next = pending.Dequeue(); }
                next();
            }
        }

        internal static void Clear() { lock (pending) pending.Clear(); }
    }

    public sealed class Callback<T> : IDisposable
    {
        public delegate void DispatchDelegate(T param);
        private readonly Action<T> handler;
        private bool registered;

        private Callback(DispatchDelegate func)
        {
            handler = t => func(t);
            CallbackDispatcher.Register(handler);
            registered = true;
        }

        public static Callback<T> Create(DispatchDelegate func) => new Callback<T>(func);

        public void Unregister()
        {
            if (!registered) return;
            CallbackDispatcher.Unregister(handler);
            registered = false;
        }

        public void Dispose() => Unregister();
    }

    public static class SteamAPI
    {
        internal static bool IsInitialized;

        public static bool Init()
        {
            IsInitialized = true;
            return true;
        }

        public static bool IsSteamRunning() => IsInitialized;

        /// <summary>The local client never asks for a relaunch.</summary>
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID) => false;

        public static void RunCallbacks()
        {
            if (IsInitialized) CallbackDispatcher.Run();
        }

        public static void Shutdown()
        {
            IsInitialized = false;
            CallbackDispatcher.Clear();
        }
    }

    public static class SteamClient
    {
        internal static SteamAPIWarningMessageHook_t WarningHook;
        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) { WarningHook = pFunction; }
    }

    internal static class LocalSteamUser
    {
        public const ulong DefaultId = 76561197960265729UL;

        public static ulong Id
        {
            get
            {
                var text = Environment.GetEnvironmentVariable("STEAM_USER_ID");
                return ulong.TryParse(text, out var id) && id != 0 ? id : DefaultId;
            }
        }

        public static string Name
        {
            get
            {
                var text = Environment.GetEnvironmentVariable("STEAM_USER_NAME");
                return string.IsNullOrEmpty(text) ? "Player" : text;
            }
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => new CSteamID(LocalSteamUser.Id);
    }

    public static class SteamFriends
    {
        public static string GetPersonaName() => LocalSteamUser.Name;
    }

    public static class SteamUtils
    {
        public static bool IsSteamRunningOnSteamDeck() => false;
    }

    /// <summary>Achievements and stats of the local user, kept in a JSON file under the persistent data path.</summary>
    public static class SteamUserStats
    {
        private class Store
        {
            public Dictionary<string, bool> Achievements = new Dictionary<string, bool>();
            public Dictionary<string, int> IntStats = new Dictionary<string, int>();
        }

        private static Store current;  // local values; StoreStats writes them to the file

        private static string FilePath =>
            Path.Combine(UnityEngine.Application.persistentDataPath, "steam_userstats_" + LocalSteamUser.Id + ".json");

        private static Store Load()
        {
            try
            {
                if (File.Exists(FilePath))
                    return JsonConvert.DeserializeObject<Store>(File.ReadAllText(FilePath)) ?? new Store();
            }
            catch (Exception e) { UnityEngine.Debug.LogWarning("Steam stats file unreadable: " + e.Message); }
            return new Store();
        }

        private static Store Current
        {
            get
            {
                if (current == null) current = Load();
                return current;
            }
        }

        public static bool RequestCurrentStats()
        {
            if (!SteamAPI.IsInitialized) return false;
            _ = Current;
            CallbackDispatcher.Raise(new UserStatsReceived_t
            {
                m_eResult = EResult.k_EResultOK,
                m_steamIDUser = SteamUser.GetSteamID()
            });
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            if (!SteamAPI.IsInitialized || string.IsNullOrEmpty(pchName)) return false;
            Current.Achievements.TryGetValue(pchName, out pbAchieved);
            return true;
        }

        public static bool SetAchievement(string pchName)
        {
            if (!SteamAPI.IsInitialized || string.IsNullOrEmpty(pchName)) return false;
            Current.Achievements[pchName] = true;
            return true;
        }

        public static bool GetStat(string pchName, out int pData)
        {
            pData = 0;
            if (!SteamAPI.IsInitialized || string.IsNullOrEmpty(pchName)) return false;
            return Current.IntStats.TryGetValue(pchName, out pData);
        }

        public static bool SetStat(string pchName, int nData)
        {
            if (!SteamAPI.IsInitialized || string.IsNullOrEmpty(pchName)) return false;
            Current.IntStats[pchName] = nData;
            return true;
        }

        public static bool StoreStats()
        {
            if (!SteamAPI.IsInitialized) return false;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(Current, Formatting.Indented));
                return true;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("Steam stats not stored: " + e.Message);
                return false;
            }
        }
    }
}
