/*
 * A selectable option that stands for one LevelSequence.ControlType, with an overlay button over
 * its whole background that feeds clicks into the base click handling. It uses its own scale
 * values from viewSettings and shows hover through the overlay button's animator.
 */
using TMPro;
using UnityEngine;

namespace Boardgame.NonVR.Ui
{
    public class NonVrMultiplayerControlTypeOption : NonVrSelectableOptionBase
    {
        [SerializeField] private LevelSequence.ControlType controlType;
        public LevelSequence.ControlType ControlType => controlType;

        [SerializeField] private NonVrButton overlayButton;
        protected override void Awake()
        {
            // The base Awake runs first so the option is set up before the overlay click is routed
            // to HandleClickAction.
            base.Awake();
            // Extra's button to cover its entire background
            overlayButton.clickCallback += HandleClickAction;
        }
        
        protected override void InitializeScaleStates()
        {
            // The flag makes this run only once, however many times the base class calls it.
            if (scaleStatesInitialized)
                return;

            scaleStatesInitialized = true;
            // Uses the control-option scale values from viewSettings in place of the base class
            // values.
            hoveredScale = viewSettings.hoveredControlOptionScale;
            selectedScale = viewSettings.selectedControlOptionScale;
            hoveredAndSelectedScale = viewSettings.hoveredAndSelectedControlOptionScale;
            // Applies the chosen scale at once.
            UpdateScaleState(false);
        }

        protected override void OnHoveredStateChanged(bool newValue)
        {
            // Drives the overlay button's "Highlighted" animator bool.
            overlayButton.animator.SetBool("Highlighted", newValue);
        }

        /// <summary>
        /// Lets outside code turn the highlight off without changing any other state.
        /// </summary>
        public void ClearHoveredState()
        {
            OnHoveredStateChanged(false);
        }

        /// <summary>
        /// Selection changes have no extra effect on this option.
        /// </summary>
        protected override void OnSelectedStateChanged(bool newValue)
        {
        }
    }
}
