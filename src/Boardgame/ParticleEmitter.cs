/*
 * Emits single particles from one shared ParticleSystem instance per prefab. Each instance is
 * created the first time it is needed and then cached.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Boardgame
{
public class ParticleEmitter
{
    Dictionary<GameObject, ParticleSystem> cached = new Dictionary<GameObject, ParticleSystem>();
    ParticleSystem.EmitParams emitParams;
    
    /// <summary>
    /// Creates the instance ahead of time so the first Emit for this prefab does not have to
    /// instantiate.
    /// </summary>
    public void Warmup(GameObject particlePrefab)
    {
        if (!cached.ContainsKey(particlePrefab))
        {
            var particleSystem = InstantiateParticleSystem(particlePrefab);
            cached.Add(particlePrefab, particleSystem);
        }
    }

    public void Emit(GameObject particlePrefab, Vector3 position)
    {
        // Checked before the lookup because a Dictionary throws on a null key.
        if (particlePrefab == null)
        {
            Debug.LogError("Trying to play a null particle effect. Aborting.");
            return;
        }
        
        ParticleSystem particleSystem;
        if (!cached.TryGetValue(particlePrefab, out particleSystem))
        {
            particleSystem = InstantiateParticleSystem(particlePrefab);
            cached.Add(particlePrefab, particleSystem);
        }

        // The shared emitParams is reused and only its position is set, so each call emits one
        // particle at that world point.
        emitParams.position = position;
        particleSystem.Emit(emitParams, 1);
    }

	private ParticleSystem InstantiateParticleSystem(GameObject particlePrefab)
    {
        var particleInstance = Object.Instantiate(particlePrefab);
        // The instance sits at the origin, since each particle gets its position from emitParams.
        particleInstance.transform.localPosition = new Vector3(0, 0, 0);

        return particleInstance.GetComponent<ParticleSystem>();
       
    }
}
}
