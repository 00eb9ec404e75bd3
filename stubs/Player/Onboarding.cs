// Engine run-time part (the tutorial scene): the objects the Onboarding scene holds, which the game's onboarding code looks up.
using UnityEngine;
using UnityEngine.SceneManagement;
using static Player.Build;

namespace Player
{
    public static class Onboarding
    {
        /// <summary>The tutorial's own pieces: blank bodies as the level's (the onboarding rat has the rat's).</summary>
        public static void RegisterPrefabs()
        {
            GameData.Built["Piece_OnboardingRat"] = () => GameData.Find("Piece_Rat");
        }

        /// <summary>
        /// The Onboarding scene: a level scene (its LevelConfig marks it as the tutorial and holds LevelGrid_Onboarding) with
        /// the tutorial's entry point (OBS_EntryPoint: the first state, the shared text box settings) and the tutorial's images
        /// on the prefab registry (OnboardingManager reads them from there when the player's piece spawns).
        /// </summary>
        public static void Scene(Scene scene)
        {
            Level.LevelScene(scene);
            Set(Object.FindObjectOfType(Type("LevelConfig")), "levelType", "Onboarding");

            var go = Obj("OnboardingEntryPoint");
            var entry = Add(go, "OBS_EntryPoint");
            Set(entry, "firstStateName", "intro");
            Set(entry, "config", GameData.Find("OnboardingConfig"));
            Set(entry, "debug", Add(go, "OBS_Debug"));

            var registry = Type("Boardgame.PrefabRegistries.PrefabRegistry").GetProperty("Instance")?.GetValue(null);
            Set(registry, "onboardingImages", GameData.Find("OnboardingImages"));
        }
    }
}
