/*
 * Answers simple yes/no questions about game data: whether a card config carries a tag, whether a
 * hit-chance entry matches a piece and ability pair, and whether a board piece id is a door or a
 * hero. It also holds read-only tuning values for tile effects and the AI director. These values
 * are fixed static fields, and nothing in the helpers here changes them.
 */
using Boardgame.PlayerData;
using System;
using System.Linq;
using UnityEngine;
using DataKeys;

namespace Data.GameData
{
    public static class GameDataExtension
    {
        /// <summary>
        /// Returns true if when CardConfigData DTO has the tag passed in the parameter
        /// </summary>
        public static bool HasTag(this CardConfigData dto, CardTag tag)
        {
            // This is a linear scan that stops at the first match. An empty Tags array returns
            // false, and a null Tags array throws on Length.
            for (int i = 0; i < dto.Tags.Length; i++)
            {
                if (dto.Tags[i] == tag)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The result is a match test, not a probability. It is true only when both the piece id
        /// and the ability equal this entry's values, so it can be used to find the entry for a
        /// pair.
        /// </summary>
        public static bool GetHitChance(this EnemyHitChanceData dto, BoardPieceId piece, AbilityKey ability)
        {
            if (piece == dto.ID && ability == dto.Ability)
                return true;

            return false;
        }

        public static bool IsDoor(this BoardPieceId boardPieceId)
        {
            // Only the three door sizes count, which are 1x1, 1x2 and 1x3. Any other tile or piece
            // id returns false.
            return boardPieceId == BoardPieceId.Door1x1Tile || boardPieceId == BoardPieceId.Door1x2Tile || boardPieceId == BoardPieceId.Door1x3Tile;
        }

        public static bool IsHeroPieceId(this BoardPieceId boardPieceId)
        {
            // Eight hero ids count here. A piece id for a hero that is not listed returns false.
            return 
                boardPieceId == BoardPieceId.HeroBard ||
                boardPieceId == BoardPieceId.HeroBot ||
                boardPieceId == BoardPieceId.HeroGuardian ||
                boardPieceId == BoardPieceId.HeroHunter ||
                boardPieceId == BoardPieceId.HeroRogue ||
                boardPieceId == BoardPieceId.HeroSorcerer ||
                boardPieceId == BoardPieceId.HeroWarlock ||
                boardPieceId == BoardPieceId.HeroBarbarian;
        }
    }


    public static class TileEffects
    {
        /// <summary>
        /// Between 0 and 1
        /// </summary>
        public static readonly float AcidSlimeTrailChance = 0.25f;


    }
    
    public static class AIDirectorConfig
    {
        //Adaptive difficulty config
        public static readonly float EasySpawnBudgetMultiplier = 0.3f;
        public static readonly float NormalSpawnBudgetMultiplier = 1.0f;
        /// <summary>
        /// The balance multipliers rise with player count, from 0.33 to 0.55 to 0.77. No value for
        /// four or more players is defined in this class.
        /// </summary>
        public static readonly float BalanceMultiplierOnePlayer = 0.33f;
        public static readonly float BalanceMultiplierTwoPlayers = 0.55f;
        public static readonly float BalanceMultiplierThreePlayers = 0.77f;

        //KeyHolderDirector
        public static readonly int KeyHolderMinDistanceToExit = 10;
        /// <summary>
        /// Together with the minimum above, this gives a distance band to the exit of 10 to 30.
        /// </summary>
        public static readonly int KeyHolderMaxDistanceToExit = 30;
        public static readonly int KeyHolderMinDistanceToEntrance = 10;

        // Player Positioning
        public static readonly int PlayerBlobInclusionDistanceWalkable = 10;
        
        //SpikeTurn config
        public static readonly float SpikeTrigger_MediumMap_ZoneDiscoveryPercentage = 0.5f;
        public static readonly float SpikeTrigger_LargeMap_ZoneDiscoveryPercentage = 0.6f;
        /// <summary>
        /// Each map size has a normal round count and a lower minimum. Medium maps use 5 and 3, and
        /// large maps use 6 and 4.
        /// </summary>
        public static readonly int SpikeTrigger_MediumMap_Rounds = 5;
        public static readonly int SpikeTrigger_MediumMap_MinRounds = 3;
        public static readonly int SpikeTrigger_LargeMap_Rounds = 6;
        public static readonly int SpikeTrigger_LargeMap_MinRounds = 4;

        public static readonly float SpikeTrigger_MediumMap_ClosestDistanceToExit = 9f;
        public static readonly float SpikeTrigger_LargeMap_ClosestDistanceToExit = 15f;

        //Zone Spawning Config
        public static readonly int SpikeZone_ExitZonesMaxDistanceFromExit = 12;
        public static readonly int SpikeZone_AutoSpikeExitZonesFromLevelIndex = 2;


        //Spawning pieces config
        public static readonly int WeakUnitsPowerIndex = 5; // For random spawn selection
        /// <summary>
        /// The weak index of 5 lies inside the easy range, which runs from 0 to 7.
        /// </summary>
        public static readonly int EasyEnemiesMaxPowerIndex = 7; // Power index from 0 through n is considered easy for random spawn selection
        /// <summary>
        /// The medium range starts above the easy maximum of 7 and ends at 15. Higher indices fall
        /// outside both ranges.
        /// </summary>
        public static readonly int MediumEnemiesMaxPowerIndex = 15; // Power index from n through n is considered medium for random spawn selection


        /// <summary>
        /// The caps per zone shrink as units get stronger: 7 easy, 5 medium and 4 strong.
        /// </summary>
        public static readonly int MaxNumberOfEasyUnitsPerZone = 7;
        public static readonly int MaxNumberOfMediumUnitsPerZone = 5;
        public static readonly int MaxNumberOfStrongUnitsPerZone = 4;

        public static readonly float ZoneExclusionDistanceFromEntrance = 10.0f;//Half the size of a board piece. so zone one square closer than it to entrance will be excluded

        /// <summary>
        /// This is a fraction between 0 and 1. A value of 0.8 means 80 percent.
        /// </summary>
        public static readonly float AllowedSpawnZoneSaturation = .8f;


        //Raging mommy power
        public static readonly int ActivePowerIndexInLevelSoftRoof = 275;

        // Hard Cap on spawned enemies on board.

        public static readonly int MaxNumberOfUnitsOnBoardHardCap = 50;


        // Spawning related config
        public static readonly float PieceIdLevelUsageWeightModifier = 2;
        public static readonly int MinimumAllowedDynamicPieceSpawnWeight = 10;

        //Spice Flavour
        public static readonly int AllowSpiceFlavoursFromLevelIndex = 99;
        public static readonly int ProbabilitySpiceFlavour = 15;
        public static readonly int ProbabilitySpiceFlavourIncreasePerLevelIndex = 5;
        public static readonly int PickFlavour_maxSpawnZonesWithSameFlavour = 3;
        public static readonly int PickFlavour_probabilityToRevertToDefaultFlavour = 50;
        public static readonly int PickFlavour_probabilityToSwitchFlavourFixedPart = 40;
        public static readonly int PickFlavour_probabilityToSwitchFlavourMovingPart = 60;


        // POI
        public static readonly int PreferredMinimumDistanceBetweenPOIs = 12;


        // Hurry Up Mechanic
        public static readonly int TriggerHurryUpMechanicAtRound = 18;
        public static readonly int TriggerHurryUpMechanicLargeLevelAtRound = 22;
        public static readonly int HurryUpSpawnLastSeenRoundDelta = 3;
        public static readonly int HurryUpClosestAllowedSpawnDistance = 15;
        public static readonly int HurryUpClosestAllowedSpawnDistanceFallBack = 15;

        // Card Energy
        public static readonly float CardEnergy_EnergyRequiredToGetNewCard = 10.0f;
        public static readonly float CardEnergy_EnergyToGetFromDirectKill = 0f;
        public static readonly float CardEnergy_EnergyToGetFromIndirectKill = 1.6f;
        public static readonly float CardEnergy_EnergyToGetFromWeakKill = 0.6f;
        public static readonly float CardEnergy_EnergyToGetFromUsingAP = 0.0f;
        public static readonly float CardEnergy_EnergyToGetFromDealingDamage = 0.25f;
        public static readonly int CardEnergy_PowerRankRequiredToGiveEnergy = 3;
        public static readonly float CardEnergy_EnergyToGetFromTrashedCard = 2.0f;
        public static readonly float CardEnergy_EnergyRequiredForMinionPowerLevel2 = 6.0f;
        public static readonly float CardEnergy_EnergyRequiredForMinionPowerLevel3 = 12.0f;
        public static readonly float CardEnergy_EnergyRequiredForMinionPowerLevel4 = 10.0f;
    }
}
