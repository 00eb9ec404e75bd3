/*
 * Builds a lookup from ability key to prefab out of an AbilityList. The static Instance is set by
 * each constructor call, so TryGetAbilityPrefab on Instance answers from the registry built last.
 */
using Boardgame.BoardEntities.Abilities;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AbilityMap {
    public DataKeys.AbilityKey key;
    public GameObject prefab;
}

public class AbilityRegistry {
    public static AbilityRegistry Instance;

    private Dictionary<DataKeys.AbilityKey, GameObject> abilities = new Dictionary<DataKeys.AbilityKey, GameObject>();

    public AbilityRegistry(AbilityList abilityList) {
        Instance = this;

        for (int i = 0; i < abilityList.abilities.Count; i++)
        {
            if (!abilityList.abilities[i].TryGetComponent<Ability>(out var ability))
            {
                continue;
            }

            // Keys stay unique: the first prefab listed for a key wins, and later duplicates and
            // entries without an Ability component are skipped.
            if (abilities.ContainsKey(ability.abilityKey))
            {
                continue;
            }

            abilities.Add(ability.abilityKey, abilityList.abilities[i]);
        }
    }

    public bool TryGetAbilityPrefab(DataKeys.AbilityKey key, out GameObject prefab)
    {
        return abilities.TryGetValue(key, out prefab);
    }
}
