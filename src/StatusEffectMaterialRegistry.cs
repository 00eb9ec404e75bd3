/*
 * Maps status effects to overlay materials through bit flags and answers two questions for a set
 * of active effects: which materials to add, and whether animations should stop. The constructor
 * registers each effect config entry that has a material mapping, along with its mask, its
 * material (the Android-specific field on Android) and whether it stops animations.
 * GetEffectMaterials combines the masks of the given effects with OR and returns the material of
 * every mask that matches. The list overloads copy the effect types into arrays and delegate.
 */
using System.Collections.Generic;
using Boardgame.Ui;
using UnityEngine;

/// <summary>
/// Currently this only accepts one material per effect. However it should be feasible to alter
/// the class to accept any number of materials associated with an effect. This would involve
/// changing dictionary effectToMaterialMask to <see cref="DataKeys.EffectStateType"/>,List&lt;MaterialEffectFlag&gt;&gt;
/// </summary>
public class StatusEffectMaterialRegistry
{
    /// <summary>
    /// Each value is a distinct power of two, so masks can be combined with bitwise OR and tested
    /// with AND.
    /// </summary>
    public enum EffectMaterialMask 
    { 
        Petrified = 1, 
        Frozen = 2,
        Corrupted = 4,
        Overcharge = 8,
        CorruptedRage = 16,
        ShockwaveBuildup = 32,
        StealthStatus = 64,
        Invisiblity = 128,
        MarkOfVerga = 256,
    }

    readonly Dictionary<EffectMaterialMask, Material> materialMaskToMaterial;
    readonly Dictionary<DataKeys.EffectStateType, EffectMaterialMask> effectToMaterialMask;
    readonly List<DataKeys.EffectStateType> effectStoppingAnimations;

    public bool EffectHasMaterial(DataKeys.EffectStateType effect)
    {
        return effectToMaterialMask.ContainsKey(effect);
    }
    public StatusEffectMaterialRegistry(EffectConfig effectConfig)
    {
        materialMaskToMaterial = new Dictionary<EffectMaterialMask, Material>();
        effectToMaterialMask = new Dictionary<DataKeys.EffectStateType, EffectMaterialMask>();
        effectStoppingAnimations = new List<DataKeys.EffectStateType>();

        foreach (var mapping in effectConfig.effectConfig)
        {
            var materialMap = mapping.statusEffectMaterialMapping;
            if (materialMap != null)
            {
                var effect = mapping.effect;
                // Add throws ArgumentException for a repeated effect, or for a mask already used
                // by another effect, so each material-bearing effect needs its own mask.
                effectToMaterialMask.Add(effect, materialMap.effectMaterialMask);
                materialMaskToMaterial.Add(materialMap.effectMaterialMask, MotherbrainGlobalVars.IsRunningOnAndroidPlatform ? materialMap.effectMaterialQuest : materialMap.effectMaterial);
                if (materialMap.stopsAnimations)
                {
                    effectStoppingAnimations.Add(effect);
                }
            }
        }
    }

    public List<Material> GetEffectMaterials(List<VisualStatusEffectData> statusEffectsData)
    {
        int statusEffectsCount = statusEffectsData.Count;
        DataKeys.EffectStateType[] statusEffects = new DataKeys.EffectStateType[statusEffectsCount];

        for (int i = 0; i < statusEffectsCount; i++)
        {
            statusEffects[i] = statusEffectsData[i].effect;
        }

        return GetEffectMaterials(statusEffects);
    }

    public List<Material> GetEffectMaterials(DataKeys.EffectStateType[] statusEffects)
    {
        List<Material> materials = new List<Material>();
        // For example, Frozen (2) and Overcharge (8) give a mask of 10; effects without a
        // registered material add nothing.
        int materialMask = 0;

        foreach (DataKeys.EffectStateType effect in statusEffects)
        {
            if (effectToMaterialMask.ContainsKey(effect))
            {
                materialMask |= (int)effectToMaterialMask[effect];
            }
        }

        // Materials come out in the dictionary's key enumeration order, not in the order of the
        // given effects; a mask of 10 yields the Frozen and Overcharge materials.
        foreach (var mask in materialMaskToMaterial.Keys)
        {
            // The > 0 test works because every mask value is positive and well below the sign bit.
            if ((materialMask & (int)mask) > 0)
            {
                materials.Add(materialMaskToMaterial[mask]);
            }
        }

        return materials;
    }

    public bool GetAnimationsShouldPlay(List<VisualStatusEffectData> statusEffectsData)
    {
        int statusEffectsCount = statusEffectsData.Count;
        DataKeys.EffectStateType[] statusEffects = new DataKeys.EffectStateType[statusEffectsCount];

        for (int i = 0; i < statusEffectsCount; i++)
        {
            statusEffects[i] = statusEffectsData[i].effect;
        }

        return GetAnimationsShouldPlay(statusEffects);
    }

    /// <summary>
    /// A single animation-stopping effect makes the result false, and an empty array returns true.
    /// </summary>
    public bool GetAnimationsShouldPlay(DataKeys.EffectStateType[] statusEffects)
    {
        foreach (DataKeys.EffectStateType effect in statusEffects)
        {
            if(effectStoppingAnimations.Contains(effect))
            {
                return false;
            }
        }
        return true;
    }
}
