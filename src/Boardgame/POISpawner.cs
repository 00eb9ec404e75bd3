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
    /// <summary>
    /// Chooses where the entrance, exit and difficulty-based points of interest go on a floor, from
    /// the level's placeholder objects.
    /// </summary>
    public class POISpawner
    {
        private struct POIStruct
        {
            public PoiConfig config;
            public BoardPieceId boardPieceId;
        }

        private const string TAG = "POISpawner";

        private static readonly BoardPieceId[] spawnablePOIEnums = new BoardPieceId[2]
        {
            BoardPieceId.AltarOfBlessing,
            BoardPieceId.TreasureChest
        };

        /// <summary>
        /// Returns an empty list when no placeholder is marked as a POI. Each spawned piece marks
        /// its tiles as occupied in boardState.
        /// </summary>
        public static List<PieceSpawnSettings> GeneratePOIsForLevel(string newLevel, DreadLevelsData currentDreadLevel, bool isEndChestLevel, bool levelExitIsInvisible, bool levelEntranceIsInvisible, LevelPlaceHolderObject[] LevelPOISpawnPoints, TileSet tileSet, IPieceConfigProvider pieceConfigProvider, int CurrentFloorIndex, ref TransientBoardState boardState, IRnd rng, IPOISpawnHelper poiSpawnHelper, SellswordController sellswordController, VillagerController villagerController)
        {
            List<PieceSpawnSettings> list = new List<PieceSpawnSettings>();
            List<LevelPlaceHolderObject> potentialPositiveSpawnPositions = new List<LevelPlaceHolderObject>();
            LevelPlaceHolderObject[] levelPOISpawnPoints = LevelPOISpawnPoints;
            foreach (LevelPlaceHolderObject levelPlaceHolderObject in levelPOISpawnPoints)
            {
                if (levelPlaceHolderObject.isPOI)
                {
                    potentialPositiveSpawnPositions.Add(levelPlaceHolderObject);
                }
            }

            if (potentialPositiveSpawnPositions.Count == 0)
            {
                return list;
            }

            // The shuffle is deterministic, so the same seed produces the same layout.
            rng.DeterministicShuffle(ref potentialPositiveSpawnPositions);
            POIStruct[] array = new POIStruct[spawnablePOIEnums.Length];
            for (int j = 0; j < spawnablePOIEnums.Length; j++)
            {
                GameObject prefab = BoardPieceRegistry.Instance.GetPrefab(spawnablePOIEnums[j]);
                PoiConfig poiConfig = Find.ComponentOnGameObject<PoiConfig>(TAG, prefab);
                array[j] = new POIStruct
                {
                    config = poiConfig,
                    boardPieceId = spawnablePOIEnums[j]
                };
            }

            // The Onboarding level always uses floor one counts.
            if (newLevel == "Onboarding")
            {
                CurrentFloorIndex = 1;
            }

            int healingFountainCount = 0;
            int performanceFountainCount = 0;
            int lootChestCount = 0;
            int lootGoldChestCount = 0;
            int potionHouseCount = 0;
            int merchantCount = 0;
            int sellswordCount = 0;
            int beggarCount = 0;
            int villagerCount = 0;
            // Floor indexes outside 1 to 3 leave every count at 0, so only the entrance, exit and
            // required points of interest are placed.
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

            // Total number of extra points of interest to place after the entrance and exit. The
            // gold chest count is always 0 here.
            int num = healingFountainCount + performanceFountainCount + lootChestCount + lootGoldChestCount + potionHouseCount + merchantCount + sellswordCount + beggarCount + villagerCount;
            List<POIStruct> list2 = new List<POIStruct>();
            List<POIStruct> list3 = new List<POIStruct>();
            for (int k = 0; k < array.Length; k++)
            {
                POIStruct item = array[k];
                if (item.config.requireAtLeastOne)
                {
                    list2.Add(item);
                }
                else
                {
                    list3.Add(item);
                }
            }

            // Entrances, exits and required points of interest are only placed outside PVP mode.
            if (GameHub.GetGameMode != GameHub.GameMode.PVP)
            {
                LevelPlaceHolderObject levelPlaceHolderObject2 = null;
                for (int l = 0; l < potentialPositiveSpawnPositions.Count; l++)
                {
                    // A placeholder explicitly marked as the entrance wins over a random pick
                    // among placeholders that allow entry points.
                    if (potentialPositiveSpawnPositions[l].isEntrance)
                    {
                        levelPlaceHolderObject2 = potentialPositiveSpawnPositions[l];
                        potentialPositiveSpawnPositions.RemoveAt(l);
                        break;
                    }
                }

                if (levelPlaceHolderObject2 == null)
                {
                    List<LevelPlaceHolderObject> list4 = new List<LevelPlaceHolderObject>();
                    foreach (LevelPlaceHolderObject item2 in potentialPositiveSpawnPositions)
                    {
                        if (item2.allowEntryPoints)
                        {
                            list4.Add(item2);
                        }
                    }

                    if (list4.Count == 0)
                    {
                        Debug.LogWarning("found no allowed POI spawners for level entries on the loaded level");
                    }

                    // Range picks an index in [0, count).
                    int index = rng.Range(0, list4.Count);
                    levelPlaceHolderObject2 = list4[index];
                    potentialPositiveSpawnPositions.Remove(levelPlaceHolderObject2);
                }

                LevelPlaceHolderObject levelPlaceHolderObject3 = null;
                for (int m = 0; m < potentialPositiveSpawnPositions.Count; m++)
                {
                    if (potentialPositiveSpawnPositions[m].isExit)
                    {
                        levelPlaceHolderObject3 = potentialPositiveSpawnPositions[m];
                        potentialPositiveSpawnPositions.RemoveAt(m);
                        break;
                    }
                }

                if (levelPlaceHolderObject3 == null)
                {
                    float num2 = 0f;
                    float num3 = 9999999f;
                    List<KeyValuePair<LevelPlaceHolderObject, float>> list5 = new List<KeyValuePair<LevelPlaceHolderObject, float>>();
                    foreach (LevelPlaceHolderObject item3 in potentialPositiveSpawnPositions)
                    {
                        if (item3.allowExitPoints)
                        {
                            float sqrMagnitude = (item3.localPosition - levelPlaceHolderObject2.localPosition).sqrMagnitude;
                            if (num2 < sqrMagnitude)
                            {
                                num2 = sqrMagnitude;
                            }

                            if (num3 > sqrMagnitude)
                            {
                                num3 = sqrMagnitude;
                            }

                            list5.Add(new KeyValuePair<LevelPlaceHolderObject, float>(item3, sqrMagnitude));
                        }
                    }

                    if (list5.Count == 0)
                    {
                        Debug.LogError("found no allowed POI spawners for level exits on the loaded level");
                    }

                    // Sorts exit candidates by descending squared distance from the entrance, so
                    // the first half of the list holds the farthest spots.
                    list5.Sort((KeyValuePair<LevelPlaceHolderObject, float> x, KeyValuePair<LevelPlaceHolderObject, float> y) => (!(x.Value > y.Value)) ? ((!(x.Value < y.Value)) ? 0 : 1) : (-1));
                    // Takes half the candidate count, rounded down. With 5 candidates the exit is
                    // drawn from the 2 farthest; with 1 candidate the range is empty.
                    int a = Mathf.Clamp(list5.Count / 2, 0, list5.Count);
                    // The exit is picked at random from the far half, so it lands away from the
                    // entrance without always taking the single farthest spot.
                    int index2 = rng.Range(0, a);
                    levelPlaceHolderObject3 = list5[index2].Key;
                    potentialPositiveSpawnPositions.Remove(levelPlaceHolderObject3);
                }

                list.Add(SpawnPOI(levelPlaceHolderObject2, poiSpawnHelper.GetLevelEntrance(levelEntranceIsInvisible), tileSet, pieceConfigProvider, ref boardState));
                BoardPieceId boardPieceId = (isEndChestLevel ? poiSpawnHelper.GetEndChest() : poiSpawnHelper.GetLevelExit(levelExitIsInvisible));
                // On an end-chest level, the exit piece is skipped when it is the same id as the
                // entrance.
                if (!isEndChestLevel || boardPieceId != poiSpawnHelper.GetLevelEntrance(levelEntranceIsInvisible))
                {
                    PieceSpawnSettings spawnSettings = SpawnPOI(levelPlaceHolderObject3, boardPieceId, tileSet, pieceConfigProvider, ref boardState);
                    // The regular exit starts locked on every floor above 0.
                    if (spawnSettings.boardPieceId == poiSpawnHelper.GetLevelExit(levelExitIsInvisible) && CurrentFloorIndex > 0)
                    {
                        spawnSettings.AddEffectState(EffectStateType.Locked);
                    }

                    list.Add(spawnSettings);
                }

                // Required points of interest are placed on the exit placeholder when one exists;
                // a random spot is only used when there is no exit.
                for (int n = 0; n < list2.Count && potentialPositiveSpawnPositions.Count > 0; n++)
                {
                    LevelPlaceHolderObject spawnOn = null;
                    if (levelPlaceHolderObject3 == null)
                    {
                        int index3 = rng.Range(0, potentialPositiveSpawnPositions.Count);
                        spawnOn = potentialPositiveSpawnPositions[index3];
                        potentialPositiveSpawnPositions.RemoveAt(index3);
                    }
                    else
                    {
                        spawnOn = levelPlaceHolderObject3;
                    }

                    PieceSpawnSettings item4 = SpawnPOI(spawnOn, list2[n].boardPieceId, tileSet, pieceConfigProvider, ref boardState);
                    list.Add(item4);
                }
            }

            for (int num4 = 0; num4 < num && potentialPositiveSpawnPositions.Count > 0; num4++)
            {
                // Stops searching early once a spot's nearest already-spawned piece is 10 to 20
                // tiles away. Otherwise the spot with the largest such distance seen so far is
                // used.
                int num5 = 10;
                int num6 = 20;
                int num7 = -1;
                float num8 = 0f;
                int num9 = 0;
                while (num9 < potentialPositiveSpawnPositions.Count)
                {
                    LevelPlaceHolderObject levelPlaceHolderObject4 = potentialPositiveSpawnPositions[num9];
                    IntPoint2D tileCoordinatesAtLocalPos = tileSet.GetTileCoordinatesAtLocalPos(levelPlaceHolderObject4.localPosition);
                    // Starts large so that any real distance to an already-spawned piece replaces
                    // it.
                    float num10 = 99999f;
                    foreach (PieceSpawnSettings item7 in list)
                    {
                        float num11 = IntPoint2D.Distance(tileCoordinatesAtLocalPos, item7.pos);
                        if (num11 < num10)
                        {
                            num10 = num11;
                        }
                    }

                    // Keeps the spot whose nearest spawned piece is farthest away. This spreads
                    // the points of interest apart from each other and from the entrance and exit.
                    if (num10 > num8)
                    {
                        num8 = num10;
                        num7 = num9;
                    }

                    if (num8 >= (float)num5 && num8 <= (float)num6)
                    {
                        break;
                    }

                    num9++;
                }

                // Each chosen spot is removed from the candidates, so no spot receives two pieces.
                LevelPlaceHolderObject levelPlaceHolderObject5 = potentialPositiveSpawnPositions[num7];
                potentialPositiveSpawnPositions.RemoveAt(num7);
                BoardPieceId boardPieceId2 = BoardPieceId.None;
                // Counts are used up in priority order: healing fountains first, then loot chests,
                // and so on. Each pass through the outer loop places one piece.
                if (healingFountainCount > 0)
                {
                    healingFountainCount--;
                    boardPieceId2 = BoardPieceId.AltarOfBlessing;
                }
                else if (lootChestCount > 0)
                {
                    lootChestCount--;
                    boardPieceId2 = BoardPieceId.TreasureChest;
                }
                else if (performanceFountainCount > 0)
                {
                    performanceFountainCount--;
                }
                else if (lootGoldChestCount > 0)
                {
                    lootGoldChestCount--;
                    boardPieceId2 = BoardPieceId.TreasureChestGold;
                }
                else if (potionHouseCount > 0)
                {
                    potionHouseCount--;
                    boardPieceId2 = BoardPieceId.PotionStand;
                }
                else if (merchantCount > 0)
                {
                    merchantCount--;
                    boardPieceId2 = BoardPieceId.MerchantDesert;
                }
                else if (sellswordCount > 0)
                {
                    sellswordCount--;
                    boardPieceId2 = sellswordController.GetRandomSellsword(rng);
                }
                else if (beggarCount > 0)
                {
                    beggarCount--;
                    boardPieceId2 = BoardPieceId.BeggarTown;
                }
                else if (villagerCount > 0)
                {
                    villagerCount--;
                    boardPieceId2 = villagerController.GetVillagerBasedOnFloor(CurrentFloorIndex);
                }

                if (boardPieceId2 != BoardPieceId.None)
                {
                    // A placeholder with its own replacement piece overrides the piece chosen by
                    // count.
                    if (levelPlaceHolderObject5.replaceWithBoardPiece == BoardPieceId.None)
                    {
                        list.Add(SpawnPOI(levelPlaceHolderObject5, boardPieceId2, tileSet, pieceConfigProvider, ref boardState));
                    }
                    else
                    {
                        list.Add(SpawnPOI(levelPlaceHolderObject5, levelPlaceHolderObject5.replaceWithBoardPiece, tileSet, pieceConfigProvider, ref boardState));
                    }
                }
            }

            return list;
        }

        public static List<PieceSpawnSettings> GeneratedManuallyPlacePiecesForLevel(LevelPlaceHolderObject[] levelPOISpawnPoints, TileSet tileSet, IPieceConfigProvider pieceConfigProvider, ref TransientBoardState boardState)
        {
            List<PieceSpawnSettings> list = new List<PieceSpawnSettings>();
            for (int i = 0; i < levelPOISpawnPoints.Length; i++)
            {
                LevelPlaceHolderObject levelPlaceHolderObject = levelPOISpawnPoints[i];
                // Only non-POI placeholders that name a replacement piece are spawned here; 0 is
                // None.
                if (!levelPlaceHolderObject.isPOI && levelPlaceHolderObject.replaceWithBoardPiece != 0)
                {
                    list.Add(SpawnPOI(levelPlaceHolderObject, levelPlaceHolderObject.replaceWithBoardPiece, tileSet, pieceConfigProvider, ref boardState));
                }
            }

            return list;
        }

        /// <summary>
        /// Reserves the piece's footprint on the board before returning the settings. The footprint
        /// size is read from the Elven config whatever the game's config.
        /// </summary>
        private static PieceSpawnSettings SpawnPOI(LevelPlaceHolderObject spawnPoint, BoardPieceId boardPieceId, TileSet tileSet, IPieceConfigProvider pieceConfigProvider, ref TransientBoardState boardState)
        {
            IntPoint2D spawnTile = spawnPoint.GetSpawnTile(boardPieceId, tileSet, pieceConfigProvider);
            IntPoint2D tileSize = pieceConfigProvider.GetPieceConfig(boardPieceId, GameConfigType.Elven).TileSize;
            boardState.MarkTileRectAsOccupied(new TileRect(spawnTile, tileSize));
            Team fixedTeam = Team.None;
            // The onboarding rat always belongs to team two.
            if (boardPieceId == BoardPieceId.OnboardingRat)
            {
                fixedTeam = Team.Two;
            }

            return new PieceSpawnSettings(boardPieceId, fixedTeam).SetSpawnTile(spawnTile).SetFixedRotation(spawnPoint.SnappedRotationY);
        }
    }
}
