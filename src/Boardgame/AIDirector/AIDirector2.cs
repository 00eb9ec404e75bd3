/*
 * Runs the enemy director for each level, round and enemy turn, and does nothing while the static
 * IsEnabled flag is off or brain tests are running. Init builds one AIDirectorContext holding a
 * spawn zone model, spawner and data helper, so it must run before the other entry points, which
 * all read that context. Each entry point runs the same cycle: PrepareSpawner, let
 * AIDirectorController2 queue pieces, then read them with GetPiecesToSpawn. Level loading and
 * visibility prediction return the queued pieces to the caller, while round and enemy-turn updates
 * spawn them at once. Save state is the spawn zone model, the state data and the monster deck, in
 * that order.
 */
using Boardgame.Board.HeatMaps;
using Boardgame.LayerCake;
using Prototyping;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Utils;

namespace Boardgame.AIDirector
{

    public class AIDirector2 : StartupBehaviour, IGameStateSerializable
    {

        public const string LOG_TAG = "AIDirector2";

        AIDirectorContext aiDirectorContext;
        AIDirectorController2 controller;
        /// <summary>
        /// Static and false by default, so every spawning entry point stays inert until some code
        /// sets it; OnLevelEnded and OnFogAndSpawnUpdated do not check it.
        /// </summary>
        public static bool IsEnabled = false;

        public AIDirectorController2 DEBUGONLY_getController() { return controller; }
        public AIDirectorContext DEBUGONLY_getDirectorContext() { return aiDirectorContext; }

        public override void InternalSetup()
        {
        }

        public override void Init()
        {
            aiDirectorContext = new AIDirectorContext()
            {
                gameContext = gameContext,
                spawnZoneModel = new AIDirectorSpawnZoneModel(),
                spawner = new AIDirectorSpawner(),
                dataHelper = new AIDirectorDataHelper(gameContext)
            };


            controller = new AIDirectorController2();
        }

        public SpawnZone[] SpawnZones { get { return aiDirectorContext.spawnZoneModel.GetAllZones(); } }

        /// <summary> When entering level, call this BEFORE spawning level pieces. This allows the ai director to do modifications to loaded pieces.  </summary>
        public List<PieceSpawnSettings> PrepareLoadNewLevel(
            LevelDefinition levelDefinition,
            int levelIndex,
            int floorIndex,
            ZoneSet zoneSet,
            LevelHeatMaps levelHeatMaps,
            ref Board.TransientBoardState boardState,
            IRnd rng)
        {
            if (MotherbrainGlobalVars.isRunningBrainTests || !IsEnabled)
            {
                // An empty list lets the caller load the level with no director changes.
                return new List<PieceSpawnSettings>();
            }

            RG.Log(LOG_TAG, "PrepareLoadNewLevel, level: " + levelIndex + ", floor: " + floorIndex);

            // PrepareSpawner always runs before the controller queues pieces, and GetPiecesToSpawn
            // reads them afterwards.
            aiDirectorContext.spawner.PrepareSpawner();
            aiDirectorContext.spawnZoneModel.OnNewLevel(gameContext, zoneSet, levelHeatMaps);
            // The level-specific overrides last only for the controller call below, and the
            // parameterless overload after it clears them.
            aiDirectorContext.dataHelper.OverrideDataDuringLevelLoad(
                levelIndex,
                floorIndex,
                levelHeatMaps,
                levelDefinition,
                levelDefinition.sceneName);

            // boardState is passed by ref, so changes the controller makes reach the caller's
            // board state.
            controller.PrepareLoadNewLevel(aiDirectorContext, ref boardState, rng);

            aiDirectorContext.dataHelper.OverrideDataDuringLevelLoad(); //force reset
            UpdateDebug();

            // Returned rather than spawned, unlike the round and enemy-turn paths, which spawn
            // through InvokeAiDirectorControllerWithSetup.
            return aiDirectorContext.spawner.GetPiecesToSpawn();
        }

        public void OnLevelEnded()
        {
            RG.Log(LOG_TAG, "OnLevelEnded");
        }

        public void OnNewRoundStarted(int roundNumber, IRnd rng)
        {
            if (MotherbrainGlobalVars.isRunningBrainTests || !IsEnabled)
            {
                return;
            }

            RG.Log(LOG_TAG, "OnNewRoundStarted round " + roundNumber + ", floorIndex: " + aiDirectorContext.dataHelper.GetCurrentPlayableFloorIndex());
            InvokeAiDirectorControllerWithSetup(() =>
            {
                controller.OnNewRoundStarted(aiDirectorContext, roundNumber, rng);
            });
        }

        //Spawns new monsters! no exceptions
        public void OnEnemiesTurnStarted(int roundNumber, IRnd rng)
        {
            if (MotherbrainGlobalVars.isRunningBrainTests || !IsEnabled)
            {
                return;
            }
            RG.Log(LOG_TAG, "OnEnemiesTurnStarted round " + roundNumber);

            // A fresh transient snapshot of the current board, which the controller may change
            // through ref.
            var boardState = Boardgame.Board.TransientBoardState.CreateTransientBoardState(
                gameContext.boardModel, aiDirectorContext.gameContext.pieceAndTurnController);

            InvokeAiDirectorControllerWithSetup(() =>
            {
                controller.OnEnemiesTurnStarted(aiDirectorContext, roundNumber, rng, ref boardState);
            });

            //HACKHACK: zoneDiscovery can spawn new monsters that we havent calculate vissibility for yet
            //calculate fow here again
            var visibilityCalculator = FogOfWar.GetFogOfWarVisibilityCalculator(
                aiDirectorContext.gameContext.pieceAndTurnController,
                aiDirectorContext.gameContext.boardModel, 
                30);

            //if any monster is in player vis and not awake -> wake it up
            foreach (var piece in aiDirectorContext.gameContext.pieceAndTurnController.Pieces(
                PieceAndTurnController.SearchPiece.TurnQueue))
            {
                // Only creatures that are in the turn queue, have an AI and are still asleep are
                // woken, and only when their cell is visible.
                if (piece.IsCreature()
                    && piece.pieceAI != null
                    && !piece.pieceAI.memory.isAwake
                    && visibilityCalculator.IsVisible(piece.gridPos))
                {
                    //Wake up monster!
                    RG.Log("HACK", "Wake up enemy "+piece);
                    piece.pieceAI.memory.WakeUp();
                }
            }
        }

        /// <summary>
        /// Shared cycle for in-level updates: prepare the spawner, run the controller callback,
        /// then spawn whatever it queued. SpawnPieces is skipped when the list is empty.
        /// </summary>
        void InvokeAiDirectorControllerWithSetup(System.Action controllerUpdate)
        {
            if (!IsEnabled)
            {
                return;
            }

            aiDirectorContext.spawner.PrepareSpawner();
            controllerUpdate(); //invoke work!

            var spawnSettings = aiDirectorContext.spawner.GetPiecesToSpawn();
            if (spawnSettings.Count > 0)
            {
                gameContext.pieceAndTurnController.SpawnPieces(spawnSettings);
            }

            UpdateDebug();
        }

        public List<PieceSpawnSettings> PredictVisibilityUpdated(IRnd rng, PieceAndTurnController pieceAndTurnController)
        {
            if (!IsEnabled)
            {
                return new List<PieceSpawnSettings>();
            }

            // Discovery runs only when the visible-zone hash changed. The check also updates the
            // zone model, so a second call with no new visibility returns an empty list.
            if (!UpdateSpawnzonesVisibility(gameContext))
            {
                return new List<PieceSpawnSettings>(0);
            }

            RG.Log(LOG_TAG, "PredictVisibilityUpdated!");
            // Built from the pieceAndTurnController argument rather than the one in gameContext,
            // so callers can predict against another controller.
            var aiDirectorTransientState = Board.TransientBoardState.CreateTransientBoardState(
                gameContext.boardModel, pieceAndTurnController);

            aiDirectorContext.spawner.PrepareSpawner();
            controller.TryDiscoverZones(aiDirectorContext, rng, ref aiDirectorTransientState);

            UpdateDebug();

            return aiDirectorContext.spawner.GetPiecesToSpawn();
        }

        public void OnFogAndSpawnUpdated(GameContext gameContext)
        {
            // The result is ignored. This only brings zone visibility up to date, so a later
            // PredictVisibilityUpdated reacts only to changes made after this call.
            UpdateSpawnzonesVisibility(gameContext);
        }

        /// <summary>
        /// Returns true when processing visibility changed the visible-zone hash. Equal hashes
        /// before and after count as no change.
        /// </summary>
        bool UpdateSpawnzonesVisibility(GameContext gameContext)
        {
            int visStateHash = aiDirectorContext.spawnZoneModel.GetVisibleZonesHash();
            aiDirectorContext.spawnZoneModel.ProcessZonesVisibilityChanged(gameContext);
            int visStateHashAfter = aiDirectorContext.spawnZoneModel.GetVisibleZonesHash();

            RG.Log(LOG_TAG, $"Process visUpdate, hash before '{visStateHash}', after '{visStateHashAfter}', same: {(visStateHash == visStateHashAfter)}");
            return visStateHash != visStateHashAfter;
        }

        void UpdateDebug()
        {

        }

        void ClearDebug()
        {


        }

        #region SAVE

        /// <summary>
        /// DeserializeFrom(BinaryReader) must read these in the same order: zone model, state data,
        /// monster deck.
        /// </summary>
        public void SerializeTo(GameStateBinaryWriter writer)
        {
            writer.Serialize(aiDirectorContext.spawnZoneModel);
            writer.Serialize(aiDirectorContext.stateData);

            writer.Serialize(aiDirectorContext.monsterDeck);


        }
    
        public byte[] GetSerializedState()
        {
            GameStateBinaryWriter writer = new GameStateBinaryWriter(this, false);
            return writer.ToArray();
        }
        public void DeserializeFrom(byte[] fullState)
        {
            // Wraps the bytes in a MemoryStream so the reader-based overload can restore them.
            BinaryReader reader = new BinaryReader(new MemoryStream(fullState));
            DeserializeFrom(reader);
        }

        public void DeserializeFrom(BinaryReader reader)
        {
            aiDirectorContext.spawnZoneModel.DeserializeFrom(reader);
            aiDirectorContext.stateData.DeserializeFrom(reader);
            // The deck is replaced with a new instance, while the zone model and state data are
            // filled in place.
            aiDirectorContext.monsterDeck = MonsterDeck.Deseralize(reader);
        }
        #endregion

    }
}
