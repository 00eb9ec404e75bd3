using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// There's no performance issue present on desktop currently because we render at such a high resolution
/// Turning this off for most desktop users would create a lot of visual ugliness.
/// If we were to implement this for desktop, we should set a maximum amount of particles that would result in smooth performance
/// and use this as a multiplier when calculating the start rate for each type of spell over time, instead of using the
/// quest-specific maxParticlesAtNumGasTiles variable
/// </summary>
public class GasTilePerformanceOptimizer : MonoBehaviour
{

    /// <summary>
    /// Pairs an emitter with its randomised base rate, which Update later scales down.
    /// </summary>
    [System.Serializable]
    private class ParticleSystemAndStartRate
    {
        public ParticleSystem ParticleSystem;
        public float StartValue;

    }
    /// <summary>
    /// Shared by every instance and counted through OnEnable and OnDisable, so it tracks enabled
    /// optimizers rather than all gas tiles.
    /// </summary>
    private static int numActiveGasTiles = 0;

    [SerializeField]
    int maxParticlesAtNumGasTiles = 10;

    [SerializeField]
    private ParticleSystemAndStartRate[] particleSystems;

    private bool hasWarmedUp = false;

    private bool isQuest()
    {
        // While this returns false, Awake disables the component, so OnEnable, Update and the
        // counter never run.
        return false; /* We aren't killing particle emission at desktop resolution for now. See above. */
    }

    private void Awake()
    {
        if (!isQuest())
        {
            // No need to reduce gas for PC as the high resolution is enough to make this irrelevant
            // We need to add the performance optimizer to all gas tiles to keep the code below simple,
            // but we just disable it here if we don't want to use the optimization
            enabled = false;
        }
        // Runs even when the component is disabled, so every tile still gets its own random
        // constant rate.
        foreach (ParticleSystemAndStartRate emitter in particleSystems)
        {
            // First random for visual diversity
            ParticleSystem.EmissionModule e = emitter.ParticleSystem.emission;
            ParticleSystem.MinMaxCurve rate = e.rateOverTime;
            // Picks one value between the curve's min and max, then switches the curve to Constant
            // so later scaling works from a single number.
            emitter.StartValue = Random.Range(rate.constantMin, rate.constantMax);
            rate.constant = emitter.StartValue;
            rate.mode = ParticleSystemCurveMode.Constant;
            e.rateOverTime = rate;
        }
    }

    /* We do this to avoid running into performance drops when many gas tiles are created at once, but in the end don't end up being rendered. */
    private void OnEnable()
    {
        numActiveGasTiles++;

        // We turn off rendering until we've updated our rates to avoid sudden lag (as seen in 0-7, 5-9, 6-1,...)
        foreach (ParticleSystemAndStartRate emitter in particleSystems)
        {
            ParticleSystem.EmissionModule e = emitter.ParticleSystem.emission;
            ParticleSystem.MinMaxCurve rate = e.rateOverTime;
            // Scales the rate far up while maxParticles is 0, so nothing renders until Update
            // restores both after warm-up.
            rate.constant *= 10000000f;
            e.rateOverTime = rate;
            ParticleSystem.MainModule main = emitter.ParticleSystem.main;
            main.maxParticles = 0;
        }

        hasWarmedUp = false;
        // Update leaves rates alone until this coroutine sets hasWarmedUp two end-of-frames later.
        StartCoroutine(WaitForWarmingUp());
    }

    public IEnumerator WaitForWarmingUp()
    {
        // This is one update iteration plus the required two frames that particles are updated
        // It is a little "scary" to remove the warming up period, so I decided to keep the script
        // in case we would run into bad startup performance
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        hasWarmedUp = true;
    }

    private void OnDisable()
    {
        numActiveGasTiles--;
    }

    void Update()
    {
        if (hasWarmedUp)
        {
            float emissionFactor = 1f;
            // Above the cap, each tile's rate is scaled so the total stays near the cap; for
            // example, a cap of 10 with 20 tiles gives a factor of 0.5.
            if (numActiveGasTiles > maxParticlesAtNumGasTiles)
            {
                emissionFactor = (float)maxParticlesAtNumGasTiles / (float)numActiveGasTiles;
            }
            foreach (ParticleSystemAndStartRate emitter in particleSystems)
            {
                ParticleSystem.EmissionModule e = emitter.ParticleSystem.emission;
                ParticleSystem.MinMaxCurve rate = e.rateOverTime;
                rate.constant = emitter.StartValue * emissionFactor;
                e.rateOverTime = rate;

                ParticleSystem.MainModule main = emitter.ParticleSystem.main;
                // Overwritten every warmed-up frame, so any maxParticles set in the inspector is
                // replaced by 10.
                main.maxParticles = 10; // I don't expect it to exceed this but this are the settings that we render normally
            }
        }
    }
}
