using System;
using System.Collections.Generic;
using System.Linq;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;
using Boardgame.PlayerData;
using Prototyping;
using Utils;

/// <summary>
/// Functions for generating pvp combat shop cards. 
/// </summary>
public static class PvpShopCardHelpers
{
    /// <summary>
    /// Returns the class cards first, then the neutral ones. Both helpers throw when the player has
    /// no cards of that kind.
    /// </summary>
    public static CardShopEntry[] GetShopCards(int numClassCards, int numNeutralCards, DataKeys.BoardPieceId heroClass, IRnd random, PlayerDataController playerDataController)
    {
        var cards = new List<CardShopEntry>();
        var classCards = GetClassCards(numClassCards, heroClass, random, playerDataController);
        var neutralCards = GetNeutralCards(numNeutralCards, random, playerDataController);
        cards.AddRange(classCards);
        cards.AddRange(neutralCards);
        return cards.ToArray();
    }

    /// <summary>
    /// Filters out the selected numbers of cards by rarity from the hero cards that the player has access to.
    /// </summary>
    /// <param name="numClassCards">The number of class cards to select.</param>
    /// <param name="heroClass">The class of the hero the player has selected.</param>
    /// <param name="random">The object for using the game's randomization rules.</param>
    /// <param name="playerDataController">Access to the player's inventory.</param>
    /// <returns>The filtered list of cards.</returns>
    /// <exception cref="Exception">Thrown if the player has no class cards available for the shop.</exception>
    public static CardShopEntry[] GetClassCards(int numClassCards, DataKeys.BoardPieceId heroClass, IRnd random, PlayerDataController playerDataController)
    {
        // Cards flagged as replenishable are never offered here.
        var classCards = playerDataController.GetClassCards(heroClass, PlayerDataController.ClassCardFilter.ExcludeReplenishable);
        if (classCards.Count == 0)
        {
            throw new Exception("Cannot get any class cards for the shop. None are unlocked. Something wrong in the config?");
        }
        
        var selectedCards = GetCardsWithRarity(numClassCards, classCards, random);

        // Picks can come up short, as explained in GetCardsWithRarity, so a mismatch is only
        // logged and the shorter array is still returned.
        if (numClassCards != selectedCards.Count)
        {
            RG.LogError("Could not get correct number of ClassCards in CardShopController");
        }
        
        return selectedCards.ToArray();
    }

    public static CardShopEntry GetLimitedShopCard(PlayerDataController playerDataController, PVPGameConfiguration pvpGameConfiguration)
    {
        var selectedCard = playerDataController.GetCardConfigByAbilityKey(pvpGameConfiguration.LimitedShopCardKey);
        if (selectedCard == null)
        {
            throw new Exception($"Cannot get limited card {pvpGameConfiguration.LimitedShopCardKey} for the shop. Something wrong in the config?");
        }
        return new CardShopEntry
        {
            card = selectedCard.Card,
            cost = pvpGameConfiguration.LimitedShopCardCostOverride ?? selectedCard.CostInPVPShop,
        };
    }
    
    /// <summary>
    /// Weighted pick with replacement, so the same card can be chosen more than once. For example,
    /// with weights 1, 3 and 2 the total is 6; a roll of 0 picks the first card, 1 to 3 the second,
    /// and 4 or 5 the third.
    /// </summary>
    public static List<CardShopEntry> GetCardsWithRarity(int numberOfCards, List<CardConfigData> cards, IRnd random)
    {
        var selectedCards = new List<CardShopEntry>();
        int rarityCount = 0;
        foreach(var card in cards)
        {
            rarityCount += card.ShopRarity;
        }

        for(int i = 0; i < numberOfCards; i++)
        {
            // Assumes Range excludes its upper bound, so rolls run from 0 to rarityCount - 1.
            int randomValue = random.Range(0, rarityCount);
            int countSoFar = 0;
            foreach(var card in cards)
            {
                // A roll landing on a card not available in PvP picks nothing, so that draw is
                // lost and the result can hold fewer than numberOfCards entries.
                if(countSoFar <= randomValue && randomValue < countSoFar + card.ShopRarity && card.AvailableInPVP)
                {
                    var configData = card;
                    selectedCards.Add(new CardShopEntry
                    {
                        card = configData.Card,
                        cost = configData.CostInPVPShop,
                    });
                    break;
                }

                countSoFar += card.ShopRarity;
            }
        }

        return selectedCards;
    }

    /// <summary>
    /// Filters out the selected numbers of cards by rarity from the card that the player has access to.
    /// </summary>
    /// <param name="numNeutralCards">The number of neutral cards to select.</param>
    /// <param name="random">The object for using the game's randomization rules.</param>
    /// <param name="playerDataController">Access to the player's inventory.</param>
    /// <returns>The filtered list of cards.</returns>
    /// <exception cref="Exception">Thrown if the player has no neutral cards available for the shop.</exception>
    public static CardShopEntry[] GetNeutralCards(int numNeutralCards, IRnd random, PlayerDataController playerDataController)
    {
        var neutralCards = playerDataController.GetAllNeutralCards(PlayerDataController.NeutralCardFilter.IncludePotions, PlayerDataController.RarityFilter.Shop, 0, LevelDefinition.LevelType.PVPArena);
        // Healing potions are removed even though potions are included by the filter above.
        neutralCards.RemoveAll(card => card.Card == DataKeys.AbilityKey.HealingPotion);
        
        if (neutralCards.Count == 0)
        {
            throw new Exception($"Cannot get any neutral cards for the shop. None are unlocked. Something wrong in the config?");
        }
        
        var selectedCards = GetCardsWithRarity(numNeutralCards, neutralCards, random);

        if (numNeutralCards != selectedCards.Count)
        {
            RG.LogError("Could not get correct number of neutralCards in CardShopController");
        }
        
        return selectedCards.ToArray();
    }
}
