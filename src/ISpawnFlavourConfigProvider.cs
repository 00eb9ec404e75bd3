/*
 * Spawn flavour config lookup by flavour key and game config, through a bool-returning out method.
 */
using Boardgame;
using DataKeys;

public interface ISpawnFlavourConfigProvider
{
    bool GetSpawnFlavourConfig(FlavourKey id, GameConfigType config, out SpawnFlavourConfigData dto);
}
