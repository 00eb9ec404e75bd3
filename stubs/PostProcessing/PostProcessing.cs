// Stand-in for the Unity Post Processing Stack v2 package: keeps volumes, profiles and effect values; renders nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public abstract class ParameterOverride
    {
        public bool overrideState;
    }

    [Serializable]
    public class ParameterOverride<T> : ParameterOverride
    {
        public T value;

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }
    }

    [Serializable] public sealed class BoolParameter : ParameterOverride<bool> { }
    [Serializable] public sealed class FloatParameter : ParameterOverride<float> { }
    [Serializable] public sealed class IntParameter : ParameterOverride<int> { }

    public class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
        public BoolParameter enabled = new BoolParameter { value = false };
    }

    [Serializable] public sealed class Bloom : PostProcessEffectSettings
    {
        public BoolParameter fastMode = new BoolParameter { value = false };
    }

    /// <summary>
    /// Empty here, unlike the package's effects, which carry their own parameters (such as
    /// ColorGrading's saturation and temperature), so only active and enabled exist on them.
    /// </summary>
    [Serializable] public sealed class ColorGrading : PostProcessEffectSettings { }
    [Serializable] public sealed class MotionBlur : PostProcessEffectSettings { }
    [Serializable] public sealed class AmbientOcclusion : PostProcessEffectSettings { }
    [Serializable] public sealed class Vignette : PostProcessEffectSettings { }

    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public T AddSettings<T>() where T : PostProcessEffectSettings
        {
            if (HasSettings<T>()) throw new InvalidOperationException("Effect already exists in the stack");
            var effect = CreateInstance<T>();
            effect.enabled.Override(true);
            settings.Add(effect);
            return effect;
        }

        public bool HasSettings<T>() where T : PostProcessEffectSettings => settings.Any(s => s is T);
        public T GetSetting<T>() where T : PostProcessEffectSettings => settings.OfType<T>().FirstOrDefault();

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = GetSetting<T>();
            return outSetting != null;
        }
    }

    /// <summary>
    /// Nothing here reads isGlobal, weight or priority; in the package, an enabled volume registers
    /// with the post-processing manager, which blends volumes by these values.
    /// </summary>
    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile sharedProfile;
        public bool isGlobal;
        public float weight = 1f;
        public float priority;
        PostProcessProfile m_InternalProfile;

        // Reading the profile gives this volume its own copy of the shared one, as the real component does.
        public PostProcessProfile profile
        {
            get
            {
                if (m_InternalProfile == null)
                {
                    m_InternalProfile = ScriptableObject.CreateInstance<PostProcessProfile>();
                    if (sharedProfile != null)
                        foreach (var item in sharedProfile.settings)
                            m_InternalProfile.settings.Add(Instantiate(item));
                }
                return m_InternalProfile;
            }
            set => m_InternalProfile = value;
        }
    }

    public sealed class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing { None, FastApproximateAntialiasing, SubpixelMorphologicalAntialiasing, TemporalAntialiasing }
        public Antialiasing antialiasingMode;
    }
}
