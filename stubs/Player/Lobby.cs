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
        public static IEnumerable<string> LevelSceneNames(string configuration = "LevelSequenceConfiguration")
        {
            var config = GameData.Find(configuration);
            if (!(Get(config, "levelDefinitionsList") is System.Collections.IEnumerable levels)) return Enumerable.Empty<string>();
            return levels.Cast<object>().Select(l => Get(l, "sceneName") as string).Where(n => !string.IsNullOrEmpty(n)).Distinct().ToList();
        }

        /// <summary>
        /// LobbyDesktop: the camera, the objects GameStartup finds by path (ambience, basement, table lid), the typed
        /// console, and the game root "GameLogic" (GameStartup) with its PhotonView, ability spawn parent and serialized registries.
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
            PhotonGrabbed();

            var go = Obj("GameLogic");
            Add<Photon.Pun.PhotonView>(go);
            Obj("AbilitySpawnParent", go);
            var startup = Add(go, "Boardgame.GameStartup");
            Set(startup, "avatarsPrefab", Avatars.Rig());
            Set(startup, "prefabRegistryPrefab", GameData.Find("PrefabRegistry"));
            Set(startup, "materialRegistry", GameData.Find("ShaderWarmupMaterialList"));
            Set(startup, "commonRegistry", GameData.Find("CommonRegistry"));
            Set(startup, "qualitySpecificRegistry", GameData.Find("QualitySpecificRegistry"));
            Set(startup, "pvpHighResSettings", GameData.Find("QualitySpecificRegistry"));
            Set(startup, "demoVersionConfiguration", GameData.Find("DemoVersionConfiguration"));
            Set(startup, "nonVrSettings", GameData.Find("NonVrSettings"));
            Set(startup, "nonVrPrefabRegistryPrefab", GameData.Find("NonVrPrefabRegistry"));
            Set(startup, "pvpConfiguration", Pvp.Configuration(scene));
        }

        /// <summary>
        /// The networked views of grabbed things (PhotonGrabbedController): two per player seat (left and right hand) and
        /// the shared die.
        /// </summary>
        static void PhotonGrabbed()
        {
            var go = Obj("PhotonGrabbedController");
            var controller = Add(go, "Prototyping.PhotonGrabbedController");
            var views = new System.Collections.Generic.List<Component>();
            for (int i = 0; i < 8; i++)
            {
                var view = Obj("GrabbedView" + i, go);
                Add<Photon.Pun.PhotonView>(view);
                views.Add(Add(view, "Prototyping.PhotonGrabbedSerializeView"));
            }
            var dice = Obj("DiceView", go);
            var diceView = Add(dice, "PhotonDiceView");
            Set(diceView, "view", Add<Photon.Pun.PhotonView>(dice));
            Set(controller, "photonGrabbedSerializeViews", views);
            Set(controller, "photonDiceView", diceView);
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
            GameData.Built["PrefabRegistry"] = PrefabRegistry;
            GameData.Built["BehindBackLobbyGUI"] = () => Prefab("BehindBackLobbyGUI", "BehindBackLobbyGUI");
            GameData.Built["RoomCodeSigns"] = () => Prefab("RoomCodeSigns");
            GameData.Built["NonVrPrefabRegistry"] = Views.NonVrPrefabRegistry;
            GameData.Built["DiceRegistry"] = Dice.Registry;
            GameData.Built["CosmeticsRegistry"] = CosmeticsRegistry;
            GameData.Built["NonVrHapticRegistry"] = () => PrefabOf("NonVrHapticRegistry", "Boardgame.Haptic.HapticRegistry");
            GameData.Built["CameraFader"] = CameraFader;
            VfxMappings();
            // Loaded by VoiceSettings from Resources: the voice connection and the local recorder.
            Resources.Register("PhotonVoiceNetworkPrefab", Prefab("PhotonVoiceNetworkPrefab", "Photon.Voice.PUN.PhotonVoiceNetwork", "Photon.Voice.Unity.Recorder"));
            // Network-instantiated by VoiceSettings for each seat: the player's voice (PhotonVoicePrefabVoice1..4).
            for (int i = 1; i <= 4; i++)
                Resources.Register("PhotonVoicePrefabVoice" + i, Prefab("PhotonVoicePrefabVoice" + i, "Photon.Pun.PhotonView", "Photon.Voice.Unity.Recorder", "Photon.Voice.PUN.PhotonVoiceView"));
            GameData.Built["InputConsoleMenu"] = VrScenes.InputConsoleMenu;
        }
    
        /// <summary>The effects (VFXMappings): a blank particle effect for every effect id the game plays.</summary>
        static void VfxMappings()
        {
            var mappings = GameData.Find("VFXMappings");
            if (mappings == null) return;
            var root = PrefabRoot("VFX");
            Add<ParticleSystem>(root);
            var vfx = Prefab(root);
            var mappingType = Type("VFXMappings+Mapping");
            var list = (System.Collections.IList)System.Activator.CreateInstance(typeof(List<>).MakeGenericType(mappingType));
            foreach (var id in System.Enum.GetValues(Type("DataKeys.VFXId")))
            {
                if (list.Cast<object>().Any(m => Equals(Get(m, "vfxId"), id))) continue;
                var mapping = System.Activator.CreateInstance(mappingType);
                Set(mapping, "vfxId", id);
                Set(mapping, "prefab", vfx);
                list.Add(mapping);
            }
            Set(mappings, "vfxList", list);
        }

        /// <summary>
        /// The cosmetics registry: for every cosmetic id (None aside) of each hero, the dice, the mask, the gloves and the
        /// base plate, a blank prefab (a mask holds its mesh renderer; a hero skin holds the animator and figure transforms its swapper reads).
        /// </summary>
        static Object CosmeticsRegistry()
        {
            var registry = PrefabOf("CosmeticsRegistry", "CosmeticsRegistry");
            var skin = PrefabRoot("HeroSkin");
            Add<Animator>(skin);
            Add(skin, "FigureTransforms");
            Prefab(skin);
            var blank = Prefab("Cosmetic");
            // A mask replaces the avatar's mask mesh, so it is a mesh too (blank).
            var maskRoot = PrefabRoot("MaskCosmetic");
            Add<MeshRenderer>(maskRoot).sharedMaterial = Blank("Mask");
            Lounge.Deep(Add(maskRoot, "MaskSkinSwap"), maskRoot, 1);
            var mask = Prefab(maskRoot);
            var gloveRoot = PrefabRoot("GloveCosmetic");
            Lounge.Deep(Add(gloveRoot, "GloveSkinSwap"), gloveRoot, 1);
            var glove = Prefab(gloveRoot);
            foreach (var (field, mapType, ids, prefabs) in new[]
            {
                ("guardianSkinMap", "GuardianSkin", "GuardianCosmetic", new[] { "skinPrefab" }), ("hunterSkinMap", "HunterSkin", "HunterCosmetic", new[] { "skinPrefab" }),
                ("sorcererSkinMap", "SorcererSkin", "SorcererCosmetic", new[] { "skinPrefab" }), ("assassinSkinMap", "AssassinSkin", "AssassinCosmetic", new[] { "skinPrefab" }),
                ("bardSkinMap", "BardSkin", "BardCosmetic", new[] { "skinPrefab" }), ("warlockSkinMap", "WarlockSkin", "WarlockCosmetic", new[] { "skinPrefab" }),
                ("barbarianSkinMap", "BarbarianSkin", "BarbarianCosmetic", new[] { "skinPrefab" }), ("baseplateMap", "BaseplateMap", "BaseplateCosmetic", new[] { "basePlatePrefab" }),
                ("diceSkinMap", "Dice12SkinMap", "Dice12Cosmetic", new[] { "dice12Prefab" }), ("maskSkinMap", "MaskSkinMap", "MaskCosmetic", new[] { "maskPrefab" }),
                ("gloveSkinMap", "GloveSkinMap", "GloveCosmetic", new[] { "leftGlovePrefab", "rightGlovePrefab" }),
            })
            {
                var values = System.Enum.GetValues(Type("DataKeys." + ids)).Cast<object>().Where(v => v.ToString() != "None").ToList();
                var maps = System.Array.CreateInstance(Type(mapType), values.Count);
                for (int i = 0; i < values.Count; i++)
                {
                    var map = System.Activator.CreateInstance(Type(mapType));
                    Set(map, "cosmeticID", values[i]);
                    foreach (var prefab in prefabs) Set(map, prefab, field.EndsWith("SkinMap") && prefabs[0] == "skinPrefab" ? skin : prefab == "maskPrefab" ? mask : field == "gloveSkinMap" ? glove : blank);
                    maps.SetValue(map, i);
                }
                Set(registry, field, maps);
            }
            return registry;
        }

        /// <summary>
        /// The help config (HelpPageGroupConfig): for keyboard and mouse and for the gamepad, the help page groups of the
        /// data (HelpPageGroup_Basics, _Cards, _Interfaces, _Controls).
        /// </summary>
        static Object HelpConfig()
        {
            var config = Asset("Boardgame.HelpPageGroupConfig");
            var groupType = Type("Boardgame.HelpPageGroupConfig+PlatformHelpGroup");
            var platforms = System.Array.CreateInstance(groupType, 2);
            var groups = new[] { "Basics", "Cards", "Interfaces", "Controls" }.Select(c => GameData.Find("HelpPageGroup_" + c)).ToArray();
            foreach (var (scheme, i) in new[] { ("KeyboardAndMouse", 0), ("GamepadGeneric", 1) })
            {
                var platform = System.Activator.CreateInstance(groupType);
                Set(platform, "platformControlScheme", System.Enum.Parse(Type("Boardgame.HelpPageGroupConfig+PlatformScheme"), scheme));
                var array = System.Array.CreateInstance(Type("Boardgame.HelpPageGroup"), groups.Length);
                for (int g = 0; g < groups.Length; g++) array.SetValue(groups[g], g);
                Set(platform, "pageGroups", array);
                platforms.SetValue(platform, i);
            }
            Set(config, "pageGroupsByPlatform", platforms);
            return config;
        }

        /// <summary>The camera fader (CameraTransitions): the "Fade" image and the "Up" / "Down" blink lids.</summary>
        static GameObject CameraFader()
        {
            var root = PrefabRoot("CameraFader");
            Add<UnityEngine.UI.Image>(Obj("Fade", root));
            Obj("Up", root);
            Obj("Down", root);
            return Prefab(root);
        }

        /// <summary>The registry of the prefabs GameStartup instantiates on the way to the lobby menu.</summary>
        public static Object PrefabRegistry()
        {
            var registry = PrefabOf("PrefabRegistry", "Boardgame.PrefabRegistries.PrefabRegistry");
            Set(registry, "lobbyMenuPrefab", LobbyMenu());
            Set(registry, "reconnectMenuPrefab", ReconnectMenu());
            Set(registry, "helpPageGroupConfig", HelpConfig());
            Set(registry, "CardShopGUI", Cards.CardShop());
            Set(registry, "handMenuViewPrefab", HandMenu.Prefab());
            Cards.FillPrefabRegistry(registry);
            Set(registry, "desertBossFakeDeathSequenceTimeline", Level.DesertBossFakeDeathTimeline());
            return registry;
        }

        internal const string Ui = "Boardgame.NonVR.Ui.", Cos = "Boardgame.NonVR.Ui.Cosmetics.", Menu = "Boardgame.Ui.LobbyMenu.",
            Loc = "Fidelity.Localization.LocalizedText", MenuButtonType = Ui + "DesktopMenuButton";
        static readonly string[] Adventures = { "ElvenQueen", "RatKing", "Forest", "Desert", "Town" };
        static readonly string[] Heroes = { "HeroGuardian", "HeroHunter", "HeroRogue", "HeroSorcerer", "HeroBard", "HeroWarlock", "HeroBarbarian" };

        /// <summary>
        /// The desktop lobby menu: DesktopLobbyMenuView and LobbyMenuController on the root; the version info and user
        /// details; the nav bar tabs (one DesktopMenuToggle per tab, in the view's tab order); the main content pages
        /// (each tagged with its MenuContent: Play with its buttons and sub pages, Progression with the progress bar,
        /// Inventory with the cosmetics view, Shop, Help, Settings with the settings view, QuitGame, Loading, Error) and
        /// the popups (error, doubles explanation, news flash). Buttons are named after what they do, for `!click`.
        /// </summary>
        internal static GameObject LobbyMenu()
        {
            var root = PrefabRoot("DesktopLobbyMenu");
            Add<RectTransform>(root);
            var view = Add(root, "DesktopLobbyMenuView");
            var menu = Add(root, Menu + "LobbyMenuController");

            var header = Rect("Header", root);
            VersionInfo(view, Go(P(view, "normalVersionInfoHolder", null, header)));
            P(view, "demoVersionInfoHolder", null, header);
            Text(view, "playerNameText", header);
            Localized(view, "accountIdLocalizedText", header);
            Localized(view, "accountNameLocalizedText", header);

            var nav = Rect("NavBar", root);
            Set(view, "navBarTabs", new[] { ("PlayTab", "Multiplayer"), ("ProgressionTab", "Progression"), ("InventoryTab", "Inventory"), ("ShopTab", "IAP"),
                ("HelpTab", "Help"), ("SettingsTab", "Settings"), ("QuitTab", "ShowQuitGamePage") }.Select(t => Id(Add(Rect(t.Item1, nav), Ui + "DesktopMenuToggle"), t.Item2)).ToList());

            var pages = Rect("Pages", root);
            var play = Page(pages, "PlayPage", "Play");
            var singlePlayer = MenuButton(play, "SkirmishButton", "ShowSkirmishSettings");
            MenuButton(play, "TutorialButton", "StartTutorial");
            Set(view, "multiplayerButtons", new[] { MenuButton(play, "QuickPlayButton", "QuickPlay"), MenuButton(play, "HostGameButton", "ShowHostGame"), MenuButton(play, "JoinGameButton", "ShowJoinGame") });
            var subs = new List<object>
            {
                SubContent(SkirmishPage(view, menu, play), "Skirmish"), SubContent(HostGamePage(view, menu, play), "HostGame"),
                SubContent(QuickPlayPage(view, menu, play), "QuickPlay"), SubContent(JoinGamePage(play), "JoinGame"),
            };
            Set(view, "subContentDefinitions", subs);

            var progression = Page(pages, "ProgressionPage", "Progression");
            var progressBar = ProgressBar(menu, progression);
            var inventory = Page(pages, "InventoryPage", "Inventory");
            Cosmetics(menu, inventory);
            var shop = Page(pages, "ShopPage", "Shop");
            var shopPages = new[] { Rect("ShopMainPage", shop), Rect("ShopSubPage", shop, false) };
            Set(view, "shopPages", shopPages);
            MenuButton(shopPages[0], "ShopSubButton", "ShopSub");
            MenuButton(shopPages[1], "ShopBackButton", "ShopBack");
            var help = Page(pages, "HelpPage", "Help");
            HelpView(menu, help);
            var settings = Page(pages, "SettingsPage", "Settings");
            var settingsView = SettingsView(settings);
            var quit = Page(pages, "QuitGamePage", "QuitGame");
            var quitButton = MenuButton(quit, "QuitGameButton", "QuitGame");
            MenuButton(quit, "CancelQuitButton", "BackToMenuState");
            Page(pages, "LoadingPage", "Loading");
            var error = Page(pages, "ErrorPage", "Error");
            Localized(view, "errorText", error);
            var errorBack = MenuButton(error, "ErrorBackButton", "BackToMenuState");
            Set(view, "orderedMainContentDefinitions", new[]
            {
                Content(play, "Play", singlePlayer), Content(progression, "Progression", Get(progressBar, "leftProgressButton")), Content(inventory, "Inventory", null),
                Content(shop, "Shop", null), Content(help, "Help", null), Content(settings, "Settings", Get(Get(settingsView, "defaultCategorySelector"), "defaultSelectedObject")),
            });
            Set(view, "additionalMainContentDefinitions", new[] { Content(quit, "QuitGame", quitButton), Content(error, "Error", errorBack) });

            var popups = Rect("Popups", root);
            var errorPopup = Go(P(view, "errorPopup", null, popups, false));
            Set(view, "errorPopupGroup", Add<CanvasGroup>(errorPopup));
            Localized(view, "errorPopupText", errorPopup);
            Selector(view, "errorPopupDefaultSelector", MenuButton(errorPopup, "CloseErrorButton", "CloseError"), errorPopup);
            var doubles = Go(P(view, "doublesExplanationPopup", null, popups, false));
            Selector(view, "doublesPopupDefaultSelector", MenuButton(doubles, "CloseDoublesPopupButton", "CloseDoublesExplanationPopup"), doubles);
            var news = P(view, "newsFlashView", null, popups, false) as Component;
            Text(news, "dateText"); Text(news, "titleText"); Text(news, "bodyText"); Text(news, "unreadText");
            Set(news, "bodyTextTransform", Get(news, "bodyText"));
            Ps(news, null, "closeButton", "olderPageButton", "newerPageButton", "loadingGo");
            Selector(view, "newsFlashDefaultSelector", Get(news, "closeButton"), news.gameObject);
            var switcher = P(view, "popupContextSwitcher", null, popups);
            Set(switcher, "menuContextGroups", new[] { Add<CanvasGroup>(header), Add<CanvasGroup>(nav), Add<CanvasGroup>(pages) });
            Animators(root);
            return Prefab(root);
        }

        /// <summary>The game's buttons and toggles (NonVrButton, NonVrToggle) drive their looks through the Animator beside them.</summary>
        static void Animators(GameObject root)
        {
            foreach (var s in root.GetComponentsInChildren<UnityEngine.UI.Selectable>(true))
                if (s.GetType().Namespace == "Boardgame.NonVR.Ui") Add<Animator>(s.gameObject);
        }

        /// <summary>A localized text (LocalizedText with its TextMeshProUGUI) for the field.</summary>
        static Component Localized(Component owner, string field, GameObject parent = null)
        {
            var loc = P(owner, field, Loc, parent) as Component;
            Add<TMPro.TextMeshProUGUI>(loc.gameObject);
            return loc;
        }

        /// <summary>A control prompt glyph with the localized text it writes the binding into.</summary>
        static void Glyph(Component owner, string field, GameObject parent = null)
        {
            var glyph = P(owner, field, null, parent) as Component;
            var loc = Add(glyph.gameObject, Loc);
            Add<TMPro.TextMeshProUGUI>(glyph.gameObject);
            Set(glyph, "promptLocalizer", loc);
        }

        static Component Id(Component button, string id) { Set(button, "buttonId", id); return button; }

        /// <summary>A menu button (DesktopMenuButton) the view wires to LobbyMenuController's handler of its id.</summary>
        static Component MenuButton(GameObject parent, string name, string id) => Id(Add(Rect(name, parent), MenuButtonType), id);

        /// <summary>A menu button on a serialized field, named for `!click`.</summary>
        static Component MenuButton(Component owner, string field, string name, string id, GameObject parent = null)
        {
            var button = P(owner, field, MenuButtonType, parent) as Component;
            button.gameObject.name = name;
            return Id(button, id);
        }

        /// <summary>A DefaultSelection on the field, selecting the given object.</summary>
        static Component Selector(Component owner, string field, object selected, GameObject parent = null)
        {
            var selector = P(owner, field, null, parent) as Component;
            Set(selector, "defaultSelectedObject", Go(selected));
            return selector;
        }

        static GameObject Page(GameObject parent, string name, string content)
        {
            var go = Rect(name, parent);
            Set(Add(go, Menu + "LobbyMenuContentTag"), "contentTag", content);
            return go;
        }

        /// <summary>A main content definition: the page's content and its DefaultSelection (on the page) of the given object.</summary>
        static object Content(GameObject page, string content, object selected)
        {
            var def = System.Activator.CreateInstance(Type("DesktopLobbyMenuView+MainContentDefinition"));
            Set(def, "pageContent", content);
            if (selected != null) Set(def, "defaultSelectableFinder", DefaultOn(page, selected));
            return def;
        }

        /// <summary>Tags a sub page with its MenuSubContent; returns its sub content definition.</summary>
        static object SubContent(GameObject page, string content)
        {
            Set(Add(page, Menu + "LobbyMenuSubContentTag"), "subContentTag", content);
            var def = System.Activator.CreateInstance(Type("DesktopLobbyMenuView+SubContentDefinition"));
            Set(def, "subPageContent", content);
            Set(def, "defaultSelectableFinder", page.GetComponentInChildren(Type(Ui + "DefaultSelection"), true));
            return def;
        }

        static Component DefaultOn(GameObject go, object selected)
        {
            var selector = Add(go, Ui + "DefaultSelection");
            if (Get(selector, "defaultSelectedObject") == null) Set(selector, "defaultSelectedObject", Go(selected));
            return selector;
        }

        /// <summary>One version info: the version text (VersionText with its LocalizedText and the version template's key), the news link and the unread news marker.</summary>
        static void VersionInfo(Component view, GameObject holder)
        {
            var info = System.Activator.CreateInstance(Type("DesktopLobbyMenuView+VersionInfo"));
            var text = Rect("VersionText", holder);
            Add<TMPro.TextMeshProUGUI>(text);
            Set(Add(text, Loc), "stringID", "Ui/versionControl/versionText");
            Set(info, "text", Add(text, "VersionText"));
            var link = Rect("NewsLink", holder);
            Set(info, "link", Add(link, Ui + "TextLinkController"));
            Set(Get(info, "link"), "linkText", Add<TMPro.TextMeshProUGUI>(link));
            Set(info, "unreadNewsMarker", Rect("UnreadNewsMarker", holder));
            Set(view, "versionInfos", new[] { info });
        }

        /// <summary>
        /// A save/load query (NonVrLoadQueryViewController) on the view's field: the query, new game and resume panels with
        /// their buttons, the load view with its save slot picker (for the game mode) and slot view (built as the shop's save
        /// slots are, with its adventure, floor and party texts); returns the new game panel.
        /// </summary>
        static GameObject LoadQuery(Component view, string field, GameObject parent, string mode)
        {
            var query = P(view, field, null, parent) as Component;
            var top = Go(P(query, "queryElements"));
            var fresh = Go(P(query, "newGameElements"));
            var resume = Go(P(query, "resumeGameElements"));
            MenuButton(query, "backToMainMenuButton", "BackToMainMenuButton", "Back");
            P(query, "newGameButton", null, top);
            P(query, "resumeGameButton", null, top);
            P(query, "newGameBackButton", null, fresh);
            P(query, "resumeGameBackButton", null, resume);
            var load = P(query, "loadViewController", null, resume) as Component;
            Selector(query, "defaultSelector", Get(query, "newGameButton"));
            var picker = P(load, "saveSlotSelectionViewController") as Component;
            Set(picker, "gameMode", mode);
            P(load, "loadSelectedSaveSlotButton");
            Ps(picker, null, "previousSaveSlotButton", "nextSaveSlotButton");
            Cards.SaveSlot(P(picker, "saveSlotView") as Component);
            return fresh;
        }

        /// <summary>The Skirmish sub page: its load query and, on the new game panel, the skirmish setup view.</summary>
        static GameObject SkirmishPage(Component view, Component menu, GameObject play)
        {
            var page = Rect("SkirmishPage", play);
            SkirmishSetup(menu, LoadQuery(view, "skirmishLoadQueryViewController", page, "Skirmish"));
            return page;
        }

        /// <summary>
        /// NonVrSkirmishSetupViewController (LobbyMenuController.skirmishSetupView): the hero buttons grid (a SkirmishHeroButton
        /// per hero), the scroll buttons, four hero drop slots, the hero info panel, the adventure panel with its leaflets
        /// (normal and demo), the adventure arrows and the play button (ConfirmSkirmishButton, which starts the game).
        /// </summary>
        internal static void SkirmishSetup(Component menu, GameObject parent)
        {
            var setup = Add(Rect("SkirmishSetupView", parent), Ui + "NonVrSkirmishSetupViewController");
            Set(menu, "skirmishSetupView", setup);
            var grid = Go(P(setup, "charactersButtonsGrid"));
            foreach (var hero in Heroes)
            {
                var button = Add(Rect(hero + "Button", grid), Ui + "SkirmishHeroButton");
                Set(button, "pieceId", hero);
                Add<CanvasGroup>(button.gameObject);
                Add<UnityEngine.UI.Image>(Rect("Portrait", button.gameObject));
                P(button, "newBannerObject", null, null, false);
            }
            Ps(setup, null, "showPreviousCharacterButton", "showNextCharacterButton", "dragButtonsCanvas");
            Localized(setup, "heroSelectInstructionsLocalizer");
            var slots = Rect("DropSlots", setup.gameObject);
            var dropSlots = new List<Object>();
            for (int i = 0; i < 4; i++)
            {
                var slot = Add(Rect("HeroDropSlot" + i, slots), Ui + "HeroDropSlot");
                Ps(slot, null, "emptyState", "highlightState", "assignedState", "clearButton", "heroButtonParent");
                dropSlots.Add(slot);
            }
            Set(setup, "dropSlots", dropSlots);

            var info = P(setup, "heroInfoCanvas") as Component;
            Glyph(setup, "normalHeroInfoControlPrompt", info.gameObject);
            Glyph(setup, "demoHeroInfoControlPrompt", info.gameObject);
            P(setup, "heroBigImage", null, info.gameObject);
            foreach (var f in new[] { "heroTitleLocalizer", "heroSubtitleLocalizer", "heroDescriptionLocalizer" }) Localized(setup, f, info.gameObject);

            var adventure = Go(P(setup, "adventureSelectionCanvas"));
            Glyph(setup, "adventureControlPrompt", adventure);
            MenuButton(setup, "normalPreviousAdventureButton", "PreviousAdventureButton", "SettingsChangeAdventureDown", adventure);
            MenuButton(setup, "normalNextAdventureButton", "NextAdventureButton", "SettingsChangeAdventureUp", adventure);
            MenuButton(setup, "playButton", "ConfirmSkirmishButton", "ConfirmSkirmishButton", adventure);
            foreach (var holder in new[] { "adventureLeafHolder", "demoAdventureLeafHolder" })
            {
                var leaves = Go(P(setup, holder, null, adventure));
                foreach (var a in Adventures) Set(Add(Rect(a + "Leaf", leaves), "Boardgame.AdventureLeafletType"), "adventureType", a);
            }
            Selector(setup, "defaultSelector", Get(setup, "playButton"));
        }

        /// <summary>The HostGame sub page: its load query and, on the new game panel, the host setup view.</summary>
        static GameObject HostGamePage(Component view, Component menu, GameObject play)
        {
            var page = Rect("HostGamePage", play);
            MultiplayerSetup(view, "hostGamePage", menu, "hostSetupView", LoadQuery(view, "hostGameLoadQueryViewController", page, "Multiplayer"), true);
            return page;
        }

        static GameObject QuickPlayPage(Component view, Component menu, GameObject play)
        {
            var page = Rect("QuickPlayPage", play);
            MultiplayerSetup(view, "quickPlayPage", menu, "quickplaySetupView", page, false);
            return page;
        }

        /// <summary>
        /// NonVrMultiplayerSetupViewController on the view's and the controller's fields: the adventure page with a leaflet per
        /// adventure and its advance button; for hosting, the control type page (one hero, two heroes) and the privacy buttons
        /// (public first), for quick play the advance button confirms the quick play settings.
        /// </summary>
        static void MultiplayerSetup(Component view, string field, Component menu, string menuField, GameObject parent, bool host)
        {
            var setup = P(view, field, Ui + "NonVrMultiplayerSetupViewController", parent) as Component;
            Set(menu, menuField, setup);
            var settings = Asset(Ui + "NonVrMultiplayerSetupViewSettings");
            var adventure = Go(P(setup, "adventurePage"));
            var leaflets = Go(P(setup, "adventureLeafletHolder", null, adventure));
            foreach (var a in Adventures) Option(Rect(a + "Leaflet", leaflets), "NonVrMultiplayerAdventureLeaflet", "gameType", a, settings);
            if (!host) { MenuButton(setup, "advancePageButton", "ConfirmQuickPlayButton", "ConfirmQuickPlaySettings", adventure); Selector(setup, "defaultSelector", Get(setup, "advancePageButton")); return; }
            Go(P(setup, "advancePageButton", null, adventure)).name = "HostNextButton";
            var control = Go(P(setup, "controlTypePage", null, null, false));
            Set(setup, "controlTypeOptions", new[] { "OneHero", "TwoHeroes" }.Select(c => Option(Rect(c + "Option", control), "NonVrMultiplayerControlTypeOption", "controlType", c, settings)).ToList());
            var privacy = Go(P(setup, "privacyButtonsHolder", null, control));
            Ps(setup, control, "privacyButtonsShowPosition", "privacyButtonsHidePosition");
            Set(setup, "privacyButtons", new[] { MenuButton(privacy, "StartPublicHostButton", "StartPublicHost"), MenuButton(privacy, "StartPrivateHostButton", "StartPrivateHost") });
            Set(setup, "publicButtonIndex", 0);
            Selector(setup, "defaultSelector", Get(setup, "advancePageButton"));
        }

        /// <summary>A selectable option (adventure leaflet or control type) with its images, lock, overlay button and view settings.</summary>
        static Component Option(GameObject go, string type, string field, string value, ScriptableObject settings)
        {
            var option = Add(go, Ui + type);
            Set(option, field, value);
            Set(option, "viewSettings", settings);
            Ps(option, null, "optionImage", "blurredMaskImage", "lockGameObject");
            if (type.EndsWith("ControlTypeOption")) P(option, "overlayButton");
            return option;
        }

        /// <summary>
        /// The JoinGame sub page (JoinGamePageNumpadController with its DefaultSelection): five room code digits and cursors,
        /// the numpad (Numpad0..Numpad9), the delete button, the join button (JoinGame) and the close button.
        /// </summary>
        static GameObject JoinGamePage(GameObject play)
        {
            var page = Rect("JoinGamePage", play);
            var join = Add(page, Ui + "JoinGamePageNumpadController");
            var code = Rect("RoomCode", page);
            Set(join, "roomCodeTmp", Enumerable.Range(0, 5).Select(i => Add<TMPro.TextMeshProUGUI>(Rect("RoomCodeDigit" + i, code))).ToList());
            Set(join, "cursors", Enumerable.Range(0, 5).Select(i => Rect("Cursor" + i, code)).ToList());
            var pad = Rect("Numpad", page);
            Set(join, "numpadButtons", Enumerable.Range(0, 10).Select(i => Add(Rect("Numpad" + i, pad), Ui + "NonVrButton")).ToList());
            P(join, "backButton", null, pad).name = "DeleteDigitButton";
            MenuButton(page, "JoinButton", "JoinGame");
            MenuButton(page, "CloseJoinButton", "Back");
            DefaultOn(page, pad.transform.GetChild(1).gameObject);
            return page;
        }

        /// <summary>
        /// The help page (HelpPageViewNonVR, LobbyMenuController.helpPageView): a section button per help category with its
        /// selection marker, the page arrows, the title, main text, page counter and section heading texts and the page images.
        /// </summary>
        static void HelpView(Component menu, GameObject page)
        {
            var help = Add(Rect("HelpView", page), Ui + "HelpPageViewNonVR");
            Set(menu, "helpPageView", help);
            var sections = Rect("Sections", help.gameObject);
            var list = new List<object>();
            foreach (var category in new[] { "Basics", "Cards", "Interfaces", "Controls" })
            {
                var section = System.Activator.CreateInstance(Type(Ui + "HelpPageViewNonVR+NonVRSectionButton"));
                var button = Add(Rect("Help" + category + "Button", sections), Ui + "NonVrButton");
                Set(section, "button", button);
                Set(section, "toggleTarget", Rect("Selected", button.gameObject, false));
                Set(section, "category", category);
                list.Add(section);
            }
            Set(help, "nonVrSectionButtons", list);
            P(help, "nonVrLeftButton").name = "HelpPreviousPageButton";
            P(help, "nonVrRightButton").name = "HelpNextPageButton";
            Localized(help, "mainTextLocalizer");
            Localized(help, "titleTextLocalizer");
            Text(help, "pageCounterText");
            Add(Text(help, "sectionHeadingText").gameObject, Loc);
            Ps(help, null, "pageImageSingle", "pageImageDouble1", "pageImageDouble2");
        }

        /// <summary>
        /// The rank progress bar (NonVrProgressBarController, LobbyMenuController.progressBarController): XP text, indicator,
        /// arrows and mask, reward cards (rank texts and images, the cosmetic card with its item tile),
        /// the progress arrows, rank texts, the unlock effect and the equip page.
        /// </summary>
        static Component ProgressBar(Component menu, GameObject page)
        {
            var bar = Add(Rect("ProgressBar", page), Ui + "NonVrProgressBarController");
            Set(menu, "progressBarController", bar);
            Text(bar, "movingXPText");
            Text(bar, "rankText");
            Ps(bar, null, "movingXPIndicator", "movingXPLeftArrow", "movingXPRightArrow", "xpMask", "leftProgressButton", "rightProgressButton", "unlockVFX");
            Localized(bar, "rankDescriptionLocalizedText");
            var cards = Rect("RewardCards", page);
            var list = new List<Object>();
            for (int i = 0; i < 5; i++)
            {
                var card = Add(Rect("RewardCard" + i, cards), Ui + "NonVrWinScreenCosmeticCard");
                var ranks = Go(P(card, "rankElements"));
                Text(card, "rankText", ranks);
                Localized(card, "xpLocalizedText", ranks);
                Ps(card, ranks, "lockedRank", "unlockedRank");
                P(card, "emptySlot");
                var face = P(card, "card") as Component;
                Ps(face, null, "categoryImageHolderSingle", "categoryImageSingle", "categoryImageDouble", "concealedOverlay", "unlockAnimator");
                var item = Tile(Rect("cosmeticItem", face.gameObject), "NonVrCosmeticItem");
                Set(face, "cosmeticItem", item);
                ((Component)Get(item, "toggleButton")).name = "RewardCard" + i + "Button";
                list.Add(card);
            }
            Set(bar, "winScreenCosmeticCards", list);
            var equip = Go(P(bar, "equipPage", null, null, false));
            Ps(bar, equip, "equipButton", "cancelEquipButton", "equipImage");
            ((Component)Get(bar, "equipButton")).name = "EquipRewardButton";
            ((Component)Get(bar, "cancelEquipButton")).name = "CancelEquipRewardButton";
            Localized(bar, "equipTitleLocalizer", equip);
            Localized(bar, "equipDescriptionLocalizer", equip);
            Selector(bar, "defaultSelector", Get(bar, "leftProgressButton"));
            return bar;
        }

        /// <summary>
        /// The inventory (NonVrCosmeticsViewController, LobbyMenuController.progressionView): the category and item pages with
        /// their scrollers and grids, the tile prefabs (category, item, empty slot), the item info panel, the back button,
        /// the category title, the control prompts and the default category selector.
        /// </summary>
        static Component Cosmetics(Component menu, GameObject page)
        {
            var view = Add(Rect("CosmeticsView", page), Cos + "NonVrCosmeticsViewController");
            Set(menu, "progressionView", view);
            Set(view, "nonVrCosmeticsArtConfig", Asset(Cos + "NonVrCosmeticsArtConfig"));
            Set(view, "cosmeticCategoryPrefab", TilePrefab("NonVrCosmeticCategory"));
            Set(view, "cosmeticItemPrefab", TilePrefab("NonVrCosmeticItem"));
            var empty = PrefabRoot("EmptyCosmeticSlot");
            Add<RectTransform>(empty);
            Set(view, "emptySlotPrefab", Prefab(empty));
            var categories = Go(P(view, "cosmeticCategoriesPage"));
            var items = Go(P(view, "cosmeticItemsPage", null, null, false));
            Scroller(view, "cosmeticCategoriesScroller", "cosmeticCategoriesGrid", categories);
            Scroller(view, "cosmeticItemsScroller", "cosmeticItemsGrid", items);
            P(view, "cosmeticItemsToggleGroup", null, items);
            var info = P(view, "cosmeticItemInfo", null, items) as Component;
            Ps(info, null, "infoElements", "noInfoElements", "image", "equipButton");
            Localized(info, "titleLocalizer");
            Localized(info, "descriptionLocalizer");
            P(view, "backToCategoriesButton", null, items).name = "BackToCategoriesButton";
            Localized(view, "cosmeticCategoryNameLocalizedText", items);
            Ps(view, null, "selectControlPrompt", "equipControlPrompt");
            P(view, "defaultCategorySelector");
            return view;
        }

        /// <summary>A cosmetics tile prefab (category or item, see Tile).</summary>
        static GameObject TilePrefab(string type)
        {
            var root = PrefabRoot(type);
            Add<RectTransform>(root);
            Tile(root, type);
            Animators(root);
            Prefab(root);
            return root;
        }

        /// <summary>
        /// A cosmetics tile on the object: its title text (localizers), its image (normalImages) and its selectable: a category
        /// has a button and highlighted images, an item a cosmetic toggle and its equipped and new decorations.
        /// </summary>
        static Component Tile(GameObject go, string type)
        {
            var tile = Add(go, Cos + type);
            var title = Rect("Title", go);
            Add<TMPro.TextMeshProUGUI>(title);
            Set(tile, "localizers", new[] { Add(title, Loc) });
            P(tile, "normalImages");
            if (type == "NonVrCosmeticCategory") Ps(tile, null, "highlightedImages", "button");
            else Ps(tile, null, "equippedDecoration", "newDecoration", "toggleButton");
            return tile;
        }

        /// <summary>A scroll rect with its viewport and, as its content, the grid layout.</summary>
        static void Scroller(Component view, string scrollerField, string gridField, GameObject parent)
        {
            var scroller = P(view, scrollerField, null, parent) as UnityEngine.UI.ScrollRect;
            var viewport = Rect("Viewport", scroller.gameObject);
            scroller.viewport = viewport.GetComponent<RectTransform>();
            var grid = P(view, gridField, null, viewport) as Component;
            scroller.content = grid.GetComponent<RectTransform>();
        }

        /// <summary>
        /// The settings view (NonVrSettingsViewController): a page controller per category with its button and toggle target
        /// (PageData), the page title, the help box with its texts and control prompt, and the default category selector.
        /// </summary>
        static Component SettingsView(GameObject page)
        {
            var view = Add(Rect("SettingsView", page), Ui + "Settings.NonVrSettingsViewController");
            var buttons = Rect("CategoryButtons", view.gameObject);
            var data = new List<object>();
            foreach (var (category, field) in new[] { ("game", "gameSettingsPageController"), ("audio", "audioSettingsPageController"), ("graphics", "graphicsSettingsPageController"),
                ("controls", "controlsSettingsPageController"), ("accessibility", "accessibilitySettingsPageController") })
            {
                var pageData = System.Activator.CreateInstance(Type(Ui + "Settings.NonVrSettingsViewController+PageData"));
                var controller = P(view, field) as Component;
                SettingsPage(controller);
                Set(controller, "categoryStringId", "Ui/mainMenu/settings/categories/" + category);
                Set(pageData, "category", category);
                Set(pageData, "page", controller);
                Set(pageData, "button", Add(Rect(char.ToUpper(category[0]) + category.Substring(1) + "SettingsButton", buttons), Ui + "NonVrButton"));
                Set(pageData, "toggleTarget", controller.gameObject);
                data.Add(pageData);
            }
            Set(view, "pages", data);
            Localized(view, "pageTitleLocalizedText");
            var help = Go(P(view, "helpBox"));
            Localized(view, "helpTitleLocalizedText", help);
            Localized(view, "helpDescriptionLocalizedText", help);
            Glyph(view, "helpDescriptionControlPrompt", help);
            Selector(view, "defaultCategorySelector", buttons.transform.GetChild(0).gameObject);
            return view;
        }

        /// <summary>
        /// A settings page controller: the scroll rect with the settings parent as its content, and each other serialized
        /// part (each setting component, under the settings parent) on a child named after the field; each setting gets
        /// its own parts the same way (label, value text, buttons, slider, dropdown, selected indicator).
        /// </summary>
        static void SettingsPage(Component page)
        {
            // The page's rows, its own and those it makes (SetupSettingObject), stand under its settings parent, the scroll
            // rect's content.
            var scroller = P(page, "scrollRect") as UnityEngine.UI.ScrollRect;
            var viewport = Rect("Viewport", scroller.gameObject);
            scroller.viewport = viewport.GetComponent<RectTransform>();
            scroller.content = Rect("settingsParent", viewport).GetComponent<RectTransform>();
            Set(page, "settingsParent", scroller.content);
            foreach (var part in FieldParts(page))
                if (part is Component setting && setting.GetType().Namespace == "Boardgame.NonVR.Ui.Settings")
                {
                    setting.transform.SetParent(scroller.content, false);
                    Set(setting, "rectTransform", setting.GetComponent<RectTransform>());
                    if (s_RowTypes.TryGetValue(setting.name, out var rowType)) Set(setting, "type", rowType);
                    FieldParts(setting);
                    foreach (var dropdown in setting.GetComponentsInChildren<TMPro.TMP_Dropdown>(true))
                        if (dropdown.template == null) DropdownTemplate(dropdown);
                    // The page's fixed rows name their setting in a localized label.
                    var label = Add(((Component)Get(setting, "labelText")).gameObject, Loc);
                    var category = page.GetType().Name.Replace("NonVr", "").Replace("SettingsPageController", "").ToLower();
                    Set(label, "stringID", $"Ui/mainMenu/settings/{category}/{setting.name.Replace("Setting", "").Replace("State", "").Replace("selectLanguage", "language")}");
                    // The page's fixed sliders (volumes, 0 to 100) hook their slider on their own (NonVrSettingSlider.Awake).
                    if (setting.GetType().Name == "NonVrSettingSlider")
                    {
                        Set(setting, "autoInitialize", true);
                        Set(setting, "minValue", 0);
                        Set(setting, "maxValue", 100);
                    }
                }
        }

        // The setting type of each of the pages' own rows (the user settings they show), by field.
        static readonly Dictionary<string, string> s_RowTypes = new Dictionary<string, string>
        {
            ["roomPrivacySetting"] = "VRUserSetting_RoomPrivacy", ["showRoomCodeSetting"] = "VRUserSetting_ShowRoomCode",
            ["showBasementSetting"] = "VRUserSetting_ShowBasement", ["selectLanguageSetting"] = "VRUserSetting_Language",
            ["musicVolumeSetting"] = "VRUserSetting_VolumeMusic", ["sfxVolumeSetting"] = "VRUserSetting_VolumeSfx",
            ["voiceChatVolumeSetting"] = "VRUserSetting_VolumeVoiceChat",
        };

        /// <summary>Part for each serialized component or GameObject field of the owner that holds nothing yet (text fields get TextMeshProUGUI).</summary>
        internal static List<Object> FieldParts(Component owner)
        {
            var parts = new List<Object>();
            for (var t = owner.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    if (f.IsStatic || (!f.IsPublic && f.GetCustomAttributes(typeof(SerializeField), false).Length == 0) || f.GetValue(owner) as Object != null) continue;
                    var ft = f.FieldType;
                    if (ft == typeof(TMPro.TMP_Text)) parts.Add(P(owner, f.Name, "TMPro.TextMeshProUGUI"));
                    else if (ft == typeof(GameObject) || (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract)) parts.Add(P(owner, f.Name));
                }
            return parts;
        }

        /// <summary>
        /// The desktop reconnect menu (NonVrReconnectMenu): the panel it hides and shows, the status text, the reconnect and
        /// leave game buttons and the default selector (the reconnect button).
        /// </summary>
        static GameObject ReconnectMenu()
        {
            var root = PrefabRoot("ReconnectMenu");
            Add<RectTransform>(root);
            var menu = Add(root, Ui + "NonVrReconnectMenu");
            var panel = Go(P(menu, "reonnectMenu"));
            Text(menu, "statusText", panel);
            P(menu, "nonVrReconnectButton", null, panel).name = "ReconnectButton";
            P(menu, "nonVrLeaveGameButton", null, panel).name = "LeaveGameButton";
            Selector(menu, "defaultSelector", Get(menu, "nonVrReconnectButton"));
            Animators(root);
            return Prefab(root);
        }
    }
}
