/*
 * Spawn rules for one board piece, with Sewers, Forest, Desert and Town overrides that GameDataAPI
 * applies to each config's clone. The assets are kept as per-config lists filtered by
 * FindSpawnCategory, so BoardPieceId is not enforced as a unique key.
 */
using Boardgame.Data;
using UnityEngine;
using Utils;

[CreateAssetMenu(menuName = "ScriptableObjects/SpawnCategory")]
public class SpawnCategoryData : ScriptableObject
{
    public DataKeys.BoardPieceId BoardPieceId;
    public DataKeys.EnemyWeight EnemyWeight;
    public RGNullable<DataKeys.EnemyWeight> OVRD_Sewers_EnemyWeight;
    
    public bool IsSpawningEnabled;
    public RGNullable<bool> OVRD_Sewers_IsSpawningEnabled;
    public RGNullable<bool> OVRD_Forest_IsSpawningEnabled;
    public RGNullable<bool> OVRD_Desert_IsSpawningEnabled;
    public RGNullable<bool> OVRD_Town_IsSpawningEnabled;
    
    public bool IsAllowedKeyholder;
    public RGNullable<bool> OVRD_Town_IsAllowedKeyholder;
    
    public bool IsBossSynergyUnit;
    public RGNullable<bool> OVRD_Sewers_IsBossSynergyUnit;
    public RGNullable<bool> OVRD_Forest_IsBossSynergyUnit;
    public RGNullable<bool> OVRD_Desert_IsBossSynergyUnit;
    public RGNullable<bool> OVRD_Town_IsBossSynergyUnit;
    
    /// <summary>
    /// This field has no Sewers override, so the Sewers copy keeps the base value.
    /// </summary>
    public bool OverrideDefaultMaxPerDeckBehaviour;
    public RGNullable<bool> OVRD_Forest_OverrideDefaultMaxPerDeckBehaviour;
    public RGNullable<bool> OVRD_Desert_OverrideDefaultMaxPerDeckBehaviour;
    public RGNullable<bool> OVRD_Town_OverrideDefaultMaxPerDeckBehaviour;
    /// <summary>
    /// MaxPerDeck is overridden separately from OverrideDefaultMaxPerDeckBehaviour, so a theme can
    /// change the number without changing the flag.
    /// </summary>
    public int MaxPerDeck;
    public RGNullable<int> OVRD_Sewers_MaxPerDeck;
    public RGNullable<int> OVRD_Forest_MaxPerDeck;
    public RGNullable<int> OVRD_Desert_MaxPerDeck;
    public RGNullable<int> OVRD_Town_MaxPerDeck;
    
    public int PreFill;
    public RGNullable<int> OVRD_Forest_PreFill;
    public RGNullable<int> OVRD_Desert_PreFill;
    public RGNullable<int> OVRD_Town_PreFill;
    
    public int FirstAllowedLevelIndex;
    public RGNullable<int> OVRD_Sewers_FirstAllowedLevelIndex;
    public RGNullable<int> OVRD_Forest_FirstAllowedLevelIndex;
    public RGNullable<int> OVRD_Town_FirstAllowedLevelIndex;
    
    /// <summary>
    /// IsRedrawEnabled and IsPriorityUnit have no overrides outside Forest, so IsRedrawEnabled is
    /// identical in every config.
    /// </summary>
    public bool IsRedrawEnabled;
    public bool IsPriorityUnit;
    public RGNullable<bool> OVRD_Forest_IsPriorityUnit;
}
