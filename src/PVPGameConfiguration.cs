/*
 * Holds every tunable value of a PVP match in public fields with defaults: team colors, the heroes
 * players may pick, gold, round count, phase and turn timers, sudden-death values, the limited
 * shop card, mulligans and named AI opponent presets. One shared object is reached through the
 * static Instance property. Because that property has a setter, a whole new object can replace the
 * shared one at once. The two Color fields carry a JsonConverter attribute, so Newtonsoft
 * serializes them through ColorConverter.
 */
using System;
using Boardgame.BoardEntities;
using Newtonsoft.Json;
using Prototyping;
using UnityEngine;

/// <summary>
/// Configuration for the PVP game. IMPORTANT: This class saved, any existing values must be kept
/// with the same name to not break older versions of the game.
/// </summary>
public class PVPGameConfiguration
{
    // IMPORTANT:
    //     Only bake the following into the final build:
    //
    // Anything that doesn't change the actual game, only UI, like colors or names. This will reduce
    // the build size quite a bit.
    // maxPlayersPerTeam, since we need to update the UI anyway to change this (TextExplanation etc)
    // enabledCharacters

    [JsonConverter(typeof(ColorConverter))]
    public Color Team1Color = new Color(94, 121, 242, 255) / 255f;
    /// <summary>
    /// Unity Color channels run from 0 to 1, so both team colors are written in 0–255 and divided
    /// by 255f; for team 1, red becomes 94 / 255 ≈ 0.37.
    /// </summary>
    [JsonConverter(typeof(ColorConverter))]
    public Color Team2Color = new Color(255, 216, 0, 255) / 255f;

    /// <summary>
    /// Returns the enabledCharacters array itself, not a copy, so a caller that writes into the
    /// result changes this configuration.
    /// </summary>
    public DataKeys.BoardPieceId[] GetAllowedHeroes()
    {
        return this.enabledCharacters;
    }

    /// <summary>
    /// Defaults to two heroes per side, the same number as the two PlayerAiHeroConfig entries in
    /// every AI preset below.
    /// </summary>
    public int MaxPlayersPerTeam = 2;

    /// <summary>
    /// By default the PVP hero pool holds seven hero ids, and callers read it through
    /// GetAllowedHeroes.
    /// </summary>
    public DataKeys.BoardPieceId[] enabledCharacters = new DataKeys.BoardPieceId[]
    {
        // We only want to allow living class characters in pvp.
        DataKeys.BoardPieceId.HeroGuardian,
        DataKeys.BoardPieceId.HeroHunter,
        DataKeys.BoardPieceId.HeroSorcerer,
        DataKeys.BoardPieceId.HeroRogue,
        DataKeys.BoardPieceId.HeroBard,
        DataKeys.BoardPieceId.HeroWarlock,
        DataKeys.BoardPieceId.HeroBarbarian,
    };

    // The nitty gritty balancey stuff affecting game play
    public int GoldAmount = 1500;
    public int NumberOfRounds = 8;

    public int HeroSelectionTime = 120; // 2 minutes
    public int PlaceUnitsTime = 120; // 2 minutes
    public int ShopTime = 180; // 3 minutes

    /// <summary>
    /// TurnDuration and its two warnings are floats, unlike the whole-number phase timers above;
    /// with the defaults, both warnings (30 and 10) are below the 75 turn length.
    /// </summary>
    public float TurnDuration = 75f; // 75 seconds
    public float TurnTimeRunningOutWarning1 = 30f;
    public float TurnTimeRunningOutWarning2 = 10f;

    /// <summary>
    /// These are three countdown thresholds in descending order: 30, 10 and 5.
    /// </summary>
    public float MatchStartsWarning1 = 30f;
    public float MatchStartsWarning2 = 10f;
    public float MatchStartsWarning3 = 5f;


    // sudden death related settigns
    public int LimitArenaTiles = 3;
    /// <summary>
    /// All sudden-death values are ints except SuddenDeathEffectType, which holds an
    /// EffectStateType and defaults to SuddenDeath.
    /// </summary>
    public int LimitArenaTilesDiagonalPattern = 5;
    public int LimitArenaTilesEdgePattern = 1;
    public int LimitArenaAfterTurns = 1;
    public int StopLimitArenaAfterTurns = 6;
    public int limitArenaDamage = 3;
    public int SuddenDeathTurn = 7;
    public DataKeys.EffectStateType SuddenDeathEffectType = DataKeys.EffectStateType.SuddenDeath;
    public int AdditionalTileEffectAvoidance = 5;

    public bool IsLimitedShopCardEnabled = true;
    /// <summary>
    /// The limited shop card is switched on by default and uses the healing potion ability key.
    /// </summary>
    public DataKeys.AbilityKey LimitedShopCardKey = DataKeys.AbilityKey.HealingPotion;

    /// <summary>
    /// mulliganCost has no initializer, so it stays 0 unless set. mulliganAmmount and
    /// limitArenaDamage keep their exact spelling, since saved configurations are keyed by these
    /// field names.
    /// </summary>
    public int mulliganAmmount = 3;
    public int mulliganCost;

    public int DownedTimerCount = 1;

    // Only change the value in the developer UI
    public int? LimitedShopCardCostOverride;

    /// <summary>
    /// Named AI presets, each with two hero entries. Random and RandomHard name no hero, unit or
    /// card and differ only in gold. Random spends 600 + 900 = 1500, equal to GoldAmount, while
    /// RandomHard spends 1000 + 1200 = 2200.
    /// </summary>
    public PlayerAiConfig[] PlayerAiConfig = new PlayerAiConfig[]
    {
        new PlayerAiConfig {
            PlayerName = "Random",
            Heroes = new []
            {
                new PlayerAiHeroConfig { HeroId = DataKeys.BoardPieceId.None, UnitsToBring = Array.Empty<DataKeys.BoardPieceId>(), CardsToBring = Array.Empty<DataKeys.AbilityKey>(), GoldToBuyRandomUnits = 600, GoldToBuyRandomCards = 900 },
                new PlayerAiHeroConfig { HeroId = DataKeys.BoardPieceId.None, UnitsToBring = Array.Empty<DataKeys.BoardPieceId>(), CardsToBring = Array.Empty<DataKeys.AbilityKey>(), GoldToBuyRandomUnits = 600, GoldToBuyRandomCards = 900 },
            }
        },
        new PlayerAiConfig {
            PlayerName = "RandomHard",
            Heroes = new []
            {
                new PlayerAiHeroConfig { HeroId = DataKeys.BoardPieceId.None, UnitsToBring = Array.Empty<DataKeys.BoardPieceId>(), CardsToBring = Array.Empty<DataKeys.AbilityKey>(), GoldToBuyRandomUnits = 1000, GoldToBuyRandomCards = 1200 },
                new PlayerAiHeroConfig { HeroId = DataKeys.BoardPieceId.None, UnitsToBring = Array.Empty<DataKeys.BoardPieceId>(), CardsToBring = Array.Empty<DataKeys.AbilityKey>(), GoldToBuyRandomUnits = 1000, GoldToBuyRandomCards = 1200 },
            }
        },
        new PlayerAiConfig {
            PlayerName = "DoubleSorc",
            Heroes = new []
            {
                new PlayerAiHeroConfig { HeroId = DataKeys.BoardPieceId.HeroSorcerer, UnitsToBring = Array.Empty<DataKeys.BoardPieceId>(), CardsToBring = new DataKeys.AbilityKey[] { DataKeys.AbilityKey.Fireball, DataKeys.AbilityKey.Fireball }, GoldToBuyRandomUnits = 600, GoldToBuyRandomCards = 600 },
                new PlayerAiHeroConfig { HeroId = DataKeys.BoardPieceId.HeroSorcerer, UnitsToBring = Array.Empty<DataKeys.BoardPieceId>(), CardsToBring = new DataKeys.AbilityKey[] { DataKeys.AbilityKey.Freeze, DataKeys.AbilityKey.Freeze }, GoldToBuyRandomUnits = 600, GoldToBuyRandomCards = 600 },
            }
        },
        new PlayerAiConfig {
            PlayerName = "ExtraTank",
            Heroes = new []
            {
                new PlayerAiHeroConfig { HeroId = DataKeys.BoardPieceId.HeroGuardian, UnitsToBring = Array.Empty<DataKeys.BoardPieceId>(), CardsToBring = new DataKeys.AbilityKey[] { DataKeys.AbilityKey.HealingPotion }, GoldToBuyRandomUnits = 500, GoldToBuyRandomCards = 1200 },
                new PlayerAiHeroConfig { HeroId = DataKeys.BoardPieceId.HeroGuardian, UnitsToBring = Array.Empty<DataKeys.BoardPieceId>(), CardsToBring = new DataKeys.AbilityKey[] { DataKeys.AbilityKey.HealingPotion }, GoldToBuyRandomUnits = 500, GoldToBuyRandomCards = 0 },
            }
        },
        new PlayerAiConfig {
            PlayerName = "Rats",
            Heroes = new[]
            {
                new PlayerAiHeroConfig { HeroId = DataKeys.BoardPieceId.None, UnitsToBring = new [] { DataKeys.BoardPieceId.RatNest, DataKeys.BoardPieceId.ScabRat, DataKeys.BoardPieceId.Rat }, CardsToBring = Array.Empty<DataKeys.AbilityKey>(), GoldToBuyRandomUnits = 200, GoldToBuyRandomCards = 800 },
                new PlayerAiHeroConfig { HeroId = DataKeys.BoardPieceId.None, UnitsToBring = new [] { DataKeys.BoardPieceId.RatNest, DataKeys.BoardPieceId.ScabRat, DataKeys.BoardPieceId.Rat }, CardsToBring = Array.Empty<DataKeys.AbilityKey>(), GoldToBuyRandomUnits = 200, GoldToBuyRandomCards = 800 },
            }
        }
    };

    /// <summary>
    /// Starts as an empty string rather than null, so comparisons against it need no null check.
    /// </summary>
    public string CurrentPlayerAiName = string.Empty;

    /// <summary>
    /// Created eagerly and publicly settable, so all readers share one object until something
    /// assigns a different one.
    /// </summary>
    public static PVPGameConfiguration Instance { get; set; } = new PVPGameConfiguration();
}
