// Stand-in for the TiltShift post-processing effect package (TorneRen): keeps its parameter values; renders nothing.
using System;
using UnityEngine.Rendering.PostProcessing;

namespace TorneRen
{
    [Serializable]
    public sealed class TiltShift : PostProcessEffectSettings
    {
        public IntParameter downScale = new IntParameter { value = 2 };
        public FloatParameter curve = new FloatParameter { value = 5f };
        public FloatParameter intensity = new FloatParameter { value = 1f };
        public BoolParameter fastmode = new BoolParameter { value = false };
    }
}
