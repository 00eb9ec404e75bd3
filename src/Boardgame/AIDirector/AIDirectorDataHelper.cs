/*
 * Answers the AI director's questions about the current level, the dread settings and the pieces
 * on the board, and turns wanted turn counts into power-index (PI) budgets. Level index, floor,
 * name, heatmaps and definition can be overridden during level load. Each getter checks its
 * override first and otherwise reads live state from the GameContext given to the constructor. The
 * PI math models two curves from four constants and per-player-count modifiers in
 * autoBalancingData: the turns heroes need to kill enemies, which rises with PI, and the turns
 * enemies need to kill heroes, which falls; the crossover is where they meet. Spike budgets go
 * into the per-zone-tag unspent budget in context.stateData, and static helpers group heroes into
 * blobs, pick or sort spawn zones and bucket enemy PI by distance.
 */
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.Board;
using Boardgame.Board.HeatMaps;
using Boardgame.Data;
using Data.GameData;
using UnityEngine;
using Prototyping;

namespace Boardgame.AIDirector
{
    public class AIDirectorDataHelper
    {
        /*** PUBLIC FUNCTIONS ***/

        public void OverrideDataDuringLevelLoad(int levelIndex, int floorIndex, LevelHeatMaps overrideLevelHeatmaps, LevelDefinition overrideLevelDefinition, string overrideLevelName)
        {
            // These values take precedence in every matching getter until the parameterless
            // overload resets them.
            this.overrideLevelIndex = levelIndex;
            this.overrideFloorIndex = floorIndex;
            this.overrideLevelHeatmaps = overrideLevelHeatmaps;
            this.overrideLevelDefinition = overrideLevelDefinition;
            this.overrideLevelName = overrideLevelName;
        }

        /// <summary>
        /// Resets every override to its "no override" state: -1 for the indices, null heatmaps, an
        /// empty name and a fresh LevelDefinition, which GetLevelDefinition tests through IsValid
        /// rather than through a sentinel.
        /// </summary>
        public void OverrideDataDuringLevelLoad()
        {
            overrideLevelIndex = -1;
            overrideFloorIndex = -1;
            overrideLevelHeatmaps = null;
            overrideLevelDefinition = new LevelDefinition();
            overrideLevelName = "";
        }

        public int GetCurrentLevelIndex()
        {
            // -1 is the sentinel for "not overridden", so an override of -1 cannot be expressed.
            if (overrideLevelIndex != -1)
            {
                return overrideLevelIndex;
            }
            LevelSequence levelSequence = gameContext.levelManager.GetLevelSequence();
            // Before the sequence has started, level 0 is reported instead of asking the sequence.
            if (!levelSequence.HasStarted)
            {
                return 0;
            }
            else
            {
                return levelSequence.GetCurrentLevelIndex();
            }
        }

        public int GetCurrentPlayableFloorIndex()
        {
            if (overrideFloorIndex != -1)
            {
                return overrideFloorIndex;
            }

            return gameContext.levelManager.CurrentFloorIndex();
        }

        public string GetCurrentLevelName()
        {
            // An empty name means no override is set.
            if (overrideLevelName != "")
            {
                return overrideLevelName;
            }

            return gameContext.levelManager.currentlyLoadedScene;
        }

        public GameConfigType GetCurrentGameType()
        {
            // Game type and the adventure checks below always read the live level sequence and
            // ignore the load-time overrides.
            return gameContext.levelManager.GetLevelSequence().gameConfig;
        }

        public bool IsElvenQueenAdventure()
        {
            return gameContext.levelManager.GetLevelSequence().gameType == LevelSequence.GameType.ElvenQueen;
        }

        public bool IsRatKingAdventure()
        {
            return gameContext.levelManager.GetLevelSequence().gameType == LevelSequence.GameType.RatKing;
        }

        public bool IsForestAdventure()
        {
            return gameContext.levelManager.GetLevelSequence().gameType == LevelSequence.GameType.Forest;
        }

        public bool IsDesertAdventure()
        {
            return gameContext.levelManager.GetLevelSequence().gameType == LevelSequence.GameType.Desert;
        }

        public bool IsTownAdventure()
        {
            return gameContext.levelManager.GetLevelSequence().gameType == LevelSequence.GameType.Town;
        }

        /// <summary>
        /// The fallback looks up the scene at GetCurrentLevelIndex, so an index override still
        /// steers the lookup even when no definition override is valid.
        /// </summary>
        private LevelDefinition GetLevelDefinition()
        {
            if (overrideLevelDefinition.IsValid)
            {
                return overrideLevelDefinition;
            }
            else
            {
                LevelSequence levelSequence = gameContext.levelManager.GetLevelSequence();
                return gameContext.levelSequenceConfiguration.GetLevelDefinition(levelSequence.GetSceneByIndex(GetCurrentLevelIndex()));
            }
        }

        public LevelHeatMaps GetLevelHeatMaps()
        {
            if (overrideLevelHeatmaps != null)
            {
                return overrideLevelHeatmaps;
            }
            return gameContext.boardModel.levelHeatMaps;
        }

        public PieceConfigData GetPieceConfigDTO(DataKeys.BoardPieceId boardPieceId)
        {
            // Config data is read for the global CurrentConfig, not for a per-call config.
            return gameContext.gameDataAPI.GetPieceConfig(boardPieceId, MotherbrainGlobalVars.CurrentConfig);
        }

        public int GetPiecePowerIndex(DataKeys.BoardPieceId boardPieceId)
        {
            return GetPieceConfigDTO(boardPieceId).PowerIndex;
        }
        
        public DreadLevelsData GetDreadDTO()
        {
            // The dread entry selected by the dread model's mode id feeds the spike settings,
            // spike budgets and the enemy-count limiter.
            int dreadModeId = gameContext.dreadModel.DreadModeId;
            return gameContext.playerDataController.GetDreadById(dreadModeId);
        }

        /// <summary>
        /// Sums config PI over team Two pieces. Without includeKeyholder, pieces with the Key or
        /// KeyEndChest state are skipped; without includeAmbient, pieces with the
        /// AIDirectorAmbientEnemy state are skipped.
        /// </summary>
        public int PowerIndexOnBoard(bool includeKeyholder, bool includeAmbient)
        {
            List<Piece> enemyPieces = gameContext.pieceAndTurnController.GetTeamPieces(Team.Two);
            int powerIndex = 0;
            for (int i = 0; i < enemyPieces.Count; i++)
            {
                if (!includeKeyholder && (enemyPieces[i].effectSink.HasEffectState(DataKeys.EffectStateType.Key) || enemyPieces[i].effectSink.HasEffectState(DataKeys.EffectStateType.KeyEndChest)))
                {
                    continue;
                }

                if (!includeAmbient && enemyPieces[i].effectSink.HasEffectState(DataKeys.EffectStateType.AIDirectorAmbientEnemy))
                {
                    continue;
                }

                float multiplier = 1.0f;
                // Pieces spawned from a summoning rift count at 70 percent of their PI.
                if (enemyPieces[i].effectSink.HasEffectState(DataKeys.EffectStateType.SpawnedFromSummoningRift))
                {
                    multiplier = 0.7f;
                }
                
                // The cast truncates each piece separately, so a rift piece of PI 5 adds 3 (5 ×
                // 0.7 = 3.5), not 3.5 toward a rounded total.
                powerIndex += (int)(enemyPieces[i].GetPieceConfig().PowerIndex * multiplier);
            }
            return powerIndex;
        }

        public int EnemiesOnBoard()
        {
            // Unfiltered count, including key holders and ambient enemies.
            return gameContext.pieceAndTurnController.GetNumberOfEnemyPieces();
        }

        /// <summary>
        /// Counts team Two pieces carrying none of the Key, KeyEndChest or AIDirectorAmbientEnemy
        /// states, the same filter as PowerIndexOnBoard(false, false) but without rift weighting.
        /// </summary>
        public int EnemiesOnBoardFiltered()
        {
            List<Piece> enemyPieces = gameContext.pieceAndTurnController.GetTeamPieces(Team.Two);

            int count = 0;
            for (int i = 0; i < enemyPieces.Count; i++)
            {
                if (!enemyPieces[i].effectSink.HasEffectState(DataKeys.EffectStateType.Key) && 
                    !enemyPieces[i].effectSink.HasEffectState(DataKeys.EffectStateType.KeyEndChest) && 
                    !enemyPieces[i].effectSink.HasEffectState(DataKeys.EffectStateType.AIDirectorAmbientEnemy))
                {
                    count += 1;
                }
            }

            return count;
        }

        public int PlayerPiecesOnBoard()
        {
            return gameContext.pieceAndTurnController.GetNumberOfPlayerPieces();
        }

        public LevelDefinition.LevelSize GetLevelSize()
        {
            return GetLevelDefinition().size;
        }

        public bool ShouldSpawnKey()
        {
            // Keys and gold both appear only on Regular levels.
            return GetLevelDefinition().type == LevelDefinition.LevelType.Regular;
        }

        public bool ShouldSpawnGold()
        {
            return GetLevelDefinition().type == LevelDefinition.LevelType.Regular;
        }

        public bool ShouldSpawnSpecialEnemies()
        {
            // Special enemies are allowed on Regular and Boss levels.
            return GetLevelDefinition().type == LevelDefinition.LevelType.Regular || GetLevelDefinition().type == LevelDefinition.LevelType.Boss;
        }

        public bool IsBossLevel()
        {
            // Goes through GetCurrentLevelIndex, so the index override applies here.
            return gameContext.levelManager.IsBossLevel(GetCurrentLevelIndex());
        }

        public LevelHeatMaps.AreaResult GetAreaStepsToEntryAndExit(TileRect tileRect)
        {
            return GetLevelHeatMaps().GetAreaStepsToEntryAndExit(tileRect);
        }

        public int GetAmbientPowerIndexDelta()
        {
            // Ambient target for one turn minus the filtered PI already on the board; negative
            // when the board already holds more than the target.
            return GetAmbientPowerIndexLevel() - PowerIndexOnBoard(false, false);
        }

        public int GetDifficultPowerIndexDelta(AIDirectorContext context, int levelIndex)
        {
            // Note that the arguments are passed to GetDifficultPowerIndexLevel in the opposite
            // order.
            return GetDifficultPowerIndexLevel(levelIndex, context) - PowerIndexOnBoard(false, false);
        }

        public bool isZone2InnerSpikeEnabled()
        {
            // Floors 0 and 1 share the floor-one setting; any other floor has no inner spike.
            switch (GetCurrentPlayableFloorIndex())
            {
                case 0:
                case 1:
                    return GetDreadDTO().FloorOneEndZoneSpike;
                case 2:
                    return GetDreadDTO().FloorTwoEndZoneSpike;
                case 3:
                    return GetDreadDTO().FloorThreeEndZoneSpike;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Each spike fires at most once, guarded by its flag in stateData. Zone2 adds the
        /// pacing-spike budget and Zone2_Inner adds the end-zone budget to that tag's unspent
        /// budget.
        /// </summary>
        public void CheckDifficultySpikes(AIDirectorContext context, SpawnZoneTag tag)
        {
            if (tag == SpawnZoneTag.Zone2 && !context.stateData.hasPlayersActivatedZone2)
            {
                context.stateData.hasPlayersActivatedZone2 = true;
                TransferUnspentBudget(context, tag, CalculateDifficultySpikeBudget(context));
            }

            if (tag == SpawnZoneTag.Zone2_Inner && !context.stateData.hasPlayersActivatedZone2Inner)
            {
                context.stateData.hasPlayersActivatedZone2Inner = true;
                TransferUnspentBudget(context, tag, CalculateZone2InnerSpikeBudget(context));
            }
        }

        /// <summary>
        /// When the dread setting is on and filtered enemies reach four per hero, the budget is
        /// scaled by the dread multiplier; for example, 2 heroes and 8 enemies trigger it, 7 do
        /// not. The hero count is not clamped here, so with no heroes the check always passes.
        /// </summary>
        private float GetPIMultiplierForHeroCountBasedEnemyCountLimiter()
        {
            if (!GetDreadDTO().UseHeroCountBasedEnemyCountLimiter)
            {
                return 1.0f;
            }

            var enemies = EnemiesOnBoardFiltered();
            var heroes = gameContext.pieceAndTurnController.GetPlayerPieces().Count;

            if (enemies >= (heroes * 4))
            {
                return GetDreadDTO().HeroCountBasedEnemyCountLimiterBudgetMultiplier; 
            }

            return 1.0f;
        }
        
        public int GetPowerIndexLevelForPlayerTurnsToWin(float turns, int maxPI, bool bypassEnemyCountLimiter)
        {
            // The game is set up to gracefully handle one player, I'll allow that here.
            int playerPiecesAliveCount = Mathf.Max(1, gameContext.pieceAndTurnController.GetPlayerPieces().Count);

            // The second Mathf.Max below repeats the clamp already applied to
            // playerPiecesAliveCount.
            AutoBalancingData autoBalancingData = gameContext.commonRegistry.autoBalancingData;
            
            float multiplier = 1.0f;
            if (!bypassEnemyCountLimiter)
            {
                multiplier = GetPIMultiplierForHeroCountBasedEnemyCountLimiter();
            }
            
            // The limiter multiplier scales the PI found by the private search, and the product is
            // rounded to the nearest integer.
            return Mathf.RoundToInt(multiplier * GetPowerIndexLevelForPlayerTurnsToWin(turns, maxPI, Mathf.Max(1, playerPiecesAliveCount), autoBalancingData));
        }

        // Returns a PI level that would take players [turns] turns to win
        private int GetPowerIndexLevelForPlayerTurnsToWin(float turns, int maxPI, int numPlayers, AutoBalancingData autoBalancingData)
        {
            // Modifier arrays are indexed by player count minus one, so they need an entry for
            // every player count that can occur.
            float phpeffectivenessModifier = autoBalancingData.EnemyHPModifiers[numPlayers-1];
            // Returns the smallest PI whose kill time, i × 1.15 × modifier / (6.79 × players),
            // reaches turns. With 1 player, modifier 1 and 1 turn: i = 5 gives 0.85 and i = 6
            // gives 1.02, so 6. Turns of 0 or less return 0, and maxPI is returned if no PI below
            // it is enough.
            for (int i = 0; i < maxPI; i++)
            {
                if (((i * phpModifer * phpeffectivenessModifier) / (playerAvgDamageOutputPerTurn * numPlayers)) >= turns)
                {
                    return i;
                }
            }

            return maxPI;
        }

        // Yes, this is an approximation that doesn't take into account status effects or player powers
        public int GetPowerIndexLevelForEnemiesTurnsToWin(float turns, int maxPI)
        {
            // The game is set up to gracefully handle one player, I'll allow that here.
            int playerPiecesAliveCount = Mathf.Max(1, gameContext.pieceAndTurnController.GetPlayerPieces().Count);
            AutoBalancingData autoBalancingData = gameContext.commonRegistry.autoBalancingData;
            return GetPowerIndexLevelForEnemiesTurnsToWin(turns, maxPI, Mathf.Max(1, playerPiecesAliveCount), autoBalancingData);
        }

        // Yes, this is an approximation that doesn't take into account status effects or player powers
        private int GetPowerIndexLevelForEnemiesTurnsToWin(float turns, int maxPI, int numPlayers, AutoBalancingData autoBalancingData)
        {
            // The damage modifier is indexed by player count minus one, like the HP modifier.
            float edaeffectivenessModifier = autoBalancingData.EnemyDamageModifiers[numPlayers-1];
            for (int i = 0; i < maxPI; i++)
            {
                // Time for enemies to kill all heroes, 11.25 × players / (i × 0.3925 × modifier).
                // At i = 0 the float division gives infinity, which fails the test, so the search
                // moves on. With 1 player, modifier 1 and 5 turns: i = 5 gives 5.73 and i = 6
                // gives 4.78, so 6.
                if (((playerAvgHP * numPlayers) / (i * edapModifier * edaeffectivenessModifier)) <= turns)
                {
                    return i;
                }
            }
            
            return maxPI;
        }
        
        public int GetPowerIndexForCrossover(AIDirectorContext directorContext)
        {
            int playerPiecesAliveCount = Mathf.Max(1, gameContext.pieceAndTurnController.GetPlayerPieces().Count);
            AutoBalancingData autoBalancingData = gameContext.commonRegistry.autoBalancingData;
            float difficultyAdjustmentForCrossover = 0.0f;
            // Fixed per-adventure, per-floor offsets in turns; the conditions do not overlap, so
            // at most one applies. It is added to the running adjustment in stateData.
            if (IsRatKingAdventure() && GetCurrentPlayableFloorIndex() == 2)
            {
                difficultyAdjustmentForCrossover = 5.0f;
            }

            if (IsRatKingAdventure() && GetCurrentPlayableFloorIndex() == 3)
            {
                difficultyAdjustmentForCrossover = 4.33f;
            }

            if (IsForestAdventure() && GetCurrentPlayableFloorIndex() == 3)
            {
                difficultyAdjustmentForCrossover = -3.0f;
            }
            
            if (IsTownAdventure() && GetCurrentPlayableFloorIndex() == 1)
            {
                difficultyAdjustmentForCrossover = -2.0f;
            }

            if (IsElvenQueenAdventure() && GetCurrentPlayableFloorIndex() == 1)
            {
                difficultyAdjustmentForCrossover = -1.0f;
            }
            
            // The crossover is searched for over PI 1 to 200.
            return GetPowerIndexForCrossover(1, 200, Mathf.Max(1, playerPiecesAliveCount), autoBalancingData, difficultyAdjustmentForCrossover + directorContext.stateData.currentDifficultyAdjustmentForCrossover);
        }

        public int GetPowerIndexForCrossoverRaw(AIDirectorContext directorContext)
        {
            int playerPiecesAliveCount = Mathf.Max(1, gameContext.pieceAndTurnController.GetPlayerPieces().Count);
            AutoBalancingData autoBalancingData = gameContext.commonRegistry.autoBalancingData;
            // Same search as GetPowerIndexForCrossover but with only the running adjustment,
            // without the adventure and floor offsets.
            return GetPowerIndexForCrossover(1, 200, Mathf.Max(1, playerPiecesAliveCount), autoBalancingData, directorContext.stateData.currentDifficultyAdjustmentForCrossover);
        }

        // Returns a PI level where the given number of players have an equal chance to survive through the expected amount of turns (i.e. crossover point)
        private int GetPowerIndexForCrossover(int minPI, int maxPI, int numPlayers, AutoBalancingData autoBalancingData, float difficultyAdjustment)
        {
            // Walks PI upward while the gap between the falling enemy-kill curve and the rising
            // hero-kill curve keeps shrinking; the first widening means the previous PI was
            // closest. With 1 player and modifiers 1: i = 13 has curves 2.205 and 2.202, gap
            // 0.003; i = 14 has gap 0.32, so 13 is chosen.
            float edaeffectivenessModifier = autoBalancingData.EnemyDamageModifiers[numPlayers-1];
            float phpeffectivenessModifier = autoBalancingData.EnemyHPModifiers[numPlayers-1];
            // Any real gap at the first PI is below this start value, so the first step always
            // records it.
            float minDelta = 9999; // arbitrary high number

            // PI 0 is excluded, since l1 would divide by zero there.
            if (minPI < 1)
            {
                minPI = 1;
            }

            // We're going to find a point where the lines cross points within ranges minPI - maxPI
            for (int i = minPI; i < maxPI; i++)
            {
                float l1 = ((playerAvgHP * numPlayers) / (i * edapModifier * edaeffectivenessModifier));
                float l2 = ((i * phpModifer * phpeffectivenessModifier) / (playerAvgDamageOutputPerTurn * numPlayers));
                float distance = Mathf.Abs(l1 - l2);
                
                // We walked past the intercept point at this step - by the time we hit this code path, we're sure that we're past it by one step.
                if (distance > minDelta)
                {
                    // With a non-zero adjustment, the crossover is turned back into hero turns,
                    // shifted, and converted to PI through the public overload, which also applies
                    // the enemy-count limiter. In the example, turns at 13 are 2.202; plus 5 gives
                    // 7.202, which first reaches at PI 43. Without an adjustment, the limiter is
                    // not applied.
                    if (difficultyAdjustment > 0.0f || difficultyAdjustment < 0.0f)
                    {
                        float turns = ((i-1) * phpModifer * phpeffectivenessModifier) / (playerAvgDamageOutputPerTurn * numPlayers);
                        return GetPowerIndexLevelForPlayerTurnsToWin(turns + difficultyAdjustment, maxPI, false);
                    }
                    return i - 1;
                }
                else
                {
                    minDelta = distance;
                }
            }

            // Should never happen, but we have a good end state
            return maxPI;
        }

        // Pure function, doesn't modify anything in the context
        private int CalculateDifficultySpikeBudget(AIDirectorContext context)
        {
            // Turns come from the dread pacing-spike budget for the floor, with floors 0 and 1
            // sharing one value; other floors keep 0 turns, which yields a PI of 0.
            int turns = 0;
            DreadLevelsData dreadDTO = context.dataHelper.GetDreadDTO();
            switch (GetCurrentPlayableFloorIndex())
            {
                case 0:
                case 1:
                    turns = dreadDTO.PacingSpikeSegmentFloorOneBudget;
                    break;
                case 2:
                    turns = dreadDTO.PacingSpikeSegmentFloorTwoBudget;
                    break;
                case 3:
                    turns = dreadDTO.PacingSpikeSegmentFloorThreeBudget;
                    break;
            }

            // The spike budget is subject to the enemy-count limiter.
            return GetPowerIndexLevelForPlayerTurnsToWin(turns, 200, false);
        }

        private int CalculateZone2InnerSpikeBudget(AIDirectorContext context)
        {
            // Turns stay 0 unless the floor's end-zone spike is enabled in the dread settings.
            int turns = 0;
            DreadLevelsData dreadDTO = context.dataHelper.GetDreadDTO();
            switch (GetCurrentPlayableFloorIndex())
            {
                case 0:
                case 1:
                    if (dreadDTO.FloorOneEndZoneSpike)
                    {
                        turns = dreadDTO.FloorOneEndZoneSpikeMaxBudget;
                    }
                    break;
                case 2:
                    if (dreadDTO.FloorTwoEndZoneSpike)
                    {
                        turns = dreadDTO.FloorTwoEndZoneSpikeMaxBudget;
                    }
                    break;
                case 3:
                    if (dreadDTO.FloorThreeEndZoneSpike)
                    {
                        turns = dreadDTO.FloorThreeEndZoneSpikeMaxBudget;
                    }
                    break;
            }
            
            // Disabled or zero-turn spikes give a budget of 0 without searching; enabled ones
            // bypass the enemy-count limiter.
            if (turns >= 1)
            {
                return GetPowerIndexLevelForPlayerTurnsToWin(turns, 200, true);
            }

            return 0;
        }
        
        public int GetAmbientPowerIndexLevel()
        {
            // The ambient target is the PI heroes can clear in one turn.
            return GetPowerIndexLevelForPlayerTurnsToWin(1.0f, 200, false);
        }

        public int GetDifficultPowerIndexLevel(int levelIndex, AIDirectorContext directorContext)
        {
            // Level index 1 outside the RatKing adventure uses a gentler target of 1.5 turns,
            // capped at 100; every other case uses the crossover.
            if (levelIndex == 1 && !IsRatKingAdventure())
            {
                return GetPowerIndexLevelForPlayerTurnsToWin(1.5f, 100, false);
            }
            return GetPowerIndexForCrossover(directorContext);
        }

        public int GetSuperEasyPowerIndexLevel()
        {
            // Fixed PI by hero count: 1 gives 4, 2 gives 5, and anything else, including 0 or more
            // than 4, gives 6.
            switch(gameContext.pieceAndTurnController.GetPlayerPieces().Count) 
            {
                case 1:
                    return 4;
                case 2:
                    return 5;
                case 3:
                    return 6;
                case 4:
                    return 6;
                default:
                    return 6;
            }
        }

        /// <summary>
        /// Picks the zone whose min tile is nearest to tile by squared distance, skipping zones
        /// with fewer free tiles than minTileCount. It returns null if none qualifies, keeps the
        /// earlier zone on ties, and never picks a zone at squared distance 9999 or more.
        /// </summary>
        public SpawnZone FindClosestSpawnZone(IntPoint2D tile, AIDirectorContext context, int minTileCount, ref TransientBoardState boardState)
        {
            var zones = context.spawnZoneModel.GetAllZones();

            float minDistance = 9999f;
            SpawnZone zone = null;

            for (int i = 0; i < zones.Length; i++)
            {
                var distance = IntPoint2D.SqrDistance(zones[i].TileRect.min, tile);

                if(zones[i].GetAllFreeTiles(ref boardState).Count < minTileCount)
                {
                    continue;
                }

                if (distance < minDistance)
                {
                    minDistance = distance;
                    zone = zones[i];
                }
            }

            return zone;
        }

        /// <summary>
        /// Groups heroes greedily: each hero not yet grouped seeds a blob, and every other
        /// ungrouped hero whose min tile lies within the walkable inclusion distance of the seed
        /// joins it. Membership is measured only from the seed, so in a chain A–B–C where C is out
        /// of A's reach, C starts its own blob. Returns null with no heroes.
        /// </summary>
        public static List<PlayerBlob> CalculatePlayerBlobs(AIDirectorContext context)
        {
            if (context.gameContext.pieceAndTurnController.GetPlayerPieces() == null || context.gameContext.pieceAndTurnController.GetPlayerPieces().Count == 0)
            {
                RG.Log("AIDirectorDataHelper",$"Skipped RecalculatePlayerBlobs() because null/zero player pieces ...");
                return null;
            }
            
            RG.Log("AIDirectorDataHelper",$"Running RecalculatePlayerBlobs() with {context.gameContext.pieceAndTurnController.GetPlayerPieces().Count} players.");
            RG.Log("AIDirectorDataHelper",$"BlobInclusion Radius is set to {AIDirectorConfig.PlayerBlobInclusionDistanceWalkable}");
            
            var blobs = new List<PlayerBlob>();
            var processed = new List<Piece>();

            for (int i = 0; i < context.gameContext.pieceAndTurnController.GetPlayerPieces().Count; i++)
            {
                var iPlayerPiece = context.gameContext.pieceAndTurnController.GetPlayerPieces()[i];

                if(processed.Contains(iPlayerPiece))
                {
                    continue;
                }

                var playerBlob = new PlayerBlob();
                playerBlob.Pieces = new List<Piece>();
                playerBlob.Pieces.Add(iPlayerPiece);

                for (int j = 0; j < context.gameContext.pieceAndTurnController.GetPlayerPieces().Count; j++)
                {
                    var jPlayerPiece = context.gameContext.pieceAndTurnController.GetPlayerPieces()[j];

                    if (processed.Contains(jPlayerPiece))
                    {
                        continue;
                    }

                    var ppos = new List<IntPoint2D>();

                    // The walkable area is measured from the seed's gridPos and rebuilt for each
                    // candidate.
                    context.gameContext.boardModel.GetWalkableTiles(iPlayerPiece.gridPos, AIDirectorConfig.PlayerBlobInclusionDistanceWalkable, ppos);

                    if (ppos.Contains(jPlayerPiece.gridPos.min))
                    {
                        playerBlob.Pieces.Add(jPlayerPiece);
                        processed.Add(jPlayerPiece);
                    }
                }

                // The seed is marked processed only after its inner pass, so later seeds cannot
                // reclaim it.
                processed.Add(iPlayerPiece);
                blobs.Add(playerBlob);
            }

            return blobs;
        }

        public static PlayerBlob FindBiggestPlayerBlob(AIDirectorContext context)
        {
            var playerBlobs = CalculatePlayerBlobs(context);

            PlayerBlob maxBlob = null;
            int max = 0;

            // CalculatePlayerBlobs returns null when there are no heroes, and then there is no
            // blob. Ties keep the earlier blob.
            if (playerBlobs == null)
            {
                return null;
            }

            // max starts at 0, so a blob wins only with a positive Size.
            for (int i = 0; i < playerBlobs.Count; i++)
            {
                var p = playerBlobs[i];

                if (p.Size > max)
                {
                    max = p.Size;
                    maxBlob = p;
                }
            }

            return maxBlob;
        }

        public static List<IntPoint2D> GetShuffledZoneTiles(SpawnZone zone, global::Utils.IRnd rng, ref TransientBoardState boardState)
        {
            // The shuffle uses the deterministic shuffle of the given rng on the list of free
            // tiles.
            var pos = zone.GetAllFreeTiles(ref boardState);
            rng.DeterministicShuffle(ref pos);
            return pos;
        }

        public static IntPoint2D PickRandomFreeTile(SpawnZone zone, global::Utils.IRnd rng, ref TransientBoardState boardState)
        {
            // Returns IntPoint2D.Invalid when the zone has no free tile.
            var pos = zone.GetAllFreeTiles(ref boardState);

            if (pos.Count > 0)
            {
                return pos[rng.Range(0, pos.Count - 1)];
            }
            else
            {
                return IntPoint2D.Invalid;
            }
        }

        /// <summary>
        /// Sorts the list in place by squared distance from each zone's min tile to the blob's
        /// world position and returns the same list. The sort is unstable, so tied zones may swap.
        /// With no blob the list is returned unsorted.
        /// </summary>
        public static List<SpawnZone> SortSpawnZonesByBirdsDistanceToPlayerBlobAscending(List<SpawnZone> zones, PlayerBlob playerBlob, BoardModel boardModel)
        {
            if (playerBlob == null)
            {
                return zones;
            }

            zones.Sort(delegate (SpawnZone x, SpawnZone y)
            {
                // The blob's world position is recomputed for every comparison.
                var offsetToX = x.GetMinTileWorldPos(boardModel) - playerBlob.GetWorldPosition();
                var offsetToY = y.GetMinTileWorldPos(boardModel) - playerBlob.GetWorldPosition();

                var sqrDistanceToX = offsetToX.sqrMagnitude;
                var sqrDistanceToY = offsetToY.sqrMagnitude;

                if (sqrDistanceToX < sqrDistanceToY)
                {
                    return -1;
                }
                else if (sqrDistanceToX > sqrDistanceToY)
                {
                    return 1;
                }

                return 0;
            });

            return zones;
        }

        public static List<SpawnZone> SortSpawnZonesByWalkDistanceToExitAscending(List<SpawnZone> zones)
        {
            // Sorts in place by NumStepsToExit, ascending, and returns the same list; List.Sort is
            // unstable, so tied zones may swap.
            zones.Sort((SpawnZone x, SpawnZone y) => x.NumStepsToExit == y.NumStepsToExit ? 0 : x.NumStepsToExit > y.NumStepsToExit ? 1 : -1);
            return zones;
        }

        public static List<SpawnZone> SortSpawnZonesByWalkDistanceToEntranceAscending(List<SpawnZone> zones)
        {
            // Same as the exit sort, keyed on numStepsToEntrance.
            zones.Sort((SpawnZone x, SpawnZone y) => x.numStepsToEntrance == y.numStepsToEntrance ? 0 : x.numStepsToEntrance > y.numStepsToEntrance ? 1 : -1);
            return zones;
        }
        
        public static int GetUnspentBudget(AIDirectorContext context, SpawnZoneTag spawnZoneTag)
        {
            // A tag with no entry reads as 0 budget.
            if (!context.stateData.unspentBudget.ContainsKey(spawnZoneTag))
            {
                return 0;
            }
            else
            {
                return context.stateData.unspentBudget[spawnZoneTag];
            }
        }

        /// <summary>
        /// Budget accumulates: the entry is created on first transfer and added to afterwards, so
        /// repeated spikes for one tag stack.
        /// </summary>
        public static void TransferUnspentBudget(AIDirectorContext context, SpawnZoneTag spawnZoneTag, int unspentBudget)
        {
            if (!context.stateData.unspentBudget.ContainsKey(spawnZoneTag))
            {
                context.stateData.unspentBudget.Add(spawnZoneTag, unspentBudget);
            }
            else
            {
                context.stateData.unspentBudget[spawnZoneTag] += unspentBudget;
            }
        }

        /// <summary>
        /// Sets the budget to 0 but keeps the key; a tag with no entry is left absent.
        /// </summary>
        public static void ClearUnspentBudget(AIDirectorContext context, SpawnZoneTag spawnZoneTag)
        {
            if (!context.stateData.unspentBudget.ContainsKey(spawnZoneTag))
            {
                return;
            }
            else
            {
                context.stateData.unspentBudget[spawnZoneTag] = 0;
            }
        }

        /// <summary>
        /// Buckets team Two PI into numPools pools by world distance to the nearest hero, divided
        /// by poolDistance and rounded. For example, with poolDistance 2, a nearest distance of 5.2
        /// gives 2.6, which goes to pool 3. Indices past the end go to the last pool, which needs
        /// numPools of at least 1. PI comes from config without filtering or rift weighting.
        /// </summary>
        public static List<int> CalculateThreatDistances(AIDirectorContext context, int poolDistance, int numPools)
        {
            List<int> pools = new List<int>();
            for (int i = 0; i < numPools; i++)
            {
                pools.Add(0);
            }

            List<Piece> enemyPieces = context.gameContext.pieceAndTurnController.GetTeamPieces(Team.Two);
            List<Piece> playerPieces = context.gameContext.pieceAndTurnController.GetPlayerPieces();

            for (int i = 0; i < enemyPieces.Count; i++)
            {
                Piece iEnemyPiece = enemyPieces[i];
                // With no heroes, the distance stays 999, so every enemy lands in the last pool.
                float minDistance = 999;
                for (int j = 0; j < playerPieces.Count; j++)
                {
                    Piece jPlayerPiece = playerPieces[j];
                    float distance = (jPlayerPiece.GameObject.transform.position - iEnemyPiece.GameObject.transform.position).magnitude;

                    if (distance < minDistance)
                    {
                        minDistance = distance;
                    }
                }

                int poolIndex = 0;
                
                if (minDistance < 0.001f)
                {
                    poolIndex = 0;
                }
                else
                {
                    poolIndex = Mathf.RoundToInt(minDistance / poolDistance);
                }
                
                poolIndex = Mathf.Clamp(poolIndex, 0, pools.Count - 1);
                pools[poolIndex] += context.dataHelper.GetPiecePowerIndex(iEnemyPiece.boardPieceId);
            }

            return pools;
        }

        /// <summary>
        /// Sentinels (null, -1, empty string) mean "not overridden", so the live state from
        /// gameContext is used.
        /// </summary>
        private LevelHeatMaps overrideLevelHeatmaps = null;
        private LevelDefinition overrideLevelDefinition;
        private int overrideLevelIndex = -1;
        private int overrideFloorIndex = -1;
        private string overrideLevelName = "";

        /// <summary>
        /// The source of all live level, board, piece and player data.
        /// </summary>
        private readonly GameContext gameContext;

        public AIDirectorDataHelper(GameContext context)
        {
            gameContext = context;
        }

        /// <summary>
        /// Tuning constants shared by both curves: hero damage per turn, hero HP, enemy HP per PI
        /// and enemy damage per PI.
        /// </summary>
        private const float playerAvgDamageOutputPerTurn = 6.79f;
        private const float playerAvgHP = 11.25f;
        private const float phpModifer = 1.15f;
        private const float edapModifier = 0.3925f;
    }
}
