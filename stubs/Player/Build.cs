// Engine run-time part (scene and prefab loading): creates GameObjects, adds the game's components and fills their serialized fields, as a loaded scene file would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Player
{
    /// <summary>
    /// The game's components are looked up by type name, as a scene file names its scripts: a component whose
    /// class is not in the build yet is reported once and left out, so the rest of the scene still loads.
    /// </summary>
    public static class Build
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly HashSet<string> s_Missing = new HashSet<string>();
        static Assembly s_Game;

        /// <summary>The game's assembly (Assembly-CSharp).</summary>
        public static Assembly Game => s_Game ??= Assembly.Load("Assembly-CSharp");

        /// <summary>Names of the game's types that were asked for and are not in the build.</summary>
        public static IEnumerable<string> Missing => s_Missing;

        public static Type Type(string fullName)
        {
            // The game's own types, then the engine's and the libraries the game references (loaded on first use).
            var t = Game.GetType(fullName) ?? typeof(Object).Assembly.GetType(fullName)
                ?? Game.GetReferencedAssemblies().Select(n => Assembly.Load(n).GetType(fullName)).FirstOrDefault(x => x != null);
            if (t == null && s_Missing.Add(fullName)) Debug.LogWarning($"[Player] {fullName} is not in the build; left out of the scene");
            return t;
        }

        public static GameObject Obj(string name, GameObject parent = null, bool active = true)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent.transform, false);
            if (!active) go.SetActive(false);
            return go;
        }

        /// <summary>Adds the component of the named game type (null when the type is not built).</summary>
        public static Component Add(GameObject go, string typeName)
        {
            var t = Type(typeName);
            if (t == null || go == null) return null;
            var c = go.GetComponent(t);
            if (c == null) Fill(c = go.AddComponent(t));
            return c;
        }

        public static T Add<T>(GameObject go) where T : Component => go.GetComponent<T>() ?? go.AddComponent<T>();

        /// <summary>
        /// As the engine's deserializer leaves them, serialized fields that hold no value get an empty one: strings "",
        /// arrays and lists empty, [Serializable] classes a new instance (filled the same way, up to the engine's depth limit).
        /// </summary>
        public static void Fill(object target, int depth = 0)
        {
            if (target == null || depth > 7) return;
            for (var t = target.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                {
                    if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    var ft = f.FieldType;
                    var value = f.GetValue(target);
                    if (value == null)
                    {
                        if (ft == typeof(string)) value = "";
                        else if (ft.IsArray && ft.GetArrayRank() == 1) value = Array.CreateInstance(ft.GetElementType(), 0);
                        else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(ft);
                        else if (IsPlainSerializable(ft)) value = Activator.CreateInstance(ft, true);
                        else continue;
                        f.SetValue(target, value);
                    }
                    if (IsPlainSerializable(ft)) Fill(value, depth + 1);
                }
        }

        static bool IsPlainSerializable(Type t) => t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && t != typeof(string)
            && t.IsSerializable && !t.IsGenericTypeDefinition && !typeof(Delegate).IsAssignableFrom(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null) != null;

        /// <summary>A child object holding one component of the named game type; returns the component.</summary>
        public static Component Child(GameObject parent, string name, string typeName, bool active = true)
        {
            var go = Obj(name, parent, active);
            return Add(go, typeName);
        }

        /// <summary>
        /// A child object named after a serialized field of the owner, holding a component of the field's type (or of
        /// typeName when the field's type is abstract), and the field pointed at it; returns the component or object.
        /// </summary>
        public static Object Part(Component owner, string field, string typeName = null, GameObject parent = null, bool active = true)
        {
            if (owner == null) return null;
            FieldInfo f = null;
            for (var t = owner.GetType(); t != null && f == null; t = t.BaseType) f = t.GetField(field, Fields);
            if (f == null) { Debug.LogWarning($"[Player] {owner.GetType().Name} has no field '{field}'"); return null; }
            var go = Obj(field, parent ?? owner.gameObject, active);
            Object part = go;
            var ft = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
            if (ft != typeof(GameObject))
            {
                var ct = typeName != null ? Type(typeName) : ft;
                if (ct == null) return null;
                var c = go.GetComponent(ct) ?? go.AddComponent(ct);
                Fill(c);
                part = c;
            }
            Set(owner, field, f.FieldType.IsArray ? new[] { part } : (object)part);
            return part;
        }

        /// <summary>Part for each named field.</summary>
        public static void Parts(Component owner, params string[] fields)
        {
            foreach (var f in fields) Part(owner, f);
        }

        /// <summary>Sets a serialized field (any visibility, declared on the type or a base type). Null targets are skipped.</summary>
        public static void Set(object target, string field, object value)
        {
            if (target == null) return;
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, Fields);
                if (f == null) continue;
                f.SetValue(target, Convert(value, f.FieldType));
                return;
            }
            Debug.LogWarning($"[Player] {target.GetType().Name} has no field '{field}'");
        }

        public static object Get(object target, string field)
        {
            for (var t = target?.GetType(); t != null; t = t.BaseType)
                if (t.GetField(field, Fields) is FieldInfo f) return f.GetValue(target);
            return null;
        }

        /// <summary>Converts a value for a serialized field: a GameObject stands for the component of the field's type on it,
        /// a list of objects becomes an array or List of the field's element type, and strings name enum values.</summary>
        static object Convert(object value, Type to)
        {
            if (value == null || to.IsInstanceOfType(value)) return value;
            if (value is GameObject go && typeof(Component).IsAssignableFrom(to)) return go.GetComponent(to);
            if (value is Component c && to == typeof(GameObject)) return c.gameObject;
            if (value is Component c2 && typeof(Component).IsAssignableFrom(to)) return c2.GetComponent(to);
            if (to.IsEnum && value is string s) return Enum.Parse(to, s);
            if (value is System.Collections.IEnumerable items && !(value is string))
            {
                var el = to.IsArray ? to.GetElementType() : to.IsGenericType ? to.GetGenericArguments()[0] : null;
                if (el != null)
                {
                    var list = items.Cast<object>().Select(i => Convert(i, el)).ToList();
                    if (to.IsArray)
                    {
                        var arr = Array.CreateInstance(el, list.Count);
                        for (int i = 0; i < list.Count; i++) arr.SetValue(list[i], i);
                        return arr;
                    }
                    var l = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(el));
                    foreach (var i in list) l.Add(i);
                    return l;
                }
            }
            return System.Convert.ChangeType(value, to, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>A blank material (no shader): the art is absent; the object keeps its identity and the properties the code sets.</summary>
        public static Material Blank(string name) => new Material((Shader)null) { name = name };

        /// <summary>A ScriptableObject of the named type holding its class defaults (no data asset is shipped for it).</summary>
        public static ScriptableObject Asset(string typeName)
        {
            var so = ScriptableObject.CreateInstance(Type(typeName));
            so.name = typeName.Substring(typeName.LastIndexOf('.') + 1);
            Fill(so);
            return so;
        }

        // ---- UI parts (objects under a canvas carry a rect transform) ----

        /// <summary>A UI child (rect transform).</summary>
        public static GameObject Rect(string name, GameObject parent, bool active = true)
        {
            var go = Obj(name, parent, active);
            Add<RectTransform>(go);
            return go;
        }

        /// <summary>The object of a part (the part itself, or the object a component is on).</summary>
        public static GameObject Go(object part) => part as GameObject ?? (part as Component)?.gameObject;

        /// <summary>Part on a UI child (rect transform).</summary>
        public static Object P(Component owner, string field, string type = null, GameObject parent = null, bool active = true)
        {
            var part = Part(owner, field, type, parent, active);
            if (Go(part) is GameObject go) Add<RectTransform>(go);
            return part;
        }

        /// <summary>P for each named field, under the parent.</summary>
        public static void Ps(Component owner, GameObject parent, params string[] fields)
        {
            foreach (var f in fields) P(owner, f, null, parent);
        }

        /// <summary>A text field: TextMeshProUGUI on a UI child named after the field.</summary>
        public static Component Text(Component owner, string field, GameObject parent = null) => P(owner, field, "TMPro.TextMeshProUGUI", parent) as Component;

        /// <summary>The root of a prefab being built: inactive, so that nothing in it wakes while it is filled.</summary>
        public static GameObject PrefabRoot(string name) => Obj(name, null, false);

        /// <summary>Turns a hierarchy built under PrefabRoot into a prefab asset (instantiated by the game, never awake itself).</summary>
        public static GameObject Prefab(GameObject root)
        {
            EngineLoop.MakePrefab(root);
            root.SetActive(true);
            return root;
        }

        /// <summary>A prefab whose root holds one component of the named game type; returns that component (null when not built).</summary>
        public static Component PrefabOf(string name, string typeName)
        {
            var t = Type(typeName);
            if (t == null) return null;
            var root = PrefabRoot(name);
            var c = root.AddComponent(t);
            Fill(c);
            Prefab(root);
            return c;
        }

        /// <summary>A prefab whose root holds the named components; returns the prefab root.</summary>
        public static GameObject Prefab(string name, params string[] components)
        {
            var go = PrefabRoot(name);
            foreach (var c in components) Add(go, c);
            return Prefab(go);
        }

        /// <summary>
        /// A dropdown's caption label and list template (inactive, copied when the list opens): Template/Viewport/Content/Item,
        /// the item with its toggle and its label; the caption and each item label carry the game's content item marker (the
        /// caption is the first marker found), each item label with a localized text (the game gives each option row its
        /// language's font); the caption has none, as it shows the current option's text, which a language refresh must keep.
        /// </summary>
        public static void DropdownTemplate(TMPro.TMP_Dropdown dropdown)
        {
            var caption = Rect("Caption", dropdown.gameObject);
            var captionText = Add<TMPro.TextMeshProUGUI>(caption);
            Add(caption, "NonVrDropdownContentItem");
            if (dropdown.captionText == null) dropdown.captionText = captionText;
            var template = Rect("Template", dropdown.gameObject, false);
            var item = Rect("Item", Rect("Content", Rect("Viewport", template)));
            Add<UnityEngine.UI.Toggle>(item);
            dropdown.itemText = ContentItem(item, Rect("Item Label", item));
            dropdown.template = template.GetComponent<RectTransform>();
        }

        /// <summary>The content item marker on the object, its localized text (with the text) on the label.</summary>
        static TMPro.TMP_Text ContentItem(GameObject go, GameObject label)
        {
            var text = Add<TMPro.TextMeshProUGUI>(label);
            Set(Add(go, "NonVrDropdownContentItem"), "localizedText", Add(label, "Fidelity.Localization.LocalizedText"));
            return text;
        }
    }
}
