/*
 * Holds the tunable values for the non-VR card hand in a ScriptableObject asset: prefabs, fan
 * layout spacing, offsets and angles, and the durations and LeanTween ease types for raising,
 * hovering, dragging between hand, HUD and board, name plates, the card counter and gamepad moves.
 * The field initialisers only apply to newly created assets; values serialized in an existing
 * asset take their place. OnValidate raises PropertyChanged so that subscribers can react when a
 * value is edited in the inspector. GetCardRaiseScale picks the hover scale depending on the input
 * device and the screen size.
 */
using UnityEngine;
using System;

namespace Boardgame.NonVR.Cards
{
    /// <summary>
    /// CreateAssetMenu adds an entry under the Unity editor's Create menu at the given path, so
    /// assets of this type can be made from the editor.
    /// </summary>
    [CreateAssetMenu(fileName = "NonVRCardHandSettings", menuName = "ScriptableObjects/Non VR/Card Hand Settings")]
    public class NonVRCardHandSettings : ScriptableObject
    {
        /// <summary>
        /// Prefabs the card hand instantiates; they have no default, so they must be assigned in
        /// the asset.
        /// </summary>
        [Header("Prefabs")]
        public GameObject cardHolderPrefab;
        public GameObject cardHandCardPrefab;

        /// <summary>
        /// Fan layout values; the Left/Right fields come in pairs, and the seed is a fixed uint so
        /// the random Y offset can be reproduced.
        /// </summary>
        [Header("Card Fan Arrangement")]
        public float cardFanCardSpaceMin = 70;
        public float cardFanCardSpaceMax = 150;
        public float cardFanOffsetYLeft = 80;
        public float cardFanOffsetYRight = 32;
        public uint cardFanRandomSeed = 353;
        public float cardFanRandomOffsetY = 30;
        public float cardFanAngleZLeft = 20;
        public float cardFanAngleZRight = -18;

        /// <summary>
        /// Durations in this and the following sections are LeanTween times in seconds, each paired
        /// with a LeanTweenType easing curve.
        /// </summary>
        [Header("Card Fan Animations")]
        public float cardHandRaiseTweenDuration = 0.5f;
        public LeanTweenType cardHandRaiseTweenType = LeanTweenType.easeOutCubic;
        public float cardHandLowerTweenDuration = 0.3f;
        public LeanTweenType cardHandLowerTweenType = LeanTweenType.easeInCubic;

        /// <summary>
        /// Hover feedback; the two scale values are chosen between in GetCardRaiseScale.
        /// </summary>
        [Header("Card Mouse Over Effects")]
        public float cardRaiseDistance = 10;
        public float cardRaiseScale = 1.6f;
        public float cardRaiseScaleOnSmallScreen = 2f;
        public float cardRaiseTweenDuration = 0.13f;
        public LeanTweenType cardRaiseTweenType = LeanTweenType.easeOutBack;
        public float cardLowerTweenDuration = 0.06f;
        public LeanTweenType cardLowerTweenType = LeanTweenType.easeOutBack;

        /// <summary>
        /// Each drag transition has one duration shared by separate ease types for position,
        /// rotation and scale.
        /// </summary>
        [Header("Card Drag Transitions")]
        public float transitionFromHandToHudDuration = 0.2f;
        public LeanTweenType transitionFromHandToHudPositionTweenType = LeanTweenType.easeOutBack;
        public LeanTweenType transitionFromHandToHudRotationTweenType = LeanTweenType.easeOutBack;
        public LeanTweenType transitionFromHandToHudScaleTweenType = LeanTweenType.easeOutBack;

        [Space]
        public float transitionFromHudToHandDuration = 0.12f;
        public LeanTweenType transitionFromHudToHandPositionTweenType = LeanTweenType.easeOutBack;
        public LeanTweenType transitionFromHudToHandRotationTweenType = LeanTweenType.easeOutBack;
        public LeanTweenType transitionFromHudToHandScaleTweenType = LeanTweenType.easeOutBack;

        [Space]
        public float transitionFromHudToBoardDuration = 0.12f;
        public LeanTweenType transitionFromHudToBoardPositionTweenType = LeanTweenType.easeInQuint;
        public LeanTweenType transitionFromHudToBoardRotationTweenType = LeanTweenType.easeInSine;
        public LeanTweenType transitionFromHudToBoardScaleTweenType = LeanTweenType.easeInQuint;

        [Space]
        public float transitionFromBoardToHudDuration = 0.12f;
        public LeanTweenType transitionFromBoardToHudPositionTweenType = LeanTweenType.easeOutQuint;
        public LeanTweenType transitionFromBoardToHudRotationTweenType = LeanTweenType.easeOutSine;
        public LeanTweenType transitionFromBoardToHudScaleTweenType = LeanTweenType.easeOutQuint;

        [Space]
        public float transitionFromBoardToHandDuration = 0.12f;
        public LeanTweenType transitionFromBoardToHandPositionTweenType = LeanTweenType.easeOutQuint;
        public LeanTweenType transitionFromBoardToHandRotationTweenType = LeanTweenType.easeOutSine;
        public LeanTweenType transitionFromBoardToHandScaleTweenType = LeanTweenType.easeOutQuint;

        [Space]
        public float namePlateAnimationTime = 0.5f;
        public LeanTweenType namePlateHideAnimationTweenType = LeanTweenType.easeOutQuint;
        public LeanTweenType namePlateShowAnimationTweenType = LeanTweenType.easeInQuint;

        [Space]
        public float cardCounterAnimationTime = 0.4f;
        public LeanTweenType cardCounterAnimationType = LeanTweenType.easeInOutSine;

        /// <summary>
        /// Timings used when the cards are driven by a gamepad.
        /// </summary>
        [Header("Gamepad controller transitions")]
        [Space]
        public float hudToBoardAnimTime = 0.3f;
        public float cardOnPointScaleAnimTime = 0.4f;
        public LeanTweenType cardOnPointScaleTweenType = LeanTweenType.easeOutSine;
        public float cardHandToOnScreenPointAnimTime = 0.3f;
        public LeanTweenType cardHandToOnScreenPointTweenType = LeanTweenType.easeInQuad;
        public float boardToHudPointAnimTime = 0.2f;
        public float hudPointToCardHandAnimTime = 0.4f;
        public float moveCardAnimTime = 0.25f;
        public LeanTweenType moveCardTweenType = LeanTweenType.easeInSine;
        public float trashingAnimTime = 0.5f;
        public LeanTweenType trashingTweenType = LeanTweenType.easeInSine;

        /// <summary>
        /// Raised only from OnValidate, which Unity calls in the editor when a serialized value
        /// changes or the asset is loaded.
        /// </summary>
        public event Action PropertyChanged;

        

        private void OnValidate()
        {
            PropertyChanged?.Invoke();
        }

        public float GetCardRaiseScale()
        {
            // With mouse input the small-screen value is never used: the result is cardRaiseScale
            // (1.6 by default).
            if (!NonVrInput.IsGamepad)
                return cardRaiseScale;

            // With a gamepad, a small screen gives cardRaiseScaleOnSmallScreen (2 by default),
            // otherwise cardRaiseScale (1.6).
            return GlobalCanvasScalerController.IsSmallScreen() ? cardRaiseScaleOnSmallScreen : cardRaiseScale;
        }
    }
}
