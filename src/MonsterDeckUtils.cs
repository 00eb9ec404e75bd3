/*
 * Debug helpers for inspecting generated monster decks. They list a deck's contents, tally how
 * often each BoardPieceId occurs, and run a bulk test that builds many decks and reports both
 * total counts and the share of decks containing each piece. TestMonsterDeckGeneration calls
 * AIDirectorDeckConstructor.ConstructMonsterDeck repeatedly and merges every result into one
 * MonsterDeck for DeckTally. It also records per-deck presence through
 * DebugOnly_ExtractUniqueBoardPieceIds and WriteUniqueBoardPieceIdsToDictionary before OutputToLog
 * reports the totals. All output is passed to RG.Log with this class's tag.
 */
using System.Collections.Generic;
using System.Linq;
using DataKeys;
using static Boardgame.LevelSequence;
using Prototyping;
using UnityEngine;
using Utils;

public static class MonsterDeckUtils
{
    const string LOG_TAG = "MonsterDeckUtils";
    
    /// <summary>
    /// Passes each sub-deck's BoardPieceIds in their current order, one call per entry, under a
    /// heading for each sub-deck.
    /// </summary>
    public static void DevOnly_LogDeck(MonsterDeck deck)
    {
        RG.Log(LOG_TAG, "MonsterDeckStandard:");
        for (int i = 0; i < deck.monsterDeckStandard.Count; i++)
        {
            RG.Log(LOG_TAG, "Monster:" + deck.monsterDeckStandard[i].BoardPieceId);
        }

        RG.Log(LOG_TAG, "MonsterDeckSpike:");
        for (int i = 0; i < deck.monsterDeckSpike.Count; i++)
        {
            RG.Log(LOG_TAG, "Monster:" + deck.monsterDeckSpike[i].BoardPieceId);
        }

        RG.Log(LOG_TAG, "MonsterDeckBoss:");
        for (int i = 0; i < deck.monsterDeckBoss.Count; i++)
        {
            RG.Log(LOG_TAG, "Monster:" + deck.monsterDeckBoss[i].BoardPieceId);
        }
    }
    
    public struct DeckTallyResult
    {
        public Dictionary<BoardPieceId, int> deckCount;
        public List<KeyValuePair<BoardPieceId, int>> sortedDeck;
    }

    /// <summary>
    /// Counts entries per BoardPieceId, sorts the counts highest first and reports them. For
    /// example, entries [A, B, A] give "A - 2" then "B - 1". Both the unsorted dictionary and the
    /// sorted list are returned.
    /// </summary>
    public static DeckTallyResult DeckTally(List<MonsterDeck.MonsterDeckEntry> deck, string title)
    {
        Dictionary<BoardPieceId, int> deckCount = new Dictionary<BoardPieceId, int>();

        for (int cardIngame = 0; cardIngame < deck.Count; cardIngame++)
        {
            var id = deck[cardIngame].BoardPieceId;
            if (deckCount.ContainsKey(id))
            {
                deckCount[id]++;
            }
            else
            {
                deckCount.Add(id, 1);
            }
        }

        var deckCountList = new List<KeyValuePair<BoardPieceId, int>>();
        foreach (var key in deckCount.Keys)
        {
            int value = deckCount[key];
            var kv = new KeyValuePair<BoardPieceId, int>(key, value);
            deckCountList.Add(kv);
        }
        SortDeckTallyDescending(deckCountList);

        RG.Log(LOG_TAG, "--- " + title + " Type Count:" + deckCountList.Count + " ---");
        for (int i = 0; i < deckCountList.Count; i++)
        {
            KeyValuePair<BoardPieceId, int> kv = deckCountList[i];
            RG.Log(LOG_TAG, kv.Key + " - " + kv.Value);
        }

        return new DeckTallyResult() {deckCount = deckCount, sortedDeck = deckCountList};
    }

    /// <summary>
    /// Sorts the list in place, largest count first, and returns the same list. List.Sort is not
    /// stable, so equal counts can come out in any order.
    /// </summary>
    static List<KeyValuePair<BoardPieceId, int>> SortDeckTallyDescending(List<KeyValuePair<BoardPieceId, int>> deckCount)
    {
        deckCount.Sort((x, y) => (x.Value < y.Value) ? 1
            : (x.Value > y.Value) ? -1
            : 0);
        return deckCount;
    }

    /// <summary>
    /// Returns each distinct BoardPieceId once; the counts are discarded, so only presence matters.
    /// </summary>
    public static List<BoardPieceId> DebugOnly_ExtractUniqueBoardPieceIds(List<MonsterDeck.MonsterDeckEntry> list) {
        Dictionary<BoardPieceId, int> unique = new Dictionary<BoardPieceId, int>();

        for (int cardIngame = 0; cardIngame < list.Count; cardIngame++)
        {
            var id = list[cardIngame].BoardPieceId;
            if (unique.ContainsKey(id))
            {
                unique[id] += 1;
            }
            else
            {
                unique.Add(id, 1);
            }
        }

        return unique.Keys.ToList();
    }

    /// <summary>
    /// Builds 100000 full decks with the given floor, game type and rng. Each iteration builds
    /// three sub-decks and merges them into mainDeck, so the run is long and memory grows with it.
    /// </summary>
    public static void TestMonsterDeckGeneration(GameDataAPI gameDataAPI, int currentPlayableFloorIndex, GameType gameType, IRnd rng)
    {
        int testCases = 100000;
        Dictionary<BoardPieceId, int> appearancesStandard = new Dictionary<BoardPieceId, int>();
        Dictionary<BoardPieceId, int> appearancesSpiked = new Dictionary<BoardPieceId, int>();
        Dictionary<BoardPieceId, int> appearancesBoss = new Dictionary<BoardPieceId, int>();
        // Every enum value starts at 0, so the += in WriteUniqueBoardPieceIdsToDictionary never
        // meets a missing key and OutputToLog can skip unseen ids by their zero count.
        foreach (BoardPieceId id in System.Enum.GetValues(typeof(BoardPieceId)))
        {
            appearancesStandard.Add(id, 0);
            appearancesSpiked.Add(id, 0);
            appearancesBoss.Add(id, 0);
        }
        
        MonsterDeck mainDeck = new MonsterDeck();
        List<MonsterDeck> allDeck = new List<MonsterDeck>();
        
        for (int i = 0; i < testCases; i++)
        {
            MonsterDeck subDeck = AIDirectorDeckConstructor.ConstructMonsterDeck(gameDataAPI, currentPlayableFloorIndex, rng, gameType);
            // mainDeck gathers every generated deck for the total counts reported below.
            mainDeck.AddDeck(subDeck);
            allDeck.Add(subDeck);
            
            // Presence is recorded per deck, so a piece drawn 5 times in one deck still adds only
            // 1.
            var uniqueIdStandard = DebugOnly_ExtractUniqueBoardPieceIds(subDeck.monsterDeckStandard);
            WriteUniqueBoardPieceIdsToDictionary(appearancesStandard, uniqueIdStandard);

            var uniqueIdSpike = DebugOnly_ExtractUniqueBoardPieceIds(subDeck.monsterDeckSpike);
            WriteUniqueBoardPieceIdsToDictionary(appearancesSpiked, uniqueIdSpike);

            var uniqueIdBoss = DebugOnly_ExtractUniqueBoardPieceIds(subDeck.monsterDeckBoss);
            WriteUniqueBoardPieceIdsToDictionary(appearancesBoss, uniqueIdBoss);
        }
        DeckTally(mainDeck.monsterDeckStandard, "Total Count - Standard");
        DeckTally(mainDeck.monsterDeckSpike, "Total Count - Spike");
        DeckTally(mainDeck.monsterDeckBoss, "Total Count - Boss");

        OutputToLog(appearancesStandard, "Appearances - Standard", testCases);
        OutputToLog(appearancesSpiked, "Appearances - Spike", testCases);
        OutputToLog(appearancesBoss, "Appearances - Boss", testCases);
    }
    
    static void WriteUniqueBoardPieceIdsToDictionary(Dictionary<BoardPieceId, int> deckAppearances, List<BoardPieceId> uniqueIds)
    {
        for (int i = 0; i < uniqueIds.Count; i++)
        {
            deckAppearances[uniqueIds[i]] += 1;
        }
    }
    
    /// <summary>
    /// The percentage is the share of decks that contain the piece; 25000 of 100000 gives 0.25.
    /// Zero entries are left out of both the per-line output and the CSV text, which is passed on
    /// in one piece at the end.
    /// </summary>
    static void OutputToLog(Dictionary<BoardPieceId, int> deckAppearances, string title, int totalDecksGenerated)
    {
        var keyValueList = new List<KeyValuePair<BoardPieceId, int>>();
        foreach (var key in deckAppearances.Keys)
        {
            var keyValuePair = new KeyValuePair<BoardPieceId, int>(key, deckAppearances[key]);
            keyValueList.Add(keyValuePair);
        }
        SortDeckTallyDescending(keyValueList);
        string csvPrintout = "BoardPieceId,Count,Percentage\n";

        RG.Log(LOG_TAG, "--- " + title + " Type Count:" + keyValueList.Count + " ---");
        for (int i = 0; i < keyValueList.Count; i++)
        {
            KeyValuePair<BoardPieceId, int> kv = keyValueList[i];
            if (kv.Value < 1)
            {
                continue;
            }
            var percentage = kv.Value / (float)totalDecksGenerated;
            RG.Log(LOG_TAG, kv.Key + " - " + kv.Value + " / " + totalDecksGenerated + " - " + percentage);
            csvPrintout += kv.Key + "," + kv.Value + "," + percentage + "\n";
        }
        RG.Log(LOG_TAG, csvPrintout);
    }
}
