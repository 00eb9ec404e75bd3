/*
 * Static entry point that the rest of the game uses for mods. The static constructor creates the
 * single ModLoader the first time the class is touched, so the disk scan happens once.
 * GetInstalledMods combines the loaded mods' information with ExternallyInstalledMods, then sorts
 * and caches the result. Because the list is cached on the first call, anything assigned to
 * ExternallyInstalledMods later is not included. RunModLoad and OnEarlyInit forward lifecycle
 * calls to each loaded mod and catch exceptions per mod, so one failing mod does not stop the
 * rest.
 */
using System;
using System.Collections.Generic;

namespace Boardgame.Modding
{
    public static class ModdingAPI
    {
        public static ModLoader modLoader;

        /// <summary>
        /// Must be assigned before the first GetInstalledMods call, because the combined list is
        /// built only once.
        /// </summary>
        public static List<ModInformation> ExternallyInstalledMods;
        
        private static List<ModInformation> installedMods;

        static ModdingAPI()
        {
            modLoader = new ModLoader();
        }

        public static List<ModInformation> GetInstalledMods()
        {
            if (installedMods == null)
            {
                installedMods = new List<ModInformation>();
                foreach (var mod in modLoader.Mods)
                {
                    installedMods.Add(mod.ModInformation);
                }

                if (ExternallyInstalledMods != null)
                {
                    installedMods.AddRange(ExternallyInstalledMods);
                }

                installedMods.Sort((l, r) => 
                {
                    // The sort is by name, then by version, both as strings, so version "1.10"
                    // sorts before "1.9".
                    int c = l.name.CompareTo(r.name);
                    if (c != 0) return c;
                    return l.version.CompareTo(r.version);
                });
            }
            return installedMods;
        }

        public static void RunModLoad(GameContext gameContext)
        {
            foreach (var mod in modLoader.Mods)
            {
                try
                {
                    // gameContext is assigned before Load so that the mod can use it inside Load.
                    mod.gameContext = gameContext;
                    mod.Load();
                }
                catch (Exception e)
                {
                    Prototyping.RG.LogError($"Loading mod {mod.GetType().FullName} threw exception: {e}");
                }
            }
        }

        public static void ModifyConnectionString(ref string connectionString)
        {
            foreach (var modInfo in GetInstalledMods())
            {
                if (!modInfo.isNetworkCompatible)
                {
                    // Only mods that are not network compatible are appended. For example, "abc"
                    // with mod "X" at version "1.2" becomes "abc X (v1.2)", so the string differs
                    // depending on which such mods are installed.
                    connectionString += " " + modInfo.name + " (v" + modInfo.version + ")";
                }
            }
        }

        public static void OnEarlyInit()
        {
            foreach (var mod in modLoader.Mods)
            {
                try
                {
                    mod.OnEarlyInit();
                }
                catch (Exception e)
                {
                    Prototyping.RG.LogError($"{mod.GetType().FullName} during {nameof(mod.OnEarlyInit)} threw exception: {e}");
                }
            }
        }
        
        public class ModInformation
        {
            public string name;
            public string version;
            public string author;
            public string description;
            public bool isNetworkCompatible;
        }
    }
}
