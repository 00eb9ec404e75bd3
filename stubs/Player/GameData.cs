// Engine run-time part (asset loading): reads the game's data assets shipped as JSON into their ScriptableObjects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Player
{
    /// <summary>
    /// Each file Data/GameData/NAME.json is one asset: {"type": full class name, "fields": its serialized fields as
    /// JsonUtility reads them, "refs": {field: NAME or [NAME, ...]}} (field.field for a field of a serialized class it holds) where a NAME is another asset of the folder or
    /// a prefab the Player builds. Assets are also loadable through Resources under "GameData/NAME".
    /// </summary>
    public static class GameData
    {
        static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, JObject> s_Refs = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);

        public static string Folder => Path.Combine(Application.dataPath, "GameData");

        /// <summary>Prefabs and other objects the Player builds, by the names the data files use for them.</summary>
        public static readonly Dictionary<string, Func<Object>> Built = new Dictionary<string, Func<Object>>(StringComparer.OrdinalIgnoreCase);

        public static void Clear()
        {
            s_Assets.Clear();
            s_Refs.Clear();
            Built.Clear();
        }

        public static void LoadAll()
        {
            if (!Directory.Exists(Folder)) { Debug.LogError("[Player] no game data at " + Folder); return; }
            foreach (var file in Directory.GetFiles(Folder, "*.json").OrderBy(f => f, StringComparer.Ordinal))
            {
                var name = Path.GetFileNameWithoutExtension(file);
                var doc = JObject.Parse(File.ReadAllText(file));
                var type = Build.Type((string)doc["type"]);
                if (type == null) continue;
                var asset = ScriptableObject.CreateInstance(type);
                asset.name = name;
                Build.Fill(asset);
                try { if (doc["fields"] is JObject fields) JsonUtility.FromJsonOverwrite(fields.ToString(), asset); }
                catch (ArgumentException e) { Debug.LogError($"[Player] {Path.GetFileName(file)}: {e.Message}"); }
                s_Assets[name] = asset;
                if (doc["refs"] is JObject refs) s_Refs[name] = refs;
                Resources.Register("GameData/" + name, asset);
            }
        }

        /// <summary>Fills the fields that point at other assets or built prefabs (after the prefabs are registered).</summary>
        public static void Link()
        {
            foreach (var kv in s_Refs)
                foreach (var p in kv.Value.Properties())
                {
                    object value = p.Value is JArray arr ? arr.Select(v => Find((string)v)).ToList() : (object)Find((string)p.Value);
                    // A dotted field name ("settings.font") points into a [Serializable] class the asset holds.
                    object target = s_Assets[kv.Key];
                    var path = p.Name.Split('.');
                    for (int i = 0; i < path.Length - 1; i++) target = Build.Get(target, path[i]);
                    Build.Set(target, path[path.Length - 1], value);
                }
        }

        public static Object Find(string name)
        {
            if (name == null) return null;
            if (s_Assets.TryGetValue(name, out var a)) return a;
            if (Built.TryGetValue(name, out var make))
            {
                var made = make();
                if (made != null) s_Assets[name] = made;
                return made;
            }
            Debug.LogWarning($"[Player] game data names '{name}', which is neither shipped nor built");
            return null;
        }

        public static T Get<T>(string name) where T : Object => Find(name) as T;
    }
}
