// Engine run-time part (the desktop lobby scene): GameStartup with the registries and scene objects it reads, and the prefabs it instantiates.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Player.Build;

namespace Player
{
    public static class Lobby
    {
        /// <summary>The level scenes the level sequence configuration names (they are in the build list under Levels-Rift).</summary>
        public static IEnumerable<string> LevelSceneNames()
        {
            var config = GameData.Find("LevelSequenceConfiguration");
            if (!(Get(config, "levelDefinitionsList") is System.Collections.IEnumerable levels)) return Enumerable.Empty<string>();
            return levels.Cast<object>().Select(l => Get(l, "sceneName") as string).Where(n => !string.IsNullOrEmpty(n)).Distinct().ToList();
        }

        /// <summary>
        /// LobbyDesktop: the camera, the objects GameStartup finds by path (ambience, basement, table lid), the typed
        /// console, and the GameStartup object with its PhotonView, ability spawn parent and serialized registries.
        /// </summary>
        public static void LobbyScene(Scene scene)
        {
            Scenes.Camera();

            var playlist = Obj("PlaylistController");
            var ambience = Obj("BoardAmbience", playlist);
            Obj("Amb_Transforms", ambience);
            Add<AudioReverbZone>(Obj("Audio Reverb Zone", ambience));

            var basement = Obj("BasementBlockout");
            Obj("BoardGameTable", Obj("LobbyBasementQuest", basement));
            Add(Obj("BoardGameTableLid"), "BoundsCollision");

            InputConsoleGui();

            var go = Obj("GameStartup");
            Add<Photon.Pun.PhotonView>(go);
            Obj("AbilitySpawnParent", go);
            var startup = Add(go, "Boardgame.GameStartup");
            Set(startup, "avatarsPrefab", GameData.Find("Avatars"));
            Set(startup, "prefabRegistryPrefab", GameData.Find("PrefabRegistry"));
            Set(startup, "materialRegistry", GameData.Find("ShaderWarmupMaterialList"));
            Set(startup, "commonRegistry", GameData.Find("CommonRegistry"));
            Set(startup, "qualitySpecificRegistry", GameData.Find("QualitySpecificRegistry"));
            Set(startup, "pvpHighResSettings", GameData.Find("QualitySpecificRegistry"));
            Set(startup, "demoVersionConfiguration", GameData.Find("DemoVersionConfiguration"));
            Set(startup, "nonVrSettings", GameData.Find("NonVrSettings"));
            Set(startup, "nonVrPrefabRegistryPrefab", GameData.Find("NonVrPrefabRegistry"));
        }

        /// <summary>The game's typed console (InputConsoleGUI): the view canvas "InputConsoleGUI" with its text field and suggestions.</summary>
        static void InputConsoleGui()
        {
            var go = Obj("InputConsole");
            Add(go, "Prototyping.Logging.InputConsoleGUI");
            var view = Obj("InputConsoleGUI", go);
            Add<RectTransform>(view);
            Add<TMPro.TextMeshProUGUI>(Obj("TextField", Obj("Panel", view)));
            Add<TMPro.TextMeshProUGUI>(Obj("Suggestions", view));
        }

        /// <summary>Prefabs and engine assets that the data files name; each prefab holds the components the game looks up on it.</summary>
        public static void RegisterPrefabs()
        {
            GameData.Built["MusicMixerGroup"] = () => new UnityEngine.Audio.AudioMixerGroup { name = "Music" };
            GameData.Built["SoundMixerGroup"] = () => new UnityEngine.Audio.AudioMixerGroup { name = "Sound" };
            for (int i = 1; i <= 4; i++)
            {
                var name = "Voice" + i;
                GameData.Built[name + "MixerGroup"] = () => new UnityEngine.Audio.AudioMixerGroup { name = name };
            }
            GameData.Built["Avatars"] = () => Prefab("Avatars");
            GameData.Built["PrefabRegistry"] = PrefabRegistry;
            GameData.Built["BehindBackLobbyGUI"] = () => Prefab("BehindBackLobbyGUI", "BehindBackLobbyGUI");
            GameData.Built["RoomCodeSigns"] = () => Prefab("RoomCodeSigns");
            GameData.Built["NonVrPrefabRegistry"] = Views.NonVrPrefabRegistry;
            GameData.Built["DiceRegistry"] = () => PrefabOf("DiceRegistry", "Boardgame.PrefabRegistries.DiceRegistry");
            GameData.Built["CosmeticsRegistry"] = () => PrefabOf("CosmeticsRegistry", "CosmeticsRegistry");
            GameData.Built["NonVrHapticRegistry"] = () => PrefabOf("NonVrHapticRegistry", "Boardgame.Haptic.HapticRegistry");
            GameData.Built["InputConsoleMenu"] = () => Prefab("InputConsoleMenu", "InputConsoleMenu");
        }
    
        /// <summary>The registry of the prefabs GameStartup instantiates on the way to the lobby menu.</summary>
        static Object PrefabRegistry()
        {
            var registry = PrefabOf("PrefabRegistry", "Boardgame.PrefabRegistries.PrefabRegistry");
            Set(registry, "lobbyMenuPrefab", LobbyMenu());
            Set(registry, "reconnectMenuPrefab", ReconnectMenu());
            Set(registry, "CardShopGUI", CardShop());
            Cards.FillPrefabRegistry(registry);
            return registry;
        }

        /// <summary>The desktop lobby menu: LobbyMenuController with its view and the pages the view and controller read.</summary>
        static GameObject LobbyMenu()
        {
            var root = PrefabRoot("DesktopLobbyMenu");
            Add<RectTransform>(root);
            var view = Add(root, "DesktopLobbyMenuView");
            Add(root, "Boardgame.Ui.LobbyMenu.LobbyMenuController");
            Parts(view, "normalVersionInfoHolder", "demoVersionInfoHolder", "errorPopup", "errorPopupGroup", "errorPopupText", "errorPopupDefaultSelector", "popupContextSwitcher");
            var join = Child(root, "JoinGamePage", "Boardgame.NonVR.Ui.JoinGamePageNumpadController");
            Part(join, "backButton");
            Child(join.gameObject, "JoinButton", "Boardgame.NonVR.Ui.DesktopMenuButton");
            Child(root, "Inventory", "Boardgame.NonVR.Ui.Cosmetics.NonVrCosmeticsViewController");
            return Prefab(root);
        }

        /// <summary>The reconnect menu: ReconnectMenu and the panel it hides and shows.</summary>
        static GameObject ReconnectMenu()
        {
            var root = PrefabRoot("ReconnectMenu");
            Add<RectTransform>(root);
            Parts(Add(root, "ReconnectMenu"), "reonnectMenu");
            return Prefab(root);
        }

        /// <summary>The desktop card shop view.</summary>
        static GameObject CardShop()
        {
            var root = PrefabRoot("NonVrCardShopGUI");
            Add<RectTransform>(root);
            var view = Add(root, "Boardgame.NonVR.CardShop.NonVrCardShopView");
            Parts(view, "closeUpCard", "coinParticlesSetupParent", "saveViewController", "leaveGameDialogController", "demoCompleteView");
            Part(Get(view, "closeUpCard") as Component, "card2DGui");
            Parts(Get(view, "saveViewController") as Component, "savePageCloseButton", "overwriteConfirmationOverwriteButton", "overwriteConfirmationCancelButton",
                "saveSuccessOkButton", "saveErrorRetryButton", "saveErrorCancelButton");
            Parts(Get(view, "demoCompleteView") as Component, "previousPageButton", "nextPageButton");
            return Prefab(root);
        }
    }
}
