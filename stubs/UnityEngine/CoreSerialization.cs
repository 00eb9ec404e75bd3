// Stand-in for the Unity engine (UnityEngine core: Instantiate copying, JsonUtility via Newtonsoft.Json): plain working replacement.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine.Serialization;

namespace UnityEngine
{
    // The engine's serialization rules: which fields are saved, copied by Instantiate and written by JsonUtility.
    internal static class SerializationRules
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> s_Serializable = new Dictionary<Type, bool>();

        internal static bool IsEngineBase(Type t) =>
            t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);

        // Serialized fields of a type, base class fields first.
        internal static FieldInfo[] Fields(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out var f)) return f;
                var chain = new List<Type>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType) && !IsEngineBase(t); t = t.BaseType) chain.Insert(0, t);
                f = chain.SelectMany(t => t.GetFields(Declared)).Where(IsSerializedField).ToArray();
                s_Fields[type] = f;
                return f;
            }
        }

        internal static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            if (f.IsDefined(typeof(CompilerGeneratedAttribute), false) && !f.IsDefined(typeof(SerializeField), false)) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
            return IsSerializableType(f.FieldType, 0);
        }

        internal static bool IsSerializableType(Type t, int depth)
        {
            if (depth > 1) return false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), depth + 1);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0], depth + 1);
            lock (s_Serializable)
            {
                if (s_Serializable.TryGetValue(t, out var ok)) return ok;
                ok = !t.IsAbstract && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t) && !t.IsGenericTypeDefinition
                     && (t.IsSerializable && t.Namespace?.StartsWith("System") != true || (t.IsValueType && t.Namespace?.StartsWith("UnityEngine") == true))
                     && !typeof(IDictionary).IsAssignableFrom(t);
                s_Serializable[t] = ok;
                return ok;
            }
        }

        internal static object New(Type t) => New(t, out _);

        // Creates an instance with its parameterless constructor, or an empty one when the type has none.
        internal static object New(Type t, out bool constructed)
        {
            constructed = true;
            if (t.IsValueType) return Activator.CreateInstance(t);
            var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null) return ctor.Invoke(null);
            constructed = false;
            var obj = FormatterServices.GetUninitializedObject(t);
            // Engine objects still need their identity from the nearest parameterless base constructor.
            for (var b = t.BaseType; b != null && obj is Object; b = b.BaseType)
            {
                var bc = b.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (bc != null) { bc.Invoke(obj, null); break; }
            }
            return obj;
        }
    }

    // Instantiate: copies objects the way the engine does (serialized fields, references inside the copy remapped).
    internal static class Cloner
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> s_EngineFields = new Dictionary<Type, FieldInfo[]>();

        sealed class RefComparer : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if ((object)original == null || !original.IsAlive) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(new RefComparer());
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)SerializationRules.New(so.GetType());
                CopySerialized(so, copy, map, 0);
                copy.name = so.name + "(Clone)";
                ScriptableObject.Awaken(copy);
                return copy;
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var type = original.GetType();
                var copyCtor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { type }, null);
                if (copyCtor != null)
                {
                    // Engine assets with a copy constructor (e.g. Material(Material)) copy themselves.
                    var made = (Object)copyCtor.Invoke(new object[] { original });
                    made.name = original.name + "(Clone)";
                    return made;
                }
                var copy = (Object)SerializationRules.New(type, out bool constructed);
                CopyEngineFields(original, copy, type, typeof(Object), map, !constructed);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Lifetime.BeginDefer();
            try
            {
                var pairs = new List<(Component from, Component to)>();
                var root = Shell(source, map, pairs);
                root.name = source.name + "(Clone)";
                foreach (var (from, to) in pairs)
                {
                    if (from is MonoBehaviour) CopySerialized(from, to, map, 0);
                    else CopyEngineFields(from, to, from.GetType(), typeof(Component), map, false);
                    if (from is Behaviour fb) ((Behaviour)to).m_Enabled = fb.m_Enabled;
                }
                var rt = root.transform;
                var st = source.transform;
                if (position.HasValue)
                {
                    if (parent != null) rt.SetParent(parent, false);
                    rt.position = position.Value;
                    rt.rotation = rotation ?? Quaternion.identity;
                }
                else
                {
                    // The copy starts as a root at the original's world pose, then joins the parent.
                    if (!(rt is RectTransform) || st.parent == null) { rt.position = st.position; rt.rotation = st.rotation; }
                    if (parent != null) rt.SetParent(parent, worldSpace);
                }
                foreach (var (from, to) in pairs) if (to is MonoBehaviour mb) Lifetime.Added(mb);
            }
            finally { Lifetime.EndDefer(); }
            return (Object)map[original];
        }

        static GameObject Shell(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = src.transform is RectTransform ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            go.isStatic = src.isStatic;
            go.hideFlags = src.hideFlags;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.CopyLocalFrom(src.transform);
            if (src.transform is RectTransform srt) ((RectTransform)go.transform).CopyRectFrom(srt);
            foreach (var c in src.m_Components)
            {
                if (c is Transform || !c.IsAlive) continue;
                var copy = go.CreateComponent(c.GetType());
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in src.transform.m_Children)
            {
                var cgo = Shell(child.gameObject, map, pairs);
                SceneManagement.SceneManager.DetachRoot(cgo);
                cgo.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(cgo.transform);
                cgo.transform.SetScene(go.m_Scene);
                cgo.transform.CopyLocalFrom(child);
                if (child is RectTransform crt) ((RectTransform)cgo.transform).CopyRectFrom(crt);
            }
            return go;
        }

        internal static void CopySerialized(object from, object to, Dictionary<object, object> map, int depth)
        {
            (from as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            foreach (var f in SerializationRules.Fields(from.GetType()))
                f.SetValue(to, CloneValue(f.GetValue(from), map, depth));
            (to as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        static FieldInfo[] EngineFields(Type type, Type stop)
        {
            lock (s_EngineFields)
            {
                if (s_EngineFields.TryGetValue(type, out var f)) return f;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != stop && !SerializationRules.IsEngineBase(t); t = t.BaseType)
                    list.AddRange(t.GetFields(Declared).Where(x => !typeof(Delegate).IsAssignableFrom(x.FieldType)));
                f = list.ToArray();
                s_EngineFields[type] = f;
                return f;
            }
        }

        // Engine-side objects keep their state in plain fields: copy them all (readonly ones only when no constructor set them).
        static void CopyEngineFields(object from, object to, Type type, Type stop, Dictionary<object, object> map, bool withReadonly)
        {
            foreach (var f in EngineFields(type, stop))
            {
                if (f.IsInitOnly && !withReadonly) continue;
                var v = f.GetValue(from);
                if (v is Object || v is IList || (v != null && SerializationRules.IsSerializableType(v.GetType(), 0) && !v.GetType().IsValueType))
                    v = CloneValue(v, map, 0);
                f.SetValue(to, v);
            }
        }

        static object CloneValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var r) ? r : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
            if (depth > 10) return t.IsValueType ? v : null;
            if (v is Array arr)
            {
                var copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CloneValue(arr.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (var e in list) copy.Add(CloneValue(e, map, depth + 1));
                return copy;
            }
            if (t.IsValueType && (t.Namespace?.StartsWith("UnityEngine") == true || t.Namespace?.StartsWith("System") == true)) return v;
            if (!SerializationRules.IsSerializableType(t, 0)) return t.IsValueType ? v : null;
            var obj = SerializationRules.New(t);
            CopySerialized(v, obj, map, depth + 1);
            return obj;
        }
    }

    // JsonUtility writes public and [SerializeField] fields only, never properties.
    internal sealed class EngineContractResolver : DefaultContractResolver
    {
        internal static readonly EngineContractResolver Instance = new EngineContractResolver();

        protected override JsonContract CreateContract(Type objectType)
        {
            var c = base.CreateContract(objectType);
            c.Converter = null;
            if (typeof(Object).IsAssignableFrom(objectType)) c.Converter = ObjectReferenceConverter.Instance;
            if (c is JsonObjectContract oc)
            {
                if (!objectType.IsValueType && !objectType.IsAbstract)
                {
                    oc.DefaultCreator = () => SerializationRules.New(objectType);
                    oc.DefaultCreatorNonPublic = false;
                }
                oc.OverrideCreator = null;
                oc.CreatorParameters.Clear();
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    oc.OnSerializingCallbacks.Add((o, ctx) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    oc.OnDeserializedCallbacks.Add((o, ctx) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
            }
            return c;
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            var c = base.CreateObjectContract(objectType);
            c.ItemRequired = Required.Default;
            return c;
        }

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            var props = new List<JsonProperty>();
            foreach (var f in SerializationRules.Fields(type))
            {
                var p = CreateProperty(f, MemberSerialization.Fields);
                p.PropertyName = f.Name;
                p.Readable = true;
                p.Writable = true;
                p.Ignored = false;
                p.Required = Required.Default;
                p.Converter = typeof(Object).IsAssignableFrom(f.FieldType) ? ObjectReferenceConverter.Instance : null;
                p.ObjectCreationHandling = ObjectCreationHandling.Replace;
                p.ValueProvider = new EngineValueProvider(p.ValueProvider, f);
                props.Add(p);
                foreach (FormerlySerializedAsAttribute old in f.GetCustomAttributes(typeof(FormerlySerializedAsAttribute), false))
                {
                    var alias = CreateProperty(f, MemberSerialization.Fields);
                    alias.PropertyName = old.oldName;
                    alias.Readable = false;
                    alias.Writable = true;
                    alias.ObjectCreationHandling = ObjectCreationHandling.Replace;
                    props.Add(alias);
                }
            }
            return props;
        }
    }

    // The engine never writes null for a serialized field: strings, lists and serializable classes are written empty.
    internal sealed class EngineValueProvider : IValueProvider
    {
        internal static readonly object NullReference = new object();
        readonly IValueProvider m_Inner;
        readonly FieldInfo m_Field;

        internal EngineValueProvider(IValueProvider inner, FieldInfo field) { m_Inner = inner; m_Field = field; }

        public void SetValue(object target, object value) => m_Inner.SetValue(target, value);

        public object GetValue(object target) => m_Inner.GetValue(target) ?? DefaultFor(m_Field);

        internal static object DefaultFor(FieldInfo field)
        {
            var t = field.FieldType;
            if (t == typeof(string)) return "";
            if (typeof(Object).IsAssignableFrom(t)) return NullReference;
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            if (t != field.DeclaringType && !t.IsValueType && SerializationRules.IsSerializableType(t, 0)) return SerializationRules.New(t);
            return null;
        }
    }

    // Engine object references are written as their instance id, as the engine does.
    internal sealed class ObjectReferenceConverter : JsonConverter
    {
        internal static readonly ObjectReferenceConverter Instance = new ObjectReferenceConverter();
        public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType) || objectType == typeof(object);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("instanceID");
            writer.WriteValue(value is Object o && o ? o.GetInstanceID() : 0);
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = Newtonsoft.Json.Linq.JToken.Load(reader);
            int id = token.Type == Newtonsoft.Json.Linq.JTokenType.Object ? (int?)token["instanceID"] ?? 0 : 0;
            if (id == 0) return null;
            foreach (var o in Registry.Find(typeof(Object), true)) if (o.GetInstanceID() == id && objectType.IsInstanceOfType(o)) return o;
            foreach (var go in Registry.GameObjects) foreach (var c in go.m_Components) if (c.GetInstanceID() == id && objectType.IsInstanceOfType(c)) return c;
            return null;
        }
    }

    public static class JsonUtility
    {
        static JsonSerializerSettings Settings() => new JsonSerializerSettings
        {
            ContractResolver = EngineContractResolver.Instance,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            TypeNameHandling = TypeNameHandling.None,
            MaxDepth = 64,
            FloatFormatHandling = FloatFormatHandling.DefaultValue,
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var t = obj.GetType();
            if (t.IsPrimitive || obj is string || t.IsArray || t.IsEnum) return "{}";
            var serializer = JsonSerializer.Create(Settings());
            var sw = new System.IO.StringWriter(System.Globalization.CultureInfo.InvariantCulture);
            using (var w = new JsonTextWriter(sw) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
            {
                if (obj is Object)
                {
                    // Engine objects are written with their own fields, not as a reference.
                    w.WriteStartObject();
                    foreach (var f in SerializationRules.Fields(t))
                    {
                        w.WritePropertyName(f.Name);
                        var v = f.GetValue(obj) ?? EngineValueProvider.DefaultFor(f);
                        if (v is Object || v == EngineValueProvider.NullReference) ObjectReferenceConverter.Instance.WriteJson(w, v, serializer);
                        else serializer.Serialize(w, v, f.FieldType);
                    }
                    w.WriteEndObject();
                }
                else serializer.Serialize(w, obj, t);
            }
            return sw.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            try
            {
                return JsonConvert.DeserializeObject(json, type, Settings());
            }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            try
            {
                if (objectToOverwrite is Object)
                {
                    var jo = Newtonsoft.Json.Linq.JObject.Parse(json);
                    var serializer = JsonSerializer.Create(Settings());
                    foreach (var f in SerializationRules.Fields(objectToOverwrite.GetType()))
                        if (jo.TryGetValue(f.Name, out var token)) f.SetValue(objectToOverwrite, token.ToObject(f.FieldType, serializer));
                    if (objectToOverwrite is ISerializationCallbackReceiver r) r.OnAfterDeserialize();
                }
                else JsonConvert.PopulateObject(json, objectToOverwrite, Settings());
            }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }
    }
}
