/*
 * Shared asset for the setup screen's selectable options. It holds the material for unavailable
 * options, the hover and selection scales, the glow colors of the blurred mask, and the durations
 * and easing of the scale and glow tweens.
 */
using UnityEngine;
using Fidelity;

namespace Boardgame.NonVR.Ui
{
    [CreateAssetMenu(fileName = "NonVrMultiplayerSetupViewSettings", menuName = "ScriptableObjects/Non VR/Multiplayer Setup View Settings")]
    public class NonVrMultiplayerSetupViewSettings : ScriptableObject
    {
        /// <summary>
        /// Set on an option's image while it is unavailable, and cleared while it is available.
        /// </summary>
        public Material unavailableLeafletMaterial;

        [Header("Appearance Settings")]
        public Vector3 hoveredLeafletScale = new Vector3(1.12f, 1.12f, 1f);
        public Vector3 selectedLeafletScale = new Vector3(1.15f, 1.15f, 1f);
        public Vector3 hoveredAndSelectedLeafletScale = new Vector3(1.18f, 1.18f, 1f);

        public Vector3 hoveredControlOptionScale = new Vector3(1.05f, 1.05f, 1f);
        public Vector3 selectedControlOptionScale = new Vector3(1.08f, 1.08f, 1f);
        public Vector3 hoveredAndSelectedControlOptionScale = new Vector3(1.12f, 1.12f, 1f);

        public Color glowBlurredMaskColor = new Color(1f, 1f, 1f, 1f);
        public Color darkBlurredMaskColor = new Color(0f, 0f, 0f, 1f);

        /// <summary>
        /// Used instead of the main pair by options whose useAlternateGlowColor is set. The dark
        /// color here is half transparent.
        /// </summary>
        public Color alternateGlowBlurredMaskColor = new Color(1f, 1f, 1f, 1f);
        public Color alternateDarkBlurredMaskColor = new Color(0f, 0f, 0f, 0.5f);

        [Header("Tween Settings")]
        public float scaleUpTweenDuration = 0.3f;
        public LeanTweenType scaleUpTweenType = LeanTweenType.easeOutBack;

        public float scaleDownTweenDuration = 0.2f;
        public LeanTweenType scaleDownTweenType = LeanTweenType.easeInBack;

        public float glowInTweenDuration = 0.4f;
        public LeanTweenType glowInTweenType = LeanTweenType.linear;
        
        public float glowOutTweenDuration = 0.4f;
        public LeanTweenType glowOutTweenType = LeanTweenType.linear;
    }
}
