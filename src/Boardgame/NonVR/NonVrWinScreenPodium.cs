/*
 * Adds a podium camera and a raw image to a non-VR win-screen podium.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.NonVR
{
    public class NonVRWinScreenPodium : WinScreenPodium
    {
        public Camera podiumCamera;
        public RawImage podiumRenderTexture;
    }
}
