/*
 * Asset holding the LeanTween durations in seconds and the ease types the save view uses for
 * reveal, conceal and transition tweens, plus a start time difference, creatable from the Non VR
 * asset menu.
 */
using UnityEngine;

namespace Boardgame.NonVR.Save
{
    [CreateAssetMenu(fileName = "NonVrSaveViewSettings", menuName = "ScriptableObjects/Non VR/Save View Settings", order = 0)]
    public class NonVrSaveViewSettings : ScriptableObject
    {
        [Header("Tween Settings")]
        public float           revealTweenDuration    = 0.3f;
        public LeanTweenType   revealTweenType        = LeanTweenType.easeOutCubic;
        public float           concealTweenDuration   = 0.2f;
        public LeanTweenType   concealTweenType       = LeanTweenType.easeInCubic;
        public float           transitionTweenDuration = 0.6f;
        public LeanTweenType   transitionTweenType     = LeanTweenType.easeInOutCubic;
        public float           startTimeDifference    = 0.06f;
    }
}
