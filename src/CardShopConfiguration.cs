/*
 * Describes a card shop's layout as an asset. It sets column spacing, cards per row, where a
 * temporary column is inserted and which slot sells, plus an ordered list of slot kinds. Overrides
 * place specific cards in numbered slots and can be limited to a floor or to the first player
 * piece.
 */
using System;
using static Boardgame.LevelSequence;
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObjects/CardShopConfiguration")]
public class CardShopConfiguration : ScriptableObject
{   
    public enum CardSlot
    {
        Class,
        Neutral,
        Potion,
        HealthPotion,
        Barricade,
        Torch,
        Antidote,
        TorchOrAntidote55,
        WaterBottle
    }
    
    public enum FloorNumber
    {
        None,
        Floor1,
        Floor2,
    }
    
    [Serializable]
    public struct SpecialCardSettings
    {
        public int overrideCardSlotNumber;
        public FloorNumber floorNumber;
        public bool firstPlayerPieceOnly;
        public DataKeys.AbilityKey card;
    }

    public float columnSpacing;
    public int sellCardSlot;
    public int cardsPerRow;
    public int insertTempColumnAt;
    public CardShopConfiguration.CardSlot[] cards;
    public CardShopConfiguration.SpecialCardSettings[] specialCardOverrides;
}
