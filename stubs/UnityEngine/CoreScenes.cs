// Stand-in for the Unity engine (UnityEngine.SceneManagement): plain working replacement, scenes are filled by registered code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed class SceneData
    {
        internal int handle;
        internal string name;
        internal string path;
        internal int buildIndex = -1;
        internal bool isLoaded;
        internal readonly List<Transform> roots = new List<Transform>();
    }

    public struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }

        internal SceneData Data => SceneManager.DataOf(m_Handle);

        public int handle => m_Handle;
        public bool IsValid() => Data != null;
        public string name { get => Data?.name; set { if (Data != null) Data.name = value; } }
        public string path => Data?.path;
        public int buildIndex => Data?.buildIndex ?? -1;
        public bool isLoaded => Data?.isLoaded ?? false;
        /// <summary>
        /// isDirty is always false in this stub, while Unity reports whether the scene has been
        /// modified.
        /// </summary>
        public bool isDirty => false;

        public GameObject[] GetRootGameObjects()
        {
            var l = new List<GameObject>();
            GetRootGameObjects(l);
            return l.ToArray();
        }

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            var d = Data;
            // An invalid or unloaded scene gives an empty list in this stub, where Unity throws an
            // ArgumentException.
            if (d == null || !d.isLoaded) return;
            foreach (var t in d.roots) if (t) rootGameObjects.Add(t.gameObject);
        }

        public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;
        public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;
        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object other) => other is Scene s && s.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        static readonly List<(string name, string path, Action<Scene> populate)> s_Build = new List<(string, string, Action<Scene>)>();
        static readonly Dictionary<int, SceneData> s_All = new Dictionary<int, SceneData>();
        static readonly List<SceneData> s_Loaded = new List<SceneData>();
        static readonly List<Action> s_Pending = new List<Action>();
        static SceneData s_Active, s_Loading, s_DontDestroy;
        static int s_NextHandle;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        /// <summary>Stand-in registration: adds a scene to the build list; populate creates its objects when it loads.</summary>
        public static void RegisterBuildScene(string name, Action<Scene> populate)
        {
            string path = name.Contains("/") ? name : "Assets/Scenes/" + name + ".unity";
            string shortName = Path.GetFileNameWithoutExtension(path);
            int i = s_Build.FindIndex(b => b.name == shortName);
            if (i >= 0) s_Build[i] = (shortName, path, populate);
            else s_Build.Add((shortName, path, populate));
        }

        internal static SceneData DataOf(int handle) => handle != 0 && s_All.TryGetValue(handle, out var d) ? d : null;

        static SceneData NewData(string name, string path, int buildIndex)
        {
            var d = new SceneData { handle = ++s_NextHandle, name = name, path = path, buildIndex = buildIndex };
            s_All[d.handle] = d;
            return d;
        }

        static SceneData Active
        {
            get
            {
                if (s_Active == null)
                {
                    s_Active = NewData("Untitled", "", -1);
                    s_Active.isLoaded = true;
                    s_Loaded.Add(s_Active);
                }
                return s_Active;
            }
        }

        internal static void AttachNewRoot(GameObject go) => AttachRoot(go, s_Loading ?? Active);

        internal static void AttachRoot(GameObject go, SceneData scene)
        {
            scene = scene ?? Active;
            go.transform.SetScene(scene);
            if (!scene.roots.Contains(go.transform)) scene.roots.Add(go.transform);
        }

        internal static void DetachRoot(GameObject go)
        {
            go.m_Scene?.roots.Remove(go.transform);
        }

        internal static void MoveToDontDestroy(GameObject root)
        {
            if (s_DontDestroy == null)
            {
                s_DontDestroy = NewData("DontDestroyOnLoad", "", -1);
                s_DontDestroy.isLoaded = true;
            }
            if (root.m_Scene == s_DontDestroy) return;
            DetachRoot(root);
            AttachRoot(root, s_DontDestroy);
        }

        public static int sceneCount => s_Loaded.Count == 0 ? 1 : s_Loaded.Count;
        public static int sceneCountInBuildSettings => s_Build.Count;

        public static Scene GetActiveScene() => new Scene(Active.handle);

        public static bool SetActiveScene(Scene scene)
        {
            var d = scene.Data;
            if (d == null || !d.isLoaded || !s_Loaded.Contains(d)) throw new ArgumentException("SceneManager.SetActiveScene failed; scene '" + scene.name + "' is not loaded and therefore cannot be set active");
            if (d == s_Active) return true;
            var old = GetActiveScene();
            s_Active = d;
            Raise(activeSceneChanged, old, scene);
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            if (s_Loaded.Count == 0) Active.ToString();
            if (index < 0 || index >= s_Loaded.Count) throw new ArgumentException("Invalid scene index: " + index);
            return new Scene(s_Loaded[index].handle);
        }

        public static Scene GetSceneByName(string name)
        {
            var d = s_Loaded.FirstOrDefault(s => s.name == name || s.path == name);
            return d == null ? default : new Scene(d.handle);
        }

        /// <summary>
        /// This lookup is private in this stub, while Unity's SceneManager.GetSceneByBuildIndex is
        /// public.
        /// </summary>
        static Scene GetSceneByBuildIndex(int buildIndex)
        {
            var d = s_Loaded.FirstOrDefault(s => s.buildIndex == buildIndex);
            return d == null ? default : new Scene(d.handle);
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            var d = scene.Data;
            if (go == null || d == null || !d.isLoaded) throw new ArgumentException("MoveGameObjectToScene: invalid game object or scene");
            if (go.transform.parent != null) throw new ArgumentException("Gameobject is not a root in a scene");
            DetachRoot(go);
            AttachRoot(go, d);
        }

        static int BuildIndexOf(string sceneName)
        {
            if (sceneName == null) return -1;
            int i = s_Build.FindIndex(b => b.name == sceneName || b.path == sceneName);
            if (i < 0) i = s_Build.FindIndex(b => string.Equals(b.name, Path.GetFileNameWithoutExtension(sceneName), StringComparison.OrdinalIgnoreCase));
            return i;
        }

        // ---- loading ----
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => StartLoad(BuildIndexOf(sceneName), mode, false, sceneName);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => StartLoad(sceneBuildIndex, mode, false, "#" + sceneBuildIndex);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => StartLoad(BuildIndexOf(sceneName), mode, true, sceneName);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => StartLoad(sceneBuildIndex, mode, true, "#" + sceneBuildIndex);

        internal sealed class SceneOperation : AsyncOperation
        {
            internal SceneData m_Scene;
            internal int m_ReadyFrame;
        }

        static SceneOperation StartLoad(int buildIndex, LoadSceneMode mode, bool async, string requested)
        {
            if (buildIndex < 0 || buildIndex >= s_Build.Count)
            {
                Debug.LogError("Scene '" + requested + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var b = s_Build[buildIndex];
            // A plain load happens at the end of this frame (or the start of the next); an async one on a later frame.
            var op = new SceneOperation { m_Scene = NewData(b.name, b.path, buildIndex), m_ReadyFrame = Time.frameCount + (async ? 1 : 0) };
            Action run = null;
            run = () =>
            {
                if (Time.frameCount < op.m_ReadyFrame) { op.m_Progress = 0.5f; s_Pending.Add(run); return; }
                if (!op.allowSceneActivation) { op.m_Progress = 0.9f; s_Pending.Add(run); return; }
                DoLoad(op.m_Scene, b.populate, mode);
                op.Complete();
            };
            s_Pending.Add(run);
            return op;
        }

        static bool s_InitializeDone;

        // Runs the [RuntimeInitializeOnLoadMethod] methods of the given phases, as the engine does around the first scene load.
        static void RunInitializeMethods(params RuntimeInitializeLoadType[] phases)
        {
            var engine = typeof(Object).Assembly;
            var methods = new List<(RuntimeInitializeLoadType, System.Reflection.MethodInfo)>();
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm != engine && !asm.GetReferencedAssemblies().Any(r => r.Name == engine.GetName().Name)) continue;
                Type[] types;
                try { types = asm.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                    foreach (var m in t.GetMethods(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                        if (m.GetParameters().Length == 0 && !m.ContainsGenericParameters && m.GetCustomAttributes(typeof(RuntimeInitializeOnLoadMethodAttribute), false).FirstOrDefault() is RuntimeInitializeOnLoadMethodAttribute a)
                            methods.Add((a.loadType, m));
            }
            foreach (var phase in phases)
                foreach (var (type, m) in methods)
                    if (type == phase)
                    {
                        try { m.Invoke(null, null); }
                        catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                    }
        }

        static void DoLoad(SceneData d, Action<Scene> populate, LoadSceneMode mode)
        {
            bool first = !s_InitializeDone;
            if (first)
            {
                s_InitializeDone = true;
                RunInitializeMethods(RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
                    RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad);
            }
            var oldActive = s_Active;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var old in s_Loaded.ToArray()) Unload(old);
                Time.MarkLevelLoad();
            }
            s_Loaded.Add(d);
            Lifetime.BeginDefer();
            var prevLoading = s_Loading;
            s_Loading = d;
            try { populate?.Invoke(new Scene(d.handle)); }
            catch (Exception e) { Debug.LogException(e); }
            finally { s_Loading = prevLoading; }
            d.isLoaded = true;
            if (mode == LoadSceneMode.Single || s_Active == null) s_Active = d;
            Lifetime.EndDefer();
            if (oldActive != s_Active) Raise(activeSceneChanged, oldActive == null ? default : new Scene(oldActive.handle), new Scene(s_Active.handle));
            Raise(sceneLoaded, new Scene(d.handle), mode);
            if (first) RunInitializeMethods(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        /// <summary>Each listener is called on its own: an exception in one is logged and the others still run.</summary>
        static void Raise(Delegate listeners, params object[] args)
        {
            if (listeners == null) return;
            foreach (var l in listeners.GetInvocationList())
            {
                try { l.DynamicInvoke(args); }
                catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }

        static void Unload(SceneData d)
        {
            foreach (var t in d.roots.ToArray()) if (t) Object.DestroyImmediate(t.gameObject);
            d.roots.Clear();
            d.isLoaded = false;
            s_Loaded.Remove(d);
            if (s_Active == d) s_Active = s_Loaded.FirstOrDefault();
            Raise(sceneUnloaded, new Scene(d.handle));
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var d = scene.Data;
            if (d == null || !s_Loaded.Contains(d) || s_Loaded.Count <= 1)
            {
                if (d != null && s_Loaded.Count <= 1) Debug.LogWarning("Unloading the last loaded scene " + d.path + "(" + d.name + "), is not supported.");
                return null;
            }
            var op = new AsyncOperation();
            int ready = Time.frameCount + 1;
            Action run = null;
            run = () =>
            {
                if (Time.frameCount < ready) { s_Pending.Add(run); return; }
                if (s_Loaded.Contains(d)) Unload(d);
                op.Complete();
            };
            s_Pending.Add(run);
            return op;
        }

        // Runs scene loads and unloads that are due (called by the frame loop).
        internal static void ProcessPending()
        {
            if (s_Pending.Count == 0) return;
            var list = s_Pending.ToArray();
            s_Pending.Clear();
            foreach (var a in list) a();
        }

        internal static void Reset()
        {
            s_All.Clear();
            s_Loaded.Clear();
            s_Pending.Clear();
            s_Active = null;
            s_Loading = null;
            s_DontDestroy = null;
        }

        internal static string PathOf(int buildIndex) => buildIndex >= 0 && buildIndex < s_Build.Count ? s_Build[buildIndex].path : "";
        internal static int IndexOfPath(string path) => s_Build.FindIndex(b => b.path == path);
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex) => SceneManager.PathOf(buildIndex);
        public static int GetBuildIndexByScenePath(string scenePath) => SceneManager.IndexOfPath(scenePath);
    }
}
