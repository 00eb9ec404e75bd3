/*
 * Finds mod assemblies on disk and turns them into live mod objects. The constructor looks for a
 * "DemeoMods" folder next to the game's data directory, falls back to a "DemeoMods" folder under
 * the persistent data path, and otherwise assigns an empty list. Load walks every .dll below the
 * chosen folder. It first screens each file with IsValid, which reads metadata through Mono.Cecil,
 * and only then loads the file by reflection and creates an instance of each type whose direct
 * base class is DemeoMod. Failures are logged per assembly and per type, so one bad file or mod
 * does not stop the others from loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Mono.Cecil;
using UnityEngine;

namespace Boardgame.Modding
{
    public class ModLoader
    {
        public List<DemeoMod> Mods;
        
        public ModLoader()
        {
            // Application.dataPath is the game's data folder, so its parent is the game's install
            // folder; "DemeoMods" is looked for beside the data folder.
            var gameDirectory = Path.GetDirectoryName(Application.dataPath);
            var customDirectory = Path.Combine(gameDirectory, "DemeoMods");
            // The two locations are never merged: if the folder beside the game exists, the
            // persistent data folder is not checked at all.
            if (Directory.Exists(customDirectory))
            {
                Mods = Load(customDirectory);
            }
            else
            {
                var persistentDataDirectory = Application.persistentDataPath;
                var persistentCustomDirectory  = Path.Combine(persistentDataDirectory, "DemeoMods");
                
                if (Directory.Exists(persistentCustomDirectory))
                {
                    Mods = Load(persistentCustomDirectory);
                }
                else
                {
                    Mods = new List<DemeoMod>();
                }
            }
        }

        private static List<DemeoMod> Load(string directory)
        {
            Prototyping.RG.Log("Loading mods from directory: " + directory);
            var mods = new List<DemeoMod>();
            // AllDirectories means mods placed in subfolders of DemeoMods are found too.
            var dlls = Directory.GetFiles(directory, "*.dll", SearchOption.AllDirectories);
            
            foreach (var s in dlls)
            {
                Prototyping.RG.Log("Loading mod from: " + s);
                // The Cecil check reads only metadata, so files without a candidate type are
                // skipped before Assembly.LoadFrom loads them into the process.
                if (!IsValid(s)) {
                    Prototyping.RG.Log("No mods found in: " + s);
                    continue;
                }
                try
                {
                    var assembly = Assembly.LoadFrom(s);
                    // GetTypes throws when some types cannot be loaded, for example because of a
                    // missing dependency; the outer catch then skips the whole assembly.
                    var types = assembly.GetTypes();
                    foreach (var type in types)
                    {
                        // Only direct subclasses qualify, so a type deriving from another DemeoMod
                        // subclass is skipped.
                        if (type.BaseType != typeof(DemeoMod))
                            continue;
                        
                        Prototyping.RG.Log("Mod found: " + type.FullName);
                        try
                        {
                            // This needs a public parameterless constructor; an abstract type or a
                            // throwing constructor ends up in the catch below and is logged.
                            var modInstance = Activator.CreateInstance(type) as DemeoMod;
                            mods.Add(modInstance);
                        }
                        catch (Exception e)
                        {
                            Prototyping.RG.LogError($"Failed to load mod {type.FullName}: {e}");
                        }
                    }
                }
                catch (Exception e)
                {
                    Prototyping.RG.LogError($"Failed to load assembly {s}: {e}");
                }
            }

            if (mods.Count == 0)
            {
                Prototyping.RG.Log("No mods found");
            }

            return mods;
        }

        private static bool IsValid(string dll)
        {
            try{

                var assembly = AssemblyDefinition.ReadAssembly(dll);
                if (assembly == null)
                {
                    Prototyping.RG.Log("Assembly " + dll + " unable to be read by Cecil, not considering mods in it");
                    return false;
                }

                if (assembly.MainModule == null) 
                {
                    Prototyping.RG.Log("No MainModule in assembly? " + dll);
                    return false;
                } 

                foreach (var type in assembly.MainModule.Types)
                {
                    var baseType = type.BaseType;
                    // This test is looser than the one in Load: it matches the simple name
                    // "DemeoMod" in any namespace and only looks at top-level types. A file can
                    // therefore pass here and still yield no mods.
                    if (baseType?.Name == "DemeoMod")
                    {
                        return true;
                    }

                }
            } catch (Exception e) {
                // Expect a lot of failures when reading assemblies. Since we're just checking for mods but every assembly, I'd say warn is fine.
                Prototyping.RG.LogWarn($"Exception when loading potential mod dll with Cecil: {e}");
            }
            // Reached when no type matched or Cecil threw while reading the file.
            return false;
        }
    }
}
