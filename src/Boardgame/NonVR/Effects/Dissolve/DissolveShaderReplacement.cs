using System;
using System.Collections.Generic;
using UnityEngine;
using Boardgame.NonVR.CameraControl;
#if UNITY_EDITOR
#endif


namespace Boardgame.NonVR.Effects.Dissolve
{
    [Serializable]
    public class DissolveShaderReplacement
    {
        [Serializable]
        public struct ShadersPairs
        {
            public Shader sourceShader;
            public Shader replaceShader;
        }
        public List<ShadersPairs> shadersPairs;
        public Shader GetReplacement(Shader source)
        {
            for (int i = 0; i < shadersPairs.Count; i++)
            {
                if (shadersPairs[i].sourceShader == source)
                {
                    return shadersPairs[i].replaceShader;
                }
            }
            Debug.LogError("Missing replacement for >>> " + source.name + " <<< shader");
            return null;
        }
    }
}
