/*
 * Adds to card-category lookup a sell value per ability key and get/set access to the purchased
 * cards as a list of ints.
 */
using Boardgame.Cards;
using DataKeys;
using System.Collections.Generic;

public interface ICardShopInfoProvider : ICardCategoryProvider
{
    public int GetCardSellValue(AbilityKey abilityKey);
    public void SetCurrentPurchasedCards(List<int> purchasedCards);
    public List<int> GetCurrentPurchasedCards();
}
