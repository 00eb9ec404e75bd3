/*
 * Keeps three sub-decks of monster entries (standard, spike and boss) plus an optional Keyholder
 * entry, and hands out spawns from them. DrawEntry picks a sub-deck from the boss flag and the
 * spawn zone tag, takes its front entry, and puts redraw-enabled entries back at the bottom. The
 * cost-limited overload redraws until an entry fits a power budget. ShuffleSubDecks and
 * MoveSuperHeavyUnitsToFront reorder the decks, and SerializeTo and Deseralize write and read all
 * four parts in one fixed order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Boardgame.AIDirector;
using DataKeys;
using System.IO;
using Boardgame;
using Utils;

public class MonsterDeck : IGameStateSerializable
{
    public MonsterDeckEntry Keyholder;
    public List<MonsterDeckEntry> monsterDeckSpike = new List<MonsterDeckEntry>();
    public List<MonsterDeckEntry> monsterDeckStandard = new List<MonsterDeckEntry>();
    public List<MonsterDeckEntry> monsterDeckBoss = new List<MonsterDeckEntry>();
    int standardCardsDrawnCounter;
    int spikeCardsDrawnCounter;
    public AIDirectorDebugPanel debugPanel = null;
    public void InjectAIDirectorDebugPanel(AIDirectorDebugPanel debugPanel)
    {
        this.debugPanel = debugPanel;
    }
    /// <summary>
    /// Writes one debug row per index, up to the length of the longest deck. A shorter deck repeats
    /// its last entry and flags the row as null: with 3 standard, 1 spike and 2 boss entries, row 2
    /// shows standard[2], spike[0] with spikeNull, and boss[1] with bossNull.
    /// </summary>
    public void Debug_CreateLogEntries()
    {
        // The row loop below indexes all three decks, so none of them may be empty.
        if (monsterDeckStandard == null || monsterDeckStandard.Count == 0 || monsterDeckSpike.Count == 0 || monsterDeckBoss.Count == 0)
        {
            return;
        }
        if (debugPanel != null)
        {
            int maxIndex = Mathf.Max(monsterDeckStandard.Count, monsterDeckSpike.Count, monsterDeckBoss.Count);
            for (var i = 0; i < maxIndex; ++i)
            {
                var tempMonsterDeckStandard = monsterDeckStandard[Mathf.Min(i, monsterDeckStandard.Count - 1)];
                var tempMonsterDeckSpike = monsterDeckSpike[Mathf.Min(i, monsterDeckSpike.Count - 1)];
                var tempMonsterDeckBoss = monsterDeckBoss[Mathf.Min(i, monsterDeckBoss.Count - 1)];

                var standardNull = i > monsterDeckStandard.Count - 1;
                var spikeNull = i > monsterDeckSpike.Count - 1;
                var bossNull = i > monsterDeckBoss.Count - 1;


                debugPanel.AddMonsterDeckLogEntry(AIDirectorDebugPanel.MonsterDeckLogEntry.CreateMonsterDeckLogEntry(tempMonsterDeckStandard.BoardPieceId.ToString(), tempMonsterDeckStandard.isPriorityEntry, tempMonsterDeckStandard.isRedrawEnabled, i, tempMonsterDeckSpike.BoardPieceId.ToString(), tempMonsterDeckSpike.isPriorityEntry, tempMonsterDeckSpike.isRedrawEnabled, i, tempMonsterDeckBoss.BoardPieceId.ToString(), tempMonsterDeckBoss.isPriorityEntry, tempMonsterDeckBoss.isRedrawEnabled, i, standardNull, spikeNull, bossNull));
            }
        }
    }

    #region Draw from MonsterDeck
    /// <summary>
    /// A boss level takes priority over the tag. Zone1 and Normal use the standard deck and every
    /// other tag uses the spike deck, matching GetDeck. The chosen deck must not be empty.
    /// Redraw-enabled entries cycle: with standard A, B, C and A redrawable, the draw returns A and
    /// leaves B, C, A; a non-redrawable A would be gone for good.
    /// </summary>
    public MonsterDeckEntry DrawEntry(SpawnZoneTag tag, bool isBossLevel)
    {
        MonsterDeckEntry drawnEntry;
        if (isBossLevel)
        {
            drawnEntry = monsterDeckBoss[0];
            monsterDeckBoss.RemoveAt(0);
            if (drawnEntry.isRedrawEnabled)
            {
                monsterDeckBoss.Add(drawnEntry);
            };
            return drawnEntry;
        }
        else if(tag == SpawnZoneTag.Zone1 || tag == SpawnZoneTag.Normal)
        {
            drawnEntry = monsterDeckStandard[0];
            monsterDeckStandard.RemoveAt(0);
            if (drawnEntry.isRedrawEnabled)
            {
                monsterDeckStandard.Add(drawnEntry);
            };
            return drawnEntry;
        }
        else
        {
            // spike zone
            drawnEntry = monsterDeckSpike[0];
            monsterDeckSpike.RemoveAt(0);
            if (drawnEntry.isRedrawEnabled)
            {
                monsterDeckSpike.Add(drawnEntry);
            };
            return drawnEntry;
        }
    }

    /// <summary>
    /// Redraws until the piece's power index fits the cost limit. It gives up after 101 draws in
    /// all, or when the deck is empty, and then returns the last entry even if it is over the limit.
    /// An empty deck gives null.
    /// </summary>
    public MonsterDeckEntry DrawEntry(SpawnZoneTag tag, int maxPowerIndexCost, AIDirectorContext context, bool isBossLevel)
    {
        if (GetDeck(tag, isBossLevel).Count == 0)
        {
            return null;
        }
        // With redraw-enabled entries the deck never empties, so the draw cap is what ends the
        // loop. Discarded entries shrink the deck and can end it early.
        var drawnEntry = DrawEntry(tag, isBossLevel);
        int failCounter = 0;
        while (context.dataHelper.GetPiecePowerIndex(drawnEntry.BoardPieceId) > maxPowerIndexCost)
        {
            if (GetDeck(tag, isBossLevel).Count == 0)
            {
                break;
            }
            drawnEntry = DrawEntry(tag, isBossLevel);
            failCounter++;
            if (failCounter > 99)
            {
                break;
            }
        }
        return drawnEntry;
    }

    /// <summary>
    /// Must choose the same deck as the two-argument DrawEntry; otherwise the emptiness checks look
    /// at a different list from the one drawn.
    /// </summary>
    private List<MonsterDeckEntry> GetDeck(SpawnZoneTag tag, bool isBossLevel)
    {
        if (isBossLevel)
        {
            return monsterDeckBoss;
        }
        if (tag == SpawnZoneTag.Zone1 || tag == SpawnZoneTag.Normal)
        {
            return monsterDeckStandard;
        }
        return monsterDeckSpike;
    }

    /// <summary>
    /// Each super-heavy spike entry is taken out and reinserted at a random index from a range
    /// bounded by seven and by the deck's original size. A priority entry goes to the front
    /// instead. Example: a 4-entry deck shrinks to 3 on removal, so the bound is Min(3 + 1, 7) = 4.
    /// </summary>
    public void MoveSuperHeavyUnitsToFront(IRnd rng)
    {
        for (int i = 0; i < monsterDeckSpike.Count; i++)
        {
            var entry = monsterDeckSpike[i];
            if (entry.enemyWeight == EnemyWeight.SuperHeavy)
            {
                monsterDeckSpike.RemoveAt(i);
                var index = rng.Range(0, Mathf.Min(monsterDeckSpike.Count + 1, 7));
                if (entry.isPriorityEntry)
                {
                    index = 0;
                }
                monsterDeckSpike.Insert(index, entry);
            }
        }
    }
    #endregion

    #region Shuffle The SubDecks
    public void ShuffleSubDecks(IRnd rng)
    {
        // The decks are passed by ref, so the random source may replace each field's list object.
        rng.DeterministicShuffle(ref monsterDeckStandard);
        rng.DeterministicShuffle(ref monsterDeckSpike);
        rng.DeterministicShuffle(ref monsterDeckBoss);
    }
    #endregion

    /// <summary>
    /// One spawn card: the piece to spawn, its weight, whether it goes back to the bottom of its
    /// deck when drawn, and whether it is put at the front when super-heavy units are reordered.
    /// </summary>
    public class MonsterDeckEntry : IGameStateSerializable
    {
        public BoardPieceId BoardPieceId;
        public bool isPriorityEntry;
        public bool isRedrawEnabled = true;
        public EnemyWeight enemyWeight;

        /// <summary>
        /// New entries are never priority entries. isRedrawEnabled comes from the data and replaces
        /// its default of true.
        /// </summary>
        public static MonsterDeckEntry CreateEntry(SpawnCategoryData spawnCategoryDTO)
        {
            MonsterDeckEntry newEntry = new MonsterDeckEntry()
            {
                BoardPieceId = spawnCategoryDTO.BoardPieceId,
                enemyWeight = spawnCategoryDTO.EnemyWeight,
                isRedrawEnabled = spawnCategoryDTO.IsRedrawEnabled,
                isPriorityEntry = false,
            };
            return newEntry;
        }

        /// <summary>
        /// Field order is id, redraw flag, priority flag, weight. Deseralize reads them in the same
        /// order, so the two must change together.
        /// </summary>
        public void SerializeTo(GameStateBinaryWriter writer)
        {
            writer.Write((int)BoardPieceId);
            writer.Write(isRedrawEnabled);
            writer.Write(isPriorityEntry);
            writer.Write((int)enemyWeight);
        }

        public static MonsterDeckEntry Deseralize(BinaryReader reader)
        {
            return new MonsterDeckEntry()
            {
                BoardPieceId = (BoardPieceId)reader.ReadInt32(),
                isRedrawEnabled = reader.ReadBoolean(),
                isPriorityEntry = reader.ReadBoolean(),
                enemyWeight = (EnemyWeight)reader.ReadInt32(),
            };
        }
    }

    public void SerializeTo(GameStateBinaryWriter writer)
    {
        // Each deck's count is written before its entries because Deseralize reads the count and
        // then that many entries.
        int standardCount = monsterDeckStandard.Count;
        int spikeCount = monsterDeckSpike.Count;
        int bossCount = monsterDeckBoss.Count;

        #region Standard Monster Deck
        writer.Debug("monster deck standard");
        writer.Write(standardCount);
        writer.Write(monsterDeckStandard);
        #endregion

        #region Spike Monster Deck
        writer.Debug("monster deck spike");
        writer.Write(spikeCount);
        writer.Write(monsterDeckSpike);
        #endregion

        #region Boss Monster Deck
        writer.Debug("monster deck boss");
        writer.Write(bossCount);
        writer.Write(monsterDeckBoss);
        #endregion

        // A boolean flag comes before the optional Keyholder so the reader knows whether an entry
        // follows.
        writer.Debug("has Keyholder");
        bool hasKeyholder = Keyholder != null;
        writer.Write(hasKeyholder);
        if (hasKeyholder)
        {
            writer.Serialize(Keyholder);
        }
    }

    /// <summary>
    /// Reads standard, spike, boss and Keyholder in the order SerializeTo writes them. The debug
    /// panel and draw counters are left at their defaults.
    /// </summary>
    public static MonsterDeck Deseralize(BinaryReader reader)
    {
        MonsterDeck deck = new MonsterDeck();

        #region Standard Monster Deck
        deck.monsterDeckStandard = new List<MonsterDeckEntry>();
        int standardCount = reader.ReadInt32();
        for (int i = 0; i < standardCount; i++)
        {
            deck.monsterDeckStandard.Add(MonsterDeckEntry.Deseralize(reader));
        }
        #endregion

        #region Spike Monster Deck
        deck.monsterDeckSpike = new List<MonsterDeckEntry>();
        int spikeCount = reader.ReadInt32();
        for (int i = 0; i < spikeCount; i++)
        {
            deck.monsterDeckSpike.Add(MonsterDeckEntry.Deseralize(reader));
        }
        #endregion

        #region Boss Monster Deck
        deck.monsterDeckBoss = new List<MonsterDeckEntry>();
        int bossCount = reader.ReadInt32();
        for (int i = 0; i < bossCount; i++)
        {
            deck.monsterDeckBoss.Add(MonsterDeckEntry.Deseralize(reader));
        }
        #endregion


        bool hasKeyholder = reader.ReadBoolean();
        if (hasKeyholder)
        {
            deck.Keyholder = MonsterDeckEntry.Deseralize(reader);
        }

        return deck;
    }
    
    /// <summary>
    /// Appends the other deck's entries to the matching sub-decks, sharing the same entry objects.
    /// The other deck's Keyholder is not taken.
    /// </summary>
    public void AddDeck(MonsterDeck otherDeck)
    {
        monsterDeckStandard.AddRange(otherDeck.monsterDeckStandard);
        monsterDeckSpike.AddRange(otherDeck.monsterDeckSpike);
        monsterDeckBoss.AddRange(otherDeck.monsterDeckBoss);
    }
}
