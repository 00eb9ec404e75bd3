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
            Set(controller, "gdprPopupPrefab", ConsentPopup());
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

        /// <summary>The VR consent popup (IntroGdprPopup): its accept button, a ClickableButton on a collider the laser can hit.</summary>
        static GameObject ConsentPopup()
        {
            var root = PrefabRoot("IntroGdprPopup");
            Add(root, "Boardgame.Intro.IntroGdprPopup");
            var accept = Obj("AcceptButton", root);
            Add<BoxCollider>(accept).size = new Vector3(0.3f, 0.1f, 0.02f);
            Add<TMPro.TextMeshPro>(Obj("Text", accept));
            Add(accept, "ClickableButton");
            return Prefab(root);
        }

        /// <summary>
        /// The VR lobby ("Lobby"): the lobby scene's objects as on desktop, with GameStartup's prefab registry holding the
        /// VR lobby menu and the interaction UIs that only VR instantiates.
        /// </summary>
        public static void LobbyScene(Scene scene)
        {
            Lobby.LobbyScene(scene);
            var startup = Object.FindObjectOfType(Type("Boardgame.GameStartup"));
            Set(startup, "prefabRegistryPrefab", GameData.Find("VrPrefabRegistry"));
        }

        public static void RegisterPrefabs()
        {
            GameData.Built["VrPrefabRegistry"] = VrPrefabRegistry;
        }

        static Object VrPrefabRegistry()
        {
            var registry = Lobby.PrefabRegistry();
            Set(registry, "lobbyMenuPrefab", VrLobbyMenu.Prefab());
            foreach (var ui in new[] { "merchantTradeUIPrefab", "sellswordInteractionUIPrefab", "beggarInteractionUIPrefab", "villagerInteractionUIPrefab", "loreDispenserInteractionUIPrefab" })
                Set(registry, ui, Prefab(ui.Replace("Prefab", "")));
            return registry;
        }
    }
}
