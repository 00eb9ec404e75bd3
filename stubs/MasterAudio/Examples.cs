// Stand-in for the MasterAudio sound manager's example scripts (DarkTonic.MasterAudio.Examples).
using UnityEngine;

namespace DarkTonic.MasterAudio.Examples
{
    /// <summary>Destroys its object once the particle system on it has finished (or when it has none).</summary>
    public class MA_DestroyFinishedParticle : MonoBehaviour
    {
        private ParticleSystem particles;

        private void Awake()
        {
            particles = GetComponent<ParticleSystem>();
        }

        private void Update()
        {
            if (particles == null || !particles.IsAlive()) Destroy(gameObject);
        }
    }
}
