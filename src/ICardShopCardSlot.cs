/*
 * Describes one shop offer (card key, cost, availability and bought flag) and the contract that a
 * shop-counter slot implements to display it.
 */
using Boardgame.Cards;
using Fidelity.Localization;
using TMPro;
using UnityEngine;

public struct CardShopEntry
{
    public DataKeys.AbilityKey card;
    public int cost;
    public bool isAvailable;
    public bool bought;
}

/// <summary>
/// A card slot on the shop counter. This shows the card preview, price etc.
/// </summary>
public interface ICardShopCardSlot
{
    bool IsCardAvailableToPlayer { get; }
    bool IsPopulated { get; }
    bool IsPreview { get; }
    int CardPrice { get; }
    /// <summary>
    /// Index is the only settable property; the slot's other state changes through the Set methods
    /// below.
    /// </summary>
    int Index { get; set; }
    DataKeys.AbilityKey CardAbilityKey { get; }

    void SetActive(bool active);
    void SetPopulated(bool populated);
    void SetButtonVisible(bool buttonVisible);
    void SetCardVisible(bool cardVisible);
    /// <summary>
    /// Takes an ICardCategoryProvider along with the key; ICardShopInfoProvider extends that
    /// interface, so a shop info provider can be passed here.
    /// </summary>
    void SetCardAbility(DataKeys.AbilityKey abilityKey, ICardCategoryProvider cardCategoryProvider);
    void SetCardConsumed(bool cardConsumed);
    void SetCardPrice(int price);
    void SetCardAvailableToPlayer(bool isCardAvailableToPlayer);
    void SetIsPreview(bool isPreview);
    void SetButtonHighlightState(bool highlighted);
}
