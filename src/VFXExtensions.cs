/*
 * Extension overloads that play a registered particle effect for a VFXId. The short forms fill in
 * zero position, identity rotation and unit scale, then pass down to the two full forms. Those
 * take a pooled, playing instance of the registry's prefab under parent, set its local transform,
 * and hand it back to the pool to be released once it has finished.
 */
using Boardgame;
using Boardgame.GameplayEffects;
using Boardgame.PrefabRegistries;
using DataKeys;
using UnityEngine;

public static class VFXExtensions
{
    /// <summary>
    /// Plays at the parent's own origin.
    /// </summary>
    public static void Play(this VFXId id, Transform parent)
    {
        id.Play(Vector3.zero, parent);
    }

    public static void Play(this VFXId id, Vector3 localPosition, Transform parent = null)
    {
        Play(id, localPosition, 1f, parent);
    }

    public static void Play(this VFXId id, Vector3 localPosition, float scaleMultiplier, Transform parent = null)
    {
        Play(id, localPosition, Quaternion.identity, scaleMultiplier, parent);
    }

    public static void Play(this VFXId id, Vector3 localPosition, Quaternion localRotation, float scaleMultiplier, Transform parent = null)
    {
        var pooledFx = GameplaySequence.AquireAndPlayParticleSystem(VFXRegistry.Instance.GetVFX(id), parent, 1f);
        var fxObj = pooledFx.gameObject;

        fxObj.transform.localPosition = localPosition;
        fxObj.transform.localRotation = localRotation;
        // Multiplies the instance's current scale, so 2 doubles whatever scale it arrives with;
        // the Vector3 overloads replace the scale instead.
        fxObj.transform.localScale *= scaleMultiplier;
        GameObjectPool.Instance.ReleaseGameObjectWhenFinished(pooledFx);
    }
    
    public static void Play(this VFXId id, Vector3 localPosition, Vector3 scale, Transform parent = null)
    {
        Play(id, localPosition, Quaternion.identity, scale, parent);
    }

    public static void Play(this VFXId id, Vector3 localPosition, Quaternion localRotation, Vector3 scale, Transform parent = null)
    {
        var pooledFx = GameplaySequence.AquireAndPlayParticleSystem(VFXRegistry.Instance.GetVFX(id), parent, 1f);
        var fxObj = pooledFx.gameObject;

        fxObj.transform.localPosition = localPosition;
        fxObj.transform.localRotation = localRotation;
        fxObj.transform.localScale = scale;
        GameObjectPool.Instance.ReleaseGameObjectWhenFinished(pooledFx);
    }
}
