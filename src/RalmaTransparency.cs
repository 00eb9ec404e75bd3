/*
 * Sets a renderer's _Opacity through a reused property block. The renderer is disabled only when
 * the value is exactly zero.
 */
using UnityEngine;

public class RalmaTransparency : MonoBehaviour
{
    public Renderer rend;
    private static readonly int OpacityIndex = Shader.PropertyToID("_Opacity");
    private MaterialPropertyBlock mpb;
    public void SetTransparency(float value)
    {
        if (mpb == null)
        {
            mpb = new MaterialPropertyBlock();
        }
        mpb.SetFloat(OpacityIndex, value);
        rend.enabled = value == 0f ? false : true;
        rend.SetPropertyBlock(mpb);
    }
}
