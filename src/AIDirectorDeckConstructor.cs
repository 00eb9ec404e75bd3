/*
 * Builds a monster deck of three sub-decks (standard, spike and boss) from the spawn categories
 * the provider returns for the current config, and picks a keyholder unit. ConstructMonsterDeck
 * drives the process. ConstructSubDeck sorts the categories by enemy weight, sets a unit count for
 * each weight from the distribution and game type, and fills each weight through
 * AddCategoryPieces. AddCategoryPieces draws categories with RandomPickBoardPiece against a count
 * of each BoardPieceId kept per sub-deck. Prefill and boss synergy entries are appended afterwards
 * without that count, before the deck is shuffled and reordered. The same rng is passed through
 * every step in call order.
 */
using System.Collections.Generic;
using static Boardgame.LevelSequence;
using DataKeys;
using UnityEngine;
using Utils;

public static class AIDirectorDeckConstructor
{
    const string LOG_TAG = "AIDirectorDeckConstructor";

    /// <summary>
    /// Returns a fully built deck. floorIndex limits categories through FirstAllowedLevelIndex for
    /// both the sub-decks and the keyholder. The rng is handed in turn to the three sub-deck draws,
    /// the shuffle, the super-heavy reordering and the keyholder pick.
    /// </summary>
    public static MonsterDeck ConstructMonsterDeck(ISpawnCategoryProvider spawnCategoryProvider, int floorIndex, IRnd rng, GameType gameType)
    {
        //fail safe to always have a valid deck
        if (gameType == GameType.SingleLevel)
        {
            // For SingleLevel the caller's floorIndex is discarded, and every later step,
            // including the keyholder filter, sees ElvenQueen and floor 1. ElvenQueen matches none
            // of the game-type blocks in ConstructSubDeck, so it gets the default counts.
            gameType = GameType.ElvenQueen;
            floorIndex = 1;
        }
        // Each sub-deck is built independently with its own per-piece counter, so the 2/3/5 caps
        // apply to each sub-deck separately. Heavy is the distribution used for the spike
        // sub-deck.
        MonsterDeck deck = new MonsterDeck
        {
            monsterDeckStandard = ConstructSubDeck(spawnCategoryProvider, floorIndex, UnitDistribution.Standard, rng, gameType),
            monsterDeckSpike    = ConstructSubDeck(spawnCategoryProvider, floorIndex, UnitDistribution.Heavy, rng, gameType),
            monsterDeckBoss     = ConstructSubDeck(spawnCategoryProvider, floorIndex, UnitDistribution.Boss, rng, gameType)
        };

        // Prefill copies go into all three sub-decks and bypass both the enabled/floor filter and
        // the caps. A category with PreFill 3 adds 3 entries to each sub-deck, 9 in total.
        AddPreFillUnitsToDeck(deck.monsterDeckStandard, spawnCategoryProvider);
        AddPreFillUnitsToDeck(deck.monsterDeckSpike, spawnCategoryProvider);
        AddPreFillUnitsToDeck(deck.monsterDeckBoss, spawnCategoryProvider);

        // Synergy units go only to the boss sub-deck, after its prefill entries.
        AddBossSynergyUnitsToDeck(deck.monsterDeckBoss, spawnCategoryProvider);
        // Runs after every append, so the prefill and synergy entries, which sit at the end of
        // each list, are part of the lists handed to the shuffle.
        deck.ShuffleSubDecks(rng);
        
        // Comes after the shuffle, so whatever ordering this step applies is what the deck keeps.
        deck.MoveSuperHeavyUnitsToFront(rng);

        // The keyholder is chosen on its own and is not taken from the sub-deck entries.
        deck.Keyholder = PickKeyholder(spawnCategoryProvider, floorIndex, rng);
        
        return deck;
    }

    /// <summary>
    /// Chooses the keyholder's BoardPieceId in three tiers. The first tier is enabled,
    /// keyholder-allowed categories unlocked at floorIndex that are Heavy or SuperHeavy. If there
    /// are none, the same filter is applied to Medium or Light. If there are still none,
    /// GoblinRanger is used. Only BoardPieceId is set on the returned entry.
    /// </summary>
    private static MonsterDeck.MonsterDeckEntry PickKeyholder(ISpawnCategoryProvider spawnCategoryProvider, int floorIndex, IRnd rng)
    {
        List<SpawnCategoryData> categories = getAllSpawnCategories(spawnCategoryProvider);

        //add all super heavies
        List<SpawnCategoryData> keyholderCandidates = new List<SpawnCategoryData>();
        // Each qualifying category is listed once, so a heavy and a super-heavy category have the
        // same chance. On floor 2, categories with FirstAllowedLevelIndex 0, 1 or 2 qualify.
        for (int i = 0; i < categories.Count; i++)
        {
            SpawnCategoryData currCateogry = categories[i];
            if (currCateogry.IsSpawningEnabled && currCateogry.IsAllowedKeyholder && currCateogry.FirstAllowedLevelIndex <= floorIndex)
            {
                // Super heavy and heavy go into one pool with equal chance per category.
                if (currCateogry.EnemyWeight == EnemyWeight.SuperHeavy)
                {
                    keyholderCandidates.Add(currCateogry);
                    continue;
                }

                if (currCateogry.EnemyWeight == EnemyWeight.Heavy)
                {
                    keyholderCandidates.Add(currCateogry);
                }
            }
        }

        // The lighter tier is consulted only when no heavy candidate exists, so a single
        // qualifying heavy category is chosen every time, however many medium or light ones
        // qualify.
        if (keyholderCandidates.Count <= 0)
        {
            for (int i = 0; i < categories.Count; i++)
            {
                SpawnCategoryData currCateogry = categories[i];
                if (currCateogry.IsSpawningEnabled && currCateogry.IsAllowedKeyholder && currCateogry.FirstAllowedLevelIndex <= floorIndex)
                {
                    if (currCateogry.EnemyWeight == EnemyWeight.Medium)
                    {
                        keyholderCandidates.Add(currCateogry);
                        continue;
                    }

                    if (currCateogry.EnemyWeight == EnemyWeight.Light)
                    {
                        keyholderCandidates.Add(currCateogry);
                    }
                }
            }
        }
        
        var result = new MonsterDeck.MonsterDeckEntry();
        
        // Fallback when nothing qualifies, including when the provider returns no categories.
        if (keyholderCandidates.Count <= 0)
        {
            result.BoardPieceId = BoardPieceId.GoblinRanger;
            return result;
        }

        // The list is non-empty here, so one candidate is indexed through rng.Range(0, Count).
        result.BoardPieceId = keyholderCandidates[rng.Range(0, keyholderCandidates.Count)].BoardPieceId;
        return result;
    }

    /// <summary>
    /// Appends MaxPerDeck entries for each IsBossSynergyUnit category, ignoring IsSpawningEnabled,
    /// the floor and the per-piece counter. A MaxPerDeck of 0 or less adds nothing.
    /// </summary>
    static void AddBossSynergyUnitsToDeck(List<MonsterDeck.MonsterDeckEntry> monsterDeckList, ISpawnCategoryProvider spawnCategoryProvider)
    {
        List<SpawnCategoryData> categories = getAllSpawnCategories(spawnCategoryProvider);
        for (int i = 0; i < categories.Count; i++)
        {
            SpawnCategoryData currCategory = categories[i];
            if (currCategory.IsBossSynergyUnit)
            {
                for (int j = 0; j < currCategory.MaxPerDeck; j++)
                {
                    monsterDeckList.Add(MonsterDeck.MonsterDeckEntry.CreateEntry(currCategory));
                }
            }
        }
    }

    /// <summary>
    /// Appends PreFill entries per category with no enabled or floor check, so a category can enter
    /// a deck on floors where its random draws are excluded.
    /// </summary>
    static void AddPreFillUnitsToDeck(List<MonsterDeck.MonsterDeckEntry> monsterDeckList, ISpawnCategoryProvider spawnCategoryProvider)
    {
        List<SpawnCategoryData> categories = getAllSpawnCategories(spawnCategoryProvider);
        for (int i = 0; i < categories.Count; i++)
        {
            SpawnCategoryData currCategory = categories[i];
            if (currCategory.PreFill > 0)
            {
                for (int j = 0; j < currCategory.PreFill; j++)
                {
                    monsterDeckList.Add(MonsterDeck.MonsterDeckEntry.CreateEntry(currCategory));
                }
            }
        }
    }
    
    // Helper function, important to keep all of the deck construction logic in the same function
    // since they cannot share state. They originate from the same deck though.
    static List<MonsterDeck.MonsterDeckEntry> ConstructSubDeck(ISpawnCategoryProvider spawnCategoryProvider, int floorIndex, UnitDistribution unitDistribution, IRnd rng, GameType gameType)
    {
        // Counts entries per BoardPieceId across all four weight passes of this sub-deck, so a
        // piece id listed under more than one weight shares one count toward its cap.
        Dictionary<BoardPieceId, int> counter = new Dictionary<BoardPieceId, int>();

        List<SpawnCategoryData> SuperHeavyData  = new List<SpawnCategoryData>();
        List<SpawnCategoryData> HeavyData       = new List<SpawnCategoryData>();
        List<SpawnCategoryData> MediumData      = new List<SpawnCategoryData>();
        List<SpawnCategoryData> LightData       = new List<SpawnCategoryData>();
        
        // Priority categories also go into the full lists above, so they can be drawn again once
        // the priority quota is used up.
        List<SpawnCategoryData> SuperHeavyPriorityData  = new List<SpawnCategoryData>();
        List<SpawnCategoryData> HeavyPriorityData       = new List<SpawnCategoryData>();
        List<SpawnCategoryData> MediumPriorityData      = new List<SpawnCategoryData>();
        List<SpawnCategoryData> LightPriorityData       = new List<SpawnCategoryData>();

        List<SpawnCategoryData> categories = getAllSpawnCategories(spawnCategoryProvider);
        
        for (int i = 0; i < categories.Count; i++)
        {
            SpawnCategoryData currCateogry = categories[i];
            // Only enabled categories unlocked by this floor are bucketed, and a category whose
            // EnemyWeight is none of the four is dropped.
            if (currCateogry.IsSpawningEnabled && currCateogry.FirstAllowedLevelIndex <= floorIndex)
            {
                if (currCateogry.EnemyWeight == EnemyWeight.SuperHeavy)
                {
                    SuperHeavyData.Add(currCateogry);
                    if (currCateogry.IsPriorityUnit)
                    {
                        SuperHeavyPriorityData.Add(currCateogry);
                    }
                }
                else if(currCateogry.EnemyWeight == EnemyWeight.Heavy)
                {
                    HeavyData.Add(currCateogry);
                    if (currCateogry.IsPriorityUnit)
                    {
                        HeavyPriorityData.Add(currCateogry);
                    }
                }
                else if(currCateogry.EnemyWeight == EnemyWeight.Medium)
                {
                    MediumData.Add(currCateogry);
                    if (currCateogry.IsPriorityUnit)
                    {
                        MediumPriorityData.Add(currCateogry);
                    }
                }
                else if(currCateogry.EnemyWeight == EnemyWeight.Light)
                {
                    LightData.Add(currCateogry);
                    if (currCateogry.IsPriorityUnit)
                    {
                        LightPriorityData.Add(currCateogry);
                    }
                }
            }
        }

        // Default counts are super-heavy/heavy/medium/light 0/2/15/20 (37 units) for Standard and
        // 2/15/10/5 (32 units) for Heavy and Boss. A matching game-type block below replaces all
        // four values.
        int numberOfSuperHeavies    = 0;
        int numberOfHeavies         = 2;
        int numberOfMediums         = 15;
        int numberOfLights          = 20;
        
        if (unitDistribution == UnitDistribution.Heavy || unitDistribution == UnitDistribution.Boss)
        {
            numberOfSuperHeavies    = 2;
            numberOfHeavies         = 15;
            numberOfMediums         = 10;
            numberOfLights          = 5;
        }

        // RatKing uses 2/2/5/30 for every distribution, so even its spike and boss sub-decks are
        // mostly light units.
        if (gameType == GameType.RatKing)
        {
            numberOfSuperHeavies = 2;
            numberOfHeavies = 2;
            numberOfMediums = 5;
            numberOfLights = 30;
            
            if (unitDistribution == UnitDistribution.Heavy || unitDistribution == UnitDistribution.Boss)
            {
                numberOfSuperHeavies = 2;
                numberOfHeavies = 2;
                numberOfMediums = 5;
                numberOfLights = 30;
            }
        }

        // Forest and Desert repeat the defaults for Standard and Heavy but give the boss sub-deck
        // its own mix of 1/10/15/10 (36 units).
        if (gameType == GameType.Forest)
        {
            numberOfSuperHeavies    = 0;
            numberOfHeavies         = 2;
            numberOfMediums         = 15;
            numberOfLights          = 20;

            if (unitDistribution == UnitDistribution.Heavy)
            {
                numberOfSuperHeavies    = 2;
                numberOfHeavies         = 15;
                numberOfMediums         = 10;
                numberOfLights          = 5;
            }

            if (unitDistribution == UnitDistribution.Boss)
            {
                numberOfSuperHeavies    = 1;
                numberOfHeavies         = 10;
                numberOfMediums         = 15;
                numberOfLights          = 10;
            }
        }
        
        if (gameType == GameType.Desert)
        {
            numberOfSuperHeavies    = 0;
            numberOfHeavies         = 2;
            numberOfMediums         = 15;
            numberOfLights          = 20;

            if (unitDistribution == UnitDistribution.Heavy)
            {
                numberOfSuperHeavies    = 2;
                numberOfHeavies         = 15;
                numberOfMediums         = 10;
                numberOfLights          = 5;
            }

            if (unitDistribution == UnitDistribution.Boss)
            {
                numberOfSuperHeavies    = 1;
                numberOfHeavies         = 10;
                numberOfMediums         = 15;
                numberOfLights          = 10;
            }
        }

        // Weights are filled heaviest first with the shared counter. The counts are targets: a
        // sub-deck comes out shorter when a weight has no categories or when override categories
        // are removed after reaching their cap.
        var monsterEntries = new List<MonsterDeck.MonsterDeckEntry>();
        AddCategoryPieces(monsterEntries, numberOfSuperHeavies, SuperHeavyData, SuperHeavyPriorityData, counter, rng, floorIndex);
        AddCategoryPieces(monsterEntries, numberOfHeavies, HeavyData, HeavyPriorityData, counter, rng, floorIndex);
        AddCategoryPieces(monsterEntries, numberOfMediums, MediumData, MediumPriorityData, counter, rng, floorIndex);
        AddCategoryPieces(monsterEntries, numberOfLights, LightData, LightPriorityData, counter, rng, floorIndex);

        return monsterEntries;
    }

    static void countBoardPieceId(Dictionary<BoardPieceId, int> counter, BoardPieceId pieceId)
    {
        if (counter.ContainsKey(pieceId))
        {
            counter[pieceId] += 1;
        }
        else
        {
            counter.Add(pieceId, 1);
        }
    }

    /// <summary>
    /// Returns 0 for a piece that has not been drawn yet.
    /// </summary>
    static int getBoardPieceIdCount(Dictionary<BoardPieceId, int> counter, BoardPieceId pieceId)
    {
        int value = 0;
        if (counter.ContainsKey(pieceId))
        {
            value = counter[pieceId];
        }

        return value;
    }

    /// <summary>
    /// Holds the last category tried and whether every attempt found it at its cap.
    /// spawnCategoryDto is set even when wasMaxedOut is true.
    /// </summary>
    class PickBoardPieceResult
    {
        public SpawnCategoryData spawnCategoryDto;
        public bool wasMaxedOut;
    }

    /// <summary>
    /// Draws up to 33 random categories and returns the first whose piece count is under its cap.
    /// The cap is 5 by default, 2 for SuperHeavy and 3 for Heavy, lowered to MaxPerDeck when that
    /// is smaller, or replaced by MaxPerDeck outright when OverrideDefaultMaxPerDeckBehaviour is
    /// set. For example, a Heavy category with MaxPerDeck 10 is capped at 3 without override and at
    /// 10 with it. categoryList must be non-empty.
    /// </summary>
    static PickBoardPieceResult RandomPickBoardPiece(List<SpawnCategoryData> categoryList, Dictionary<BoardPieceId, int> counter, IRnd rng, int floorIndex)
    {
        var returnValue = new PickBoardPieceResult();

        var MAX_ITTERATIONS = 33;
        for (int i = 0; i < MAX_ITTERATIONS; i++)
        {
            // Draws are with replacement, so the same capped category can be hit repeatedly.
            // Thirty-three misses in a row end the loop even if another category still has room.
            SpawnCategoryData pickedCategoryDto = categoryList[rng.Range(0, categoryList.Count)];
            
            int maxPerDeck = 5;
            if (pickedCategoryDto.EnemyWeight == EnemyWeight.SuperHeavy)
            {
                maxPerDeck = 2;
            }
            else if (pickedCategoryDto.EnemyWeight == EnemyWeight.Heavy)
            {
                maxPerDeck = 3;
            }

            if (maxPerDeck > pickedCategoryDto.MaxPerDeck)
            {
                maxPerDeck = pickedCategoryDto.MaxPerDeck;
            }

            // This comes after the min step, so override can raise the cap above the weight
            // default. A MaxPerDeck of 0 means the category never passes.
            if (pickedCategoryDto.OverrideDefaultMaxPerDeckBehaviour)
            {
                maxPerDeck = pickedCategoryDto.MaxPerDeck;
            }

            returnValue.spawnCategoryDto = pickedCategoryDto;
            if (getBoardPieceIdCount(counter, pickedCategoryDto.BoardPieceId) < maxPerDeck)
            {
                returnValue.wasMaxedOut = false;
                return returnValue;
            }
        }
        
        // The category returned is the last one drawn; the caller either removes it or still adds
        // it.
        returnValue.wasMaxedOut = true;
        return returnValue;
    }

    /// <summary>
    /// Appends up to numberOfUnits entries of one weight. It first draws from the priority list for
    /// max(1, round(0.2 × numberOfUnits)) slots, then from the full list. For example, 15 mediums
    /// give 3 priority slots and 12 regular ones, and 2 heavies give round(0.4) = 0, raised to 1.
    /// The lists come from ConstructSubDeck and can be shortened here.
    /// </summary>
    static void AddCategoryPieces(
        List<MonsterDeck.MonsterDeckEntry> deckEntries, 
        int numberOfUnits, List<SpawnCategoryData> 
        categoryDtos, 
        List<SpawnCategoryData> categoryPriorityDtos,
        Dictionary<BoardPieceId, int> boardPieceIdCounter, IRnd rng, int floorIndex)
    {
        // A weight with no categories contributes nothing, even with a target count, and its slots
        // are not passed to other weights.
        if (categoryDtos.Count == 0) return;
        if (numberOfUnits == 0) return;

        int countOfPrio = 0;
        int maxCountOfPrio = Mathf.Max(1, (int)Mathf.Round(0.2f * numberOfUnits));
        
        bool hasFinishedPrio = false;
        for (int i = 0; i < numberOfUnits; i++)
        {
            bool isPrioritizedEnemy = false;
            PickBoardPieceResult result = null;
            // The quota counts attempts, not added entries: a priority pick that is removed after
            // maxing out still uses up a priority slot.
            if (categoryPriorityDtos.Count > 0 && countOfPrio < maxCountOfPrio)
            {
                result = RandomPickBoardPiece(categoryPriorityDtos, boardPieceIdCounter, rng, floorIndex);
                isPrioritizedEnemy = true;
                countOfPrio += 1;
            }
            else if (categoryDtos.Count > 0)
            {
                if (!hasFinishedPrio)
                {
                    hasFinishedPrio = true;
                }
                result = RandomPickBoardPiece(categoryDtos, boardPieceIdCounter, rng, floorIndex);
            }

            // Null only when the priority quota is spent or empty and every regular category has
            // been removed; this ends the weight early.
            if (result == null)
            {
                break;
            }

            // Only override categories are removed on a maxed-out pick, and that slot is consumed
            // without adding an entry. A maxed-out pick without override falls through and is
            // added, so its count can pass the cap.
            if (result.wasMaxedOut && result.spawnCategoryDto.OverrideDefaultMaxPerDeckBehaviour)
            {
                if (isPrioritizedEnemy)
                {
                    categoryPriorityDtos.Remove(result.spawnCategoryDto);
                }
                else
                {
                    categoryDtos.Remove(result.spawnCategoryDto);
                }
                
                continue;
            }
            
            // isPriorityEntry records which list the draw came from, not the category's
            // IsPriorityUnit flag, so a priority category drawn after the quota is marked false.
            MonsterDeck.MonsterDeckEntry entry = new MonsterDeck.MonsterDeckEntry();
            entry.enemyWeight = result.spawnCategoryDto.EnemyWeight;
            entry.isPriorityEntry = isPrioritizedEnemy;
            entry.isRedrawEnabled = result.spawnCategoryDto.IsRedrawEnabled;
            entry.BoardPieceId = result.spawnCategoryDto.BoardPieceId;
            // The count is raised only when an entry is actually added, so removed picks leave it
            // unchanged.
            countBoardPieceId(boardPieceIdCounter, result.spawnCategoryDto.BoardPieceId);
            deckEntries.Add(entry);
        }
    }

    static List<SpawnCategoryData> getAllSpawnCategories(ISpawnCategoryProvider spawnCategoryProvider)
    {
        // Requests every category for the current config through a match-all predicate. Each
        // helper calls this itself rather than sharing one list.
        return spawnCategoryProvider.FindSpawnCategory(MotherbrainGlobalVars.CurrentConfig, (dto) => { return true; });
    }

    /// <summary>
    /// Chooses the count table in ConstructSubDeck: Standard, Heavy for the spike sub-deck, and
    /// Boss for the boss sub-deck.
    /// </summary>
    public enum UnitDistribution
    {
        Standard,
        Heavy,
        Boss
    }
}
