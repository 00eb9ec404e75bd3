// Engine run-time part (the build's scene list): registers the scenes by the paths the game looks for and creates each scene's start objects when it loads.
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Player.Build;

namespace Player
{
    /// <summary>
    /// The scenes hold the objects and serialized references that the game's code reads in Awake and Start, and
    /// nothing else; art is a blank placeholder. Scene 0 is the selector scene that a built player opens first.
    /// </summary>
    public static class Scenes
    {
        public const string Root = "Assets/RG/Scenes/";
        /// <summary>The PC VR build's start scene: the Steam build's (its name gives the platform, MotherbrainSceneUtil.TryFigureOutPlatform).</summary>
        public const string Startup = Root + "StartupSteamVR.unity";
        public const string StartupDesktop = Root + "StartupDesktop.unity";
        public const string LobbyDesktop = Root + "LobbyDesktop.unity";

        public static void RegisterAll()
        {
            SceneManager.RegisterBuildScene(Startup, scene => BootSelectorScene("SteamVREnvironmentSetup"));
            SceneManager.RegisterBuildScene(StartupDesktop, DesktopBootScene);
            SceneManager.RegisterBuildScene(LobbyDesktop, Lobby.LobbyScene);
            SceneManager.RegisterBuildScene(Root + "Intro.unity", VrScenes.IntroScene);
            SceneManager.RegisterBuildScene(Root + "LobbySteamVR.unity", VrScenes.LobbyScene);
            // Other scenes of the build list that the game names (no start objects are read from them on the way to the menu).
            SceneManager.RegisterBuildScene(Root + "Onboarding.unity", Onboarding.Scene);
            foreach (var level in Lobby.LevelSceneNames())
                SceneManager.RegisterBuildScene(Root + "Levels-Rift/" + level + ".unity", Level.LevelScene);
            Pvp.RegisterScenes();
            PvpModes.RegisterScenes();
            BrainTests.RegisterAll();
            Lounge.RegisterAll();
            // The Rift build's start scene (the code loads "Startup" by name: the brain tests' boot), with its entitlement check.
            SceneManager.RegisterBuildScene(Root + "Startup.unity", scene => BootSelectorScene("RiftEnvironmentSetup"));
        }

        /// <summary>
        /// A VR build's start scene: BootSelector picks the desktop boot scene on -nonvr, else it starts XR and enables the
        /// VR Boot with the build's platform setup (Boardgame.SETUP).
        /// </summary>
        static void BootSelectorScene(string setup)
        {
            Camera();
            var go = Obj("Boot");
            var boot = Add(go, "Boot");
            if (boot is Behaviour b) b.enabled = false;
            Pvp.Boot(boot);
            Set(boot, "platformEnvironmentSetup", Prefab(setup, "Boardgame." + setup));
            Set(boot, "notificationPromptPrefab", GameData.Find("NotificationPrompt"));
            var selector = Add(go, "BootSelector");
            Set(selector, "vrBootComponent", boot);
            Set(selector, "nonVrBootScene", "StartupDesktop");
        }

        /// <summary>The desktop boot scene: NonVrBoot with the platform setup, the global canvas, the boot video and the news.</summary>
        static void DesktopBootScene(Scene scene)
        {
            Camera();
            // The desktop UI (canvas, event system) lives on into the lobby and the levels.
            Add(EventSystem(), "Prototyping.Internals.DontDestroyOnLoad");

            var canvas = GlobalCanvas();
            Add(canvas == null ? null : canvas.gameObject, "Prototyping.Internals.DontDestroyOnLoad");

            var go = Obj("NonVrBoot");
            var boot = Add(go, "Boardgame.NonVR.NonVrBoot");
            Pvp.Boot(boot);
            var audio = Add(go, "Boardgame.Audio.StartupSceneAudioSetup");
            Set(audio, "soundConfig", GameData.Find("MotherbrainSoundConfig"));
            var video = Add<UnityEngine.Video.VideoPlayer>(Obj("BootVideo", go));
            video.playOnAwake = false;
            var news = Add(Obj("NewsFlash", go), "NewsFlash.NewsFlashInitializer");
            Set(news, "newsProviderSettings", GameData.Find("CloudStoreNewsProviderSettings"));
            Set(news, "fontCreationSettings", GameData.Find("NewsFlashFontAssetCreationSettings"));

            Set(boot, "platformEnvironmentSetup", Prefab("DesktopEnvironmentSetup", "Boardgame.Bootstrap.DesktopEnvironmentSetup"));
            Set(boot, "globalCanvas", canvas);
            Set(boot, "bootVideo", video);
            Set(boot, "newsInitializer", news);
        }

        public static Camera Camera()
        {
            var go = Obj("Main Camera");
            go.tag = "MainCamera";
            Add<AudioListener>(go);
            var camera = Add<Camera>(go);
            Add<UnityEngine.Rendering.PostProcessing.PostProcessLayer>(go);
            // The camera's fade view: the full-view fader and the vignette quads in front of the lens.
            var fade = Add(go, "Boardgame.Rendering.CameraFadeView");
            Parts(fade, "faderMeshRenderer", "vignetteMeshRenderer");
            foreach (var part in new[] { "faderMeshRenderer", "vignetteMeshRenderer" })
                if (Get(fade, part) is Renderer r) r.sharedMaterial = Blank(part);
            return camera;
        }

        public static GameObject EventSystem()
        {
            var go = Obj("EventSystem");
            Add<UnityEngine.EventSystems.EventSystem>(go);
            // The UI input module moves, submits and cancels the selection with the desktop controls' menu actions.
            var module = Add<UnityEngine.InputSystem.UI.InputSystemUIInputModule>(go);
            var actions = DesktopInput.Actions();
            module.move = UnityEngine.InputSystem.InputActionReference.Create(actions.FindAction("Menu/Navigate"));
            module.submit = UnityEngine.InputSystem.InputActionReference.Create(actions.FindAction("Menu/Submit"));
            module.cancel = UnityEngine.InputSystem.InputActionReference.Create(actions.FindAction("Menu/Cancel"));
            return go;
        }

        /// <summary>
        /// The desktop UI root (GlobalCanvasSystem): a screen-space canvas with one tagged parent per canvas id, the
        /// loading and consent views, the loading music and the desktop input object as prefabs.
        /// </summary>
        static Component GlobalCanvas()
        {
            var go = Obj("GlobalCanvas");
            Add<Canvas>(go);
            Add<RectTransform>(go);
            Add<CanvasScaler>(go);
            var raycaster = Add<GraphicRaycaster>(go);
            var system = Add(go, "Boardgame.NonVR.Ui.GlobalCanvasSystem");
            var idType = Type("Boardgame.NonVR.Ui.NonVrCanvasId");
            if (idType != null)
                foreach (var id in System.Enum.GetNames(idType).Where(n => n != "None"))
                    Set(Add(Obj(id, go, false), "Boardgame.NonVR.Ui.GlobalCanvasTag"), "id", id);
            Set(system, "graphicRaycaster", raycaster);
            Set(system, "loadingViewPrefab", LoadingView());
            Set(system, "gdprViewPrefab", ConsentView());
            Set(system, "loadingAudioPrefab", LoadingAudio());
            Set(system, "nonVrInputPrefab", DesktopInput.Prefab());
            return system;
        }

        static GameObject LoadingView()
        {
            var root = PrefabRoot("NonVrLoadingView");
            Add<RectTransform>(root);
            Add<CanvasGroup>(root);
            var view = Add(root, "Boardgame.NonVR.Ui.NonVrLoadingView");
            var hint = Add(Obj("HintText", root, false), "Fidelity.Localization.LocalizedText");
            var textGroup = Obj("LoadingText", root);
            var dots = Add<TMPro.TextMeshProUGUI>(Obj("LoadingDots", textGroup));
            var image = Add<Image>(Obj("LoadingImage", root, false));
            Set(view, "hintText", hint);
            Set(view, "loadingTextGroup", textGroup);
            Set(view, "loadingDots", dots);
            Set(view, "images", new[] { image });
            Set(view, "hints", new[] { "Ui/loadingLevel/hints/hint1" });
            return Prefab(root);
        }

        static GameObject ConsentView()
        {
            var root = PrefabRoot("NonVrGDPRView");
            Add<RectTransform>(root);
            var gdpr = Add(root, "Boardgame.NonVR.Ui.NonVrGDPRController");
            var popup = Obj("Popup", root);
            var accept = Add(Obj("AcceptButton", popup), "Boardgame.NonVR.Ui.NonVrButton");
            var prompt = Obj("ControlPrompt", popup);
            var overlay = Add<Image>(Obj("StretchOverlay", root, false));
            overlay.color = Color.black;
            var selection = Add(root, "Boardgame.NonVR.Ui.DefaultSelection");
            Set(selection, "defaultSelectedObject", accept == null ? null : accept.gameObject);
            Set(gdpr, "acceptButton", accept);
            Set(gdpr, "popupGroup", Add<CanvasGroup>(popup));
            Set(gdpr, "popupObject", popup);
            Set(gdpr, "controlPrompt", prompt);
            Set(gdpr, "stretchOverlayImage", overlay);
            Set(gdpr, "defaultSelection", selection);
            return Prefab(root);
        }

        static GameObject LoadingAudio()
        {
            var root = PrefabRoot("LoadingAudio");
            Add<AudioSource>(Obj("LoadingMusic", root));
            return Prefab(root);
        }
    }
}
