/*
 * Holds display data for one status effect. Key and KeyEndChest effects never report an image icon
 * even when an image is set, and KeyEndChest counts as both a key and a boss key.
 */
using DataKeys;
using UnityEngine;
using Boardgame.Data;

namespace Boardgame.Ui
{
    public class VisualStatusEffectData
    {
        public EffectStateType effect;
        public Sprite image;
        public GameObject particleEffect;

        public string label;
        public string description;
        public int duration;
        public Color color;

        public bool HasImageIcon => image != null && !IsKey;
        public bool HasParticleEffect => particleEffect != null;

        public bool IsKey => effect == EffectStateType.Key || effect == EffectStateType.KeyEndChest;
        public bool IsBossKey => effect == EffectStateType.KeyEndChest;
    }
}
