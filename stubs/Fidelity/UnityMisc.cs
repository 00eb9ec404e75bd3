// Stand-in for the studio library's scene-lookup helpers (Fidelity.UnityMisc): plain working replacement.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Fidelity.UnityMisc
{
    /// <summary>
    /// Finds objects and components by hierarchy path. The first argument names who is asking (for the
    /// error message) and, when no root is given, is also where the search starts. A path is a
    /// '/'-separated list of child names; a leading '/' starts at the scene's root objects.
    /// Required lookups log an error and give back null when nothing is found.
    /// </summary>
    public static class Find
    {
        public static GameObject ChildByName(Object context, string path) => ChildByName(context, context, path);

        public static GameObject ChildByName(object context, Object root, string path)
        {
            Transform t = Lookup(RootOf(root), path);
            if (t == null) Missing(context is Object o ? Describe(o) : context?.ToString() ?? "null", $"child '{path}'", context as Object);
            return t != null ? t.gameObject : null;
        }

        public static Transform ChildTransformByName(Object context, string path) => ChildTransformByName(context, context, path);

        public static Transform ChildTransformByName(Object context, Object root, string path)
        {
            Transform t = Lookup(RootOf(root), path);
            if (t == null) Missing(Describe(context), $"child '{path}'", context);
            return t;
        }

        public static Transform ChildTransformByName(string context, Object root, string path)
        {
            Transform t = Lookup(RootOf(root), path);
            if (t == null) Missing(context, $"child '{path}'", root);
            return t;
        }

        public static T ComponentOnChild<T>(Object context, string path) => ComponentOnChild<T>(context, context, path);

        public static T ComponentOnChild<T>(Object context, Object root, string path)
        {
            Transform t = Lookup(RootOf(root), path);
            if (t == null) { Missing(Describe(context), $"child '{path}'", context); return default; }
            T c = t.GetComponent<T>();
            if (c == null) Missing(Describe(context), $"{typeof(T).Name} on child '{path}'", context);
            return c;
        }

        public static T ComponentOnGameObject<T>(Object context) => ComponentOnGameObject<T>(context, context);

        public static T ComponentOnGameObject<T>(object context, Object target)
        {
            GameObject go = GameObjectOf(target);
            T c = go != null ? go.GetComponent<T>() : default;
            if (c == null) Missing(context is Object o ? Describe(o) : context?.GetType().Name ?? "null", $"{typeof(T).Name} on '{(go != null ? go.name : "null")}'", context as Object);
            return c;
        }

        public static T ComponentInChildren<T>(Object context) => ComponentInChildren<T>(context, context);

        public static T ComponentInChildren<T>(Object context, Object root)
        {
            GameObject go = GameObjectOf(root);
            T c = go != null ? go.GetComponentInChildren<T>(true) : default;
            if (c == null) Missing(Describe(context), $"{typeof(T).Name} below '{(go != null ? go.name : "null")}'", context);
            return c;
        }

        /// <summary>The component on the object, or null without any message.</summary>
        public static T ComponentOrNull<T>(Object target)
        {
            GameObject go = GameObjectOf(target);
            if (go == null) return default;
            T c = go.GetComponent<T>();
            return c != null ? c : default;
        }

        /// <summary>The component on the object, added when there is none.</summary>
        public static T ComponentOrCreate<T>(Object target) where T : Component
        {
            GameObject go = GameObjectOf(target);
            if (go == null) return null;
            T c = go.GetComponent<T>();
            return c != null ? c : go.AddComponent<T>();
        }

        /// <summary>Every component of a type on the objects of the active scene.</summary>
        public static List<T> ComponentsInActiveScene<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
                if (root != null) result.AddRange(root.GetComponentsInChildren<T>(includeInactive));
            return result;
        }

        static Transform RootOf(Object o) => o is Component c ? c.transform : o is GameObject g ? g.transform : null;

        static GameObject GameObjectOf(Object o) => o is Component c ? (c ? c.gameObject : null) : o is GameObject g ? (g ? g : null) : null;

        static string Describe(Object o) => o != null ? o.name : "null";

        static void Missing(string who, string what, Object context) =>
            Debug.LogError($"{who}: could not find {what}.", context);

        internal static Transform Lookup(Transform root, string path)
        {
            if (path == null) return null;
            IEnumerable<Transform> level;
            if (path.StartsWith("/"))
            {
                path = path.TrimStart('/');
                var roots = new List<Transform>();
                for (int i = 0; i < SceneManager.sceneCount; i++)
                    foreach (GameObject go in SceneManager.GetSceneAt(i).GetRootGameObjects())
                        if (go != null) roots.Add(go.transform);
                level = roots;
            }
            else
            {
                if (root == null || !root) return null;
                if (path.Length == 0) return root;
                level = Children(root);
            }
            Transform current = null;
            foreach (string part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                current = null;
                foreach (Transform t in level) if (t != null && t.name == part) { current = t; break; }
                if (current == null) return null;
                level = Children(current);
            }
            return current;
        }

        static IEnumerable<Transform> Children(Transform t)
        {
            for (int i = 0; i < t.childCount; i++) yield return t.GetChild(i);
        }
    }

    /// <summary>The lookups of Find called on the object that asks.</summary>
    public static class FindExtensions
    {
        public static T ComponentOrNull<T>(this GameObject go) => Find.ComponentOrNull<T>(go);
        public static T ComponentOrNull<T>(this Component c) => Find.ComponentOrNull<T>(c);
        public static T ComponentOrCreate<T>(this GameObject go) where T : Component => Find.ComponentOrCreate<T>(go);
        public static T ComponentOrCreate<T>(this Component c) where T : Component => Find.ComponentOrCreate<T>(c);
        public static T ComponentOnGameObject<T>(this GameObject go) => Find.ComponentOnGameObject<T>(go);
        public static T ComponentOnGameObject<T>(this Component c) => Find.ComponentOnGameObject<T>(c);
        public static T GetComponentOnGameObject<T>(this Component c) => Find.ComponentOnGameObject<T>(c);
        public static T ComponentOnChild<T>(this GameObject go, string path) => Find.ComponentOnChild<T>(go, path);
        public static T ComponentOnChild<T>(this Component c, string path) => Find.ComponentOnChild<T>(c, path);
        public static T ComponentInChildren<T>(this GameObject go) => Find.ComponentInChildren<T>(go);
        public static T ComponentInChildren<T>(this Component c) => Find.ComponentInChildren<T>(c);
    }
}

namespace Fidelity
{
    public static class TransformExtensions
    {
        /// <summary>The transform as a RectTransform (null when it is a plain Transform).</summary>
        public static RectTransform AsRectTransform(this Transform t) => t as RectTransform;
    }
}
