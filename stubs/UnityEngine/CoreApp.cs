// Stand-in for the Unity engine (UnityEngine core: Debug, Application, PlayerPrefs, Resources): plain working replacement, draws nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum StackTraceLogType { None = 0, ScriptOnly = 1, Full = 2 }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public interface ILogger : ILogHandler
    {
        ILogHandler logHandler { get; set; }
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
        bool IsLogTypeAllowed(LogType logType);
        void Log(LogType logType, object message);
        void Log(LogType logType, object message, Object context);
        void Log(LogType logType, string tag, object message);
        void Log(LogType logType, string tag, object message, Object context);
        void Log(object message);
        void Log(string tag, object message);
        void Log(string tag, object message, Object context);
        void LogWarning(string tag, object message);
        void LogWarning(string tag, object message, Object context);
        void LogError(string tag, object message);
        void LogError(string tag, object message, Object context);
        void LogFormat(LogType logType, string format, params object[] args);
        void LogException(Exception exception);
    }

    // The engine's default log handler: writes to standard output and raises Application's log events.
    internal sealed class ConsoleLogHandler : ILogHandler
    {
        static readonly object s_Lock = new object();

        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            string msg;
            // A format string that does not fit its arguments is printed unformatted here. Unity
            // passes it straight to string.Format, so the FormatException reaches the caller.
            try { msg = args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args); }
            catch (FormatException) { msg = format; }
            Write(logType, msg, Application.GetStackTraceLogType(logType) == StackTraceLogType.None ? "" : Environment.StackTrace);
        }

        public void LogException(Exception exception, Object context)
        {
            if (exception == null) return;
            // Inner exceptions are printed after the outer one's stack, as the engine's console shows them.
            var stack = exception.StackTrace ?? "";
            for (var inner = exception.InnerException; inner != null; inner = inner.InnerException)
                stack += "\n" + inner.GetType().Name + ": " + inner.Message + "\n" + inner.StackTrace;
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, stack);
        }

        static void Write(LogType type, string msg, string stack)
        {
            lock (s_Lock)
            {
                string prefix = type == LogType.Log ? "" : "[" + type + "] ";
                Console.Out.WriteLine(prefix + msg);
                if (type == LogType.Exception && !string.IsNullOrEmpty(stack)) Console.Out.WriteLine(stack);
                Console.Out.Flush();
            }
            Application.RaiseLog(msg, stack, type);
        }
    }

    internal sealed class EngineLogger : ILogger
    {
        public EngineLogger(ILogHandler handler) { logHandler = handler; }
        public ILogHandler logHandler { get; set; }
        public bool logEnabled { get; set; } = true;
        public LogType filterLogType { get; set; } = LogType.Log;

        public bool IsLogTypeAllowed(LogType logType)
        {
            if (!logEnabled) return false;
            if (logType == LogType.Exception) return true;
            return filterLogType != LogType.Exception && logType <= filterLogType;
        }

        static string Str(object o) => o == null ? "Null" : o is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : o.ToString();

        public void Log(LogType logType, object message) { if (IsLogTypeAllowed(logType)) logHandler?.LogFormat(logType, null, "{0}", Str(message)); }
        public void Log(LogType logType, object message, Object context) { if (IsLogTypeAllowed(logType)) logHandler?.LogFormat(logType, context, "{0}", Str(message)); }
        public void Log(LogType logType, string tag, object message) { if (IsLogTypeAllowed(logType)) logHandler?.LogFormat(logType, null, "{0}: {1}", tag, Str(message)); }
        public void Log(LogType logType, string tag, object message, Object context) { if (IsLogTypeAllowed(logType)) logHandler?.LogFormat(logType, context, "{0}: {1}", tag, Str(message)); }
        public void Log(object message) => Log(LogType.Log, message);
        public void Log(string tag, object message) => Log(LogType.Log, tag, message);
        public void Log(string tag, object message, Object context) => Log(LogType.Log, tag, message, context);
        public void LogWarning(string tag, object message) => Log(LogType.Warning, tag, message);
        public void LogWarning(string tag, object message, Object context) => Log(LogType.Warning, tag, message, context);
        public void LogError(string tag, object message) => Log(LogType.Error, tag, message);
        public void LogError(string tag, object message, Object context) => Log(LogType.Error, tag, message, context);
        public void LogFormat(LogType logType, string format, params object[] args) { if (IsLogTypeAllowed(logType)) logHandler?.LogFormat(logType, null, format, args); }
        public void LogFormat(LogType logType, Object context, string format, params object[] args) { if (IsLogTypeAllowed(logType)) logHandler?.LogFormat(logType, context, format, args); }
        public void LogException(Exception exception) => LogException(exception, null);
        public void LogException(Exception exception, Object context) { if (logEnabled) logHandler?.LogException(exception, context); }
    }

    public class Debug
    {
        static readonly ILogger s_Logger = new EngineLogger(new ConsoleLogHandler());

        public static ILogger unityLogger => s_Logger;
        /// <summary>True in a development player; set by the player that runs a development build (stand-in only: settable).</summary>
        public static bool isDebugBuild { get; set; }

        public static void Log(object message) => s_Logger.Log(LogType.Log, message);
        public static void Log(object message, Object context) => s_Logger.Log(LogType.Log, message, context);
        public static void LogFormat(string format, params object[] args) => s_Logger.LogFormat(LogType.Log, format, args);
        public static void LogFormat(Object context, string format, params object[] args) => ((EngineLogger)s_Logger).LogFormat(LogType.Log, context, format, args);
        public static void LogWarning(object message) => s_Logger.Log(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => s_Logger.Log(LogType.Warning, message, context);
        public static void LogWarningFormat(string format, params object[] args) => s_Logger.LogFormat(LogType.Warning, format, args);
        public static void LogWarningFormat(Object context, string format, params object[] args) => ((EngineLogger)s_Logger).LogFormat(LogType.Warning, context, format, args);
        public static void LogError(object message) => s_Logger.Log(LogType.Error, message);
        public static void LogError(object message, Object context) => s_Logger.Log(LogType.Error, message, context);
        public static void LogErrorFormat(string format, params object[] args) => s_Logger.LogFormat(LogType.Error, format, args);
        public static void LogErrorFormat(Object context, string format, params object[] args) => ((EngineLogger)s_Logger).LogFormat(LogType.Error, context, format, args);
        public static void LogException(Exception exception) => s_Logger.LogException(exception);
        public static void LogException(Exception exception, Object context) => ((EngineLogger)s_Logger).LogException(exception, context);

        public static void Assert(bool condition) { if (!condition) s_Logger.Log(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) s_Logger.Log(LogType.Assert, message); }
        public static void Assert(bool condition, string message) { if (!condition) s_Logger.Log(LogType.Assert, message); }
        public static void Assert(bool condition, Object context) { if (!condition) s_Logger.Log(LogType.Assert, (object)"Assertion failed", context); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) s_Logger.Log(LogType.Assert, message, context); }

        public static void Break() { }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, PS4 = 25, XboxOne = 27, Switch = 32,
        GameCoreXboxSeries = 36, GameCoreXboxOne = 37, PS5 = 38
    }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7,
        Danish = 8, Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15,
        Greek = 16, Hebrew = 17, Hungarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22,
        Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29,
        Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36,
        Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42
    }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public class Application
    {
        static readonly int s_MainThread = Thread.CurrentThread.ManagedThreadId;
        static readonly Dictionary<LogType, StackTraceLogType> s_StackTraceTypes = new Dictionary<LogType, StackTraceLogType>
        {
            { LogType.Log, StackTraceLogType.None }, { LogType.Warning, StackTraceLogType.None },
            { LogType.Error, StackTraceLogType.None }, { LogType.Assert, StackTraceLogType.None }, { LogType.Exception, StackTraceLogType.ScriptOnly }
        };

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;

        [ThreadStatic] static bool s_InLogCallback;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (s_InLogCallback) return;
            s_InLogCallback = true;
            try { RaiseLogCore(condition, stackTrace, type); }
            finally { s_InLogCallback = false; }
        }

        static void RaiseLogCore(string condition, string stackTrace, LogType type)
        {
            var threaded = logMessageReceivedThreaded;
            if (threaded != null) foreach (LogCallback cb in threaded.GetInvocationList()) { try { cb(condition, stackTrace, type); } catch { } }
            if (Thread.CurrentThread.ManagedThreadId == s_MainThread)
            {
                var main = logMessageReceived;
                if (main != null) foreach (LogCallback cb in main.GetInvocationList()) { try { cb(condition, stackTrace, type); } catch { } }
            }
            else EngineLoop.Post(() => logMessageReceived?.Invoke(condition, stackTrace, type));
        }

        static string Env(string name, string fallback)
        {
            var v = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(v) ? fallback : v;
        }

        static string Ensure(string path)
        {
            try { Directory.CreateDirectory(path); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            return path;
        }

        static string Home => Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) is string h && h.Length > 0 ? h : Path.GetTempPath();

        /// <summary>
        /// Unity builds this path from the company and product name under a folder chosen per
        /// platform. Here it comes from GAME_PERSISTENT_DATA_PATH, or else a fixed folder under the
        /// user's home (the temp folder if no home is found). The folder is created on each read,
        /// and backslashes become forward slashes.
        /// </summary>
        public static string persistentDataPath => Ensure(Env("GAME_PERSISTENT_DATA_PATH", Path.Combine(Home, ".game-data", "persistent")).Replace('\\', '/'));
        /// <summary>
        /// The cache is one fixed folder under the system temp path, shared by every product,
        /// unlike Unity's per-product cache folder.
        /// </summary>
        public static string temporaryCachePath => Ensure(Path.Combine(Path.GetTempPath(), "game-cache").Replace('\\', '/'));
        /// <summary>
        /// A Unity player uses the folder named after the executable with a _Data suffix. Here it
        /// is a Data folder under the app's base directory, and it is not created.
        /// </summary>
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data").Replace('\\', '/');
        public static string streamingAssetsPath => dataPath + "/StreamingAssets";

        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool IsPlaying(Object obj) => true;

        public static RuntimePlatform platform =>
            System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer
            : System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX) ? RuntimePlatform.OSXPlayer
            : RuntimePlatform.LinuxPlayer;

        /// <summary>
        /// Unity takes these from the build's player settings. Here each comes from an environment
        /// variable, with a fixed fallback when it is unset or empty, and unityVersion is fixed.
        /// </summary>
        public static string version => Env("GAME_VERSION", "1.0.0");
        public static string productName => Env("GAME_PRODUCT_NAME", "Game");
        public static string companyName => Env("GAME_COMPANY_NAME", "Studio");
        public static string identifier => Env("GAME_IDENTIFIER", "com.studio.game");
        public static string unityVersion => "2021.3.0f1";
        // The game's rooms are served on this machine (the Photon stand-in), so the local network counts as reachable.
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        public static SystemLanguage systemLanguage
        {
            get
            {
                var c = CultureInfo.CurrentUICulture;
                if (c.Name.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
                    return c.Name.Contains("Hant") || c.Name.EndsWith("TW") || c.Name.EndsWith("HK") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                if (c.TwoLetterISOLanguageName == "iv") return SystemLanguage.English;
                var english = c.Parent != null && c.Parent.Name.Length > 0 ? c.Parent.EnglishName : c.EnglishName;
                english = english.Split(' ', '(')[0];
                if (english == "Norwegian" || c.TwoLetterISOLanguageName == "nb" || c.TwoLetterISOLanguageName == "nn") return SystemLanguage.Norwegian;
                return Enum.TryParse(english, out SystemLanguage lang) ? lang : SystemLanguage.Unknown;
            }
        }

        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static bool isFocused { get; internal set; } = true;

        public static StackTraceLogType GetStackTraceLogType(LogType logType) { lock (s_StackTraceTypes) return s_StackTraceTypes[logType]; }
        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) { lock (s_StackTraceTypes) s_StackTraceTypes[logType] = stackTraceType; }

        public static void Quit() => Quit(0);

        public static void Quit(int exitCode)
        {
            ExitCode = exitCode;
            EngineLoop.s_QuitRequested = true;
        }

        /// <summary>Exit code given to Quit (stand-in only).</summary>
        public static int ExitCode { get; private set; }

        internal static void RaiseQuit()
        {
            foreach (var mb in EngineLoop.s_Behaviours.ToArray()) if (mb.IsAlive) Messages.Call(mb, "OnApplicationQuit");
            quitting?.Invoke();
            PlayerPrefs.Save();
            // As the player shuts down, every object still loaded is destroyed (OnDisable / OnDestroy run).
            foreach (var go in Registry.GameObjects.ToArray()) if (go && go.transform.parent == null && !go.m_IsAsset) Lifetime.DestroyNow(go);
        }

        internal static void SetFocus(bool focus)
        {
            isFocused = focus;
            foreach (var mb in EngineLoop.s_Behaviours.ToArray()) if (mb.IsAlive) Messages.Call(mb, "OnApplicationFocus", focus);
        }

        /// <summary>
        /// Unity opens the URL with the system's handler. Here it is only written to the log.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

    }

    public sealed class PlayerPrefsException : Exception
    {
        public PlayerPrefsException(string error) : base(error) { }
    }

    public class PlayerPrefs
    {
        static readonly object s_Lock = new object();
        static JObject s_Data;

        /// <summary>
        /// Unity keeps prefs in a per-platform store such as the registry or a plist. Here they are
        /// read lazily from a JSON file in persistentDataPath, where each key maps to an object
        /// holding a type name and the value. A Get whose type does not match the stored type
        /// returns the default.
        /// </summary>
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static JObject Data
        {
            get
            {
                if (s_Data != null) return s_Data;
                try { s_Data = File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject(); }
                catch (Exception) { s_Data = new JObject(); }
                return s_Data;
            }
        }

        static void Set(string key, string type, JToken value)
        {
            lock (s_Lock) Data[key] = new JObject { ["type"] = type, ["value"] = value };
        }

        static JToken Get(string key, string type)
        {
            lock (s_Lock)
                return key != null && Data[key] is JObject o && (string)o["type"] == type ? o["value"] : null;
        }

        public static void SetInt(string key, int value) => Set(key, "int", value);
        public static void SetFloat(string key, float value) => Set(key, "float", value);
        public static void SetString(string key, string value) => Set(key, "string", value ?? "");
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key, "int") is JToken t ? (int)t : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Get(key, "float") is JToken t ? (float)t : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Get(key, "string") is JToken t ? (string)t : defaultValue;
        public static bool HasKey(string key) { lock (s_Lock) return key != null && Data.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (s_Lock) if (key != null) Data.Remove(key); }
        public static void DeleteAll() { lock (s_Lock) Data.RemoveAll(); }

        public static void Save()
        {
            lock (s_Lock)
            {
                if (s_Data == null) return;
                try { File.WriteAllText(FilePath, s_Data.ToString()); }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs could not be saved: " + e.Message); }
            }
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset => m_Asset;
    }

    public sealed class Resources
    {
        static readonly Dictionary<string, List<Object>> s_Assets = new Dictionary<string, List<Object>>(StringComparer.OrdinalIgnoreCase);

        static string Normalize(string path) => (path ?? "").Replace('\\', '/').Trim('/');

        /// <summary>Stand-in registration: makes an asset loadable under a Resources path.</summary>
        public static void Register(string path, Object asset)
        {
            path = Normalize(path);
            if (!s_Assets.TryGetValue(path, out var list)) s_Assets[path] = list = new List<Object>();
            if (!list.Contains(asset)) list.Add(asset);
        }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        /// <summary>
        /// Unity finds assets placed in Resources folders of the build. Here only objects given to
        /// Register are found, and the first live one of the asked type in registration order is
        /// returned.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (s_Assets.TryGetValue(Normalize(path), out var list))
                foreach (var a in list) if (a && systemTypeInstance.IsInstanceOfType(a)) return a;
            return null;
        }

        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var p = Normalize(path);
            return s_Assets.Where(kv => p.Length == 0 || kv.Key.Equals(p, StringComparison.OrdinalIgnoreCase) || kv.Key.StartsWith(p + "/", StringComparison.OrdinalIgnoreCase))
                .SelectMany(kv => kv.Value).Where(a => a && systemTypeInstance.IsInstanceOfType(a)).ToArray();
        }

        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));

        /// <summary>
        /// The asset is loaded at once, not in the background. The request only reports completion
        /// once EngineLoop runs the posted Complete.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var req = new ResourceRequest { m_Asset = Load(path, type) };
            EngineLoop.Post(req.Complete);
            return req;
        }

        /// <summary>
        /// No assets are unloaded here. The returned operation only completes on a later EngineLoop
        /// turn, where Unity frees unreferenced assets.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            EngineLoop.Post(op.Complete);
            return op;
        }
    }
}

namespace UnityEngine
{
    public static class StackTraceUtility
    {
        public static string ExtractStackTrace() => new System.Diagnostics.StackTrace(1, true).ToString();
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        public TextAsset(byte[] bytes) { m_Bytes = bytes ?? new byte[0]; }
        public string text => System.Text.Encoding.UTF8.GetString(m_Bytes);
        public byte[] bytes => m_Bytes;
        public override string ToString() => text;
    }
}

namespace UnityEngine.CrashReportHandler
{
    public static class CrashReportHandler
    {
        static readonly System.Collections.Generic.Dictionary<string, string> s_Metadata = new System.Collections.Generic.Dictionary<string, string>();
        /// <summary>
        /// Metadata is only kept in memory here and is attached to no crash report, whereas Unity
        /// sends it with its crash reports.
        /// </summary>
        public static void SetUserMetadata(string key, string value)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            lock (s_Metadata) { if (value == null) s_Metadata.Remove(key); else s_Metadata[key] = value; }
        }
    }
}

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}
