/*
 * Holds the game's static status-effect tables and the helpers that turn an effect state into
 * localized text. The public arrays sort effect states, and one set of piece types, into named
 * groups; nothing links the groups, so one state can sit in several of them. The private settings
 * table is read only through GetConfigFor, which scans it for the entry whose effectStateType
 * matches and throws when there is none. The localization helpers all share one path: the enum
 * member's name becomes a key of the form StatusEffects/<name>/Title or
 * StatusEffects/<name>/Description, and Localize resolves that key through the Locale singleton.
 * All data is set up by static field initializers or constants, so no method has to be called
 * first.
 */
using System;
using UnityEngine;
using Fidelity.Localization;
using Fidelity.Singleton;

/// <summary>
/// Static class, so every table and helper is reached through the type name, and the runtime has
/// run the field initializers before any of them is read.
/// </summary>
public static class StatusEffectsConfig {
	/// <summary>
	/// Four states: Stealthed, Invisible, PVPStealthed and Invisibility. All four also appear in
	/// effectsNotTargetableByEnemies below. Nothing ties the two arrays together, so a state added
	/// here does not appear there unless it is added there too. As with every array in this class,
	/// readonly fixes only the array reference; a caller can still overwrite an element, and every
	/// other reader would then see the change.
	/// </summary>
	public static readonly DataKeys.EffectStateType[] effectsNotVisibleToEnemyTeam = new DataKeys.EffectStateType[] {
		DataKeys.EffectStateType.Stealthed,
		DataKeys.EffectStateType.Invisible,
		DataKeys.EffectStateType.PVPStealthed,
		DataKeys.EffectStateType.Invisibility,
	};

	/// <summary>
	/// Holds the four states of effectsNotVisibleToEnemyTeam plus Downed, Petrified and
	/// Untargetable. Untargetable is also listed in effectsBossHandSpawnableTarget, and Petrified
	/// recurs in several other groups below.
	/// </summary>
	public static readonly DataKeys.EffectStateType[] effectsNotTargetableByEnemies = new DataKeys.EffectStateType[] {
		DataKeys.EffectStateType.Stealthed,
		DataKeys.EffectStateType.Downed,
		DataKeys.EffectStateType.Petrified,
		DataKeys.EffectStateType.Invisible,
		DataKeys.EffectStateType.PVPStealthed,
		DataKeys.EffectStateType.Untargetable,
		DataKeys.EffectStateType.Invisibility,
	};

	/// <summary>
	/// Six states. Frozen and Petrified also sit in the damage, brittle and invincibility groups,
	/// and ActionPreventedInfinite also sits in effectsBossHandSpawnableTarget. Each array is a
	/// separate list, so a state's entries have to be found by searching all of them.
	/// </summary>
	public static readonly DataKeys.EffectStateType[] effectsPreventingAction = new DataKeys.EffectStateType[] {
		DataKeys.EffectStateType.Stunned,
		DataKeys.EffectStateType.Frozen,
		DataKeys.EffectStateType.StunSelf,
		DataKeys.EffectStateType.SummoningSickness,
		DataKeys.EffectStateType.Petrified,
		DataKeys.EffectStateType.ActionPreventedInfinite
	};

	/// <summary>
	/// Two invulnerability states, God and Petrified. Petrified therefore belongs to this group as
	/// well as to the action, targeting and invincibility groups.
	/// </summary>
	public static readonly DataKeys.EffectStateType[] effectsImmuneToDamage = new DataKeys.EffectStateType[] {
		DataKeys.EffectStateType.Invulnerable1,
		DataKeys.EffectStateType.Invulnerable3,
		DataKeys.EffectStateType.God,
		DataKeys.EffectStateType.Petrified,
	};

	/// <summary>
	/// Pairs the regular and the PVP variant of the confused state. ConfusedPermanentVisualOnly has
	/// a row in the settings table but is not part of this group.
	/// </summary>
	public static readonly DataKeys.EffectStateType[] effectsConfused = new DataKeys.EffectStateType[] {
		DataKeys.EffectStateType.Confused,
		DataKeys.EffectStateType.PVPConfused,
	};

	/// <summary>
	/// Pairs Tangled with TangledEnemy. In the settings table these two differ in duration, 1 turn
	/// against 2, and only Tangled sets clearOnNewLevel.
	/// </summary>
	public static readonly DataKeys.EffectStateType[] effectsTangled = new DataKeys.EffectStateType[] {
		DataKeys.EffectStateType.Tangled,
		DataKeys.EffectStateType.TangledEnemy,
	};

	/// <summary>
	/// The only array here typed on DataKeys.PieceType rather than EffectStateType. It holds six
	/// piece types, so it cannot be mixed up with the effect-state groups.
	/// </summary>
	public static readonly DataKeys.PieceType[] pieceTypesThatCanDie = new DataKeys.PieceType[] {
		DataKeys.PieceType.Player,
		DataKeys.PieceType.Creature, 
		DataKeys.PieceType.Bot,
		DataKeys.PieceType.Prop,
		DataKeys.PieceType.MagicWall,
		DataKeys.PieceType.Portal,
	};
	
	/// <summary>
	/// Single-member group holding Resilience. Its settings row gives a 2-turn duration ticking at
	/// EndTurn.
	/// </summary>
	public static readonly DataKeys.EffectStateType[] effectsPreventingHpToReachZero = new DataKeys.EffectStateType[] {
		DataKeys.EffectStateType.Resilience,
	};

	/// <summary>
	/// Frozen is the only member. The same state also appears in effectsPreventingAction and
	/// effectsBlockedByInvincibility.
	/// </summary>
	public static readonly DataKeys.EffectStateType[] effectsBrittle = new DataKeys.EffectStateType[] {
		DataKeys.EffectStateType.Frozen,
	};

	/// <summary>
	/// Groups the two Weaken variants. Their settings rows differ only in duration: 1 turn against
	/// 2.
	/// </summary>
	public static readonly DataKeys.EffectStateType[] effectsWeaken = new DataKeys.EffectStateType[] {
		DataKeys.EffectStateType.Weaken1Turn,
		DataKeys.EffectStateType.Weaken2Turns
	};

	/// <summary>
	/// Holds only AbilityBlocked. PVPAbilityBlocked, which has its own row in the settings table,
	/// is not in this group.
	/// </summary>
	public static readonly DataKeys.EffectStateType[] effectsPreventingSpellCasting = new DataKeys.EffectStateType[] {
		DataKeys.EffectStateType.AbilityBlocked,
	};

	/// <summary>
	/// Holds only Disoriented, whose settings row gives a 2-turn duration ticking at EndTurn.
	/// </summary>
	public static readonly DataKeys.EffectStateType[] effectsRemovedWhenTakingDamage = new DataKeys.EffectStateType[] {
		DataKeys.EffectStateType.Disoriented,
	};

	/// <summary>
	/// Holds only Overcharge. It is also the only settings row that sets counterAttackDirections
	/// and counterAttackDamage.
	/// </summary>
	public static readonly DataKeys.EffectStateType[] effectsCausingCounterDamage = new DataKeys.EffectStateType[] {
		DataKeys.EffectStateType.Overcharge,
	};

	/// <summary>
	/// Holds only Invisible. Invisible also appears in both visibility and targeting groups above.
	/// </summary>
	public static readonly DataKeys.EffectStateType[] effectsPreventingPieceGrab = new DataKeys.EffectStateType[] {
		DataKeys.EffectStateType.Invisible,
	};

	/// <summary>
	/// The largest effect-state group, with fourteen states. It includes the two Weaken variants,
	/// both Frozen and Stunned, and positive-sounding states such as Thorns and MagicShield.
	/// Nothing in the list itself depends on the order of its members.
	/// </summary>
	public static readonly DataKeys.EffectStateType[] effectsBlockedByInvincibility = new DataKeys.EffectStateType[] {
		DataKeys.EffectStateType.Frozen,
		DataKeys.EffectStateType.Stunned,
		DataKeys.EffectStateType.Confused,
		DataKeys.EffectStateType.CorruptedRage, 
		DataKeys.EffectStateType.Corruption,
		DataKeys.EffectStateType.Venom,
		DataKeys.EffectStateType.Wet,
		DataKeys.EffectStateType.Tangled,
		DataKeys.EffectStateType.Petrified,
		
		DataKeys.EffectStateType.Weaken1Turn,
		DataKeys.EffectStateType.Weaken2Turns,
		
		DataKeys.EffectStateType.Thorns,
		DataKeys.EffectStateType.Diseased,
		DataKeys.EffectStateType.MagicShield,
	};
	
	/// <summary>
	/// Three states. Untargetable is shared with effectsNotTargetableByEnemies,
	/// ActionPreventedInfinite is shared with effectsPreventingAction, and BossHandSpawnableTarget
	/// is shared with effectsRevealed.
	/// </summary>
	public static readonly DataKeys.EffectStateType[] effectsBossHandSpawnableTarget = new DataKeys.EffectStateType[] {
		DataKeys.EffectStateType.Untargetable,
		DataKeys.EffectStateType.BossHandSpawnableTarget,
		DataKeys.EffectStateType.ActionPreventedInfinite,
	};
	
	/// <summary>
	/// Revealed and PVPRevealed, plus BossHandSpawnableTarget, which also belongs to the group just
	/// above.
	/// </summary>
	public static readonly DataKeys.EffectStateType[] effectsRevealed = new DataKeys.EffectStateType[] {
		DataKeys.EffectStateType.Revealed,
		DataKeys.EffectStateType.BossHandSpawnableTarget,
		DataKeys.EffectStateType.PVPRevealed,
	};
	
	/// <summary>
	/// Pairs Deflect with DeflectionBarrier. Both settings rows give 3 turns, no stacking, ticking
	/// at StartTurn.
	/// </summary>
	public static readonly DataKeys.EffectStateType[] effectsDeflect = new DataKeys.EffectStateType[] {
		DataKeys.EffectStateType.Deflect,
		DataKeys.EffectStateType.DeflectionBarrier,
	};

	/// <summary>
	/// Plain holder for the two strings that GetLocalizationFor resolves. Each call builds a new
	/// instance, so a caller may change one without affecting any other caller.
	/// </summary>
	public class StatusEffectLocalizationData {
		/// <summary>
		/// Text found under the StatusEffects/&lt;name&gt;/Title key.
		/// </summary>
		public string title;
		/// <summary>
		/// Text found under the StatusEffects/&lt;name&gt;/Description key.
		/// </summary>
		public string description;
	}

	/// <summary>
	/// Per-state settings, reachable only through GetConfigFor. That method returns the first row
	/// whose effectStateType matches, so if a state were listed twice the later row would never be
	/// read. A state with no row makes it throw. Fields left out of an initializer keep whatever
	/// default Types.StatusEffectData gives them; for example, TownBossEngaging and MarkOfVerga set
	/// no durationTurns, and HealingPowder sets healPerTurn but not damagePerTurn. Only Torch and
	/// TorchPlayer set stacks to true. Only MinionLevelBoost (applyAfterDissipate) and
	/// RespawnCounter (useOnDissipate) name another key. Only Venom sets killOnExpire.
	/// </summary>
	private static readonly Types.StatusEffectData[] effectsConfig = {
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Diseased, durationTurns = 3, damagePerTurn = 1, stacks = false, tickWhen = TickWhen.EndTurn, clearOnNewLevel = true },
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Weaken1Turn, durationTurns = 1, damagePerTurn = 0, stacks = false, clearOnNewLevel = true, tickWhen = TickWhen.EndTurn },
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Key, durationTurns = 999, damagePerTurn = 0, stacks = false, clearOnNewLevel = true, tickWhen = TickWhen.Never },
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Locked, durationTurns = 999, damagePerTurn = 0, stacks = false, tickWhen = TickWhen.Never },
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Stunned, durationTurns = 1, damagePerTurn = 0, stacks = false, clearOnNewLevel = true , tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.SummoningSickness, durationTurns = 1, damagePerTurn = 0, stacks = false , tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.StunSelf, durationTurns = 2, damagePerTurn = 0, stacks = false , tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Frozen, durationTurns = 1, damagePerTurn = 0, stacks = false, clearOnNewLevel = true , tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Stealthed, durationTurns = 3, damagePerTurn = 0, stacks = false, clearOnNewLevel = false, tickWhen = TickWhen.DelayedStartTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Invulnerable3, durationTurns = 3, damagePerTurn = 0, stacks = false, clearOnNewLevel = false, tickWhen = TickWhen.StartTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Invulnerable1, durationTurns = 1, damagePerTurn = 0, stacks = false, clearOnNewLevel = false, tickWhen = TickWhen.StartTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.MagicShield, durationTurns = 3, damagePerTurn = 0, stacks = false, clearOnNewLevel = false, tickWhen = TickWhen.StartTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.MagicShield1, durationTurns = 1, damagePerTurn = 0, stacks = false, clearOnNewLevel = false, tickWhen = TickWhen.StartTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.God, durationTurns = 99, damagePerTurn = 0, stacks = false, clearOnNewLevel = true, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.MarkOfAvalon, durationTurns = 3, damagePerTurn = 0, stacks = false, clearOnNewLevel = true, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Downed, durationTurns = 3, damagePerTurn = 0, stacks = false, clearOnNewLevel = true, tickWhen = TickWhen.StartTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.It, durationTurns = 2, damagePerTurn = 0, stacks = false, clearOnNewLevel = true, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Heal, durationTurns = 0, damagePerTurn = 0, stacks = false, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Blinded, durationTurns = 1, damagePerTurn = 0, stacks = false, clearOnNewLevel = true, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Confused, durationTurns = 3, damagePerTurn = 0, stacks = false, clearOnNewLevel = false, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.ConfusedPermanentVisualOnly, durationTurns = 999, damagePerTurn = 0, stacks = false, clearOnNewLevel = false, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Panic, durationTurns = 2, damagePerTurn = 0, stacks = false, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.StrengthInNumbers, durationTurns = 999, damagePerTurn = 0, stacks = false, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Aggroed, durationTurns = 3, damagePerTurn = 0, stacks = false, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.AbilityBuildUp, durationTurns = 2, damagePerTurn = 0, stacks = false, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.ChargeUp, durationTurns = 1, damagePerTurn = 0, stacks = false, tickWhen = TickWhen.StartTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Tangled, durationTurns = 1, damagePerTurn = 0, stacks = false, clearOnNewLevel = true, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.TangledEnemy, durationTurns = 2, damagePerTurn = 0, stacks = false, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.SpawnBuildUp, durationTurns = 3, damagePerTurn = 0, stacks = false, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Revealed, durationTurns = 999, damagePerTurn = 0, stacks = false, clearOnNewLevel = true, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.DefeatNearbyEnemy, durationTurns = 999, damagePerTurn = 0, stacks = false, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.DefeatNearbyEnemiesExit, durationTurns = 999, damagePerTurn = 0, stacks = false, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.KeyEndChest, durationTurns = 999, damagePerTurn = 0, stacks = false, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.UnitLeader, durationTurns = 999, damagePerTurn = 0, stacks = false, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.AIDirectorAmbientEnemy, durationTurns = 999, damagePerTurn = 0, stacks = false, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.SelfDestruct, durationTurns = 10, damagePerTurn = 0, stacks = false, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Berserk, durationTurns = 999, damagePerTurn = 0, stacks = false, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.PlayerBerserk, durationTurns = 999, damagePerTurn = 0, stacks = false, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Antidote, durationTurns = 9, damagePerTurn = 0, stacks = false, clearOnNewLevel = false, tickWhen = TickWhen.StartTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Frenzy, durationTurns = 3, damagePerTurn = 0 , stacks = false, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.FrenzyTarget, durationTurns = 3, damagePerTurn = 0 , stacks = false, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Torch, durationTurns = 9, damagePerTurn = 0, stacks = true, clearOnNewLevel = true, tickWhen = TickWhen.StartTurn },
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.TorchPlayer, durationTurns = 9, damagePerTurn = 0, stacks = true, clearOnNewLevel = false, tickWhen = TickWhen.StartTurn },
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.StolenGold, durationTurns = 999, damagePerTurn = 0, stacks = false, clearOnNewLevel = true, tickWhen = TickWhen.Never },
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.StolenCard, durationTurns = 999, damagePerTurn = 0, stacks = false, clearOnNewLevel = true, tickWhen = TickWhen.Never },
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Petrified, durationTurns = 2, damagePerTurn = 0, stacks = false, clearOnNewLevel = true, tickWhen = TickWhen.StartTurn },
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.HealingPowder, durationTurns = 3, healPerTurn = 1, stacks = false, clearOnNewLevel = false, tickWhen = TickWhen.StartTurn },
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Enraged, durationTurns = 1, damagePerTurn = 0, stacks = false, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Rally, durationTurns = 1, damagePerTurn = 0, stacks = false, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.BattleSong, durationTurns = 3, damagePerTurn = 0, stacks = false, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.HealingSong, durationTurns = 3, healPerTurn = 2, stacks = false, tickWhen = TickWhen.StartTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Resilience, durationTurns = 2, stacks = false, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Wet, durationTurns = 3, stacks = false, tickWhen = TickWhen.StartTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Thorns, durationTurns = 2, stacks = false, tickWhen = TickWhen.StartTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Recovery, durationTurns = 3, stacks = false, healPerTurn = 2, tickWhen = TickWhen.StartTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.AbilityBlocked, durationTurns = 3, stacks = false, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Disoriented, durationTurns = 2, stacks = false, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Courageous, durationTurns = 4, stacks = false, tickWhen = TickWhen.StartTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Heroic, durationTurns = 4, stacks = false, tickWhen = TickWhen.StartTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Fearless, durationTurns = 4, stacks = false, tickWhen = TickWhen.StartTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.PlayerPanic, durationTurns = 1, damagePerTurn = 0, stacks = false, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.ForestEndLevelChestHalfOpened, durationTurns = 999, damagePerTurn = 0, stacks = false, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Bleeding1, durationTurns = 3, damagePerTurn = 1, stacks = false, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Bleeding2, durationTurns = 3, damagePerTurn = 2, stacks = false, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Bleeding3, durationTurns = 3, damagePerTurn = 3, stacks = false, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Flying, durationTurns = 999, damagePerTurn = 0, stacks = false, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Venom, durationTurns = 5, damagePerTurn = 0, stacks = false, tickWhen = TickWhen.EndTurn, killOnExpire = true},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Untargetable, durationTurns = 999, tickWhen = TickWhen.StartTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Luck, durationTurns = 999, damagePerTurn = 0, stacks = false, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.ExtraAction, durationTurns = 3, stacks = false, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.FireImmunity, durationTurns = 9, stacks = false, tickWhen = TickWhen.StartTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.IceImmunity, durationTurns = 9, stacks = false, tickWhen = TickWhen.StartTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.ExtraEnergy, durationTurns = 3, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.WizardDoppelganger, durationTurns = 999, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Corruption, durationTurns = 3, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.SpellPower, durationTurns = 999, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Overcharge, durationTurns = 3, tickWhen = TickWhen.StartTurn, counterAttackDirections = 255, counterAttackDamage = 1},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Discharge, clearOnNewLevel = true, durationTurns = 1, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Invisible, durationTurns = 999, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.MinionSummoned, durationTurns = 999, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.ScorpionFrenzyTarget, durationTurns = 3, stacks = false, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Deflect, durationTurns = 3, stacks = false, tickWhen = TickWhen.StartTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Portal, durationTurns = 3, stacks = false, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.MinionLevel1, durationTurns = 999, tickWhen = TickWhen.Never, clearOnNewLevel = false, stacks = false},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.MinionLevel2, durationTurns = 999, healthBoost = 2, tickWhen = TickWhen.Never, clearOnNewLevel = false, stacks = false},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.MinionLevel3, durationTurns = 999, healthBoost = 5, tickWhen = TickWhen.Never, clearOnNewLevel = false, stacks = false},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.MinionLevelBoost, durationTurns = 3, healthBoost = 10, tickWhen = TickWhen.EndTurn, clearOnNewLevel = false, stacks = false, applyAfterDissipate = DataKeys.EffectStateType.MinionLevel3},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.ExposeEnergy, durationTurns = 2, tickWhen = TickWhen.EndTurn, stacks = false},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.CanaHunting, durationTurns = 999, tickWhen = TickWhen.Never, clearOnNewLevel = true, stacks = false},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.CanaStay, durationTurns = 999, tickWhen = TickWhen.Never, clearOnNewLevel = true, stacks = false},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.RespawnCounter, durationTurns = 2, tickWhen = TickWhen.StartTurn, stacks = false, clearOnNewLevel = false, useOnDissipate = DataKeys.AbilityType.RespawnReset},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.RessurectAfterTurns, durationTurns = 3, tickWhen = TickWhen.StartTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.CorruptedRage, durationTurns = 3, stacks = false, clearOnNewLevel = true, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Netted, durationTurns = 3,  stacks= false, clearOnNewLevel = true, tickWhen = TickWhen.EndTurn },
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.TownBossThrone, durationTurns = 3, stacks = false, clearOnNewLevel = true, tickWhen = TickWhen.StartTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.TownBossEngaging, stacks = false, clearOnNewLevel = true, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.TownBossHP20, durationTurns = 999, stacks = false, clearOnNewLevel = true, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.TownBossHP40, durationTurns = 999, stacks = false, clearOnNewLevel = true, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.TownBossHP50, durationTurns = 999, stacks = false, clearOnNewLevel = true, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.TownBossHP60, durationTurns = 999, stacks = false, clearOnNewLevel = true, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.TownBossHP80, durationTurns = 999, stacks = false, clearOnNewLevel = true, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.PVPHuntersMark, durationTurns = 2, damagePerTurn = 0, stacks = false, clearOnNewLevel = true, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.PVPConfused, durationTurns = 3, damagePerTurn = 0, stacks = false, clearOnNewLevel = false, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.PVPStealthed, durationTurns = 2, damagePerTurn = 0, stacks = false, clearOnNewLevel = false, tickWhen = TickWhen.StartTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.BossHandIdleState, durationTurns = 999, stacks = false, clearOnNewLevel = false, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.BossHandChargeState, durationTurns = 999, stacks = false, clearOnNewLevel = false, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.BossHandSmashState, durationTurns = 999, stacks = false, clearOnNewLevel = false, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.BossHandOnGroundState, durationTurns = 999, stacks = false, clearOnNewLevel = false, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.BossHandHealState, durationTurns = 999, stacks = false, clearOnNewLevel = false, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.KingShockwaveCharge, durationTurns = 2, tickWhen = TickWhen.EndTurn, stacks = false, clearOnNewLevel = true},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.MarkOfVerga, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.ElvenSummonerCycleCounter, durationTurns = 1, tickWhen = TickWhen.Never, stacks = false, clearOnNewLevel = false},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.SummoningRiftSpawn, durationTurns = 2, damagePerTurn = 0, stacks = false, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.BossHandSpawnableTarget, durationTurns = 999, stacks = false, clearOnNewLevel = false, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.ActionPreventedInfinite, durationTurns = 999, stacks = false, clearOnNewLevel = false, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.ElvenSummonerEscapeTimer, durationTurns = 1, tickWhen = TickWhen.Never, stacks = false, clearOnNewLevel = false},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Invisibility, durationTurns = 3, damagePerTurn = 0, stacks = false, clearOnNewLevel = false, tickWhen = TickWhen.StartTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.SpawnedFromSummoningRift, durationTurns = 999, damagePerTurn = 0, stacks = false, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.HasExplodingLamp, durationTurns = 999, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.UsedHookThisTurn, clearOnNewLevel = true, durationTurns = 1, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.BossHandsDeathCooldown, durationTurns = 3, tickWhen = TickWhen.StartTurn, stacks = false},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.UnitSpawnCounter, durationTurns = 1, tickWhen = TickWhen.Never, stacks = false, clearOnNewLevel = false},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.Weaken2Turns, durationTurns = 2, clearOnNewLevel = true, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.ElvenHand1RespawnCooldown, durationTurns = 3, tickWhen = TickWhen.StartTurn, stacks = false},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.ElvenHand2RespawnCooldown, durationTurns = 3, tickWhen = TickWhen.StartTurn, stacks = false},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.ElvenHand3RespawnCooldown, durationTurns = 3, tickWhen = TickWhen.StartTurn, stacks = false},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.ElvenHand4RespawnCooldown, durationTurns = 3, tickWhen = TickWhen.StartTurn, stacks = false},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.HandsActivated, durationTurns = 999, tickWhen = TickWhen.Never, stacks = false},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.BerserkHandsActivated, durationTurns = 999, tickWhen = TickWhen.Never, stacks = false},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.DeflectionBarrier, durationTurns = 3, stacks = false, tickWhen = TickWhen.StartTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.GrappledByTotem, durationTurns = 999, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.SuddenDeath, durationTurns = 99, damagePerTurn = 0, stacks = false, clearOnNewLevel = false, tickWhen = TickWhen.Never},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.PVPRevealed, durationTurns = 2, damagePerTurn = 0, stacks = false, clearOnNewLevel = true, tickWhen = TickWhen.EndTurn},
		new Types.StatusEffectData { effectStateType = DataKeys.EffectStateType.PVPAbilityBlocked, durationTurns = 2, tickWhen = TickWhen.EndTurn, stacks = false},
	};

	/// <summary>
	/// First segment of every key built by GetTitleKey and GetDescriptionKey.
	/// </summary>
	private const string localizationTabName = "StatusEffects";
	/// <summary>
	/// Last segment of title keys.
	/// </summary>
	private const string localizationTitle = "Title";
	/// <summary>
	/// Last segment of description keys.
	/// </summary>
	private const string localizationDescription = "Description";
	/// <summary>
	/// Full key that is passed straight to Localize rather than built from the segments above. Its
	/// localized text serves as the format template in GetLocalizedImmuneToString, so the text must
	/// use placeholder {0} and nothing beyond it.
	/// </summary>
	private const string immuneToLocalizationKey = "Ui/pieceUi/notification/immuneTo";
	/// <summary>
	/// Full key used as is by GetLocalizedImmunitiesString. It carries no per-effect segment.
	/// </summary>
	private const string immunitiesLocalizationKey = "Ui/pieceUi/info/immunitiesTitle";

	/// <summary>
	/// Linear scan over effectsConfig that compares enum values, so the cost grows with the table
	/// and the first matching row wins. There is no null or try-style result: a state without a row
	/// always reaches the throw.
	/// </summary>
	public static Types.StatusEffectData GetConfigFor(DataKeys.EffectStateType type) {
		for (int i = 0; i < effectsConfig.Length; i++) {
			if (effectsConfig[i].effectStateType == type) {
				return effectsConfig[i];
			}
		}

		// Plain System.Exception whose message ends with the enum's ToString. For a state that is
		// a named member, that is its name. For a value with no named member, it is the number, so
		// a cast value such as 12345 gives "Could not find config for 12345". Callers that only
		// probe for optional states have to catch this exception.
		throw new Exception("Could not find config for " + type.ToString());
	}

	/// <summary>
	/// Resolves title and description together, and converts the enum to its name only once for
	/// both keys. The result matches calling GetLocalizedTitle and GetLocalizedDescription
	/// separately, but each call allocates a new StatusEffectLocalizationData.
	/// </summary>
	public static StatusEffectLocalizationData GetLocalizationFor(DataKeys.EffectStateType type) {
		// Enum.GetName returns null for a value that is not a named member. The string
		// concatenation in the key builders then treats that null as empty, which gives keys like
		// StatusEffects//Title.
		string statusEffectName = GetStatusEffectName(type);
		string titleKey = GetTitleKey(statusEffectName);
		string descriptionKey = GetDescriptionKey(statusEffectName);
		StatusEffectLocalizationData localization = new StatusEffectLocalizationData {
			title = Localize(titleKey),
			description = Localize(descriptionKey)
		};

		return localization;
	}
	
	/// <summary>
	/// Single-string form of GetLocalizationFor's title half, using the same key path.
	/// GetLocalizedImmuneToString reuses it to fill its template.
	/// </summary>
	public static string GetLocalizedTitle(DataKeys.EffectStateType type) {
		return Localize(GetTitleKey(GetStatusEffectName(type)));
	}
	
	/// <summary>
	/// Single-string form of GetLocalizationFor's description half, using the same key path.
	/// </summary>
	public static string GetLocalizedDescription(DataKeys.EffectStateType type) {
		return Localize(GetDescriptionKey(GetStatusEffectName(type)));
	}
	
	/// <summary>
	/// Fixed-key lookup with no per-effect part. The result depends only on the current Locale.
	/// </summary>
	public static string GetLocalizedImmunitiesString() {
		return Localize(immunitiesLocalizationKey);
	}
	
	/// <summary>
	/// Two lookups, then substitution: first the template under immuneToLocalizationKey, then the
	/// effect's title through the usual StatusEffects/&lt;name&gt;/Title path.
	/// </summary>
	public static string GetLocalizedImmuneToString(DataKeys.EffectStateType immuneToStatusEffect) {
		string immuneToString = Localize(immuneToLocalizationKey);
		string statusEffectName = GetLocalizedTitle(immuneToStatusEffect);

		// string.Format puts the title at {0}. If the template were "Immune to {0}" and the
		// Stunned title resolved to "Stunned", the result would be "Immune to Stunned". A template
		// with no {0} drops the title. A template that uses {1} or has unbalanced braces makes
		// string.Format throw a FormatException.
		return string.Format(immuneToString, statusEffectName);
	}
	
	/// <summary>
	/// Single point through which every public localization method reads text. Nothing is cached in
	/// this class, so each call returns whatever Locale gives for the key at that moment.
	/// </summary>
	private static string Localize(string key) { 
		// Reads Singleton<Locale>.Instance on every call rather than keeping a reference. How a
		// missing key is handled is up to Locale.GetString.
		return Singleton<Locale>.Instance.GetString(key);
	}
	
	/// <summary>
	/// The key segment is exactly the C# member name, so renaming an EffectStateType member changes
	/// its localization keys even though GetConfigFor, which compares values, is unaffected. When
	/// two member names share one value, GetName returns only one of them.
	/// </summary>
	private static string GetStatusEffectName(DataKeys.EffectStateType type) {
		return Enum.GetName(typeof(DataKeys.EffectStateType), type);
	}
	
	/// <summary>
	/// For Stunned this builds "StatusEffects/Stunned/Title".
	/// </summary>
	private static string GetTitleKey(string statusEffectName) {
		return localizationTabName + "/" + statusEffectName + "/" + localizationTitle;
	}
	
	/// <summary>
	/// For Stunned this builds "StatusEffects/Stunned/Description". It differs from GetTitleKey
	/// only in the last segment.
	/// </summary>
	private static string GetDescriptionKey(string statusEffectName) {
		return localizationTabName + "/" + statusEffectName + "/" + localizationDescription;
	}

	/// <summary>
	/// Stored in each settings row's tickWhen field. The members have the implicit values StartTurn
	/// = 0, EndTurn = 1, Never = 2 and DelayedStartTurn = 3. Inserting a member anywhere but at the
	/// end would shift the numbers of the members after it.
	/// </summary>
	public enum TickWhen {
		/// <summary>
		/// Used by rows such as Invulnerable1, Petrified and the three healing rows.
		/// </summary>
		StartTurn,
		/// <summary>
		/// The most common choice in the table, used for example by Diseased, the Bleeding rows and
		/// Venom.
		/// </summary>
		EndTurn,
		/// <summary>
		/// Paired in the table with a range of durations: 999 for most rows, 99 for God and
		/// SuddenDeath, 10 for SelfDestruct and 1 for the ElvenSummoner and UnitSpawnCounter rows.
		/// </summary>
		Never,
		/// <summary>
		/// Only Stealthed uses this value in the settings table.
		/// </summary>
		DelayedStartTurn
	}
}
