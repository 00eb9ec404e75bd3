using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Boardgame.Audio;
using Boardgame.Board;
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using Boardgame.Data;
using Boardgame.LevelLoading;
using Boardgame.Networking;
using Boardgame.Sequence;
using Photon.Pun;
using Utils;

namespace Boardgame.BoardgameActions
{
    /// <summary>A BoardgameAction that makes the boardgame proceed to the next level.</summary>
	public class BoardGameActionGoToNextLevel : BoardgameAction
    {
        /// <summary>Determines how we decide what scene to move to.</summary>
        public enum LoadMode
        {
            /// <summary>Load the next level of the level sequence.</summary>
            NextLevel = 0,
            /// <summary>Restart current level</summary>
            Restart = 1,
            /// <summary>Load the last shop level of the level sequence.</summary>
            LastShop = 2,
            /// <summary>Load the level at a specified index of the level config.</summary>
            SpecificIndex = 3,
        }
        /// <summary>Name of the new level</summary>
        private string newLevel;
        /// <summary>
        /// pieces belonging to both players and that are alive
        /// - not to intended to respawn dead pieces
        /// - used once the respawn of both static and movable pieces are done
        /// </summary>
        public List<PieceAndTurnController.PieceAndPlayer> previousPlayerPieces;
        /// <summary>
        /// pieces belonging to both players that are dead
        /// - should respawn these in-place of the killed player's units
        /// - referenced for checking in BoardGamePlacePiece if the chosen piece is dead
        /// </summary>
        public List<PieceAndTurnController.PieceAndPlayer> previousDeadPieces;
        /// <summary>MapCode ID, Network pieceId to set in the newly spawned ones</summary>
        public Dictionary<int, int> staticBoardPieceIDs;
        /// <summary>
        /// new pieces to spawn on the newly loaded level
        /// </summary>
        private List<PieceSpawnSettings> piecesToSpawnOnNextLevel;
        private LevelManager levelManager;
        private readonly GameContext gameContext;
        private int randomSeed;
        private LoadMode loadMode;
        private int customLevelIndex;
        private const string LOG_CAT = "BoardGameActionGoToNextLevel";
        /// <summary>
        /// Instantiate the instance and add it to the processing queue
        /// </summary>
        public BoardGameActionGoToNextLevel(GameContext gameContext, int randomSeed, bool unitTest, LoadMode loadMode, int customLevelIndex = -1)
        {
            this.gameContext = gameContext;
            this.randomSeed = randomSeed;
            this.loadMode = loadMode;
            this.customLevelIndex = customLevelIndex;
            levelManager = gameContext.levelManager;
            previousPlayerPieces = new List<PieceAndTurnController.PieceAndPlayer>();
            previousDeadPieces = new List<PieceAndTurnController.PieceAndPlayer>();
            staticBoardPieceIDs = new Dictionary<int, int>();
            piecesToSpawnOnNextLevel = new List<PieceSpawnSettings>();

            if (!unitTest)
            {
                gameContext.cardHandController.HideCardHandAndCardInHand();
                // Runs first so every client holds the same level name, pieces and network IDs
                // before any unloading or loading starts.
                AddSequence(new CoroutineSequenceNode(WaitForGameState(customLevelIndex)));

                AddSequence(new LambdaSequenceNode(
                    delegate()
                    {
                        MotherTracker.TrackEndOfLevel(
                            gameContext.pieceAndTurnController.GameOver
                            ? MotherTracker.EndOfGameContext.Victory
                            : MotherTracker.EndOfGameContext.LeaveGame);
                    }));

                // Captured while the constructor runs, before the level changes, so the round
                // count of the level being left is the one recorded.
                GameHub.UpdatePreviousTotalTurnNumber(gameContext.pieceAndTurnController.CurrentRound);

                // Queued after the game-state wait, so it only runs once ReadData has filled the
                // fields it uses, including newLevel.
                AddSequence(new CoroutineSequenceNode(StartNextLevel(customLevelIndex)));
            }

        }

        /// <summary>
        /// Wait for a master client to send the game state, deserialize it and make it go on
        /// </summary>
        public IEnumerator WaitForGameState(int customLevel = -1)
        {
            // Only the master client builds and sends the state, and at most once, because
            // SerializeData allocates network IDs and has to run a single time.
            var sentGameState = false;
            byte[] data = gameContext.serializableEventQueue.GetGameStateData(this.randomSeed);
            // Every client, the master included, waits for the queue to hand back the data under
            // this random seed, so all of them read the same bytes.
            while (data == null)
            {
                if (!sentGameState && gameContext.networkController.IsMasterClient)
                {
                    var serializedData = this.SerializeData(customLevel);
                    gameContext.serializableEventQueue.SynchronizeGameStateInBoardGameAction(this.randomSeed, serializedData);
                    sentGameState = true;
                }

                // move to next frame
                yield return null;
                data = gameContext.serializableEventQueue.GetGameStateData(this.randomSeed);
            }

            // Deserialization is shared by every client, so the master also takes its state from
            // the synced bytes and not from its own local values.
            using var memoryStream = new System.IO.MemoryStream(data);
            using var reader = new System.IO.BinaryReader(memoryStream);
            this.ReadData(reader);
        }

        /// <summary>
        /// Serializes data about this boardgame action that must be shared across the network
        /// </summary>
        public byte[] SerializeData(int customLevel = -1)
        {
            // Restart, and any mode not listed, falls to the default arm and reloads the current
            // level. SpecificIndex with -1 behaves like NextLevel.
            var newLevelName = this.loadMode switch
            {
                LoadMode.NextLevel  => this.gameContext.levelManager.GetLevelSequence().GetNextLevelName(),
                LoadMode.LastShop   => this.GetLastShopLevel(),
                LoadMode.SpecificIndex => customLevel != -1
                    ? this.gameContext.levelManager.GetSpecificLevelFromConfig(customLevel)
                    : this.gameContext.levelManager.GetLevelSequence().GetNextLevelName(),
                _ => this.gameContext.levelManager.GetCurrentLevel()
            };

            // Set the last known level to the one we are about to load to manage to change level if the player crash and reconnect
            this.gameContext.levelManager.lastKnownLevelToLoad = newLevelName;

            // The grid and tile set of the target level are needed here, before it loads, so spawn
            // settings can be computed for it and sent.
            var newLevelGrid = this.gameContext.levelRegistry.GetGridByLevelName(newLevelName);
            var tileSet = newLevelGrid.CreateTileSet();

            // Gather pieces to preserve
            var playerPieces = this.gameContext.pieceAndTurnController.GetPiecesToPreserveNextToLevel();
            var deadPlayerPieces = this.gameContext.pieceAndTurnController.GetDeadPlayerPieces();

            // define the mapCode IDs of static pieces
            var staticBoardPieceIDs =
                this.gameContext.levelManager.GenerateNetworkIDsForStaticBoardPieces(newLevelGrid);

            // gather the pieces to spawn on the next level
            // A restart computes the spawns of the level it reloads. In the other modes the next
            // level number is the current sequence index plus one, so it can differ from the level
            // actually picked for LastShop or SpecificIndex.
            var nextLevelNumber = gameContext.levelManager.GetLevelSequence().CurrentLevelIndex + (loadMode == LoadMode.Restart ? 0 : 1);
            var floorIdx = gameContext.levelManager.FloorIndexFromLevelIndex(nextLevelNumber);
            bool nextLevelIsBossLevel = gameContext.levelManager.IsBossLevel(nextLevelNumber);
            var piecesToSpawn =  gameContext.levelManager.GetPiecesToSpawnOnNewLevel(
                GameHub.GetGameMode, newLevelName, newLevelGrid, tileSet, gameContext.gameDataAPI,
                floorIdx, nextLevelNumber, nextLevelIsBossLevel);

            // allocate networkIds for the pieces to spawn
            for (int i = 0; i < piecesToSpawn.Count; i++)
            {
                // Network IDs come from the master client alone, so spawned pieces get matching
                // IDs on every client.
                piecesToSpawn[i].SetNetworkId(gameContext.networkController.AllocateNetworkID());
            }

            // get the serialized AI state
            var aiSerialized = gameContext.aiDirector2.GetSerializedState();

            // serialize all before adding them to the event
            var memoryStream = new System.IO.MemoryStream();
            var writer = new System.IO.BinaryWriter(memoryStream);
            var binaryWriter = GameStateBinaryWriter.GetDecoratedWriter(writer);

            // The write order here is the wire format. ReadData reads in exactly this order, so a
            // field added on one side has to be added on the other at the same place.
            writer.Write((int) loadMode);
            writer.Write(newLevelName);
            writer.Write(deadPlayerPieces.Count);
            for (int i = 0; i < deadPlayerPieces.Count; i++)
            {
                writer.Write(deadPlayerPieces[i].playerId.Value);
                binaryWriter.Serialize(deadPlayerPieces[i].piece);
            }
            writer.Write(playerPieces.Count);
            for (int i = 0; i < playerPieces.Count; i++)
            {
                writer.Write(playerPieces[i].playerId.Value);
                binaryWriter.Serialize(playerPieces[i].piece);
            }
            writer.Write(staticBoardPieceIDs.Count);
            foreach (var element in staticBoardPieceIDs)
            {
                writer.Write(element.Key);
                writer.Write(element.Value);
            }
            writer.Write(piecesToSpawn.Count);
            for (int i = 0; i < piecesToSpawn.Count; i++)
            {
                piecesToSpawn[i].SerializeTo(writer);
            }
            // The AI state is written with its length first so the reader knows how many bytes to
            // take.
            var serializedSize = aiSerialized.Length;
            writer.Write(serializedSize);
            writer.Write(aiSerialized, 0, serializedSize);

            return memoryStream.ToArray();
        }

        public void ReadData(System.IO.BinaryReader binaryReader)
        {
            // loadMode is taken from the wire so every client follows the mode the master
            // serialized.
            this.loadMode = (LoadMode)binaryReader.ReadInt32();
            this.newLevel = binaryReader.ReadString();
            var deadPlayerPieceCount = binaryReader.ReadInt32();
            for (int i = 0; i < deadPlayerPieceCount; i++)
            {
                var piece = new PieceAndTurnController.PieceAndPlayer();
                piece.playerId = new PlayerId(binaryReader.ReadInt32());
                piece.piece = Piece.Deserialize(binaryReader, this.gameContext.gameDataAPI);
                this.previousDeadPieces.Add(piece);
            }
            var playerPieceCount = binaryReader.ReadInt32();
            for (int i = 0; i < playerPieceCount; i++)
            {
                var piece = new PieceAndTurnController.PieceAndPlayer();
                piece.playerId = new PlayerId(binaryReader.ReadInt32());
                piece.piece = Piece.Deserialize(binaryReader, this.gameContext.gameDataAPI);
                this.previousPlayerPieces.Add(piece);
            }
            var staticBoardPieceCount = binaryReader.ReadInt32();
            for (int i = 0; i < staticBoardPieceCount; i++)
            {
                var key = binaryReader.ReadInt32();
                var value = binaryReader.ReadInt32();
                // Dictionary.Add throws on a duplicate key, so the keys written by the master must
                // be unique.
                this.staticBoardPieceIDs.Add(key, value);
            }
            var piecesToSpawnCount = binaryReader.ReadInt32();
            for (int i = 0; i < piecesToSpawnCount; i++)
            {
                var pieceSpawnSetting = PieceSpawnSettings.DeserializeFrom(binaryReader);
                this.piecesToSpawnOnNextLevel.Add(pieceSpawnSetting);
            }

            var serializedAiSize = binaryReader.ReadInt32();
            byte[] serializedAiState = binaryReader.ReadBytes(serializedAiSize);
            this.gameContext.aiDirector2.DeserializeFrom(serializedAiState);
        }

        public IEnumerator StartNextLevel(int index = -1)
        {
            // Unloading waits until the fade-out callback has fired, so the swap stays hidden
            // behind a black screen.
            var fadingOut = true;
            gameContext.cameraFadeController.FadeOut(() =>
            {
                fadingOut = false;
            });
            while (fadingOut)
                yield return null;

            // unload the current level & additional ones included (lighting, etc.)
            var currentScene = gameContext.levelManager.GetCurrentLevel();
            // An empty current scene name skips the unload, which covers the case where no level
            // is loaded yet.
            if (!string.IsNullOrEmpty(currentScene))
            {
                yield return Prototyping.RG.StartCoroutine(this.UnloadPreviousLevel(currentScene));
            }

            // move the queue to the next level or shop
            switch (loadMode)
            {
                // The sequence advances here, after the unload, so it matches the level name
                // chosen in SerializeData.
                case LoadMode.NextLevel:
                    gameContext.levelManager.GetLevelSequence().MoveNext();
                    break;
                // If no shop level exists the sequence stays where it is, and newLevel is already
                // the current level from SerializeData, so the current level reloads.
                case LoadMode.LastShop:
                    MoveToLastLevelOfType(LevelDefinition.LevelType.Shop);
                    break;
                case LoadMode.SpecificIndex:
                    if (index != -1)
                    {
                        var nextLevelInConfig = gameContext.levelManager.GetSpecificLevelFromConfig(index);
                        levelManager.SpecifyNextLevel(nextLevelInConfig);
                        newLevel = nextLevelInConfig;
                        gameContext.levelManager.GetLevelSequence().MoveNext();
                    }
                    else
                    {
                        Prototyping.RG.LogError("Trying to move to unspecified index in levelsequence");
                    }
                    break;
            }
            // load new scene and initialize it
            LevelGrid newLevelGrid = gameContext.levelRegistry.GetGridByLevelName(newLevel);
            // The seeded random number generator keeps level setup the same on all clients.
            yield return Prototyping.RG.StartCoroutine(
                levelManager.LoadAndSetupLevel(this.newLevel, newLevelGrid, staticBoardPieceIDs,
                piecesToSpawnOnNextLevel, Rnd.Factory(this.randomSeed), gameContext.gameDataAPI));

            // Now that the next level is known, add tile effects to it
            gameContext.levelManager.GetCurrentLevelObject();
            gameContext.levelManager.GetFloorTileEffects(out var radiation, out var tileEffects);

            // Tile effects are added only when there is at least one effect and radiation is
            // positive.
            if (tileEffects.Count > 0 && radiation > 0)
            {
                foreach (var tileEffect in tileEffects)
                {
                    AddSequence(new BoardgameActionPopulateTileEffect(
                        gameContext, tileEffect, radiation, newLevelGrid, this.randomSeed));
                }
            }

            // Built after the load so free spawn points are checked against the new board.
            TransientBoardState boardState = TransientBoardState.CreateTransientBoardState(
                gameContext.boardModel, gameContext.pieceAndTurnController, -1);
            RespawnPreviousPieces(ref boardState);

            yield return null;

            gameContext.shaderWarmup.WarmupShaders(MotherbrainSceneUtil.GetLoadedScenesCombination());

            gameContext.pieceAndTurnController.OnLevelLoaded();
            Player.Instance.OnLevelLoaded();
            gameContext.cameraFadeController.FadeIn();

            bool isShopLevel = levelManager.GetCurrentLevelObject().levelDefinition.type == LevelDefinition.LevelType.Shop;

            // PVP goes to its shopping state no matter what type the level is.
            if (GameHub.GetGameMode == GameHub.GameMode.PVP)
            {
                gameContext.gameStateMachine.GoToPVPShoppingState();
            }
            else if (isShopLevel)
            {
                gameContext.gameStateMachine.GoToShoppingState();
                gameContext.pieceAndTurnController.NotifyNewShopFloorLoaded();
            }
            else
            {
                var currentLevelIndex = levelManager.GetLevelSequence().CurrentLevelIndex;
                MotherbrainAudio.SetCurrentAdventureConfig(GameHub.GameType);
                MotherbrainAudio.UpdateCurrentState(currentLevelIndex);
                // The audio key is the level index joined to the room code as text, so players in
                // the same room on the same level hear the same sound.
                MotherbrainAudio.PlayOnStateEnterSound(currentLevelIndex + PlayerHub.GetCurrentRoomCode());
                gameContext.gameStateMachine.GoToPlayingState();
                gameContext.pieceAndTurnController.NotifyNewAdventureFloorLoaded();
            }
        }

        private string GetLastShopLevel()
        {
            return GetLastSceneOfType(LevelDefinition.LevelType.Shop);
        }

        private string GetLastSceneOfType(LevelDefinition.LevelType levelType)
        {
            if (gameContext.levelManager.TryGetLastLevelIndexByType(levelType, out var index))
                return gameContext.levelManager.GetLevelSequence().GetSceneByIndex(index);
            Prototyping.RG.LogError(LOG_CAT, $"No level of type {levelType} found in LevelDefinition, returning current level instead.");
            return gameContext.levelManager.GetCurrentLevel();
        }

        private void MoveToLastShopLevel()
        {
            MoveToLastLevelOfType(LevelDefinition.LevelType.Shop);
        }

        // move sequence to latest level with matching type
        private void MoveToLastLevelOfType(LevelDefinition.LevelType levelType)
        {
            if (gameContext.levelManager.TryGetLastLevelIndexByType(levelType, out var shopIndex))
                gameContext.levelManager.GetLevelSequence().MoveTo(shopIndex);
            else
                Prototyping.RG.LogError(LOG_CAT, $"No level of type {levelType} found in LevelDefinition, will restart current level instead.");
        }

        private void MoveToSpecifiedIndex(int index)
        {
            gameContext.levelManager.GetLevelSequence().MoveTo(index);
        }

        private IEnumerator UnloadPreviousLevel(string currentScene)
        {
            gameContext.cardHandController.CancelCardGrab();
            gameContext.boardModel.ClearData();
            gameContext.tileHighlightController.ClearAllHighlights();
            gameContext.player.OnLevelUnloaded();
            gameContext.pieceAndTurnController.OnLevelUnloaded();
            gameContext.aiDirector2.OnLevelEnded();
            var asyncOp = MotherbrainSceneUtil.UnloadScene(currentScene);
            while (!asyncOp.isDone)
            {
                yield return null;
            }
            gameContext.levelManager.currentlyLoadedScene = "";
        }

        /// <summary>
        /// Puts surviving and dead pieces on the new level at level-entry slots. Each piece takes
        /// the next slot number in order.
        /// </summary>
        private void RespawnPreviousPieces(ref TransientBoardState boardState)
        {
            // respawn level entry pieces and move player pieces to them
            int currentPlayerSlot = 0;

            // iterate over all pieces
            // pieces without owner first, then alive and dead player pieces
            // respawn the pieces first in order to register them correctly in the transient board state
            var patches = previousPlayerPieces
                .Where(p => p.playerId == PlayerId.Invalid)
                .Concat(previousDeadPieces.Where(p => p.playerId == PlayerId.Invalid))
                .Concat(previousPlayerPieces.Where(p => p.playerId != PlayerId.Invalid))
                .Concat(previousDeadPieces.Where(p => p.playerId != PlayerId.Invalid));

            // container for storing pieces and their respective new rotations and positions
            var respawnedPieces = new Dictionary<Piece, (IntPoint2D position, float rotation)>();

            foreach (var pieceAndPlayer in patches)
            {
                var levelEntryPositionAndRotation =
                    gameContext.levelManager.currentLevelSceneReferences.levelEntry
                    .SetCurrentPlayerSlot(currentPlayerSlot++);

                var spawnPosition = levelEntryPositionAndRotation.Tile;
                // Searches out from the slot tile (4 is passed as the search parameter). If no
                // free tile is found, the piece stays on the slot tile.
                var legalTileRect = gameContext.boardModel.TryFindFreeSpawnPoint(new TileRect(spawnPosition),
                    4, boardState, TransientBoardState.Flag.LevelEntry);

                if (legalTileRect != TileRect.Invalid)
                    spawnPosition = legalTileRect.min;

                // The tile is marked as taken so the next piece's search skips it.
                boardState.MarkTileAsOccupied(spawnPosition);

                // Dictionary.Add throws if the same Piece instance shows up in both lists.
                respawnedPieces.Add(pieceAndPlayer.piece, (spawnPosition, levelEntryPositionAndRotation.RotationY));
            }
            foreach (var patch in previousPlayerPieces.Concat(previousDeadPieces))
            {
                var recreatedPiece = patch.piece;
                var pieceOwner = patch.playerId;

                // Every piece got a position in the loop above, so this lookup finds a key.
                var positionAndRotation = respawnedPieces[patch.piece];
                var recreatedPosition = positionAndRotation.position;
                var rotation = positionAndRotation.rotation;

                gameContext.levelManager.RecreatePieceOnNewLevel(recreatedPiece, pieceOwner, recreatedPosition, rotation, recreatedPiece.networkID);
            }
        }
    }
}
