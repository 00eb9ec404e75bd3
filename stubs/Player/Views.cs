// Engine run-time part (the desktop views): the NonVrPrefabRegistry prefab and the view prefabs it holds, which GameStartup spawns on the global canvas.
using UnityEngine;
using static Player.Build;

namespace Player
{
    public static class Views
    {
        /// <summary>The desktop prefab registry with the views GameStartup.InitializeGame spawns.</summary>
        public static Object NonVrPrefabRegistry()
        {
            var registry = PrefabOf("NonVrPrefabRegistry", "Boardgame.NonVR.PrefabRegistries.NonVrPrefabRegistry");
            Set(registry, "pauseView", View("NonVrPauseMenuView", "Boardgame.NonVR.Ui.NonVrPauseMenuView"));
            Set(registry, "hudBackView", View("NonVrHudBackView", "Boardgame.NonVR.Ui.NonVrHudBackView"));
            Set(registry, "gameHUDView", View("NonVrHudView", "Boardgame.NonVR.NonVrHudView"));
            Set(registry, "winScreenView", View("NonVrWinScreenView", "Boardgame.NonVR.Ui.NonVrWinScreenView"));
            Set(registry, "kickPlayerDialog", View("NonVrKickPlayerDialog", "Boardgame.NonVR.Ui.NonVrKickPlayerDialog"));
            Set(registry, "backgroundView", View("NonVrBackgroundView"));
            Set(registry, "fpsView", View("NonVrFpsView"));
            Set(registry, "tutorialView", View("NonVrTutorialView"));
            return registry;
        }

        /// <summary>A UI view prefab: a rect transform root holding the named components.</summary>
        public static GameObject View(string name, params string[] components)
        {
            var root = PrefabRoot(name);
            Add<RectTransform>(root);
            foreach (var c in components) Add(root, c);
            return Prefab(root);
        }
    }
}
