/*
 * On Awake, copies this particle system's start colour, whatever its gradient or random mode, into
 * the main module of every listed particle system.
 */
using UnityEngine;

public class PassDownParticleColor_VFX : MonoBehaviour
{
    [SerializeField] private ParticleSystem[] colorInheritors;
    [SerializeField]private ParticleSystem self;

    private void Awake()
    {
        for(int i = 0; i < colorInheritors.Length; i++)
        {
            var main = colorInheritors[i].main;
            main.startColor = self.main.startColor;
        }
    }
}
