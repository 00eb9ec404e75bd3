/*
 * Lazily creates one shared audio anchor, parented to the active camera one unit in front of it,
 * and hands out its transform. When no active camera exists it logs a warning, returns null and
 * creates nothing.
 */
using Prototyping;
using UnityEngine;

namespace Boardgame.NonVR
{
    public static class NonVRCameraAudio
    {
        static Transform transform = null;

        public static Transform Transform
        {
            get
            {
                // Unity's overloaded null check makes a destroyed anchor compare as null, so a new
                // one is made under the current camera.
                if (transform == null)
                {
                    if (RG.ActiveCamera == null)
                    {
                        RG.LogWarn($"[{nameof(NonVRCameraAudio)}] RG.ActiveCamera doesn't exist!");
                        return null;
                    }

                    transform = new GameObject($"[{nameof(NonVRCameraAudio)}] Audio transform").transform;
                    transform.SetParent(RG.ActiveCamera.transform, false);
                    transform.localPosition = Vector3.forward;
                }
                return transform;
            }
        }
        
        /// <summary>
        /// Reading this property creates the anchor as a side effect.
        /// </summary>
        public static bool HasTransform => Transform != null;
    }
}
