using System;

using DataKeys;

using JetBrains.Annotations;
using UnityEngine;


namespace DataKeys
{
    /// <summary>
    /// AbilityKey is the primary key to access an ability in DataKeyManager.Abilities
    /// </summary>
    public enum AbilityKey
    {
        /// <summary>
        /// Invalid sits at 999, outside every other value, so the enum's default of 0 is
        /// PlayerMelee and not Invalid; a zeroed field reads as a real ability.
        /// </summary>
        Invalid = 999,

        // Levels 0-10    
        PlayerMelee = 0,
        /// <summary>
        /// Values are explicit and have gaps (11-13, 32, 40 and more), so they act as stored or
        /// networked keys; never renumber an existing member, only add new values.
        /// </summary>
        EnemyMelee = 1,
        DiseasedBite = 2,
        PiercingThrow = 3,
        LetItRain = 4,
        RootWall = 5,
        WarCry = 6,
        Sneak = 7,
        HealingPotion = 8,
        Fireball = 9,
        WhirlwindAttack = 10,

        //Level 12-14
        EnemyFireball = 14,
        /// <summary>
        /// The level comments above these groups only loosely track the values; order by value, not
        /// by the comment, when picking a free number.
        /// </summary>
        Blink = 15,
        Vortex = 16,

        // Level 15 - 19
        EnemyArrow = 17,
        StrengthPotion = 18,
        SwiftnessPotion = 19,
        AdamantPotion = 20,
        God = 21,
        Arrow = 22,
        PoisonedTip = 23,
        HuntersMark = 24,
        Grab = 25,
        Zap = 26,
        Weaken = 27,

        //Level 20 & 23
        Banish = 28,
        Explosion = 29,
        PoisonBomb = 30,
        PoisonGas = 31,
        /// <summary>
        /// 32 is skipped here; a value not named in the enum still casts to AbilityKey without
        /// error, so unknown keys must be checked rather than assumed valid.
        /// </summary>
        Freeze = 33,

        // Leech introduce needed so the lake can deal dot abilities (doesnt steal hp if the monster has 0 hp left)
        LeechMelee = 34,

        // Level 28
        FlashBomb = 35,
        EarthShatter = 36,

        // Level 30
        ScrollOfCharm = 37,

        // Level 33-35
        DrainingKiss = 38,
        AcidSpit = 39,

        // Level 39
        BoobyTrap = 41, // trigger trap, teleport dude to a level bit

        // Level 40
        CoinFlip = 42,
        SpawnCultists = 43,
        SpawnRat = 44,

        // Level 43
        Lure = 45,
        MagicBarrier = 46,

        // Level 44
        HailOfArrows = 47,

        /// <summary>
        /// No level comment covers 48, and 49 is skipped before EnemyArrowSnipe.
        /// </summary>
        GoblinBruteCharge = 48,

        // Level 48
        EnemyArrowSnipe = 50,


        // Level 54
        Rejuvenation = 51,

        // Level 55-56
        Barricade = 52,
        PanicPowder = 53,

        // Level 57
        EnemyKnockbackMelee = 54,//Brute
        DiseasedBiteKnockback = 55,


        // Level 62
        OilLamp = 56,
        LaySpiderEgg = 57,
        SpiderWebshot = 58,

        // Level 64
        SpawnSpiderlings = 59,

        // Level 65
        EnemyHeal = 60,

        // Level 68-69
        GasLamp = 63,
        IceLamp = 64,

        // Level 70 (and 73 a bit)
        IceExplosion = 65,
        EnemyFrostball = 66,

        /// <summary>
        /// 67 and 68 are skipped between EnemyFrostball and TeleportEnemy.
        /// </summary>
        TeleportEnemy = 69,
        DigRatsNest = 70,
        RevealPath = 71,
        Teleportation = 72,

        RepeatingBallista = 73,
        DetectEnemies = 74,
        TurretDamageProjectile = 75,

        // Level 79 (Castle Level 2)
        ReplenishArmor = 76,
        Charge = 77,
        HeavensFury = 78,
        TileBlock = 79,
        TileUnblock = 80,
        Revive = 81,
        AltarHeal = 82,
        Bone = 83,
        BottleOfLye = 84,
        SummonElemental = 85,
        OneMoreThing = 87,
        DropChest = 88,
        MagicShield = 89,
        CursedDagger = 90,

        // Level 88 (Castle Level 1)
        TheBehemoth = 91,
        TurretHighDamageProjectile = 92,

        // Level 90
        HealingWard = 93,
        TurretHealProjectile = 94,
        CallCompanion = 95,

        // Level 93
        BeastWhisperer = 96,

        // Level 95 (Castle Level 3)
        EnemyInvulnerability = 97,
        SummonBossMinions = 98,
        SpawnMoreUnseenOnDeath = 99,

        //Level 99(Castle Level 4)
        Petrify = 100,
        RatBomb = 101,
        WebBomb = 102,
        Torch = 103,
        SpawnMushrooms = 104,
        VerminFrenzy = 105,
        AbsorbMySoul = 106,
        Antitoxin = 107,
        EnemyStealGold = 108,
        EnemyStealCard = 109,
        EnemyDropStolenGoods = 110,
        EnemyFlashbang = 111,
        EnemyHumanHeal = 112,

        // Level 104
        Regroup = 113,

        // Level 105
        VortexLamp = 114,

        // Pvp abilities
        DivineLight = 115,
        HolyWater = 116,
        HealingPowder = 117,
        Enrage = 118,
        Detox = 119,
        LastCrusade = 120,
        Rally = 121,
        HymnOfBattle = 122,
        HymnOfHealing = 123,
        HymnOfIntimidation = 124,
        FretsOfFire = 125,
        Electricity = 126,
        SongOfResilience = 127,
        HurricaneAnthem = 128,
        TornadoCharge = 129,
        ChargeMove = 130,
        SigataurianJavelin = 131,
        HealingLight = 132,
        ThornPowder = 133,
        ShatteringVoice = 134,
        /// <summary>
        /// 135 and 136 are skipped here.
        /// </summary>
        EnemyPikeMeleeAttack = 137,
        SongOfRecovery = 138,
        BlockAbilities = 139,
        ExplosiveOrb = 140,
        MarkTargetTile = 141,
        PiercingVoice = 142,
        EnemyJavelin = 143,
        DeathDropJavelin = 144,
        PanicPowderArrow = 145,
        PanicFlip = 146,
        CourageShanty = 147,
        Tsunami = 148,
        RaiseRoots = 149,
        BossBerserkOnDeath = 150,

        // Forest level abilities
        Whip = 151,
        WhipSmall = 152,

        WoodenBone = 153,
        EnemyWoodBone = 154,
        EnemySplashWater = 155,
        DeathDropWoodBone = 156,
        WaterDive = 157,
        ReplenishBarkArmor = 158,
        EnemyMeleeBleed = 159,
        Bandage = 160,
        VenomousSting = 161,

        // (re-added aquatic attacks)
        Emerge = 162,
        /// <summary>
        /// SyncEmerge is 174 though it is listed next to Emerge at 162; group position in the file
        /// does not follow numeric order.
        /// </summary>
        SyncEmerge = 174,

        // Forest Side Missions Abilities
        EnemyHealOne = 163,
        DeathDropJeweledScarab = 164,
        /// <summary>
        /// Barrage is 175, placed here while 174 belongs to SyncEmerge above; check the whole enum
        /// before reusing a value.
        /// </summary>
        Barrage = 175,

        // Potion abilities
        DamageResistPotion = 165,
        VigorPotion = 166,
        ExtraActionPotion = 167,
        LuckPotion = 168,
        EnergyPotion = 169,
        SpellPowerPotion = 170,
        FireImmunePotion = 171,
        IceImmunePotion = 172,
        WaterBottle = 173,
        /// <summary>
        /// MagicPotion is 176 and sits after WaterBottle at 173; 174 and 175 are taken elsewhere,
        /// 178 is skipped.
        /// </summary>
        MagicPotion = 176,
        SpawnCorruptionNode = 177,
        DeathDropWaterBottle = 179,
        RatsNest = 180,
        ScabRat = 181,
        RatFrenzy = 182,
        RatWhisperer = 184,
        SplittingArrow = 185,

        // Desert boss abilities
        WizardBossSqueeze = 189,
        SnakeBossShortRange = 190,
        SnakeBossLongRange = 191,

        /// <summary>
        /// 192 through 195 are skipped between SnakeBossLongRange and WizardBossZap.
        /// </summary>
        WizardBossZap = 196,
        WizardBossSpawnDoppelgangers = 197,
        WizardBossFocusFire = 198,
        WizardBossShuffle = 199,
        ScrollTsunami = 200,
        ScrollElectricity = 201,
        SnakeBossOneshot = 202,
        SummonMinion = 203,
        MagicMissile = 204,
        MinionCharge = 205,
        StrengthenMinion = 206,

        // Desert lamp abilities
        Shockwave = 207,
        SnakeBossMeteorRain = 208,
        ImplosionExplosionRain = 209,
        Overcharge = 210,
        LightningBolt = 211,
        Overload = 212,
        GuidingLight = 213,
        Implode = 214,
        BlindingLight = 215,

        // Corruption and Village Abilities
        RemoveCorruption = 220,
        CorruptionBomb = 221,
        Leap = 222,
        AbsorbCorruption = 223,
        Corrupt = 224,
        EnemyTurretDamageProjectile = 225,
        EnemySplashWaterCorruption = 226,
        Telekinesis = 227,
        TeleportLamp = 228,
        Shuffle = 229,
        CorruptedDeathExplode = 230,
        LeapHeavy = 231,
        RemoveScorpionFrenzy = 232,
        DrainLife = 233,
        MissileSwarm = 234,

        /// <summary>
        /// 216 through 219 are skipped before RemoveCorruption; 239 is skipped before
        /// InvisibilityPotion.
        /// </summary>
        Deflect = 235,
        CorruptOneTurn = 236,
        MinionRespawnInitiator = 237,

        ReleaseEnergy = 238,

        InvisibilityPotion = 240,

        WaterLamp = 241,
        WaterExplosion = 242,

        // Grand Village level abilities:
        // Summoning Rift Abilities
        SummonLesserMonster = 243,
        SummonMediumMonster = 244,
        SummonGreaterMonster = 245,
        SpawnSummoningLesserRift = 246,
        TelekineticBurst = 247,
        SpawnSummoningMediumRift = 248,
        SpawnSummoningGreaterRift = 249,
        EmergencyTeleport = 250,
        SpawnElvenSummonerDefenders = 251,
        VortexDust = 252,
        LongRangeSpearPoke = 253,
        DeathDropVortexDust = 254,
        SummoningRiftFusion = 255,
        ArbalestierBarrage = 256,
        ArbalestierPoisonTip = 257,
        RalmasRevenge = 258,
        DeathDropMagicPotion = 259,

        ArbalestierArrow = 260,
        WizardBossEmergencyTeleport = 261,
        //Environment Interactable Generation table(260+)
        //Interactable generation:(460+)
        SpawnSlime = 500,
        SpawnGiantSlime = 501,
        SpawnGoblinRanger = 502,
        SpawnExplodingBarrel = 503,
        SpawnGoblinBrute = 504,
        SpawnLargeSpider = 505,
        SpawnMarauder = 506,
        SpawnGiantRat = 508,
        SpawnJeweledScarab = 509,
        SpawnScarabSandPile = 510,
        Portal = 511,
        SpawnGoldPile = 512,
        SpawnEnemyTurret = 513,
        SpawnSnakeBossAgain = 514,
        SpawnSnakeTailBossAgain = 515,
        MinionMelee = 516,
        WizardBossShowHint = 517,
        SpawnRandomLamp = 518,
        SpawnTombstone = 519,

        // Town Abilities
        // Players
        Grapple = 521,
        Net = 522,
        SecondWind = 523,

        //  Town boss
        EnemyBossHandSmash = 524,
        GrapplingSmash = 525,
        PlayerLeap = 526,
        ChargeBarbarian = 527,
        TauntingScream = 528,
        GrapplingPush = 529,
        MarkOfVerga = 530,
        WeakeningShout = 531,

        GrapplingTotem = 532,
        GrapplingTotemHook = 533,

        /// <summary>
        /// Holds value 534 in the town block even though the exploding lamp variants start at 566.
        /// </summary>
        ExplodingLampPlaceholder = 534,

        // Special/supplementary abilities:

        // Town Boss Invisible Wall
        TownBossWallAbility = 555,  // Summoning of elves
        WallDestroy = 556,

        /// <summary>
        /// 535 through 554 are unused; these boss hand values follow the wall values at 555 and
        /// 556.
        /// </summary>
        EnemyBossHandCharge = 557,
        EnemyRaiseBossHands = 558,
        EnemyLowerBossHands = 559,
        EnemySpawnRightBossHand = 560,
        DeathBeam = 561,
        DeathFlurry = 562,
        EnemyTelegraphBossHandCharge = 563,
        BossShockwave = 564,
        EnemyTelegraphBossHandSmash = 565,

        // For exploding lamp killer enemies (that explode lamps)
        ExplodingGasLamp = 566,
        ExplodingIceLamp = 567,
        ExplodingOilLamp = 568,
        ExplodingVortexLamp = 569,
        ExplodingWaterLamp = 570,

        EnemySpawnLeftBossHand = 571,
        EnemyBossHandGoToHealingState = 572,
        EnemyBossHandHeal = 573,
        TeleportRotateSit = 574,
        EnemyBossHandHealSelf = 575,
        TeleportToBattle = 576,
        ElvenKingShockwaveChargeup = 577,
        EnemyBossHandSpawnPiece = 578,
        TownBossAddXWalls = 579,
        /// <summary>
        /// 580 is skipped here.
        /// </summary>
        EnemyBossHandsIntro = 581,

        ElvenKingMeleeWhip = 582,
        ElvenSummonerDeflect = 583,
        EnemyTownBossHeal = 584,

        // Pvp
        PvPReplenishArmor = 602,
        
        // Pvp shared
        PVPAdamantPotion = 604,
        PVPHuntersMark = 605,
        PVPGasLamp = 606,
        PVPOilLamp = 607,
        PVPScrollOfCharm = 608,
        PVPIceLamp = 609,
        PVPVortexLamp = 610,
        PVPCursedDagger = 611,

        // Pvp Consumables
        PVPBarricade = 612,
        PVPStealth = 613,
        PVPBlink = 614,
        PVPSummonElemental = 615,
        PVPBeastWhisperer = 616,

        // Other Pvp
        PVPAbilityBlock = 617,
        None = 618,
        NoAbilitiesLeft = 619,
        Wizard_Dice = 620,
        ARROW_WALK = 621,
    }


    public enum NetworkEventID
    {
        /// <summary>
        /// These values are event codes; under Photon PUN, raised events must use codes below 200,
        /// which both members satisfy.
        /// </summary>
        UpdateNetworkIdentifiers = 14,
        RequestUpdateNetworkIdentifiers = 15,
    }

    public enum Behaviour
    {
        /// <summary>
        /// Invalid is 0, so a default or unset Behaviour reads as Invalid, unlike AbilityKey.
        /// </summary>
        Invalid = 0,
        AttackPlayer = 1,
        Patrol = 2,
        Swarm = 3,
        RangedSpellCaster = 4,
        CastOnTeam = 5,
        Charging = 6,
        LeechMelee = 7,
        /// <summary>
        /// 8, 14, 16, 18, 21 and 38 are skipped, so the enum is not a dense index.
        /// </summary>
        EarthShatter = 9,
        SlimeFusion = 10,
        SpawnPiece = 11,
        SpawnBuildUp = 12,
        AbilityBuildUp = 13,
        AttackAndRetreat = 15,
        Heal = 17,  // ai heal target (ai -> ai)
        Turret = 19,
        GuardPost = 20,
        Flee = 22,
        FollowPlayerRangedAttacker = 23,
        Downed = 24,
        FollowPlayerMeleeAttacker = 25,
        HostileTowardsEntangled = 26,
        // SupportUnit attacks the player, like regular attackplayer until it has a play it can heal, then it goes and heals it (if it has MP and is in range)
        // When there are no players left to heal, and this unit has line of sight of the player, it will perform the attack 
        SupportUnit = 27,
        VerminFrenzy = 28,
        FleeToFOW = 29,
        RangedAttackHighPrio = 30,
        HealFromFOW = 31,
        ChargeMove = 32,
        HealAOE = 33,
        Javelin = 34,
        AttackRandomTile = 35,
        TornadoCharge = 36,
        RootWall = 37,
        PikeAttack = 39,
        FleeAndHeal = 40,
        ExplosiveOrb = 41,
        MotherCyBossBehaviour = 42,
        RootLordBehaviour = 43,
        KeepDistance = 44,
        /// <summary>
        /// The comment marks ChargeToSafety as superseded, but the value stays reserved;
        /// reassigning 45 would change how stored data is read.
        /// </summary>
        ChargeToSafety = 45,  // use StationaryAbilityBehaviour instead
        StationaryAbilityBehaviour = 46,
        RootHoundMasterBehaviour = 47,
        WaterDiveRetreat = 48,
        /// <summary>
        /// These long member names are the identifiers themselves; renaming them breaks any code or
        /// data that refers to the name text.
        /// </summary>
        WaterDiveRangedAttackIfYouSeeThisAfterForestReleaseTellTomasToFixThisAndIfYouAreAModderIgnoreThis = 49,
        TsunamiRangedAttackIfYouSeeThisAfterForestReleaseTellTomasToFixThisAndIfYouAreAModderIgnoreThis = 50,
        SnakeBossBehaviour = 51,
        SandPileBehaviour = 52,
        BurrowBehaviour = 53,
        FleeToFOWAndBurrow = 54,
        WizardBossBehaviour = 55,
        CorruptionBehaviour = 56,
        StrengthenNodeBehaviour = 57,
        ReptileArcherBehaviour = 58,
        AbsorbCorruptionBehaviour = 59,
        UseBuildUpAbilityBehaviour = 60,
        GuidingLightBehaviour = 61,
        ConfusedTeleportEnemy = 62,
        GuardTile = 63,
        AttackAndRetreatToOwner = 64,
        FollowCloseToPlayerMeleeAttacker = 65,
        TownBossBehaviour = 66,
        MadElvenKingHandBehaviour = 67,
        ElvenSummonerBehaviour = 68,
        VortexAbilityBehaviour = 69,
        SummoningRiftFusionBehaviour = 70,
        CastOnSelf = 71,
        AvoidElvenKingAttacks = 72,
        SellswordHeal = 73,
    }

    public enum DamageTag
    {
        /// <summary>
        /// Undefined is 0, the enum default, so a damage entry with no tag set reads as Undefined.
        /// </summary>
        Undefined = 0,
        PhysicalMelee = 1, // Originally Universal
        PhysicalRanged = 2, // Originally PhysicalPiercing
        FallingDamage = 3, // Originally Normal
        /// <summary>
        /// Per its comment, Unblockable damage is not reduced by armor or dodge.
        /// </summary>
        Unblockable = 4, //  equal to old rawdamage, can not be reduced by armor or dodge
        Electricity = 5,

        // Can be poison, fire, ice, darkness (old undead), etc
        Poison = 100, //(New)
        Fire = 101, //(New)
        Ice = 102, //(New)
        Darkness = 103, //(New)
        Acid = 104,
        Light = 105,

        // Gets halved by level limit abilities, ignores armor and cannot be dodged.
        LimitArena = 200,
    }

    public enum BoardPieceId
    {
        /// <summary>
        /// None is 0, the enum default, so an unset piece id reads as None.
        /// </summary>
        None = 0,
        AltarOfBlessing = 1,
        Cavetroll = 2,
        CavetrollBoss = 3,
        ElvenArcher = 7,
        ElvenQueen = 8,
        ElvenMarauder = 9,
        ElvenPriest = 11,
        ElvenSkirmisher = 12,
        OilLamp = 14,
        ScabRat = 16,
        GiantSlime = 17,
        // GoblinMadUn naming fix 
        GoblinMadUn = 18,
        GoblinChieftan = 19,
        GoblinFighter = 20,
        GoblinRanger = 21,
        GoldPile = 22,
        LevelEntrance = 23,
        LevelExit = 24,
        PoisonousRat = 25,
        Rat = 26,
        RatNest = 28,
        Seeker = 29,
        Slimeling = 30,
        SilentSentinel = 31,
        TreasureChest = 32,
        TreasureChestGold = 33,                // Level 27
        Door1x2Tile = 36,
        HeroGuardian = 38,
        HeroHunter = 39,
        HeroRogue = 40,
        HeroSorcerer = 41,

        // Adding type missing from enum
        ProximityMine = 42,
        ElvenCultist = 43,
        Lure = 44,
        MagicWall = 45,
        RootVine = 46,
        Barricade = 47,
        GiantSpider = 48,
        Spider = 49,
        SpiderEgg = 50,
        Door1x1Tile = 51,
        Door1x3Tile = 52,                // Level 54
        GasLamp = 53,
        IceLamp = 54,
        FireElemental = 55,
        IceElemental = 56,

        // Castle Level 2
        ElvenMystic = 57,
        ElvenHound = 59,
        SwordOfAvalon = 60,
        EyeOfAvalon = 61,
        HeroBot = 62,
        BotBoxHead = 64,
        SporeFungus = 69,
        ChestGoblin = 70,
        Mimic = 71,
        RatKing = 72,
        EarthElemental = 73,
        Gorgon = 74,
        EndLevelChest = 75,
        OnboardingRat = 76,              // Level 15

        // Pvp Battleground
        SmiteWard = 77,
        HealingBeacon = 78,

        // The Ally combo
        TheUnseen = 79,
        TheUnspoken = 80,
        TheUnheard = 81,

        Verochka = 82,             // Level 13

        // Pvp Checkpoint
        Bandit = 83,
        Thug = 84,

        Torch = 85,
        VortexLamp = 86,

        Sigataur = 87,        // Level 38
        Tornado = 88,

        // Castle Level 1
        MotherCy = 90,
        KillerBee = 91,
        KillerBeeHive = 92,
        CultMemberElder = 93,

        // Level 73 & 74
        DruidHoundMaster = 94,
        DruidArcher = 95,
        RootGolem = 96,
        RootCreeper = 97,
        RootHound = 98,
        RootLord = 99,
        RootMage = 100,
        RootBeast = 101,

        Wyvern = 102,

        Brookmare = 103,

        HeroBard = 104,

        LevelEntranceForestPortal = 105,
        LevelExitForestPortal = 106,
        ForestEndLevelChest = 107,

        LocustSwarmCloud = 108,

        // Desert enemies
        SandScorpion = 109,
        ScorpionSandPile = 110,
        JeweledScarab = 111,
        ScarabSandPile = 112,
        ReptileArcher = 113,

        // Desert objectives
        SmallCorruption = 114,
        LargeCorruption = 115,
        HeroWarlock = 116,
        GoldSandPile = 117,
        EmptySandPile = 118,
        WarlockMinion = 119,

        // Boss 
        SnakeBoss = 120,
        SnakeTailBoss = 121,
        WizardBoss = 122,
        GuidingLight = 123,
        MerchantDesert = 124,

        // Draft
        SubHeroRatOverseer = 130,
        PotionStand = 140,

        // Level 166
        BigBoiMutant = 141,

        /// <summary>
        /// 125 through 129 and 131 through 139 are skipped before Portal.
        /// </summary>
        Portal = 142,
        ReptileMutantWizard = 143,

        // Level 181
        GeneralRonthian = 144,

        // Level 224
        EnemyTurret = 145,

        // Level 218/245
        ServantOfAlfaragh = 146,

        LevelEntranceDesert = 147,
        LevelExitDesert = 148,

        // Level 215
        Ralma = 149,

        WaterBottleChest = 150,

        // Level 280
        Tombstone = 151,

        // ------------------------
        // BOWSER entities
        // Hero starting from (IDs greater than 200)

        // Town (Elven) New!
        HeroBarbarian = 200,

        // Town Pickups
        BossTown = 201,
        MadElvenKingHandRight = 202,
        MadElvenKingHandLeft = 203,
        TownBreakableWall = 204,
        SellswordArbalestier = 205,
        SellswordArbalestierActive = 206,
        SellswordMelee = 207,
        SellswordMeleeActive = 208,

        // Beggar from BigBoiTown
        BeggarTown = 209,

        // Level 228/375
        WaterLamp = 210,

        // Level 230
        SummoningRiftSmall = 211,
        SummoningRiftMedium = 212,
        SummoningRiftBig = 213,

        // Summoning Rift Monsters
        ElvenSummoner = 214,
        ElvenSpearman = 215,

        // Forest pickup items
        GrapplingTotem = 216,

        // Level 366
        VillagerFemaleTown = 217,
        VillagerMaleTown = 218,

        LevelExitInvisible = 219,
        LevelExitTown = 220,
        LevelEntranceInvisible = 221,
        LevelEntranceTown = 222,
        TownEndLevelChestInvisible = 223,

        VortexDustChest = 224,
        // Level 298
        LoreDispenserBlackSarcophagusCleepto = 225
    }

    /// <summary>
    /// Values below 10 are constant for necessary mechanical behaviours in the game.
    /// All other efffect tags are dynamic and can be added/removed from data at will.
    /// </summary>
    public enum EffectStateType
    {
        // Undefined is overlapping with MarkOfLeekCurse 
        Undefined = 999,

        // Permanent states
        Diseased = 0, // PREVIOUSLY DEAD == Bitten = 0, //Units with this state are immune to weaken, charm, teleport and currently also weapd
        Stunned = 1, // Usually a effect with several turns left
        Heal = 2,//Persists Turns
        Stealthed = 3, //Rogues, bushes
        Aggroed = 4,//Makes units attack players in radius - app/resource/daggers
        Invulnerable3 = 5,
        /// <summary>
        /// Invulnerable1 takes 34 even though it is listed next to Invulnerable3 at 5; listing
        /// order does not follow value.
        /// </summary>
        Invulnerable1 = 34,
        Locked = 6,//Rising spike, Rising spears
        Key = 7,//Consume to take locked chests
        It = 8,//Binds to 12 players in party, Targeted Status Effect (Old Tag) Naming TBD
        Downed = 9,
        MarkOfAvalon = 10,
        /// <summary>
        /// 11 is skipped; per its comment, Weaken1Turn reduces output by 15% per turn.
        /// </summary>
        Weaken1Turn = 12,//Places a debuff on the player, reducing output by 15% per turn
        God = 13,
        Charging = 14,
        /// <summary>
        /// Per its comment, Panic moves the enemy one tile away for 2 turns and is consumed by an
        /// ability that checks for it.
        /// </summary>
        Panic = 15,//Makes enemy move away by one for 2 turns, consumed by an ability that checks for this state (Panic Powder)
        Blinded = 16,//Makes enemies miss for 3 tuns, reduce character accuracy to 50% (- Paladin learns a better ability)
        Confused = 17, //Character can only use idle ability, enemy moves randomly and attacks nearby characters - Time sand
        StrengthInNumbers = 18,
        Frozen = 19, //Character can't do a turn - Frost Warg
        SelfDestruct = 20, // PREVIOUSLY DEAD == TriggerTrap = 20, //When walked upon, activate an ability
        AbilityBuildUp = 21,
        StunSelf = 22,//Gives an effect to this unit, which has downside, currently this effect is only used by the Venom Mage's venomous sting ability: when character takes (absorbs) damage, their next movement ability move them a shorter distance
        Tangled = 23,
        SpawnBuildUp = 24,//this state changes sprites to "build up mode" for mother cy, potatoes and imp eggs
        Revealed = 25,//Rogue used exposed edge ability 
        ConfusedPermanentVisualOnly = 26,//post wand of confusion - purely a visual indicator that this unit is from the wand post being used
        SummoningSickness = 27,
        MagicShield = 28,

        //Multi objetives (Not used for pickup or consumables physics since dont even have physics)
        DefeatNearbyEnemy = 29,
        /// <summary>
        /// Per the comments, these objective states are read against DefeatNearbyEnemy counts to
        /// unlock an exit or chest.
        /// </summary>
        DefeatNearbyEnemiesExit = 30, //App/Resources/Materials Effect Materials/Eectstates  ( checks DefeatNearbyEnemy. If its number goes over the test, i lets the star to be exited)
        KeyEndChest = 31,//App/Resources/Materials Effect Materials/Eectstates  ( checks DefeatNearbyEnemy. If its number goes over the test, i lets the chest be interacted)
        TangledEnemy = 32,//Application/Runtime/Game prefabs/Pieces/Environment Tires Object.prefab ( unit uses tangled state  If its number goes over state locked, i lets the star to be exited)
        UnitLeader = 33,
        AIDirectorAmbientEnemy = 35,

        //V2 of old Enrage effect with ymbined Frenzy effect for all units
        Berserk = 36,
        Frenzy = 37,
        FrenzyTarget = 38,
        //Levels 35-37
        //Level 34 Switch Ablities
        Torch = 39, //Applyes heal per turn

        //Level 36 Poisoned Tip Ability
        //Art done- Worm as buff
        Antidote = 41, //removes all debuffs (old worm)

        // Level 40
        StolenGold = 42, //(Books & Corpse ~ Darkvines thief)
        // [Card Collection] Add card quality debuff effect to missions in rewards and when bowser steals cards 
        StolenCard = 43, //(Books & Corpse ~ Darkvines thief)
        Petrified = 44,

        //42-43 consumable effects
        TorchPlayer = 45,  //indicator to player side that its equipped to enhance their healing 
        HealingPowder = 46,

        // 78-79
        Enraged = 47, // replaces berserk for the orc


        /* STATIC PERMANENT UNITIQUE BACKEND EFFECTS ( These are the ones that the game accepts and reads for "execution")
         * Should be generateable as a group each with a number and without clashing what has been used. Only allow ability upgrades
         * to alter static units as they go through missions. Cant and shouldnt handle new cards.
        
         * Tldr: numbers and states here below cant be cloned when copying from boardieces as they can be of static quantity since the game reads them
        
        
        /* DYNAMIC PERMANENT UNIQUE FRONTENT EFFECTS ( These are the created as strings and kept in consumables if the effect has no "execution process" behind them. 
         * Should be accesed as strings for each quirk as they are cards that create ability randomness as they are currently manuaaly made for an effect. 
         * Tldr: More ability randomness as these get added by abilities. Effects attached to abilities should be weakrer then perma effects since cost is higher. 
         */



        //LEVEL 50
        Rally = 48,

        //Traps for especific level
        BattleSong = 49, // PvP -> Show tutorial
        HealingSong = 50,
        Resilience = 51,


        //pvp 
        Wet = 55, //Makes Element Abilities not do damage against pieces (Backend the same uses Weakness Calc)

        //Level 61-64
        Thorns = 56,
        Recovery = 57,
        AbilityBlocked = 58,
        ChargeUp = 59,
        MagicShield1 = 60,

        // Pvp draft
        Disoriented = 61,
        // 63-67
        Courageous = 62,
        Heroic = 63,
        Fearless = 64,
        PlayerPanic = 65,
        ForestEndLevelChestHalfOpened = 66,

        //Levels 67-63
        //Boss Special attack ~ Grade Boss Special attack for Forest
        //Grade Boss Special attack also has a hook and effect below
        Bleeding1 = 67,
        Bleeding2 = 68,
        Bleeding3 = 69,

        Flying = 70, //Assign flying state , curent trial for Teleportation spell

        Venom = 71, //Applyes damage per turn

        Untargetable = 72,
        // Add Luck and Extra Action potions to potion pool and to unit generation (drops and merchant for castle); add/update logic behind each potion
        Luck = 73,
        /// <summary>
        /// 74 is skipped between Luck and ExtraAction.
        /// </summary>
        ExtraAction = 75,
        FireImmunity = 76,
        IceImmunity = 77,
        ExtraEnergy = 78,

        // Level 125-144
        WizardDoppelganger = 79,
        Corruption = 80,
        SpellPower = 81,
        // Used to indicate the extra energy given to the player after defeating a lamp killer.
        Overcharge = 82,

        // Gets applied every time the player energy is reduced by one while under the overcharge effect.
        Discharge = 83,

        //Level 169
        Invisible = 84,

        //Level 148
        MinionSummoned = 85,

        //Level 193
        CanaHunting = 86,
        CanaStay = 87,
        // Level 199
        ScorpionFrenzyTarget = 88,

        // Level 226 
        Deflect = 89,

        // Level 231
        Portal = 90,

        // Minion effects
        MinionLevel1 = 91,
        MinionLevel2 = 92,
        MinionLevel3 = 93,
        MinionLevelBoost = 94,

        // Level 255
        ExposeEnergy = 95,

        // Corruption effects
        RespawnCounter = 96,
        RessurectAfterTurns = 97,
        CorruptedRage = 98,

        // Forest nets
        Netted = 99,

        // Level 280-297
        TownBossThrone = 100,
        TownBossEngaging = 101,
        TownBossHP20 = 102,
        TownBossHP40 = 103,
        TownBossHP60 = 104,
        TownBossHP80 = 105,
        PlayerBerserk = 106,

        BossHandIdleState = 107,
        BossHandSmashState = 108,
        BossHandChargeState = 109,
        BossHandOnGroundState = 110,
        BossHandHealState = 111,
        KingShockwaveCharge = 112,
        MarkOfVerga = 113,
        ElvenSummonerCycleCounter = 114,
        SummoningRiftSpawn = 115,
        TownBossHP50 = 116,

        // Please don't reuse this enum, needed because of scripted setup
        // [Boss Behaviour] Fix infinite loop in which HandSmash -> BareHand Strategy -> Xpiece -> End Turn triggers more Smash actions
        BossHandSpawnableTarget = 117,
        ActionPreventedInfinite = 118,

        ElvenSummonerEscapeTimer = 119,

        Invisibility = 120,

        SpawnedFromSummoningRift = 121,

        HasExplodingLamp = 122,
        UsedHookThisTurn = 123,

        BossHandsDeathCooldown = 124,
        UnitSpawnCounter = 125,

        // [Sellsword][Arbalestier] Add additional sellswords effects (minion level 1 and 2, weaken 2 turns, 4 new ability cooldown immunities) for 60s-played levels and 600s- respectively
        Weaken2Turns = 126,

        // [Sellsword][Death hand] Cut a hand's death to two per boss, if two hands are dead the hand to be dead has 2 turn respawn cooldown
        ElvenHand1RespawnCooldown = 127,
        ElvenHand2RespawnCooldown = 128,
        ElvenHand3RespawnCooldown = 129,
        ElvenHand4RespawnCooldown = 130,
        HandsActivated = 131,
        BerserkHandsActivated = 132,

        // [Sellsword] Fix Charge being blocked by object tracked by loss of first hit
        DeflectionBarrier = 133,

        GrappledByTotem = 134,

        // Distinct numbering for PvP Effects to avoid clash with anims.
        PVPHuntersMark = 202,
        PVPConfused = 203,
        PVPStealthed = 204,
        SuddenDeath = 205,
        PVPRevealed = 206,
        PVPAbilityBlocked = 207,
        EncasedInFire = 208,

        // Like Undefined, a sentinel for "no effect state".
        None = 1000,
    }

    /// <summary>
    /// A struct, so every field is a non-nullable enum and always holds a value; an unset field is
    /// that enum's 0, which is Default for each cosmetic type.
    /// </summary>
    public struct PlayerCosmetics
    {
        // [New PvP Bases] Create more PvP Bases
        public GuardianCosmetic guardianCosmetic;
        public HunterCosmetic hunterCosmetic;
        public AssassinCosmetic assasinCosmetic;
        public SorcererCosmetic sorcererCosmetic;
        public BardCosmetic bardCosmetic;
        public WarlockCosmetic warlockCosmetic;
        public BarbarianCosmetic barbarianCosmetic;
        public DrawLineCosmetic drawLineCosmetic;
        public GloveCosmetic gloveCosmetic;
        public BaseplateCosmetic baseplateCosmetic;
        public MaskCosmetic maskCosmetic;
        public Dice12Cosmetic dice12Cosmetic;
    }

    public enum CosmeticType
    {
        /// <summary>
        /// Member order differs from PlayerCosmetics: BarbarianCosmetic is last here and implicitly
        /// 11. Values are implicit, so inserting a member shifts every later one.
        /// </summary>
        GuardianCosmetic,
        HunterCosmetic,
        AssassinCosmetic,
        SorcererCosmetic,
        BardCosmetic,
        WarlockCosmetic,
        DrawLineCosmetic,
        GloveCosmetic,
        BaseplateCosmetic,
        MaskCosmetic,
        Dice12Cosmetic,
        BarbarianCosmetic,
    }

    public enum FlavourKey
    {
        Undefined = 0,
        /// <summary>
        /// The trailing numbers are kept from the source comments; they match the values only from
        /// 100 upward.
        /// </summary>
        Vanilla = 1,                            // 17
        Arrows = 2,                             // 18
        Spellcaster = 3,                        // 19
        Small = 4,                              // 20
        Spawning = 5,                           // 21
        Fast = 6,                               // 22
        Teleporting = 7,                        // 23
        // Status effect only allowed on a boss,ui red background,20% health
        Boss = 8,                               // 24
        Fire = 9,                               // 25
        Ice = 10,                               // 26

        Goblins = 100,                          // 100
        Rats = 101,                             // 101
        Elves = 102,                            // 102
        Elementals = 103,                       // 103
        Slimes = 104,                           // 104
        Trolls = 105,                           // 105
        Spiders = 106,                          // 106
        Statues = 107,                          // 107

        BigSpiders = 108,   // This is used for Draft level 65        // 108
        
        /// <summary>
        /// Per its comment, StandardEnemies covers the 128 varieties used for draft levels.
        /// </summary>
        StandardEnemies = 1000,                 // 128 Varieties for draft levels
        EasyEnemies = 1001,
        MediumEnemies = 1002,
        HardEnemies = 1003,
        
        DoorOpener = 2000
    }

    public enum PVPUnitCategory
    {
        /// <summary>
        /// Implicit values 0, 1 and 2, so Small is the default; inserting a member renumbers the
        /// later ones.
        /// </summary>
        Small,
        Medium,
        Large
    }

    public enum PieceType
    {
        /// <summary>
        /// Undefined is 0, the enum default. The list mixes piece kinds with flags such as
        /// ShowHealthbar and Boss, but it is a plain enum without [Flags], so values are single
        /// ids, not bits.
        /// </summary>
        Undefined = 0,
        Player = 1,
        Creature = 2,
        Interactable = 3,
        Rat = 4, //  Pickup can slide under them
        Pickup = 5,
        RatNest = 6,
        Prop = 7, // Tree Stump, Table
        Goblin = 8,
        SmallSlime = 9,
        ProximityMine = 10,
        Lure = 11,
        MagicWall = 12,
        ExplodingLamp = 13,
        GiantSlime = 14, // only the triple baller has this ability to move two tiles down when leaving a tile
        MiniBarricade = 15,
        // currently unused piece type, can be used in the future
        Immovable = 19,
        UpdateFogOfWar = 20,
        UNUSED_REMOVE_ME = 21, // No Game effect / Game manages variable for interpolating character trasition and renders a special font on the unit during that time
        Bot = 22,
        PreserveBetweenLevels = 23,
        ShowHealthbar = 24,
        Canine = 25,
        Downable = 26,
        IgnoreWhenCharmed = 27,
        ShowNameplate = 28,
        UseLevelSequenceVisionRange = 29,
        Thief = 30,
        Boss = 31,
        ForestCreature = 32,
        Rootling = 33,
        Flying = 34,
        Brittle = 35,
        LevelEntrance = 36,
        LevelExit = 37,
        EndLevelChest = 38,
        NonGrabbable = 39,
        DesertCreature = 40, //(Creatures spawned by level 40)
        Reptile = 41,
        Portal = 42,
        Corruption = 43,
        HasMinionPowder = 44,
        NPC = 45,
        NonTeleportable = 46,
        ValidCorruptionTarget = 47,
        Sellsword = 48,
        LevelMerchant = 49,
        NonAttackable = 50,
        TooHeavyToGrapple = 51,
        Beggar = 52, // Beggar
        SummoningRift = 53,
        MadElvenKingHand = 54,
        GrabbableInteractable = 55,
        RefillPotionsOnLevelTransition = 56,
        Villager = 57,
        ImmuneToMarkOfVarga = 58,
        EnemyEggs = 59,
        CanReceiveStatBoostPotions = 60,
        LoreDispenser = 61,
    }

    public enum FrontBlockingPieces
    {
        /// <summary>
        /// The value 109 matches BoardPieceId.SandScorpion, so a cast between the two enums lines
        /// up; keep them equal if either changes.
        /// </summary>
        SandScorpion = 109,
    }

    public enum EndTurnAfterAttackWithBerserk
    {
        /// <summary>
        /// Also 109, the same value as BoardPieceId.SandScorpion.
        /// </summary>
        SandScorpion = 109,
    }

    public enum EnemyRank
    {
        /// <summary>
        /// Implicit values, so Standard is 0 and is the default.
        /// </summary>
        Standard,
        MiniBoss,
    }

    public enum EnemyWeight
    {
        /// <summary>
        /// Implicit 0 through 3 in increasing weight order; inserting a member shifts the later
        /// values.
        /// </summary>
        Light,
        Medium,
        Heavy,
        SuperHeavy
    }

    public enum MaskCosmetic
    {
        // Skin 1
        // [New PvP Bases] Change the crest masks 
        // Create All-Avatar crest at higher level
        Default = 0,
        /// <summary>
        /// Each class has a run of four: the plain material, then copper, silver and wood, in that
        /// order.
        /// </summary>
        AssassinAllAvatarMat = 1,
        AssassinAllAvatarMatCopper = 2,
        AssassinAllAvatarMatSilver = 3,
        AssassinAllAvatarMatWood = 4,

        HunterAllAvatarMat = 5,
        HunterAllAvatarMatCopper = 6,
        HunterAllAvatarMatSilver = 7,
        HunterAllAvatarMatWood = 8,

        SorcererAllAvatarMat = 9,
        SorcererAllAvatarMatCopper = 10,
        SorcererAllAvatarMatSilver = 11,
        SorcererAllAvatarMatWood = 12,

        GuardianAllAvatarMat = 13,
        GuardianAllAvatarMatCopper = 14,
        GuardianAllAvatarMatSilver = 15,
        GuardianAllAvatarMatWood = 16,
        // Add Rekks' Skull cosmetic,
        RekksSkull = 17,

        // [Hands of Jabrah] Add "The Prankster" Mask 
        ThePrankster = 18,

        // [Cyclops Quest] Hand the Cyclops Mask to Jabrah
        CyclopsMask = 19,

        // [Bard/Warlock Masks] Create 4 hard currency masks for Bard/Warlock
        BardAvatarBronze = 20,
        BardAvatarSilver = 21,
        BardAvatarGold = 22,
        BardAvatarWood = 23,
        WarlockAvatarBronze = 24,
        WarlockAvatarSilver = 25,
        WarlockAvatarGold = 26,
        WarlockAvatarWood = 27,

        // [More mask quests] Anthology Quest: Save the Expedition and start a business partnership with Jabrah
        GuardianAvatarKintsugi = 28,
        HunterAvatarKintsugi = 29,
        SorcererAvatarKintsugi = 30,
        AssassinAvatarKintsugi = 31,
        BardAvatarKintsugi = 32,
        WarlockAvatarKintsugi = 33,
        /// <summary>
        /// None is 999 across the cosmetic enums, apart from the defaults at 0, so the two never
        /// collide.
        /// </summary>
        None = 999,
    }
    public enum SorcererCosmetic
    {
        // Skin1
        Default = 0,
        /// <summary>
        /// Skin001 through Skin003 are implicit 1, 2 and 3 after Default = 0.
        /// </summary>
        Skin001,
        Skin002,
        Skin003,
        None = 999,
    }
    public enum GuardianCosmetic
    {
        // Skin1
        Default = 0,
        Skin001,
        Skin002,
        Skin003,
        None = 999,
    }
    public enum HunterCosmetic
    {
        // Skin1
        Default = 0,
        Skin001,
        Skin002,
        Skin003,
        None = 999,
    }
    public enum AssassinCosmetic
    {
        // Skin1
        Default = 0,
        Skin001,
        Skin002,
        Skin003,
        None = 999,
    }
    public enum BardCosmetic
    {
        // Skin1
        Default = 0,
        Skin001,
        Skin002,
        None = 999,
    }
    public enum BarbarianCosmetic
    {
        Default = 0,
        None = 999,
    }
    public enum DrawLineCosmetic
    {
        Default = 0,

        //None - Used as a default value to make sure all cosmetics are filled(no null references)
        None = 999
    }
    public enum GloveCosmetic
    {
        // Skin1
        Default = 0,
        /// <summary>
        /// The implicit values run PlatinumGlove 1 through FanjaHand 5; ArcherGlove is explicit at
        /// 7, so 6 is unused and 8-9 are skipped before CanaGlove.
        /// </summary>
        PlatinumGlove,
        BlackMetalGlove,
        PlayerGloveSilver,
        PlayerArmoredGlove,
        // Add gorilla glove to hands of jabrah
        FanjaHand,
        ArcherGlove = 7,
        // Add Cana glove cosmetics
        CanaGlove = 10,
        // None - Used as a default value to make sure all cosmetics are filled (no null references)
        None = 999
    }
    public enum BaseplateCosmetic  // Similar to Playerbase archive from serve but for Bowser Skins
    {
        // Skin1
        Default = 0,
        PlayerBase001 = 1,
        PlayerBase002 = 2,
        PlayerBase003 = 3,
        PlayerBase004 = 4,
        PlayerBase005 = 5,
        PlayerBase006 = 6,
        PlayerBase007 = 7,
        /// <summary>
        /// PlayerBase008 is absent, so 8 is unused.
        /// </summary>
        PlayerBase009 = 9,
        PlayerBase010 = 10,
        None = 999
    }
    /// <summary>
    /// Total New Card skins (For the quest Project for gold(previusly Unique Cards))
    /// </summary> 
    public enum Dice12Cosmetic
    {
        // Skin1 Number Style

        // DiceQualities Low-Common
        Default = 0,

        // Special Dice outside the qualities
        Assassin = 1,
        Black = 2,
        Blue = 3,

        // DiceQualities Lower-Rare
        Bronze = 4,
        GreenPixel = 5,
        Guardian = 6,
        Hunter = 7,
        Jade = 8,
        Leather = 9,
        // [Marble dice] Marble Dice (over brick oven)
        Marble = 10,
        Purple = 11,
        // [rainbow dice] shader for rainbow dice
        Rainbow = 12,
        Red = 13,
        Silver = 14,
        Sorcerer = 15,
        Stone01 = 16,
        // Expert-epic
        Turquoise = 17,
        White = 18,
        Wood = 19,

        // Artefact-Unique
        BlackWhite = 20,
        Lava = 21,
        GlowDie = 22,

        SlimeDie = 23,
        CheeseDie = 24,
        IronDie = 25,
        BoneDie = 26,
        GoldDie = 27,
        TaintedDie = 28,
        SeersDie = 29,

        None = 999
    }
    public enum CardRarity
    {
        /// <summary>
        /// These values are explicit and start at 0, so Common is the default.
        /// </summary>
        Common = 0,
        Uncommon = 1,
        Rare = 2,
    }
    public enum CardTag
    {
        Potion = 0,
        Replenishing = 1,
    }
    public enum CharacterClass
    {
        /// <summary>
        /// None is 0, so an unset class reads as None; classes run 1 to 7.
        /// </summary>
        None = 0,
        Guardian = 1,
        Sorcerer = 2,
        Assassin = 3,
        Hunter = 4,
        Bard = 5,
        Warlock = 6,
        Barbarian = 7,
    }
}
