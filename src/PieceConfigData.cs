/*
 * Describes one board piece's stats, abilities, PVP shop data, immunities, sounds and animation
 * timings. GameDataAPI clones it per GameConfigType, applies any set OVRD_<config>_ fields over
 * their base fields and stores the clones keyed by ID, so GetPieceConfig returns the variant for
 * the requested config. The helper methods only read fields: membership checks over the immunity
 * and piece-type arrays, a trigger-name lookup for animation hit times, and a text dump for
 * debugging.
 */
using Boardgame;
using Boardgame.Data;
using System;
using System.Collections.Generic;
using Fidelity.Localization;
using UnityEngine;
using Utils;

[CreateAssetMenu(menuName = "ScriptableObjects/PieceConfig")]
public class PieceConfigData : ScriptableObject
{
    [Serializable]
    public class SoundTriggers
    {
        public SoundTriggerCollection onDeath;
        public SoundTriggerCollection onHurt;
        public SoundTriggerCollection onMeleeAttack;
        public SoundTriggerCollection onKilledEnemy;
        public SoundTriggerCollection onHiddenEnemyMoves;
        public SoundTriggerCollection onStartTurn;
        public SoundTriggerCollection onVisibleEnemyMoves;
        public SoundTriggerCollection onInteractedWith;
        public AbilitySoundMapping[] customAbilitySounds;
    }

    [Serializable]
    public struct AnimationHitTime
    {
        public string triggerName;

        public float seconds;

        /// <summary>
        /// Formats as name=seconds, for example Attack=0.35, using the current culture's number
        /// format.
        /// </summary>
        public override string ToString()
        {
            return $"{triggerName}={seconds}";
        }
    }

    [Serializable]
    public struct AbilitySoundMapping
    {
        public DataKeys.AbilityKey abilityKey;
        public SoundTriggerCollection trigger;
    }
    
    public enum HealthAutoBalanceMode
    {
        AutoBalanceUpAndDown,
        AutoBalanceDownOnly
    }
    
    public enum DamageAutoBalanceMode
    {
        AutoBalanceUpAndDown,
        None
    }

    /// <summary>
    /// The initializer sets only the default for new assets; a saved asset keeps its serialized
    /// value.
    /// </summary>
    public bool PVPAddsScoreWhenDamaged = true;
    
    /// <summary>
    /// This is the only public BoardPieceId field, so GameDataAPI.GenerateDict uses it as the
    /// lookup key; another public field of that type could be picked instead.
    /// </summary>
    public DataKeys.BoardPieceId ID;
    public int StartHealth;
    /// <summary>
    /// Applies only in the config whose enum name is PVP, because the override prefix is built from
    /// that name.
    /// </summary>
    public RGNullable<int> OVRD_PVP_StartHealth;
    public HealthAutoBalanceMode healthAutoBalanceMode;
    public int AttackDamage;
    public DamageAutoBalanceMode attackDamageAutoBalanceMode;
    public RGNullable<int> OVRD_PVP_AttackDamage;
    public int PowerIndex;
    
    public int StartArmor;
    public int BarkArmor;
    public int AliveForRounds;
    public int VisionRange;
    public int ActionPoint;
    [Tooltip("The lower this number is, the earlier the piece goes in the round. Team A, Priority 0 goes first, then B prio 0, then A prio 1, B prio 1, and so on.")]
    public int TurnPriority;
    public int MoveRange;
    public RGNullable<int> OVRD_PVP_MoveRange;
    public int OverkillTreshold;
    public bool OverrideOverkillAnimation;
    
    public bool CanOpenDoor;
    public RGNullable<bool> OVRD_Town_CanOpenDoor;
    public bool canBeBackstabbed = true;
    
    public bool CanBuyInPVP;
    public DataKeys.PVPUnitCategory PVPCategory;
    public int PVPBuyCost;
    public int PVPShopRarity;
    
    /// <summary>
    /// Defaults to one tile; TileSize converts it to an IntPoint2D on every read.
    /// </summary>
    public Vector2Int tileSize = new Vector2Int(1, 1);
    
    public float AcidSlimeTrailChance;
    public float WaterTrailChance;
    public int WaterTrailTiles;
    public float SpiderWebChance;
    public float ChanceOfDeathPanic;
    public float ChanceOfFirePanic;
    public float BerserkBelowHealth;
    public float ChanceOfPanicWarcry;
    public int CriticalHitChance;
    public int CriticalHitDamage;
    public int CriticalHitDamageOLD;
    public bool DontConsumeAPOnCrit;
    public int MinHealthPotions;
    public int MaxHealthPotions;
    public DataKeys.PieceType[] PieceType;
    /// <summary>
    /// Each override replaces the whole PieceType array rather than adding to it, so HasPieceType
    /// and HasAnyOf on that config's copy see only the override's entries.
    /// </summary>
    public RGNullable<DataKeys.PieceType[]> OVRD_Forest_PieceType;
    public RGNullable<DataKeys.PieceType[]> OVRD_PVP_PieceType;
    public RGNullable<DataKeys.PieceType[]> OVRD_Desert_PieceType;
    public RGNullable<DataKeys.PieceType[]> OVRD_Town_PieceType;
    public DataKeys.AbilityKey[] UseWhenCreated;
    public DataKeys.AbilityKey[] Abilities;
    public RGNullable<DataKeys.AbilityKey[]> OVRD_PVP_Abilities;
    public DataKeys.AbilityKey[] UseWhenKilled;
    public DataKeys.Behaviour[] Behaviours;
    
    public string PieceNameLocalizationKey;
    public string LoreLocalizationKey;
    public int InnateCounterDamage;
    [DrawAsFlags] public CounterDamageDirections InnateCounterDirections;
    public int InnateCounterDamageExtraDamage;
    public DataKeys.EffectStateType[] InnateCounterDamageExtraStatus;
    
    public DataKeys.EffectStateType[] ImmuneToStatusEffects;
    /// <summary>
    /// IsImmuneTo reads the field after overrides, so a set PVP override alone decides immunity in
    /// the PVP copy.
    /// </summary>
    public RGNullable<DataKeys.EffectStateType[]> OVRD_PVP_ImmuneToStatusEffects;
    public bool skipsImmuneToStatusEffectNotification;
    public DataKeys.EffectStateType ApplyEffectOnHit;

    public DataKeys.VFXId CustomDeathVfx;

    public bool IgnoreDefeatNearExit;

    public SoundTriggers soundTriggers;
    public AnimationHitTime[] animationHitTimes;

    public float hitParticleScale = 1f;

    public bool fogOfWarEnabled;
    public RGNullable<bool> OVRD_PVP_fogOfWarEnabled;
    
    public IntPoint2D TileSize => new(tileSize.x, tileSize.y);
    
    /// <summary>
    /// Treats a null array and an empty array alike as no immunities, then returns true on the
    /// first matching entry.
    /// </summary>
    public bool IsImmuneTo(DataKeys.EffectStateType statusEffect)
    {
        if (ImmuneToStatusEffects == null || ImmuneToStatusEffects.Length == 0) return false;
        for (var i = 0; i < ImmuneToStatusEffects.Length; i++)
        {
            if (ImmuneToStatusEffects[i] == statusEffect) return true;
        }
        return false;
    }

    public bool HasPieceType(DataKeys.PieceType pieceType)
    {
        // A null array counts as having no types.
        if (PieceType is null) return false;
        for (var i = 0; i < PieceType.Length; i++)
        {
            if (PieceType[i] == pieceType)
            {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Returns on the first shared element, and an empty query list gives false. For example,
    /// PieceType {A, B} against the query {C, B} checks both targets for C, then matches B.
    /// </summary>
    public bool HasAnyOf(IReadOnlyList<DataKeys.PieceType> pieceTypes)
    {
        for (var typeSearchIndex = 0; typeSearchIndex < pieceTypes.Count; typeSearchIndex++)
        {
            for (var targetIndex = 0; targetIndex < PieceType.Length; targetIndex++)
            {
                if (PieceType[targetIndex] == pieceTypes[typeSearchIndex])
                {
                    return true;
                }
            }
        }

        return false;
    }
    
    /// <summary>
    /// Returns the seconds of the first entry whose trigger name is ordinally equal; with no match
    /// or no array it returns 0.
    /// </summary>
    public float GetAnimationHitTime(string triggerName)
    {
        if (animationHitTimes != null)
        {
            for (int i = 0; i < animationHitTimes.Length; i++)
            {
                if (triggerName == animationHitTimes[i].triggerName)
                {
                    return animationHitTimes[i].seconds;
                }
            }
        }

        return 0f;
    }
    
    /// <summary>
    /// Builds one line per stat, then writes each list as its items, each followed by " , ", so the
    /// last item also ends with the separator.
    /// </summary>
    public string GetDebugData()
    {
        var debugData = "";
        debugData += $"TileSize: {TileSize.x}x{TileSize.y}\n";
        // Shows the text Locale returns for the key, followed by the key itself in parentheses.
        debugData += "pieceName: " + Locale.Instance.GetString(PieceNameLocalizationKey) + $" ({PieceNameLocalizationKey})" + "\n";
        debugData += "loreLocalizedKey: " + LoreLocalizationKey + "\n";
        debugData += "startHealth: " + StartHealth + "\n";
        debugData += "startArmor: " + StartArmor + "\n";
        debugData += "aliveForRounds: " + AliveForRounds + "\n";
        debugData += "visionRange: " + VisionRange + "\n";
        debugData += "actionPoint: " + ActionPoint + "\n";
        debugData += "moveRange: " + MoveRange + "\n";
        debugData += "attackDamage: " + AttackDamage + "\n";
        // The attackPower label shows PowerIndex.
        debugData += "attackPower: " + PowerIndex + "\n";
        debugData += "canOpenDoor: " + CanOpenDoor + "\n";
        debugData += "acidSlimeTrailChance: " + AcidSlimeTrailChance + "\n";
        debugData += "waterTrailChance: " + WaterTrailChance + "\n";
        debugData += "waterTrailTiles: " + WaterTrailTiles + "\n";
        debugData += "chanceOfDeathPanic: " + ChanceOfDeathPanic + "\n";
        debugData += "chanceOfFirePanic: " + ChanceOfFirePanic + "\n";
        debugData += "criticalHitChance: " + CriticalHitChance + "\n";
        debugData += "criticalHitDamage: " + CriticalHitDamage + "\n";
        // This label ends in a line break, so the piece types start on the next line, unlike the
        // other lists.
        debugData += "pieceType: " + "\n";
        foreach (var pieceType in PieceType) {
            debugData += pieceType + " , ";
        }
        debugData += "\n";
        debugData += "useWhenCreated: ";
        foreach (var useCreated in UseWhenCreated) {
            debugData += useCreated + " , ";
        }
        debugData += "\n";
        debugData += "abilities: ";
        foreach (var ability in Abilities) {
            debugData += ability + " , ";
        }
        debugData += "\n";
        debugData += "useWhenKilled: ";
        foreach (var useKilled in UseWhenKilled) {
            debugData += useKilled + " , ";
        }
        debugData += "\n";
        debugData += "behaviours: ";
        foreach (var behaviour in Behaviours) {
            debugData += behaviour + " , ";
        }
        debugData += "\n";
        return debugData;
    }
}
