/*
 * Holds the per-die assets and tuning values that the other dice components read from the assembly
 * context. These cover result particles, the display prefab, the skin, face markers, collider
 * shrink settings and particle scaling ranges.
 */
using System;
using Prototyping;
using UnityEngine;

public class DiceAssets : MonoBehaviour
{
    public ParticleSystem hitParticle;
    public ParticleSystem critParticle;
    public ParticleSystem missParticle;
    public GameObject diceDisplayPrefab;

    public GameObject diceSkin;
    
    public ParticleSystem idleDiceParticleSystem;

    
    DiceFaceNormal[] diceFaceNormals;
    /// <summary>
    /// Looked up lazily from children, inactive ones included, and cached. An empty result is
    /// fetched again, and the getter throws if it is still empty.
    /// </summary>
    public DiceFaceNormal[] DiceFaceNormals
    {
        get
        {
            if (diceFaceNormals == null || diceFaceNormals.Length == 0)
            {
                diceFaceNormals = GetComponentsInChildren<DiceFaceNormal>(true);
                if (diceFaceNormals.Length == 0)
                {
                    throw new Exception($"Could not fetch side normals from dice {gameObject.name}");
                }
            }
            return diceFaceNormals;
        }
    }
    
    public bool useSphereColliderWhenRolling = true;
    public AnimationCurve sphereColliderScale = default;
    public float sphereShrinkDuration = 4f;
    /// <summary>
    /// Ranges used by the distance-based particle scaling in Dice.ShowDiceDisplay.
    /// </summary>
    public float particleMinScale = 1.6f;
    [Tooltip("Scaled by player size")]
    public float scaledParticleMaxScale = 0.5f;
    public float startParticleScalingCameraDistance = 1f;
    public float endParticleScalingCameraDistance = 3f;
    public bool skipParticleCelebration;
    
    /// <summary>
    /// Replaces the current skin with a new instance parented here, keeping local coordinates. If
    /// no skin is assigned it only logs an error.
    /// </summary>
    public void SwapDiceSkin(GameObject newDice)
    {
        if (diceSkin != null)
        {
            GameObject newSkin = Instantiate(newDice, gameObject.transform, false);
            Destroy(diceSkin);
            diceSkin = newSkin;
        }
        else
        {
            RG.LogError($"Can't swap {gameObject.name} since none is assigned");
        }
    }
}
