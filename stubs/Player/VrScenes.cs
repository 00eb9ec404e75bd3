// Engine run-time part (the VR scenes): the Intro scene (IntroController, its timelines and the intro avatar) and the VR lobby scene.
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;
using static Player.Build;

namespace Player
{
    public static class VrScenes
    {
        /// <summary>
        /// Intro: IntroController with its children found by path ("Intro" and "Intro/SkipIntroTimeline" with their
        /// directors and signal receivers, the logo, "PlayerIntro" with the VR hands), the consent popup prefab and the
        /// news initializer beside it. The timelines are blank art with the two signals the code listens for (made-up
        /// times: the intro lasts 20 s, the skip timeline 2 s; each disables the chapel a moment before it ends).
        /// </summary>
        public static void IntroScene(Scene scene)
        {
            var camera = Scenes.Camera();
            var go = Obj("IntroController", null, false);
            var ends = Signal("IntroEnds");
            var disableAll = Signal("IntroDisableAll");

            var intro = Obj("Intro", go);
            Director(intro, 20, ends, disableAll);
            Director(Obj("SkipIntroTimeline", intro), 2, ends, disableAll);
            // The logo text is shown by the timeline art only; hidden, so the intro may be skipped.
            Obj("Logo", Obj("DemeoLogoSeperated", intro), false);
            Obj("LogoRoot", Obj("ChapelObjects", intro));

            var avatar = Obj("PlayerIntro", go);
            Add(avatar, "Boardgame.Intro.IntroAvatar");
            var hands = Obj("Hands", avatar);
            Avatars.Hand(hands, "Left", true);
            Avatars.Hand(hands, "Right", true);

            var news = Add(go, "NewsFlash.NewsFlashInitializer");
            Set(news, "newsProviderSettings", GameData.Find("CloudStoreNewsProviderSettings"));
            Set(news, "fontCreationSettings", GameData.Find("NewsFlashFontAssetCreationSettings"));

            var controller = Add(go, "Boardgame.Intro.IntroController");
            Set(controller, "laserPointerConfig", GameData.Find("LaserPointerConfig"));
            Set(controller, "introEnds", ends);
            Set(controller, "introDisableAll", disableAll);
            Set(controller, "chapelSurroundings", Obj("ChapelSurroundings"));
            Set(controller, "loadingText", Add<TMPro.TextMeshPro>(Obj("LoadingText", go)));
            Set(controller, "gdprPopupPrefab", Popup("IntroGdprPopup", "Boardgame.Intro.IntroGdprPopup", "AcceptButton", null));
            Set(controller, "internetConnectivityCheckPrefab", Popup("IntroInternetConnectivityPopup", "IntroInternetConnectivityPopup", "OkButton", "okButton"));
            Set(controller, "cameraFadeView", camera.GetComponent(Type("Boardgame.Rendering.CameraFadeView")));
            go.SetActive(true);
        }

        static SignalAsset Signal(string name)
        {
            var signal = ScriptableObject.CreateInstance<SignalAsset>();
            signal.name = name;
            return signal;
        }

        static void Director(GameObject go, double length, SignalAsset ends, SignalAsset disableAll)
        {
            var director = Add<PlayableDirector>(go);
            director.playOnAwake = false;
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            timeline.name = go.name;
            timeline.length = length;
            timeline.markers.Add(new SignalEmitter { time = length - 0.5, asset = disableAll });
            timeline.markers.Add(new SignalEmitter { time = length, asset = ends });
            director.playableAsset = timeline;
            var receiver = Add<SignalReceiver>(go);
            receiver.AddReaction(ends, new UnityEvent());
            receiver.AddReaction(disableAll, new UnityEvent());
        }

        /// <summary>An intro popup (the consent, the no-internet notice): its button is a ClickableButton on a collider the laser can hit.</summary>
        static GameObject Popup(string name, string type, string buttonName, string buttonField)
        {
            var root = PrefabRoot(name);
            var popup = Add(root, type);
            var button = Obj(buttonName, root);
            Add<BoxCollider>(button).size = new Vector3(0.3f, 0.1f, 0.02f);
            Add<TMPro.TextMeshPro>(Obj("Text", button));
            var clickable = Add(button, "ClickableButton");
            if (buttonField != null) Set(popup, buttonField, clickable);
            return Prefab(root);
        }

        /// <summary>
        /// The VR lobby ("LobbySteamVR", the Steam build's): the lobby scene's objects as on desktop, with GameStartup's prefab registry holding the
        /// VR lobby menu and the interaction UIs that only VR instantiates.
        /// </summary>
        public static void LobbyScene(Scene scene)
        {
            Lobby.LobbyScene(scene);
            var startup = Object.FindObjectOfType(Type("Boardgame.GameStartup"));
            Set(startup, "prefabRegistryPrefab", GameData.Find("VrPrefabRegistry"));
            Set(startup, "arAbstractionManagerData", GameData.Find("ARAbstractionManagerData"));
            // The table lid's bounds (BoundsCollision): a trigger volume the VR head leaves when the table tilts.
            var lid = Object.FindObjectsOfType<Transform>().First(t => t.name == "BoardGameTableLid").gameObject;
            var bounds = Add<BoxCollider>(lid);
            bounds.isTrigger = true;
            lid.layer = LayerMask.NameToLayer("Ignore Raycast");
            Set(lid.GetComponent(Type("BoundsCollision")), "boundsCollider", bounds);
            DebugTools.VrLobby();
            GameMaster();
        }

        /// <summary>
        /// The tutorial's host (GameMasterAnimator): its skin, light switch, animator and vanish effect, and the pull clip's
        /// animation events (GameMasterPull), which the engine would send as the clip plays.
        /// </summary>
        static void GameMaster()
        {
            var go = Obj("GameMaster", null, false);
            var master = Add(go, "Onboarding.GameMasterAnimator");
            Part(master, "gameMasterSkin");
            Part(master, "lightSwitch");
            Part(master, "disappearVfx");
            Add<GameMasterPull>(go).animator = (Animator)Part(master, "animator");
            go.SetActive(true);
        }

        /// <summary>
        /// The pull clip's animation events at made-up times after the animator's PullTrigger is set: the light switch at
        /// 1 s, the vanish effect at 2 s, the end at 3 s (sent to the game master as Unity sends animation events).
        /// </summary>
        sealed class GameMasterPull : MonoBehaviour
        {
            public Animator animator;
            float pulledAt = -1f;
            int sent;
            static readonly (float time, string function)[] Events = { (1f, "SwitchLightEvent"), (2f, "PlayVfxEvent"), (3f, "FinishedEvent") };

            void Update()
            {
                var triggers = (System.Collections.Generic.HashSet<int>)Get(animator, "triggers");
                if (triggers.Remove(Animator.StringToHash("PullTrigger"))) { pulledAt = Time.time; sent = 0; }
                while (pulledAt >= 0f && sent < Events.Length && Time.time - pulledAt >= Events[sent].time)
                    SendMessage(Events[sent++].function);
            }
        }

        public static void RegisterPrefabs()
        {
            GameData.Built["VrPrefabRegistry"] = VrPrefabRegistry;
            GameData.Built["QuickActionMenu"] = QuickActionMenu;
            GameData.Built["WinScreen"] = WinScreen;
            GameData.Built["HighlightArrow"] = () => Prefab("HighlightArrow");
            GameData.Built["TutorialTextBox"] = TutorialTextBox;
            GameData.Built["ARContentCamera"] = ARContentCamera;
            GameData.Built["ARBackendStandalone"] = ARBackendStandalone;
            GameData.Built["EnemyProps"] = () => Prefab("EnemyProps", "EnemyProps");
            GameData.Built["VrHapticRegistry"] = () => PrefabOf("VrHapticRegistry", "Boardgame.Haptic.HapticRegistry");
        }

        /// <summary>The VR debug menu of console commands (InputConsoleMenu): a ClickableButton with its label for each command.</summary>
        public static GameObject InputConsoleMenu()
        {
            var root = PrefabRoot("InputConsoleMenu");
            var menu = Add(root, "InputConsoleMenu");
            Set(menu, "inputConsoleButton", ClickableButton("InputConsoleButton", new Vector3(2f, 1f, 0.1f)));
            return Prefab(root);
        }

        /// <summary>A VR button prefab the laser can press: a box collider of the given size, a label and a ClickableButton.</summary>
        public static GameObject ClickableButton(string name, Vector3 size)
        {
            var button = PrefabRoot(name);
            Add<BoxCollider>(button).size = size;
            Add<TMPro.TextMeshPro>(Obj("Label", button));
            Add(button, "ClickableButton");
            return Prefab(button);
        }

        /// <summary>The radial VR debug menu (QuickActionMenu): its item (label, background, text background) and help text prefabs.</summary>
        static GameObject QuickActionMenu()
        {
            var root = PrefabRoot("QuickActionMenu");
            var menu = Add(root, "QuickActionMenu");
            var item = PrefabRoot("QuickActionMenuItem");
            Add<TMPro.TextMeshPro>(Obj("Label", item));
            Obj("Background", item);
            Add<MeshRenderer>(Obj("TextBg", item)).sharedMaterial = Blank("TextBg");
            Set(menu, "quickActionMenuItem", Prefab(item));
            var help = PrefabRoot("QuickActionMenuHelpText");
            Add<TMPro.TextMeshPro>(help);
            Set(menu, "quickActionMenuHelpText", Prefab(help));
            return Prefab(root);
        }

        static Object VrPrefabRegistry()
        {
            var registry = Lobby.PrefabRegistry();
            Set(registry, "lobbyMenuPrefab", VrLobbyMenu.Prefab());
            Set(registry, "reconnectMenuPrefab", ReconnectMenu());
            Set(registry, "cardHandViewPrefab", CardHandView());
            Set(registry, "cancelControllerGUI", View("CancelController", "CancelMoveView"));
            Set(registry, "CardShopGUI", CardShop());
            Set(registry, "characterSelection", CharacterSelection());
            const string Button = "ClickableButton", Text = "Fidelity.Localization.LocalizedText";
            var merchant = new System.Collections.Generic.List<(string, string)> { ("ShopBG/ExitButton", Button), ("ShopBG/TradeBox", null), ("ShopBG/CardSlotRequestedAnchor", null) };
            for (int i = 0; i < 10; i++)
            {
                merchant.Add(("ShopBG/CardSlotOfferedAnchor" + i + "/PlayerTag/PlayerPortraitFrame/PlayerPortrait", "UnityEngine.SpriteRenderer"));
                merchant.Add(("ShopBG/CardSlotOfferedAnchor" + i + "/PlayerTag/PlayerPortraitFrame/Color", "UnityEngine.SpriteRenderer"));
            }
            Set(registry, "merchantTradeUIPrefab", InteractionUI("MerchantTradeUI", "Boardgame.MerchantTradeUI", merchant.ToArray()));
            Set(registry, "sellswordInteractionUIPrefab", InteractionUI("SellswordInteractionUI", "SellswordInteractionUI",
                ("ShopBG/ExitButton", Button), ("ShopBG/HireButton", Button), ("Description", Text), ("ShopBG/HireButton/ButtonText", Text), ("NoGold", null)));
            Set(registry, "beggarInteractionUIPrefab", InteractionUI("BeggarInteractionUI", "BeggarInteractionUI",
                ("ShopBG/ExitButton", Button), ("ShopBG/ConfirmButton", Button), ("ShopBG/CardSlotTradeAnchor", null), ("ShopBG/TradeBox", null),
                ("DialogueSide", Text), ("DialogueCentered", Text), ("ShopBG/CardReceivedLabel", null), ("ShopBG/RewardCardAnchor", null)));
            Set(registry, "villagerInteractionUIPrefab", InteractionUI("VillagerInteractionUI", "VillagerInteractionUI",
                ("ShopBG/ExitButton", Button), ("ShopBG/HireButton", Button), ("NpcName", Text), ("Description", Text)));
            // The countdown in front of the camera while A is held to end the turn (EndTurnCameraOverlay: its text field by path).
            Set(registry, "EndTurnCameraOverlayPrefab", InteractionUI("EndTurnCameraOverlay", "EndTurnCameraOverlay", ("Canvas/Panel/TextField", Text)));
            Set(registry, "loreDispenserInteractionUIPrefab", InteractionUI("LoreDispenserInteractionUI", "LoreDispenserInteractionUI",
                ("ShopBG/ExitButton", Button), ("NpcName", Text), ("NpcSubtitle", Text), ("Dialogue", Text)));
            return registry;
        }

        /// <summary>A VR interaction panel: its component on the root and the children its Init finds by path, each with the named component.</summary>
        static GameObject InteractionUI(string name, string type, params (string path, string component)[] children)
        {
            var root = PrefabRoot(name);
            Add(root, type);
            Paths(root, children);
            return Prefab(root);
        }

        /// <summary>Children found by path ("A/B/C"), each with the named component (a button with its collider, texts with their text mesh).</summary>
        static void Paths(GameObject root, params (string path, string component)[] children)
        {
            foreach (var (path, component) in children)
            {
                var at = root;
                foreach (var part in path.Split('/')) at = at.transform.Find(part)?.gameObject ?? Obj(part, at);
                if (component == null) continue;
                Add(at, component);
                if (component == "ClickableButton") Add<BoxCollider>(at);
                if (component.EndsWith("LocalizedText") || component == "ClickableButton") Add<TMPro.TextMeshPro>(at.transform.Find("Text")?.gameObject ?? Obj("Text", at));
            }
        }

        /// <summary>The VR tutorial's text box (TutorialTextBox is added to it): the parts its Awake finds by path.</summary>
        static GameObject TutorialTextBox()
        {
            var root = PrefabRoot("TutorialTextBox");
            Paths(root, ("SmallBackground", null), ("Background", null), ("TextBox/Canvas/Text", "TMPro.TextMeshProUGUI"), ("TextBox/Canvas/SmallText", "TMPro.TextMeshProUGUI"),
                ("TextBox/Canvas/ButtonText", "TMPro.TextMeshProUGUI"), ("TextBox/Canvas/Image", "UnityEngine.UI.Image"), ("TileHighlight", null),
                ("Button", "ClickableButton"), ("SkipOnboardingInfo", "Boardgame.Onboarding.SkipOnboardingInfo"), ("TargetPointer", "CardTargetPointer"));
            foreach (var text in new[] { "Text", "SmallText" }) Add(root.transform.Find("TextBox/Canvas/" + text).gameObject, "Fidelity.Localization.LocalizedText");
            // The hold-to-leave hint (SkipOnboardingInfo): its fading canvas group and its text.
            var info = root.transform.Find("SkipOnboardingInfo").GetComponent(Type("Boardgame.Onboarding.SkipOnboardingInfo"));
            Add<TMPro.TextMeshPro>(Go(Part(info, "holdButtonToLeaveLocalizedText", null, Go(Part(info, "canvasGroup")))));
            return Prefab(root);
        }

        /// <summary>The AR content camera (ARContentCamera): the scaled camera that renders the board in the room.</summary>
        static GameObject ARContentCamera()
        {
            var root = PrefabRoot("ARContentCamera");
            var camera = Add<Camera>(Obj("ScaledContentCamera", root));
            camera.enabled = false;
            Add<AudioListener>(camera.gameObject);
            Set(Add(root, "ARContentCamera"), "scaledContentCamera", camera);
            return Prefab(root);
        }

        /// <summary>
        /// The AR backend without a device (ARBackendStandalone): the physical camera, the content camera prefab, and the
        /// standalone space aligner with one mapped surface (the floor: a mesh collider and renderer).
        /// </summary>
        static GameObject ARBackendStandalone()
        {
            var root = PrefabRoot("ARBackendStandalone");
            var floor = Obj("Floor", root);
            Add<MeshCollider>(floor);
            Add<MeshRenderer>(floor).sharedMaterial = Blank("Floor");
            Set(Add(root, "StandalonePhysicalSpaceAligner"), "surfaces", new[] { floor });
            var camera = Add<Camera>(Obj("PhysicalCamera", root));
            camera.enabled = false;
            Add<AudioListener>(camera.gameObject);
            var backend = Add(root, "ARBackendStandalone");
            Set(backend, "physicalCamera", camera);
            Set(backend, "contentCameraPrefab", GameData.Find("ARContentCamera"));
            return Prefab(root);
        }

        /// <summary>The VR win screen (WinScreenView): its texts, buttons (named after their fields), pages, progress bar and podiums as blank parts.</summary>
        static GameObject WinScreen()
        {
            var root = PrefabRoot("WinScreen");
            VrLobbyMenu.FillParts(Add(root, "WinScreenView"), root, 4);
            // The rank cards of the progress bar (WinScreenCosmeticCard): the cosmetics card beside each, its card mesh and collider.
            foreach (var card in root.GetComponentsInChildren(Type("WinScreenCosmeticCard"), true))
            {
                VrLobbyMenu.FillParts(Add(card.gameObject, "CosmeticsCard"), null, 1);
                Add<MeshRenderer>((GameObject)Get(card, "card"));
                Add<BoxCollider>((GameObject)Get(card, "card"));
            }
            return Prefab(root);
        }

        /// <summary>A VR view prefab: the view's component on the root and its serialized parts as blank children (buttons named after their fields).</summary>
        static GameObject View(string name, string type, int count = 1)
        {
            var root = PrefabRoot(name);
            VrLobbyMenu.FillParts(Add(root, type), root, count);
            return Prefab(root);
        }

        /// <summary>
        /// The VR hero picker on the table (CharacterSelectView): per hero class "Pivot/CLASS" (the figure, a button),
        /// "Pivot/Canvas/InfoCLASS/ButtonSelect|ButtonClose" and "Pivot/Canvas/DisabledCLASS"; the hero holders it swaps
        /// skins on, the selection order banners and its config with class defaults.
        /// </summary>
        static GameObject CharacterSelection()
        {
            var root = PrefabRoot("CharacterSelection");
            var view = Add(root, "CharacterSelectView");
            foreach (var name in new[] { "Guardian", "Sorcerer", "Assassin", "Hunter", "Bard", "Warlock", "Barbarian" })
                Paths(root, ("Pivot/" + name, "ClickableButton"), ("Pivot/Canvas/Info" + name + "/ButtonSelect", "ClickableButton"),
                    ("Pivot/Canvas/Info" + name + "/ButtonClose", "ClickableButton"), ("Pivot/Canvas/Disabled" + name, null));
            // Spread out, so the laser can tell the buttons apart: each hero's figure below its info buttons (close above
            // select), every button a flat box the size of the lobby menu's, so none reaches a neighbour or the aiming hand.
            int i = 0;
            foreach (Transform info in root.transform.Find("Pivot/Canvas")) info.localPosition = new Vector3(-0.9f + 0.3f * (i / 2), i++ % 2 * 0.3f, 0f);
            foreach (var box in root.transform.Find("Pivot").GetComponentsInChildren<BoxCollider>(true)) box.size = new Vector3(0.2f, 0.08f, 0.02f);
            foreach (Transform info in root.transform.Find("Pivot/Canvas"))
            {
                if (!info.name.StartsWith("Info")) continue;
                info.Find("ButtonClose").localPosition = new Vector3(0f, 0.1f, 0f);
                root.transform.Find("Pivot/" + info.name.Substring(4)).localPosition = info.localPosition + new Vector3(0f, -0.15f, 0f);
            }
            var banners = Obj("SelectHeroText", root, false);
            for (int n = 0; n < 5; n++) Obj("Order" + n, banners, false);
            Set(view, "selectHeroTextContainer", banners);
            Set(view, "ghostMaterial", Blank("Ghost"));
            Set(view, "characterSelectViewConfig", Asset("CharacterSelectViewConfig"));
            VrLobbyMenu.FillParts(view, root, 1);
            return Prefab(root);
        }

        /// <summary>The VR card shop (CardShopView): its cost sign, buy button, can't-afford and particle prefabs, and its blank parts.</summary>
        static GameObject CardShop()
        {
            var root = PrefabRoot("CardShop");
            var view = Add(root, "CardShopView");
            Set(view, "costSignPrefab", View("CostSign", "CardShopCostSign"));
            // The buy button is pressed on its own object (the card slot listens to the touch of its Grabbable).
            var buy = PrefabRoot("CardBuyButton");
            Add<BoxCollider>(buy);
            Set(Add(buy, "CardShopBuyButton"), "clickableButton", Add(buy, "ClickableButton"));
            VrLobbyMenu.FillParts(buy.GetComponent(Type("CardShopBuyButton")), buy, 1);
            Set(view, "cardBuyButton", Prefab(buy));
            Set(view, "cantAffordPrefab", Prefab("CantAfford"));
            Set(view, "cardBuyParticles", Prefab("CardBuyParticles", "UnityEngine.ParticleSystem"));
            VrLobbyMenu.FillParts(view, root, 4);
            return Prefab(root);
        }

        /// <summary>The VR card hand (CardHandView): its anchors, the hero buttons, the trash box collider and its blank parts.</summary>
        static GameObject CardHandView()
        {
            var root = PrefabRoot("CardHandView");
            var view = Add(root, "CardHandView");
            foreach (var anchor in new[] { "cardTrashTransform", "heroSelectTransform", "heroTurnMarkerTransform", "menuButtonTransform", "actionPointsTransform" })
                Set(view, anchor, Obj(anchor, root).transform);
            Add<BoxCollider>(((Transform)Get(view, "cardTrashTransform")).gameObject);
            var heroes = ((Transform)Get(view, "heroSelectTransform")).gameObject;
            for (int i = 0; i < 4; i++) VrLobbyMenu.FillParts(Add(Obj("HeroButton" + i, heroes), "CardHandHeroButton"), null, 1);
            VrLobbyMenu.FillParts(view, root, 3);
            Add<BoxCollider>(((Component)Get(view, "showHandMenuButton")).gameObject);
            Paths(((Component)Get(view, "cardManaUI")).gameObject, ("FillScaler", null), ("PreviewFillScaler", null), ("CardElements/ManaFrame/ManaText", "TMPro.TextMeshPro"),
                ("CardElements/PlusIcon", null), ("CardElements/ManaPreviewText", "TMPro.TextMeshPro"), ("CardElements/DiscardCardText", null));
            return Prefab(root);
        }

        /// <summary>The VR reconnect menu (ReconnectMenu): the panel with its status text and the reconnect and leave buttons.</summary>
        static GameObject ReconnectMenu()
        {
            var root = PrefabRoot("ReconnectMenu");
            var menu = Add(root, "ReconnectMenu");
            var panel = Go(Part(menu, "reonnectMenu"));
            Part(menu, "statusText", "TMPro.TextMeshPro", panel);
            foreach (var button in new[] { "reconnectButton", "leaveGameButton" })
            {
                var b = (Component)Part(menu, button, null, panel);
                Add<BoxCollider>(b.gameObject);
                Add<TMPro.TextMeshPro>(Obj("Text", b.gameObject));
            }
            return Prefab(root);
        }
    }
}
