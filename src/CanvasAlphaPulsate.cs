/*
 * Fades a required CanvasGroup's alpha up and down along a sine wave, mapping -1..1 to 0..1.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class CanvasAlphaPulsate : MonoBehaviour
{

    CanvasGroup canvasGroup;
    float pulsePhase;
    float pulseSpeed = 0.03f;

    void Awake()
    {
        canvasGroup = Fidelity.UnityMisc.Find.ComponentOnGameObject<CanvasGroup>(this);
    }

    void OnEnable()
    {
        // Phase 0 gives alpha 0.5. At 0.03 per frame, a full cycle takes about 209 frames.
        pulsePhase = 0;
    }

    void Update()
    {
        float alpha = (Mathf.Sin(pulsePhase) + 1.0f) / 2.0f;
        pulsePhase += pulseSpeed;
        canvasGroup.alpha = alpha;
    }
}
