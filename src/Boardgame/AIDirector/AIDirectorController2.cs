/*
 * Places enemies and loot on a board level. Before play, PrepareLoadNewLevel builds a monster deck
 * and tags spawn zones by walking distance to the exit and to the entrance. It then places the
 * keyholder, gold, summoners, the boss group and ambient enemies. During play, TryDiscoverZones
 * spends a budget on each newly discovered zone, scaled by a repeating five-entry pacing cycle,
 * and adds challenge and dynamic spawns near the players. A spike lock holds budgets at ambient
 * rates and demotes Zone2 zones until it expires, and once lifted it restores Zone2 tags. All of
 * this state lives in context.stateData, so PrepareLoadNewLevel must run before any per-round
 * call.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Board;
using Data.GameData;
using GameData = Data.GameData;
using DataKeys;
using Prototyping;
using UnityEngine;
using Utils;
using Boardgame.Data;

namespace Boardgame.AIDirector
{
    public class AIDirectorController2
    {
        private const string LOG_CAT = "Tamsin";

        // percents for zone size doesn't need to add to 100%, because of SortSpawnZonesByWalkDistanceToExitAscending it will use the smaller zone, in lower floors
        private float Zone1_Large_PercentCoverage = 0.25f;
        /// <summary>
        /// Zone1 coverage is a fraction of the zone list sorted by walking distance to the
        /// entrance; TagSpawnZones picks the Large, Medium or Small value by level size, with
        /// Medium as the fallback.
        /// </summary>
        private float Zone1_Medium_PercentCoverage = 0.32f;
        private float Zone1_Small_PercentCoverage = 0.32f;

        /// <summary>
        /// Zone2 coverage is a fraction of the zone list sorted by walking distance to the exit, so
        /// 0.46 tags roughly the closest 46% of zones to the exit as Zone2.
        /// </summary>
        private float Zone2_Large_PercentCoverage = 0.46f;
        private float Zone2_Medium_PercentCoverage = 0.44f;
        private float Zone2_Small_PercentCoverage = 0.42f;

        /// <summary>
        /// These three are never assigned here, so they hold 0; the outer-ring branch in
        /// TagSpawnZones only tags zones when the chosen value is above zero.
        /// </summary>
        private float Zone2_OuterRing_Large_PercentCoverage;
        private float Zone2_OuterRing_Medium_PercentCoverage;
        private float Zone2_OuterRing_Small_PercentCoverage;

        // max walking distance from the exit for summoner spawns
        private const int elvenSummonerMaxSpawnDistanceFromExit = 10;

        /// <summary>
        /// Challenge mode makes HandleDiscoveredZone mark zones as triggered without spawning
        /// anything; it is toggled or set by the debug commands.
        /// </summary>
        public enum DirectorMode
        {
            Regular,
            Challenge,
        }

        /// <summary>
        /// Passed into CustomSpawn, where Dynamic and Challenge add bloodhound wake-up and
        /// Keyholder and Ambient add the ambient-enemy effect, and into every spawn log entry.
        /// </summary>
        public enum SpawnType
        { 
            Keyholder,
            Boss,
            ZoneTrigger,
            Dynamic,
            Challenge,
            Ambient,
            // if adding more, append to the end of the enum, as it will be used for tracking.
        }

        /// <summary>
        /// Created once by SetupDebugPanel and kept across levels; every method that logs checks it
        /// for null, so the director runs the same with or without it.
        /// </summary>
        private AIDirectorDebugPanel debugPanel;

        /// <summary>
        /// Carries the zone picked for a keyholder or boss plus two tiles: the final spawn tile and
        /// a backup tile from the first distance-valid zone. Both start Invalid so callers can tell
        /// when nothing was found.
        /// </summary>
        private class PickSpawnZoneForKeyholderResult
        {
            public SpawnZone spawnZone;
            public IntPoint2D backupKeyHolderPosition = IntPoint2D.Invalid;
            public IntPoint2D keyHolderPosition = IntPoint2D.Invalid;
        };

        /// <summary>
        /// Level setup order matters: the deck must exist before the keyholder and the CustomSpawn
        /// calls draw from it, and zones must be tagged before anything picks a zone by tag. The
        /// spike lock and pacing array are reset here so that each level starts locked, at pacing
        /// index state carried in stateData, with zero spent budget.
        /// </summary>
        public void PrepareLoadNewLevel(AIDirectorContext context, ref TransientBoardState boardState, IRnd rng)
        {
            RG.Log(LOG_CAT, "AIDirectorController2.PrepareNewLevel");

            LevelSequence.GameType gameType = context.gameContext.levelManager.GetLevelSequence().gameType;

            // prepare monster deck
            context.monsterDeck = AIDirectorDeckConstructor.ConstructMonsterDeck(context.gameContext.gameDataAPI, context.dataHelper.GetCurrentPlayableFloorIndex(), rng, gameType);

            // unspent budget dictionary init
            context.stateData.unspentBudget = new Dictionary<SpawnZoneTag, int>();

            // Taken once and reused for zone tagging and summoner counts, so both see the same
            // floor.
            int floorIndex = context.dataHelper.GetCurrentPlayableFloorIndex();

            // spatial pacing array
            SetupSpatialPacingArray(context);

            // spike lock
            SetupSpikeLock(context);

            // spawnzone tagging
            TagSpawnZones(context, context.dataHelper.GetLevelSize(), floorIndex);

            // spawn keyholder and gold
            bool isBossLevel = context.dataHelper.IsBossLevel();
            // Boss levels never get a keyholder or gold piles, even if ShouldSpawnKey is true.
            if (!isBossLevel && context.dataHelper.ShouldSpawnKey())
            {
                SpawnKeyholder(context, rng, ref boardState);
                SpawnGold(context, rng, ref boardState);
            }

            // spawn elven summoners / bird summoners
            if (context.dataHelper.ShouldSpawnSpecialEnemies())
            {
                SpawnSpecialEnemies(floorIndex, context, rng, ref boardState);
            }

            // Spawn boss and minions
            if (isBossLevel)
            {
                // Runs after the summoners, so boss and minion placement only sees tiles still
                // free at that point.
                SpawnBossAndMinions(context, rng, ref boardState);
            }

            // spawn ambient enemies.
            SpawnAmbientEnemies(context, rng, ref boardState);


            // our debug panel works local, server and client
            SetupDebugPanel(context);
            // The panel is created just before this check, so it is only null if SetupDebugPanel
            // failed to add the component.
            if (debugPanel != null)
            {
                // inject panel and remove entries
                if (context.monsterDeck != null)
                {
                    // The deck log is cleared and refilled for each level so the panel only shows
                    // the current level's deck.
                    context.monsterDeck.InjectAIDirectorDebugPanel(debugPanel);
                    debugPanel.ClearMonsterDeckLog();
                    // fill with initial data
                    context.monsterDeck.Debug_CreateLogEntries();
                }
            }
            
        }

        /// <summary>
        /// Runs the deck generation test for the current floor and game type; it spawns nothing.
        /// </summary>
        private void DebugOnly_TestMonsterDeckGeneration(AIDirectorContext context, LevelSequence.GameType gameType, IRnd rng)
        {
            MonsterDeckUtils.TestMonsterDeckGeneration(context.gameContext.gameDataAPI, context.dataHelper.GetCurrentPlayableFloorIndex(), gameType, rng);
        }

        /// <summary>
        /// Spreads gold piles over the level. Zones are visited nearest-to-exit first, and in each
        /// pass every zone with a free tile rolls against GoldPileChancePerZone. Passes repeat
        /// until the pile budget is spent or 99 passes have run.
        /// </summary>
        private void SpawnGold(AIDirectorContext context, IRnd rng, ref TransientBoardState boardState)
        {
            DreadLevelsData currentLevelDreadDTO = context.dataHelper.GetDreadDTO();
            // The budget is a pile count, not a gold amount; see CalculateGoldPileBudget.
            int numPilesToSpawn = CalculateGoldPileBudget(context);
            
            RG.Log(LOG_CAT, "piles to spawn:" + numPilesToSpawn + " dread level name:" + currentLevelDreadDTO.Name + " description:" + currentLevelDreadDTO.Description);

            List<SpawnZone> SpawnZonesSelection = new List<SpawnZone>(context.spawnZoneModel.GetAllZones());
            // Sorting means zones nearest the exit get the first roll in every pass, so when the
            // budget runs out early they hold most of the piles.
            SpawnZonesSelection = AIDirectorDataHelper.SortSpawnZonesByWalkDistanceToExitAscending(SpawnZonesSelection);

            // Caps the outer passes at 99 so that a low chance or a board with no free tiles
            // cannot loop forever.
            int avoidInfiniteLoopCounter = 0;

            while (numPilesToSpawn > 0 && avoidInfiniteLoopCounter < 99)
            {
                avoidInfiniteLoopCounter++;

                for (int i = 0; i < SpawnZonesSelection.Count; i++)
                {
                    SpawnZone zone = SpawnZonesSelection[i];
                    // A zone with no free tile returns an invalid point and is skipped without
                    // consuming a roll.
                    IntPoint2D goldPileTile = AIDirectorDataHelper.PickRandomFreeTile(zone, rng, ref boardState);
                    if (goldPileTile.IsValid)
                    {
                        // calc percentage of gold pile spawn
                        int percentageCalc = rng.Range(0, 100);

                        // For example, with GoldPileChancePerZone at 30, only a roll of 0 to 29
                        // places a pile; the extra budget check keeps the count from going below
                        // zero.
                        if (percentageCalc < currentLevelDreadDTO.GoldPileChancePerZone && numPilesToSpawn > 0)
                        {
                            numPilesToSpawn--;
                            // spawn gold pile
                            PieceSpawnSettings goldPile = new PieceSpawnSettings(BoardPieceId.GoldPile, Team.None).SetSpawnTile(goldPileTile);
                            context.spawner.SpawnPiece(context, goldPile, ref boardState);
                        }
                        // This break only leaves the zone loop; the while condition then sees a
                        // zero budget and ends the passes.
                        if (numPilesToSpawn <= 0)
                        {
                            // gold spawned
                            break;
                        }
                    }
                }
            }            
        }

        /// <summary>
        /// Every level starts locked with nothing spent; HandleSpikeLock later clears the lock, and
        /// HandleDiscoveredZone reads it to pick the budget rate.
        /// </summary>
        private void SetupSpikeLock(AIDirectorContext context)
        {
            context.stateData.difficultySpikeLock = true;
            context.stateData.spentSpawnBudgetPointsCounter = 0;
        }

        private void SetupSpatialPacingArray(AIDirectorContext context)
        {
            DreadLevelsData currentLevelDreadDTO = context.dataHelper.GetDreadDTO();
            // Five segments, one per pacing multiplier from the dread data;
            // fetchNextPacingPatternEntry cycles through them in order.
            const int fixedSpatialPacingArraySize = 5;

            context.stateData.spatialPacingArray = new float[fixedSpatialPacingArraySize];
            for (int i = 0; i < context.stateData.spatialPacingArray.Length; i++)
            {
                // initialize empty
                context.stateData.spatialPacingArray[i] = 0.0f;
            }

            // fixed array
            context.stateData.spatialPacingArray[0] = currentLevelDreadDTO.PacingStandardSegmentOneMultiplier;
            context.stateData.spatialPacingArray[1] = currentLevelDreadDTO.PacingStandardSegmentTwoMultiplier;
            context.stateData.spatialPacingArray[2] = currentLevelDreadDTO.PacingStandardSegmentThreeMultiplier;
            context.stateData.spatialPacingArray[3] = currentLevelDreadDTO.PacingStandardSegmentFourMultiplier;
            context.stateData.spatialPacingArray[4] = currentLevelDreadDTO.PacingStandardSegmentFiveMultiplier;
        }


        /// <summary>
        /// Per-turn entry point. Queued challenge points are spent first, then the spike lock is
        /// re-evaluated so that dynamic spawning and zone budgets see the current lock state.
        /// Finally each newly discovered zone that has not triggered yet is handled.
        /// </summary>
        public void TryDiscoverZones(AIDirectorContext context, IRnd rng, ref TransientBoardState boardState)
        {
            RG.Log(LOG_CAT, "TryDiscoverZones!");
            // Challenge points only arrive through DEBUGCOMMAND_Challenge, which adds to this
            // counter.
            if (context.stateData.challengePointsToSpawn > 0)
            {
                HandleChallengeSpawning(context, rng, ref boardState);
            }

            HandleSpikeLock(context);
            // dynamic spawning
            DynamicSpawning(context, rng, ref boardState);

            SpawnZoneSet newlyDiscoveredZoneSet = context.spawnZoneModel.GetNewlyDiscoveredSpawnZones();
            // Without newly discovered zones, only challenge and dynamic spawning happen on this
            // call.
            if (newlyDiscoveredZoneSet == null || newlyDiscoveredZoneSet.Count == 0) return;

            // Running total of power index spent on zones in this call; under the spike lock,
            // HandleDiscoveredZone zeroes later zones once this passes the crossover value.
            int usedBudgetThisRound = 0;
            for (int i = 0, count = newlyDiscoveredZoneSet.Count; i < count; i++)
            {
                SpawnZone newlyDiscoveredZone = newlyDiscoveredZoneSet[i];
                // Zones near the entrance are pre-triggered in TagSpawnZones, so they are skipped
                // here and never spawn from discovery.
                if (newlyDiscoveredZone.HasTriggered) continue;

                int usedThisTurn = HandleDiscoveredZone(context, newlyDiscoveredZone, rng, usedBudgetThisRound, ref boardState);
                usedBudgetThisRound += usedThisTurn;
            }
        }

        /// <summary>
        /// Clears the spike lock when at least two of three conditions hold and the board is after
        /// crossover. The conditions are spending at or above three times the difficult power index
        /// level, reaching round 5, and having at least five converted zones.
        /// </summary>
        private void HandleSpikeLock(AIDirectorContext context)
        {
            bool isBossLevel = context.dataHelper.IsBossLevel();
            LevelDefinition.LevelSize levelSize = context.dataHelper.GetLevelSize();
            // For example, a difficult level of 8 gives a threshold of 24, so 24 or more spent
            // points makes this true.
            bool overBudget = context.stateData.spentSpawnBudgetPointsCounter >= Mathf.RoundToInt(context.dataHelper.GetDifficultPowerIndexLevel(context.dataHelper.GetCurrentLevelIndex(), context) * 3);
            // True while the crossover power index is still above the power currently on the
            // board.
            bool afterCrossOver = context.dataHelper.GetPowerIndexForCrossover(context) > context.dataHelper.PowerIndexOnBoard(true, true);
            bool afterRoundFive = context.gameContext.pieceAndTurnController.CurrentRound >= 5;
            // Because && binds tighter than ||, this applies to every large level and to rat king
            // boss levels only, where the crossover test is bypassed.
            if (levelSize == LevelDefinition.LevelSize.Large || isBossLevel && context.dataHelper.IsRatKingAdventure())
            {
                // fixed AfterCrossOver condition so it can reach also the end of boss levels
                afterCrossOver = true;
                afterRoundFive = context.gameContext.pieceAndTurnController.CurrentRound >= 5;
            }
            bool zonesConverted = context.stateData.zonesConverted >= 5;
            // Two of three are needed, for example round 6 with 30 points spent against a
            // threshold of 24 expires the lock even with no converted zones.
            bool spikeLockExpired = (overBudget ? 1 : 0) + (afterRoundFive ? 1 : 0) + (zonesConverted ? 1 : 0) >= 2;

            // skip spike zone and spikelock if boss level with rat king
            if (isBossLevel && context.dataHelper.IsRatKingAdventure())
            {
                // Rat king boss levels have their lock cleared on every call regardless of the
                // other conditions.
                context.stateData.difficultySpikeLock = false;
            }

            if (context.stateData.difficultySpikeLock && spikeLockExpired && afterCrossOver)
            {
                context.stateData.difficultySpikeLock = false;
            }
        }


        /// <summary>
        /// Feeds per-round statistics to the debug panel when present and always to MotherTracker,
        /// ending with TrackEndOfTurnState.
        /// </summary>
        public void OnNewRoundStarted(AIDirectorContext context, int roundNumber, IRnd rng)
        {
            RG.Log(LOG_CAT, string.Format("OnNewRoundStated {0}!", roundNumber));
            if (debugPanel != null)
            {
                debugPanel.AddRoundLogEntry(
                    AIDirectorDebugPanel.RoundLogEntry.CreateRoundLogEntry(
                        context.gameContext.pieceAndTurnController.CurrentRound,
                        context.dataHelper.GetCurrentPlayableFloorIndex(),
                        context.dataHelper.PowerIndexOnBoard(true, true),
                        context.dataHelper.GetPowerIndexForCrossoverRaw(context),
                        context.dataHelper.EnemiesOnBoard(),
                        context.dataHelper.PlayerPiecesOnBoard(),
                        context.stateData.difficultySpikeLock,
                        context.gameContext.levelManager.GetLevelSequence().gameType.ToString()
                    )
                );

                // Threat distances are calculated with 4 and with the summoner exit distance
                // constant of 10, and 4 is also stored in the entry.
                debugPanel.AddRoundThreatDistanceEntry(
                    AIDirectorDebugPanel.RoundThreatDistanceEntry.CreateRoundLogEntry(
                        roundNumber,
                        4,
                        AIDirectorDataHelper.CalculateThreatDistances(context, 4, elvenSummonerMaxSpawnDistanceFromExit)
                    )
                );
            }

            MotherTracker.motherTrackerData.roundIndex = context.gameContext.pieceAndTurnController.CurrentRound;
            MotherTracker.motherTrackerData.powerIndexOnBoard = context.dataHelper.PowerIndexOnBoard(true, true);
            MotherTracker.motherTrackerData.enemyPiecesOnBoard = context.dataHelper.EnemiesOnBoard();
            MotherTracker.motherTrackerData.playerPiecesOnboard = context.dataHelper.PlayerPiecesOnBoard();

            // health and gold from all connected players
            int totalHealth = 0;
            // Counts every non-null player piece rather than every player, so the average below is
            // per piece.
            int numPlayers = 0;
            int goldAmount = 0;
            List<PlayerId> playerIds = PlayerHub.GetConnectedPlayerIds();
            for (int i = 0; i < playerIds.Count; i++)
            {
                IReadOnlyList<Piece> playerPieces = context.gameContext.pieceAndTurnController.GetPlayerPieces(playerIds[i]);
                foreach (Piece piece in playerPieces)
                {
                    if (piece != null)
                    {
                        // Armor and health are summed together as one health figure.
                        totalHealth += piece.GetArmor() + piece.GetHealth();
                        numPlayers++;
                        goldAmount += piece.GetGoldAmount();
                    }
                }
            }
            // Integer division with a floor of one piece, for example two pieces at 10+5 and 8+0
            // give 23 / 2 = 11, and no pieces give 0.
            MotherTracker.motherTrackerData.averagePlayerHealth = totalHealth / Mathf.Max(numPlayers, 1);
            MotherTracker.motherTrackerData.playersGold = goldAmount;
            MotherTracker.TrackEndOfTurnState();

        }

        /// <summary>
        /// Only writes a log line; no spawning happens at the start of the enemies' turn.
        /// </summary>
        public void OnEnemiesTurnStarted(AIDirectorContext context, int roundNumber, IRnd rng, ref TransientBoardState boardState)
        {
            RG.Log(LOG_CAT, string.Format("OnEnemiesTurnStarted {0}!", roundNumber));
        }


        /// <summary>
        /// Flips between Regular and Challenge; in Challenge mode, discovered zones trigger without
        /// spawning.
        /// </summary>
        public void DEBUGCOMMAND_ToggleStandby(AIDirectorContext context)
        {
            if (context.stateData.directorMode == DirectorMode.Regular)
            {
                context.stateData.directorMode = DirectorMode.Challenge;
            }
            else
            {
                context.stateData.directorMode = DirectorMode.Regular;
            }
            Notification.ShowText(null, Vector3.zero + new Vector3(0, 4, 0), "AIDirectorController Mode set to:" + context.stateData.directorMode.ToString(), Color.green, 5);
        }

        /// <summary>
        /// Queues challenge points for the next TryDiscoverZones, which spends them through
        /// HandleChallengeSpawning. A zero argument becomes 10, the value of the summoner distance
        /// constant, and repeated calls add up.
        /// </summary>
        public void DEBUGCOMMAND_Challenge(AIDirectorContext context, int PowerIndexPoints)
        {
            if (PowerIndexPoints == 0)
            {
                PowerIndexPoints = elvenSummonerMaxSpawnDistanceFromExit;
            }

            context.stateData.directorMode = DirectorMode.Challenge;
            Notification.ShowText(null, Vector3.zero + new Vector3(0, 4, 0), "Challenge accepted! SpawnBudget:" + PowerIndexPoints.ToString(), Color.green, 5);
            context.stateData.challengePointsToSpawn = context.stateData.challengePointsToSpawn + PowerIndexPoints;
        }

        /// <summary>
        /// Logs the floor, dread name and the three floor values each for the Zone2 spike budget
        /// and the end-zone spike maximum.
        /// </summary>
        public void DEBUGCOMMAND_PrintSettings(AIDirectorContext context)
        {
            string debugmessage = "";
            debugmessage = debugmessage + "Current Floor Index:" + context.dataHelper.GetCurrentPlayableFloorIndex().ToString() + " | " + context.dataHelper.GetDreadDTO().DevName + " | ";
            debugmessage = debugmessage + "DreadSettings Zone2 Spike:" + context.dataHelper.GetDreadDTO().PacingSpikeSegmentFloorOneBudget.ToString() + "," + context.dataHelper.GetDreadDTO().PacingSpikeSegmentFloorTwoBudget.ToString() + "," + context.dataHelper.GetDreadDTO().PacingSpikeSegmentFloorThreeBudget.ToString() + " | ";
            debugmessage = debugmessage + "DreadSettings EndZone Spike:" + context.dataHelper.GetDreadDTO().FloorOneEndZoneSpikeMaxBudget.ToString() + "," + context.dataHelper.GetDreadDTO().FloorTwoEndZoneSpikeMaxBudget.ToString() + "," + context.dataHelper.GetDreadDTO().FloorThreeEndZoneSpikeMaxBudget.ToString() + " | ";
            RG.Log(LOG_CAT, debugmessage);
        }

        /// <summary>
        /// Spends queued challenge points on zones not seen for at least two rounds, or never seen,
        /// nearest to the exit first. Pieces are capped at cost 99 and get bloodhound wake-up
        /// through the Challenge spawn type.
        /// </summary>
        private void HandleChallengeSpawning(AIDirectorContext context, IRnd rng, ref TransientBoardState boardState)
        {
            List<SpawnZone> SpawnZonesSelection = GetSpawnZoneCandidates(context, 2, true);
            // sort spawnzones by zone priority then order retrieved for this selection.
            SpawnZonesSelection = AIDirectorDataHelper.SortSpawnZonesByWalkDistanceToExitAscending(SpawnZonesSelection);

            // set challenge points to spawn as custom challenge budget override
            int customBudget = context.stateData.challengePointsToSpawn;
            for (int i = 0; i < SpawnZonesSelection.Count; i++)
            {
                SpawnZone zone = SpawnZonesSelection[i];
                customBudget = CustomSpawn(context, zone, rng, customBudget, true, 1, 99, SpawnType.Challenge, ref boardState, false);

                // CustomSpawn returns the remaining points, which may be negative after the last
                // piece; any value at or below zero stops the zone walk.
                if (customBudget <= 0)
                {
                    break;
                }
            }
            // Leftover points are dropped rather than carried to the next call.
            context.stateData.challengePointsToSpawn = 0;
        }

        /// <summary>
        /// Spawns awake, bloodhound-enabled enemies out of sight of the players from round 5
        /// onward. It uses the ambient rate while the spike lock is on and the difficult rate once
        /// it is off.
        /// </summary>
        private void DynamicSpawning(AIDirectorContext context, IRnd rng, ref TransientBoardState boardState)
        {
            const int minRound = 4;
            // Rounds 1 to 4 never get dynamic spawns because the check is less than or equal.
            if (context.gameContext.pieceAndTurnController.CurrentRound <= minRound)
            {
                return;
            }

            int ambientPoints = context.dataHelper.GetAmbientPowerIndexDelta();
            if (!context.stateData.difficultySpikeLock)
            {
                ambientPoints = context.dataHelper.GetDifficultPowerIndexDelta(context, context.dataHelper.GetCurrentLevelIndex());
            }


            // any zone spawning
            if (ambientPoints > 0)
            {
                // select zones that haven't been seen for a few rounds, or never
                const int turnsSinceLastSeenMin = 3;
                const int pickZoneRange = 99;
                const bool includeUnseenZones = true;
                // Only zones the players have not seen for three rounds, or never, are considered,
                // so spawns stay out of recent view.
                List<SpawnZone> SpawnZonesSelection = GetSpawnZoneCandidates(context, turnsSinceLastSeenMin, includeUnseenZones);

                // sort zones by straight-line distance to the biggest group of players
                SpawnZonesSelection = AIDirectorDataHelper.SortSpawnZonesByBirdsDistanceToPlayerBlobAscending(SpawnZonesSelection, AIDirectorDataHelper.FindBiggestPlayerBlob(context), context.gameContext.boardModel);

                // go over zones in order until the budget is spent
                for (int i = 0; i < SpawnZonesSelection.Count; i++)
                {
                    // Zones are visited nearest-first to the largest player group, so the budget
                    // lands as close to the players as the unseen zones allow.
                    SpawnZone zone = SpawnZonesSelection[i];
                    ambientPoints = CustomSpawn(context, zone, rng, ambientPoints, true, 1, pickZoneRange, SpawnType.Dynamic, ref boardState, false);

                    if (ambientPoints <= 0)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Greedy spawn in one zone. Shuffled free tiles are walked and a deck entry costing at
        /// most maxPowerIndexCost is drawn for each. Every drawn piece subtracts its power index,
        /// and the walk stops when points reach zero or below, or when the saturation rule fires.
        /// The remaining points are returned and may be negative.
        /// </summary>
        private int CustomSpawn(AIDirectorContext context, SpawnZone zone, IRnd rng, int PowerIndexPoints, bool applyZoneSaturationRule, int minPowerIndexCost, int maxPowerIndexCost, SpawnType spawnType, ref TransientBoardState boardState, bool applyBloodhound)
        {
            List<IntPoint2D> zoneTiles = AIDirectorDataHelper.GetShuffledZoneTiles(zone, rng, ref boardState);

            // greedy version of zone spawning that ignores the deck weighting setting (not used for regular zone pacing, but for dynamic spawns and boss levels)
            int powerIndexPoints = PowerIndexPoints;
            int spawnZonePowerIndexAmount = 0;
            int spawnedCounter = 0;
            for (int i = 0; i < zoneTiles.Count; i++)
            {
                IntPoint2D spawnTargetTile = zoneTiles[i];

                // select a spaawnable piece
                MonsterDeck.MonsterDeckEntry entry = context.monsterDeck.DrawEntry(SpawnZoneTag.Normal, maxPowerIndexCost, context, context.dataHelper.IsBossLevel());
                // A null draw leaves the tile empty and moves on to the next tile, so a deck with
                // nothing cheap enough spends nothing.
                if (entry != null)
                {
                    //  spawn the piece entry.boardpieceIdentifier
                    PieceSpawnSettings spawnSettings = new PieceSpawnSettings(entry.BoardPieceId, Team.Two).SetSpawnTile(spawnTargetTile);
                    // Pieces listed in ZeroRotationOnSpawnPieces always face rotation 0; others
                    // get a random rotation.
                    if (Enum.IsDefined(typeof(ZeroRotationOnSpawnPieces), (int)entry.BoardPieceId))
                    {
                        spawnSettings.SetFixedRotation(0.0f);
                    }
                    else
                    {
                        spawnSettings.SetRandomRotation(rng);
                    }

                    // The applyBloodhound flag lets other spawn types, such as the boss escort,
                    // get the same wake-up.
                    if (spawnType == SpawnType.Dynamic || spawnType == SpawnType.Challenge || applyBloodhound)
                    {
                        spawnSettings.SetHasBloodhound(PieceSpawnSettings.BloodHoundStatus.EnableAndWakeUp);
                    }

                    if (spawnType == SpawnType.Keyholder || spawnType == SpawnType.Ambient)
                    {
                        spawnSettings.AddEffectState(EffectStateType.AIDirectorAmbientEnemy);
                    }

                    context.spawner.SpawnPiece(context, spawnSettings, ref boardState);
                    spawnedCounter++;

                    // deduce part of the budget
                    PieceConfigData pieceConfigEntry = context.dataHelper.GetPieceConfigDTO(entry.BoardPieceId);
                    powerIndexPoints -= pieceConfigEntry.PowerIndex;
                    spawnZonePowerIndexAmount += pieceConfigEntry.PowerIndex;

                    // no loop if we're out of budget, or we are saturzating the space with spawning
                    if ((applyZoneSaturationRule && spawnedCounter > 0 && zoneTiles.Count > 0 && ((float)spawnedCounter / (float)zoneTiles.Count) >= GameData.AIDirectorConfig.AllowedSpawnZoneSaturation) || (powerIndexPoints <= 0))
                    {
                        break;
                    }
                }
            }

            // Adds to the zone's existing spent budget, unlike HandleDiscoveredZone, which
            // overwrites it.
            zone.SpentSpawnBudget += spawnZonePowerIndexAmount;
            if (spawnZonePowerIndexAmount > 0)
            {
                zone.DynamicSpawnsCounter++;
            }

            // tracking dynamic spawns
            LogSpawning(AIDirectorDebugPanel.SpawnLogEntry.CreateSpawnLogEntry(spawnType, context.gameContext.pieceAndTurnController.CurrentRound, false, spawnZonePowerIndexAmount, zone.spawnZoneTag, -1f));

            return powerIndexPoints;
        }

        /// <summary>
        /// Spends a budget on one newly discovered zone. The spike lock first demotes or restores
        /// the zone's tag. The budget is the lock-dependent rate times the next pacing multiplier
        /// plus any carry-over for the tag, and it is then spent greedily from the tag's deck. It
        /// returns the power index spawned, which TryDiscoverZones adds to its round total.
        /// </summary>
        private int HandleDiscoveredZone(AIDirectorContext context, SpawnZone zone, IRnd rng, int usedBudgetThisRound, ref TransientBoardState boardState)
        {
            // no spawns with challenge boss
            if (context.stateData.directorMode == DirectorMode.Challenge)
            {
                // Marking it triggered means the zone never gets another discovery spawn, even
                // after Challenge mode ends.
                zone.HasTriggered = true;
                return 0;
            }

            // convert Zone2 zones while under the spike lock
            if (context.stateData.difficultySpikeLock && zone.spawnZoneTag == SpawnZoneTag.Zone2)
            {
                // Demoted zones draw from the Normal deck and add to zonesConverted, which counts
                // toward lifting the spike lock.
                zone.spawnZoneTag = SpawnZoneTag.Normal;
                context.stateData.zonesConverted++;
                if (debugPanel != null)
                {
                    debugPanel.AddZoneConversionEntry(
                        AIDirectorDebugPanel.ZoneConversionEntry.CreateZoneConversionEntry(
                            context.gameContext.pieceAndTurnController.CurrentRound,
                            SpawnZoneTag.Zone2.ToString(),
                            SpawnZoneTag.Normal.ToString()
                        )
                    );
                }
            }
            else
            {
                // restore zones that have been converted on the spike lock
                if (!context.stateData.difficultySpikeLock)
                {
                    // Restoration counts down zonesConverted, so it promotes as many Normal or
                    // Zone1 zones as were demoted, not necessarily the same zones.
                    if (zone.spawnZoneTag == SpawnZoneTag.Normal || zone.spawnZoneTag == SpawnZoneTag.Zone1)
                    {
                        if (context.stateData.zonesConverted > 0)
                        {
                            SpawnZoneTag sourceTag = zone.spawnZoneTag;
                            zone.spawnZoneTag = SpawnZoneTag.Zone2;
                            context.stateData.zonesConverted--;
                            if (debugPanel != null)
                            {
                                debugPanel.AddZoneConversionEntry(
                                    AIDirectorDebugPanel.ZoneConversionEntry.CreateZoneConversionEntry(
                                        context.gameContext.pieceAndTurnController.CurrentRound,
                                        sourceTag.ToString(),
                                        SpawnZoneTag.Zone2.ToString()
                                    )
                                );
                            }
                        }
                    }
                }
            }


            // Depending on the difficultySpikeLock we can have two different pacing contributions
            int ambientPoints = context.dataHelper.GetAmbientPowerIndexDelta();
            // Once the lock is off, the budget uses the post-crossover difficult rate.
            if (!context.stateData.difficultySpikeLock)
            {
                // intended postcrossover pacing
                ambientPoints = context.dataHelper.GetDifficultPowerIndexDelta(context, context.dataHelper.GetCurrentLevelIndex());
            }
            else
            {
                // custom and lower rates during pre-crossover pacing, we exaggerate the control by forcing pacing to zero after the expected budget is consummed (could still choose to go below)
                if (usedBudgetThisRound > context.dataHelper.GetPowerIndexForCrossoverRaw(context))
                {
                    // Under the lock, once this call's earlier zones have spent more than the raw
                    // crossover value, later zones get no rate budget, although carry-over can
                    // still add some.
                    ambientPoints = 0;
                }
            }


            // multiplicative
            float pacingMultiplier = fetchNextPacingPatternEntry(context); // 0 means no spawns, used for debugging
            // For example, 6 ambient points with a multiplier of 1.5 round to a budget of 9; a
            // multiplier of 0 gives 0.
            int budget = Mathf.RoundToInt(ambientPoints * pacingMultiplier);

            // bigger spikes 
            context.dataHelper.CheckDifficultySpikes(context, zone.spawnZoneTag);


            // take any unused budget from previous zone and add it to this one
            int unspentBudget = AIDirectorDataHelper.GetUnspentBudget(context, zone.spawnZoneTag);
            // The carry-over for this tag is consumed and cleared here, so it only ever reaches
            // one zone; it can be negative and reduce this budget.
            budget = budget + unspentBudget;
            AIDirectorDataHelper.ClearUnspentBudget(context, zone.spawnZoneTag);


            // A zero or negative budget still triggers the zone, so it will not be revisited.
            if (budget <= 0)
            {
                zone.HasTriggered = true;
                // log
                LogSpawning(AIDirectorDebugPanel.SpawnLogEntry.CreateSpawnLogEntry(SpawnType.ZoneTrigger, context.gameContext.pieceAndTurnController.CurrentRound, false, 0, zone.spawnZoneTag, pacingMultiplier));
                return 0;
            }

            // Tiles are shuffled so spawn positions differ within the zone.
            List<IntPoint2D> zoneTiles = AIDirectorDataHelper.GetShuffledZoneTiles(zone, rng, ref boardState);

            // greedy version of zone spawning that ignores the deck weighting setting
            int powerIndexPoints = budget; // tracks margin per zone, consize so it doesn't confuse with global spawn budget usage
            int spawnZonePowerIndexAmount = 0;
            int spawnedCounter = 0;
            for (int i = 0; i < zoneTiles.Count; i++)
            {
                IntPoint2D spawnTargetTile = zoneTiles[i];

                // select a spaawnable piece
                MonsterDeck.MonsterDeckEntry entry = context.monsterDeck.DrawEntry(zone.spawnZoneTag, context.dataHelper.IsBossLevel());
                // Draws from the deck for this zone's tag, so Zone1, Zone2 and Normal zones can
                // field different pieces.
                if (entry != null)
                {
                    //  spawn the piece entry.boardpieceIdentifier
                    PieceSpawnSettings spawnSettings = new PieceSpawnSettings(entry.BoardPieceId, Team.Two).SetSpawnTile(spawnTargetTile);
                    if (Enum.IsDefined(typeof(ZeroRotationOnSpawnPieces), (int)entry.BoardPieceId))
                    {
                        spawnSettings.SetFixedRotation(0.0f);
                    }
                    else
                    {
                        spawnSettings.SetFixedRotation(rng.Range(0.0f, 360.0f));
                    }
                    context.spawner.SpawnPiece(context, spawnSettings, ref boardState);
                    spawnedCounter++;

                    // deduce part of the budget
                    int pieceBudget = context.dataHelper.GetPiecePowerIndex(entry.BoardPieceId);
                    // Budget is spent per piece after spawning, so the last piece may overshoot.
                    powerIndexPoints -= pieceBudget;
                    spawnZonePowerIndexAmount += pieceBudget;

                    // count against main budget
                    context.stateData.AddSpentSpawnBudget(pieceBudget);

                    // check if we've exhaused the budget
                    if (powerIndexPoints <= 0)
                    {
                        // allow under, but never go over with spawns.
                        if (powerIndexPoints < 0)
                        {
                            // An overshoot, for example a budget of 5 spent as 3 then 4, leaves
                            // -2; that debt is stored under this tag, the same key
                            // GetUnspentBudget reads for the next zone.
                            AIDirectorDataHelper.TransferUnspentBudget(context, zone.spawnZoneTag, powerIndexPoints);
                        }
                        break;
                    }

                    // check if we've got too many spawns already and saturaded the zone
                    if (spawnedCounter > 0 && zoneTiles.Count > 0 && ((float)spawnedCounter / (float)zoneTiles.Count) >= GameData.AIDirectorConfig.AllowedSpawnZoneSaturation)
                    {
                        // When saturation stops the walk early, the positive remainder is stored
                        // under this tag for the next zone of the same tag.
                        if (powerIndexPoints > 0)
                        {
                            AIDirectorDataHelper.TransferUnspentBudget(context, zone.spawnZoneTag, powerIndexPoints);
                        }
                        break;
                    }
                }
            }

            context.stateData.spentSpawnBudgetPointsCounter += spawnZonePowerIndexAmount;

            zone.HasTriggered = true;
            // Overwrites the zone's spent budget with this trigger's amount.
            zone.SpentSpawnBudget = spawnZonePowerIndexAmount;
            if (spawnZonePowerIndexAmount > 0)
            {
                zone.RegularSpawnsCounter++;
            }

            // log
            LogSpawning(AIDirectorDebugPanel.SpawnLogEntry.CreateSpawnLogEntry(SpawnType.ZoneTrigger, context.gameContext.pieceAndTurnController.CurrentRound, (unspentBudget > 0), spawnZonePowerIndexAmount, zone.spawnZoneTag, pacingMultiplier));

            // Returns only what was spawned here, not including amounts carried to other zones.
            return spawnZonePowerIndexAmount;
        }


        /// <summary>
        /// Returns the current pacing multiplier and advances the index, wrapping to 0 after the
        /// last entry. With five entries, index 4 returns entry 4 and the next call returns entry
        /// 0.
        /// </summary>
        private float fetchNextPacingPatternEntry(AIDirectorContext context)
        {
            float pacingPatternEntry = context.stateData.spatialPacingArray[context.stateData.spatialPacingArrayIndex];

            context.stateData.spatialPacingArrayIndex++;
            if (context.stateData.spatialPacingArrayIndex > context.stateData.spatialPacingArray.Length - 1)
            {
                context.stateData.spatialPacingArrayIndex = 0;
            }
            return pacingPatternEntry;
        }

        /// <summary>
        /// Seeds a few low-cost enemies at level start. The zones are shuffled, the first sixth of
        /// them are taken, for example 3 of 20 since 20/6 rounds to 3, and the super-easy budget is
        /// spent in each with a per-piece cap of 10.
        /// </summary>
        private void SpawnAmbientEnemies(AIDirectorContext context, IRnd rng, ref TransientBoardState boardState)
        {
            // spawn a few random ambient enemies
            List<SpawnZone> SpawnZonesSelection = new List<SpawnZone>(context.spawnZoneModel.GetAllZones());

            rng.DeterministicShuffle(ref SpawnZonesSelection);

            int pointsPerSpawn = context.dataHelper.GetSuperEasyPowerIndexLevel();
            int chanceToSpawnPiecesRange = Mathf.RoundToInt((float)SpawnZonesSelection.Count / 6.0f);
            for (int i = 0; i < chanceToSpawnPiecesRange; i++)
            {
                // Zones too near the entrance are skipped without a replacement, so fewer than a
                // sixth may receive spawns.
                SpawnZone spawnZone = SpawnZonesSelection[i];

                if (spawnZone.numStepsToEntrance >= GameData.AIDirectorConfig.KeyHolderMinDistanceToEntrance)
                {
                    CustomSpawn(context, spawnZone, rng, pointsPerSpawn, true, 1, elvenSummonerMaxSpawnDistanceFromExit, SpawnType.Ambient, ref boardState, false);
                }
            }
        }

        /// <summary>
        /// Picks a spawn zone and tile for a keyholder or boss. Zones with no free tile are removed
        /// and the rest shuffled; the first zone inside the configured exit and entrance distance
        /// window with more than two free tiles is chosen. If none qualifies, the first shuffled
        /// zone outside the window is used.
        /// </summary>
        private PickSpawnZoneForKeyholderResult PickSpawnZoneForKeyholder(AIDirectorContext context, IRnd rng, ref TransientBoardState boardState, SpawnZoneTag tag)
        {
            PickSpawnZoneForKeyholderResult returnvalue = new PickSpawnZoneForKeyholderResult();

            SpawnZone selectedZone = null;
            SpawnZone firstZone = null;
            List<SpawnZone> zones = null;
            // Undefined means any zone; otherwise only zones with the given tag are considered.
            if (tag == SpawnZoneTag.Undefined) // if undefined, just return any
            {
                zones = new List<SpawnZone>(context.spawnZoneModel.GetAllZones());
            }
            else
            {
                zones = context.spawnZoneModel.GetZonesWithTag(tag);
            }

            // remove any zones with zero free tiles
            for (int i = zones.Count - 1; i >= 0; i--)
            {
                SpawnZone zone = zones[i];
                if (zone.GetAllFreeTiles(ref boardState).Count == 0)
                {
                    RG.LogWarn($"Spawn zone doesn't contain any free tiles, removing it! {zone.TileRect}");
                    zones.RemoveAt(i);
                }
            }

            rng.DeterministicShuffle(ref zones);
            Boardgame.Data.IntPoint2D backupKeyHolderPosition = IntPoint2D.Invalid;
            IntPoint2D keyHolderPosition = IntPoint2D.Invalid;
            int invalidPiecePositionCounter = 0;

            for (int i = 0; i < zones.Count; i++)
            {
                SpawnZone zone = zones[i];

                if (zone.NumStepsToExit >= GameData.AIDirectorConfig.KeyHolderMinDistanceToExit && zone.NumStepsToExit <= GameData.AIDirectorConfig.KeyHolderMaxDistanceToExit && zone.numStepsToEntrance >= GameData.AIDirectorConfig.KeyHolderMinDistanceToEntrance)
                {
                    List<IntPoint2D> availablePositions = zone.GetAllFreeTiles(ref boardState);
                    // The backup tile comes from the first in-window zone with free tiles, even if
                    // that zone is then skipped for having too few tiles.
                    if (availablePositions.Count > 0 && backupKeyHolderPosition == IntPoint2D.Invalid)
                    {
                        backupKeyHolderPosition = rng.RandomElement(availablePositions);
                        keyHolderPosition = backupKeyHolderPosition;
                    }

                    // In-window zones with only one or two free tiles are rejected so the
                    // keyholder or boss is not placed in a cramped spot.
                    if (availablePositions.Count <= 2)
                    {
                        Debug.LogWarning("Spawnzone had only " + availablePositions.Count + " free tiles! name:" + zone.Zone.name + " position:" + zone.Zone.centerWorldPosition + " map name:" + context.dataHelper.GetCurrentLevelName());
                        continue; // skip zones with a small free space available
                    }

                    selectedZone = zone;
                    break;
                }
                else
                {
                    // Out-of-window zones are only remembered, and the first one becomes the
                    // fallback.
                    invalidPiecePositionCounter++;
                    if (firstZone == null)
                    {
                        firstZone = zone;
                    }
                }
            }

            // if we don't have a selectedZone yet, get the first one that was sent to us
            if (selectedZone == null && firstZone != null)
            {
                // If every zone is in the window but too small, no fallback exists, selectedZone
                // stays null and the backup tile is returned as the spawn tile.
                selectedZone = firstZone;
            }

            if (selectedZone != null)
            {
                // A chosen zone replaces the backup with a random free tile of its own; with no
                // zones at all, both tiles stay Invalid.
                keyHolderPosition = rng.RandomElement(selectedZone.GetAllFreeTiles(ref boardState));
            }

            returnvalue.spawnZone = selectedZone;
            returnvalue.keyHolderPosition = keyHolderPosition;
            returnvalue.backupKeyHolderPosition = backupKeyHolderPosition;
            return returnvalue;
        }

        /// <summary>
        /// Spawns the deck's keyholder carrying the key in any zone, then fills that zone with an
        /// escort costing at least the difficult power index level.
        /// </summary>
        private void SpawnKeyholder(AIDirectorContext context, IRnd rng, ref TransientBoardState boardState)
        {
            PickSpawnZoneForKeyholderResult pickResult = PickSpawnZoneForKeyholder(context, rng, ref boardState, SpawnZoneTag.Undefined);

            // spawn the keyholder carrying the key
            PieceSpawnSettings keyholderSpawnSettings = new PieceSpawnSettings(context.monsterDeck.Keyholder.BoardPieceId, Team.Two)
                .SetSpawnTile(pickResult.keyHolderPosition)
                .AddEffectState(EffectStateType.Key)
                .AddEffectState(EffectStateType.AIDirectorAmbientEnemy);
            context.spawner.SpawnPiece(context, keyholderSpawnSettings, ref boardState);

            // also spawn enemies on this zone
            if (pickResult.spawnZone != null)
            {
                // The escort uses the Keyholder spawn type, so its pieces get the ambient-enemy
                // effect and no bloodhound.
                CustomSpawn(context, pickResult.spawnZone, rng, context.dataHelper.GetDifficultPowerIndexLevel(context.dataHelper.GetCurrentLevelIndex(), context), true, 3, 99, SpawnType.Keyholder, ref boardState, false);
            }

            // The logged amount is the keyholder's own power index, not the escort's.
            LogSpawning(AIDirectorDebugPanel.SpawnLogEntry.CreateSpawnLogEntry(SpawnType.Keyholder, context.gameContext.pieceAndTurnController.CurrentRound, false, context.dataHelper.GetPiecePowerIndex(keyholderSpawnSettings.boardPieceId), SpawnZoneTag.Undefined, -1f));
        }

        /// <summary>
        /// Places elven summoners near the exit. The count comes from the dread settings for floors
        /// 1 to 3, and any other floor spawns none. Free tiles from every zone within 10 walking
        /// steps of the exit are pooled, shuffled and used in order.
        /// </summary>
        private void SpawnSpecialEnemies(int floorIndex, AIDirectorContext context, IRnd rng, ref TransientBoardState boardState)
        {
            int currentDreadMode = context.gameContext.dreadModel.DreadModeId;
            // The dread data is looked up by the dread model's current id here rather than through
            // the data helper.
            DreadLevelsData dreadLevelsData = context.gameContext.playerDataController.GetDreadById(currentDreadMode);

            // enemies summoners settings
            int numSummonersToSpawn = 0;
            switch (floorIndex)
            {
                case 1: numSummonersToSpawn = dreadLevelsData.FloorOneElvenSummoners; break;
                case 2: numSummonersToSpawn = dreadLevelsData.FloorTwoElvenSummoners; break;
                case 3: numSummonersToSpawn = dreadLevelsData.FloorThreeElvenSummoners; break;
            }

            if (numSummonersToSpawn > 0)
            {
                SpawnZone[] zones = context.spawnZoneModel.GetAllZones();
                List<SpawnZone> zonesToSpawnIn = new List<SpawnZone>();
                SpawnZone closestZoneFromExit = null;
                int closestZoneFromExitNumSteps = int.MaxValue;
                // One pass both gathers zones within 10 steps of the exit and tracks the single
                // closest zone as a fallback.
                foreach (var zone in zones)
                {
                    int numStepsFromExit = zone.NumStepsToExit;

                    if (numStepsFromExit < closestZoneFromExitNumSteps)
                    {
                        closestZoneFromExit = zone;
                        closestZoneFromExitNumSteps = numStepsFromExit;
                    }

                    if (numStepsFromExit <= elvenSummonerMaxSpawnDistanceFromExit)
                    {
                        zonesToSpawnIn.Add(zone);
                    }
                }

                // Edge case: There wasn't a zone close enough to the exit. In that case, set the closest one to the exit as a zones that we can spawn it.
                if (zonesToSpawnIn.Count == 0)
                {
                    zonesToSpawnIn.Add(closestZoneFromExit);
                }

                // gather tiles
                List<IntPoint2D> availableTiles = new List<IntPoint2D>();

                // Pooling tiles across zones means several summoners can end up in the same zone.
                foreach (SpawnZone zone in zonesToSpawnIn)
                {
                    List<IntPoint2D> zoneFreeTiles = zone.GetAllFreeTiles(ref boardState);
                    foreach (IntPoint2D zoneTile in zoneFreeTiles)
                    {
                        availableTiles.Add(zoneTile);
                    }
                }

                // random numbers
                rng.DeterministicShuffle(ref availableTiles);

                // spawn summoners
                for (int i = 0; i < numSummonersToSpawn && i < availableTiles.Count; i++)
                {
                    IntPoint2D tileToSpawn = availableTiles[i];
                    if (tileToSpawn == IntPoint2D.Invalid)
                    {
                        break;
                    }

                    PieceSpawnSettings settings = new PieceSpawnSettings(BoardPieceId.ElvenSummoner, Team.Two)
                        .SetRandomRotation(rng)
                        .SetSpawnTile(tileToSpawn);
                    settings.AddEffectState(EffectStateType.AIDirectorAmbientEnemy);
                    context.spawner.SpawnPiece(context, settings, ref boardState);
                }
            }
        }

        /// <summary>
        /// Spawns the boss for the current game type with its escort and adventure-specific
        /// minions. The boss zone is picked from Zone2, or from Zone2_Inner on the forest
        /// adventure, where TagSpawnZones can tag the three zones closest to the exit. Leftover
        /// escort budget is stored for the zone's tag.
        /// </summary>
        private void SpawnBossAndMinions(AIDirectorContext context, IRnd rng, ref TransientBoardState boardState)
        {
            // pick a spawn zone for the boss
            SpawnZoneTag boss_SpawnZoneTarget = SpawnZoneTag.Zone2;
            if (context.dataHelper.IsForestAdventure())
            {
                // forest boss must spawn further away from the exit!
                boss_SpawnZoneTarget = SpawnZoneTag.Zone2_Inner;
            }

            // The keyholder picker is reused, so the boss tile is the result's keyHolderPosition.
            PickSpawnZoneForKeyholderResult bossSpawnZone = PickSpawnZoneForKeyholder(context, rng, ref boardState, boss_SpawnZoneTarget);

            GameConfigType levelGameType = context.dataHelper.GetCurrentGameType();
            // Town places its boss on a fixed throne tile, so a missing zone is only an error for
            // the other game types.
            if (bossSpawnZone.spawnZone == null && levelGameType != GameConfigType.Town)
            {
                Debug.LogError("Could not find a spawn zone to spawn the boss");
            }

            switch (levelGameType)
            {
                case GameConfigType.Elven:
                    {
                        // generate boss and spawn
                        PieceSpawnSettings bossPieceSpawnSettings = new PieceSpawnSettings(BoardPieceId.ElvenQueen, Team.Two).SetSpawnTile(bossSpawnZone.keyHolderPosition).SetRandomRotation(rng)
                            .SetHasBloodhound(PieceSpawnSettings.BloodHoundStatus.Enabled)
                            .AddEffectState(EffectStateType.AIDirectorAmbientEnemy)
                            .AddEffectState(EffectStateType.UnitLeader)
                            .AddEffectState(EffectStateType.KeyEndChest);
                        context.spawner.SpawnPiece(context, bossPieceSpawnSettings, ref boardState);
                    }
                    break;
                case GameConfigType.Forest:
                    {
                        // generate boss and spawn
                        PieceSpawnSettings bossPieceSpawnSettings = new PieceSpawnSettings(BoardPieceId.MotherCy, Team.Two).SetSpawnTile(bossSpawnZone.keyHolderPosition).SetRandomRotation(rng)
                            .SetHasBloodhound(PieceSpawnSettings.BloodHoundStatus.Enabled)
                            .AddEffectState(EffectStateType.AIDirectorAmbientEnemy)
                            .AddEffectState(EffectStateType.UnitLeader)
                            .AddEffectState(EffectStateType.KeyEndChest);
                        context.spawner.SpawnPiece(context, bossPieceSpawnSettings, ref boardState);
                    }
                    break;
                // The boss and six hand monsters use fixed tiles and a fixed rotation of 90;
                // nothing is placed if the throne tile is invalid.
                case GameConfigType.Town:
                    // you shall not pass this level, so spawn Bigbright Boss in the right position on the map.
                    IntPoint2D bossTilePosition = Boardgame.BoardEntities.AI.TownBossBehaviour.GetThroneTile(boardState.TileSet);
                    if (bossTilePosition != IntPoint2D.Invalid)
                    {
                        PieceSpawnSettings bossPieceSpawnSettings = new PieceSpawnSettings(BoardPieceId.BossTown, Team.Two)
                            .SetSpawnTile(bossTilePosition)
                            .SetFixedRotation(90.0f)
                            .AddEffectState(EffectStateType.AIDirectorAmbientEnemy)
                            .AddEffectState(EffectStateType.UnitLeader)
                            .AddEffectState(EffectStateType.KeyEndChest);
                        context.spawner.SpawnPiece(context, bossPieceSpawnSettings, ref boardState);

                        // Monsters and tiles pair up by index, so both arrays must keep the same
                        // length and order.
                        BoardPieceId[] handBossMonsters = { BoardPieceId.GiantSpider, BoardPieceId.GiantSlime, BoardPieceId.Brookmare, BoardPieceId.SilentSentinel, BoardPieceId.Cavetroll, BoardPieceId.BigBoiMutant };
                        IntPoint2D[] tileSpawns = { new IntPoint2D(13, 4), new IntPoint2D(5, 5), new IntPoint2D(4, 12), new IntPoint2D(3, 28), new IntPoint2D(5, 35), new IntPoint2D(11, 36) };
                        for (int i=0; i<tileSpawns.Length; i++)
                        {
                            IntPoint2D atTilePosition = tileSpawns[i];
                            PieceSpawnSettings handPieceSpawnSettings = new PieceSpawnSettings(handBossMonsters[i], Team.Two)
                                .SetFixedRotation(90.0f)
                                .SetSpawnTile(atTilePosition);
                            // Each hand monster gets every effect listed in
                            // effectsBossHandSpawnableTarget as well as the ambient-enemy effect.
                            foreach (EffectStateType extraEffectState in StatusEffectsConfig.effectsBossHandSpawnableTarget)
                            {
                                handPieceSpawnSettings.AddEffectState(extraEffectState);
                            }
                            handPieceSpawnSettings.AddEffectState(EffectStateType.AIDirectorAmbientEnemy);
                            context.spawner.SpawnPiece(context, handPieceSpawnSettings, ref boardState);
                        }
                    }
                    break;
                case GameConfigType.Desert:
                    {
                        // dune leviathan, fixed 4 spawns
                        List<IntPoint2D> snakeSpawnTiles = Boardgame.BoardEntities.AI.SnakeBossBehaviour.GetSnakeSpawnTiles(boardState.TileSet);
                        // At least four configured tiles are needed, three for heads and one for
                        // the tail; with fewer, no snake spawns but the wizard still does.
                        if (snakeSpawnTiles.Count < 4)
                        {
                            RG.LogError("Snake spawn tiles not configured for this level, not spawning snake");
                        }
                        else
                        {
                            // Shuffling decides which configured tile gets the tail.
                            rng.DeterministicShuffle(ref snakeSpawnTiles);
                            PieceSpawnSettings spawnSettingsHead1 = new PieceSpawnSettings(BoardPieceId.SnakeBoss, Team.Two)
                                .SetSpawnTile(snakeSpawnTiles[0])
                                .SetRandomRotation(rng)
                                .AddEffectState(EffectStateType.AIDirectorAmbientEnemy);
                            context.spawner.SpawnPiece(context, spawnSettingsHead1, ref boardState);

                            PieceSpawnSettings spawnSettingsHead2 = new PieceSpawnSettings(BoardPieceId.SnakeBoss, Team.Two)
                                .SetSpawnTile(snakeSpawnTiles[1])
                                .SetRandomRotation(rng)
                                .AddEffectState(EffectStateType.AIDirectorAmbientEnemy);
                            context.spawner.SpawnPiece(context, spawnSettingsHead2, ref boardState);

                            PieceSpawnSettings spawnSettingsHead3 = new PieceSpawnSettings(BoardPieceId.SnakeBoss, Team.Two)
                                .SetSpawnTile(snakeSpawnTiles[2])
                                .SetRandomRotation(rng)
                                .AddEffectState(EffectStateType.AIDirectorAmbientEnemy);
                            context.spawner.SpawnPiece(context, spawnSettingsHead3, ref boardState);

                            PieceSpawnSettings spawnSettingsTail = new PieceSpawnSettings(BoardPieceId.SnakeTailBoss, Team.Two)
                                .SetSpawnTile(snakeSpawnTiles[3])
                                .SetRandomRotation(rng)
                                .AddEffectState(EffectStateType.AIDirectorAmbientEnemy);
                            context.spawner.SpawnPiece(context, spawnSettingsTail, ref boardState);

                        }

                        // spawn an invisible wizard to find
                        IntPoint2D wizardSpawnPosition = new IntPoint2D(rng.Range(0, boardState.Width), rng.Range(0, boardState.Height));
                        // A random board coordinate is snapped to the closest spawnable tile, so
                        // the invisible wizard can land anywhere on the board.
                        wizardSpawnPosition = boardState.FindClosestSpawnableTile(wizardSpawnPosition);
                        PieceSpawnSettings spawnSettings = new PieceSpawnSettings(BoardPieceId.WizardBoss, Team.Two)
                                .SetSpawnTile(wizardSpawnPosition)
                                .SetRandomRotation(rng)
                                .AddEffectState(EffectStateType.Invisible)
                                .AddEffectState(EffectStateType.AIDirectorAmbientEnemy)
                                .SetHasBloodhound(PieceSpawnSettings.BloodHoundStatus.EnableAndWakeUp);

                        context.spawner.SpawnPiece(context, spawnSettings, ref boardState);

                    }
                    break;
                default:
                    // default settings - boss entity is rat king in the dungeon.
                    {
                        // generate boss and spawn
                        PieceSpawnSettings bossPieceSpawnSettings = new PieceSpawnSettings(BoardPieceId.RatKing, Team.Two)
                            .SetSpawnTile(bossSpawnZone.keyHolderPosition)
                            .SetRandomRotation(rng)
                            .SetHasBloodhound(PieceSpawnSettings.BloodHoundStatus.Enabled)
                            .AddEffectState(EffectStateType.AIDirectorAmbientEnemy)
                            .AddEffectState(EffectStateType.UnitLeader)
                            .AddEffectState(EffectStateType.KeyEndChest);
                        context.spawner.SpawnPiece(context, bossPieceSpawnSettings, ref boardState);
                    }
                    break;
            }

            // also spawn enemies on this zone
            if (bossSpawnZone.spawnZone != null)
            {
                // The escort must cost at least the difficult power index level, is capped at 99
                // per piece, and gets bloodhound through the last argument. The returned
                // remainder, possibly negative, is stored for the zone's tag so the first
                // discovered zone with that tag absorbs it.
                int powerIndexFromSpawned = CustomSpawn(context, bossSpawnZone.spawnZone, rng, context.dataHelper.GetDifficultPowerIndexLevel(context.dataHelper.GetCurrentLevelIndex(), context), true, 5, 99, SpawnType.Ambient, ref boardState, true);
                // transfer unspent budget of boss spawn to directorstate entry
                AIDirectorDataHelper.TransferUnspentBudget(context, bossSpawnZone.spawnZone.spawnZoneTag, powerIndexFromSpawned);
            }

            // Minions are placed within 6 tiles of the boss tile; the tiles are shuffled by the
            // spawner, and the checks below never index past the list.
            List<IntPoint2D> acceptableTiles = context.spawner.GetRandomSpawnableTilesWithinDist(bossSpawnZone.keyHolderPosition, 6, ref boardState, rng);

            // special minions on boss areas
            if (context.dataHelper.IsForestAdventure() == true)
            {
                // add a few minions to the mix...
                // summon the root lord too
                if (acceptableTiles.Count > 0)
                {
                    // The root lord takes the first tile, which is why forest minions start from
                    // index 1.
                    PieceSpawnSettings settingsRootLord = new PieceSpawnSettings(BoardPieceId.RootLord, Team.Two)
                      .SetSpawnTile(acceptableTiles[0])
                      .SetRandomRotation(rng)
                      .SetHasBloodhound(PieceSpawnSettings.BloodHoundStatus.Enabled)
                      .AddEffectState(EffectStateType.KeyEndChest)
                      .AddEffectState(EffectStateType.AIDirectorAmbientEnemy);
                    context.spawner.SpawnPiece(context, settingsRootLord, ref boardState);
                }

                // Up to five tiles means at most four druid minions after the root lord.
                int numMinionsToSpawn = Mathf.Min(5, acceptableTiles.Count);
                BoardPieceId[] MinionsToSpawn = { BoardPieceId.DruidHoundMaster, BoardPieceId.DruidArcher };
                for (int i = 1; i < numMinionsToSpawn; i++)
                {
                    BoardPieceId rolledMonster = rng.RandomElement(MinionsToSpawn);
                    PieceSpawnSettings spawnSettings = new PieceSpawnSettings(rolledMonster, Team.Two).SetRandomRotation(rng).SetSpawnTile(acceptableTiles[i]);
                    context.spawner.SpawnPiece(context, spawnSettings, ref boardState);
                }
            }

            // special minions on boss areas
            if (context.dataHelper.IsElvenQueenAdventure() == true)
            {
                // add a few minions to the mix...
                int numMinionsToSpawn = Mathf.Min(3, acceptableTiles.Count);
                BoardPieceId[] MinionsToSpawn = { BoardPieceId.TheUnspoken, BoardPieceId.TheUnheard };
                // Up to three minions, each chosen at random between the two kinds.
                for (int i = 0; i < numMinionsToSpawn; i++)
                {
                    BoardPieceId rolledMonster = rng.RandomElement(MinionsToSpawn);
                    PieceSpawnSettings spawnSettings = new PieceSpawnSettings(rolledMonster, Team.Two).SetRandomRotation(rng).SetSpawnTile(acceptableTiles[i]);
                    if (rolledMonster == BoardPieceId.TheUnspoken || rolledMonster == BoardPieceId.TheUnheard)
                    {
                        // Both minion kinds get the support behaviour at priority 0.
                        spawnSettings.AddAiBehaviour(DataKeys.Behaviour.SupportUnit, 0);
                    }
                    context.spawner.SpawnPiece(context, spawnSettings, ref boardState);
                }
            }

            // minions on rat king map
            if (context.dataHelper.IsRatKingAdventure() == true)
            {
                // spawn rats
                int numMinionsToSpawn = Mathf.Min(elvenSummonerMaxSpawnDistanceFromExit, acceptableTiles.Count);
                BoardPieceId[] MinionsToSpawn = { BoardPieceId.Rat};
                for (int i = 0; i < numMinionsToSpawn; i++)
                {
                    BoardPieceId rolledMonster = rng.RandomElement(MinionsToSpawn);
                    PieceSpawnSettings spawnSettings = new PieceSpawnSettings(rolledMonster, Team.Two).SetRandomRotation(rng).SetSpawnTile(acceptableTiles[i]);
                    context.spawner.SpawnPiece(context, spawnSettings, ref boardState);
                }
            }

        }

        /// <summary>
        /// Assigns zone tags for the level in two passes. All zones first become Normal, with zones
        /// near the entrance pre-triggered. The exit-distance pass tags up to three Zone2_Inner
        /// zones when that spike is enabled, then Zone2 and the outer ring by list fraction. The
        /// entrance-distance pass turns zones still Normal into Zone1.
        /// </summary>
        private void TagSpawnZones(AIDirectorContext context, LevelDefinition.LevelSize levelSize, int floorIndex)
        {

            float zone1PercentCoverage = Zone1_Medium_PercentCoverage;
            float zone2PercentCoverage = Zone2_Medium_PercentCoverage;
            float zone2OuterRingPercentCoverage = Zone2_OuterRing_Medium_PercentCoverage;

            if (levelSize == LevelDefinition.LevelSize.Large)
            {
                zone1PercentCoverage = Zone1_Large_PercentCoverage;
                zone2PercentCoverage = Zone2_Large_PercentCoverage;
                zone2OuterRingPercentCoverage = Zone2_OuterRing_Large_PercentCoverage;
            }
            else if (levelSize == LevelDefinition.LevelSize.Small)
            {
                zone1PercentCoverage = Zone1_Small_PercentCoverage;
                zone2PercentCoverage = Zone2_Small_PercentCoverage;
                zone2OuterRingPercentCoverage = Zone2_OuterRing_Small_PercentCoverage;
            }

            // initialize all zones to Normal, zones too close to the entrance are marked as already triggered
            foreach (SpawnZone zone in context.spawnZoneModel.GetAllZones())
            {
                zone.spawnZoneTag = SpawnZoneTag.Normal;
                // These zones keep their tag but never spawn from discovery, because
                // TryDiscoverZones skips triggered zones.
                if (zone.numStepsToEntrance < GameData.AIDirectorConfig.ZoneExclusionDistanceFromEntrance)
                {
                    zone.HasTriggered = true;
                }
            }

            // area spike is taking a one-turn slice of the closest zones to the exit, not always the end zone.
            int currentNumAreaSpikeTiles = 0;
            int outerRingNumTiles = 0;
            int zone2numtiles = 0;
            int zone1numtiles = 0;

            // tag spawnzones based on available distances
            List<SpawnZone> SortedSpawnZonesList_DistanceToExit = AIDirectorDataHelper.SortSpawnZonesByWalkDistanceToExitAscending(new List<SpawnZone>(context.spawnZoneModel.GetAllZones()));

            bool zoneTwoInnerSpikeEnabled = context.dataHelper.isZone2InnerSpikeEnabled();
            int currentNumTwoInnerSpike = 0;
            for (int i = 0; i < SortedSpawnZonesList_DistanceToExit.Count; i++)
            {
                // The fraction is index over count, for example 20 zones with 0.44 coverage tag
                // indices 0 to 8 as Zone2, since 9/20 = 0.45 is above it.
                float currentPercent = (float)i / (float)SortedSpawnZonesList_DistanceToExit.Count;

                SpawnZone zone = SortedSpawnZonesList_DistanceToExit[i];
                // The three zones closest to the exit become Zone2_Inner, and those indices still
                // count toward the Zone2 fraction, so fewer Zone2 zones follow.
                if (zoneTwoInnerSpikeEnabled && currentNumTwoInnerSpike < 3)
                {
                    zone.spawnZoneTag = SpawnZoneTag.Zone2_Inner;
                    currentNumTwoInnerSpike++;

                    currentNumAreaSpikeTiles++;
                }
                else if (currentPercent <= zone2PercentCoverage && zone2PercentCoverage > 0.0f)
                {
                    zone.spawnZoneTag = SpawnZoneTag.Zone2;
                    zone2numtiles++;
                }
                else if (currentPercent <= zone2PercentCoverage + zone2OuterRingPercentCoverage && zone2OuterRingPercentCoverage > 0.0f)
                {
                    zone.spawnZoneTag = SpawnZoneTag.Zone2_OuterRing;
                    outerRingNumTiles++;
                }
            }

            // Zone1 is a wall from the start, unlike the other zones which move out as the dungeon opens up.
            // We use walking distance to the entrance for Zone1, but we use walking distance to the exit for zone2.
            List<SpawnZone> SortedSpawnZonesList_DistanceToEntrace = AIDirectorDataHelper.SortSpawnZonesByWalkDistanceToEntranceAscending(new List<SpawnZone>(context.spawnZoneModel.GetAllZones()));
            for (int i = 0; i < SortedSpawnZonesList_DistanceToEntrace.Count; i++)
            {
                // For example, 20 zones with 0.32 coverage give indices 0 to 6, the seven zones
                // nearest the entrance.
                float currentPercent = (float)i / (float)SortedSpawnZonesList_DistanceToEntrace.Count;

                SpawnZone zone = SortedSpawnZonesList_DistanceToEntrace[i];
                // tag spawnzones depending on the priority
                if (currentPercent <= zone1PercentCoverage)
                {
                    // Only Normal zones become Zone1, so a zone already tagged in the exit pass
                    // keeps that tag.
                    if (zone.spawnZoneTag == SpawnZoneTag.Normal)
                    {
                        zone.spawnZoneTag = SpawnZoneTag.Zone1; // as far away from exit as possible.
                    }
                }
            }

            // more debug customization
            if (debugPanel != null)
            {
                // Counts the zones left untagged by the exit pass, reported to the panel as the
                // Zone1 figure.
                int Zone1_numzones = SortedSpawnZonesList_DistanceToExit.Count - (zone2numtiles + zone1numtiles + currentNumAreaSpikeTiles + outerRingNumTiles);
                debugPanel.AddLevelMetricsEntry(
                    AIDirectorDebugPanel.LevelMetricsEntry.CreateLevelMetricsEntry(
                        context.dataHelper.GetCurrentLevelName(),
                        zone1numtiles,
                        zone2numtiles,
                        Zone1_numzones,
                        currentNumAreaSpikeTiles,
                        outerRingNumTiles,
                        SortedSpawnZonesList_DistanceToExit.Count
                    )
                );
            }
        }

        /// <summary>
        /// Returns zones last seen at least turnsSinceLastSeenMin rounds ago, for example zones
        /// last seen in round 3 or earlier when the round is 6 and the minimum is 3. Zones whose
        /// last-seen index is below zero are also included when includeUnseenZones is set.
        /// </summary>
        private List<SpawnZone> GetSpawnZoneCandidates(AIDirectorContext context, int turnsSinceLastSeenMin, bool includeUnseenZones)
        {
            SpawnZone[] allSpawnZones = context.spawnZoneModel.GetAllZones();
            List<SpawnZone> spawnZonesSelection = new List<SpawnZone>();
            for (int i = 0; i < allSpawnZones.Length; i++)
            {
                SpawnZone zone = allSpawnZones[i];
                if (zone.LastSeenRoundIndex <= context.gameContext.pieceAndTurnController.CurrentRound - turnsSinceLastSeenMin || (zone.LastSeenRoundIndex < 0 && includeUnseenZones))
                {
                    spawnZonesSelection.Add(zone);
                }
            }
            return spawnZonesSelection;
        }

        /// <summary>
        /// Converts the floor's gold maximum into a pile count. The average pile value mixes the
        /// standard and big pile averages by the big pile chance. The count is the maximum divided
        /// by that average, plus one.
        /// </summary>
        private int CalculateGoldPileBudget(AIDirectorContext context)
        {
            int numPilesToSpawn = 0;

            DreadLevelsData currentLevelDreadDTO = context.dataHelper.GetDreadDTO();
            int standardGoldPileAverageAmount = (currentLevelDreadDTO.StandardGoldPileAmountMin + currentLevelDreadDTO.StandardGoldPileAmountMax) / 2;
            int bigGoldPileAverageAmount = (currentLevelDreadDTO.BigGoldPileAmountMin + currentLevelDreadDTO.BigGoldPileAmountMax) / 2;
            // For example, standard piles of 10 to 20 average 15 and big piles of 50 to 70 average
            // 60. A 20% big chance then gives 0.8 × 15 + 0.2 × 60 = 24, so a 500 maximum yields
            // 500 / 24 + 1 = 21 piles.
            int avgGoldPileAmount = (int)((100 - currentLevelDreadDTO.BigGoldPileChance) * 0.01f * standardGoldPileAverageAmount + bigGoldPileAverageAmount * (currentLevelDreadDTO.BigGoldPileChance * 0.01f));

            int originalMaximumGoldValue = 500;
            int playableFloor = context.dataHelper.GetCurrentPlayableFloorIndex();

            switch (playableFloor)
            {
                // game types without a playable floor index, like Town or Desert, use the first floor's settings.
                case 0: 
                case 1:
                    originalMaximumGoldValue = currentLevelDreadDTO.FloorOneGoldMaxAmount; break;
                case 2:
                    originalMaximumGoldValue = currentLevelDreadDTO.FloorTwoGoldMaxAmount; break;
                // Floor 3 and any floor index above it use the floor three maximum.
                case 3:
                default: 
                    originalMaximumGoldValue = currentLevelDreadDTO.FloorThreeGoldMaxAmount; break;

            }

            if (originalMaximumGoldValue > 0 && avgGoldPileAmount > 0)
            {
                numPilesToSpawn = (int)(originalMaximumGoldValue / avgGoldPileAmount) + 1;
            }
            else
            {
                // this shouldn't happen, but the settings could be adjusted in the inspector, causing a division by zero. 
                const int backupValue = 9;
                // Nine piles are used whenever the maximum or the average is zero or negative.
                numPilesToSpawn = backupValue;
                RG.LogWarn("AIDirector", "Couldn't calculate how many gold piles to spawn, division by zero.");
            }

            return numPilesToSpawn;
        }

        /// <summary>
        /// Creates the panel on a new GameObject only once, so later levels reuse the same panel.
        /// </summary>
        private void SetupDebugPanel(AIDirectorContext context)
        {
            if (debugPanel == null)
            {
                GameObject debugPanelObj = new GameObject();
                debugPanel = debugPanelObj.AddComponent<AIDirectorDebugPanel>();
                debugPanel.SetupPanel(context);
            }
        }

        private void LogSpawning(AIDirectorDebugPanel.SpawnLogEntry spawnLogEntry)
        {
            // our debug panel works local, server and client
            if (debugPanel != null)
            {
                debugPanel.AddSpawnLogEntry(spawnLogEntry);
            }
        }

    }
}
