/*
 * Resolves short scene names to build-settings scene paths for the running platform, and loads or
 * unloads those scenes through Unity's SceneManager. LoadScene and the named loaders go through
 * GetSceneFullPath. It strips any Quest text and the extension, adds a platform suffix, then
 * searches the build list, preferring paths inside the quality folder that GetLevelScenePath
 * picks. PVP runs skip the search and build a path under the PVP root instead. When no platform
 * was specified, LoadBootScene first stores a platform guessed from the active scene's name, and
 * the path lookups read that global state. IsValidLowDefScene caches the Quest level names on its
 * first call.
 */
namespace Boardgame
{
    using Prototyping;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.SceneManagement;

    public static class MotherbrainSceneUtil
    {
        private const string SCENE_ROOT         = "RG/Scenes/";
        private const string PVP_SCENE_ROOT     = "RG/PVP/Scenes/";
        private const string SCENE_LQ           = "Levels-Quest";
        private const string SCENE_HQ           = "Levels-Rift";
        private const string BOOT_SCENE         = "Startup";
        public const string LOBBY_SCENE         = "Lobby";
        public const string INTRO_SCENE         = "Intro";
        public const string TUTORIAL_SCENE      = "Onboarding";

        public const string SceneName_Suffix_QUEST = "Quest";
        public const string SceneName_Suffix_RIFT = "Rift";
        public const string SceneName_Suffix_DESKTOP = "Desktop";
        public const string SceneName_Suffix_STEAMVR = "SteamVR";
		public const string SceneName_Suffix_PICO = "Pico";
        public const string SceneName_Suffix_PVP = "PVP";
	    public const string SceneName_Suffix_PRESTO = "Presto";
        public const string SceneName_Suffix_VIVEXR = "ViveXR";

        // Scene suffixes for files in RG/Scenes/
        public const string SceneName_Suffix_LowQuality = "Quest";
        public const string Path_Suffix_LowQuality = "Quest";
        /// <summary>
        /// High quality scenes carry no name suffix; only their folder name differs.
        /// </summary>
        public const string SceneName_Suffix_HighQuality = "";
        public const string Path_Suffix_HighQuality = "Rift";

        public const string SceneName_SuffixWithEx_QUEST = "Quest.unity";
        public const string SceneName_SuffixWithEx_RIFT = "Rift.unity";

        public const string UnityScene_EXTENSION = ".unity";
        public const string RelativeLevelsFolder_QUEST = "/Levels-Quest/";
        public const string RelativeLevelsFolder_RIFT = "/Levels-Rift/";

        private const MotherbrainPlatform defaultNonVrPlatform = MotherbrainPlatform.NonVrSteamWindows;

        public static AsyncOperation LoadBootScene()
        {
            // The platform must be stored before LoadScene runs, because GetSceneFullPath picks
            // its suffixes from the selected platform.
            if(!MotherbrainGlobalVars.HasSpecifiedPlatform)
                MotherbrainGlobalVars.SelectedPlatform = TryFigureOutPlatform();

            return LoadScene(BOOT_SCENE, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadLobby()
        {
            return LoadScene(LOBBY_SCENE, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadIntro()
        {
            return LoadScene(INTRO_SCENE, LoadSceneMode.Single);
        }

        public static AsyncOperation UnloadScene(string sceneName)
        {
            // A name ending in Quest is rejected outright here, whereas GetSceneFullPath only
            // warns and strips it.
            if(sceneName.EndsWith(SceneName_Suffix_QUEST))
                throw new Exception("Don't append Quest to the scenes you try to find!");

            // Only the last path segment is compared, and Contains is used, so 'RG/Scenes/Lobby'
            // matches a loaded scene named 'LobbyDesktop'.
            sceneName = sceneName.Split('/').Last();

            int sceneCount = SceneManager.sceneCount;
            for(int i = 0; i < sceneCount; ++i)
            {
                Scene scene = SceneManager.GetSceneAt(i);

                // Only the first loaded scene whose name contains the segment is unloaded; if
                // nothing matches, the method throws below.
                if(scene.name.Contains(sceneName))
                {
                    AsyncOperation unload = SceneManager.UnloadSceneAsync(scene);

                    // A null operation is only logged and is still returned, so callers have to
                    // handle null.
                    if(unload == null)
                        RG.Log("WARNING! CANNOT UNLOAD SCENE ASNYCHRONOUSLY! Scene: " + sceneName);

                    return unload;
                }
            }

            throw new Exception("Could not unload scene " + sceneName);
        }

        /// <summary>
        /// Loads additively by default; the named loaders above pass Single so the new scene
        /// replaces all loaded scenes.
        /// </summary>
        public static AsyncOperation LoadScene(string sceneName, LoadSceneMode loadSceneMode = LoadSceneMode.Additive)
        {
            return SceneManager.LoadSceneAsync(GetSceneFullPath(sceneName), loadSceneMode);
        }

        public static string GetSceneFullPath(string sceneName)
        {
            // PVP paths are built directly, without checking the build list.
            if(MotherbrainGlobalVars.IsRunningPVP)
                return GetPVPFullScenePath(sceneName);

            // Every occurrence of Quest is removed, not only a trailing one; for example
            // 'QuestHubQuest' becomes 'Hub'.
            if(sceneName.Contains(SceneName_Suffix_QUEST))
            {
                RG.Log("WARNING! Don't send in Quest as part of sceneName to load! " + sceneName);
                sceneName = sceneName.Replace(SceneName_Suffix_QUEST, "");
            }
            if(sceneName.EndsWith(UnityScene_EXTENSION)) {
                sceneName = sceneName.Replace(UnityScene_EXTENSION, "");
            }

            int sceneCount = SceneManager.sceneCountInBuildSettings;
            MotherbrainPlatform selectedPlatform = MotherbrainGlobalVars.SelectedPlatform;

            #region Scene name alterations

            // Quest always gets the Quest suffix. Pico and ViveXR use their own suffix only for
            // lobby, boot and intro scenes, and otherwise fall back to the Quest variant. The
            // remaining platforms add a suffix only for lobby and boot. For example, on desktop
            // 'Lobby' becomes 'LobbyDesktop' while 'Level1' stays 'Level1'.
            if(MotherbrainGlobalVars.IsRunningOnQuest)
            {
                sceneName += SceneName_Suffix_QUEST;
            }
            else if(MotherbrainGlobalVars.IsRunningOnPico)
            {
                if(sceneName.Contains(LOBBY_SCENE) || sceneName.Contains(BOOT_SCENE) || sceneName.Contains(INTRO_SCENE))
                {
                    sceneName += SceneName_Suffix_PICO;
                }
                else
                {
                    sceneName += SceneName_Suffix_QUEST;
                }
            }
            else if(MotherbrainGlobalVars.IsRunningOnViveXR)
            {
                if (sceneName.Contains(LOBBY_SCENE) || sceneName.Contains(BOOT_SCENE) || sceneName.Contains(INTRO_SCENE))
                {
                    sceneName += SceneName_Suffix_VIVEXR;
                }
                else
                {
                    sceneName += SceneName_Suffix_QUEST;
                }
            }
            else if(MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                if(sceneName.Contains(LOBBY_SCENE) || sceneName.Contains(BOOT_SCENE))
                {
                    sceneName += SceneName_Suffix_DESKTOP;
                }
                else
                    sceneName = sceneName ?? "";
            }
            else if(MotherbrainGlobalVars.IsRunningOnSteamVR)
            {
                if(sceneName.Contains(LOBBY_SCENE) || sceneName.Contains(BOOT_SCENE))
                {
                    sceneName += SceneName_Suffix_STEAMVR;
                }
                else
                    sceneName = sceneName ?? "";
            }
            else if (MotherbrainGlobalVars.IsRunningOnPresto)
            {
                if (sceneName.Contains(LOBBY_SCENE) || sceneName.Contains(BOOT_SCENE))
                {
                    sceneName += SceneName_Suffix_PRESTO;
                }
                else
                    sceneName = sceneName ?? "";
            }

            #endregion

            // Example: 'Lobby' on Quest becomes 'LobbyQuest.unity', so the search below looks for
            // '/LobbyQuest.unity'.
            sceneName += UnityScene_EXTENSION;

            string levelsFolder = GetLevelScenePath();
            string sceneWithWrongQuality = "";
            // The leading slash ties the match to the start of a file name, so 'Level1.unity' does
            // not match '.../OtherLevel1.unity'.
            string desiredPath = "/" + sceneName;

            // Search for the scene based on the scene name.
            for(int i = 0; i < sceneCount; ++i)
            {
                string scenePath = SceneUtility.GetScenePathByBuildIndex(i);

                if(scenePath.Contains(desiredPath))
                {
                    // A hit inside the platform's quality folder is returned at once; otherwise
                    // the last such hit is kept as a fallback.
                    if(scenePath.Contains(levelsFolder))
                        return scenePath;

                    sceneWithWrongQuality = scenePath;
                }
            }

            // The fallback is used only if it lies outside both Levels-Rift and Levels-Quest. A
            // scene in the other quality folder is therefore never returned, while scenes stored
            // elsewhere still resolve.
            if(!string.IsNullOrEmpty(sceneWithWrongQuality) && !sceneWithWrongQuality.Contains(SCENE_HQ) && !sceneWithWrongQuality.Contains(SCENE_LQ))
                return sceneWithWrongQuality;

            throw new Exception($"Failed to locate level: {sceneName} for platform {selectedPlatform}");
        }

        public static string GetPVPFullScenePath(string sceneName)
        {
            sceneName = sceneName.Replace(UnityScene_EXTENSION, "");

            // Example: 'Lobby' in a desktop PVP run becomes 'RG/PVP/Scenes/LobbyDesktopPVP'. Intro
            // gets only the PVP suffix, and other names get just the root prefix. Pico, ViveXR and
            // Presto get no platform suffix here, and the result has no extension.
            if(sceneName.Contains(LOBBY_SCENE) || sceneName.Contains(BOOT_SCENE))
            {
                if(MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
                    sceneName += SceneName_Suffix_DESKTOP;
                else if(MotherbrainGlobalVars.IsRunningOnSteamVR)
                    sceneName += SceneName_Suffix_STEAMVR;
                else if(MotherbrainGlobalVars.IsRunningOnRift)
                    sceneName += SceneName_Suffix_RIFT;
                else if(MotherbrainGlobalVars.IsRunningOnQuest)
                    sceneName += SceneName_Suffix_QUEST;
            }

            if(sceneName.Contains(LOBBY_SCENE) || sceneName.Contains(INTRO_SCENE) || sceneName.Contains(BOOT_SCENE))
            {
                sceneName += SceneName_Suffix_PVP;
            }

            return PVP_SCENE_ROOT + sceneName;
        }

        /// <summary>
        /// Android uses the low quality Levels-Quest folder; all other platforms use Levels-Rift.
        /// </summary>
        private static string GetLevelScenePath()
        {
            if(MotherbrainGlobalVars.IsRunningPVP)
                return PVP_SCENE_ROOT;

            if(MotherbrainGlobalVars.IsRunningOnAndroidPlatform)
                return SCENE_ROOT + SCENE_LQ;

            return SCENE_ROOT + SCENE_HQ;
        }

        public static MotherbrainPlatform TryFigureOutPlatform()
        {
            if(MotherbrainGlobalVars.HasSpecifiedPlatform)
                return MotherbrainGlobalVars.SelectedPlatform;

            // Suffixes are checked in the order below and the first match wins; Desktop further
            // splits on whether Steam reports a Steam Deck. A name with no known suffix, such as
            // 'Startup', yields Rift.
            Scene sceneLoaded = SceneManager.GetActiveScene();
			
            if(sceneLoaded.name.Contains(SceneName_Suffix_PICO))
                return MotherbrainPlatform.Pico;
            if(sceneLoaded.name.Contains(SceneName_Suffix_VIVEXR))
                return MotherbrainPlatform.ViveXR;
            else if(sceneLoaded.name.Contains(SceneName_Suffix_QUEST))
                return MotherbrainPlatform.Quest;
            else if(sceneLoaded.name.Contains(SceneName_Suffix_DESKTOP))
                return GetNonVrPlatform();
			else if(sceneLoaded.name.Contains(SceneName_Suffix_STEAMVR))
				return MotherbrainPlatform.SteamVR;
			else if(sceneLoaded.name.Contains(SceneName_Suffix_PRESTO))
                return MotherbrainPlatform.Presto;
			
            return MotherbrainPlatform.Rift;
        }

		#region Scene utility methods

        /// <summary>
        /// Filled by the first IsValidLowDefScene call and kept for the rest of the run.
        /// </summary>
        private static bool hasCheckedForQuestScenes = false;
        private static List<string> validQuestScenes = new List<string>();

        public static string SanitizeLevelName(string levelName)
        {
            // Example: 'RG/Scenes/Levels-Quest/CaveQuest.unity' is cut to 'CaveQuest.unity', and
            // the Replace then turns it into 'Cave'. A bare 'CaveQuest' also ends up as 'Cave',
            // through the EndsWith step.
            if(levelName.Contains(RelativeLevelsFolder_QUEST) || levelName.Contains(RelativeLevelsFolder_RIFT))
                levelName = levelName.Substring(levelName.LastIndexOf("/") + 1);

            levelName = levelName.Replace(SceneName_SuffixWithEx_QUEST, "");
            levelName = levelName.Replace(UnityScene_EXTENSION, "");

            // LastIndexOf cuts only the final Quest, so 'QuestHubQuest' becomes 'QuestHub'.
            if(levelName.EndsWith(SceneName_Suffix_QUEST))
                levelName = levelName.Substring(0, levelName.LastIndexOf(SceneName_Suffix_QUEST));

            return levelName;
        }

        public static bool IsValidLowDefScene(string sceneName)
        {
            // Only build-list scenes inside a Levels-Quest folder whose file ends in Quest.unity
            // are collected. They are stored under their sanitized names, so callers must pass the
            // sanitized form.
            if(!hasCheckedForQuestScenes)
            {
                hasCheckedForQuestScenes = true;

                int sceneCount = SceneManager.sceneCountInBuildSettings;

                for(int i = 0; i < sceneCount; ++i)
                {
                    string scenePath = SceneUtility.GetScenePathByBuildIndex(i);

                    if(!scenePath.Contains(RelativeLevelsFolder_QUEST))
                        continue;

                    if(!scenePath.EndsWith(SceneName_SuffixWithEx_QUEST))
                        continue;

                    string sanitizedLevelName = SanitizeLevelName(scenePath);
                    validQuestScenes.Add(sanitizedLevelName);
                }
            }

            return validQuestScenes.Contains(sceneName);
        }

        /// <summary>
        /// Joins the names of all loaded scenes, each followed by an underscore, for example
        /// 'Startup_Lobby_'.
        /// </summary>
        public static string GetLoadedScenesCombination()
        {
            string scenes = "";

            int sceneCount = SceneManager.sceneCount;

            for(int i = 0; i < sceneCount; ++i)
            {
                Scene scene = SceneManager.GetSceneAt(i);
                scenes += scene.name;
                scenes += "_";
            }

            return scenes;
        }

        #endregion

        /// <summary>
        /// For now, only Windows builds for Steam Deck and none Steam Deck players are supported.
        /// </summary>
        private static MotherbrainPlatform GetNonVrPlatform()
        {
            return MotherbrainSteamManager.IsSteamRunningOnSteamDeck() ? MotherbrainPlatform.NonVrSteamDeckWindows : MotherbrainPlatform.NonVrSteamWindows;
        }
    }
}
