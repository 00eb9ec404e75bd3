/*
 * Stores per-effect visual settings and exposes the first loaded asset through a static Instance.
 * GetEffectConfig scans the list in order and returns the first entry whose effect matches, or
 * null if none does.
 */
using Boardgame.Data;
using UnityEngine;
using System;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "ScriptableObjects/Effect Config")]
public class EffectConfig : ScriptableObject
{
    [System.Serializable]
    public class Config
    {
        public enum ParticleAnchor
        {
            Base,
            Mid,
            Head
        }
        public DataKeys.EffectStateType effect;
        public DataKeys.VFXId vfxId;
        public Sprite imageSprite;
        public ParticleAnchor particleAnchor;
        public StatusEffectMaterialMappingDefinition statusEffectMaterialMapping;
        public bool skipNotificationOnResist;
    }

    public List<Config> effectConfig = new();

    public static EffectConfig Instance;

    public Config GetEffectConfig(DataKeys.EffectStateType effect) {
        for (int i = 0; i < effectConfig.Count; i++) {
            if (effectConfig[i].effect == effect)
            {
                return effectConfig[i];
            }
        }
        return null;
    }

    /// <summary>
    /// A later asset's Awake leaves the existing Instance in place.
    /// </summary>
    public void Awake()
    {
        if (Instance != null)
        {
            return;
        }
        Instance = this;
    }

    /// <summary>
    /// Clears Instance only when this asset holds it, so destroying another copy keeps the active
    /// one.
    /// </summary>
    public void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
