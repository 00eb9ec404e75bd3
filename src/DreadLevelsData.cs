/*
 * Holds the tuning values for one dread level: floor budgets, pacing segments, end-zone spikes,
 * gold piles, chest and fountain counts, NPC counts and a hero-count enemy limiter. GameDataAPI
 * clones the asset once per GameConfigType. On each clone it copies every set
 * OVRD_<config>_<field> value onto <field>, so a theme such as Sewers or Town can change single
 * values while other configs keep the base value. Callers then filter the per-config list with
 * FindDreadLevels.
 */
using Boardgame.Data;
using UnityEngine;
using Utils;

[CreateAssetMenu(menuName = "ScriptableObjects/DreadLevels")]
public class DreadLevelsData : ScriptableObject
{
    /// <summary>
    /// These assets are stored as plain lists and matched by predicate, so DreadLevel is not a
    /// dictionary key and two assets may share a value.
    /// </summary>
    public int DreadLevel;
    public string DevName;
    public string Name;
    public string Description;
    public int UnlocksAtLevel;

    public int CustomFlavourTagProbabilityPerZone;
    public int CustomFlavourTagMaxOccurencesPerFloor;
    public DataKeys.FlavourKey[] FlavourTags;

    public DataKeys.BoardPieceId[] ExcludedPlayableBoardPieceIds;

    public int FloorOneBudget;
    public int FloorOneOuterRingZoneBudget;
    public int FloorOneBudgetPostSpike;
    public int FloorTwoBudget;
    public int FloorTwoOuterRingZoneBudget;
    public int FloorTwoBudgetPostSpike;
    public int FloorThreeBudget;
    public int FloorThreeOuterRingZoneBudget;
    public int FloorThreeBudgetPostSpike;

    public int PacingStandardSegmentLength;
    public float PacingStandardSegmentOneMultiplier;
    public float PacingStandardSegmentTwoMultiplier;
    public float PacingStandardSegmentThreeMultiplier;
    public float PacingStandardSegmentFourMultiplier;
    public float PacingStandardSegmentFiveMultiplier;
    /// <summary>
    /// Read only in the Forest config's copy: when it HasValue it replaces
    /// PacingStandardSegmentFiveMultiplier there, and every other config keeps the base value. The
    /// type argument must match the base field's type for the reflected write to succeed.
    /// </summary>
    public RGNullable<float> OVRD_Forest_PacingStandardSegmentFiveMultiplier;
    public int PacingPaddingSegmentLength;
    public int PacingSpikeSegmentLength;
    public int PacingSpikeSegmentFloorOneBudget;
    /// <summary>
    /// Sewers overrides exist for the floor one and floor two spike budgets but not for floor
    /// three, so PacingSpikeSegmentFloorThreeBudget is identical in every config.
    /// </summary>
    public RGNullable<int> OVRD_Sewers_PacingSpikeSegmentFloorOneBudget;
    public int PacingSpikeSegmentFloorTwoBudget;
    public RGNullable<int> OVRD_Sewers_PacingSpikeSegmentFloorTwoBudget;
    public int PacingSpikeSegmentFloorThreeBudget;

    public bool FloorOneEndZoneSpike;
    public int FloorOneEndZoneSpikeMaxBudget;
    public bool FloorTwoEndZoneSpike;
    public int FloorTwoEndZoneSpikeMaxBudget;
    public bool FloorThreeEndZoneSpike;
    /// <summary>
    /// Replaces FloorThreeEndZoneSpike in the Forest copy, so a set false turns the spike off there
    /// even when the base value is true.
    /// </summary>
    public RGNullable<bool> OVRD_Forest_FloorThreeEndZoneSpike;
    public int FloorThreeEndZoneSpikeMaxBudget;

    public int GoldPileChancePerZone;
    public int AdditionalPileChance;
    public int GoldPileForceSpawnAfterXEmptyZones;
    public int FloorOneGoldMaxAmount;
    /// <summary>
    /// Each theme's gold cap override is independent. For example, a base FloorOneGoldMaxAmount of
    /// 100 with only the Desert override set to 150 gives 150 in the Desert copy and 100 in the
    /// Sewers and Town copies.
    /// </summary>
    public RGNullable<int> OVRD_Sewers_FloorOneGoldMaxAmount;
    public RGNullable<int> OVRD_Desert_FloorOneGoldMaxAmount;
    public RGNullable<int> OVRD_Town_FloorOneGoldMaxAmount;
    public int FloorTwoGoldMaxAmount;
    public RGNullable<int> OVRD_Sewers_FloorTwoGoldMaxAmount;
    public RGNullable<int> OVRD_Desert_FloorTwoGoldMaxAmount;
    public RGNullable<int> OVRD_Town_FloorTwoGoldMaxAmount;
    public int FloorThreeGoldMaxAmount;
    public int BigGoldPileChance;
    public int StandardGoldPileAmountMin;
    public int StandardGoldPileAmountMax;
    public int BigGoldPileAmountMin;
    public int BigGoldPileAmountMax;

    public int FloorOneHealingFountains;
    public int FloorOneClassCardChests;
    public int FloorOneLootChests;
    /// <summary>
    /// Overrides are matched by name, not position, so their order among the base fields does not
    /// matter; OVRD_Town_FloorOneHealingFountains still targets FloorOneHealingFountains.
    /// </summary>
    public RGNullable<int> OVRD_Desert_FloorOneLootChests;
    public RGNullable<int> OVRD_Town_FloorOneHealingFountains;
    public RGNullable<int> OVRD_Town_FloorOneLootChests;
    
    public int FloorOneGoldChests;
    public int FloorTwoHealingFountains;
    public int FloorTwoClassCardChests;
    public int FloorTwoLootChests;
    public RGNullable<int> OVRD_Desert_FloorTwoLootChests;
    public RGNullable<int> OVRD_Town_FloorTwoHealingFountains;
    public RGNullable<int> OVRD_Town_FloorTwoLootChests;

    public int FloorTwoGoldChests;
    public int FloorThreeHealingFountains;
    public int FloorThreeClassCardChests;
    public int FloorThreeLootChests;
    public RGNullable<int> OVRD_Sewers_FloorThreeLootChests;
    public RGNullable<int> OVRD_Town_FloorThreeHealingFountains;
    public RGNullable<int> OVRD_Town_FloorThreeLootChests;
    
    public int FloorThreeGoldChests;

    public int FloorOnePotionStand;

    public int FloorTwoPotionStand;

    public int FloorThreePotionStand;

    public int FloorOneMerchant;
    public int FloorTwoMerchant;
    public int FloorThreeMerchant;

    /// <summary>
    /// Desert can replace each floor's merchant count separately; an unset entry leaves that
    /// floor's base count in the Desert copy.
    /// </summary>
    public RGNullable<int> OVRD_Desert_FloorOneMerchant;
    public RGNullable<int> OVRD_Desert_FloorTwoMerchant;
    public RGNullable<int> OVRD_Desert_FloorThreeMerchant;

    public int FloorOneSellswords;
    public int FloorTwoSellswords;
    public int FloorThreeSellswords;
    public RGNullable<int> OVRD_Town_FloorOneSellswords;
    public RGNullable<int> OVRD_Town_FloorTwoSellswords;
    public RGNullable<int> OVRD_Town_FloorThreeSellswords;

    public int FloorOneBeggars;
    public int FloorTwoBeggars;
    public int FloorThreeBeggars;
    public RGNullable<int> OVRD_Town_FloorOneBeggars;
    public RGNullable<int> OVRD_Town_FloorTwoBeggars;
    public RGNullable<int> OVRD_Town_FloorThreeBeggars;

    public int FloorOneVillagers;
    public int FloorTwoVillagers;
    public int FloorThreeVillagers;
    public RGNullable<int> OVRD_Town_FloorOneVillagers;
    public RGNullable<int> OVRD_Town_FloorTwoVillagers;
    public RGNullable<int> OVRD_Town_FloorThreeVillagers;

    public int FloorOneElvenSummoners;
    public int FloorTwoElvenSummoners;
    public int FloorThreeElvenSummoners;
    public RGNullable<int> OVRD_Town_FloorOneElvenSummoners;
    public RGNullable<int> OVRD_Town_FloorTwoElvenSummoners;
    public RGNullable<int> OVRD_Town_FloorThreeElvenSummoners;

    public bool UseHeroCountBasedEnemyCountLimiter;
    public float HeroCountBasedEnemyCountLimiterBudgetMultiplier;
    /// <summary>
    /// Town can replace the switch and the multiplier independently, so setting only the multiplier
    /// leaves the base UseHeroCountBasedEnemyCountLimiter in force.
    /// </summary>
    public RGNullable<bool> OVRD_Town_UseHeroCountBasedEnemyCountLimiter;
    public RGNullable<float> OVRD_Town_HeroCountBasedEnemyCountLimiterBudgetMultiplier;
}
