using UnityEngine;
using UnityEngine.Experimental.GlobalIllumination;

/// <summary>
/// Runs in the editor so the lightmapper callback is also installed when baking.
/// </summary>
[ExecuteInEditMode]
public class ExtractFalloff : MonoBehaviour
{
    public FalloffType falloffType;

    public void OnEnable()
    {
        // Overrides the lightmapper's light conversion for as long as this component is enabled.
        // Only one delegate is active at a time, and OnDisable puts the default back.
        Lightmapping.SetDelegate(RequestLightsDelegate);
    }

    private void OnDisable()
    {
        Lightmapping.ResetDelegate();
    }

    void RequestLightsDelegate(Light[] requests, Unity.Collections.NativeArray<LightDataGI> lightsOutput)
    {
        // DirectionalLight structure exposing Intensity in linear color space. 
        // This is required since built-in light color and intensity don't match one to one with GI backend (i.e Enlighten)
        var linearDir = new DirectionalLight();
        var linearPoint = new PointLight();
        var linearSpot = new SpotLight();
        var linearRect = new RectangleLight();
        // Buffer that will be passed to lightsOutput. Defined outside loop to avoid repeated allocation.
        var ld = new LightDataGI();

        // Populate light data buffer and bridge to GI backend.
        for (int i = 0; i < requests.Length; i++)
        {
            Light l = requests[i];
            switch (l.type)
            {
                case LightType.Directional:
                    LightmapperUtils.Extract(l, ref linearDir);
                    ld.Init(ref linearDir);
                    break;
                case LightType.Point:
                    LightmapperUtils.Extract(l, ref linearPoint);
                    ld.Init(ref linearPoint);
                    break;
                case LightType.Spot:
                    LightmapperUtils.Extract(l, ref linearSpot);
                    ld.Init(ref linearSpot);
                    break;
                case LightType.Area:
                    LightmapperUtils.Extract(l, ref linearRect);
                    ld.Init(ref linearRect);
                    break;
                // Unsupported light types are marked as not baked, which keeps the output index
                // matched to the request index.
                default:
                    ld.InitNoBake(l.GetInstanceID());
                    break;
            }

            // Every light uses the one falloff chosen on this component, including the lights that
            // are not baked.
            ld.falloff = falloffType;
            lightsOutput[i] = ld;
        }
    }
}
