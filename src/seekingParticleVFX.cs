using UnityEngine;

public class seekingParticleVFX : MonoBehaviour
{
    public ParticleSystem ps;
    public Transform Emitter;
    public Transform Attractor;
    [SerializeField] private float lifetimeScale = 1f;
    [SerializeField] private float Speed = 1;
    [SerializeField] private float radialVelocity = 1;
    [SerializeField] private float noiseVelocity = 1;
    [SerializeField] private float spiralVelocity = 1;
    [SerializeField] private float upwardVelocity = 1;

    [SerializeField] private int burstAmmount = 1;

    ParticleSystem.VelocityOverLifetimeModule velocityModule;
    ParticleSystem.NoiseModule noiseModule;
    ParticleSystem.EmitParams emitParams;


    float distance;

    /// <summary>
    /// Lifetime is set before emitting, so the burst uses the latest distance; the system sits on
    /// the attractor while particles start at the emitter.
    /// </summary>
    public void EmitParticles()
    {
        SetLifetime();
        ps.transform.position = Attractor.position;
        emitParams.position = Emitter.position;
        emitParams.applyShapeToPosition = true;
        ps.Emit(emitParams, burstAmmount);
    }

    private void CheckDistance()
    {
        distance = Vector3.Distance(Attractor.position, Emitter.position);
    }
    private void SetRadialVelocity()
    {
        velocityModule = ps.velocityOverLifetime; //Sätter velocity modulen
        // A negative radial multiplier pulls particles in toward the system's position, which is
        // the attractor.
        velocityModule.radialMultiplier = Speed * radialVelocity * -1; //Radialposition från particle systemet, i grund och botten position från attractor.
        velocityModule.yMultiplier = Speed * upwardVelocity; //Positon i Y-ledd, positiv i y-led 

        velocityModule.orbitalYMultiplier = Speed * spiralVelocity;

        noiseModule = ps.noise; //Sätter noise modulen
        noiseModule.strengthMultiplier = Speed * noiseVelocity;
    }

    private void SetLifetime()
    {
        var main = ps.main;
        // Lifetime grows with distance over speed; for example a distance of 4 at speed 2 with
        // scale 1 gives 2 s.
        main.startLifetimeMultiplier = lifetimeScale * (distance / Speed);
    }
    void Update()
    {
        // Emits a burst every frame while both ends are set, in addition to the calls from the
        // death handler.
        if (Attractor && Emitter != null)
        {
            EmitParticles();
            CheckDistance();
            SetRadialVelocity();
            // Turns the system toward the emitter, so its local axes point along the path.
            ps.transform.LookAt(Emitter);

        }

    }
}
