// Engine run-time part (the lounge's scenes): the lounge's lobby scene (MotherbrainBowserAPIIntegration), the scene
// `Bowser` (Entrypoint) and the scene `BowserHobbyShop` (GameStateHobbyShopData), with each part's references as blank art.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Player.Build;
using Object = UnityEngine.Object;

namespace Player
{
    public static class Lounge
    {
        /// <summary>The lounge's lobby scene (its name in the build list is made up; it is the lounge's `returnScene`).</summary>
        public const string LobbyScene = Scenes.Root + "BowserLobby.unity";
        static Object s_Integration;

        public static void RegisterAll()
        {
            SceneManager.RegisterBuildScene(LobbyScene, Lobby);
            SceneManager.RegisterBuildScene(Scenes.Root + "Bowser.unity", Bowser);
            SceneManager.RegisterBuildScene(Scenes.Root + "BowserHobbyShop.unity", HobbyShop);
        }

        /// <summary>The one BowserIntegration asset the lobby and the lounge share.</summary>
        static Object Integration() => s_Integration ??= Make(FieldType("Bowser.GameIntegration.Entrypoint", "bowserIntegration"), "BowserIntegration", null, 0);

        static Type FieldType(string typeName, string field) => Type(typeName).GetField(field).FieldType;

        /// <summary>The lobby: the menu component with its buttons (named for `!click`), the ten digit buttons and the scene settings.</summary>
        static void Lobby(Scene scene)
        {
            Scenes.Camera();
            var go = Obj("BowserAPIIntegration", null, false);
            var menu = Add(go, "Bowser.GameIntegration.MotherbrainBowserAPIIntegration");
            var settings = Make(FieldType("Bowser.GameIntegration.MotherbrainBowserAPIIntegration", "sceneSettings"), "SceneSettings", null, 0);
            Set(Get(settings, "integration"), "Name", "BowserLobby");
            Set(menu, "sceneSettings", settings);
            Set(menu, "bowserIntegration", Integration());
            var buttons = new List<UnityEngine.UI.Button>();
            for (int i = 0; i < 10; i++) buttons.Add(Button(go, "AddNumberButton" + i));
            Set(menu, "addNumberToRoomCodeButtons", buttons.ToArray());
            var rooms = new List<UnityEngine.UI.Button>();
            for (int i = 0; i < 4; i++) rooms.Add(Button(go, "JoinPublicRoomButton" + i));
            Set(menu, "joinPublicRoomButtons", rooms.ToArray());
            Set(menu, "createPublicRoomButton", Button(go, "CreatePublicRoomButton"));
            Set(menu, "createPrivateRoomButton", Button(go, "CreatePrivateRoomButton"));
            Set(menu, "joinPrivateRoomButton", Button(go, "JoinPrivateRoomButton"));
            Set(menu, "clearRoomCodeButton", Button(go, "ClearRoomCodeButton"));
            Deep(menu, go, 0);
            go.SetActive(true);
            // The host game's settings the lounge reads (BowserIntegration.GetSettings) live on beside the lounge.
            if (Object.FindObjectOfType(Type("MotherbrainToBowserMenuController")) == null)
            {
                var host = Obj("MotherbrainToBowserMenu");
                Set(Add(host, "MotherbrainToBowserMenuController"), "bowserIntegration", Integration());
                Object.DontDestroyOnLoad(host);
            }
        }

        static UnityEngine.UI.Button Button(GameObject parent, string name)
        {
            var go = Rect(name, parent);
            var button = Add<UnityEngine.UI.Button>(go);
            Add<TMPro.TextMeshProUGUI>(Rect("Text", go));
            return button;
        }

        /// <summary>Scene `Bowser`: the Entrypoint and its data, under a camera rig.</summary>
        static void Bowser(Scene scene)
        {
            var rig = Obj("XRRig");
            var camera = Scenes.Camera();
            camera.transform.SetParent(rig.transform, false);
            var go = Obj("Entrypoint", null, false);
            var entry = Add(go, "Bowser.GameIntegration.Entrypoint");
            Set(entry, "bowserIntegration", Integration());
            Deep(entry, go, 0);
            // The teleport beam lands on the floors' layer (made up).
            ((global::Bowser.Core.LayerSettings)Get(entry, "layerSettings")).teleportBeamLayerMask = 1 << LoungePainting.FloorLayer;
            go.SetActive(true);
        }

        /// <summary>Scene `BowserHobbyShop`: the root object holding GameStateHobbyShopData with every part's references.</summary>
        static void HobbyShop(Scene scene)
        {
            s_HandPoses.Clear();
            s_HandPoseLists.Clear();
            var go = Obj("HobbyShop", null, false);
            var data = Add(go, "Bowser.GameIntegration.GameStateHobbyShopData");
            // The visitor's avatar: a networked prefab of the shop's Photon prefab pool.
            var avatar = PrefabRoot("BowserAvatar");
            var view = Add<Photon.Pun.PhotonView>(avatar);
            var entry = Add<global::Bowser.BowserPhotonPrefabPoolEntry>(avatar);
            Add<Photon.Voice.Unity.Recorder>(avatar);
            var player = Add<global::Bowser.Core.PlayerData>(avatar);
            var visuals = (global::Bowser.Core.BowserAvatarVisualsData)Add(avatar, "Bowser.GameIntegration.BowserMotherbrainAvatarVisualsData");
            visuals.photonView = view;
            Deep(visuals, avatar, 1);
            // The avatar's customization options (made up: four shirt colours, two materials, two bodies; blank art).
            var options = (global::Bowser.GameIntegration.ChestCustomizationOptions)Get(visuals, "customizationOptions");
            options.colors = new[] { Color.red, Color.green, Color.blue, Color.yellow };
            options.materials = new[] { Blank("ShirtMaterial0"), Blank("ShirtMaterial1") };
            options.bodies = new[] { new Mesh { name = "Body0" }, new Mesh { name = "Body1" } };
            player.visualsData = visuals;
            Deep(player, avatar, 1);
            // Each hand's collider (named as the group launch table finds hands).
            Add<BoxCollider>(Obj("LeftHand", player.leftHandReferences.gameObject)).size = Vector3.one * 0.1f;
            Add<BoxCollider>(Obj("RightHand", player.rightHandReferences.gameObject)).size = Vector3.one * 0.1f;
            var avatars = Add<global::Bowser.Core.AvatarHandlerData>(Obj("AvatarHandlerData", go));
            avatars.avatarPrefab = player;
            Set(data, "avatarHandlerData", avatars);
            var pool = Add<global::Bowser.BowserPhotonPrefabPoolData>(Obj("PrefabPoolData", go));
            pool.pools = new[] { new global::Bowser.BowserPhotonPrefabPoolData.PoolDefinition { prefab = entry, size = 2 } };
            Set(data, "prefabPoolData", pool);
            // The shop instantiates the game's cosmetics registry (the lobby's, blank art).
            var cosmetics = Go(GameData.Find("CosmeticsRegistry"));
            Set(data, "pcCosmeticsRegistry", cosmetics);
            Set(data, "androidCosmeticsRegistry", cosmetics);
            // The arcade's game: its network controller is the Photon one, on the arcade's networked object.
            var arcade = Obj("HauntletGame", go, false);
            var arcadeView = Add<Photon.Pun.PhotonView>(arcade);
            var network = Add<global::Bowser.NeoRetroBox.PhotonPUN2NetworkCommunicationController>(arcade);
            network.photonView = arcadeView;
            var game = Add<global::Bowser.NeoRetroBox.Hauntlet.HauntletGameData>(arcade);
            game.networkCommunicationController = network;
            game.gameCode = (global::Bowser.NeoRetroBox.GameCode)Add(arcade, "Bowser.NeoRetroBox.Hauntlet.HauntletGameCode");
            Deep(game, arcade, 1);
            arcade.SetActive(true);
            Set(data, "hauntletGameData", game);
            // The group launch modules: one per module type.
            var moduleType = Type("Bowser.GameIntegration.GroupLaunchModuleData+ModuleType");
            var modules = Array.CreateInstance(Type("Bowser.GameIntegration.GroupLaunchModuleData"), Enum.GetValues(moduleType).Length);
            foreach (var type in Enum.GetValues(moduleType))
            {
                var module = Add(Obj("Module" + type, go, false), "Bowser.GameIntegration.GroupLaunchModuleData");
                Set(module, "moduleType", type);
                // The module is grabbed as a whole: its grabbable and collider are on its own object.
                var grabbable = Add<global::Bowser.Core.GrabbableData>(module.gameObject);
                Deep(grabbable, module.gameObject, 2);
                Set(module, "grabbable", grabbable);
                Selectable(module.gameObject, 0.08f);
                Deep(module, module.gameObject, 1);
                module.gameObject.SetActive(true);
                modules.SetValue(module, (int)type);
            }
            Set(data, "groupLaunchModules", modules);
            // The player menu's pages: the player list, the tutorial and the settings, each with its side button.
            var menu = PrefabRoot("PlayerMenu");
            var menuData = Add(menu, "Bowser.GameIntegration.MotherbrainPlayerMenuData");
            var pages = new List<GameObject>();
            foreach (var page in new[] { "PlayerListMenuPageData", "TutorialMenuPageData", "SettingsMenuPageData" })
            {
                var pageObject = Obj(page, menu, false);
                var pageData = Add(pageObject, "Bowser.GameIntegration." + page);
                // The player list: an entry per player the room holds.
                if (page == "PlayerListMenuPageData") Many(pageData, "playerEntries", global::Bowser.BowserRouting.MaxPlayersPerRoom, pageData);
                // The tutorial: its pages (made up: the text keys; blank images).
                if (page == "TutorialMenuPageData") Set(pageData, "tutorialPageContents", Pages(Type("Bowser.GameIntegration.TutorialMenuPageData+TutorialPageContent"), "Parea/Tutorial/Movement", "Parea/Tutorial/WristMenu", "Parea/Tutorial/EmoteWheel"));
                Deep(pageData, pageObject, 1);
                pageObject.SetActive(true);
                pages.Add(pageObject);
            }
            Set(menuData, "pageData", pages.ToArray());
            Many(menuData, "pageButtons", pages.Count, menuData);
            Deep(menuData, menu, 1);
            Prefab(menu);
            Set(data, "playerMenuPrefab", menuData);
            Deep(data, go, 0);
            LoungePainting.Build((global::Bowser.PaintingRoom.PaintingRoomData)Get(data, "paintingRoomData"), go);
            // The group launch table: its join colliders, banners, names, kick buttons and leader symbols, one per party slot.
            var table = Get(data, "groupLaunchTableData");
            // The table's view observes its observable proxy (MotherbrainGroupLaunch syncs the control type through it).
            var launchData = (global::Bowser.GroupLaunchParty.GroupLaunchData)Get(table, "groupLaunchData");
            launchData.photonView.ObservedComponents.Add(launchData.observableProxy);
            var ui = Get(table, "uiData");
            Many(ui, "gameModeSideButtons", Enum.GetValues(Type("Boardgame.LevelSequence+ControlType")).Length, (Component)ui);
            foreach (var part in new[] { table, Get(table, "tableVisualsData"), ui }) Slots(part, global::Bowser.GroupLaunchParty.GroupLaunchParty.SLOT_COUNT);
            // The table stands 2 m ahead; a join collider at each of its four sides, half a metre from its centre.
            ((Component)table).transform.position = new Vector3(0f, 0f, 2f);
            ((Transform)Get(table, "attachRangeCenterPoint")).localPosition = Vector3.zero;
            var sides = new[] { Vector3.left, Vector3.back, Vector3.right, Vector3.forward };
            var slotColliders = (global::Bowser.ColliderProxy[])Get(table, "tableSlotColliders");
            for (int i = 0; i < slotColliders.Length; i++)
            {
                slotColliders[i].transform.localPosition = sides[i] * 0.5f;
                var box = Add<BoxCollider>(slotColliders[i].gameObject);
                box.size = Vector3.one * 0.3f;
                box.isTrigger = true;
                slotColliders[i].proxyCollider = box;
            }
            // The shop's layout (made up): the visitor spawns at the centre, the exit door is 6 m behind, the changing room's door
            // 6 m to the right.
            ((Component)Get(data, "hobbyShopExitData")).transform.position = new Vector3(0f, 0f, -6f);
            ((Component)Get(data, "hobbyShopChangeRoomData")).transform.position = new Vector3(6f, 0f, 0f);
            // The changing room: a button per option of the avatar's customization (Color0.., Material0.., Body0..).
            var changingRoom = (global::Bowser.GameIntegration.ChangingRoomData)Get(data, "changingRoomData");
            Options(changingRoom.clothingColorSelectables, "Color", options.colors.Length);
            Options(changingRoom.clothingMaterialSelectables, "Material", options.materials.Length);
            Options(changingRoom.bodyShapeSelectables, "Body", options.bodies.Length);
            // One photo camera.
            Many(data, "photoCameraData", 1, go, 1);
            LoungeArcade.UploadPanels((Component)data, go);
            LoungeArcade.Arcade((Component)data);
            // The archery scoreboard: an arrow count and a score per bow.
            Slots(Get(data, "archeryMinigameData"), 4);
            // The archery range: the bows, the arrow pool's prefab and the target (stubs/Player/LoungeArchery.cs).
            LoungeArchery.Build(data, go);
            // The boombox: one cassette (a blank song), played on the shop's playlist controller; the shop's music playlists
            // (made up: the ambience `HobbyShop` the shop starts, and `Boombox` with the cassettes' songs).
            var boombox = (global::Bowser.BoomboxData)Get(data, "boomboxData");
            var cassette = (global::Bowser.CassetteData)Make(typeof(global::Bowser.CassetteData), "Cassette0", go, 1);
            cassette.song = AudioClip.Create("Cassette0Song", 44100 * 60, 2, 44100, false);
            boombox.activeCassettes.Add(cassette);
            boombox.defaultPlaylistName = "HobbyShop";
            var audio = Add<DarkTonic.MasterAudio.MasterAudio>(Obj("MasterAudio", go));
            audio.musicPlaylists.Add(new DarkTonic.MasterAudio.MasterAudio.Playlist { playlistName = "HobbyShop" });
            var songs = new DarkTonic.MasterAudio.MasterAudio.Playlist { playlistName = "Boombox" };
            songs.MusicSettings.Add(new DarkTonic.MasterAudio.MusicSetting { songName = cassette.song.name, clip = cassette.song });
            audio.musicPlaylists.Add(songs);
            LoungeBooks.Build((global::Bowser.GameIntegration.GameStateHobbyShopData)data, go);
            // The computer 1 m to the left of and 1 m behind the spawn, its enter key 0.1 m right of its keyboard (made up).
            var computer = (global::Bowser.ComputerData)Get(data, "computerData");
            computer.transform.position = new Vector3(-1f, 1f, -1f);
            computer.KeyboardButton.transform.localPosition = Vector3.zero;
            computer.EnterButton.transform.localPosition = new Vector3(0.1f, 0f, 0f);
            // The hands know every hand pose the shop's parts ask for.
            foreach (var list in s_HandPoseLists) list.handPoses.AddRange(s_HandPoses.Where(p => !list.handPoses.Contains(p)));
            go.SetActive(true);
        }

        static void Options(global::Bowser.GameIntegration.ChangingRoomSelectablesData selector, string name, int n)
        {
            selector.entries = new global::Bowser.GameIntegration.ChangingRoomSelectablesData.Entry[n];
            for (int i = 0; i < n; i++)
            {
                var button = (global::Bowser.Interaction.Selectable3D)Make(typeof(global::Bowser.Interaction.Selectable3D), name + i, selector.gameObject, 1);
                var renderer = Add<MeshRenderer>(button.gameObject);
                Add<global::Bowser.Interactables.States.SelectableAnimator>(button.gameObject);
                selector.entries[i] = new global::Bowser.GameIntegration.ChangingRoomSelectablesData.Entry { selectable = button, renderer = renderer };
            }
        }

        static Array Pages(Type content, params string[] textKeys)
        {
            var pages = Array.CreateInstance(content, textKeys.Length);
            for (int i = 0; i < textKeys.Length; i++)
            {
                var page = Activator.CreateInstance(content);
                Fill(page);
                Set(page, "textKey", textKeys[i]);
                pages.SetValue(page, i);
            }
            return pages;
        }

        /// <summary>Gives every empty array of references of a part n entries.</summary>
        static void Slots(object part, int n)
        {
            foreach (var f in part.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                if (f.FieldType.IsArray && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()) && ((Array)f.GetValue(part)).Length == 0)
                    Many(part, f.Name, n, (Component)part);
        }

        /// <summary>Fills an array field with n entries, each made as Deep makes a single reference (named FIELD0, FIELD1, ...).</summary>
        static void Many(object target, string field, int n, Component owner) => Many(target, field, n, owner.gameObject, 1);

        static void Many(object target, string field, int n, GameObject owner, int depth)
        {
            var f = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var items = Array.CreateInstance(f.FieldType.GetElementType(), n);
            for (int i = 0; i < n; i++) items.SetValue(Make(f.FieldType.GetElementType(), field + i, owner, depth), i);
            f.SetValue(target, items);
        }

        /// <summary>
        /// Every reference a scene's serialized fields hold, as blank art: a GameObject field a child object, a component
        /// field a child holding that component, an asset field a new asset of its type, a [Serializable] class its fields
        /// filled the same way (up to a depth).
        /// </summary>
        public static void Deep(object target, GameObject owner, int depth)
        {
            if (target == null || depth > 5) return;
            Fill(target);
            for (var t = target.GetType(); t != null && t != typeof(Object) && t != typeof(object) && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    var ft = f.FieldType;
                    var value = f.GetValue(target);
                    if (typeof(Object).IsAssignableFrom(ft))
                    {
                        if (value is Object o && o != null) continue;
                        var made = Make(ft, f.Name, owner, depth);
                        if (made != null) f.SetValue(target, made);
                    }
                    else if (value != null && ft.IsClass && ft != typeof(string) && !ft.IsArray && !typeof(System.Collections.IEnumerable).IsAssignableFrom(ft) && ft.IsSerializable)
                        Deep(value, owner, depth + 1);
                }
        }

        /// <summary>A world-space button or grabbable: a small box a ray hits, each at its own place beside its parent (made up).</summary>
        static void Selectable(GameObject button, float size)
        {
            Add<BoxCollider>(button).size = Vector3.one * size;
            button.transform.localPosition = new Vector3(0.1f * (1 + s_Buttons % 20), 0.1f * (1 + s_Buttons / 20 % 20), 0f);
            s_Buttons++;
        }

        static int s_Buttons;
        static readonly List<global::Bowser.Core.HandPoseDefinition> s_HandPoses = new List<global::Bowser.Core.HandPoseDefinition>();
        static readonly List<global::Bowser.Core.HandPoseList> s_HandPoseLists = new List<global::Bowser.Core.HandPoseList>();

        static Object Make(Type ft, string name, GameObject owner, int depth)
        {
            if (ft == typeof(GameObject) || ft == typeof(Object)) return Obj(name, owner);
            if (ft == typeof(Transform)) return Obj(name, owner).transform;
            if (ft.IsAbstract || ft.IsInterface) return null;
            // A networked part's PhotonView (and its observable proxy) sit on the part's own object, where its RPCs are.
            if ((ft == typeof(Photon.Pun.PhotonView) || ft == typeof(global::Bowser.PhotonObservableProxy)) && owner != null)
                return owner.GetComponent(ft) ?? owner.AddComponent(ft);
            if (typeof(Component).IsAssignableFrom(ft))
            {
                var child = Obj(name, owner, false);
                var c = child.GetComponent(ft) ?? child.AddComponent(ft);
                if (c is global::Bowser.Interaction.Selectable3D) Selectable(child, 0.05f);
                if (c is global::Bowser.Core.GrabbableData) Selectable(child, 0.08f);
                Deep(c, child, depth + 1);
                child.SetActive(true);
                return c;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(ft))
            {
                var so = ScriptableObject.CreateInstance(ft);
                so.name = name;
                if (so is global::Bowser.Core.HandPoseDefinition pose) s_HandPoses.Add(pose);
                if (so is global::Bowser.Core.HandPoseList list) s_HandPoseLists.Add(list);
                Deep(so, owner, depth + 1);
                return so;
            }
            if (ft == typeof(Material)) return Blank(name);
            try { var o = (Object)Activator.CreateInstance(ft); o.name = name; return o; } catch { return null; }
        }
    }
}
