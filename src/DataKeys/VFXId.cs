/*
 * Gives every visual effect key an explicit integer, so a member keeps its number wherever its
 * line sits. Members are grouped by ability or character family rather than sorted by value, so
 * several numbers appear out of sequence beside their group. Changing a number changes which
 * member any stored integer maps back to. Casting an int that matches no member to VFXId still
 * succeeds without error, so a bad number converts silently.
 */
namespace DataKeys{ 
    public enum VFXId {
		/// <summary>
		/// Zero is the default of any VFXId field or array slot, so an unset key reads as None.
		/// </summary>
		None = 0,
		PacidSpitInitial = 1,
		PacidSpitProjectileLocal = 2,
		PacidSpitHit = 3,
		PspawnInitialTile = 4,
		PspawnPerf = 5,
		PboneInitial = 6,
		PboneProjectile = 7,
		PboneImpact = 8,
		PchargeShield = 9,
		PhitEffectM = 10,
		PconfuseInitial = 11,
		PconfuseOnHit = 12,
		WeakEffect = 13,
		LeechParticleSystem = 14,
		PearthShatter = 15,
		PearthShatterImpact = 16,
		PenemyArrowInitial = 17,
		PEnemyArrowProjectile = 18,
		PturretInitial = 19,
		PsniperProjectileStationary = 20,
		PfireTile = 21,
		PfireBallInitial = 22,
		PfireBallProjectile = 23,
		PfireHit = 24,
		PfreezeTile = 25,
		PfreezeInitial = 26,
		PfreezeProjectile = 27,
		PfreezeOnHit = 28,
		/// <summary>
		/// Listed with the freeze group but numbered 191, which falls between overkillTile (190)
		/// and overkillInit (192); the freeze members above and below stay consecutive at 28 and
		/// 29.
		/// </summary>
		PfreezeStatus = 191,
		PenemyInvulnerabilityInitial = 29,
		PenemyInvulnerabilityProjectile = 30,
		PenemyInvulnerabilityHit = 31,
		PhunterArrowProjectile = 32,
		PexterminateTile = 33,
		PeyeOfAvalon = 34,
		PflashBangTile = 35,
		PflashbangInitial = 36,
		PflashBangProjectile = 37,
		PflashBangHit = 38,
		PFreeAp = 39,
		PGasLampInitial = 40,
		PGasLampProjectile = 41,
		PProximityMineHit = 42,
		PgodsFuryTile = 43,
		PInitialGodsFury = 44,
		PhunterArrowProjectileStationary = 45,
		PIceLampInitial = 46,
		PIceLampProjectile = 47,
		PvortexQuest = 48,
		PmagicWallInitial = 49,
		PmarkOfAvalonInitialPlatform = 50,
		PmarkOfAvalon = 51,
		PmarkOfAvalonInitialHand = 52,
		Proar = 53,
		PsummonElementalInitial = 54,
		POilLampInitial = 55,
		POilLampProjectile = 56,
		PpiercingSpearInitial = 57,
		PpiercingSpearProjectile = 58,
		PmeleeCrit = 59,
		PpoisonedTipInitial = 60,
		PpoisonedTipProjectileStationary = 61,
		PpoisonedTipOnHit = 62,
		PpoisonGasGrenadeInitial = 63,
		PpoisonGasGrenadeHit = 64,
		PpoisonedGasGrenadeProjectile = 65,
		PProximityMineInitial = 66,
		PProximityMineProjectile = 67,
		PreplenishArmor = 68,
		PpanicPowderProjectile = 69,
		PpanicPowder = 70,
		PbottleOfLyeInitial = 71,
		PbottleOfLyeProjectile = 72,
		PbottleOfLyeImpact = 73,
		PHealInitial = 74,
		PfireTileLesser = 75,
		PSmiteBeaconInitial = 76,
		PSmiteBeaconProjectile = 77,
		PhitEffectM1 = 78,
		PwarCry = 79,
		PWeakenInitial = 80,
		PWeakenProjectile = 81,
		PWeaken = 82,
		PwebBomtInitial = 83,
		PwebBombProjectile = 84,
		PwebBombHit = 85,
		PsliceTile = 86,
		PwhirlWind = 87,
		PzapInitial = 88,
		PzapProjectile = 89,
		PzapHit = 90,
		PsoulAbsorb = 91,
		PratBombInitial = 92,
		PratBombProjectile = 93,
		PratBombHit = 94,
		PverminFrenzyInitial = 95,
		PverminFrenzyProjectile = 96,
		PverminFrenzyHit = 97,
		PverminFrenzyRat = 98,
		Pantidote = 99,
		PenemyStealGold = 100,
		PenemyStealCard = 101,
		PpetrifyInitial = 102,
		PpetrifyProjectile = 103,
		PpetrifyHit = 104,
		PvortexLampInitial = 105,
		PvortexLampProjectile = 106,
		DiseasedFX = 107,
		HealingParticles = 108,
		Pinvulnerability = 109,
		AbilityBuildUp = 110,
		SpawnBuildUp = 111,
		PMagicShieldVariant = 112,
		Pberserk = 113,
		Ptorch = 114,
		PpetrifyTile = 115,
		PtorchPlayer = 116,
		GainEnergyFXSmall = 117,
		GainEnergyFXMedium = 118,
		GainEnergyFXLarge = 119,
		GainEnergyFXEnemyDeath = 120,
		IceShatterParticles = 121,
		PbanishTeleportTravel = 122,
		PpoisonCloud2 = 123,
		PfireBallOnHitExplosion = 124,
		Slimed = 125,
		SlimePlaceHolder = 126,
		PjavelinInitial = 127,
		PjavelinProjectile = 128,

		PletItRainHit = 129,
		PletItRainInitial = 130,

		PhealingLight = 131,

		BlockAbilitiesInitial = 132,
		BlockAbilitiesHit = 133,
		BlockAbilitiesTile = 134,
		BlockAbilitiesPieceHit = 135,

		/// <summary>
		/// tornadoInitial and tornadoHit take 156 and 157, which sit numerically between the
		/// songOfResilience group (152 to 155) and the songOfRecovery group (158 to 161) further
		/// down.
		/// </summary>
		tornadoPieceHit = 136,
		tornadoInitial = 156,
		tornadoHit = 157,

		/// <summary>
		/// Numbering resumes at 137 here, continuing from tornadoPieceHit at 136.
		/// </summary>
		zapBounceProjectile = 137,
		zapBounceHit = 138,

		electricityInitial = 139,
		electricityProjectile = 140,
		electricityHit = 141,
		electricityProjectileBounce = 142,
		electricityHitBounce = 143,

		strengthenCourageInitial = 144,
		strengthenCourageProjectile = 145,
		strengthenCourageHit = 146,
		/// <summary>
		/// The Tile, MeleeHit and Status members of this group take 174, 180 and 189, far from the
		/// 144 to 146 run above them.
		/// </summary>
		strengthenCourageTile = 174,
		strengthenCourageMeleeHit = 180,
		strengthenCourageStatus = 189,

		panicEffect = 147,

		notesOfConfusionInitial = 148,
		notesOfConfusionHit = 149,
		notesOfConfusionTile = 150,
		notesOfConfusionPieceHit = 151,

		songOfResilienceInitial = 152,
		songOfResilienceHit = 153,
		songOfResilienceTile = 154,
		songOfResiliencePieceHit = 155,

		songOfRecoveryInitial = 158,
		songOfRecoveryHit = 159,
		songOfRecoveryTile = 160,
		songOfRecoveryPieceHit = 161,

		tsunamiInitial = 162,
		tsunamiTile = 163,

		woodBoneInitial = 164,
		woodBoneProjectile = 165,
		woodBoneImpact = 166,

		raiseRootsInitial = 167,
		raiseRootsTile = 168,

		rootPikeInitial = 169,
		rootPikeTile = 170,

		thornArrowInitial = 171,
		thornArrowProjectile = 172,
		thornArrowImpact = 173,

    	/// <summary>
    	/// 175 fills the slot between thornArrowImpact (173 plus strengthenCourageTile at 174) and
    	/// shatteringVoiceTile (176).
    	/// </summary>
    	ForestChestLidHalf = 175,

		shatteringVoiceTile = 176,
		shatteringVoiceInitial = 177,
		shatteringVoiceProjectile = 178,
		shatteringVoiceHit = 179,

		rootLordArmor = 181,
		
		waterSplashInitial = 182,
		waterSplashProjectile = 183,
		waterSplashHit = 184,
		waterSplashTile = 185,

		rootWhipInitial = 186,
		rootWhipProjectile = 187,
		rootWhipHit = 188,
		overkillTile = 190,

		overkillInit = 192,
		overkillInitTile = 193,

		/// <summary>
		/// A separate set of five electricity keys numbered 194 to 198, parallel to the electricity
		/// members at 139 to 143, so the two sets never share a value.
		/// </summary>
		electricityPlayerInitial = 194,
		electricityPlayerProjectile = 195,
		electricityPlayerHit = 196,
		electricityPlayerProjectileBounce = 197,
		electricityPlayerHitBounce = 198,

		Overcharged = 199,
		CorruptedStatus = 200,
		snakeSpray = 201,
		snakeFireTile = 202,
		snakeSpitInitial = 203,
		snakeSpitProjectile = 204,
		snakeSpitImpact = 205,
		snakeMeteorRainProjectile = 206,
		snakeMeteorRainImpact = 207,
		wizardSqueeze = 208,
		consumeCorruption = 209,
		consumeCorruptionTarget = 210,
		consumeCorruptionEmpower = 211,
		shockwaveInitial = 212,
		shockwaveTile = 213,

		wizardBossDoppelgangerInitial = 214,
		wizardBossDoppelgangerProjectile = 215,
		wizardBossDoppelgangerHit = 216,

		ralmaPoof = 217,

		wizardBossFocusFireInitial = 218,
		wizardBossFocusFireProjectile = 219,
		wizardBossFocusFireHit = 220,

		PvortexQuest5x5 = 221,

		pblindingLightHit = 222,

		warlockMinionSummon = 223,

		warlockMastersCallInitial = 224,
		warlockMastersCallProjectile = 225,
		warlockMastersCallHit = 226,

		warlockDeflect = 227,

		warlockGuidingLight = 228,

		warlockAstralSwarm = 229,
		warlockMinionCharge = 230,
		warlockMinionMeele = 231,
		warlockAstralSwarmImpact = 232,
		warlockMinionDeath = 233,

		OverloadInitial = 234,
		OverloadHit = 235,
		corruptProjectile = 236,
		corruptImpact = 237,
		/// <summary>
		/// Numbered 249, which falls between elvenDeflect (248) and elvenKingHandHealingAura (250),
		/// although it is listed with the corrupt members.
		/// </summary>
		corruptNodeShatter = 249,
		warlockImplode = 238,
		
		barbarianGrapplingHook = 239,

		pVortex3x3 = 240,

		elvenSummonImpact = 241,
		elvenSummonProjectile = 242,
		elvenRiftLargeDestroyed = 243,
		elvenRiftMediumDestroyed = 244,
		elvenRiftSmallDestroyed = 245,
		
		summoningRiftBuildUp = 246,
		elvenSummonInitial = 247,
		elvenDeflect = 248,

		elvenKingHandHealingAura = 250,
		elvenKingHealProjectile = 251,
		elvenKingHealImpact = 252,

		deathFlurryProjectile = 253,
		deathbeamProjectile = 254,

		elvenKingShockwave = 255,
		elvenKingShockwaveBuildup = 256,
		elvenSummonerShockwave = 257,
		elvenKingShockwaveTile = 258,

		/// <summary>
		/// No member has 259, 266 or any of 268 to 274. Because values are not in listing order, a
		/// new member's number has to be checked against the whole enum, not just its neighbours.
		/// </summary>
		barbarianLeap = 260,

		barbarianWeakeningShout = 261,

		barbarianMarkOfVergaInitial = 262,
		barbarianMarkOfVergaProjectile = 263,

		barbarianDrainHook = 264,
		barbarianDrainHookInitial = 265,

		barbarianHookTotemProjectile = 267,

		/// <summary>
		/// Numbering jumps from 267 to 275 here.
		/// </summary>
		stealthedStatus = 275,
		invisibleStatus = 276,

		RalmasRevenge = 277,
		RalmasRevengeInit = 278,
		RalmasRevengeImpact = 279,

		/// <summary>
		/// The chained lamp projectiles take 280 to 284 and are distinct keys from the plain
		/// projectiles, e.g. POilLampProjectile is 56 while OilLampChainedProjectile is 280.
		/// </summary>
		OilLampChainedProjectile = 280,
		GasLampChainedProjectile = 281,
		IceLampChainedProjectile = 282,
		VortexLampChainedProjectile = 283,
		WaterLampChainedProjectile = 284,

		/// <summary>
		/// WaterLampChainedProjectile (284) is listed above, before this pair at 285 and 286.
		/// </summary>
		WaterLampInitial = 285,
		WaterLampProjectile = 286,

		/// <summary>
		/// 287 is the highest value in the enum, so 288 is the first number above every member.
		/// </summary>
		StealthReveal = 287,
	}
}
