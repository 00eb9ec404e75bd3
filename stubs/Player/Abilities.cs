// Engine run-time part (the ability prefabs): builds each ability prefab of the AbilityList from its data file, as a prefab asset would load.
using System.Collections;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using static Player.Build;

namespace Player
{
    /// <summary>
    /// Each file Data/GameData/Abilities/KEY.json is one ability prefab "Ability_KEY": {"components": [{"type": full class
    /// name, "fields": its serialized fields as JsonUtility reads them, "refs": its fields that name a built prefab}, ...]}, the
    /// first component the Ability (its abilityKey is KEY), the others the gameplay sequences it runs. Every prefab is put in
    /// the AbilityList asset.
    /// </summary>
    public static class Abilities
    {
        public static string Folder => Path.Combine(GameData.Folder, "Abilities");

        public static void RegisterPrefabs()
        {
            if (!Directory.Exists(Folder)) return;
            GameData.Built["GrappleHook"] = GrappleHook;
            var list = Get(GameData.Find("AbilityList"), "abilities") as IList;
            foreach (var file in Directory.GetFiles(Folder, "*.json"))
            {
                var key = Path.GetFileNameWithoutExtension(file);
                var doc = JObject.Parse(File.ReadAllText(file));
                GameData.Built["Ability_" + key] = () => Ability(key, doc);
                list?.Add(GameData.Find("Ability_" + key));
            }
        }

        static GameObject Ability(string key, JObject doc)
        {
            var root = PrefabRoot("Ability_" + key);
            foreach (JObject component in (JArray)doc["components"])
            {
                var c = Add(root, (string)component["type"]);
                if (c == null) continue;
                try { if (component["fields"] is JObject fields) JsonUtility.FromJsonOverwrite(fields.ToString(), c); }
                catch (System.ArgumentException e) { Debug.LogError($"[Player] Abilities/{key}.json: {e.Message}"); }
                if (component["refs"] is JObject refs) foreach (var p in refs.Properties()) Set(c, p.Name, GameData.Find((string)p.Value));
            }
            Set(root.GetComponent(Type("Boardgame.BoardEntities.Abilities.Ability")), "abilityKey", key);
            return Prefab(root);
        }

        /// <summary>The grapple's hook effect (GrappleHook): a blank hook and its chain line (two points).</summary>
        static GameObject GrappleHook()
        {
            var root = PrefabRoot("GrappleHook");
            var hook = Add(root, "Prefabs.ParticleEffects.GrappleHook");
            Set(hook, "hook", Obj("Hook", root));
            var chain = Add<LineRenderer>(Obj("Chain", root));
            chain.positionCount = 2;
            Set(hook, "chain", chain);
            return Prefab(root);
        }
    }
}
