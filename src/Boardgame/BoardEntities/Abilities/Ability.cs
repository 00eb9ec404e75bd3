/*
 * Holds one ability's inspector settings (targeting, damage, heal, area of effect, spawning and
 * enemy-AI tuning) and turns a use of it into a playable sequence. Start collects the
 * AbilitySequenceBuilder components under this object and builds the normal area and, optionally,
 * a crit area. CreateMoveSet decides which tiles the caster may place the ability on.
 * CreateAreaOfEffect expands the chosen tile into the affected tiles. CreateAbilitySequence finds
 * the pieces in that area, builds a Damage through GenerateAttackDamage, and returns a
 * ParallelSequence of one setup node plus one node per builder. It reads the builders that Start
 * fills in, and CreateAreaOfEffect records its crit choice in the shared isCritting field.
 */
using System;
using System.Collections.Generic;
using RGEditor;
using Utils;
using Boardgame.Board;
using DataKeys;
using System.Linq;
using Boardgame.PrefabRegistries;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Data;
using Boardgame.GameplayEffects;
using Boardgame.Sequence;
using Boardgame.BoardgameActions;
using UnityEngine;
using UnityEngine.Serialization;

namespace Boardgame.BoardEntities.Abilities
{
    public class Ability : MonoBehaviour
    {
        [Header("----------------------------- GENERAL -----------------------------------------")]
        public AbilityKey abilityKey;

        [Tooltip("Used for special cases when we want something that looks like a card that cannot actually be played. For instance, the Barbarian's empty lamp slot.")]
        public bool cardIsUnplayable;

        [Tooltip("Used to force the card to the edge of the card hand, limiting the number of clicks required. Optimally only one such card should exist for each hero class.")]
        public bool hasCardHandSortingPriority;

        [Tooltip("Determines how often an enemy can use an ability. -1 is always")]
        [Header("Cooldown only affects enemies. -1 is no cooldown")]
        public int cooldown = -1;

        [Space(10)]
        [Header("Probability only affects enemies. 1 is always!")]
        [Range(0.0f, 1.0f)]
        [Tooltip("To be able to use this ability the enemy must get past a randomness check")]
        public float probability = 1.0f;

        [Space(10)]
        [Header("--------------------------- LOCALIZATION ---------------------------------------")]
        [Tooltip("Localized key for the title, if this ability is represented on a card or in some manual somewhere")]
        public string titleLocalizedKey = "";
        [Tooltip("Localized key for the description text, if this ability is represented on a card or in some manual somewhere")]
        public string descrLocalizedKey = "";


        /// <summary>
        /// Unity serializes a [Serializable] class field inline, so these five collections appear
        /// as one foldout under the sound header. Initializing the field with new keeps it non-null
        /// on a freshly added component.
        /// </summary>
        [Serializable]
        public class SoundTriggers
        {
            [SerializeField]
            public SoundTriggerCollection onUse;

            [SerializeField]
            public SoundTriggerCollection chargeUp;

            [SerializeField]
            public SoundTriggerCollection projectile;

            [SerializeField]
            public SoundTriggerCollection projectileHit;

            [SerializeField]
            public SoundTriggerCollection projectileHitArmor;
        }

        [Space(10)]
        [Header("------------------------------- SOUND ------------------------------------------")]
        public SoundTriggers soundTriggers = new SoundTriggers();

        [Space(10)]
        [Header("----------------------------- ANIMATION -----------------------------------------")]
        [Tooltip("Should caster turn to face the tile where we placed the ability before actually casting it?")]
        public bool faceTargetTile = true;
        [Tooltip("Animation trigger to invoke for this ability (optional)")]
        [SerializeField]
        private string defaultAnimation = "";
        [Tooltip("Animation trigger to invoke if ability result is a critical hit (optional)")]
        [SerializeField]
        private string criticalAnimation = "";

        [Header("----------------------------- ENEMY AI -----------------------------------------")]
        [Tooltip("This is used by enemy AI to describe the ability so it can randomize from several different of the same type.")]
        public AbilityAttribute[] abilityAttributes;
        
        [Tooltip("EnemyAI: Is ability only allowed if enemy is berserk? Or only allowed if NOT berserk?")]
        public BerserkModifier abilityBerserkModifier;

        public RGNullable<float> OVRD_PVP_probability;


        [Header("Enemy can only use this if it can see a player before first action")]
        public bool onlyIfCanSeePlayerAtStartOfTurn = false;

        [Tooltip("Should the animation be triggered on the target piece?")]
        public bool animateTarget = false;

        [Tooltip("If >0 we'll add a pause after [possible] rotation/movement before we execute the gameplay sequences")]
        public float pauseBeforeExecutingSequence = 0;

        /// <summary>
        /// A read-only view of the serialized areaOfEffectShape field further down. The field
        /// itself is also public.
        /// </summary>
        public AreaOfEffect.Shape AreaOfEffectShape => areaOfEffectShape;


        public PrefabRegistries.DiceType diceType;

        [Space(10)]
        [Header("------------------------------- DAMAGE -------------------------------------------")]
        public DamageMode damageMode = DamageMode.NoDamage;
        [SerializeField]
        public DamageTag[] damageTags;
        /// <summary>
        /// DrawIf only makes the struct read-only in the inspector when damageMode is not
        /// AbilityDamage. The values stay serialized either way.
        /// </summary>
        [DrawIf("damageMode", DamageMode.AbilityDamage, DrawIfAttribute.DisablingType.ReadOnly)]
        public AbilityDamage abilityDamage;
        [Space]
        public int stealthBonusDamage = 0;
        public bool muteTextOutputIfZeroDamage = false;
        /// <summary>
        /// FormerlySerializedAs lets Unity load values saved under the older field name into this
        /// field.
        /// </summary>
        [FormerlySerializedAs("enableSpellPowerBonus")]
        public bool enableMagicBonus;
        public bool enableWeakenPenalty = true;
        public bool enableStrengthBonus = true;
        public bool enableBackstabBonus;
        public bool dealExtraDamageToCorruption = false;
        public bool dealExtraDamageOnFrozenTargets = true;
        /// <summary>
        /// A flags enum, so the inspector lets several CanBeDeflected bits be combined into one
        /// value.
        /// </summary>
        [DrawAsFlags]
        [Tooltip("Whether the Deflect status effect blocks this ability")]
        public CanBeDeflected isDeflectable;
        public bool isBlockable = true;
        [RGEditor.ConditionalField("dealExtraDamageToCorruption", null, true)]
        public int extraCorruptionDamage = 3;
        [Tooltip("How far away from the caster you are allowed to place the card")]
        public int maxRange = 10;
        public Board.TileEffect addTileEffectToTile = Board.TileEffect.None;
        public float addTileEffectProbabilityPerTile = 1f;
        [Range(0.0f, 1.0f)]
        public float applyAndDisableTargetEffectsProbability = 1f;
        [Tooltip("If the caster has Stealthed statusEffect, will it dissipate when using this ability?")]
        public bool breaksStealth = true;
        [Tooltip("If the target has Stealthed statusEffect, will it dissipate when using this ability?")]
        [SerializeField]
        private bool breaksTargetStealth = true;
        [Tooltip("Some abilities does not cost an action - potions for example.")]
        public bool costActionPoint = true;

        public DamageAutoBalanceOptions DamageAutoBalance;

        [SerializeField]
        private CritFailType critFail = CritFailType.NoDamage;

        [Space(10)]
        [Header("------------------------------- HEAL -------------------------------------------")]
        public AbilityHeal abilityHeal;

        [Space(10)]
        [Header("------------------------------- TARGETING ------------------------------------------")]
        [FormerlySerializedAs("canTargetAnyTile")]
        [Tooltip("Special case where you can place an ability on any tile as long as it is marked as walkable. Teleport. Eye of avalon.")]
        public TargetingMode targetingMode;

        [Tooltip("Specify what team(s) that will be impacted")]
        [Header("MyTeam = same as user of ability, OpponentTeam = other team than user of ability, Teamless = no team (lamps)")]
        public List<TeamMode> validAbilityTeams;

        [Tooltip("This ability can only be placed on pieces with these pieceTypes")]
        public List<PieceType> validAbilityTargets;

        [Tooltip("This ability can be placed on an empty tile that has this specific TileEffect on it")]
        public Board.TileEffect[] validTileEffectTargets;

        [Tooltip("Piece types that cannot be targeted - a piece must be in validAbilityTargets and not this to be able to be targeted")]
        public List<PieceType> invalidAbilityTargets;

        [Tooltip("Can place ability on one self regardless of valid ability targets")]
        public bool mayTargetSelf = false;
        [Tooltip("Can ability be placed on a tile with no pieces on it?")]
        public bool mayTargetEmptyTiles = false;

        [Tooltip("Specifically for Warlock abilities that only target your own minion")]
        public bool targetsOnlyMinion = false;

        [Tooltip("Can only target enemies whose health is <=50%")]
        public bool targetsOnlyHalfHealthEnemy = false;

        [Tooltip("Do not allow this ability to be cast unless at least one piece is affected in the AOE")]
        public bool onlyAllowCastIfPiecesAffected;

        [Tooltip("Display healthbars on all creatures this ability can target when holding card")]
        public bool showHealthbarsOnTargets = false;

        [Tooltip("Specify what team(s) that will be impacted")]
        public List<TeamMode> validEffectTeams;

        [Tooltip("What piece types can be affected by the effect of the ability. Configures friendly fire for example.")]
        public List<PieceType> validEffectTargets;

        [Tooltip("Piece types that cannot be affected - a piece must be in validEffectTargets and not this to be able to be affected")]
        public List<PieceType> invalidEffectTargets;

        /// <summary>
        /// If the piece is downed and this is false, CreateMoveSet returns the move set before
        /// adding any tile.
        /// </summary>
        public bool usableWhenDowned = false;

        [Space(10)]
        [Header("--------------------------------- RANGE ------------------------------------------")]
        [Tooltip("This is only used for enemies right now to figure out if they are too close to their target")]
        public int minRange;

        [Tooltip("Use piece move range to get max range. Range is affected by Speed modifiers.")]
        public bool useMoveRange = false;

        public enum MovesCaster
        {
            No,
            VisibleTiles,
            MovementRange,
        }

        [Tooltip("Will this ability modify the position of the caster?")]
        public MovesCaster movesCaster = MovesCaster.No;

        [Space(10)]
        [Header("---------------------------------- AOE ---------------------------------------------")]
        [SerializeField]
        public AreaOfEffect.Shape areaOfEffectShape = AreaOfEffect.Shape.Circle;
        public int areaOfEffectRange = 0;
        /// <summary>
        /// Takes effect only with the Circle shape. Start builds a crit area only when this is
        /// above zero, and GetAreaOfEffectRange reports it after a crit area was used.
        /// </summary>
        public int areaOfEffectCritRange = 0;
        /// <summary>
        /// Set only by CreateAreaOfEffect: true when the crit area was used, false when the normal
        /// area was used. The local variable of the same name in CreateAbilitySequence hides this
        /// field.
        /// </summary>
        private bool isCritting = false;

        [Space(10)]
        [Header("---------------------------------- MISC ---------------------------------------------")]
        public bool onlyUsableWhenCharmed = false;

        public EffectStateType[] disableStatusesOnTarget;

        [Tooltip("Effect states applied to each defender")]
        public EffectStateType[] targetEffects;

        [Tooltip(
            "Do we apply a status effect do we remove on use? Intended for abilities with targets that are not self such as an lightning bolt removing the Overcharge status effect..")]
        public bool removesStatusEffectOnSelf;

        [DrawIf("removesStatusEffectOnSelf", true, DrawIfAttribute.DisablingType.DontDraw)]
        [Tooltip("What status effect do we remove on ourself on use?")]
        public EffectStateType effectRemovedOnSelf;

        [Tooltip(
            "Do we apply a status effect to ourself on use? Intended for abilities with targets that are not self such as an lightning bolt granting the user the Discharge status effect.")]
        public bool appliesEffectToSelf;

        [DrawIf("appliesEffectToSelf", true, DrawIfAttribute.DisablingType.DontDraw)]
        [Tooltip("What status effect do we apply to ourself on use?")]
        public EffectStateType effectAppliedToSelf;


        [Space(10)]
        [Tooltip("How far the Ability should push back an enemy")]
        public int pushbackTiles = 0;
        public bool ignitesGas = false;
        public bool empowersCorruption = false;
        public bool doesNotActivateOnDeathIfOverkilled = false;

        [Header("---------------------------------- CHANGES ON EFFECTS ---------------------------------------------")]

        [Tooltip("All status effects that prevents the ability from being used")]
        public List<EffectStateType> effectsPreventingUse;

        [Tooltip("All status effects that prevents the ability from being replenished")]
        public List<EffectStateType> effectsPreventingReplenished;

        [Tooltip("Does the ability change into a different ability when piece is under a certain status effect? Currently only card abilities only")]
        public bool effectsChangesAbility;
        [Tooltip("Does the ability change if the status effect is currently affecting the piece or vice versa?")]
        [DrawIf("effectsChangesAbility", true, DrawIfAttribute.DisablingType.DontDraw)]
        public bool abilityChangeWhenEffectIsActive = false;

        [Tooltip("When the ability is changed due to effectsChangesAbility, true if the card should be immediately available, false if it should be DisabledByCooldown")]
        [DrawIf("effectsChangesAbility", true, DrawIfAttribute.DisablingType.DontDraw)]
        public bool effectsChangesAbilityIsAvailableImmediately = false;

        [DrawIf("effectsChangesAbility", true, DrawIfAttribute.DisablingType.DontDraw)]
        public EffectStateType effectTriggeringChange;
        [DrawIf("effectsChangesAbility", true, DrawIfAttribute.DisablingType.DontDraw)]
        public AbilityKey effectChangesAbilityTo;

        [Tooltip("How many turns after use it takes before it is usable again")]
        public int replenishCooldownAfterEffectsEnd = -1;

        public RGNullable<AbilityKey> replaceAbilityWhenObtained;

        [Header("-------------------------------- SPAWNING ---------------------------------------------")]
        [Tooltip("MyTeam = same as user of ability, OpponentTeam = other team than user of ability, Teamless = no team (lamps)")]
        public TeamMode spawnTeam;

        public enum SpawnMode
        {
            None,
            UsePieceToSpawn,
            PickRandomFromList,
        }

        public enum SpawnAmount
        {
            SinglePiece,
            RandomAmount,
        }

        public enum SpawnDistanceStrategy
        {
            ClosestFreeTile,
            RandomWithinRange,
        }


        /// <summary>
        /// Holds the SpawnMode even though it is named usePieceToSpawn. The DrawIf attributes on
        /// pieceToSpawn and randomPieceList refer to it by this name, and FormerlySerializedAs
        /// keeps data saved as spawnMode.
        /// </summary>
        [FormerlySerializedAs("spawnMode")]
        public SpawnMode usePieceToSpawn;
        [DrawIf("usePieceToSpawn", SpawnMode.UsePieceToSpawn, DrawIfAttribute.DisablingType.DontDraw)]
        public BoardPieceId pieceToSpawn;

        [DrawIf("usePieceToSpawn", SpawnMode.PickRandomFromList, DrawIfAttribute.DisablingType.DontDraw)]
        public BoardPieceId[] randomPieceList;
        
        /// <summary>
        /// The DrawIf condition names spawnAmount, which is declared further down. The attribute
        /// resolves the field by name, so declaration order does not matter.
        /// </summary>
        [Tooltip("In seconds, should probably not be more than 0.1")]
        [DrawIf("spawnAmount", SpawnAmount.RandomAmount, DrawIfAttribute.DisablingType.DontDraw)]
        public float delayBetweenSpawns = 0.1f;
        
        /// <summary>
        /// FormerlySerializedAs keeps values saved under maxDistance.
        /// </summary>
        [FormerlySerializedAs("maxDistance")] public int spawnMaxDistance = 1;
        
        [FormerlySerializedAs("minAmount")]
        [DrawIf("spawnAmount", SpawnAmount.RandomAmount, DrawIfAttribute.DisablingType.ReadOnly)]
        public int spawnMinAmount = 1;
        [FormerlySerializedAs("maxAmount")]
        [DrawIf("spawnAmount", SpawnAmount.RandomAmount, DrawIfAttribute.DisablingType.ReadOnly)]
        public int spawnMaxAmount = 1;
        
        [Tooltip("Use the same player id on the piece as the one performing the ability")]
        public bool useSamePlayerIdAsPerformer = false;
        [Tooltip("Copy the inventory of the performing piece into this")]
        public bool copyInventoryFromPerformer;
        [Tooltip("Add these abilities to the inventory of the spawned piece")]
        public List<AbilityKey> inventoryItems;
        
        public bool skipPieceSpawnIfAlreadyExists;
        
        [Tooltip("Sets the piece.pieceAI.memory.AssociatedPiece on the spawned piece to the caster piece - e.g. sets minion owner to warlock")]
        public bool setSpawnedAssociatedPiece;
        
        [Tooltip("How many turns it takes from declaring a spawn is happening until it happens in SpawnBuildUpBehaviour. -1 reverts to default value.")]
        public int spawnBuildUpTimeOverride = -1;

        public bool useRandomRotation = true;
        public bool useBloodhoundOnSpawnedUnit = true;
        public bool wakeUpOnSpawn = true;
        
        public PieceSpawnSettings.SpawnParticleEffect spawnVFX;

        [Space]
        public bool spawnFillAOE = false;
        /// <summary>
        /// DrawIf leaves this editable only while spawnFillAOE is false. When the AOE is filled,
        /// the field is shown read-only.
        /// </summary>
        [DrawIf("spawnFillAOE", false, DrawIfAttribute.DisablingType.ReadOnly)]
        public SpawnAmount spawnAmount;
        [DrawIf("spawnFillAOE", false, DrawIfAttribute.DisablingType.ReadOnly)]
        public SpawnDistanceStrategy spawnDistanceStrategy;
        public Color textOnHitColor;
        public float textOnHitDuration;

        [Space]
        public EffectStateType[] effectStatesTypeToApplyToSpawnedPiece;

        [FormerlySerializedAs("aliveForRounds")]
        public int spawnAliveForRounds;

        public float spawnProbabilityInFOW;

        public bool roundRotationToClosestCardinalDirection = false;

        public bool freeActionOnWakeUp = false;
        public bool despawnSummonerOnSummon = false;

        public float maxHealthMultiplier = 1f;

        [Space(10)]
        [Header("-------------------------------- TEXT ON HIT -------------------------------------------")]
        public string textOnHitLocalizedKey = "";

        /// <summary>
        /// Filled in Start and walked in array order by CreateAbilitySequence, with one sequence
        /// node requested from each builder.
        /// </summary>
        private AbilitySequenceBuilder[] abilitySequenceBuilders;

        /// <summary>
        /// Built in Start. While it is still null, CreateAreaOfEffect falls back to a move set
        /// around the epicentre tile alone.
        /// </summary>
        private AreaOfEffect areaOfEffect;
        /// <summary>
        /// Stays null unless the shape is Circle and areaOfEffectCritRange is above zero when Start
        /// runs.
        /// </summary>
        private AreaOfEffect areaOfEffectCrit;

        /// <summary>
        /// Unity stores enum fields by integer value, so inserting or reordering members changes
        /// what saved assets mean. The values run None = 0 through RangedAttack = 2, then
        /// CastSpellOnAllies = 4 up to TeleportAdvance = 11.
        /// </summary>
        public enum AbilityAttribute
        {
            None,
            MeleeAttack,
            RangedAttack,
            /// <summary>
            /// Fixed at 4, which leaves 3 unassigned. Every following member counts on from 5.
            /// </summary>
            CastSpellOnAllies = 4,
            ShouldConsiderAttackLamps,
            Buildup,
            TurretAbility,
            SpawnPiece,
            SpellAbility,
            UsableWhenAbilityBlocked,
            TeleportAdvance,
        }

        public enum DamageMode
        {
            PieceAttackDamage,
            AbilityDamage,
            NoDamage,
        }

        /// <summary>
        /// The damage all all victims in the AoE
        /// </summary>
        [Serializable]
        public struct AbilityDamage
        {
            public int targetDamage;
            public int splashDamage;

            public int critDamage;
            public int critSplashDamage;

            /// <summary>
            /// A critDamage of zero or less counts as unset, and targetDamage is returned whatever
            /// the roll. For example, target 3 and crit 0 give 3 either way, while target 3 and
            /// crit 5 give 5 on a crit and 3 otherwise.
            /// </summary>
            public int GetAbilityTargetDamage(bool isCrit)
            {
                if (critDamage <= 0)
                {
                    return targetDamage;
                }
                //else
                return (isCrit) ? critDamage : targetDamage;
            }

            /// <summary>
            /// Three cases. With both splash values unset, splash follows the target damage: target
            /// 4 and crit 6 give 4, or 6 on a crit. With only splashDamage set to 2, the result is
            /// 2 always. With critSplashDamage 3 and splashDamage 0, a crit gives 3 and a normal
            /// roll gives 0.
            /// </summary>
            public int GetAbilitySplashDamage(bool isCrit)
            {
                if (critSplashDamage <= 0 && splashDamage <= 0)
                {
                    return GetAbilityTargetDamage(isCrit); // No special splash damage set, use normal
                }
                //else
                if (critSplashDamage <= 0)
                {
                    return splashDamage; // Crit splash damage is not set, but normal splash damage is, use that at all times
                }
                //else
                return ((isCrit) ? critSplashDamage : splashDamage); // If crit splash damage is set, use it when crit is happening
            }
        }

        /// <summary>
        /// Whether the attack breaks target stealth.
        /// If true it means that a stealthed piece will be revealed when attacked
        /// </summary>
        public bool BreaksTargetStealth => breaksTargetStealth;

        /// <summary>
        /// The fields are private and serialized, so inspector data is read only through
        /// GetHealAmount, HealAllAllies and HasDownedOverride.
        /// </summary>
        [Serializable]
        public struct AbilityHeal
        {
            [SerializeField]
            private int healAmount;
            [SerializeField]
            private bool healAllAllies;
            [SerializeField]
            private bool overrideIfDowned;
            [SerializeField]
            [DrawIf("overrideIfDowned", true, DrawIfAttribute.DisablingType.DontDraw)]
            private int healAmountIfDowned;

            /// <summary>
            /// The downed amount is returned only when both the target is downed and
            /// overrideIfDowned is set. For example, healAmount 2 with an override of 5 gives 5 for
            /// a downed target and 2 otherwise.
            /// </summary>
            public int GetHealAmount(bool isTargetDowned = false)
            {
                if (!isTargetDowned || !overrideIfDowned)
                {
                    return healAmount;
                }

                return healAmountIfDowned;

            }
            public bool HealAllAllies => healAllAllies;
            public bool HasDownedOverride => overrideIfDowned;
        }

        /// <summary>
        /// Bit values 1, 2 and 4 can be combined, so 3 means deflectable and not consuming the
        /// Deflect status. No (0) means no bit is set.
        /// </summary>
        [Flags]
        public enum CanBeDeflected
        {
            No = 0,
            IsDeflectable = 1 << 0,
            DoesntConsumeDeflectStatus = 1 << 1,
            DeflectsDirectlyBackToCaster = 1 << 2,
        }

        /// <summary>
        /// The placement check. It uses the ability target lists and teams; IsValidEffect below
        /// passes the effect lists to the same static AreaOfEffect helper in the same argument
        /// order.
        /// </summary>
        public bool IsValidTarget(Piece defender, Team attackerTeam)
        {
            return AreaOfEffect.IsValidTarget(validAbilityTargets, invalidAbilityTargets, validAbilityTeams, defender, attackerTeam);
        }

        public bool IsValidEffect(Piece defender, Team attackerTeam)
        {
            return AreaOfEffect.IsValidTarget(validEffectTargets, invalidEffectTargets, validEffectTeams, defender, attackerTeam);
        }

        /// <summary>
        /// Unity calls Start once before the component's first update, so CreateAbilitySequence and
        /// CreateAreaOfEffect depend on it having run first.
        /// </summary>
        private void Start()
        {

            // Passing true includes inactive children, and GetComponentsInChildren also searches
            // this GameObject itself.
            this.abilitySequenceBuilders = this.gameObject.GetComponentsInChildren<AbilitySequenceBuilder>(true);
            if (this.abilitySequenceBuilders == null || this.abilitySequenceBuilders.Length == 0)
            {
                // Only logs; it does not stop. With an empty array, CreateAbilitySequence returns
                // just its setup node.
                Prototyping.RG.LogError($"Ability {this.gameObject.name} doesn't have any GameplayEffects");
            }

            // The effect lists, not the ability lists, decide who is caught in the area. The crit
            // area is built only for the Circle shape with a positive crit range. Any other setup
            // falls back to the normal area.
            areaOfEffect = new AreaOfEffect(areaOfEffectShape, validEffectTargets, invalidEffectTargets, areaOfEffectRange, validEffectTeams, 0);
            if (areaOfEffectCritRange > 0 && areaOfEffectShape == AreaOfEffect.Shape.Circle)
            {
                areaOfEffectCrit = new AreaOfEffect(areaOfEffectShape, validEffectTargets, invalidEffectTargets, areaOfEffectCritRange, validEffectTeams, 0);
            }

        }

        /// <summary>
        /// Both checks are LINQ Contains scans over the serialized abilityAttributes array.
        /// </summary>
        public bool IsSpell()
        {
            return abilityAttributes.Contains(AbilityAttribute.SpellAbility);
        }

        public bool IsUsableWhenAbilityBlocked()
        {
            return abilityAttributes.Contains(AbilityAttribute.UsableWhenAbilityBlocked);
        }

        /// <summary>
        /// Area, targets, damage and animation choice are all computed immediately when this is
        /// called. Audio, animation and status changes run later, when the returned sequence
        /// executes the setup node. The randomSeed goes both to audio and to the AbilityContext,
        /// and bounces are passed through untouched.
        /// </summary>
        public ParallelSequence CreateAbilitySequence(
            GameContext gameContext,
            Piece source,
            AbilityBounce[] bounces,
            IntPoint2D targetTile,
            int randomSeed,
            Dice.Outcome diceResult = Dice.Outcome.None
        )
        {
            ParallelSequence abilitySequence = new ParallelSequence();

            // Captured now so the log line in the setup node does not have to format the source
            // later.
            string sourceName = (source == null) ? "source=null" : source.ToString();

            // Only a Crit dice outcome selects the crit area. The default None, and every other
            // outcome, use the normal area.
            bool isCrit = (diceResult == Dice.Outcome.Crit);
            MoveSet area = this.CreateAreaOfEffect(targetTile, source.gridPos, gameContext.pieceAndTurnController, gameContext.boardModel, source.Team, isCrit);

            List<Piece> targetList = new List<Piece>();
            // Each tile in the area with a piece on it adds that piece, searching all pieces. The
            // first entry becomes the main target, so its order follows ForEachAction.
            area.ForEachAction((tile, actionType, distance) =>
            {
                Piece p = gameContext.pieceAndTurnController.FindPieceWithPosition(tile, PieceAndTurnController.SearchPiece.All);
                if (p != null)
                {
                    targetList.Add(p);
                }
            });

            Piece[] targets = targetList.ToArray();
            // Null when the area holds no piece. The animation then stays on the source, and
            // backstab is not checked.
            Piece mainTarget = (targets.Length > 0) ? targets[0] : null;

            var attackDamage = GenerateAttackDamage(source, mainTarget, diceResult, gameContext.boardModel, targets);

            // Comes from the Damage object, not from whether CreateAreaOfEffect picked the crit
            // area.
            bool isCritting = attackDamage.IsCritical;

            // AnimationTrigger: set the animation to use on the source piece or target piece
            string animationTrigger = string.Empty;
            float animationDuration = 0f;
            // Example: on a crit with criticalAnimation empty, this branch is skipped and the
            // fallback below assigns defaultAnimation.
            if (isCritting && !string.IsNullOrEmpty(criticalAnimation))
            {
                // do not wrap this inside if(<thisIsThePieceDoingTheCasting>) since actual piece that gets the animation can be the target instead
                animationTrigger = criticalAnimation;
            }

            if (string.IsNullOrEmpty(animationTrigger))
            {
                animationTrigger = defaultAnimation;
            }

            //Pick source or target piece for the animation
            Piece pieceToTriggerAnimation = source;
            if (animateTarget && mainTarget != null)
            {
                pieceToTriggerAnimation = mainTarget;
            }

            // The hit time is looked up on the piece that will actually animate, using the chosen
            // trigger. It is passed into AbilityContext for the builders.
            animationDuration = pieceToTriggerAnimation.GetPieceConfig().GetAnimationHitTime(animationTrigger); 

            // This lambda runs when the sequence runs, so the piece lookup on targetTile and the
            // stealth changes see the board as it is at that time.
            abilitySequence.AddSequence(new LambdaSequenceNode(() =>
            {
                Prototyping.RG.Log("General", sourceName + " use " + this.abilityKey + " on " + targetTile);

                MotherbrainAudio.OnPieceUseAbility(source, this, randomSeed);
                
                // Only animators that declare this float receive it. The value is the distance
                // from the source's min corner to the target tile.
                if (source.HasAnimationParameter("AttackRangedDistance"))
                {
                    source.SetAnimationFloat("AttackRangedDistance", 
                        IntPoint2D.Distance(source.gridPos.min, targetTile));
                }

                // Trigger animation only if the piece is not downed
                // Or if it's downed but the ability heals (e.g medic heal).
                if (ShouldPlayAnimationOnPiece(pieceToTriggerAnimation, animationTrigger))
                {
                    pieceToTriggerAnimation.TriggerPieceAnimation(animationTrigger);
                }

                // Both Stealthed and PVPStealthed are removed, whichever one the caster has.
                if (source != null && breaksStealth)
                {
                    source.effectSink.RemoveStatusEffect(EffectStateType.Stealthed);
                    source.effectSink.RemoveStatusEffect(EffectStateType.PVPStealthed);
                }
                if (source != null && removesStatusEffectOnSelf)
                {
                    source.effectSink.RemoveStatusEffect(effectRemovedOnSelf);
                }
                if (source != null && appliesEffectToSelf)
                {
                    source.effectSink.AddStatusEffect(effectAppliedToSelf, -1, true);
                }

                // Only the piece standing on targetTile is passed, and a null result there is
                // handled inside the helper.
                if (breaksTargetStealth)
                {
                    // A little hacky, but just reveal the target piece if it's hidden by Stealth SE
                    RevealIfStealthedAndOpposingTeam(gameContext.pieceAndTurnController.FindPieceWithPosition(targetTile, PieceAndTurnController.SearchPiece.All));
                }
            }));


            // One context is built and shared by every builder. It bundles the damage, source and
            // target array, bounces, area, hit time, seed and controllers.
            AbilityContext abilityContext = new AbilityContext(attackDamage, new Target(source), Target.CreateArray(targets), bounces, targetTile, area, animationDuration,
                    randomSeed, gameContext.pieceAndTurnController, gameContext.boardModel, gameContext.overkillController);

            // Construct gameplay effect for every AbilityEffect
            for (int iEffect = 0, effectCount = this.abilitySequenceBuilders.Length; iEffect < effectCount; ++iEffect)
            {
                ISequenceNode n = this.abilitySequenceBuilders[iEffect].BuildSequence(abilityContext, gameContext);
                if (n != null)
                {
                    // Sub-sequence with more sub-sub-sequences in the form of reactions
                    abilitySequence.AddSequence(n);
                }
            }

            return abilitySequence;
        }

        /// <summary>
        /// "Opposing" is judged against the local player's team from PlayerHub, not against the
        /// caster's team. When either stealth state is present, both removals are queued as
        /// serializable events rather than applied directly.
        /// </summary>
        private static void RevealIfStealthedAndOpposingTeam(Piece pieceAtTile)
        {
            if (pieceAtTile != null)
            {
                if (pieceAtTile.HasEffectState(EffectStateType.Stealthed) || pieceAtTile.HasEffectState(EffectStateType.PVPStealthed))
                {
                    if (pieceAtTile.Team != PlayerHub.GetPlayerTeam(PlayerHub.MyPlayerID))
                    {
                        SerializableEventQueue.GetInstance().SendEventRequest(new SerializableEvents.SerializableEventRemoveEffectState(pieceAtTile.networkID, EffectStateType.Stealthed));
                        SerializableEventQueue.GetInstance().SendEventRequest(new SerializableEvents.SerializableEventRemoveEffectState(pieceAtTile.networkID, EffectStateType.PVPStealthed));
                    }
                }
            }
        }

        /// <summary>
        /// The downed check uses the base heal amount from GetHealAmount(false). So healAmount 0
        /// with a downed override of 5 still skips the animation on a downed piece.
        /// </summary>
        private bool ShouldPlayAnimationOnPiece(Piece pieceToTriggerAnimation, string animationTrigger)
        {
            if (string.IsNullOrEmpty(animationTrigger))
            {
                return false;
            }
            return !pieceToTriggerAnimation.IsDowned() || this.abilityHeal.GetHealAmount(false) > 0;
        }

        /// <summary>
        /// Backstab is checked only for a rogue source with enableBackstabBonus set. Without a
        /// source or without targets, the Damage gets a null blocker list instead of an empty one.
        /// </summary>
        private Damage GenerateAttackDamage(Piece source, Piece mainTarget, Dice.Outcome diceResult, BoardModel boardModel, Piece[] targets)
        {

            bool isBackstab = false;
            if (source != null && source.IsRogue() && this.enableBackstabBonus)
            {
                isBackstab = IsBackstab(source, mainTarget, boardModel);
            }

            if (source != null && targets.Length > 0)
            {
                List<Piece> listOfPiecesWhoWillBlockFrontalAttacks = new List<Piece>();

                for (int i = 0; i < targets.Length; i++)
                {
                    // Enum.IsDefined compares the numeric value of boardPieceId, so a
                    // FrontBlockingPieces member must share its number with the matching
                    // BoardPieceId.
                    if (System.Enum.IsDefined(typeof(FrontBlockingPieces), (int)targets[i].boardPieceId))
                    {
                        if (this.IsBlockedFromFront(source, targets[i], boardModel) && this.isBlockable)
                        {
                            listOfPiecesWhoWillBlockFrontalAttacks.Add(targets[i]);
                        }
                    }
                }

                return new Damage(this, source, diceResult, isBackstab, listOfPiecesWhoWillBlockFrontalAttacks);
            }

            return new Damage(this, source, diceResult, isBackstab, null);
        }

        /// <summary>
        /// Only player attackers qualify, against defenders whose config allows backstab. The
        /// result is true when the attacker stands within 0.45π (81°) of directly behind the
        /// defender.
        /// </summary>
        protected bool IsBackstab(Piece attacker, Piece defender, BoardModel boardModel)
        {
            if (attacker == null || defender == null)
            {
                return false;
            }
            if (!attacker.IsPlayer())
            {
                return false;
            }
            if (!defender.GetPieceConfig().canBeBackstabbed)
            {
                return false;
            }

            var defenderGameObject = defender.GameObject;
            if (defenderGameObject == null)
            {
                return false;
            }
            // Despite its name, this vector points from the attacker to the defender. It lines up
            // with the defender's forward when the attacker is behind.
            Vector3 toAttacker = (defender.gridPos.GetWorldCenter(boardModel) - attacker.gridPos.GetWorldCenter(boardModel));
            Vector3 toFrontOfDefender = defenderGameObject.transform.forward;
            toFrontOfDefender.y = 0;
            Vector3 toAttackerNoHeight = new Vector3(toAttacker.x, 0f, toAttacker.z);
            // Example: an attacker straight behind gives an angle of 0 and counts, while one at
            // the side gives 90° and does not. If both centres coincide, the zero vector
            // normalizes to zero, the dot product is 0, and the angle is 90°.
            float shadowAttackAngle = Mathf.Acos(Vector3.Dot(toFrontOfDefender.normalized, toAttackerNoHeight.normalized));
            return (shadowAttackAngle < Mathf.PI * 0.45f);
        }

        /// <summary>
        /// The same test as IsBackstab with the defender's forward reversed. It is true when the
        /// attacker stands within 81° of directly in front of the defender.
        /// </summary>
        protected bool IsBlockedFromFront(Piece attacker, Piece defender, BoardModel boardModel)
        {
            if (attacker == null || defender == null)
            {
                return false;
            }

            var defenderGameObject = defender.GameObject;
            if (defenderGameObject == null)
            {
                return false;
            }

            var _ = attacker.gridPos;

            Vector3 toAttacker = (defender.gridPos.GetWorldCenter(boardModel) - attacker.gridPos.GetWorldCenter(boardModel));
            Vector3 toFrontOfDefender = defenderGameObject.transform.forward * -1;
            toFrontOfDefender.y = 0;
            Vector3 toAttackerNoHeight = new Vector3(toAttacker.x, 0f, toAttacker.z);
            float shadowAttackAngle = Mathf.Acos(Vector3.Dot(toFrontOfDefender.normalized, toAttackerNoHeight.normalized));
            return (shadowAttackAngle < Mathf.PI * 0.45f);
        }

        /// <summary>
        /// Moves are plain tiles, added with AddMove. Actions are Attack or Interact entries on
        /// tiles holding a piece. The branch is picked by targetingMode, and only the Standard
        /// branch uses targetMinRange.
        /// </summary>
        public MoveSet CreateMoveSet(Piece piece, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            VisibilityCalculator visibilityCalculator = new VisibilityCalculator();
            MoveSet moveSet = new MoveSet(piece.gridPos);

            // The serialized minRange field is used only for enemy
            // spacing. Targeting here always starts at 1, or at 0 when the ability can target
            // self.
            int targetMinRange = 1;
            if (useMoveRange)
            {
                maxRange = piece.GetMoveRange();
            }

            if (this.mayTargetSelf)
            {
                targetMinRange = 0;
            }
            if (piece.IsDowned() && !usableWhenDowned)
            {
                return moveSet;
            }


            // Every walkable tile that is not an entrance, at distance 0, with no range,
            // visibility or piece checks.
            if (this.targetingMode == TargetingMode.AnyTileOnTheBoard)
            {
                IntPoint2D grid = boardModel.GetGridDimension();
                for (int x = 0; x < grid.x; x++)
                {
                    for (int y = 0; y < grid.y; y++)
                    {
                        IntPoint2D p = new IntPoint2D(x, y);
                        if (boardModel.IsWalkable(new TileRect(p)) && !boardModel.IsEntrance(p))
                        {
                            TileRect p1 = new TileRect(p);
                            moveSet.AddMove(p1, 0);
                        }
                    }
                }
            }
            else if (this.targetingMode == TargetingMode.AnyTileInRange)
            {
                IntPoint2D grid = boardModel.GetGridDimension();
                for (int x = 0; x < grid.x; x++)
                {
                    for (int y = 0; y < grid.y; y++)
                    {
                        IntPoint2D p = new IntPoint2D(x, y);
                        IntPoint2D pFrom = piece.gridPos.min;
                        float distance = IntPoint2D.Distance(p, pFrom);
                        if (boardModel.IsWalkable(new TileRect(p)) && (distance < this.maxRange) && p != pFrom)
                        {
                            TileRect p1 = new TileRect(p);
                            moveSet.AddMove(p1, 0);
                        }
                    }
                }
            }
            else if (this.targetingMode == TargetingMode.MinionLineOfSight)
            {
                Piece minion = pieceAndTurnController.GetMinionForPiece(piece.networkID);
                if (minion == null || minion.CannotDoActionsThisTurn())
                {
                    return moveSet;
                }

                visibilityCalculator.SetupAndCalculate(boardModel.tileSet, minion.gridPos, pieceAndTurnController.GetVisionBlockingPieces(), this.maxRange, canSeeUphill: false);
                IntPoint2D grid = boardModel.GetGridDimension();

                var targetPoint = minion.gridPos.min;
                for (int x = 0, gridX = grid.x; x < gridX; x++)
                {
                    for (int y = 0, gridY = grid.y; y < gridY; y++)
                    {
                        var p = new IntPoint2D(x, y);
                        var distance = IntPoint2D.Distance(p, targetPoint);
                        var isWithinRange = distance < this.maxRange;
                        if (boardModel.IsWalkable(p) && isWithinRange && p != targetPoint &&
                            visibilityCalculator.IsVisible(p))
                        {
                            var otherPieceAtPos = pieceAndTurnController.FindPieceWithPosition(p);
                            // An occupied tile is kept only if its piece is a valid target for the
                            // minion's team.
                            if (otherPieceAtPos == null || this.IsValidTarget(otherPieceAtPos, minion.Team))
                            {
                                IntPoint2D[] bresenhamLine = IntPoint2D.Bresenhams(targetPoint, p);
                                bool hitWalls = false;
                                // Stops one short of the line's end, so every point except the
                                // target tile itself must be walkable.
                                for (int iLine = 0, lineLen = bresenhamLine.Length - 1; iLine < lineLen; ++iLine)
                                {
                                    if (!boardModel.IsWalkable(bresenhamLine[iLine]))
                                    {
                                        hitWalls = true;
                                        break;
                                    }
                                }
                                
                                if (!hitWalls)
                                {
                                    TileRect p1 = new TileRect(p);
                                    moveSet.AddMove(p1, 0);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Visibility is computed from the caster, limited to maxRange, and without seeing
                // uphill.
                visibilityCalculator.SetupAndCalculate(boardModel.tileSet, piece.gridPos, pieceAndTurnController.GetVisionBlockingPieces(), this.maxRange, canSeeUphill: false);
                foreach (var target in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All))
                {
                    //Validate if piece can be targeted
                    if (this.targetsOnlyMinion && !(target.boardPieceId == BoardPieceId.WarlockMinion && 
                        target.pieceAI.memory.HasAssociatedPiece && target.pieceAI.memory.AssociatedPiece == piece.networkID))
                    {
                        continue;
                    }
                    foreach (IntPoint2D point in target.gridPos.Points)
                    {
                        // A piece passes if it is the caster and self-targeting is allowed, if it
                        // is a valid target, or if it is not visible to the caster's team,
                        // whatever its type.
                        if ((this.mayTargetSelf && target == piece) || this.IsValidTarget(target, piece.Team) ||
                            !VisibilityHelper.IsVisibleByTeamConsideringStatusEffects(target, piece.Team))
                        {
                            if (!this.targetsOnlyHalfHealthEnemy || target.GetHealth() * 2 <= target.GetMaxHealth())
                            {
                                if (!target.Untargetable)
                                {
                                    int distance = visibilityCalculator.GetViewDistance(point);

                                    // Inclusive at both ends, unlike the strict test in the other
                                    // branches. For example, with maxRange 3, view distance 3
                                    // passes.
                                    if (distance >= targetMinRange && distance <= this.maxRange)
                                    {
                                        // A non-confused piece on the caster's team becomes an
                                        // Interact action, and only if it is not interactable or
                                        // its interactable accepts the caster. A confused
                                        // teammate, or any other team, becomes an Attack action.
                                        if (!target.IsConfused() && target.Team == piece.Team)
                                        {
                                            if (!target.IsInteractable() || target.GetInteractable().CanInteract(piece))
                                            {
                                                moveSet.AddAction(point, ActionType.Interact, distance);
                                            }
                                        }
                                        else
                                        {
                                            moveSet.AddAction(point, ActionType.Attack, distance);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (this.targetsOnlyMinion)
                {
                    return moveSet;
                }

                // Adds every visible walkable tile that is neither already an action nor occupied
                // by a piece, as a move at its view distance.
                visibilityCalculator.ForEachVisible((visibleTile, distance) =>
                {
                    if (boardModel.IsWalkable(visibleTile) && !moveSet.IsAction(visibleTile))
                    {
                        //Do not allow moving into other pieces
                        var pieceToIgnore = pieceAndTurnController.FindPieceWithPosition(visibleTile);
                        if (pieceToIgnore != null)
                        {
                            return;
                        }
                        TileRect p1 = new TileRect(visibleTile);
                        moveSet.AddMove(p1, distance);
                    }
                });

            }
            return moveSet;
        }



        /// <summary>
        /// Besides returning the area, this sets the shared isCritting field. When areaOfEffect is
        /// still null, it returns the epicentre-based move set and leaves isCritting unchanged.
        /// </summary>
        public MoveSet CreateAreaOfEffect(IntPoint2D epicentre, TileRect usedFrom, PieceAndTurnController pieceAndTurnController, BoardModel boardModel, Team team, bool isCrit = false)
        {
            MoveSet area;
            if (this.areaOfEffect != null)
            {
                // The crit area is used only when the roll was a crit and a Circle crit area was
                // built in Start. Otherwise the normal area is used.
                if (isCrit && this.areaOfEffectCritRange > 0 && this.areaOfEffectShape == AreaOfEffect.Shape.Circle && areaOfEffectCrit != null)
                {
                    area = areaOfEffectCrit.CreateAreaOfEffect(epicentre, usedFrom, pieceAndTurnController, boardModel, team);
                    isCritting = true;
                    return area;
                }
                isCritting = false;
                area = this.areaOfEffect.CreateAreaOfEffect(epicentre, usedFrom, pieceAndTurnController, boardModel, team);
            }
            else
            {
                area = new MoveSet(new TileRect(epicentre));
            }
            return area;
        }

        /// <summary>
        /// Reflects only the most recent CreateAreaOfEffect call on this component, not any
        /// particular use of the ability.
        /// </summary>
        public bool IsCritting()
        {
            return isCritting;
        }

        /// <summary>
        /// Example: with range 1 and crit range 2, this returns 2 right after the crit area was
        /// used, and 1 otherwise.
        /// </summary>
        public int GetAreaOfEffectRange()
        {
            return (IsCritting() && areaOfEffectCritRange > 0) ? areaOfEffectCritRange : areaOfEffectRange;
        }

        public CritFailType CritFail => critFail;

        public enum BerserkModifier
        { 
            None,
            SkipIfBerserk,
            OnlyIfBerserk,
        }

        public enum DamageAutoBalanceOptions
        {
            NoAutobalance,
            AutoBalanceUpAndDown,
            AutoBalanceDownOnly,
        }

        public enum CritFailType
        {
            NoDamage,
            RangedTargetOtherInCone,
            MeleeTargetOtherOrStunSelf,
            RangedTargetOtherInSmallCircle,
            RangedTargetOtherInLargeCircle
        }

        public enum TeamMode
        {
            MyTeam,
            OpponentTeam,
            Teamless,
        }


        public enum TargetingMode
        {
            Standard,
            AnyTileInRange,
            AnyTileOnTheBoard,
            MinionLineOfSight,
        }

        public enum SpawnTargetMode
        {
            TargetTile,
            AreaOfEffect,
            RandomAmount,
        }

    }
}
