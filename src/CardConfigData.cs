/*
 * Asset holding the tuning for one card (AbilityKey): shop, sell and PVP prices, rarities for the
 * shop, chest, class, potion stand and merchants, energy, and flags for PVE and PVP availability.
 * Fields prefixed OVRD_ hold optional per-mode or per-area values of type RGNullable<int>, beside
 * the plain int rarities.
 */
using UnityEngine;
using DataKeys;
using Utils;

public class CardConfigData : ScriptableObject
{
    public AbilityKey Card = AbilityKey.ARROW_WALK;
    /// <summary>
    /// BoardPieceId.None is the default value of this field.
    /// </summary>
    public BoardPieceId ClassRestriction = BoardPieceId.None;
    public CardTag[] Tags;
    public int CostInShop = 0;
    public int SellValue = 0;
    public float TestValue = 0.0f;

    public int ShopRarity = 0;
    public RGNullable<int> OVRD_PVP_ShopRarity;

    public int ChestRarity = 0;
    public RGNullable<int> OVRD_PVP_ChestRarity;

    public int ClassRarity = 0;
    public RGNullable<int> OVRD_PVP_ClassRarity;

    public int PotionStandRarity = 0;

    public float CardEnergy = 0;

    public bool AvailableInPVE = true;
    public bool AvailableInPVP = false;
    public bool AvailableInPVPShopOnly = false;
    public int CostInPVPShop = 0;
    public int MerchantRequestRarity = 0;
    public int MerchantOfferRarity = 0;

    public RGNullable<int> OVRD_Sewers_ShopRarity;
    public RGNullable<int> OVRD_Sewers_ChestRarity;
    public RGNullable<int> OVRD_Forest_ShopRarity;
    public RGNullable<int> OVRD_Desert_ShopRarity;
}
