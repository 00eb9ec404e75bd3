namespace Boardgame.BoardEntities.AI
{
    /// <summary>
    /// This file contains scores for Boardgame.BoardEntities.AI.Behaviour
    /// It collects all scores we have defined in one single file, just to make sure that they are all in one place.
    /// The reason this is done like this, instead of using the ability attribute
    /// is because some behaviours do not have any key associated with them.
    /// </summary>
    public static class BehaviourScores
    {
        /// <summary>
        /// Higher scores outrank lower ones. Equal values, such as MeleeAttack and KeepDistance at
        /// 3, rank the same.
        /// </summary>
        public const float Patrol = 1.0f;
        public const float SupportUnit = 10f;
        public const float RangedAttackMovement = 2f;
        public const float MeleeAttack = 3f;
        public const float KeepDistance = 3f;
        public const float PikeAttack = 4f;
        public const float RangedAttack = 4f;
        public const float ChargeMove = 4f;
        public const float ChargeToSafety = 5f;
        public const float Swarm = 5.0f;
        public const float GoBackToGuardPost = 6.0f;
        public const float Bloodhound = 7f;
        public const float SlimeFusion = 8f;
        public const float SandPile = 8f;
        public const float Burrow = 8f;
        public const float LeechAttack = 9.0f;
        public const float Inspire = 10f;
        public const float RangedAttackHighPrio = 10f;
        public const float SpawnPiece = 11f;
        public const float VerminFrenzy = 12f;
        public const float EarthShatter = 12f;
        public const float AbilityBuildUp = 13f;
        public const float ExplosiveOrb = 14f;
        public const float SpawnBuildUp = 14f;
        public const float Heal = 15f;
        public const float Flee = 16f;
        public const float SpawnDarkness = 17f;
        public const float FleeToFOW = 18f;
        public const float FleeToFOWAndBurrow = 18f;
        public const float ReptileArcher = 20.0f;
        public const float AbsorbCorruption = 20.0f;
        /// <summary>
        /// Following at close range scores 1 but jumps to 8 when far away, so far-away following
        /// beats most attacks.
        /// </summary>
        public const float FollowPlayerWhenClose = 1f;
        public const float FollowPlayerWhenFarAway = 8f;
        /// <summary>
        /// At 99 these override every other behaviour listed here.
        /// </summary>
        public const float AvoidElvenKingAttacks = 99f;
        public const float Downed = 99f;
    }
}
