/*
 * Chooses which points of interest to place on a freshly loaded level and on which placeholders.
 * It returns spawn settings for each and marks their tiles occupied in the caller's board state.
 * Placeholders flagged isPOI are shuffled with the given generator. Outside PVP, an entrance, an
 * exit or end chest, and each config-required POI are placed first, each taking its spot out of
 * the candidate pool. Extra pieces, counted from the dread-level data for the current floor, then
 * go on spots that keep them spread from what is already placed. Manually placed pieces take a
 * separate path, and every spawn goes through SpawnPOI.
 */
using System.Collections.Generic;
using Boardgame.Board;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.LayerCake;
using DataKeys;
using Fidelity.UnityMisc;
using UnityEngine;
using Utils;

namespace Boardgame
{
    public class POISpawner
    {
        /// <summary>
        /// Pairs a spawnable piece id with the PoiConfig read from its prefab.
        /// </summary>
        private struct POIStruct
        {
            public PoiConfig config;
            public BoardPieceId boardPieceId;
        }

        /// <summary>
        /// Passed to Find.ComponentOnGameObject together with each prefab.
        /// </summary>
        private const string TAG = "POISpawner";

        /// <summary>
        /// Pieces whose PoiConfig decides whether at least one must be placed; only these two feed
        /// the required and optional lists.
        /// </summary>
        private static readonly BoardPieceId[] spawnablePOIEnums = new BoardPieceId[2]
        {
            BoardPieceId.AltarOfBlessing,
            BoardPieceId.TreasureChest
        };

        /// <summary>
        /// boardState is passed by ref so each SpawnPOI call records its occupied tiles in the
        /// caller's copy; rng drives the shuffle and every random pick.
        /// </summary>
        public static List<PieceSpawnSettings> GeneratePOIsForLevel(string newLevel, DreadLevelsData currentDreadLevel, bool isEndChestLevel, bool levelExitIsInvisible, bool levelEntranceIsInvisible, LevelPlaceHolderObject[] LevelPOISpawnPoints, TileSet tileSet, IPieceConfigProvider pieceConfigProvider, int CurrentFloorIndex, ref TransientBoardState boardState, IRnd rng, IPOISpawnHelper poiSpawnHelper, SellswordController sellswordController, VillagerController villagerController)
        {
            List<PieceSpawnSettings> spawnedPOIs = new List<PieceSpawnSettings>();
            List<LevelPlaceHolderObject> potentialPositiveSpawnPositions = new List<LevelPlaceHolderObject>();
            foreach (LevelPlaceHolderObject levelPlaceHolderObject in LevelPOISpawnPoints)
            {
                if (levelPlaceHolderObject.isPOI)
                {
                    potentialPositiveSpawnPositions.Add(levelPlaceHolderObject);
                }
            }

            // Without any POI placeholders nothing is placed, not even an entrance or exit.
            if (potentialPositiveSpawnPositions.Count == 0)
            {
                return spawnedPOIs;
            }

            // Shuffling first means the later first-match scans for isEntrance and isExit, and the
            // spread search, all see the spots in random order.
            rng.DeterministicShuffle(ref potentialPositiveSpawnPositions);
            POIStruct[] spawnablePOIs = new POIStruct[spawnablePOIEnums.Length];
            for (int j = 0; j < spawnablePOIEnums.Length; j++)
            {
                // Reads each piece's PoiConfig from its registered prefab so requireAtLeastOne can
                // be checked below.
                GameObject prefab = BoardPieceRegistry.Instance.GetPrefab(spawnablePOIEnums[j]);
                PoiConfig poiConfig = Find.ComponentOnGameObject<PoiConfig>(TAG, prefab);
                spawnablePOIs[j] = new POIStruct
                {
                    config = poiConfig,
                    boardPieceId = spawnablePOIEnums[j]
                };
            }

            // The Onboarding level uses the floor-one counts whatever floor index was passed in.
            if (newLevel == "Onboarding")
            {
                CurrentFloorIndex = 1;
            }

            // All counts start at zero, so any floor index other than 1, 2 or 3 yields no extra
            // POIs. Performance fountains and gold chests stay at zero on every floor here.
            int healingFountainCount = 0;
            int performanceFountainCount = 0;
            int lootChestCount = 0;
            int lootGoldChestCount = 0;
            int potionHouseCount = 0;
            int merchantCount = 0;
            int sellswordCount = 0;
            int beggarCount = 0;
            int villagerCount = 0;
            switch (CurrentFloorIndex)
            {
                case 1:
                    healingFountainCount = currentDreadLevel.FloorOneHealingFountains;
                    performanceFountainCount = 0;
                    lootChestCount = currentDreadLevel.FloorOneLootChests;
                    potionHouseCount = currentDreadLevel.FloorOnePotionStand;
                    merchantCount = currentDreadLevel.FloorOneMerchant;
                    sellswordCount = currentDreadLevel.FloorOneSellswords;
                    beggarCount = currentDreadLevel.FloorOneBeggars;
                    villagerCount = currentDreadLevel.FloorOneVillagers;
                    break;
                case 2:
                    healingFountainCount = currentDreadLevel.FloorTwoHealingFountains;
                    performanceFountainCount = 0;
                    lootChestCount = currentDreadLevel.FloorTwoLootChests;
                    potionHouseCount = currentDreadLevel.FloorTwoPotionStand;
                    merchantCount = currentDreadLevel.FloorTwoMerchant;
                    sellswordCount = currentDreadLevel.FloorTwoSellswords;
                    beggarCount = currentDreadLevel.FloorTwoBeggars;
                    villagerCount = currentDreadLevel.FloorTwoVillagers;
                    break;
                case 3:
                    healingFountainCount = currentDreadLevel.FloorThreeHealingFountains;
                    performanceFountainCount = 0;
                    lootChestCount = currentDreadLevel.FloorThreeLootChests;
                    potionHouseCount = currentDreadLevel.FloorThreePotionStand;
                    merchantCount = currentDreadLevel.FloorThreeMerchant;
                    sellswordCount = currentDreadLevel.FloorThreeSellswords;
                    beggarCount = currentDreadLevel.FloorThreeBeggars;
                    villagerCount = currentDreadLevel.FloorThreeVillagers;
                    break;
            }

            // Total number of extra placement passes; for example, 2 fountains plus 1 chest plus 1
            // merchant gives 4 passes, or fewer if spots run out.
            int extraPOICount = healingFountainCount + performanceFountainCount + lootChestCount + lootGoldChestCount + potionHouseCount + merchantCount + sellswordCount + beggarCount + villagerCount;
            List<POIStruct> requiredPOIs = new List<POIStruct>();
            List<POIStruct> optionalPOIs = new List<POIStruct>();
            for (int k = 0; k < spawnablePOIs.Length; k++)
            {
                POIStruct poi = spawnablePOIs[k];
                if (poi.config.requireAtLeastOne)
                {
                    requiredPOIs.Add(poi);
                }
                else
                {
                    optionalPOIs.Add(poi);
                }
            }

            // Entrance, exit and required POIs are placed only outside PVP mode; in PVP only the
            // extra POIs further down are placed.
            if (GameHub.GetGameMode != GameHub.GameMode.PVP)
            {
                LevelPlaceHolderObject entrancePlaceholder = null;
                // A placeholder flagged isEntrance wins: the first one in shuffled order is taken
                // and removed, so nothing else can spawn there.
                for (int l = 0; l < potentialPositiveSpawnPositions.Count; l++)
                {
                    if (potentialPositiveSpawnPositions[l].isEntrance)
                    {
                        entrancePlaceholder = potentialPositiveSpawnPositions[l];
                        potentialPositiveSpawnPositions.RemoveAt(l);
                        break;
                    }
                }

                // With no marked entrance, the entrance goes on a random spot that allows entry
                // points.
                if (entrancePlaceholder == null)
                {
                    List<LevelPlaceHolderObject> entryCandidates = new List<LevelPlaceHolderObject>();
                    foreach (LevelPlaceHolderObject entryCandidate in potentialPositiveSpawnPositions)
                    {
                        if (entryCandidate.allowEntryPoints)
                        {
                            entryCandidates.Add(entryCandidate);
                        }
                    }

                    if (entryCandidates.Count == 0)
                    {
                        Debug.LogWarning("found no allowed POI spawners for level entries on the loaded level");
                    }

                    // Picks one allowed candidate at random and takes it out of the pool.
                    int index = rng.Range(0, entryCandidates.Count);
                    entrancePlaceholder = entryCandidates[index];
                    potentialPositiveSpawnPositions.Remove(entrancePlaceholder);
                }

                LevelPlaceHolderObject exitPlaceholder = null;
                for (int m = 0; m < potentialPositiveSpawnPositions.Count; m++)
                {
                    if (potentialPositiveSpawnPositions[m].isExit)
                    {
                        exitPlaceholder = potentialPositiveSpawnPositions[m];
                        potentialPositiveSpawnPositions.RemoveAt(m);
                        break;
                    }
                }

                // With no marked exit, the exit is drawn from the half of the allowed candidates
                // lying farthest from the entrance.
                if (exitPlaceholder == null)
                {
                    float maxSqrDistance = 0f;
                    float minSqrDistance = 9999999f;
                    List<KeyValuePair<LevelPlaceHolderObject, float>> exitCandidates = new List<KeyValuePair<LevelPlaceHolderObject, float>>();
                    foreach (LevelPlaceHolderObject exitCandidate in potentialPositiveSpawnPositions)
                    {
                        if (exitCandidate.allowExitPoints)
                        {
                            // Squared distances skip the square root and still order candidates
                            // the same way.
                            float sqrMagnitude = (exitCandidate.localPosition - entrancePlaceholder.localPosition).sqrMagnitude;
                            if (maxSqrDistance < sqrMagnitude)
                            {
                                maxSqrDistance = sqrMagnitude;
                            }

                            if (minSqrDistance > sqrMagnitude)
                            {
                                minSqrDistance = sqrMagnitude;
                            }

                            exitCandidates.Add(new KeyValuePair<LevelPlaceHolderObject, float>(exitCandidate, sqrMagnitude));
                        }
                    }

                    if (exitCandidates.Count == 0)
                    {
                        Debug.LogError("found no allowed POI spawners for level exits on the loaded level");
                    }

                    // Sorts in descending order of squared distance, so index 0 is the candidate
                    // farthest from the entrance.
                    exitCandidates.Sort((KeyValuePair<LevelPlaceHolderObject, float> x, KeyValuePair<LevelPlaceHolderObject, float> y) => (!(x.Value > y.Value)) ? ((!(x.Value < y.Value)) ? 0 : 1) : (-1));
                    // Example: 7 candidates give 7 / 2 = 3, so the random index is drawn over the
                    // start of the far-to-near list, starting at the farthest.
                    int farHalfCount = Mathf.Clamp(exitCandidates.Count / 2, 0, exitCandidates.Count);
                    int exitIndex = rng.Range(0, farHalfCount);
                    exitPlaceholder = exitCandidates[exitIndex].Key;
                    potentialPositiveSpawnPositions.Remove(exitPlaceholder);
                }

                // The entrance is spawned first, so it is already in spawnedPOIs when later
                // placements measure their distances.
                spawnedPOIs.Add(SpawnPOI(entrancePlaceholder, poiSpawnHelper.GetLevelEntrance(levelEntranceIsInvisible), tileSet, pieceConfigProvider, ref boardState));
                // On an end-chest level the exit spot gets the end chest instead of the level
                // exit.
                BoardPieceId boardPieceId = (isEndChestLevel ? poiSpawnHelper.GetEndChest() : poiSpawnHelper.GetLevelExit(levelExitIsInvisible));
                // The exit spot is skipped only when this is an end-chest level and the end chest
                // is the same piece as the entrance.
                if (!isEndChestLevel || boardPieceId != poiSpawnHelper.GetLevelEntrance(levelEntranceIsInvisible))
                {
                    PieceSpawnSettings spawnSettings = SpawnPOI(exitPlaceholder, boardPieceId, tileSet, pieceConfigProvider, ref boardState);
                    // A level exit gets the Locked effect state when the floor index is above
                    // zero.
                    if (spawnSettings.boardPieceId == poiSpawnHelper.GetLevelExit(levelExitIsInvisible) && CurrentFloorIndex > 0)
                    {
                        spawnSettings.AddEffectState(EffectStateType.Locked);
                    }

                    spawnedPOIs.Add(spawnSettings);
                }

                // Each required point of interest takes a random spot among those left after the
                // entrance and exit, so it never shares a placeholder with them.
                for (int n = 0; n < requiredPOIs.Count && potentialPositiveSpawnPositions.Count > 0; n++)
                {
                    int spawnIndex = rng.Range(0, potentialPositiveSpawnPositions.Count);
                    LevelPlaceHolderObject spawnOn = potentialPositiveSpawnPositions[spawnIndex];
                    potentialPositiveSpawnPositions.RemoveAt(spawnIndex);

                    spawnedPOIs.Add(SpawnPOI(spawnOn, requiredPOIs[n].boardPieceId, tileSet, pieceConfigProvider, ref boardState));
                }
            }

            // Each pass places at most one extra POI; the loop also stops once the pool is empty.
            for (int extraIndex = 0; extraIndex < extraPOICount && potentialPositiveSpawnPositions.Count > 0; extraIndex++)
            {
                // Scans candidates and keeps the one whose nearest placed POI is farthest away.
                // The scan stops early once that best distance lies within 10 to 20 tiles. For
                // example, if the first candidate's nearest POI is 4 away and the second's is 14,
                // the scan stops at the second.
                int minSpreadDistance = 10;
                int maxSpreadDistance = 20;
                int bestIndex = -1;
                float bestNearestDistance = 0f;
                int candidateIndex = 0;
                while (candidateIndex < potentialPositiveSpawnPositions.Count)
                {
                    LevelPlaceHolderObject candidateSpot = potentialPositiveSpawnPositions[candidateIndex];
                    // Distances are measured in tile coordinates against each placed piece's spawn
                    // tile.
                    IntPoint2D tileCoordinatesAtLocalPos = tileSet.GetTileCoordinatesAtLocalPos(candidateSpot.localPosition);
                    // With nothing placed yet, as in PVP on the first pass, every candidate scores
                    // 99999, so the first one in shuffled order is kept.
                    float nearestSpawnedDistance = 99999f;
                    foreach (PieceSpawnSettings spawned in spawnedPOIs)
                    {
                        float distance = IntPoint2D.Distance(tileCoordinatesAtLocalPos, spawned.pos);
                        if (distance < nearestSpawnedDistance)
                        {
                            nearestSpawnedDistance = distance;
                        }
                    }

                    // Strictly greater, so ties keep the earlier candidate.
                    if (nearestSpawnedDistance > bestNearestDistance)
                    {
                        bestNearestDistance = nearestSpawnedDistance;
                        bestIndex = candidateIndex;
                    }

                    if (bestNearestDistance >= (float)minSpreadDistance && bestNearestDistance <= (float)maxSpreadDistance)
                    {
                        break;
                    }

                    candidateIndex++;
                }

                LevelPlaceHolderObject chosenSpot = potentialPositiveSpawnPositions[bestIndex];
                potentialPositiveSpawnPositions.RemoveAt(bestIndex);
                // Types are consumed in a fixed priority: healing fountains, loot chests,
                // performance fountains, gold chests, potion stands, merchants, sellswords,
                // beggars, then villagers. For example, 1 fountain and 2 chests give fountain,
                // chest, chest.
                BoardPieceId chosenPieceId = BoardPieceId.None;
                if (healingFountainCount > 0)
                {
                    healingFountainCount--;
                    chosenPieceId = BoardPieceId.AltarOfBlessing;
                }
                else if (lootChestCount > 0)
                {
                    lootChestCount--;
                    chosenPieceId = BoardPieceId.TreasureChest;
                }
                else if (performanceFountainCount > 0)
                {
                    performanceFountainCount--;
                }
                else if (lootGoldChestCount > 0)
                {
                    lootGoldChestCount--;
                    chosenPieceId = BoardPieceId.TreasureChestGold;
                }
                else if (potionHouseCount > 0)
                {
                    potionHouseCount--;
                    chosenPieceId = BoardPieceId.PotionStand;
                }
                else if (merchantCount > 0)
                {
                    merchantCount--;
                    chosenPieceId = BoardPieceId.MerchantDesert;
                }
                else if (sellswordCount > 0)
                {
                    sellswordCount--;
                    chosenPieceId = sellswordController.GetRandomSellsword(rng);
                }
                else if (beggarCount > 0)
                {
                    beggarCount--;
                    chosenPieceId = BoardPieceId.BeggarTown;
                }
                else if (villagerCount > 0)
                {
                    villagerCount--;
                    chosenPieceId = villagerController.GetVillagerBasedOnFloor(CurrentFloorIndex);
                }

                if (chosenPieceId != BoardPieceId.None)
                {
                    // A placeholder that names its own replacement piece overrides the type picked
                    // from the counts, although that count was still decremented.
                    if (chosenSpot.replaceWithBoardPiece == BoardPieceId.None)
                    {
                        spawnedPOIs.Add(SpawnPOI(chosenSpot, chosenPieceId, tileSet, pieceConfigProvider, ref boardState));
                    }
                    else
                    {
                        spawnedPOIs.Add(SpawnPOI(chosenSpot, chosenSpot.replaceWithBoardPiece, tileSet, pieceConfigProvider, ref boardState));
                    }
                }
            }

            return spawnedPOIs;
        }

        /// <summary>
        /// Returns one spawn setting per matching placeholder, in array order; isPOI placeholders
        /// are left to GeneratePOIsForLevel.
        /// </summary>
        public static List<PieceSpawnSettings> GeneratedManuallyPlacePiecesForLevel(LevelPlaceHolderObject[] levelPOISpawnPoints, TileSet tileSet, IPieceConfigProvider pieceConfigProvider, ref TransientBoardState boardState)
        {
            List<PieceSpawnSettings> placedPieces = new List<PieceSpawnSettings>();
            for (int i = 0; i < levelPOISpawnPoints.Length; i++)
            {
                LevelPlaceHolderObject levelPlaceHolderObject = levelPOISpawnPoints[i];
                // Only non-POI placeholders that name a replacement piece are spawned here.
                if (!levelPlaceHolderObject.isPOI && levelPlaceHolderObject.replaceWithBoardPiece != BoardPieceId.None)
                {
                    placedPieces.Add(SpawnPOI(levelPlaceHolderObject, levelPlaceHolderObject.replaceWithBoardPiece, tileSet, pieceConfigProvider, ref boardState));
                }
            }

            return placedPieces;
        }

        private static PieceSpawnSettings SpawnPOI(LevelPlaceHolderObject spawnPoint, BoardPieceId boardPieceId, TileSet tileSet, IPieceConfigProvider pieceConfigProvider, ref TransientBoardState boardState)
        {
            // The placeholder resolves the anchor tile for this piece. The piece's tile footprint,
            // taken from the Elven config, is then marked occupied starting from that tile.
            IntPoint2D spawnTile = spawnPoint.GetSpawnTile(boardPieceId, tileSet, pieceConfigProvider);
            IntPoint2D tileSize = pieceConfigProvider.GetPieceConfig(boardPieceId, GameConfigType.Elven).TileSize;
            boardState.MarkTileRectAsOccupied(new TileRect(spawnTile, tileSize));
            Team fixedTeam = Team.None;
            // The onboarding rat is fixed to team Two; every other piece gets Team.None.
            if (boardPieceId == BoardPieceId.OnboardingRat)
            {
                fixedTeam = Team.Two;
            }

            // The piece's rotation comes from the placeholder's snapped Y rotation.
            return new PieceSpawnSettings(boardPieceId, fixedTeam).SetSpawnTile(spawnTile).SetFixedRotation(spawnPoint.SnappedRotationY);
        }
    }
}
