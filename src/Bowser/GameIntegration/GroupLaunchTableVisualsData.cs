/*
 * Holds per-table visual references: the parallel arrays joinBanners, joinHandIcons, joinEffects
 * and joinLoadingBars are indexed by table slot, and the colours default to black for idle icons
 * and white for highlighted ones.
 */
using UnityEngine;
using TMPro;

namespace Bowser.GameIntegration
{
    public class GroupLaunchTableVisualsData : MonoBehaviour
    {
        public GameObject slotHighlight;
        public SpriteRenderer slotIcon;
        public ParticleSystem centerMagicEffect;
        public GameObject[] joinBanners;
        public SpriteRenderer[] joinHandIcons;
        public ParticleSystem[] joinEffects;
        public SpriteRenderer[] joinLoadingBars;

        [Header("Visuals")]
        public Color iconsDefaultColor = Color.black;
        public Color iconsHighlightColor = Color.white;
    }
}
