/*
 * On Awake, copies one particle system's start color onto the main module of each listed
 * inheritor.
 */
using UnityEngine;

public class PassDownParticleColor : MonoBehaviour
{

    [SerializeField]
    private ParticleSystem[] colorInheritors;

    [SerializeField]
    private ParticleSystem self;

    void Awake()
    {
        for (int i = 0; i < colorInheritors.Length; i++)
        {
            ParticleSystem.MainModule main =  colorInheritors[i].main;
            main.startColor = self.main.startColor;
        }
    }
}
