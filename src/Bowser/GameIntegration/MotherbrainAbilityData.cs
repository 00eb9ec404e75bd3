/*
 * Keeps a designer-made table of ability keys and the localization key of each ability's title.
 * The serialized array is turned into a dictionary on first lookup, so callers need not call Setup
 * themselves.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bowser.GameIntegration
{
    using AbilityKey = DataKeys.AbilityKey;

    [CreateAssetMenu(menuName = "Bowser/Motherbrain/Motherbrain Ability Data")]
    public class MotherbrainAbilityData : ScriptableObject
    {
        [System.Serializable]
        public struct AbilityData
        {
            public AbilityKey abilityKey;
            public string titleLocalizedKey;
        }

        public AbilityData[] abilityDataList;

        /// <summary>
        /// Not serialized, so the asset never stores it; it starts null and Setup rebuilds it from
        /// the array.
        /// </summary>
        [System.NonSerialized]
        public Dictionary<AbilityKey, AbilityData> abilityKeyToDataLookup;

        public void Setup()
        {
            if (abilityKeyToDataLookup == null)
            {
                abilityKeyToDataLookup = new Dictionary<AbilityKey, AbilityData>();
                foreach (AbilityData abilityData in abilityDataList)
                {
                    // Assigning by index means a later array entry with the same key replaces an
                    // earlier one instead of throwing.
                    abilityKeyToDataLookup[abilityData.abilityKey] = abilityData;
                }
            }
        }

        public string GetTitleLocalizedKey(AbilityKey abilityKey)
        {
            Setup();
            // A key with no array entry makes the dictionary throw KeyNotFoundException.
            return abilityKeyToDataLookup[abilityKey].titleLocalizedKey;
        }
    }
}
