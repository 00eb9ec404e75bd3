/*
 * Serializable set of sound triggers for game-wide events such as turn changes, piece handling,
 * melee hits and missiles, with defaults given in field initializers. Status-effect sounds are
 * authored as an array and looked up by effect key through LookupStatusEffect, which caches each
 * entry it finds in a dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Boardgame.Sound
{
    [Serializable]
    public class GlobalSoundTriggers
    {
        /// <summary>
        /// One authored entry that binds an effect type to sounds for gaining the effect, for each
        /// tick of it and for losing it.
        /// </summary>
        [Serializable]
        public class StatusEffect
        {
            public DataKeys.EffectStateType Key;
            public SoundTriggerCollection onGained;
            public SoundTriggerCollection onTick;
            public SoundTriggerCollection onLost;
        }
        
        public PieceConfigOrSoundTriggerSelector onYourTurn = new();

        public PieceConfigOrSoundTriggerSelector onOtherPlayerTurn = new();

        public PieceConfigOrSoundTriggerSelector onYourTurnEnd = new();
        
        // Common sounds
        public SoundTriggerCollection onEnemiesMoveStart = new("EnemyMoveMusic;EnemyGong", 1f, 0f);
        public SoundTriggerCollection onEnemiesMoveEnd = new("WhooshDiceResults");
        
        // Used for all boardpieces
        public SoundTriggerCollection onPieceGrabbed = new("Grab");
        public SoundTriggerCollection onPieceDropped = new("DroppingGamePiece");

        // Used for interactables Melee and Dice
        public SoundTriggerCollection onMeleeHit = new("MeleeHit");
        public SoundTriggerCollection onMeleeHitArmor = new("MeleeHitArmor");
        public SoundTriggerCollection onMeleeHitBarkArmor = new("MeleeHitBarkArmor");
        
        // Used for SquareMissile
        public SoundTriggerCollection onExplosion = new("Explosion");
        public SoundTriggerCollection onOverkillLaunch = new("OverkillLaunch");
        public SoundTriggerCollection onOverkillImpact = new("OverkillImpact");

        // Used for ShaftSwap
        public SoundTriggerCollection onBurrow = new("");

        // Used for ShieldBlock
        public SoundTriggerCollection onAttackBlocked = new("");
        
        public SoundTriggerCollection onStrengthenCorruptionNode = new("");
        
        /// <summary>
        /// The trigger is chosen per board piece, falling back to a default when the piece has no
        /// override.
        /// </summary>
        public SoundTriggerWithBoardPieceOverrides onSelectHero = new();
        public SoundTriggerWithBoardPieceOverrides onSelectHeroVoice = new();

        public StatusEffect[] onStatusEffect;

        /// <summary>
        /// Filled lazily, and only with keys that were found: a missing key searches the array
        /// again on every call, and edits to onStatusEffect after a key is cached are not seen.
        /// </summary>
        private Dictionary<DataKeys.EffectStateType, StatusEffect> statusEffectTriggers = new();

        public StatusEffect LookupStatusEffect(DataKeys.EffectStateType key)
        {
            if (statusEffectTriggers.TryGetValue(key, out var result))
            {
                return result;
            }
            
            // The first non-null entry with the key wins, and later duplicates are ignored;
            // onStatusEffect must not be null, since Array.Find throws on a null array.
            result = Array.Find(onStatusEffect, effect => effect != null && effect.Key == key);

            if (result != null)
            {
                statusEffectTriggers[key] = result;
            }
            
            return result;
        }
    }
}
