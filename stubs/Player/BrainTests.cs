// Engine run-time part (the brain test scenes): the test lobby scene and one test scene per brain test class of the game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Player.Build;

namespace Player
{
    /// <summary>
    /// The scenes the game's brain test runner loads: `TestLobby` (LoadBrainTestState) with the lobby's text and the
    /// TestLobby component, `TestBootScene` (the level the lobby starts its game in) and, under the folder TestConfig
    /// reads, one scene per class of the game that declares brain test cases (calls BrainTest.NewTestCase), holding that
    /// class. A test scene is a level (the runner loads it through the level loader): a flat floor the loader's grid
    /// generation raycasts, and the tagged spots the cases name (made up, see the README).
    /// </summary>
    public static class BrainTests
    {
        public const string Folder = Scenes.Root + "BrainTests/";
        public const string TestScenes = Folder + "TestScenes/";
        const int Size = 16;

        /// <summary>The tagged tiles of a test scene: the heroes' and created pieces' spots; Enemy1 is a rat placed in the scene.</summary>
        static readonly (string tag, int x, int y)[] Tags =
        {
            ("Player1", 7, 5), ("Player2", 9, 5), ("Player3", 5, 5), ("Player4", 11, 5),
            ("Enemy1", 7, 8), ("Enemy2", 9, 8), ("Enemy3", 5, 8), ("Enemy4", 11, 8), ("Enemy5", 3, 8),
            ("Enemy6", 13, 8), ("Enemy7", 7, 11), ("Enemy8", 9, 11), ("Enemy9", 5, 11), ("Enemy10", 11, 11),
            ("LevelExit", 14, 14),
        };

        /// <summary>`--brain-tests`: what the play-mode runner (Tests.UnityBrainTestRunner) sets before it loads Startup.</summary>
        public static void Request()
        {
            var suite = Type("TestSuite");
            suite?.GetField("testConfiguration", BindingFlags.Public | BindingFlags.Static)?.SetValue(null, Activator.CreateInstance(Type("Boardgame.Testing.TestConfig")));
            var vars = Type("MotherbrainGlobalVars");
            vars.GetField("isRunningBrainTests").SetValue(null, true);
            vars.GetField("requestBraintestsSkipPauses").SetValue(null, true);
        }

        public static void RegisterAll()
        {
            SceneManager.RegisterBuildScene(Folder + "TestLobby.unity", LobbyScene);
            SceneManager.RegisterBuildScene(Folder + "TestBootScene.unity", scene => TestLevel(null));
            foreach (var type in TestClasses())
                SceneManager.RegisterBuildScene(TestScenes + type.Name + ".unity", scene => TestLevel(type));
        }

        /// <summary>The game's classes that declare brain test cases: a MonoBehaviour with a method calling BrainTest.NewTestCase.</summary>
        public static IEnumerable<System.Type> TestClasses()
        {
            var newTestCase = Type("Boardgame.Testing.BrainTest")?.GetMethod("NewTestCase");
            if (newTestCase == null) return Enumerable.Empty<System.Type>();
            return Game.GetTypes().Where(t => typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && Calls(t, newTestCase)).OrderBy(t => t.Name);
        }

        static bool Calls(System.Type type, MethodBase target)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (var method in type.GetMethods(all))
            {
                byte[] il;
                try { il = method.GetMethodBody()?.GetILAsByteArray(); } catch { continue; }
                if (il == null) continue;
                // call (0x28) followed by a method token.
                for (int i = 0; i + 4 < il.Length; i++)
                {
                    if (il[i] != 0x28) continue;
                    int token = BitConverter.ToInt32(il, i + 1);
                    try { if (type.Module.ResolveMethod(token) == target) return true; } catch { }
                }
            }
            return false;
        }

        /// <summary>TestLobby: its text at /GUI/Text and the TestLobby component with the blank template board piece.</summary>
        static void LobbyScene(Scene scene)
        {
            var gui = Obj("GUI");
            Add<Canvas>(gui);
            Add<TMPro.TextMeshProUGUI>(Obj("Text", gui));
            var lobby = Add(Obj("TestLobby"), "Boardgame.Testing.TestLobby");
            Set(lobby, "testBoardGameTemplatePiece", GameData.Find("Piece_Rat"));
        }

        /// <summary>A test level: LevelAssets (the test class, the tagged spots, the Enemy1 rat), Environment, the LevelConfig.</summary>
        static void TestLevel(System.Type testClass)
        {
            var assets = Obj("LevelAssets");
            Obj("Environment");
            var config = Add(Obj("LevelConfig"), "LevelConfig");
            Set(config, "levelType", "Regular");
            Set(config, "generateTilesAtLevelStart", true);
            Set(config, "generateTilesSize", new Boardgame.Data.IntPoint2D(Size, Size));
            // The floor the grid generation raycasts: one walkable box under the whole grid (centred at the origin).
            var floor = Obj("Floor");
            floor.layer = LayerMask.NameToLayer("TileWalkable");
            var box = Add<BoxCollider>(floor);
            box.size = new Vector3(Size, 0.1f, Size);
            box.center = new Vector3(0, -0.05f, 0);

            float offset = -Size / 2f + 0.5f;
            foreach (var (tag, x, y) in Tags)
            {
                var go = Obj("TestTag_" + tag, assets);
                go.transform.position = new Vector3(x + offset, tag == "Enemy1" ? 0f : 0.5f, y + offset);
                if (tag == "Enemy1")
                {
                    var placeholder = Add(go, "Boardgame.PlaceholderObject");
                    Set(placeholder, "replaceWithBoardPiece", "Rat");
                    Set(placeholder, "allowEntryPoints", false);
                    Set(placeholder, "allowExitPoints", false);
                    Set(placeholder, "poiType", "size_1x1");
                }
                Set(Add(go, "TestTag"), "tag", tag);
            }
            if (testClass != null) MarkerPrefabs(Obj(testClass.Name, assets).AddComponent(testClass));
        }

        /// <summary>
        /// The debug marker prefabs a test class's scene sets (TestHeatmapGeneration's visualizeHeatmapPrefab and
        /// visualizePathPrefab, TestCriticalFails' debugTileMarker): a blank tile label, a TileMarker with its child "Text".
        /// </summary>
        static void MarkerPrefabs(Component test)
        {
            foreach (var f in test.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (f.FieldType != typeof(GameObject) && f.FieldType.Name != "TileMarker") continue;
                var root = PrefabRoot("TileMarker");
                var marker = Add(root, "TileMarker");
                Add<TMPro.TextMeshPro>(Obj("Text", root));
                Prefab(root);
                f.SetValue(test, f.FieldType == typeof(GameObject) ? (object)root : marker);
            }
        }
    }
}
