/*
 * Maps each game type to a shop configuration asset. GetCardShopConfiguration scans the entries in
 * order and returns the first match, so an earlier entry for a game type shadows any later
 * duplicate. A game type with no entry throws an exception that names it.
 */
using System;
using static Boardgame.LevelSequence;
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObjects/CardShopConfigurationContainer")]
public class CardShopConfigurationContainer : ScriptableObject
{
    [Serializable]
    public struct Entry
    {
        public GameType gameConfigType;
        public CardShopConfiguration config;	
    }
    
    public Entry[] entries;

    public CardShopConfiguration GetCardShopConfiguration(GameType gameConfigType)
    {
        foreach (Entry entry in entries)
        {
            if (entry.gameConfigType == gameConfigType)
            {
                return entry.config;
            }
        }
        throw new Exception($"{nameof(CardShopConfigurationContainer)} missing configuration for {gameConfigType}");
    }
}
