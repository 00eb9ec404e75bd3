/*
 * Holds scene references for a mulligan button's particles, texts and visuals.
 */
using TMPro;
using UnityEngine;

public class MulliganButton : MonoBehaviour
{
    public ParticleSystem coinParticleSystem;
    public TMP_Text mulligansLeftText;
    public TMP_Text costText;
    public GameObject buttonVisuals;
}
