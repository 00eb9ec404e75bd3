/*
 * Before a new game or a continued save is answered, picks the level sequence and starting level
 * and registers the sequence with the level manager. It then builds the level's grid and tile set,
 * works out static piece ids and the pieces to spawn, and gives each spawn a network id. Those
 * results and the AI director's serialized state are written onto the event. After the event
 * resolves, a fog update and then a game hub update are requested.
 */
using Boardgame.AIDirector;
using Boardgame.LevelLoading;
using Boardgame.Networking;

namespace Boardgame.SerializableEvents.CustomEventHandlers
{
    public class StartNewGameEventHandler : CustomEventHandler
    {
        private readonly ILevelRegistry levelRegistry;
        private readonly INetworkController networkController;
        private readonly AIDirector2 aiDirector2;
        private readonly LevelManager levelManager;
        private readonly IPieceConfigProvider pieceConfigProvider;

        /// <summary>
        /// Every dependency is taken from GameContext once, with gameDataAPI serving as the piece
        /// config provider.
        /// </summary>
        public StartNewGameEventHandler(GameContext gameContext)
        {
            this.levelRegistry = gameContext.levelRegistry;
            this.networkController = gameContext.networkController;
            this.aiDirector2 = gameContext.aiDirector2;
            this.levelManager = gameContext.levelManager;
            this.pieceConfigProvider = gameContext.gameDataAPI;
        }

        public override void BeforeResponse(SerializableEventQueue eventQueue, SerializableEvent serializableEvent)
        {
            SerializableEventStartNewGame response = (SerializableEventStartNewGame)serializableEvent;
            LevelSequence levelSequence;
            string levelName;
            // A new game keeps level and floor index at 0, so its boss check and spawn list use
            // the first level.
            int levelIndex = 0;
            int floorIndex = 0;

            // Only events that passed the cast above reach this test; this branch needs
            // SaveGameManager.instance.activeSave to be set.
            if (serializableEvent is SerializableEventContinueSavedGame)
            {
                levelSequence = SaveGameManager.instance.activeSave.LevelSequence;
                levelManager.SetLevelSequence(levelSequence);
                levelIndex = SaveGameManager.instance.activeSave.CurrentLevelIndex;
                floorIndex = levelManager.FloorIndexFromLevelIndex(levelIndex);
                levelName = levelSequence.GetSceneByIndex(levelIndex);
            }
            else
            {
                levelSequence = response.levelSequence;
                levelManager.SetLevelSequence(levelSequence);
                // A new game always starts at the sequence's first level.
                levelName = levelSequence.GetFirstLevelName();
            }

            LevelGrid levelGrid = levelRegistry.GetGridByLevelName(levelName);
            Boardgame.Board.TileSet tileSet = levelGrid.CreateTileSet();
            var staticBoardPieceIDs = levelManager.GenerateNetworkIDsForStaticBoardPieces(levelGrid);
            // The level and floor index are passed here and below so a saved game that resumes at a
            // later level gets that level's boss check and spawn list.
            bool spawnBoss = levelManager.IsBossLevel(levelIndex);
            var toSpawnOnLevelList = levelManager.GetPiecesToSpawnOnNewLevel(GameHub.GetGameMode,
                levelName,
                levelGrid,
                tileSet,
                pieceConfigProvider,
                floorIndex,
                levelIndex,
                spawnBoss);

            // Each spawn gets its own id from the network controller before the list is stored on
            // the event.
            foreach (var spawnData in toSpawnOnLevelList)
            {
                spawnData.SetNetworkId(networkController.AllocateNetworkID());
            }

            response.staticBoardPieceIDs = staticBoardPieceIDs;
            response.piecesToSpawnOnFirstLevel = toSpawnOnLevelList;
            response.aiDirectorBinaryState = aiDirector2.GetSerializedState();
        }

        public override void AfterResponse(SerializableEventQueue eventQueue, SerializableEvent serializableEvent)
        {
            eventQueue.SendEventRequest(new SerializableEventUpdateFog());
            eventQueue.SendEventRequest(new SerializableEventUpdateGameHub());
        }
    }
}
