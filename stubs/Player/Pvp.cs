// Engine run-time part (the PVP build's scenes): the -pvp start option, the PVP desktop lobby scene and the prefabs PVPConfiguration names.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Player.Build;
using Object = UnityEngine.Object;

namespace Player
{
    /// <summary>
    /// The PVP build starts from the same boot scene with the boot component's isRunningPVP set; the game then loads its
    /// PVP scenes (RG/PVP/Scenes/...PVP), whose GameStartup holds the PVP configuration (data asset PVPConfiguration).
    /// </summary>
    public static class Pvp
    {
        /// <summary>The Player option -pvp: boots as the PVP build's start scene does.</summary>
        public static bool Requested => Environment.GetCommandLineArgs().Contains("-pvp");

        /// <summary>Sets the boot component's isRunningPVP on -pvp, and nothing else.</summary>
        public static void Boot(Component boot) { if (Requested) Set(boot, "isRunningPVP", true); }

        /// <summary>The PVP configuration a lobby scene's GameStartup holds: the PVP lobby scenes' only (null elsewhere).</summary>
        public static Object Configuration(Scene scene) => scene.name.EndsWith("PVP") ? GameData.Find("PVPConfiguration") : null;

        public static void RegisterScenes()
        {
            SceneManager.RegisterBuildScene("Assets/RG/PVP/Scenes/LobbyDesktopPVP.unity", Lobby.LobbyScene);
            // The floor the players pick their teams on: a level scene holding its grid (LevelGrid_TeamSelectFloor).
            SceneManager.RegisterBuildScene("Assets/RG/PVP/Scenes/TeamSelectFloor.unity", Level.LevelScene);
            // The scene the match ends in (the desktop win screen is a view of the global canvas).
            SceneManager.RegisterBuildScene("Assets/RG/PVP/Scenes/PVPWinscreen.unity", scene => { });
            // The PVP maps the PVP level sequence names: level scenes with a unit spawner per team.
            foreach (var map in Lobby.LevelSceneNames("PVPLevelSequenceConfiguration"))
                SceneManager.RegisterBuildScene("Assets/RG/PVP/Scenes/" + map + ".unity", MapScene);
        }

        /// <summary>
        /// A PVP map: a level scene (its grid LevelGrid_NAME) whose LevelAssets hold the two teams' unit spawners
        /// (PVPUnitSpawner), team one on the grid's two left columns, team two on its two right ones, and their heroes'
        /// spawn points (TeamSpawnPoint).
        /// </summary>
        static void MapScene(Scene scene)
        {
            Level.LevelScene(scene);
            var grid = GameData.Find("LevelGrid_" + scene.name) as LevelGrid;
            var assets = Object.FindObjectsOfType<Transform>(true).First(t => t.name == "LevelAssets" && t.gameObject.scene == scene).gameObject;
            foreach (var (team, x) in new[] { ("One", 0), ("Two", grid.sizeX - 2) })
            {
                var corner = grid.tilesArray.First(t => t.gridPos.x == x && t.gridPos.y == 0);
                var spawner = Add(Obj("PVPUnitSpawner" + team, assets), "PVPUnitSpawner");
                spawner.transform.localPosition = corner.localPos;
                Set(spawner, "team", team);
                Set(spawner, "width", 2);
                Set(spawner, "height", grid.sizeY);
                Set(spawner, "focusTile", new Boardgame.Data.IntPoint2D(x, grid.sizeY / 2));
                Set(spawner, "distance", 8f);
                // The desktop camera of the unit placement looks at the board from the team's own side.
                if (team == "Two") Set(spawner, "yawAngle", 180f);
                // Where the team's heroes are placed when picked (TeamSpawnPoint): the team's outer column, team one's on the
                // first row and team two's on the fourth, so that the two teams' heroes start three tiles apart.
                var edge = team == "One" ? 0 : grid.sizeX - 1;
                var row = team == "One" ? 0 : 3;
                var point = Add(Obj("TeamSpawnPoint" + team, assets), "TeamSpawnPoint");
                point.transform.localPosition = grid.tilesArray.First(t => t.gridPos.x == edge && t.gridPos.y == row).localPos;
                Set(point, "team", team);
            }
        }

        public static void RegisterPrefabs()
        {
            GameData.Built["PVPLobbyMenu"] = LobbyMenu;
            GameData.Built["PVPShopGUI"] = ShopGui;
            GameData.Built["PVPPostGameGUI"] = () => View("PVPPostGameGUI", "NonVrPVPPostGameView");
            GameData.Built["TeamSelectView"] = TeamSelectView;
            GameData.Built["NonVRPVPScoreBoard"] = () => View("NonVRPVPScoreBoard", "Boardgame.NonVR.Ui.NonVRPVPScoreBoard");
            GameData.Built["PVPTableScoreBoard"] = TableScoreBoard;
            GameData.Built["PVPTurnTimerGUI"] = () => View("PVPTurnTimerGUI", "NonVRPVPTurnTimerView");
            GameData.Built["MapVoteView"] = () => View("MapVoteView", "Boardgame.PVP.MapVote.MapVoteViewDesktop");
            GameData.Built["PVPTutorialSelectionView"] = () => View("PVPTutorialSelectionView", "Boardgame.NonVR.Ui.PVPTutorialSelectionViewNonVR");
        }

        /// <summary>A UI prefab whose root holds the view, with a part for each of its serialized fields.</summary>
        static GameObject View(string name, string type)
        {
            var root = PrefabRoot(name);
            Add<RectTransform>(root);
            Parts(Add(root, type));
            return Prefab(root);
        }

        /// <summary>
        /// A part for each serialized GameObject or component field (one element for arrays and lists) that holds nothing
        /// yet, and the same for the parts' own fields, a few levels down (text fields get TextMeshProUGUI).
        /// </summary>
        static void Parts(Component owner, int depth = 0)
        {
            if (owner == null || depth > 3) return;
            for (var t = owner.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    if (f.IsStatic || (f.Attributes & System.Reflection.FieldAttributes.NotSerialized) != 0 || (!f.IsPublic && f.GetCustomAttributes(typeof(SerializeField), false).Length == 0)) continue;
                    var value = f.GetValue(owner);
                    if (value as Object != null || (value is System.Collections.ICollection c && c.Count > 0)) continue;
                    var ft = f.FieldType.IsArray ? f.FieldType.GetElementType()
                        : f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>) ? f.FieldType.GetGenericArguments()[0] : f.FieldType;
                    string type = ft == typeof(TMPro.TMP_Text) || ft == typeof(TMPro.TextMeshProUGUI) ? "TMPro.TextMeshProUGUI"
                        : ft == typeof(GameObject) || (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract) ? ft.FullName : null;
                    if (type == null) continue;
                    var go = Rect(f.Name, owner.gameObject);
                    Object part = ft == typeof(GameObject) ? go : (Object)(go.GetComponent(Type(type) ?? ft) ?? go.AddComponent(Type(type) ?? ft));
                    if (part is Component pc) { Fill(pc); Parts(pc, depth + 1); }
                    Set(owner, f.Name, f.FieldType == ft ? (object)part : new System.Collections.Generic.List<Object> { part });
                }
        }

        /// <summary>
        /// The desktop team select (TeamSelectViewNonVR): the team one, team two and spectator columns (each a NonVrButton
        /// too), the add-AI buttons of team one and team two, and its other buttons named after their fields.
        /// </summary>
        static GameObject TeamSelectView()
        {
            var root = PrefabRoot("TeamSelectView");
            Add<RectTransform>(root);
            var view = Add(root, "TeamSelectViewNonVR");
            foreach (var team in new[] { "team1Button", "team2Button", "spectatorButton" })
                Add(Go(P(view, team)), "Boardgame.NonVR.Ui.NonVrButton");
            Set(view, "addAiButtons", new[] { "AddAiTeam1Button", "AddAiTeam2Button" }.Select(n => Add(Rect(n, root), "Boardgame.NonVR.Ui.NonVrButton")).ToList());
            Parts(view);
            return Prefab(root);
        }

        /// <summary>The score board on the table (PVPScoreBoard): five round dots, each a mesh under its own holder.</summary>
        static GameObject TableScoreBoard()
        {
            var root = PrefabRoot("PVPTableScoreBoard");
            var board = Add(root, "PVPScoreBoard");
            Set(board, "roundsGameObjects", Enumerable.Range(1, 5).Select(i =>
            {
                var dot = Obj("Round" + i, Obj("RoundHolder" + i, root));
                dot.transform.localPosition = new Vector3(i, 0, 0);
                Add<MeshRenderer>(dot).sharedMaterial = Blank("Round" + i);
                return dot;
            }).ToList());
            Parts(board);
            return Prefab(root);
        }

        /// <summary>The desktop PVP shop (NonVrPVPShopView) with its shop and place-units timers.</summary>
        static GameObject ShopGui()
        {
            var root = PrefabRoot("PVPShopGUI");
            Add<RectTransform>(root);
            var view = Add(root, "NonVrPVPShopView");
            Parts(P(view, "shopTimerView", "NonVRPVPTimerView") as Component);
            Parts(P(view, "placeUnitsTimerView", "NonVRPVPTimerView") as Component);
            var elements = Go(P(view, "cardShopElements"));
            Cards.CustomerCard(view, "closeUpCard", elements);
            var slots = Cards.Many(view, "cardSlots", 6, elements, "Boardgame.NonVR.CardShop.NonVrCardShopCardSlot").Cast<Component>().ToList();
            slots.Add(P(view, "limitedCardSlot", null, elements) as Component);
            // Each card slot with its lock button (the PVP shop locks cards between shuffles), laid out in a row, the limited
            // slot last: the shop finds the slot under the mouse by the slot's card rect (NonVrPVPShopView.GetBuyableCardSlotAtPosition).
            for (int i = 0; i < slots.Count; i++)
            {
                Cards.ShopCardSlot(slots[i]);
                Parts(P(slots[i], "lockButton", "NonVrCardShopLockButton") as Component);
                slots[i].transform.localPosition = new Vector3(400 + 140 * i, 300, 0);
            }
            // The units for sale (PVPShopController's five): MonsterButton0..4, each with its buy button (priced by a
            // NonVrCardShopButton on it) and lock button.
            for (int i = 0; i < 5; i++)
            {
                var unit = Add(Rect("MonsterButton" + i, elements), "NonVrMonsterButton");
                Parts(unit);
                var buy = Get(unit, "buyButton") as Component;
                // Both buttons are animated (the shop sets their Disabled flag).
                Add<Animator>(buy.gameObject);
                Add<Animator>((Get(Get(unit, "lockButton"), "button") as Component).gameObject);
                var price = Add(buy.gameObject, "Boardgame.NonVR.CardShop.NonVrCardShopButton");
                Set(price, "button", buy);
                Parts(price);
            }
            Parts(view);
            // The cards-in-hand count is a localized template ("{0}/{1}").
            Add((Get(view, "cardsInHandText") as Component).gameObject, "Fidelity.Localization.LocalizedText");
            return Prefab(root);
        }

        /// <summary>
        /// The desktop PVP lobby menu: the desktop lobby menu whose play page offers the PVP games (quick play, host a
        /// private or a public game) in place of the adventure ones. It has no tutorial button: the lobby menu's PVP button
        /// ids are quick play and the two hosts (LobbyMenu.ButtonId), and the PVP tutorial chapters start only from the
        /// chapter selection that MenuState shows (the adventure tutorial of StartTutorial is no PVP level sequence).
        /// </summary>
        static GameObject LobbyMenu()
        {
            var menu = Lobby.LobbyMenu();
            menu.name = "PVPLobbyMenu";
            var play = menu.GetComponentsInChildren<Transform>(true).First(t => t.name == "PlayPage").gameObject;
            foreach (var (button, id) in new[] { ("QuickPlayButton", "PVPQuickPlay"), ("HostGameButton", "PVPHostPrivate") })
                Set(play.transform.Find(button).GetComponent(Type(Lobby.MenuButtonType)), "buttonId", id);
            var host = play.transform.Find("HostGameButton").gameObject;
            host.name = "PVPHostPrivateButton";
            play.transform.Find("QuickPlayButton").name = "PVPQuickPlayButton";
            Object.DestroyImmediate(play.transform.Find("TutorialButton").gameObject);
            Set(Add(Rect("PVPHostPublicButton", play), Lobby.MenuButtonType), "buttonId", "PVPHostPublic");
            return menu;
        }
    }
}
