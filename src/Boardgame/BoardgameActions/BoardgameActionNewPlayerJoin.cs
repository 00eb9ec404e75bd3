/*
 * Runs on each client when a player joins a room. A coroutine first waits for a game-state
 * snapshot stored under the action's random seed. The master client serializes one with
 * SerializeData and sends it if none has arrived, and every client decodes it with ReadData, so
 * the two methods must write and read the same fields in the same order. The joining player is
 * then registered in PlayerHub. The joining client fades out and rebuilds the level and board in
 * JoinGame, while other clients announce the arrival. Finally, reconnect and ban-kick actions are
 * queued into the sequences child, which was added right after the coroutine node.
 */
using System.Collections;
using System.IO;
using Boardgame.Board;
using Boardgame.LevelLoading;
using Boardgame.Networking;
using Boardgame.Sequence;
using UnityEngine;
using static Boardgame.Networking.ReconnectController;
using Utils;
using Fidelity.Singleton;
using Fidelity.Localization;
using System;
using Prototyping;
using Boardgame.BoardEntities;
using Photon.Pun;
using Boardgame.Data;
using Boardgame.GameplayEffects.Sequences;
using Boardgame.NonVR.Ui;
using Boardgame.PVP;
using DataKeys;

namespace Boardgame.BoardgameActions
{
    public class BoardgameActionNewPlayerJoin : BoardgameAction
    {
        #region Model

        /// <summary>
        /// Carries the constructor inputs. CoroutineRunner is used by JoinGame to start the
        /// asynchronous scene load.
        /// </summary>
        public class BoardGameActionNewPlayerJoinModel
        {
            public PlayerId JoiningPlayerID { get; set; }
            public string JoiningPlayerAccountID { get; set; }
            public string JoiningPlayerNickName { get; set; }
            public string JoiningPlayerBackendId { get; set; }
            public MotherbrainPlatform JoiningPlayerPlatform { get; set; }
            public MonoBehaviour CoroutineRunner { get; set; }
            public int RandomSeed { get; set; }
        }

        #endregion

        /// <summary>
        /// Added as the action's second step in the constructor and filled while WaitForGameState
        /// runs, so the reconnect and kick actions queued there sit behind the coroutine node.
        /// </summary>
        private SequentialSequence sequences = new SequentialSequence();
        private readonly GameContext gameContext;
        private string levelToLoad;
        private PlayerId joiningPlayerID;
        private string joiningPlayerAccountID;
        private string joiningPlayerNickName;
        private string joiningPlayerBackendId;
        private MotherbrainPlatform joiningPlayerPlatform;
        /// <summary>
        /// Holds only the piece-and-turn bytes that ReadData extracts, which JoinGame passes to
        /// RecoverGameState. Locals of the same name in WaitForGameState and SerializeData hold the
        /// whole snapshot instead.
        /// </summary>
        private byte[] gameState;
        private readonly MonoBehaviour coroutineRunner;

        int playerSlot = 0;
        GameStates activeGameState;

        int randomSeed;

        /// <param name="model">the serialized state</param>
        public BoardgameActionNewPlayerJoin(GameContext gameContext, BoardGameActionNewPlayerJoinModel model)
        {
            this.gameContext = gameContext;
            joiningPlayerID = model.JoiningPlayerID;
            joiningPlayerAccountID = model.JoiningPlayerAccountID;
            joiningPlayerNickName = model.JoiningPlayerNickName;
            joiningPlayerPlatform = model.JoiningPlayerPlatform;
            joiningPlayerBackendId = model.JoiningPlayerBackendId;
            randomSeed = model.RandomSeed;
            coroutineRunner = model.CoroutineRunner;
            // Joining is driven by this coroutine, so nothing below happens until the snapshot is
            // available.
            AddSequence(new CoroutineSequenceNode(WaitForGameState()));
            AddSequence(sequences);
        }

        public IEnumerator WaitForGameState()
        {
            bool sentGameState = false;
            // True only on the client of the player who is joining.
            bool itsMe = joiningPlayerID == gameContext.networkController.PlayerID;

            // Returns null until a snapshot for this seed is present in the event queue, which is
            // what the loop below polls for.
            byte[] gameState = gameContext.serializableEventQueue.GetGameStateData(randomSeed);

            // wait until message from server arrived
            while (gameState == null)
            {
                // Only the master client produces the snapshot, and sentGameState keeps it to a
                // single send.
                if (!sentGameState && gameContext.networkController.IsMasterClient)
                {
                    // A joining player who is already master client gets no snapshot from anyone
                    // else in this loop. Both failure callbacks fire and are then cleared so their
                    // ?.Invoke calls do nothing afterwards, and the room is left.
                    if (itsMe)
                    {
                        gameContext.gameStateMachine.onCreateGameFailure?.Invoke();
                        gameContext.gameStateMachine.onJoinedRoomFailure?.Invoke(0);

                        gameContext.gameStateMachine.onCreateGameFailure = null;
                        gameContext.gameStateMachine.onJoinedRoomFailure = null;
                        gameContext.gameStateMachine.LeaveRoom(true);
                        yield break;
                    }

                    // The snapshot is keyed by randomSeed. The master client itself then picks it
                    // up through GetGameStateData on a later frame, like any other client.
                    gameContext.serializableEventQueue.SynchronizeGameStateInBoardGameAction(randomSeed,
                        SerializeData());
                    sentGameState = true;
                }

                // Polls once per frame.
                yield return null;

                gameState = gameContext.serializableEventQueue.GetGameStateData(randomSeed);

                // If the joining player backs out to the menu while waiting, the failure callbacks
                // are cleared without being invoked and the room is left.
                if (itsMe && gameContext.gameStateMachine.goBackToMenuState)
                {
                    gameContext.gameStateMachine.onCreateGameFailure = null;
                    gameContext.gameStateMachine.onJoinedRoomFailure = null;

                    gameContext.gameStateMachine.LeaveRoom(true);
                    yield break;
                }
            }

            BinaryReader br = new BinaryReader(new MemoryStream(gameState));
            ReadData(br);
            // The slot must be assigned before GetSlotForPlayer reads it below, and before the
            // server properties are updated.
            PlayerHub.AssignSlotToPlayer(joiningPlayerID, joiningPlayerAccountID);
            gameContext.gameStateMachine.UpdateServerProperties();

            playerSlot = PlayerHub.GetSlotForPlayer(joiningPlayerID);
            PlayerHub.SetPlayerPlatform(joiningPlayerID, joiningPlayerPlatform);
            PlayerHub.SetPlayerNickName(joiningPlayerID, joiningPlayerNickName);
            PlayerHub.SetPlayerBackendId(joiningPlayerID, joiningPlayerBackendId);

            GameHub.AddJoinedPlayer();

            // The joining client waits for its 0.4-second fade-out callback before loading.
            // JoinGame then runs inside this coroutine, so everything after it waits for the level
            // and board to be rebuilt.
            if (itsMe)
            {
                bool fadeComplete = false;
                gameContext.gameStateMachine.cameraFadeController.FadeOut(() => { fadeComplete = true; }, 0.4f);
                while (!fadeComplete)
                {
                    yield return null;
                }

                yield return JoinGame();
            }
            else
            {
                // Other clients only register the newcomer in the state machine, play a sound and
                // show a four-second message.
                gameContext.gameStateMachine.OnOtherPlayerJoinedGame(joiningPlayerID, playerSlot);

                MotherbrainAudio.PlayerConnected();
                GameUI.ShowCameraMessage(
                    string.Format(Singleton<Locale>.Instance.GetString("Ui/player/connection/joined"),
                        PlayerHub.GetFilteredPlayerNickName(joiningPlayerID)), 4f);
            }

            gameContext.characterSelectController.RefreshPartyDisplay(true);
            gameContext.cardShopController.RefreshPartyDisplay(true);
            gameContext.postGameController.RefreshPartyDisplay(true);
            gameContext.avatarController.UpdateHandVisibilityForAllPlayers();


            
            // Seeded with randomSeed, so the order of Next() calls fixes which value each queued
            // action receives. Calls inside LazySequenceNode lambdas draw only when those nodes
            // run. With two disconnected pieces, the two recreate actions take draws 1 and 2 right
            // away, and any UpdatePlayerHub from the ban check below takes draw 3. The fog and
            // board-piece actions draw later, in the order their nodes run.
            IRnd random = global::Utils.Rnd.Factory(randomSeed);




            //Reconnection code
            if (gameContext.reconnectController.TryGetDisconnectedPlayer(joiningPlayerAccountID,
                out DisconnectedPlayer data) && gameContext.gameStateMachine.GetCurrentGameState() != GameStates.PostGameState)
            {
                RG.Log("reconnect", "Rejoin with id: " + joiningPlayerAccountID);

                //recreating pieces can mess up turn order
                //if it is my turn, buffer the event to happen after my turn
                //re-establish piece control if it was lost due to disconnection  
                bool enqueueTurn = gameContext.pieceAndTurnController.IsPlayersTurn() && gameContext.gameStateMachine.GetCurrentGameState() != GameStates.ShoppingState;
                
                // Each saved piece gets a locally generated network id, its list index and the
                // enqueueTurn flag. The fog update and board-piece assignment are built lazily,
                // only once their nodes are reached.
                for (int i = 0; i < data.disconnectedPieces.Count; i++)
                {
                    Piece disconnectedPiece = data.disconnectedPieces[i];
                    int networkID = NetworkIDController.GenerateLocalNetworkID();
                    sequences.AddSequence(new BoardgameActionRecreateReconnectedPlayerPiece(gameContext, joiningPlayerAccountID, joiningPlayerID, networkID, i, enqueueTurn, random.Next()));
                    sequences.AddSequence(new LazySequenceNode(() => new BoardgameActionUpdateFog(gameContext, random.Next())));
                    sequences.AddSequence(new LazySequenceNode(() => new BoardGameActionSetPlayerBoardPiece(gameContext, joiningPlayerID, disconnectedPiece.boardPieceId, random.Next())));
                }
                // The disconnected entry is removed only in a queued node. JoinGame, which has
                // already finished by then, therefore still saw it when counting previous pieces.
                sequences.AddSequence(new LambdaSequenceNode(() =>
                {
                    gameContext.reconnectController.RemoveDisconnectedPlayer(joiningPlayerAccountID);
                }));
            }
            // The ban check runs whether or not the player was reconnecting.
            if (gameContext.reconnectController.PlayerIsBanned(joiningPlayerAccountID, out string bannedByAccountId))
            {
                RG.Log("Joining player is on banned list! Kick!");
                sequences.AddSequence(new BoardGameActionUpdatePlayerHub(gameContext, random.Next()));
                
                // JustPop is chosen only on the master client whose own account placed the ban.
                // Every other case uses Kick.
                KickPlayerMode mode = bannedByAccountId.Equals(gameContext.playerDataController.GetAccountID(),
                        StringComparison.Ordinal) &&
                                      gameContext.networkController.IsMasterClient
                    ? KickPlayerMode.JustPop
                    : KickPlayerMode.Kick;
                
                sequences.AddSequence(new LazySequenceNode(() =>
                    new BoardgameActionKickPlayer(gameContext, joiningPlayerID, mode)));
            }

            // Runs last on the joining client, after the level has loaded and the actions above
            // are queued.
            if (itsMe)
            {
                gameContext.userBlocking.LeaveCurrentRoomIfThereIsSomeoneBlockedByMe();
            }
        }

        /// <summary>
        /// Writes, in order: GameHub, PlayerHub, the game state as an int, the level name, a
        /// length-prefixed piece-and-turn blob, NetworkIDController and, when present, the PvP
        /// session. ReadData reads the PvP part only when its own client has a PvP session, so
        /// sender and receiver have to agree on whether one exists.
        /// </summary>
        public byte[] SerializeData()
        {
            MemoryStream memoryStream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memoryStream);

            string levelToLoad = "";
            var gameState = gameContext.gameStateMachine.GetCurrentGameState();
            byte[]
                serializedGameState =
                    new byte[0]; // Defining array here so null is never returned when we serialize Pieceandturn controller

            // In the post-game state the level name stays empty and the blob stays empty, so a
            // length of 0 is written.
            if (gameContext.gameStateMachine.GetCurrentGameState() != GameStates.PostGameState)
            {
                levelToLoad = gameContext.levelManager.currentlyLoadedScene;
                serializedGameState = gameContext.pieceAndTurnController.SerializeGameState();
            }


            GameHub.SerializeTo(writer);
            PlayerHub.SerializeTo(writer);
            writer.Write((int) gameState);
            writer.Write(levelToLoad);
            writer.Write(serializedGameState.Length);
            writer.Write(serializedGameState);
            NetworkIDController.Serialize(writer);
            gameContext.gameStateMachine.RoomSession?.PvpSession?.SerializeTo(writer);

            return memoryStream.ToArray();
        }

        public void ReadData(BinaryReader binaryReader)
        {
            GameHub.DeserializeFrom(binaryReader);
            PlayerHub.DeserializeFrom(binaryReader);

            activeGameState = (GameStates) binaryReader.ReadInt32(); // what point in the game are we in?
            levelToLoad = binaryReader.ReadString(); // if we're in a level, which one?
            int gameStateLength = binaryReader.ReadInt32();
            gameState = binaryReader.ReadBytes(gameStateLength);

            NetworkIDController.Deserialize(binaryReader);
            gameContext.gameStateMachine.RoomSession?.PvpSession?.DeserializeFrom(binaryReader);
        }

        public IEnumerator JoinGame()
        {
            // In the post-game states no level is loaded and no board is recovered. The state
            // machine is only told that the local player joined.
            NetworkIDController.RequestUpdate();

            if (activeGameState == GameStates.PostGameState || activeGameState == GameStates.PVPPostGameState)
            {
                GameHub.SetGameMode(GameHub.GetGameMode);
                gameContext.gameStateMachine.OnLocalPlayerJoinedGame(joiningPlayerID, playerSlot, activeGameState);
                yield break;
            }

            gameContext.levelManager.lastKnownLevelToLoad = levelToLoad;

            // The scene is reloaded only when it differs from the one already loaded, and
            // currentlyLoadedScene is updated after the load completes.
            if (gameContext.levelManager.currentlyLoadedScene != levelToLoad)
            {
                yield return coroutineRunner.StartCoroutine(gameContext.levelManager.LoadSceneAsync(levelToLoad));
                gameContext.levelManager.currentlyLoadedScene = levelToLoad;
            }

            // wait a couple of frames so the pieces and materials and Updates and stuff can do theirs
            yield return null;
            // Light probes are re-tetrahedralized one frame after loading so that probes from the
            // newly loaded scene are included.
            LightProbes.Tetrahedralize();
            yield return null;
            gameContext.shaderWarmup.WarmupShaders(MotherbrainSceneUtil.GetLoadedScenesCombination());

            // The board model is built from the level grid before RecoverGameState, so the
            // serialized pieces are restored onto the right tiles.
            LevelGrid currentLevelGrid = gameContext.levelRegistry.GetGridByLevelName(levelToLoad);
            TileSet set = currentLevelGrid.CreateTileSet();
            gameContext.boardModel.SetData(set);
            LevelSceneReferences sceneRefs = gameContext.levelManager.SetupSceneReferences(levelToLoad);

            gameContext.levelManager.InitializeAllNonSerializedData(gameContext.boardModel, currentLevelGrid);

            gameContext.ambientEventController.StopAllEvents();
            gameContext.ambientEventController.ResetAllEvents();

            gameContext.pieceAndTurnController.RecoverGameState(gameState);

            // Level entries are created here if the scene references lack them, because
            // ShowCharacterSelect reads sceneRefs.levelEntry.
            if (sceneRefs.levelEntry == null)
            {
                sceneRefs.SetupLevelEntries(gameContext.boardModel);
            }

            // The count comes from the reconnect list, whose entry is removed only later by the
            // queued node.
            int numPreviousPieces = 
                gameContext.reconnectController.TryGetDisconnectedPlayer(joiningPlayerAccountID,
                    out DisconnectedPlayer data)
                    ? data.disconnectedPieces.Count
                    : 0;
            // Character select opens only outside PvP, and only while fewer heroes are saved than
            // the control type needs. If two heroes are needed and one piece was saved, it opens.
            // If two were saved, it does not.
            bool heroSlotsAreFilled = numPreviousPieces >= GameHub.NumHeroesForControlType;
            bool isPVP = GameHub.GetGameMode == GameHub.GameMode.PVP;
            if (!heroSlotsAreFilled && isPVP == false)
            {
                ShowCharacterSelect(sceneRefs, numPreviousPieces);
            }

            gameContext.pieceAndTurnController.OnLevelLoaded();

            StartupSingleInstanceBehaviour<Player>.Instance.OnLevelLoaded();

            Debug.Log("I joined the game! gamestate is: " + activeGameState);

            if (activeGameState == GameStates.PlayingState && isPVP && MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                GlobalCanvasSystem.SetState(NonVrCanvasState.Playing);
                gameContext.nonVr.cameraBehaviour.EnablePVPSpectatorMode();
            }
            
            gameContext.gameStateMachine.OnLocalPlayerJoinedGame(joiningPlayerID, playerSlot, activeGameState);

            // Set after the local join is reported, just before the new floor is announced to the
            // piece-and-turn controller.
            GameHub.trackAndSaveCheckAfterGameHubSync = true;
            gameContext.pieceAndTurnController.NotifyNewAdventureFloorLoaded();
        }

        private void ShowCharacterSelect(LevelSceneReferences sceneRefs, int numPreviousPieces)
        {
            // The slot wraps modulo 4. With five player pieces already on the board, the entry for
            // slot 1 is used.
            int slotForPlayer =
                gameContext.pieceAndTurnController.GetNumberOfPlayerPieces() % 4;
            var entry = sceneRefs.levelEntry.SetCurrentPlayerSlot(slotForPlayer);
            gameContext.characterSelectController.ShowCharacterSelect(entry.Tile, entry.RotationY,
                gameContext.dreadModel.DreadModeId, sceneRefs.LevelSpawnRoot, numPreviousPieces);
        }
    }
}
