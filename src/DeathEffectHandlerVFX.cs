/*
 * Plays an enemy death: the seeking particles are aimed from the enemy mesh toward the player, the
 * death effect starts, and then the particle burst is emitted after the effect's own particle
 * delay.
 */
using System.Collections;
using UnityEngine;

public class DeathEffectHandlerVFX : MonoBehaviour
{
    public Transform player;
    public Transform enemy;
    public DeathEffectVFX deathEffect;
    public seekingParticleVFX seekingParticles;
    private IEnumerator soulDustDelay()
    {
        yield return new WaitForSeconds(deathEffect.particleDelay);
        seekingParticles.EmitParticles();
    }

    public void PlayVFX()
    {
        seekingParticles.Emitter = deathEffect.enemyMesh.transform;
        seekingParticles.Attractor = player;
        deathEffect.PlayVFX();
        StartCoroutine(soulDustDelay());
    }
}
