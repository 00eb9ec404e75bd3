// Stand-in for the Unity engine (UnityEngine core objects): plain working replacement, draws nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }


    public class Object
    {
        static int s_NextInstanceID;
        internal readonly int m_InstanceID;
        internal bool m_Destroyed;
        string m_Name = "";

        public Object()
        {
            m_InstanceID = System.Threading.Interlocked.Add(ref s_NextInstanceID, -2);
        }

        public string name { get => GetObjectName(); set => SetObjectName(value); }
        internal virtual string GetObjectName() => m_Name;
        internal virtual void SetObjectName(string value) => m_Name = value ?? "";

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_InstanceID;

        // Lets other engine stand-ins release what their objects hold.
        internal virtual void OnDestroyed() { }

        internal bool IsAlive => !m_Destroyed;

        public override int GetHashCode() => m_InstanceID;

        public override bool Equals(object other)
        {
            if (other is Object o) return CompareBaseObjects(this, o);
            if (other == null) return !IsAlive;
            return false;
        }

        public override string ToString() => IsAlive ? name + " (" + GetType().FullName + ")" : "null";

        static bool CompareBaseObjects(Object a, Object b)
        {
            bool aNull = (object)a == null, bNull = (object)b == null;
            if (aNull && bNull) return true;
            if (bNull) return !a.IsAlive;
            if (aNull) return !b.IsAlive;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object x, Object y) => CompareBaseObjects(x, y);
        public static bool operator !=(Object x, Object y) => !CompareBaseObjects(x, y);
        public static implicit operator bool(Object exists) => (object)exists != null && exists.IsAlive;

        // ---- destruction ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!obj) return;
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// In this stub allowDestroyingAssets is ignored and any object is destroyed. Unity refuses
        /// to destroy an asset and logs an error unless this argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!obj) return;
            Lifetime.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            var root = go.transform.root.gameObject;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            SceneManager.MoveToDontDestroy(root);
        }

        // ---- instantiation ----
        public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Instantiate(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Instantiate(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Instantiate(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Instantiate(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Instantiate(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Instantiate(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, true, position, rotation);

        // ---- finding ----
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);
        public static Object FindObjectOfType(Type type, bool includeInactive) => Registry.Find(type, includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Registry.Find(typeof(T), false).Cast<T>().ToArray();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Registry.Find(typeof(T), includeInactive).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => Registry.Find(type, false).ToArray();
        public static Object[] FindObjectsOfType(Type type, bool includeInactive) => Registry.Find(type, includeInactive).ToArray();
    }

    // Keeps every live GameObject and ScriptableObject, in creation order.
    internal static class Registry
    {
        internal static readonly List<GameObject> GameObjects = new List<GameObject>();
        internal static readonly List<ScriptableObject> Assets = new List<ScriptableObject>();

        internal static IEnumerable<Object> Find(Type type, bool includeInactive)
        {
            if (typeof(GameObject).IsAssignableFrom(type) || type == typeof(Object))
            {
                foreach (var go in GameObjects.ToArray())
                    if (go && (includeInactive || go.activeInHierarchy)) yield return go;
                if (type != typeof(Object)) yield break;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(Object))
            {
                foreach (var so in Assets.ToArray())
                    if (so && type.IsInstanceOfType(so)) yield return so;
                if (type != typeof(Object)) yield break;
            }
            foreach (var go in GameObjects.ToArray())
            {
                if (!go || !(includeInactive || go.activeInHierarchy)) continue;
                foreach (var c in go.m_Components.ToArray())
                {
                    if (c && type.IsInstanceOfType(c)) yield return c;
                }
            }
        }
    }

    public class Component : Object
    {
        [ThreadStatic] internal static GameObject s_Constructing;
        internal GameObject m_GameObject;

        public Component()
        {
            m_GameObject = s_Constructing;
        }

        // Lets other engine stand-ins react when the hierarchy activation of their objects changes.
        internal virtual void OnActiveChanged() { }

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject != null ? m_GameObject.transform : null;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);

        internal override string GetObjectName() => m_GameObject != null ? m_GameObject.name : base.GetObjectName();
        internal override void SetObjectName(string value) { if (m_GameObject != null) m_GameObject.name = value; else base.SetObjectName(value); }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public Component GetComponent(string type) => gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public bool TryGetComponent(Type type, out Component component) => gameObject.TryGetComponent(type, out component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => gameObject.GetComponents(results);
        public Component[] GetComponents(Type type) => gameObject.GetComponents(type);
        public void GetComponents(Type type, List<Component> results) => gameObject.GetComponents(type, results);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type t) => gameObject.GetComponentInChildren(t);
        public Component GetComponentInChildren(Type t, bool includeInactive) => gameObject.GetComponentInChildren(t, includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => gameObject.GetComponentsInChildren(results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => gameObject.GetComponentsInChildren(includeInactive, results);
        public Component[] GetComponentsInChildren(Type t) => gameObject.GetComponentsInChildren(t);
        public Component[] GetComponentsInChildren(Type t, bool includeInactive) => gameObject.GetComponentsInChildren(t, includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => gameObject.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInParent(Type t) => gameObject.GetComponentInParent(t);
        public Component GetComponentInParent(Type t, bool includeInactive) => gameObject.GetComponentInParent(t, includeInactive);
        public T[] GetComponentsInParent<T>() => gameObject.GetComponentsInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive) => gameObject.GetComponentsInParent<T>(includeInactive);
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) => gameObject.GetComponentsInParent(includeInactive, results);
        public Component[] GetComponentsInParent(Type t) => gameObject.GetComponentsInParent(t);
        public Component[] GetComponentsInParent(Type t, bool includeInactive) => gameObject.GetComponentsInParent(t, includeInactive);

        public void SendMessage(string methodName) => gameObject.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => gameObject.SendMessage(methodName, value);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => gameObject.SendMessage(methodName, value, options);
        public void SendMessage(string methodName, SendMessageOptions options) => gameObject.SendMessage(methodName, options);
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour mb) Lifetime.Refresh(mb);
                else OnEnabledChanged();
            }
        }

        // Lets other engine stand-ins react to enabled changes of their own components.
        internal virtual void OnEnabledChanged() { }

        public bool isActiveAndEnabled => IsAlive && m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy
            && (!(this is MonoBehaviour mb) || mb.m_OnEnableCalled);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal SceneData m_Scene;
        internal bool m_IsAsset;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }

        public GameObject(string name, params Type[] components)
        {
            base.SetObjectName(name);
            bool rect = components != null && components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            var prev = Component.s_Constructing;
            Component.s_Constructing = this;
            m_Transform = rect ? new RectTransform() : new Transform();
            Component.s_Constructing = prev;
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            Registry.GameObjects.Add(this);
            SceneManager.AttachNewRoot(this);
            if (components != null)
                foreach (var t in components)
                    if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public GameObject gameObject => this;
        public Transform transform => m_Transform;
        /// <summary>
        /// In this stub any integer is stored as the layer. Unity only accepts layers 0 to 31 and
        /// logs an error for any other value.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public Scene scene => m_Scene != null ? new Scene(m_Scene.handle) : default;

        /// <summary>
        /// In this stub any string is accepted as a tag, and null or empty is stored as Untagged.
        /// Unity rejects a tag that is not defined in its tag list.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        public bool CompareTag(string tag) => m_Tag == tag;

        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf) return false;
                var p = m_Transform.m_Parent;
                return p == null ? !m_IsAsset : p.m_GameObject.activeInHierarchy;
            }
        }
        [Obsolete] public bool active { get => activeInHierarchy; set => SetActive(value); }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            m_ActiveSelf = value;
            Lifetime.RefreshHierarchy(this);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        [ThreadStatic] static HashSet<Type> s_Adding;

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent with type " + componentType + " that is not a non-abstract Component.");
                return null;
            }
            if (m_Destroyed) return null;
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform)) return ReplaceTransformWithRect();
                return null;
            }
            if (componentType.IsDefined(typeof(DisallowMultipleComponent), true) && m_Components.Any(c => componentType.IsInstanceOfType(c)))
            {
                Debug.LogWarning("Can't add component '" + componentType.Name + "' to " + name + " because such a component is already added to the game object!");
                return null;
            }
            s_Adding ??= new HashSet<Type>();
            s_Adding.Add(componentType);
            try
            {
                foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                    foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                        if (rt != null && rt != componentType && !s_Adding.Contains(rt) && GetComponent(rt) == null && !rt.IsAbstract) AddComponent(rt);
            }
            finally { s_Adding.Remove(componentType); }
            var comp = CreateComponent(componentType);
            if (comp is MonoBehaviour mb) Lifetime.Added(mb);
            return comp;
        }

        internal Component CreateComponent(Type componentType)
        {
            Component comp;
            var prev = Component.s_Constructing;
            Component.s_Constructing = this;
            try { comp = (Component)NewInstance(componentType); }
            catch (System.Reflection.TargetInvocationException e) { Component.s_Constructing = prev; throw e.InnerException ?? e; }
            Component.s_Constructing = prev;
            comp.m_GameObject = this;
            m_Components.Add(comp);
            return comp;
        }

        /// <summary>A component class without a parameterless constructor is made through its shortest constructor with
        /// default arguments, so that its field initialisers run as they do for any other component.</summary>
        static object NewInstance(Type type)
        {
            if (type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            var ctor = type.GetConstructors(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).OrderBy(c => c.GetParameters().Length).First();
            return ctor.Invoke(ctor.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
        }

        RectTransform ReplaceTransformWithRect()
        {
            var old = m_Transform;
            var prev = Component.s_Constructing;
            Component.s_Constructing = this;
            var rt = new RectTransform();
            Component.s_Constructing = prev;
            rt.m_GameObject = this;
            rt.TakeOver(old);
            m_Components[0] = rt;
            m_Transform = rt;
            old.m_Destroyed = true;
            return rt;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components) if (c is T t && c.IsAlive) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (type.IsInstanceOfType(c) && c.IsAlive) return c;
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (var c in m_Components) if (c.IsAlive && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public bool TryGetComponent(Type type, out Component component) { component = GetComponent(type); return component != null; }

        public T[] GetComponents<T>() { var l = new List<T>(); GetComponents(l); return l.ToArray(); }
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in m_Components) if (c is T t && c.IsAlive) results.Add(t);
        }
        public Component[] GetComponents(Type type) => m_Components.Where(c => type.IsInstanceOfType(c) && c.IsAlive).ToArray();
        public void GetComponents(Type type, List<Component> results) { results.Clear(); results.AddRange(GetComponents(type)); }

        // The search covers the object itself whatever its state, and below it the children that are active themselves
        // (an inactive child hides its subtree); the object's own parents do not matter.
        IEnumerable<GameObject> Descendants(bool includeInactive, bool root = true)
        {
            if (!includeInactive && !root && !activeSelf) yield break;
            yield return this;
            foreach (var child in m_Transform.m_Children.ToArray())
                foreach (var g in child.m_GameObject.Descendants(includeInactive, false)) yield return g;
        }

        IEnumerable<GameObject> Ancestors(bool includeInactive)
        {
            for (var t = m_Transform; t != null; t = t.m_Parent)
                if (includeInactive || t.m_GameObject.activeInHierarchy) yield return t.m_GameObject;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (var g in Descendants(includeInactive)) { var c = g.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            foreach (var g in Descendants(includeInactive)) { var c = g.GetComponent(type); if (c != null) return c; }
            return null;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); GetComponentsInChildren(includeInactive, l); return l.ToArray(); }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            foreach (var g in Descendants(includeInactive))
                foreach (var c in g.m_Components) if (c is T t && c.IsAlive) results.Add(t);
        }
        public Component[] GetComponentsInChildren(Type type) => GetComponentsInChildren(type, false);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) => Descendants(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            foreach (var g in Ancestors(includeInactive)) { var c = g.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);
        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            foreach (var g in Ancestors(includeInactive)) { var c = g.GetComponent(type); if (c != null) return c; }
            return null;
        }
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) { var l = new List<T>(); GetComponentsInParent(includeInactive, l); return l.ToArray(); }
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            foreach (var g in Ancestors(includeInactive))
                foreach (var c in g.m_Components) if (c is T t && c.IsAlive) results.Add(t);
        }
        public Component[] GetComponentsInParent(Type type) => GetComponentsInParent(type, false);
        public Component[] GetComponentsInParent(Type type, bool includeInactive) => Ancestors(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();

        // ---- messages ----
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = Messages.Send(this, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // ---- finding ----
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains("/"))
            {
                var trimmed = name.TrimStart('/');
                int slash = trimmed.IndexOf('/');
                string rootName = slash < 0 ? trimmed : trimmed.Substring(0, slash);
                foreach (var go in Registry.GameObjects.ToArray())
                {
                    if (!go || go.transform.parent != null || go.name != rootName) continue;
                    var t = slash < 0 ? go.transform : go.transform.Find(trimmed.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (var go in Registry.GameObjects.ToArray())
                if (go && go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var go in Registry.GameObjects.ToArray())
                if (go && go.m_Tag == tag && go.activeInHierarchy) return go;
            return null;
        }
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Registry.GameObjects.Where(go => go && go.m_Tag == tag && go.activeInHierarchy).ToArray();
    }

    // Finds and calls engine messages (Awake, Update, ...) by reflection, cached per type.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), System.Reflection.MethodInfo> s_Cache = new Dictionary<(Type, string), System.Reflection.MethodInfo>();
        const System.Reflection.BindingFlags Flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
            | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;

        // Finds a message method with no parameter or, failing that, one parameter.
        internal static System.Reflection.MethodInfo Find(Type type, string name)
        {
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue((type, name), out var m)) return m;
                for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
                {
                    var candidates = t.GetMethods(Flags).Where(x => x.Name == name && !x.IsGenericMethodDefinition).ToArray();
                    m = candidates.FirstOrDefault(x => x.GetParameters().Length == 0) ?? candidates.FirstOrDefault(x => x.GetParameters().Length == 1);
                    if (m != null) break;
                }
                s_Cache[(type, name)] = m;
                return m;
            }
        }

        static readonly HashSet<string> s_OneArgMessages = new HashSet<string> { "OnApplicationFocus", "OnApplicationPause" };

        internal static bool Has(object target, string name) => Find(target.GetType(), name) != null;

        // Calls a message; exceptions are logged like the engine does. Returns the method's result.
        internal static object Call(object target, string name, object arg = null)
        {
            var m = Find(target.GetType(), name);
            if (m == null) return null;
            var ps = m.GetParameters();
            if (ps.Length == 1 && arg == null && !s_OneArgMessages.Contains(name)) return null;
            try
            {
                return m.Invoke(target, ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target as Object);
                return null;
            }
        }

        internal static bool Send(GameObject go, string name, object value)
        {
            bool received = false;
            foreach (var c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || !mb.IsAlive) continue;
                var m = Find(c.GetType(), name);
                if (m == null) continue;
                received = true;
                var ps = m.GetParameters();
                try { m.Invoke(c, ps.Length == 0 ? null : new[] { value }); }
                catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, c); }
            }
            return received;
        }
    }

    public class ScriptableObject : Object
    {
        public ScriptableObject()
        {
            Registry.Assets.Add(this);
        }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(string className)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => { try { return a.GetTypes(); } catch { return new Type[0]; } })
                .SelectMany(t => t).FirstOrDefault(t => t.Name == className && typeof(ScriptableObject).IsAssignableFrom(t));
            return type == null ? null : CreateInstance(type);
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract) return null;
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Awaken(so);
            return so;
        }

        internal static void Awaken(ScriptableObject so)
        {
            Messages.Call(so, "Awake");
            if (so.IsAlive) Messages.Call(so, "OnEnable");
        }

        public void SetDirty() { }
    }
}
