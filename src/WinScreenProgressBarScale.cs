/*
 * Scales this bar along x in inverse proportion to the mask's x scale, so the bar keeps its look
 * as the mask stretches. With startScale 1, startScaleMask 0.5 and a mask at 1, the bar gets 0.5.
 * A near-zero mask is skipped to avoid dividing by it.
 */
using Fidelity.VectorExtensions;
using UnityEngine;

public class WinScreenProgressBarScale : MonoBehaviour
{
    public GameObject mask;

    public float startScale;

    public float startScaleMask;

    private void Update()
    {
        float maskScaleX = mask.transform.localScale.x;
        if (maskScaleX > Mathf.Epsilon)
        {
            float scaleX = startScale * (startScaleMask / maskScaleX);
            Transform barTransform = base.transform;
            barTransform.localScale = barTransform.localScale.WithX(scaleX);
        }
    }
}
