using DataKeys;

namespace Types
{
    /// <summary>
    /// Per-effect settings. The optional constructor arguments default to no damage, no heal and no
    /// counter attack.
    /// </summary>
    public struct StatusEffectData
    {
        public EffectStateType effectStateType;
        public int durationTurns;
        public StatusEffectsConfig.TickWhen tickWhen;
        public bool stacks;
        public int damagePerTurn;
        public bool clearOnNewLevel;
        public DataKeys.DamageTag[] damageTags;
        public int healPerTurn;
        public int healthBoost;//If greater than zero then it specifies that the unit should get some temporary armor
        public bool killOnExpire;
        
        //Counter attack for melee damage
        public byte counterAttackDirections;//bitfest where each bit indicates a direction to counter attack, will add or remove CounterAttackDirection enum values
        /// <summary>
        ///Damage that is applied to the enemy whenever hit me melee.
        /// </summary>
        public int counterAttackDamage;
        public DataKeys.EffectStateType applyAfterDissipate; // Used to add an effect state after the dissipate value has been exhausted.
        /// <summary>
        /// The default of -1 comes from the constructor.
        /// </summary>
        public int useOnDissipate; // Dissapate value is how many damages affects this unit has. When the value is exhausted then the status effect is removed

        /// <summary>
        /// The config table's entries are object initializers; this keeps their unset follow-up effect
        /// Undefined (none) rather than the enum's 0, Diseased.
        /// </summary>
        public StatusEffectData() : this(EffectStateType.Undefined, 0, default, null) { }

        public StatusEffectData(
            EffectStateType effectStateType,
            int durationTurns, 
            StatusEffectsConfig.TickWhen tickWhen, 
            DataKeys.DamageTag[] tags, 
            bool stacks = false, 
            int damagePerTurn = 0, 
            bool clearOnNewLevel = false, 
            int healPerTurn = 0, 
            bool killOnExpire = false, 
            int healthBoost = 0, 
            byte counterAttackDirections = 0,
            byte counterAttackDamage = 0,
            EffectStateType applyAfterDissipate = EffectStateType.Undefined,
            int useOnDissipate = -1)
        {
            this.effectStateType = effectStateType;
            this.durationTurns = durationTurns;
            this.tickWhen = tickWhen;
            this.damageTags = tags;
            this.stacks = stacks;
            this.damagePerTurn = damagePerTurn;
            this.clearOnNewLevel = clearOnNewLevel;
            this.healPerTurn = healPerTurn;
            this.killOnExpire = killOnExpire;
            this.healthBoost = healthBoost;
            this.counterAttackDirections = counterAttackDirections;
            this.counterAttackDamage = counterAttackDamage;
            this.applyAfterDissipate = applyAfterDissipate;
            this.useOnDissipate = useOnDissipate;
        }
    }
}
