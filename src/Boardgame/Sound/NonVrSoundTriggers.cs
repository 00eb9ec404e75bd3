using System;
using UnityEngine;

namespace Boardgame.Sound
{
    /// <summary>
    /// Sound cues for the level select, camera and card screens.
    /// </summary>
    [Serializable]
    public class NonVrSoundTriggers
    {
        //  LEVEL SELECT
        // leaflet hover
        public SoundTriggerCollection onAdventureLeafletHover;
        // leaflet selected
        public SoundTriggerCollection onAdventureLeafletSelect;

        // CAMERA
        // Transition start
        public SoundTriggerCollection onEntranceLevelCameraTransition;
        /// <summary>
        /// Plays at the start of the onboarding camera transition, separate from the entrance level
        /// one.
        /// </summary>
        public SoundTriggerCollection onOnboardingLevelCameraTransition;
        // Enter FP view
        public SoundTriggerCollection onFirstPersonViewEnter;
        // Exit FP view
        public SoundTriggerCollection onFirstPersonViewExit;

        // CARDS
        // On unlock new cosmetic card
        public SoundTriggerCollection onCosmeticCardUnlock;
        // Targeting a card should be seperate from card target
        public SoundTriggerCollection onCardTargetSnap;
    }
}
