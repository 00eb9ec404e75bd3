/*
 * Holds the dialog's tween timings as a ScriptableObject asset: reveal and conceal durations in
 * seconds, plus the LeanTween easing curve used for each.
 */
using UnityEngine;

namespace Boardgame.NonVR.Ui
{
    [CreateAssetMenu(fileName = "NonVrAnimatedQueryDialogSettings", menuName = "ScriptableObjects/Non VR/Animated Query Dialog Settings", order = 0)]
    public class NonVrAnimatedQueryDialogSettings : ScriptableObject
    {
        [Header("Tween Settings")]
        
        public float revealTweenDuration = 0.3f;
        public LeanTweenType revealTweenType = LeanTweenType.easeOutCubic;
        public float concealTweenDuration = 0.2f;
        public LeanTweenType concealTweenType = LeanTweenType.easeInCubic;
        public float startTimeDifference = 0.06f;
    }
}
