// Stand-in for the Unity engine (lightmapper light conversion): keeps values, bakes nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Experimental.GlobalIllumination
{
    public enum FalloffType : byte { InverseSquared = 0, InverseSquaredNoRangeAttenuation = 1, Linear = 2, Legacy = 3, Undefined = 4 }
    public enum LightMode : byte { Realtime = 0, Mixed = 1, Baked = 2, Unknown = 3 }

    public struct LinearColor
    {
        public float red, green, blue, intensity;
        public static LinearColor Convert(Color color, float intensity) =>
            new LinearColor { red = color.linear.r * intensity, green = color.linear.g * intensity, blue = color.linear.b * intensity, intensity = intensity };
        public static LinearColor Black() => new LinearColor();
    }

    public struct DirectionalLight
    {
        public int instanceID; public bool shadow; public LightMode mode; public Vector3 position; public Quaternion orientation;
        public LinearColor color, indirectColor; public float penumbraWidthRadian;
    }
    public struct PointLight
    {
        public int instanceID; public bool shadow; public LightMode mode; public Vector3 position; public Quaternion orientation;
        public LinearColor color, indirectColor; public float range, sphereRadius; public FalloffType falloff;
    }
    public struct SpotLight
    {
        public int instanceID; public bool shadow; public LightMode mode; public Vector3 position; public Quaternion orientation;
        public LinearColor color, indirectColor; public float range, sphereRadius, coneAngle, innerConeAngle; public FalloffType falloff;
    }
    public struct RectangleLight
    {
        public int instanceID; public bool shadow; public LightMode mode; public Vector3 position; public Quaternion orientation;
        public LinearColor color, indirectColor; public float range, width, height; public FalloffType falloff;
    }

    public struct LightDataGI
    {
        public int instanceID; public LinearColor color, indirectColor; public Quaternion orientation; public Vector3 position;
        public float range, coneAngle, innerConeAngle, shape0, shape1; public UnityEngine.LightType type; public LightMode mode;
        public byte shadow; public FalloffType falloff;

        public void Init(ref DirectionalLight light)
        {
            this = default; instanceID = light.instanceID; color = light.color; indirectColor = light.indirectColor; orientation = light.orientation;
            position = light.position; type = UnityEngine.LightType.Directional; mode = light.mode; shadow = (byte)(light.shadow ? 1 : 0);
            shape0 = light.penumbraWidthRadian; falloff = FalloffType.Undefined;
        }
        public void Init(ref PointLight light)
        {
            this = default; instanceID = light.instanceID; color = light.color; indirectColor = light.indirectColor; orientation = light.orientation;
            position = light.position; range = light.range; type = UnityEngine.LightType.Point; mode = light.mode; shadow = (byte)(light.shadow ? 1 : 0);
            shape0 = light.sphereRadius; falloff = light.falloff;
        }
        public void Init(ref SpotLight light)
        {
            this = default; instanceID = light.instanceID; color = light.color; indirectColor = light.indirectColor; orientation = light.orientation;
            position = light.position; range = light.range; coneAngle = light.coneAngle; innerConeAngle = light.innerConeAngle; type = UnityEngine.LightType.Spot;
            mode = light.mode; shadow = (byte)(light.shadow ? 1 : 0); shape0 = light.sphereRadius; falloff = light.falloff;
        }
        public void Init(ref RectangleLight light)
        {
            this = default; instanceID = light.instanceID; color = light.color; indirectColor = light.indirectColor; orientation = light.orientation;
            position = light.position; range = light.range; type = UnityEngine.LightType.Rectangle; mode = light.mode; shadow = (byte)(light.shadow ? 1 : 0);
            shape0 = light.width; shape1 = light.height; falloff = light.falloff;
        }
        public void InitNoBake(int lightInstanceID) { this = default; instanceID = lightInstanceID; mode = LightMode.Unknown; }
    }

    public static class LightmapperUtils
    {
        static LinearColor Col(Light l) => LinearColor.Convert(l.color, l.intensity);
        static LinearColor Indirect(Light l) => LinearColor.Convert(l.color, l.intensity * l.bounceIntensity);
        public static void Extract(Light l, ref DirectionalLight dir)
        {
            dir.instanceID = l.GetInstanceID(); dir.mode = LightMode.Realtime; dir.shadow = l.shadows != LightShadows.None;
            dir.position = l.transform.position; dir.orientation = l.transform.rotation; dir.color = Col(l); dir.indirectColor = Indirect(l);
            dir.penumbraWidthRadian = 0f;
        }
        public static void Extract(Light l, ref PointLight point)
        {
            point.instanceID = l.GetInstanceID(); point.mode = LightMode.Realtime; point.shadow = l.shadows != LightShadows.None;
            point.position = l.transform.position; point.orientation = l.transform.rotation; point.color = Col(l); point.indirectColor = Indirect(l);
            point.range = l.range; point.sphereRadius = 0f; point.falloff = FalloffType.Legacy;
        }
        public static void Extract(Light l, ref SpotLight spot)
        {
            spot.instanceID = l.GetInstanceID(); spot.mode = LightMode.Realtime; spot.shadow = l.shadows != LightShadows.None;
            spot.position = l.transform.position; spot.orientation = l.transform.rotation; spot.color = Col(l); spot.indirectColor = Indirect(l);
            spot.range = l.range; spot.sphereRadius = 0f; spot.coneAngle = l.spotAngle * Mathf.Deg2Rad; spot.innerConeAngle = l.innerSpotAngle * Mathf.Deg2Rad;
            spot.falloff = FalloffType.Legacy;
        }
        public static void Extract(Light l, ref RectangleLight rect)
        {
            rect.instanceID = l.GetInstanceID(); rect.mode = LightMode.Realtime; rect.shadow = l.shadows != LightShadows.None;
            rect.position = l.transform.position; rect.orientation = l.transform.rotation; rect.color = Col(l); rect.indirectColor = Indirect(l);
            rect.range = l.range; rect.width = 1f; rect.height = 1f; rect.falloff = FalloffType.Legacy;
        }
    }

    // Keeps the installed light-conversion delegate; nothing bakes here, so it is never called.
    public static class Lightmapping
    {
        public static Delegate requestLightsDelegate { get; private set; }
        /// <summary>
        /// Unity's SetDelegate falls back to its built-in light conversion when given null; this
        /// stub stores the null as it is.
        /// </summary>
        public static void SetDelegate(Delegate del) => requestLightsDelegate = del;
        /// <summary>
        /// This clears the delegate to null, whereas Unity's ResetDelegate restores its built-in
        /// light conversion delegate.
        /// </summary>
        public static void ResetDelegate() => requestLightsDelegate = null;
    }
}
