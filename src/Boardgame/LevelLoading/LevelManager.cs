/*
 * Loads, sets up, tracks and unloads the additive scene that holds the current level, and answers
 * questions about where that level sits in the active level sequence. Generation runs in two
 * passes: GetPiecesToSpawnOnNewLevel builds the spawn list against a throwaway occupancy grid, and
 * LoadAndSetupLevel then loads the scene, installs the tile set into the shared board model,
 * spawns that list and fills the placeholder-derived data (throne, walls, hand positions, boss
 * eyes). UnloadSceneAsync tears the same state down in reverse. The level sequence, the board
 * model and currentLevelSceneReferences are the shared state that most queries read, so
 * SetLevelSequence must run before anything that reads the sequence.
 */
using System;
using Boardgame.BoardEntities.MadElvenKingHandHelpers;
using Prototyping;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Boardgame.Data;
using Boardgame.Board;
using Boardgame.Board.HeatMaps;
using Boardgame.LayerCake;
using Boardgame.PrefabRegistries;
using Boardgame.BoardPiece;
using Boardgame.NonVR.Ui;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.AI;
using Data.GameData;
using static GameHub;
using JetBrains.Annotations;
using Onboarding;
using Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;
using Debug = UnityEngine.Debug;
using Data;

namespace Boardgame.LevelLoading
{
    /// <summary>
    /// Runs as a StartupBehaviour: InternalSetup does nothing, and Init pulls the collaborators it
    /// needs from gameContext once that context exists.
    /// </summary>
    public class LevelManager : StartupBehaviour
    {
        /// <summary>
        /// Tag passed to RG.Log so load and unload timings can be filtered in the log.
        /// </summary>
        private const string LOG_TAG = nameof(LevelManager);

        public delegate void Callback();

        /// <summary>
        /// Raised at the very start of UnloadSceneAsync, before any board, player or piece state is
        /// cleared, so listeners still see the outgoing level.
        /// </summary>
        public static event Callback OnUnloadLevel;

        /// <summary>
        /// Name of the level scene loaded additively; set to "" after an unload, and compared in
        /// LoadAndSetupLevel to skip reloading the same scene.
        /// </summary>
        public string currentlyLoadedScene;

        /// <summary>
        /// Written at the start of every LoadAndSetupLevel call, before loading, so it holds the
        /// requested scene even if loading does not finish.
        /// </summary>
        [HideInInspector]
        public string lastKnownLevelToLoad; // Used to reload when entering from graveyard.

        /// <summary>
        /// Assigned only through SetLevelSequence; many queries below return a fallback when it is
        /// null, while others dereference it directly.
        /// </summary>
        LevelSequence levelSequence;
        Player player;

        public OnboardingManager onboardingManager;

        TileHighlightController tileHighlightController;

        POISpawnHelper poiSpawnHelper;

        /// <summary>
        /// One array of tile coordinates per town boss wall placeholder, rebuilt by
        /// LocateTownBossWallLocations on each level setup.
        /// </summary>
        public List<IntPoint2D[]> townBossWallConnectionLocations;
        
        /// <summary>
        /// Created in Init and refreshed from the level's placeholders on each setup, so the same
        /// instance can be held by callers across levels.
        /// </summary>
        IMadElvenKingHandChargePositionProvider madElvenKingHandChargePositionProvider;

        public GameObject bigElvenKingGameObject;
        /// <summary>
        /// Stays (-1, -1) after setup when the level has no throne placeholder.
        /// </summary>
        public IntPoint2D elvenThroneLocation;

        /// <summary>
        /// Uses null-conditional access, so before any scene references are parsed (or after they
        /// are cleared) this reports false instead of throwing.
        /// </summary>
        public bool IsOnboarding => currentLevelSceneReferences?.levelConfig != null &&
                                    currentLevelSceneReferences.levelConfig.levelType == LevelConfig.LevelType.Onboarding;

        /// <summary>
        /// Refilled in place on each setup, so a reference taken earlier sees the new level's
        /// positions.
        /// </summary>
        public List<IntPoint2D> MadElvenKingHandSmashPositions { get; private set; }

        // awake hasn't executed yet, so do nothing with this
        public override void InternalSetup()
        {
        }

        // this does execute after awake, so transfer any references you need (such as GameContext) from IN here TO wherever the usage actually is

        public override void Init()
        {
            // Cached here because the unload path calls player and tileHighlightController
            // directly and needs them resolved before the first level.
            player = gameContext.player;
            tileHighlightController = gameContext.tileHighlightController;

            // Starts with GameConfigType.None; the actual game config is applied later through
            // UpdatePOIsToSpawnForAdventure before POIs are generated or matched.
            poiSpawnHelper = new POISpawnHelper(gameContext.gameDataAPI, GameConfigType.None);
            madElvenKingHandChargePositionProvider =
                new MadElvenKingHandChargePositionProvider(gameContext.pieceAndTurnController);
        }

        public BoardModel BoardModel => gameContext.boardModel;

        public LevelSequence GetLevelSequence()
        {
            return levelSequence;
        }

        /// <summary>
        /// Returns Invalid rather than throwing when no sequence has been set yet.
        /// </summary>
        public LevelSequence.GameType GetCurrentGameType()
        {
            if (levelSequence == null)
            {
                return LevelSequence.GameType.Invalid;
            }

            return levelSequence.gameType;
        }

        /// <summary>
        /// Requires a level sequence; with none set this dereferences null.
        /// </summary>
        public string GetCurrentLevel()
        {
            return levelSequence.GetCurrentLevelSceneName();
        }

        public void SpecifyNextLevel(string name)
        {
            levelSequence.SetNextLevelName(name);
        }

        public string GetSpecificLevelFromConfig(int levelIndex)
        {
            return gameContext.levelSequenceConfiguration.GetLevelSelection(levelIndex);
        }


        /// <summary>
        /// Pairs two lookups: the level definition is found by the current scene name, while the
        /// sequence definition is found by the current index and game type, so the same scene can
        /// carry different sequence settings at different positions.
        /// </summary>
        public LevelSequenceConfiguration.Level GetCurrentLevelObject()
        {
            string levelName = levelSequence.GetCurrentLevelSceneName();
            int levelIndex = levelSequence.GetCurrentLevelIndex();
            LevelSequence.GameType gameMode = levelSequence.gameType;
            LevelSequenceConfiguration levelSetup = gameContext.levelSequenceConfiguration;

            LevelDefinition levelDefinition = levelSetup.GetLevelDefinition(levelName);
            SequenceDefinition sequenceDefinition = levelSetup.GetSequenceDefinition(levelIndex, gameMode);

            var result = new LevelSequenceConfiguration.Level {levelDefinition = levelDefinition, sequenceDefinition = sequenceDefinition};

            return result;
        }

        /// <summary>
        /// Returns 0 before the sequence starts; once started the result counts from 1, because
        /// FloorIndexFromLevelIndex includes the current level itself.
        /// </summary>
        public int CurrentFloorIndex()
        {
            if (levelSequence == null || !levelSequence.HasStarted)
            {
                return 0;
            }

            return FloorIndexFromLevelIndex(levelSequence.CurrentLevelIndex);
        }

        /// <summary>
        /// Falls back to Regular when no sequence is set, so callers get a usable type during
        /// startup.
        /// </summary>
        public LevelDefinition.LevelType GetCurrentLevelType()
        {
            if (levelSequence == null)
            {
                return LevelDefinition.LevelType.Regular;
            }

            var level = levelSequence.GetSceneByIndex(levelSequence.GetCurrentLevelIndex());
            return gameContext.levelSequenceConfiguration.GetLevelDefinition(level).type;
        }

        /// <summary>
        /// Scans from the last scene backwards so the highest matching index is returned;
        /// levelIndex stays -1 whenever the method returns false.
        /// </summary>
        public bool TryGetLastLevelIndexByType(LevelDefinition.LevelType levelType, out int levelIndex)
        {
            levelIndex = -1;
            if (levelSequence == null)
            {
                return false;
            }

            for (int i = levelSequence.GetNumberOfScenes() - 1; i >= 0; i--)
            {
                LevelDefinition levelDefinition = gameContext.levelSequenceConfiguration.GetLevelDefinition(levelSequence.GetSceneByIndex(i));
                if(levelDefinition.type == levelType)
                {
                    levelIndex = i;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Counts how many Regular or Boss levels occur up to and including levelIndex; other level
        /// types do not add a floor. Example: types Regular, X, Regular for indices 0..2 with
        /// levelIndex 2 gives 1, 1, 2 and returns 2. An index past the end counts every Regular and
        /// Boss level in the sequence.
        /// </summary>
        public int FloorIndexFromLevelIndex(int levelIndex)
        {
            int floorIndex = 0;
            for (int i = 0; i < levelSequence.GetNumberOfScenes(); ++i)
            {
                LevelDefinition levelDefinition = gameContext.levelSequenceConfiguration.GetLevelDefinition(levelSequence.GetSceneByIndex(i));

                if (levelDefinition.type == LevelDefinition.LevelType.Regular || levelDefinition.type == LevelDefinition.LevelType.Boss)
                { ++floorIndex; }

                // The break comes after the increment so the level at levelIndex itself is
                // counted.
                if (i == levelIndex)
                { break; }
            }

            return floorIndex;
        }

        /// <summary>
        /// Gathers every spawn point of every PVPUnitSpawner belonging to the team under the level
        /// assets; returns an empty list when the team has no spawner.
        /// </summary>
        public List<IntPoint2D> GetStartingPoints(Team team)
        {
            var components = currentLevelSceneReferences.levelAssets.GetComponentsInChildren<PVPUnitSpawner>();
            var allPointsForTeam = new List<IntPoint2D>();
            foreach (var pvpUnitSpawner in components)
            {
                if (pvpUnitSpawner.team == team)
                {
                    var pointsForTeam = pvpUnitSpawner.GetAllSpawnPoints(gameContext.boardModel);
                    allPointsForTeam.AddRange(pointsForTeam);
                }
            }

            return allPointsForTeam;
        }

        /// <summary>
        /// Returns the first spawner found for the team and throws when none exists, so a PVP level
        /// missing a team's spawner fails here at setup.
        /// </summary>
        public PVPUnitSpawner GetPVPUnitSpawner(Team team)
        {
            foreach (var pvpUnitSpawner in currentLevelSceneReferences.levelAssets.GetComponentsInChildren<PVPUnitSpawner>())
            {
                if (pvpUnitSpawner.team == team)
                {
                    return pvpUnitSpawner;
                }
            }

            throw new Exception($"No PVPUnitSpawner on Scene {currentlyLoadedScene} for Team {team}");
        }

        /// <summary>
        /// Requires a level sequence, since CurrentLevelIndex is read before the overload's null
        /// check.
        /// </summary>
        public bool IsBossLevel()
        {
            int levelIndex = levelSequence.CurrentLevelIndex;
            return IsBossLevel(levelIndex);
        }

        /// <summary>
        /// A level is the boss level only when it is the last scene of a sequence with at least two
        /// scenes; for five scenes that is index 4, and a one-scene sequence has none. The
        /// ForceBossLevel config flag overrides this and makes every index a boss level.
        /// </summary>
        public bool IsBossLevel(int levelIndex)
        {
            if (AlmeTo.Config.Bool("ForceBossLevel", false))
            {
                return true;
            }
            return (levelSequence != null) &&
                   (levelSequence.GetNumberOfScenes() >= 2) &&
                   (levelIndex == levelSequence.GetNumberOfScenes() - 1);
        }

        public bool AtLastLevel()
        {
            return levelSequence.CurrentLevelIsLastLevel;
        }

        public bool IsPlayingALevel()
        {
            return levelSequence.IsPlayingALevel;
        }

        /// <summary>
        /// Publishes the sequence's game config globally before storing the sequence;
        /// CreateLevelHeatmapsForLevel reads piece configs through that global.
        /// </summary>
        public void SetLevelSequence(LevelSequence seq)
        {
            MotherbrainGlobalVars.CurrentConfig = seq.gameConfig;
            levelSequence = seq;
        }

        /// <summary>
        /// Depends on GetCurrentLevelObject, so the sequence definition for the current index and
        /// game type must exist.
        /// </summary>
        public int ExpAmountForCompletingCurrentLevel()
        {
            LevelSequenceConfiguration.Level level = GetCurrentLevelObject();
            return level.sequenceDefinition.expForCompletion;
        }

        /// <summary>
        /// Only an exact empty string is replaced with the current scene; a null name is passed
        /// through, and UnloadSceneAsync then clears level state without unloading any scene.
        /// </summary>
        public void UnloadLevel(string sceneToUnload, [CanBeNull] Action onCompleteCallback)
        {
            if (sceneToUnload == "")
            {
                sceneToUnload = currentlyLoadedScene;
            }

            StartCoroutine(UnloadLevelCoroutine(sceneToUnload, onCompleteCallback));
        }

        /// <summary>
        /// The callback runs only after the whole unload coroutine, including the scene unload, has
        /// finished.
        /// </summary>
        IEnumerator UnloadLevelCoroutine(string sceneToUnload, [CanBeNull] Action onCompleteCallback)
        {
            yield return UnloadSceneAsync(sceneToUnload);
            onCompleteCallback?.Invoke();
        }

        /// <summary>
        /// Places the player's piece on the new level, carrying over the previous piece's id, team,
        /// network id and AI associated pieces, then re-applies level-dependent stats. A dead piece
        /// is first set back to health scale 1.0 and forceReset is passed to placement.
        /// </summary>
        public Piece RecreatePieceOnNewLevel(Piece prevPiece, PlayerId playerId, IntPoint2D startTile, float startRotY,
            int networkID = 0)
        {
            bool forceReset = false;
            if (prevPiece.GetHealth() <= 0) // if player is dead, revive her!!
            {
                prevPiece.effectSink.TrySetStatScaled(Stats.Type.Health, 1.0f);
                forceReset = true;
            }

            RG.Log($"Recreate piece {prevPiece} on tile {startTile}");
            
            Piece newPiece = gameContext.pieceAndTurnController.PlacePlayerPiece(playerId, startTile, startRotY,
                prevPiece.boardPieceId, prevPiece.Team, prevPiece, networkID, forceReset, prevPiece.pieceAI?.memory.AssociatedPieces);

            // Only pieces that both update fog of war and use the sequence's vision range take the
            // level override; every other piece is reset to its default range.
            if (newPiece.HasPieceType(DataKeys.PieceType.UpdateFogOfWar) && newPiece.HasPieceType(DataKeys.PieceType.UseLevelSequenceVisionRange))
            {
                int overrideVision = GetVisionRangeOverride();
                // BUGFIX: when traveling between levels with different vision range configurations, the client was
                // always ending up with the same vision value as the first level of the saved game (possibly due to
                // transmitting the old value through network and the wrong value on the next level being ignored).
                // Ensure that the player always sees their current vision range for the level, instead.
                if (overrideVision > 0)
                {
                    newPiece.SetVisionOverrideValue(overrideVision);
                }
            }
            else
            {
                newPiece.SetVisionRangeToDefault();
            }
            

            if (newPiece.HasPieceType(DataKeys.PieceType.RefillPotionsOnLevelTransition))
            {
                // Set health potions to max value
                newPiece.SetStatBaseValue(Stats.Type.HealthPotion, newPiece.GetStatMax(Stats.Type.HealthPotion));
            }


            // Runs last so the ability-disabled state reflects the health and stats adjusted
            // above.
            newPiece.UpdateAbilityDisabledOnStatusEffect();


            return newPiece;
        }

        /// <summary>
        /// Clears per-level state first and in this order: listeners, board data, highlights,
        /// player, pieces, scene references, AI director, then the onboarding manager. With a null
        /// or empty scene name it stops after clearing, which lets callers reset state without
        /// unloading a scene.
        /// </summary>
        public IEnumerator UnloadSceneAsync(string sceneName)
        {
            OnUnloadLevel?.Invoke();
            gameContext.boardModel.ClearData();
            tileHighlightController.ClearAllHighlights();
            player.OnLevelUnloaded();
            gameContext.pieceAndTurnController.OnLevelUnloaded();
            currentLevelSceneReferences.Clear();
            gameContext.aiDirector2.OnLevelEnded();
            if (onboardingManager != null)
            {
                onboardingManager.Destroy();
                onboardingManager = null;
            }

            if (string.IsNullOrEmpty(sceneName))
            {
                currentlyLoadedScene = "";
                yield break;
            }

            float before = Time.time;
            RG.Log(LOG_TAG, "Unload scene " + sceneName);
            // The unload is asynchronous; the coroutine polls it once per frame until it reports
            // done.
            AsyncOperation op = MotherbrainSceneUtil.UnloadScene(sceneName);
                
            while (!op.isDone)
            {
                yield return null;
            }
            
            // Time.time is in seconds, so 0.35 s becomes 350 ms here.
            int took = Mathf.RoundToInt((Time.time - before) * 1000f);
            RG.Log(LOG_TAG, "Level unload took " + took + " ms");
            
            // Cleared only after the unload finishes, so a coroutine that is stopped earlier
            // leaves the old name in place.
            currentlyLoadedScene = "";
        }

        /// <summary>
        /// On non-VR platforms it first hides the loading canvas and waits until it is no longer
        /// showing before starting the load.
        /// </summary>
        public IEnumerator LoadSceneAsync(string sceneName)
        {
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                var loadingCanvas = GlobalCanvasSystem.GetCanvasData(NonVrCanvasId.Loading);

                GlobalCanvasSystem.SetLoadingState(false);

                while (loadingCanvas.isShowing)
                    yield return null;
            }

            float before = Time.time;
            RG.Log(LOG_TAG, "####### START LOADING NEW SCENE '" + sceneName + "' ################\n");
            
            // Additive mode keeps already loaded scenes, so the previous level has to be unloaded
            // separately; this method does not update currentlyLoadedScene.
            AsyncOperation op = MotherbrainSceneUtil.LoadScene(sceneName, LoadSceneMode.Additive);
                
            while (!op.isDone)
            {
                yield return null;
            }
            
            int took = Mathf.RoundToInt((Time.time - before) * 1000f);
            RG.Log(LOG_TAG, "Level loaded, took " + took + " ms");
        }

        /// <summary>
        /// Load the level and do absolutely nothing else. 
        /// Used for cropCircle transitions that need the level loaded, but don't actually to the transition themselves.
        /// </summary>
        public IEnumerator LoadSingleLevelWithoutSetup(string levelName)
        {
            // Set before the load starts, so the name is already recorded while the scene is still
            // loading.
            currentlyLoadedScene = levelName;
            yield return StartCoroutine(LoadSceneAsync(levelName));
        }

        /// <summary>
        /// Runs the full setup of a level whose spawn list and static network ids were prepared
        /// beforehand. The steps are ordered: the tile set must be in the board model before tile
        /// coordinates are computed, scene references must be parsed before static pieces and POIs
        /// use them, and fog of war is updated only after every piece is spawned.
        /// </summary>
        public IEnumerator LoadAndSetupLevel(string sceneName, LevelGrid levelGrid, Dictionary<int, int> staticBoardPieceIDs,
            List<PieceSpawnSettings> piecesToSpawnOnNextLevel, IRnd rnd,
            IPieceConfigProvider pieceConfigProvider)
        {
            lastKnownLevelToLoad = sceneName;

            // Skips loading when the scene is already loaded, for example after
            // LoadSingleLevelWithoutSetup, and only reruns the setup steps.
            if (currentlyLoadedScene != sceneName)
            {
                yield return this.StartCoroutine(LoadSceneAsync(sceneName));
                currentlyLoadedScene = sceneName;
            }

            var tileSet = levelGrid.CreateTileSet();
            gameContext.boardModel.SetData(tileSet);

            SetupSceneReferences(sceneName);

            SetupStaticBoardPieces(currentLevelSceneReferences, staticBoardPieceIDs);

            // Spawning POIS and updating the level heatmaps occur as a single step since we need to know the positions of all POIs before we can update the heatmaps.
            SpawnPOIsAndUpdateLevelHeatmaps(currentLevelSceneReferences, piecesToSpawnOnNextLevel, pieceConfigProvider);
            
            // Runs after SpawnPOIsAndUpdateLevelHeatmaps, whose last step calls SetupLevelEntries,
            // and reads levelEntry.Tile from the same references.
            ChooseWizardBossRevealLocations(currentLevelSceneReferences, gameContext.boardModel, levelGrid, rnd);

            // Converts placeholder positions through boardModel.tileSet, so it must follow SetData
            // above.
            InitializeAllNonSerializedData(gameContext.boardModel, levelGrid);

            gameContext.gameStateMachine.RoomSession.FogOfWar.UpdateVisibility(gameContext.boardModel.tileSet,
                gameContext.pieceAndTurnController, gameContext.boardModel);

            // Stopping and resetting ambient events keeps events from the previous level from
            // carrying over.
            gameContext.ambientEventController.StopAllEvents();
            gameContext.ambientEventController.ResetAllEvents();

            // Allow the level and particle effects and such to warm up before we let the player in.
            yield return PerformanceUtils.WaitForStableFPS(2);
        }

        /// <summary>
        /// Reads from the current scene references, so it only resolves hashes of the level parsed
        /// last by SetupSceneReferences.
        /// </summary>
        public void GetStaticBoardpieceFromHash(int pieceStaticPieceHash, out GameObject go, out DataKeys.BoardPieceId boardPieceId,
            out AssembleBoardPiece abp)
        {
            currentLevelSceneReferences.GetStaticBoardpieceFromHash(pieceStaticPieceHash, out go, out boardPieceId, out abp);
        }

        /// <summary>
        /// Spawns every piece in the prepared list, which also holds lamps, manual pieces and
        /// enemies, not just POIs, and records the tile rectangles of the entrance and exit pieces
        /// to build the entry/exit heat maps. When several pieces match, the last one in the list
        /// wins, and an end chest also counts as the exit. With no match a rect stays
        /// TileRect.Invalid.
        /// </summary>
        void SpawnPOIsAndUpdateLevelHeatmaps(LevelSceneReferences levelSceneReferences, List<PieceSpawnSettings> piecesToSpawnOnNextLevel,
            IPieceConfigProvider pieceConfigProvider)
        {
            // Applies the sequence's game config so the entrance, exit and end chest ids compared
            // below match the ones used when the list was generated.
            poiSpawnHelper.UpdatePOIsToSpawnForAdventure(levelSequence.gameConfig);

            TileRect levelEntrancePOITileRect = TileRect.Invalid;
            TileRect levelExitPOITileRect = TileRect.Invalid;
            for (int i = 0; i < piecesToSpawnOnNextLevel.Count; i++)
            {
                PieceSpawnSettings pieceToSpawn = piecesToSpawnOnNextLevel[i];

                gameContext.pieceSpawner.SpawnNewPiece(pieceToSpawn, null);
                
                // Set level entrance and level exit POITileRects.
                bool levelEntranceIsInvisible = gameContext.levelSequenceConfiguration
                    .GetLevelDefinition(levelSceneReferences.levelName)
                    .levelEntranceIsInvisible;
                
                // Which id counts as the entrance depends on whether the level definition marks
                // its entrance as invisible.
                if (pieceToSpawn.boardPieceId == (this.poiSpawnHelper.GetLevelEntrance(levelEntranceIsInvisible)))
                {
                    levelEntrancePOITileRect = new TileRect(pieceToSpawn.pos, GetPieceTileSize(pieceToSpawn.boardPieceId,
                        pieceConfigProvider));
                }

                bool levelExitIsInvisible = gameContext.levelSequenceConfiguration
                    .GetLevelDefinition(levelSceneReferences.levelName)
                    .levelExitIsInvisible;
                
                if (pieceToSpawn.boardPieceId == (this.poiSpawnHelper.GetLevelExit(levelExitIsInvisible)))
                {
                    levelExitPOITileRect = new TileRect(pieceToSpawn.pos, GetPieceTileSize(pieceToSpawn.boardPieceId,
                        pieceConfigProvider));
                }
                if (pieceToSpawn.boardPieceId == (this.poiSpawnHelper.GetEndChest()))
                {
                    levelExitPOITileRect = new TileRect(pieceToSpawn.pos, GetPieceTileSize(pieceToSpawn.boardPieceId,
                        pieceConfigProvider));
                }
            }

            gameContext.boardModel.levelHeatMaps.UpdateEntryExitHeatmaps(gameContext.boardModel.tileSet, levelEntrancePOITileRect, levelExitPOITileRect);

            // Called after the heat maps are updated and all pieces exist, so level entries are
            // set up from the finished board.
            levelSceneReferences.SetupLevelEntries(gameContext.boardModel);
        }

        /// <summary>
        /// Falls back to a 1x1 footprint with an error log when no config exists, so heat map
        /// rectangles still get built for unknown pieces.
        /// </summary>
        IntPoint2D GetPieceTileSize(DataKeys.BoardPieceId boardPieceId, IPieceConfigProvider pieceConfigProvider)
        {
            if (pieceConfigProvider.GetPieceConfig(boardPieceId,levelSequence.gameConfig, out PieceConfigData pieceConfig))
            {
                return pieceConfig.TileSize;
            }
            else
            {
                RG.LogError(LOG_TAG, $"GetPieceTileSize: No pieceConfig found for boardPieceId {boardPieceId}, so can't determine tile size. Returning 1x1 tile size instead.");
                return new IntPoint2D(1,1);
            }
        }
        
        /// <summary>
        /// Turns each static board piece placed in the scene into a spawn setting with Team.None
        /// and the network id allocated for its hash. The ids must come from
        /// GenerateNetworkIDsForStaticBoardPieces on the same level grid, otherwise the lookup
        /// below throws.
        /// </summary>
        public void SetupStaticBoardPieces(LevelSceneReferences levelSceneReferences, Dictionary<int, int> staticBoardPieceIDs)
        {
            levelSceneReferences.ForEachStaticBoardPiece((boardPieceId, assembleBoardPiece, gameObject) =>
            {
                int staticBoardPieceHash = gameObject.GetComponent<StaticBoardPiece>().StaticBoardpieceHash;

                // Offset the position slightly to avoid off-by-one rounding errors from imprecise level geometry.
                IntPoint2D tileCoordinates = gameContext.boardModel.GetTileCoordinatesAtLocalPos(gameObject.transform.position - new Vector3(0.2f, 0, 0.2f));

                var staticBoardPiece = new PieceSpawnSettings(boardPieceId, Team.None)
                    .SetSpawnTile(tileCoordinates);

                if (!staticBoardPieceIDs.TryGetValue(staticBoardPieceHash, out int networkID))
                {
                    throw new Exception(
                        $"Static boardpiece with hash {staticBoardPieceHash} does not exist in new level {currentlyLoadedScene}. GameObject: {gameObject.name}");
                }

                staticBoardPiece.SetNetworkId(networkID);

                gameContext.pieceSpawner.ProcessStaticBoardPiece(staticBoardPiece, gameObject);
            });
        }

        /// <summary>
        /// Starts as an empty instance so reads such as IsOnboarding do not hit null before the
        /// first level is parsed.
        /// </summary>
        public LevelSceneReferences currentLevelSceneReferences { get; private set; } = new LevelSceneReferences();

        /// <summary>
        /// Replaces the current references before parsing them, then points both the piece spawner
        /// and the prefab registry's default holder at the level's spawn root so new pieces are
        /// parented under the level.
        /// </summary>
        public LevelSceneReferences SetupSceneReferences(string levelSceneName)
        {
            var references = new LevelSceneReferences();
            currentLevelSceneReferences = references;
            references.ParseFromLevel(levelSceneName, gameObject);
            gameContext.pieceSpawner.SetLevelSpawnRoot(references.LevelSpawnRoot);
            PrefabRegistry.Instance.DefaultSpawnHolder = references.LevelSpawnRoot;
            return references;
        }

        /// <summary>
        /// Builds the full spawn list for a level before it is loaded. A single occupancy state is
        /// passed by ref through each step so later steps avoid tiles taken by earlier ones: door
        /// tiles first, then POIs, manually placed pieces and lamps, then heat maps (which also
        /// mark POI footprints), and enemies last. All steps share one random source. The list is
        /// returned in the order POIs, manual pieces, lamps, enemies.
        /// </summary>
        public List<PieceSpawnSettings> GetPiecesToSpawnOnNewLevel(GameMode gameMode, string newLevel, LevelGrid gridForNewLevel,
            TileSet tileSetForNewLevel, IPieceConfigProvider pieceConfigProvider, int nextFloorIndex, int nextLevelIndex, bool isBossLevel)
        {
            List<PieceSpawnSettings> piecesToSpawnOnNewLevel = new List<PieceSpawnSettings>();

            // The new level holds none of the pieces still standing on the level being left.
            TransientBoardState boardState = TransientBoardState.CreateTransientBoardState(tileSetForNewLevel);
            // The seed comes from the levelRandomSeed config value, with -1 passed when it is not
            // set.
            IRnd rnd = Rnd.Factory(AlmeTo.Config.Int("levelRandomSeed", -1));

            LevelDefinition levelDef = gameContext.levelSequenceConfiguration.GetLevelDefinition(newLevel);

            // Doors must be blocked before any other placement so nothing is put on a door tile.
            MarkDoorTilesAsOccupied(gridForNewLevel.staticBoardPieces, ref boardState);
            
            List<PieceSpawnSettings> POIsToSpawnAtLevel = GetPOIsToSpawnAtLevel(
                newLevel,
                gridForNewLevel,
                tileSetForNewLevel,
                pieceConfigProvider,
                nextFloorIndex,
                isBossLevel,
                levelDef.levelExitIsInvisible,
                levelDef.levelEntranceIsInvisible,
                ref boardState, rnd);
            
            List<PieceSpawnSettings> manuallyPlacedPiecesAtLevel =
                GetManuallyPlacesPiecesAtLevel(gridForNewLevel, tileSetForNewLevel, pieceConfigProvider, ref boardState);

            List<PieceSpawnSettings> lampsToSpawnOnNextLevel = ZoneSpawner.GetLampsToSpawnOnNewLevel(
                new ZoneSet(gridForNewLevel.zones),
                gameContext.gameDataAPI, 
                ref boardState, rnd,
                gameContext.levelManager.GetLevelSequence().gameType);
            
            LevelHeatMaps levelHeatmaps =
                CreateLevelHeatmapsForLevel(gridForNewLevel, POIsToSpawnAtLevel, pieceConfigProvider, ref boardState, tileSetForNewLevel);

            List<PieceSpawnSettings> enemiesToSpawnOnNextLevel = new List<PieceSpawnSettings>();
            // PVP levels only reinitialise the AI director and add no enemies; other modes have
            // the director choose enemies using the heat maps built above.
            if (gameMode == GameMode.PVP)
            {
                gameContext.aiDirector2.Init();
            }
            else
            {
                enemiesToSpawnOnNextLevel = gameContext.aiDirector2.PrepareLoadNewLevel(
                    levelDef,
                    nextLevelIndex,
                    nextFloorIndex,
                    new ZoneSet(gridForNewLevel.zones),
                    levelHeatmaps,
                    ref boardState,
                    rnd);
            }

            piecesToSpawnOnNewLevel.AddRange(POIsToSpawnAtLevel);
            piecesToSpawnOnNewLevel.AddRange(manuallyPlacedPiecesAtLevel);
            piecesToSpawnOnNewLevel.AddRange(lampsToSpawnOnNextLevel);
            piecesToSpawnOnNewLevel.AddRange(enemiesToSpawnOnNextLevel);

            return piecesToSpawnOnNewLevel;
        }

        // The door tiles are already occupied by the level entrance and level exit POIs. Mark them as occupied as
        // well so enemies won't spawn on top of them when they're invisible.
        private void MarkDoorTilesAsOccupied(LevelStaticBoardPiece[] staticBoardPieces, ref TransientBoardState transientBoardState)
        {
            // Only static pieces whose id is a door are considered, and every tile they cover is
            // marked, so multi-tile doors are blocked along their whole width.
            foreach (LevelStaticBoardPiece staticPiece in staticBoardPieces)
            {
                if (staticPiece.boardPieceId.IsDoor())
                {
                    foreach (IntPoint2D tile in staticPiece.coveringTiles)
                    {
                        transientBoardState.MarkTileAsOccupied(tile);
                    }
                }
            }
        }
        
        List<PieceSpawnSettings> GetPOIsToSpawnAtLevel(string newLevel,
            LevelGrid gridForLevel,
            TileSet tileSetForLevel, 
            IPieceConfigProvider pieceConfigProvider,
            int floorIndexAtLevel,
            bool isBossLevel,
            bool levelExitIsInvisible,
            bool levelEntranceIsInvisible,
            ref TransientBoardState boardState,
            IRnd rng)
        {
            // POI generation depends on the current dread mode's data, read from the player data
            // controller by the active dread mode id.
            int dreadModeId = gameContext.dreadModel.DreadModeId;
            DreadLevelsData dreadsData = gameContext.playerDataController.GetDreadById(dreadModeId);

            // Refreshes the helper's game config before generation, since the helper is shared
            // with SpawnPOIsAndUpdateLevelHeatmaps.
            poiSpawnHelper.UpdatePOIsToSpawnForAdventure(levelSequence.gameConfig);
            
            return POISpawner.GeneratePOIsForLevel(newLevel,
                dreadsData,
                isBossLevel,
                levelExitIsInvisible,
                levelEntranceIsInvisible,
                gridForLevel.placeHolderObjects, 
                tileSetForLevel, 
                pieceConfigProvider,
                floorIndexAtLevel,
                ref boardState, rng, poiSpawnHelper,
                gameContext.sellswordController, 
                gameContext.villagerController);
        }
        
        /// <summary>
        /// Creates spawn settings for the grid's placeholder objects that are placed by hand,
        /// marking their tiles in the shared occupancy state.
        /// </summary>
        public List<PieceSpawnSettings> GetManuallyPlacesPiecesAtLevel(
            LevelGrid gridForLevel,
            TileSet tileSetAtLevel,
            IPieceConfigProvider pieceConfigProvider, ref TransientBoardState boardState)
        {
            return POISpawner.GeneratedManuallyPlacePiecesForLevel(gridForLevel.placeHolderObjects, tileSetAtLevel,
                pieceConfigProvider, ref boardState);
        }

        /// <summary>
        /// Rebuilds the data derived from placeholder objects that setup needs beyond the tile set:
        /// throne, town boss walls, hand smash positions and hand charge positions.
        /// </summary>
        public void InitializeAllNonSerializedData(BoardModel boardModel, LevelGrid levelGrid)
        {
            LocateElvenKingThrone(boardModel, levelGrid);
            LocateTownBossWallLocations(boardModel, levelGrid);
            LocateMadElvenKingHandSmashPositions(boardModel, levelGrid);
            UpdateMadElvenKingHandChargePositionProvider(boardModel, levelGrid);
        }

        /// <summary>
        /// Takes the first throne placeholder only; the (-1, -1) value set first remains when none
        /// is found.
        /// </summary>
        void LocateElvenKingThrone(BoardModel boardModel, LevelGrid levelGrid)
        {
            elvenThroneLocation = new IntPoint2D(-1, -1);
            foreach (LevelPlaceHolderObject phObject in levelGrid.placeHolderObjects)
            {
                if (phObject.isElvenKingThrone)
                {
                    elvenThroneLocation = boardModel.tileSet.GetTileCoordinatesAtLocalPos(phObject.localPosition);
                    return;
                }
            }
        }

        /// <summary>
        /// Expands each town boss wall placeholder into the tiles it covers, starting from the
        /// placeholder's tile. 1xN sizes extend along y and Nx1 sizes along x; for example size_3x1
        /// at (4,7) gives (4,7), (5,7), (6,7). Any other POI type yields only the start tile.
        /// </summary>
        void LocateTownBossWallLocations(BoardModel boardModel, LevelGrid levelGrid)
        {
            if (townBossWallConnectionLocations == null)
            {
                townBossWallConnectionLocations = new List<IntPoint2D[]>();
            }
            else
            {
                townBossWallConnectionLocations.Clear();
            }

            var townBossWallLocations = new List<IntPoint2D[]>();

            foreach (LevelPlaceHolderObject phObject in levelGrid.placeHolderObjects)
            {
                if (phObject.isTownBossWall)
                {
                    var tileLocas = new List<IntPoint2D>();
                    tileLocas.Add(boardModel.tileSet.GetTileCoordinatesAtLocalPos(phObject.localPosition));

                    switch (phObject.poiType)
                    {
                        case PlaceholderObject.POIType.size_1x2:
                            tileLocas.Add(new IntPoint2D(tileLocas[0].x, tileLocas[0].y + 1));
                            break;
                        case PlaceholderObject.POIType.size_1x3:
                            tileLocas.Add(new IntPoint2D(tileLocas[0].x, tileLocas[0].y + 1));
                            tileLocas.Add(new IntPoint2D(tileLocas[0].x, tileLocas[0].y + 2));
                            break;
                        case PlaceholderObject.POIType.size_1x4:
                            tileLocas.Add(new IntPoint2D(tileLocas[0].x, tileLocas[0].y + 1));
                            tileLocas.Add(new IntPoint2D(tileLocas[0].x, tileLocas[0].y + 2));
                            tileLocas.Add(new IntPoint2D(tileLocas[0].x, tileLocas[0].y + 3));
                            break;
                        case PlaceholderObject.POIType.size_1x5:
                            tileLocas.Add(new IntPoint2D(tileLocas[0].x, tileLocas[0].y + 1));
                            tileLocas.Add(new IntPoint2D(tileLocas[0].x, tileLocas[0].y + 2));
                            tileLocas.Add(new IntPoint2D(tileLocas[0].x, tileLocas[0].y + 3));
                            tileLocas.Add(new IntPoint2D(tileLocas[0].x, tileLocas[0].y + 4));
                            break;
                        case PlaceholderObject.POIType.size_2x1:
                            tileLocas.Add(new IntPoint2D(tileLocas[0].x + 1, tileLocas[0].y));
                            break;
                        case PlaceholderObject.POIType.size_3x1:
                            tileLocas.Add(new IntPoint2D(tileLocas[0].x + 1, tileLocas[0].y));
                            tileLocas.Add(new IntPoint2D(tileLocas[0].x + 2, tileLocas[0].y));
                            break;
                        case PlaceholderObject.POIType.size_4x1:
                            tileLocas.Add(new IntPoint2D(tileLocas[0].x + 1, tileLocas[0].y));
                            tileLocas.Add(new IntPoint2D(tileLocas[0].x + 2, tileLocas[0].y));
                            tileLocas.Add(new IntPoint2D(tileLocas[0].x + 3, tileLocas[0].y));
                            break;
                        case PlaceholderObject.POIType.size_5x1:
                            tileLocas.Add(new IntPoint2D(tileLocas[0].x + 1, tileLocas[0].y));
                            tileLocas.Add(new IntPoint2D(tileLocas[0].x + 2, tileLocas[0].y));
                            tileLocas.Add(new IntPoint2D(tileLocas[0].x + 3, tileLocas[0].y));
                            tileLocas.Add(new IntPoint2D(tileLocas[0].x + 4, tileLocas[0].y));
                            break;
                    }

                    townBossWallLocations.Add(tileLocas.ToArray());
                }
            }

            // The field is replaced by the newly built list, so the list cleared above is no
            // longer the one stored.
            townBossWallConnectionLocations = townBossWallLocations;
        }

        /// <summary>
        /// Collects one tile per hand smash placeholder, keeping the existing list instance.
        /// </summary>
        void LocateMadElvenKingHandSmashPositions(BoardModel boardModel, LevelGrid levelGrid)
        {
            if (MadElvenKingHandSmashPositions == null)
            {
                MadElvenKingHandSmashPositions = new List<IntPoint2D>();
            }
            else
            {
                MadElvenKingHandSmashPositions.Clear();
            }

            foreach (LevelPlaceHolderObject phObject in levelGrid.placeHolderObjects)
            {
                if (phObject.isElvenKingHandSmashPosition)
                {
                    MadElvenKingHandSmashPositions.Add(boardModel.GetTileCoordinatesAtLocalPos(phObject.localPosition));
                }
            }
        }

        void UpdateMadElvenKingHandChargePositionProvider(BoardModel boardModel, LevelGrid levelGrid)
        {
            madElvenKingHandChargePositionProvider.UpdatePositions(levelGrid.placeHolderObjects, boardModel);
        }
        
        public IMadElvenKingHandChargePositionProvider GetMadElvenKingHandChargePositionProvider()
        {
            return madElvenKingHandChargePositionProvider;
        }

        // Ideally, this'd be part of the BossEyeRevealBehaviour,
        // but BossEyeRevealBehaviour is actually only implemented in one of the globe-behaviours
        // and attaching a generic BossEyeRevealBehaviour only with eyeTiles&co.
        // would necessitate more coupling between LevelManager and BossPieceBehaviour than would be comfortable.
        // So instead, we determine eye locations in the LevelManager
        // and add them to the tileSet like any other TileEffect, as is appropriate for socket placeholders.
        public void ChooseWizardBossRevealLocations(LevelSceneReferences levelSceneReferences, BoardModel boardModel, LevelGrid levelGrid, IRnd rnd)
        {
            // AddTiles(n) will draw n elements from bossEyeLocations, and remainder randomly.
            // bossEyeLocations may be shorter. In that case, no further locations will be added.
            var bossEyeLocations = new List<IntPoint2D>();
            // Reveals n randomly chosen candidates and marks every leftover candidate blank. It
            // returns false and adds nothing when fewer than n candidates exist; in that case the
            // list keeps its entries for the next round.
            bool AddTiles(int n)
            {
                if (bossEyeLocations.Count < n)
                    return false;
                // A deterministic shuffle from the level's random source makes the chosen eyes
                // reproducible for the same seed.
                rnd.DeterministicShuffle(ref bossEyeLocations);
                // this loop works backwards because it removes the selected elements every iteration.
                // that's inefficient, but doesn't matter for list lengths of only 2-4 entries.
                for (int i = n-1; i >= 0 ; --i)
                {
                    boardModel.AddTileLayer(TileEffect.WizardBossRevealFOW, new TileRect(bossEyeLocations[i]));
                    boardModel.AddTileLayer(TileEffect.WizardBossBlank, new TileRect(bossEyeLocations[i]));
                    bossEyeLocations.RemoveAt(i);
                }
                // Leftover candidates are not removed here, so after a successful first round they
                // stay in the list and can be picked in the second round.
                foreach (var tile in bossEyeLocations)
                    boardModel.AddTileLayer(TileEffect.WizardBossBlank, new TileRect(tile));
                return true;
            }
            bool roomForExtraItem;

            // the following loop excludes the target outpost from being an eye-possibility,
            // also, corners are separate from the center, so in theory there can be five.
            foreach (var phObject in levelGrid.placeHolderObjects)
            {
                // Only corners at a distance of at least 18 from the level entry tile are
                // candidates. A placeholder with both flags is counted as a corner here and again
                // as a center below.
                if (phObject.isDesertWizardBossEyeCorner)
                {
                    if (phObject.isDesertWizardBossEyeCenter)
                        RG.LogWarn($"{phObject} has both isDesertWizardBossEyeCorner and isDesertWizardBossEyeCenter set - don't do that, only set one of them");
                    var tileCoordinates = boardModel.tileSet.GetTileCoordinatesAtLocalPos(phObject.localPosition);
                    if(IntPoint2D.Distance(tileCoordinates, levelSceneReferences.levelEntry.Tile) >= 18f)
                        bossEyeLocations.Add(tileCoordinates);
                }
            }
            // Example: three far corners give two revealed and one left blank, then the centers
            // are added to that leftover and two more are revealed. With fewer than two far
            // corners, the corners stay in the list and four eyes must be found among corners and
            // centers together.
            roomForExtraItem = AddTiles(2);
            foreach (var phObject in levelGrid.placeHolderObjects)
            {
                if (phObject.isDesertWizardBossEyeCenter)
                {
                    var tileCoordinates = boardModel.tileSet.GetTileCoordinatesAtLocalPos(phObject.localPosition);
                    bossEyeLocations.Add(tileCoordinates);
                }
            }
            // RalmaPoint is called only when the second round succeeds.
            if (AddTiles(roomForExtraItem ? 2 : 4)) // refreshing too often per frame may be problematic, so we only add the item after eyes selection (if that was successful), either way
                RalmaBehaviour.RalmaPoint(boardModel.tileSet, gameContext.pieceAndTurnController, boardModel.GetTileEffectsModel());
        }

        /// <summary>
        /// Allocates one network id per static board piece, keyed by its hash; Dictionary.Add
        /// throws if two pieces share a hash.
        /// </summary>
        public Dictionary<int, int> GenerateNetworkIDsForStaticBoardPieces(LevelGrid levelGrid)
        {
            Dictionary<int, int> staticBoardPieceIDs = new Dictionary<int, int>();
            foreach (LevelStaticBoardPiece staticBoardPiece in levelGrid.staticBoardPieces)
            {
                int id = gameContext.networkController.AllocateNetworkID();
                staticBoardPieceIDs.Add(staticBoardPiece.staticBoardPieceHash, id);
            }

            return staticBoardPieceIDs;
        }

        /// <summary>
        /// Creates heat maps sized to the new grid and fills the entry/exit maps from the POI list.
        /// As each POI is read, its footprint is marked occupied in the shared state so the enemy
        /// step avoids it. The last entrance and the last exit or end chest in the list give the
        /// rects, and missing ones stay TileRect.Invalid.
        /// </summary>
        LevelHeatMaps CreateLevelHeatmapsForLevel(LevelGrid gridForNewLevel, List<PieceSpawnSettings> POIsToSpawn, IPieceConfigProvider pieceConfigProvider, ref TransientBoardState boardState, TileSet tileSetForNewLevel)
        {
            LevelHeatMaps levelHeatMaps = new LevelHeatMaps(gridForNewLevel.sizeX, gridForNewLevel.sizeY, gameContext.pieceAndTurnController, gameContext.boardModel);
            PieceSpawnSettings levelEntrancePOI = null;
            PieceSpawnSettings levelExitPOI = null;

            // The level entrance and exit the room doesn't contain are null.
            foreach (PieceSpawnSettings POIToSpawn in POIsToSpawn)
            {
                DataKeys.BoardPieceId boardPieceId = POIToSpawn.boardPieceId;
                // Reads configs through the global config set by SetLevelSequence, unlike
                // GetPieceTileSize, which uses the sequence's own config.
                PieceConfigData pieceConfig = pieceConfigProvider.GetPieceConfig(boardPieceId,
                    MotherbrainGlobalVars.CurrentConfig);
                
                // Mark POI tiles as occupied.
                boardState.MarkTileRectAsOccupied(new TileRect(POIToSpawn.pos, pieceConfig.TileSize));

                if (pieceConfig.HasPieceType(DataKeys.PieceType.LevelEntrance))
                {
                    levelEntrancePOI = POIToSpawn;
                }
                if (pieceConfig.HasPieceType(DataKeys.PieceType.LevelExit))
                {
                    levelExitPOI = POIToSpawn;
                }
                if (pieceConfig.HasPieceType(DataKeys.PieceType.EndLevelChest))
                {
                    levelExitPOI = POIToSpawn;
                }
            }

            TileRect entryRect = levelEntrancePOI == null ? TileRect.Invalid : new TileRect(levelEntrancePOI.pos, GetPieceTileSize(levelEntrancePOI.boardPieceId, pieceConfigProvider));
            TileRect exitRect = levelExitPOI == null ? TileRect.Invalid : new TileRect(levelExitPOI.pos, GetPieceTileSize(levelExitPOI.boardPieceId, pieceConfigProvider));
            
            levelHeatMaps.UpdateEntryExitHeatmaps(tileSetForNewLevel, entryRect, exitRect);

            return levelHeatMaps;
        }
        /// <summary>
        /// Replaces the references directly, without parsing a scene or updating spawn roots as
        /// SetupSceneReferences does.
        /// </summary>
        public void DEBUG_OverrideSceneReferences(LevelSceneReferences levelSceneReferences)
        {
            currentLevelSceneReferences = levelSceneReferences;
        }

        // WARNING: this does not account for a potential random deviation in some levels!
        // this has two effects:
        // #1 - the function only really works on post-generation static config data, and cannot help before level generation
        // #2 - if the function is called while level-generation is in progress, the result is undefined as well
        public int GetVisionRangeOverride()
        {
            var sequence = GetLevelSequence();
            if (sequence == null) {
                return 0; // no override
            }

            int overrideValue = gameContext.levelSequenceConfiguration.GetSequenceDefinition(sequence.GetCurrentLevelIndex(), sequence.gameType).visionRangeOverride;

            if (overrideValue > 0) {
                return overrideValue;
            }
            return 0; // no override
        }

        /// <summary>
        /// Without a sequence, prob is 0 and list is null, so callers must handle a null list.
        /// Otherwise both values come from the sequence definition for the current index and game
        /// type.
        /// </summary>
        public void GetFloorTileEffects(out float prob, out List<TileEffect> list)
        {
            var sequence = GetLevelSequence();
            if (sequence == null)
            {
                prob = 0f;
                list = null;
                return;
            }
            
            prob = gameContext.levelSequenceConfiguration.GetSequenceDefinition(sequence.GetCurrentLevelIndex(), sequence.gameType).tileEffectSpawnChance;
            list = gameContext.levelSequenceConfiguration.GetSequenceDefinition(sequence.GetCurrentLevelIndex(), sequence.gameType).floorTileEffects;
        }
        
        /// <summary>
        /// Collects spawn points of every spawner for the team, the same way GetStartingPoints
        /// does; the result is empty when the team has none.
        /// </summary>
        public List<IntPoint2D> GetPVPStartingPoints(Team team)
        {
            var components = currentLevelSceneReferences.levelAssets.GetComponentsInChildren<PVPUnitSpawner>();
            var allPointsForTeam = new List<IntPoint2D>();
            for (int i = 0; i < components.Length; i++)
            {
                PVPUnitSpawner pvpUnitSpawner = components[i];
                if (pvpUnitSpawner.team == team)
                {
                    var pointsForTeam = pvpUnitSpawner.GetAllSpawnPoints(gameContext.boardModel);
                    allPointsForTeam.AddRange(pointsForTeam);
                }
            }

            return allPointsForTeam;
        }
    }
}
