using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Fidelity.Localization;

namespace Boardgame.NonVR.Ui.Cosmetics
{
    /// <summary>
    /// Selectable cosmetic tile in a toggle group. UI focus (select/deselect) drives the toggle
    /// state, and a toggle turning on raises SelectedCallback.
    /// </summary>
    public class NonVrCosmeticItem : NonVrCosmeticTileBase, ISelectHandler, IDeselectHandler
    {
        [SerializeField]
        private NonVrToggleCosmetic toggleButton;

        [SerializeField]
        private GameObject equippedDecoration;

        [SerializeField]
        private GameObject newDecoration;

        private UnityAction<bool> toggleButtonValueChangedUnityAction;

        private Enum cosmetic;
        
        /// <summary>
        /// Tracked apart from the value so that a null cosmetic can be told from one that was never
        /// assigned.
        /// </summary>
        private bool cosmeticSet = false;

        public bool isRevealed;
        public Enum Cosmetic
        {
            get => cosmetic;
            set
            {
                cosmetic = value;
                cosmeticSet = true;
            }
        }

        public bool IsCosmeticSet => cosmeticSet;

        public Action<NonVrCosmeticItem> SelectedCallback { get; set; }

        public Action<NonVrCosmeticItem> SubmittedCallback { get; set; }

        void Awake()
        {
            toggleButtonValueChangedUnityAction = OnToggleButtonValueChanged;
            toggleButton.onValueChanged.AddListener(toggleButtonValueChangedUnityAction);
            toggleButton.submitCallback += OnToggleButtonSubmitted;
        }

        void OnDestroy()
        {
            toggleButton.onValueChanged.RemoveListener(toggleButtonValueChangedUnityAction);
            toggleButton.submitCallback -= OnToggleButtonSubmitted;
        }

        public bool IsEquipped
        {
            get => equippedDecoration.activeSelf;
            set => equippedDecoration.SetActive(value);
        }

        public bool IsNew
        { 
            get => newDecoration.activeSelf; 
            set => newDecoration.SetActive(value); 
        }

        public bool IsSelected
        {
            // This selected state is sent by the ToggleGroup
            get => toggleButton.isOn;
            // Allows the input system to control what cosmetic is selected within the toggle group
            set
            {
                // The guard stops repeat sets from starting another coroutine or raising the
                // toggle event again.
                if (value != IsSelected)
                {
                    toggleButton.isOn = value;
                    StartCoroutine(ForceToggleButtonVisibilityUpdate());
                }
            }
        }

        public void OnSelect(BaseEventData eventData)
        {
            IsSelected = true;
        }

        public void OnDeselect(BaseEventData eventData)
        {
            IsSelected = false;
        }

        /// <summary>
        /// Waits one frame and then disables and re-enables the toggle so its visuals redraw after
        /// the group change.
        /// </summary>
        private IEnumerator ForceToggleButtonVisibilityUpdate()
        {
            yield return null; // Needed, don't change, don't remove
            toggleButton.enabled = false; // NOTE: Have to do this manually, as the ToggleGroup won't force the toggle render on the same frame
            toggleButton.enabled = true; // NOTE: Have to do this manually, as the ToggleGroup won't force the toggle render on the same frame
        }

        public ToggleGroup ToggleGroup
        {
            get => toggleButton.group;
            set => toggleButton.group = value;
        }

        private void OnToggleButtonValueChanged(bool selected)
        {
            // If this toggle has been selected by the player, send the appropriate callback
            if (selected)
            {
                SelectedCallback?.Invoke(this);
            }
        }

        private void OnToggleButtonSubmitted()
        {
            SubmittedCallback?.Invoke(this);
        }
    }
}
