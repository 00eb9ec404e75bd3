/*
 * Works out which cosmetics the player has unlocked and pushes that set to up to two registered
 * progression views. The constructor arranges the provider's cosmetics into a table indexed by
 * rank minus one. GetUnlockedItems joins a fixed starting set with every table entry up to the
 * player's highest unlocked index, or returns all cosmetic enum values while the debug flag is on.
 * handMenu, lobbyMenu and gameContext are assigned from outside, and gameContext must be set
 * before unlocks are read outside debug mode. UpdateMenues and DebugShowAllItems build a fresh
 * list for each view that is set.
 */
using System.Collections.Generic;
using System;
using Boardgame;
using UnityEngine;

public class ProgressionDataController
{
    public GameContext gameContext;

    public IProgressionView handMenu;
    public IProgressionView lobbyMenu;

    /// <summary>
    /// Unlocks granted at one rank; the constructor keeps the list it is given rather than copying
    /// it.
    /// </summary>
    public class RankUnlockInfo
    {
        public List<Enum> Unlocks;

        public RankUnlockInfo(List<Enum> unlocks)
        {
            Unlocks = unlocks;
        }
    }
    
    /// <summary>
    /// Always part of the unlocked set: the Default of each cosmetic type plus one extra glove, 13
    /// entries, which UnlockedFromStartCount reports.
    /// </summary>
    private Enum[] unlockedFromStart = new Enum[]
        {
            DataKeys.GuardianCosmetic.Default,
            DataKeys.HunterCosmetic.Default,
            DataKeys.AssassinCosmetic.Default,
            DataKeys.SorcererCosmetic.Default,
            DataKeys.BardCosmetic.Default,
            DataKeys.WarlockCosmetic.Default,
            DataKeys.BarbarianCosmetic.Default,
            DataKeys.DrawLineCosmetic.Default,
            DataKeys.GloveCosmetic.Default,
            DataKeys.BaseplateCosmetic.Default,
            DataKeys.MaskCosmetic.Default,
            DataKeys.Dice12Cosmetic.Default,
            DataKeys.GloveCosmetic.PlayerGloveSilver,
            
        };

    public int UnlockedFromStartCount => unlockedFromStart.Length;
    
    /// <summary>
    /// When true, GetUnlockedItems returns every cosmetic value instead of the rank-based set; only
    /// DebugShowAllItems changes it.
    /// </summary>
    private bool debugCosmetics;

    /// <summary>
    /// Index i holds the unlocks for rank i + 1; ranks with no configured entry stay null.
    /// </summary>
    private List<RankUnlockInfo> unlockAtRank;
        
    public ProgressionDataController(ICosmeticsProvider cosmeticsProvider)
    {
        unlockAtRank = new List<RankUnlockInfo>();
        foreach (CosmeticsData cosmetic in cosmeticsProvider.Cosmetics)
        {
            // Pads with null so that index Rank - 1 exists; a first cosmetic at rank 3 adds three
            // nulls and fills index 2. A later entry with the same rank replaces the earlier one,
            // and a rank below 1 indexes below zero and throws.
            while (unlockAtRank.Count < cosmetic.Rank)
            {
                unlockAtRank.Add(null);
            }
            unlockAtRank[cosmetic.Rank - 1] = new RankUnlockInfo(cosmetic.Unlocks);
        }
        
    }
    
    /// <summary>
    /// Returns a new list on each call, so callers may change it without touching the starting set
    /// or the rank table.
    /// </summary>
    public List<Enum> GetUnlockedItems()
    {
        if (debugCosmetics)
        {
            return DebugGetAllItems();
        }
        // Table index i is included when i is at most this value, so 1 yields ranks 1 and 2; a
        // negative value leaves only the starting items.
        int rank = gameContext.playerDataController.GetHighestUnlockedItemIndex();
        List<Enum> unlocks = new List<Enum>(unlockedFromStart);
        // Capped at the list length so a rank above the last configured one does not run past the
        // end. A null padding entry inside that range is skipped.
        for (int i = 0; i < Mathf.Min(unlockAtRank.Count, rank + 1); i++)
        {
            if (unlockAtRank[i] != null)
                unlocks.AddRange(unlockAtRank[i].Unlocks);
        }

        return unlocks;
    }
    
    /// <summary>
    /// Returns the entry at index rank - 1, or null when rank is outside 1 to the table length or
    /// names a padded rank.
    /// </summary>
    public RankUnlockInfo GetProgressionItemsAtRank(int rank)
    {
        for (int i = 0; i < unlockAtRank.Count; i++)
        {
            if (i + 1 == rank)
                return unlockAtRank[i];
        }
        return null;
    }

    /// <summary>
    /// Static and independent of player data; each listed Default only selects its enum type, whose
    /// values are then all enumerated, so the extra starting glove is covered too.
    /// </summary>
    public static List<Enum> DebugGetAllItems()
    {
        List<Enum> items = new List<Enum>();
        Enum[] enums =
        {
            DataKeys.GuardianCosmetic.Default,
            DataKeys.HunterCosmetic.Default,
            DataKeys.AssassinCosmetic.Default,
            DataKeys.SorcererCosmetic.Default,
            DataKeys.BardCosmetic.Default,
            DataKeys.WarlockCosmetic.Default,
            DataKeys.BarbarianCosmetic.Default,
            DataKeys.DrawLineCosmetic.Default,
            DataKeys.GloveCosmetic.Default,
            DataKeys.BaseplateCosmetic.Default,
            DataKeys.MaskCosmetic.Default,
            DataKeys.Dice12Cosmetic.Default,
        };
        
        foreach (Enum currEnum in enums)
        {
            foreach (var cosmeticValue in Enum.GetValues(currEnum.GetType()))
            {
                #pragma warning disable CS0253
                if ((DataKeys.SorcererCosmetic) cosmeticValue != DataKeys.SorcererCosmetic.None)
                {
                    items.Add(cosmeticValue as Enum);
                }
                #pragma warning restore CS0253
            }
        }
        return items;
    }
    
    /// <summary>
    /// Returns the number of ranks (levels) for progression in a progression view
    /// </summary>
    public int GetNumberOfLevels()
    {
        // Padded ranks are counted, so this equals the highest configured rank.
        return unlockAtRank.Count;
    }
    
    /// <summary>
    /// Updates what cosmetics are shown in the main menu for cosmetics
    /// </summary>
    public void UpdateMenues()
    {
        // Each set view gets its own freshly built list; a view that is not set is skipped.
        if (lobbyMenu != null)
        {
            lobbyMenu.UpdateCosmeticsLists(GetUnlockedItems());
        }

        if (handMenu != null)
        {
            handMenu.UpdateCosmeticsLists(GetUnlockedItems());
        }
    }
    
    /// <summary>
    /// Sets all items to be shown in all progression menus
    /// </summary>
    public void DebugShowAllItems(bool showAll)
    {
        // Set before the refresh so that GetUnlockedItems below sees the new mode.
        debugCosmetics = showAll;
        if (lobbyMenu != null)
        {
            lobbyMenu.UpdateCosmeticsLists(GetUnlockedItems());
        }

        if (handMenu != null)
        {
            handMenu.UpdateCosmeticsLists(GetUnlockedItems());
        }
    }
}
