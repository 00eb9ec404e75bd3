/*
 * Card config lookup by game config and ability key, either with a bool-returning out method or
 * through the whole nested dictionary.
 */
using System.Collections.Generic;
using Boardgame;
using DataKeys;

public interface ICardConfigProvider
{
    bool FindCardConfig(GameConfigType config, AbilityKey key, out CardConfigData dto);
    Dictionary<GameConfigType, Dictionary<AbilityKey, CardConfigData>> CardConfig { get; }
}
