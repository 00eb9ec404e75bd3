/*
 * Turns the asset lists of a GameDataAPIContainer into per-config lookup tables and answers
 * queries against them. Init must run first. For every GameConfigType except None, it clones each
 * asset through ApplyOverride, where set OVRD_<config>_ fields replace their base fields. It
 * stores the clones either as lists (dread levels, hit chances, spawn categories) or as
 * dictionaries keyed by a field of the asset (cards, pieces, spawn flavours). Queries pick one
 * config's table, then filter by predicate or look up by key, so each config sees only its own
 * overridden copies.
 */
using System.Collections.Generic;
using System.Reflection;
using Boardgame;
using Boardgame.Data;
using UnityEngine;
using Utils;
using Debug = UnityEngine.Debug;

public class GameDataAPI : MonoBehaviour
    , ICardConfigProvider
    , ICosmeticsProvider
    , IDreadLevelsProvider
    , IEnemyHitChanceProvider
    , IPieceConfigProvider
    , IRankProvider
    , ISpawnCategoryProvider
    , ISpawnFlavourConfigProvider
{
    /// <summary>
    /// Replaces every table on each call; until it runs the properties are null, so the Find and
    /// Get methods depend on it. Cosmetics and Rank keep the container's own list objects and
    /// receive no overrides.
    /// </summary>
    public void Init(GameDataAPIContainer data)
    {
        CardConfig = GenerateDict<DataKeys.AbilityKey, CardConfigData>(data.CardConfigData);
        Cosmetics = data.CosmeticsData;
        DreadLevels = Generate<DreadLevelsData>(data.DreadLevelsData);
        EnemyHitChance = Generate<EnemyHitChanceData>(data.EnemyHitChanceData);
        PieceConfig = GenerateDict<DataKeys.BoardPieceId, PieceConfigData>(data.PieceConfigData);
        Rank = data.RankData;
        SpawnCategory = Generate<SpawnCategoryData>(data.SpawnCategoryData);
        SpawnFlavourConfig = GenerateDict<DataKeys.FlavourKey, SpawnFlavourConfigData>(data.SpawnFlavourConfigData);
    }

    public Dictionary<GameConfigType, Dictionary<DataKeys.AbilityKey, CardConfigData>> CardConfig { get; private set; }

    public List<CosmeticsData> Cosmetics { get; private set; }
    
    public Dictionary<GameConfigType, List<DreadLevelsData>> DreadLevels { get; private set; }

    public Dictionary<GameConfigType, List<EnemyHitChanceData>> EnemyHitChance { get; private set; }

    public Dictionary<GameConfigType, Dictionary<DataKeys.BoardPieceId, PieceConfigData>> PieceConfig { get; private set; }

    public List<RankData> Rank { get; private set; }

    public Dictionary<GameConfigType, List<SpawnCategoryData>> SpawnCategory { get; private set; }

    public Dictionary<GameConfigType, Dictionary<DataKeys.FlavourKey, SpawnFlavourConfigData>> SpawnFlavourConfig { get; private set; }

    private static Dictionary<GameConfigType, List<T>> Generate<T>(List<T> originalData)
        where T : ScriptableObject
    {
        // Every enum value except None gets a table, so Find on None yields an empty list. With,
        // say, four non-None configs and 20 assets, this makes 80 clones.
        var allConfigs = (GameConfigType[])System.Enum.GetValues(typeof(GameConfigType));
        var result = new Dictionary<GameConfigType, List<T>>();
        foreach (var cfg in allConfigs)
        {
            if (cfg == GameConfigType.None)
            {
                continue;
            }

            var derivedObjects = new List<T>(originalData.Count);
            foreach (var originalObj in originalData)
            {
                derivedObjects.Add(ApplyOverride(cfg, originalObj));
            }

            result.Add(cfg, derivedObjects);
        }

        return result;
    }
    
    /// <summary>
    /// Keys each clone by its first public field of the key type (ID, Card, FlavourTags). Duplicate
    /// keys throw from Add.
    /// </summary>
    private static Dictionary<GameConfigType, Dictionary<Key, T>> GenerateDict<Key, T>(List<T> originalData)
        where T : ScriptableObject
    {
        var allConfigs = (GameConfigType[])System.Enum.GetValues(typeof(GameConfigType));
        var result = new Dictionary<GameConfigType, Dictionary<Key, T>>();
        foreach (var cfg in allConfigs)
        {
            if (cfg == GameConfigType.None)
            {
                continue;
            }

            var derivedByKey = new Dictionary<Key, T>(originalData.Count);
            foreach (var originalObj in originalData)
            {
                var derivedObj = ApplyOverride(cfg, originalObj);
                // Picks the field whose type equals Key exactly; if no field has that type, Find
                // returns null and the GetValue call throws.
                var key = (Key)System.Array.Find(derivedObj.GetType().GetFields(), f => f.FieldType == typeof(Key)).GetValue(derivedObj);
                derivedByKey.Add(key, derivedObj);
            }

            result.Add(cfg, derivedByKey);
        }

        return result;
    }
    
    /// <summary>
    /// Builds the prefix from the enum name, so Town gives "OVRD_Town_". An
    /// OVRD_Town_FloorOneLootChests holding 3 then sets FloorOneLootChests to 3 on the Town clone
    /// only, while an unset RGNullable leaves the copied base value.
    /// </summary>
    private static T ApplyOverride<T>(GameConfigType gameConfigType, T originalObj)
        where T : ScriptableObject
    {
        var overridePrefix = $"OVRD_{gameConfigType}_";
        // All writes go to the clone, so one config's overrides never reach the source asset or
        // another config.
        var derivedObj = Instantiate(originalObj);
        var fields = derivedObj.GetType().GetFields();
        foreach (var field in fields)
        {
            if (!field.Name.StartsWith(overridePrefix))
            {
                continue;
            }

            var fieldValue = field.GetValue(derivedObj);
            // An override field that is not IRGNullable is logged and skipped, leaving its base
            // field unchanged.
            if (fieldValue is not IRGNullable nullable)
            {
                Debug.LogError($"OVRD field {field.Name} was not of type RGNullable<T>, not applying override!");
                continue;
            }
            
            if (nullable.HasValue)
            {
                var type = derivedObj.GetType();
                var fieldName = field.Name;
                // The remainder must exactly name a public field whose type accepts the boxed
                // value, or the write throws.
                var propName = fieldName.Substring(overridePrefix.Length);
                var fieldToSet = type.GetField(propName);
                fieldToSet.SetValue(derivedObj, nullable.Value);
            }
        }

        return derivedObj;
    }

    /// <summary>
    /// A negative config returns null, a config with no table returns an empty list, and otherwise
    /// the items passing pred come back in source order as a new list.
    /// </summary>
    private static List<T> Find<T>(
        GameConfigType config, 
        System.Func<T, bool> pred, 
        Dictionary<GameConfigType, List<T>> data)
    {
        if (config < 0)
        {
            return null;
        }

        var activeTestConfig = new List<T>();
        if (data.TryGetValue(config, out var configItem))
        {
            foreach (var item in configItem)
            {
                if (pred(item))
                {
                    activeTestConfig.Add(item);
                }
            }
        }
        return activeTestConfig;
    }
    
    /// <summary>
    /// Returns false with dto null when either the config or the key is missing.
    /// </summary>
    public bool FindCardConfig(GameConfigType config, DataKeys.AbilityKey key, out CardConfigData dto)
    {
        dto = null;
        return CardConfig.TryGetValue(config, out var d) && d.TryGetValue(key, out dto);
    }

    public List<DreadLevelsData> FindDreadLevels(GameConfigType config, System.Func<DreadLevelsData, bool> pred)
    {
        return Find(config, pred, DreadLevels);
    }

    public List<EnemyHitChanceData> FindEnemyHitChance(GameConfigType config, System.Func<EnemyHitChanceData, bool> pred)
    {
        return Find(config, pred, EnemyHitChance);
    }
    
    public bool GetPieceConfig(DataKeys.BoardPieceId id, GameConfigType config, out PieceConfigData dto)
    {
        dto = null;
        return PieceConfig.TryGetValue(config, out var d) && d.TryGetValue(id, out dto);
    }
    
    /// <summary>
    /// Throwing wrapper for callers that treat a missing piece as an error.
    /// </summary>
    public PieceConfigData GetPieceConfig(DataKeys.BoardPieceId id, GameConfigType config)
    {
        if (!GetPieceConfig(id, config, out var pieceConfigData))
        {
            throw new System.Exception($"PieceConfig for {id} under config {config} not found");
        }
        return pieceConfigData;
    }

    public List<SpawnCategoryData> FindSpawnCategory(GameConfigType config, System.Func<SpawnCategoryData, bool> pred)
    {
        return Find(config, pred, SpawnCategory);
    }
    
    /// <summary>
    /// Same two-level lookup as FindCardConfig, keyed by the asset's FlavourTags value.
    /// </summary>
    public bool GetSpawnFlavourConfig(DataKeys.FlavourKey id, GameConfigType config, out SpawnFlavourConfigData dto)
    {
        dto = null;
        return SpawnFlavourConfig.TryGetValue(config, out var d) && d.TryGetValue(id, out dto);
    }
}
