/*
 * Keeps one instantiated Ability per ability key in a static dictionary. Init fills it from
 * prefabs looked up in AbilityRegistry and remembers the parent transform, so Rebuild can destroy
 * and recreate the same set later. Every lookup goes through TryGetAbility, which logs a warning
 * on a miss. After that, AbilityHasAttribute and GetAbilityCritFailType return a fallback value,
 * while GetAbility, GetTitle and AbilityRequireDiceThrow throw. Init must run before any lookup
 * succeeds. ClearAbilities only forgets the instances, whereas DestroyAbilities also destroys
 * their game objects.
 */
using System;
using System.Collections.Generic;
using Boardgame.Data;
using Fidelity.Localization;
using Prototyping;
using UnityEngine;

namespace Boardgame.BoardEntities.Abilities {
    public static class AbilityFactory {
        private const string AbilityPrefabPath = "Effects/";
        /// <summary>
        /// Set by Init and reused by Rebuild; it stays null until Init has run, so a Rebuild before
        /// any Init instantiates without a parent.
        /// </summary>
        private static Transform abilitySpawnParent;

        #region Ability Declarations Storage
        /// <summary>
        /// Holds at most one instance per key: Init skips keys already present, and Dictionary.Add
        /// would throw on a duplicate.
        /// </summary>
        static Dictionary<DataKeys.AbilityKey, Ability> abilityStore;
        #endregion

        #region DEBUG

        /// <summary> Allow pre-selected abilities to be tested instead of randomized ones</summary>
        [Serializable]
        class AbilityDesc {
            //required in all
            public string abilityKey;   //enum
            public int activationCost = 1;
            public int cooldown;
            public bool useDieDamage;
            public bool wobbleTargetPiece;
            public bool faceTargetTile;
            public string effect;               //prefab name
            public string[] validTargets;       //pieceType key
            public string[]  effectTargets;      //pieceType key

            /// <summary>
            /// Names are turned into PieceType values with Enum.Parse, which throws on any unknown
            /// name. A null array yields an empty set rather than null.
            /// </summary>
            public Settings CreateSettings() {
                Settings settings = default;
                settings.actionPointCost = activationCost;
                settings.cooldown = cooldown;
                settings.wobbleTargetPiece = wobbleTargetPiece;
                settings.useDieDamage = useDieDamage;
                settings.faceTargetTile = faceTargetTile;
                HashSet<DataKeys.PieceType> targetTypes = new HashSet<DataKeys.PieceType>();
                if (validTargets != null) {
                    for (int i = 0, to = validTargets.Length; i < to; i++) targetTypes.Add((DataKeys.PieceType) Enum.Parse(typeof(DataKeys.PieceType), validTargets[i]));
                }
                settings.validAbilityTargets = targetTypes;
                // A fresh set is needed here; reusing the first one would make validAbilityTargets
                // and validEffectTargets the same object.
                targetTypes = new HashSet<DataKeys.PieceType>();
                if (effectTargets != null) {
                    for (int i = 0, to = effectTargets.Length; i < to; i++) targetTypes.Add((DataKeys.PieceType) Enum.Parse(typeof(DataKeys.PieceType), effectTargets[i]));
                }
                settings.validEffectTargets = targetTypes;

                return settings;
            }
        }

        //array of ability config
        [Serializable]
        class AbilityFactorySettings {
            public AbilityDesc[] abilities;
        }

        [Serializable]
        class StatModifierDesc {
            public int additive = 0;
            public float multiplicative = 1F;
        }
        #endregion

        #region Public Functions
        static AbilityFactory() {
            abilityStore = new Dictionary<DataKeys.AbilityKey, Ability>();
        }

        public static void DestroyAbilities() {
            foreach (KeyValuePair<DataKeys.AbilityKey, Ability> pair in abilityStore) {
                if (pair.Value == null) continue;
                // The null test uses Unity's overloaded equality, so entries whose object was
                // already destroyed are skipped. Destroy removes the whole prefab instance, not
                // just the component.
                UnityEngine.Object.Destroy(pair.Value.gameObject);
            }
            abilityStore.Clear();
        }
        /// <summary>
        /// Only the references are dropped; the instantiated objects stay in the scene, and a later
        /// Init creates new ones beside them.
        /// </summary>
        public static void ClearAbilities() {
            abilityStore.Clear();
        }

        public static void Rebuild() {
            DestroyAbilities();
            Init(abilitySpawnParent);
        }

        /// <summary>
        /// Instantiate the ability prefab registered in the AbilityRegistry for each ability key.
        /// </summary>
        public static void Init(Transform spawnParent) {
            abilitySpawnParent = spawnParent; // To be able to re-init later on if needed

            List<DataKeys.AbilityKey> uninitiatedAbilityKeys = new List<DataKeys.AbilityKey>();
            // Walks every value of the enum except Invalid. Keys already stored are left alone, so
            // calling Init again without clearing only fills the gaps.
            foreach (DataKeys.AbilityKey key in Enum.GetValues(typeof(DataKeys.AbilityKey))) {
                if (key == DataKeys.AbilityKey.Invalid) continue;
                if (abilityStore.ContainsKey(key)) continue;

                // Two separate failures are reported: the registry has no entry for the key, or it
                // has an entry whose prefab is null.
                if (!AbilityRegistry.Instance.TryGetAbilityPrefab(key, out GameObject abilityPrefab)) {
                    RG.LogError($"[AbilityFactory] - Failed to load Ability prefab for key: {key}");
                    uninitiatedAbilityKeys.Add(key);
                    continue;
                }
                
                if (abilityPrefab == null) {
                    RG.LogError($"[AbilityFactory] - Ability {key} don't have a prefab setup in AbilityRegistry!");
                    uninitiatedAbilityKeys.Add(key);
                    continue;
                }

                GameObject abilityObj = UnityEngine.Object.Instantiate(abilityPrefab, spawnParent);
                Ability ability = abilityObj.GetComponent<Ability>();
                if (ability == null) {
                    RG.LogError("[AbilityFactory] - Ability " + abilityPrefab.name + " doesn't contain the Ability MonoBehaviour");
                    uninitiatedAbilityKeys.Add(key);
                    continue;
                }
                
                // Activates the instance explicitly, so a prefab saved as inactive still ends up
                // active in the store.
                ability.gameObject.SetActive(true);
                abilityStore.Add(key, ability);
            }

            // Failed keys are collected during the loop and reported together afterwards as
            // warnings, in addition to the per-key errors.
            for (int i = 0; i < uninitiatedAbilityKeys.Count; i++) {
                RG.LogWarn("[AbilityFactory] - Not initiated ability: " + uninitiatedAbilityKeys[i].ToString());
            }
        }

        /// <summary> Try to get an ability object, fails if none is found with the given name</summary>
        public static bool TryGetAbility(DataKeys.AbilityKey abilityKey, out Ability ability) {
            if (abilityStore.TryGetValue(abilityKey, out ability)) return true;
            RG.LogWarn($"Cannot find ability {abilityKey}");
            return false;
        }

        public static bool AbilityRequireDiceThrow(DataKeys.AbilityKey abilityKey) {
            // Goes through GetAbility, so an unknown key throws instead of answering false.
            return GetAbility(abilityKey).diceType != PrefabRegistries.DiceType.None;
        }

        /// <summary> Checks if the specified ability has a specified attribute, will also return false if the ability wasn't found </summary>
        public static bool AbilityHasAttribute(DataKeys.AbilityKey abilityKey, Ability.AbilityAttribute attribute) {
            if (!TryGetAbility(abilityKey, out var ability)) return false;
            // Linear scan of the ability's attribute array; returns on the first match.
            for (int i = 0; i < ability.abilityAttributes.Length; i++) {
                if (ability.abilityAttributes[i] == attribute) return true;
            }
            return false;
        }

        public static Ability.CritFailType GetAbilityCritFailType(DataKeys.AbilityKey abilityKey) {
            if (TryGetAbility(abilityKey, out var ability))
                return ability.CritFail;
            // An unknown key falls back to NoDamage after TryGetAbility has logged its warning.
            return Ability.CritFailType.NoDamage;
        }

        public static string GetTitle(DataKeys.AbilityKey abilityKey) {
            if (!TryGetAbility(abilityKey, out var ability))
                throw new Exception($"Could not find ability {abilityKey}");
            
            // The title is resolved through Locale on every call, so it follows the current
            // language.
            return Locale.Instance.GetString(ability.titleLocalizedKey);
        }

        public static Ability GetAbility(DataKeys.AbilityKey abilityKey) {
            if (TryGetAbility(abilityKey, out var ability))
                return ability;
            throw new Exception("Failed to get ability " + abilityKey);
        }
        #endregion
    }
}
