/*
 * Drives a multi-client test session over Photon. After a short delay every instance enters a
 * shared lobby room. The master tester waits until the configured number of clients is present,
 * sends the others to a freshly named test room, boots a one-level game, selects a random hero,
 * and waits for every client's player piece before handing control to MotherbrainTestRunner. Room
 * presence comes from the Photon lobby callbacks that fill cachedRoomList, which WaitAndJoinRoom
 * consults. Progress goes both to an on-screen TextMeshPro label and to the Unity log through Log.
 */
using Boardgame.LevelLoading;
using Boardgame.Networking;
using Boardgame.SerializableEvents;
using Boardgame.Testing;
using Boardgame.Testing.Impl;
using Fidelity.UnityMisc;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boardgame.BoardEntities;
using TMPro;
using Object = UnityEngine.Object;
using UnityEngine.SceneManagement;
using Boardgame.BoardgameActions;
using Random = UnityEngine.Random;
using IO = System.IO;
using Boardgame.Data;
using Prototyping.Logging;

namespace Boardgame.Testing
{
    public class TestLobby : MonoBehaviourPunCallbacks
    {
        /// <summary>
        /// Room names seen in the Photon lobby, kept current from the incremental updates of
        /// OnRoomListUpdate and emptied whenever the lobby is joined or left or the connection
        /// drops.
        /// </summary>
        readonly Dictionary<string, RoomInfo> cachedRoomList = new Dictionary<string, RoomInfo>();

        public const bool AUTO_CONNECT_SINGLE_PLAYER = true;

        public GameObject testBoardGameTemplatePiece;

        private TextMeshProUGUI tf;
        private TestConfig testConfig;
        private GameStateMachine gsm;
        private BrainTestLevelLoader brainTestLevelLoader;
        private INetworkController networkController;
        
        /// <summary>
        /// Looks up the GUI label and game logic components under fixed child paths and wires them
        /// into a new BrainTestLevelLoader; this must be done before ConnectToTestLobby runs,
        /// because every later step uses gsm, the loader or tf.
        /// </summary>
        void Awake() {
            tf = Find.ComponentOnChild<TextMeshProUGUI>(this, "/GUI/Text");
            gsm = Find.ComponentOnChild<GameStartup>(this, "/GameLogic").gameStateMachine;
            brainTestLevelLoader = gameObject.AddComponent<BrainTestLevelLoader>();
            brainTestLevelLoader.pieceSpawner =  Find.ComponentOnChild<PieceSpawner>(this, "/GameLogic");
            brainTestLevelLoader.gameStateMachine = gsm;
            brainTestLevelLoader.levelManager = Find.ComponentOnChild<LevelManager>(this, "/GameLogic");
            brainTestLevelLoader.pv = Find.ComponentOnChild<PhotonView>(this, "/GameLogic");
            networkController = Find.ComponentOnChild<PhotonNetworkController>(this, "/GameLogic");

            // Needs a small delay or we will get into an odd state.
            StartCoroutine(ConnectToTestLobby());
        }

        /// <summary>
        /// Both roles first reach the shared lobby room; only the master tester goes on to gather
        /// clients and start the tests, while other clients finish this coroutine once joined.
        /// </summary>
        IEnumerator ConnectToTestLobby() {
            yield return new WaitForSeconds(2f);
            testConfig = TestSuite.testConfiguration;
            testConfig.testBoardGameTemplatePiece = testBoardGameTemplatePiece;

            string roomName = "TestLobby#0";
            
            Log("Connect to test lobby (isMaster=" + testConfig.isMasterTester);
            if (testConfig.isMasterTester) {
                yield return StartCoroutine(CreateOrJoinRoom(roomName));
            } else {
                yield return StartCoroutine(WaitAndJoinRoom(roomName));
            }

            if (testConfig.isMasterTester)
            {
                // The count logged excludes the master itself.
                Log("Waiting for " + (testConfig.numClients - 1) + " clients to join lobby", false);
                bool waitingForClients= true;
                float before = Time.realtimeSinceStartup;
                // Polls once per frame and prints a progress dot every half second; PlayerList
                // includes the master, so with numClients of 3 the wait ends when PlayerList has 3
                // entries.
                while (waitingForClients) {
                    yield return null;
                    var after = Time.realtimeSinceStartup;
                    if (after - before > 0.5f) {
                        Log(".", false);
                        before = after;
                    }
                    if (PhotonNetwork.PlayerList.Length >= testConfig.numClients) {
                        waitingForClients = false;
                    }
                }
                
                // Unity's integer Random.Range excludes its upper bound, so the name ends in 0 to
                // 254, e.g. TestRoom#17; every requested client is sent this same name.
                string testRoomName = "TestRoom#" + Random.Range(0, 255);
                string bootSceneName = "TestBootScene";

                // IMPORTANT: once we request our clients to connect and create a new random game,
                // we cannot accept new incoming clients, or we will be on a separate server and we
                // will get into a lobby that is paused. Computers are so damn fast these days.

                // Be the master client, request others join the new room.
                TestingComponent.RequestTestClientsConnectToTest(testConfig.numClients - 1, testRoomName);
                
                if (!gsm.debugOfflineMode) {
                    yield return StartCoroutine(CreateOrJoinRoom(testRoomName));
                }
                yield return StartCoroutine(StartNewGame(bootSceneName));
                // Waits until the game holds as many player pieces as numClients; the master's own
                // piece comes from the hero selected in StartNewGame.
                yield return StartCoroutine(WaitForPlayersToJoinGame(testConfig.numClients));

                Log("All test slaves connected!");

                TestLogHelper testLogHelper = new TestLogHelper();
                testLogHelper.onStatusUpdate = OnStatusUpdated;
                
                Log(string.Join(", ", testConfig.GetTestScenes()));

                // TestSuite gets the same scene list just logged, and TestCompletedLog receives
                // the runner's final log text.
                TestSuite.Init(testConfig.GetTestScenes(), testConfig.numClients);
                var runner = new MotherbrainTestRunner(new Context(testLogHelper),
                    brainTestLevelLoader,
                    testLogHelper,
                    TestCompletedLog);
                runner.ExecuteTestRunner();
            }
        }

        /// <summary>
        /// Polls every 0.2 seconds until the success callback sets inRoom; the failure callback
        /// only logs, so after a failure the loop keeps polling.
        /// </summary>
        IEnumerator CreateOrJoinRoom(string roomName)
        {
            var inRoom = false;
            gsm.CreateOfflineGame(null, roomCode => {
                    inRoom = true;
                    return;
                }, () => {
                    Debug.LogError("Unable to Enter test room");
                    return;
                }
                , false // debug, but this alters the online game savefile so lets not....
                );
            while (!inRoom) {
                yield return new WaitForSeconds(0.2f);
            }
        }

        /// <summary>
        /// Polls every 0.2 seconds until the join callback sets joined; no failure callback is
        /// passed.
        /// </summary>
        IEnumerator JoinExistingRoom(string roomName)
        {
            var joined = false;
            gsm.JoinGame(null, roomName, roomCode => {
                joined = true;
                return;
            }, null);
            while (!joined) {
                yield return new WaitForSeconds(0.2f);
            }
        }

        bool RoomExists(string roomName) {
            return cachedRoomList.ContainsKey(roomName);
        }

        /// <summary>
        /// Joins at once when the lobby already lists the room; otherwise the loop below decides
        /// between creating the room and waiting for it.
        /// </summary>
        IEnumerator WaitAndJoinRoom(string roomName)
        {
            if (RoomExists(roomName)) {
                yield return StartCoroutine(JoinExistingRoom(roomName));
                yield break;
            }

            Log("Wait to join room " + roomName, false);
            float before = Time.realtimeSinceStartup;
            int TIMEOUT = 1;
            while (true) {
                if (TIMEOUT > -1) {
                    // Force-create branch: the shared configuration is updated through
                    // SetIsMasterTester with TIMEOUT, then this client creates the room itself and
                    // leaves the loop.
                    Log("\nForce create room " + roomName);
                    TestSuite.testConfiguration.SetIsMasterTester(TIMEOUT);
                    yield return StartCoroutine(CreateOrJoinRoom(roomName));
                    yield break;
                }

                // Every half second: join as soon as the room is listed, else print a progress
                // dot.
                var after = Time.realtimeSinceStartup;
                if (after - before > 0.5f) {
                    before = after;
                    if (RoomExists(roomName)) {
                        yield return StartCoroutine(JoinExistingRoom(roomName));
                        yield break;
                    }

                    Log(".", false);
                }
                yield return null;
            }
        }

        /// <summary>
        /// Waits frame by frame for the loader's completion callback before selecting a hero, since
        /// the selection uses the game context set up by the load.
        /// </summary>
        IEnumerator StartNewGame(string levelName)
        {
            bool levelLoaded = false;

            // Start new game
            LevelSequence levelSequence = LevelSequenceConfiguration.GetNewSingleLevelSequence(levelName);
            brainTestLevelLoader.BrainTests_StartNewGame(levelSequence, ()=> {
                levelLoaded = true;
            });
            
            while (!levelLoaded) {
                yield return null;
            }
            
            var heros = MotherbrainGlobalVars.GetAllHeroBoardPieceIds();
            // Picks a hero uniformly from all hero piece ids and selects it for the local player
            // on Team One with a newly allocated network id and spawn coordinates (2, 3).
            var randomHero = heros[Random.Range(0, heros.Count)];
            
            var selectHeroAction =
                new BoardGameActionSelectHero(BrainTest.gameContext, PlayerHub.MyPlayerID, randomHero, Team.One,
                    networkController.AllocateNetworkID(), 0) {
                };
            selectHeroAction.DebugSetSpawnCoords(2, 3);
            selectHeroAction.SelectHero();

            yield return null;
        }

        IEnumerator WaitForPlayersToJoinGame(int numPlayers)
        {
            var before = Time.realtimeSinceStartup;
            Log("Waiting for num players " + numPlayers);
            // Logs progress such as 2/3 every half second while polling each frame.
            while (BrainTest.gameContext.pieceAndTurnController.GetPlayerPieces().Count < testConfig.numClients) {
                var after = Time.realtimeSinceStartup;
                if (after - before > 0.5f) {
                    before = after;
                    Log(string.Format("{0}/{1}..", BrainTest.gameContext.pieceAndTurnController.GetPlayerPieces().Count, numPlayers), false);
                }
                yield return null;
            }
        }

        /// <summary>
        /// Writes one file line per log line to __testResult.txt under the application file path,
        /// replacing any earlier result, then shows that path on screen.
        /// </summary>
        void TestCompletedLog(string s) {
            string[] arr = s.Split('\n');
            var file = AlmeTo.Config.DebugInstance.GetApplicationFilePath("__testResult.txt");
            IO.File.WriteAllLines(file, arr);
            tf.text = "Complete test log save to:\n" + file;
        }

        void OnStatusUpdated(string s) {
        }

        /// <summary>
        /// Accumulated log text; each Log call redraws the label as a header with the current
        /// Photon player count followed by this whole text.
        /// </summary>
        string log = "";

        /// <summary>
        /// Text logged with useNewLine false, such as progress dots, is appended without a break
        /// and only shown on screen; only newline entries also go to the Unity console, wrapped in
        /// red rich-text tags.
        /// </summary>
        void Log(string txt, bool useNewLine = true)
        {
            string line = "**TestLobby, number of connected: " + PhotonNetwork.PlayerList.Length + "**\n";
            if (!string.IsNullOrEmpty(txt)) {
                if (useNewLine) {
                    txt += "\n";
                }

                log += txt;
            }

            tf.text = line + log;
            if (useNewLine) {
                Debug.Log("<color=red>" + txt + "</color>");
            }
        }

        /// <summary>
        /// Applies a delta list: entries flagged RemovedFromList are dropped, all others add or
        /// replace the stored info under their name.
        /// </summary>
        void UpdateCachedRoomList(List<RoomInfo> roomList) {
            for (int i = 0; i < roomList.Count; i++) {
                RoomInfo info = roomList[i];

                if (info.RemovedFromList) {
                    cachedRoomList.Remove(info.Name);
                } else {
                    cachedRoomList[info.Name] = info;
                }
            }
        }

        /// <summary>
        /// Entering the lobby starts the cache afresh, so only rooms reported during this lobby
        /// stay are kept.
        /// </summary>
        public override void OnJoinedLobby() {
            cachedRoomList.Clear();
        }

        public override void OnRoomListUpdate(List<RoomInfo> roomList) {
            UpdateCachedRoomList(roomList);
        }

        public override void OnLeftLobby() {
            cachedRoomList.Clear();
        }

        public override void OnDisconnected(DisconnectCause cause) {
            cachedRoomList.Clear();
        }
    }
}
