/*
 * Serializable setup for one AI player: a display name and per-hero entries listing a fixed or
 * drawn hero, units and cards to bring, and gold budgets for random purchases.
 */
using DataKeys;

[System.Serializable]
public class PlayerAiConfig
{
    public string PlayerName { get; set; }
    public PlayerAiHeroConfig[] Heroes { get; set; }
}

[System.Serializable]
public class PlayerAiHeroConfig
{
    // Hero
    public BoardPieceId HeroId { get; set; }
    // Units
    public BoardPieceId[] UnitsToBring { get; set; }
    // Cards
    public AbilityKey[] CardsToBring { get; set; }

    // randomly buy more cards and units
    public int GoldToBuyRandomUnits { get; set; }
    public int GoldToBuyRandomCards { get; set; }
}
