/*
 * Runs a two-page host setup screen for multiplayer: the first page offers adventure leaflets and
 * an advance button, and the second offers control-type options and privacy buttons. InjectContext
 * gathers the leaflets, marks those barred in the demo as unavailable, and subscribes to option
 * clicks. On non-VR platforms it also subscribes to menu input events. Picks made by click or
 * controller confirm go out through the callbacks stored by the two Set...Callback methods. The
 * outside reports the accepted choice back through SetSelectedAdventureType and
 * SetSelectedControlType, which redraw selection and privacy state. Controller focus is held in
 * currentSubpage, the two isSelecting flags and three indices, and every input handler reads and
 * updates that shared state.
 */
using System;
using Boardgame.Ui;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Boardgame.NonVR.Ui
{
    public class NonVrMultiplayerSetupViewController : BaseMultiplayerSetupViewController
    {

        //---------------------------------------------------------
        // Serialized fields
        //

        [Header("--- Adventure Page ---")]
        [SerializeField] private GameObject adventurePage;
        [SerializeField] private GameObject adventureLeafletHolder;
        [SerializeField] private NonVrButton advancePageButton;

        /// <summary>
        /// Filled in InjectContext from every child of adventureLeafletHolder, inactive ones
        /// included. The child order fixes the index order that navigation and
        /// ResetToFirstAvailableAdventureIndex use.
        /// </summary>
        private NonVrMultiplayerAdventureLeaflet[] adventureLeaflets;

        [Header("--- Control Type and Privacy Page ---")]
        [SerializeField] private GameObject controlTypePage;
        [SerializeField] private NonVrMultiplayerControlTypeOption[] controlTypeOptions;
        [SerializeField] private GameObject privacyButtonsHolder;
        [SerializeField] private Transform privacyButtonsShowPosition;
        [SerializeField] private Transform privacyButtonsHidePosition;
        [SerializeField] private NonVrButton[] privacyButtons;
        /// <summary>
        /// Index into privacyButtons. SetWhetherControlTypeChosen leaves that button interactable
        /// only while currentControlType is OneHero.
        /// </summary>
        [Tooltip("Which privacy button corresponds to a public game")]
        [SerializeField] private int publicButtonIndex;

        [Header("--- General ---")]
        [SerializeField] private DefaultSelection defaultSelector;

        #region Variables

        /// <summary>
        /// Both callbacks stay null until the base-class setters are called, so every invoke here
        /// uses ?. and does nothing without them.
        /// </summary>
        private Action<LevelSequence.GameType> adventureSelectedCallback;
        private Action<LevelSequence.ControlType> controlTypeSelectedCallback;

        /// <summary>
        /// None means the adventure page is showing and HeroNumber means the control-type page is
        /// showing. Every switch on this value handles None in its default branch.
        /// </summary>
        private HostGameSubpage currentSubpage = HostGameSubpage.None;

        /// <summary>
        /// True while controller focus is on the leaflet row, false while it is on the advance
        /// button.
        /// </summary>
        private bool isSelectingAdventure;
        /// <summary>
        /// Index of the leaflet that has controller hover. It is not necessarily the one the
        /// outside has confirmed.
        /// </summary>
        private int selectedAdventureIndex;
        private int selectedPrivacyButtonIndex;

        private int selectedControlTypeIndex;
        /// <summary>
        /// True while controller focus is on the control-type row, false while it is on the privacy
        /// buttons.
        /// </summary>
        private bool isSelectingControlType;
        /// <summary>
        /// Set only by SetWhetherControlTypeChosen. It gates privacy button interactability and
        /// visibility, and it keeps vertical navigation on the option row.
        /// </summary>
        private bool hasSelectedControlType;
        private const LevelSequence.ControlType defaultControlType = LevelSequence.ControlType.OneHero;
        /// <summary>
        /// Last value passed to SetSelectedControlType, used to mark the matching option as
        /// selected.
        /// </summary>
        private LevelSequence.ControlType currentControlType = defaultControlType;

        private int privacyTweenId = -1;

        /// <summary>
        /// Turned on by ForceRestoreUiSelection and off by ExitControllerSelectionMode. It decides
        /// whether hover highlights and EventSystem focus are drawn or cleared.
        /// </summary>
        private bool inControllerMode;

        /// <summary>
        /// OnEnable does nothing until InjectContext has run, because adventureLeaflets is still
        /// null before then.
        /// </summary>
        private bool initialized;

        /// <summary>
        /// Id of the pending delayed call that re-enables submit. A value of -1 means none is
        /// pending.
        /// </summary>
        private int buttonLockTweenId = -1;
        private const float delayBeforeSubmittingRoomType = .2f;

        private const float privacyTweenTime = .2f;

        private enum HostGameSubpage
        {
            None,
            HeroNumber
        }

        #endregion

        #region Initialization and Setup

        public override void InjectContext(GameContext gameContext)
        {
            base.InjectContext(gameContext);

            // Passing true includes inactive children, so leaflets on a hidden page are still
            // found.
            adventureLeaflets = adventureLeafletHolder.GetComponentsInChildren<NonVrMultiplayerAdventureLeaflet>(true);
            foreach (NonVrMultiplayerAdventureLeaflet leaflet in adventureLeaflets) {
                bool isOptionAllowedInDemo = !IsDisallowedInDemo(leaflet.GameType);
                leaflet.IsAvailable = isOptionAllowedInDemo;
                leaflet.ClickedAction += AdventureLeafletClickedAction;
            }

            foreach (NonVrMultiplayerControlTypeOption controlTypeOption in controlTypeOptions) {
                controlTypeOption.IsAvailable = true;
                controlTypeOption.ClickedAction += HeroNumberClickedAction;
            }

            // Input hooks are attached only here, so on other platforms only the option click
            // events drive this view.
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform) {
                var menuInputs = NonVrInput.Instance.InputSystem.Menu;
                menuInputs.submit.performed += HandleConfirmInput;
                menuInputs.navigate.performed += HandleNavigateInput;
                menuInputs.changeSelection.performed += HandleChangeSelectionInput;
                NonVrInput.Instance.NavigationStyleResetsSelection += ForceRestoreUiSelection;
                NonVrInput.Instance.NavigationStyleClearsSelection += ExitControllerSelectionMode;

                if (controlTypePage != null) {
                    // The advance button opens the control-type page; it does not submit anything
                    // itself.
                    advancePageButton.clickCallback += () => {
                        SetHeroCountPageVisibility(true);
                    };
                }

                // Picking the default selection returns both pages to their first focus state
                // through ResetSelection.
                defaultSelector.onDefaultSelected += obj =>
                {
                    ResetSelection();
                };
            }

            initialized = true;
        }

        private void AdventureLeafletClickedAction(NonVrSelectableOptionBase optionObject)
        {
            // The as-casts rely on each handler being subscribed only to options of the matching
            // type, which InjectContext ensures.
            NonVrMultiplayerAdventureLeaflet leaflet = optionObject as NonVrMultiplayerAdventureLeaflet;
            adventureSelectedCallback?.Invoke(leaflet.GameType);
        }

        private void HeroNumberClickedAction(NonVrSelectableOptionBase optionObject)
        {
            NonVrMultiplayerControlTypeOption option = optionObject as NonVrMultiplayerControlTypeOption;
            controlTypeSelectedCallback?.Invoke(option.ControlType);
            // A click shows the privacy buttons right away. Whether they are interactable still
            // depends on SetWhetherControlTypeChosen.
            SetPrivacyButtonsVisibility(true);
        }

        private void OnEnable()
        {
            // On each re-enable, any pending submit lock is finished first. Cancelling with true
            // runs its completion, so buttons can submit again. The view then goes back to the
            // adventure page, reports the default control type and clears the control-type choice.
            if(initialized) {
                if(buttonLockTweenId > -1) {
                    LeanTween.cancel(buttonLockTweenId, true);
                }
                ReturnToInitialSelection();
                controlTypeSelectedCallback?.Invoke(defaultControlType);
                SetWhetherControlTypeChosen(false);
            }
        }
        #endregion

        #region Updating UI

        /// <summary>
        /// Called when the navigation style needs a selection again. It enters controller mode and
        /// restores focus to whichever element the current page and isSelecting flags point at.
        /// </summary>
        private void ForceRestoreUiSelection() {
            inControllerMode = true;
            
            switch(currentSubpage) {
                default:
                    if(isSelectingAdventure) {
                        ReselectAdventure();
                    }
                    else {
                        ReselectAdvancePageButton();
                    }
                    break;
                case HostGameSubpage.HeroNumber:
                    if(isSelectingControlType) {
                        ReselectHeroNumber();
                    } 
                    else {
                        ReselectPrivacyButton();
                    }
                    break;
            }
        }

        private void ExitControllerSelectionMode() {
            inControllerMode = false;
            // The bounds check guards against an index that no longer fits controlTypeOptions
            // before its hover is cleared.
            if(selectedControlTypeIndex >= 0 && selectedControlTypeIndex < controlTypeOptions.Length) {
                controlTypeOptions[selectedControlTypeIndex].ClearHoveredState();
            }
            NonVrUiUtils.ClearCurrentSelectedObjectIfViewActive(this);
        }

        /// <summary>
        /// Puts both pages back to their first focus state without changing which page is visible.
        /// Focus goes to the leaflet row at the first available leaflet, with the control-type and
        /// privacy indices at 0, and submit is unlocked. In controller mode the hover is redrawn;
        /// for mouse use every highlight is cleared.
        /// </summary>
        private void ResetSelection()
        {
            isSelectingAdventure = true;
            ResetToFirstAvailableAdventureIndex();

            SetWhetherButtonsCanSubmit(true);

            // Reselect for controller, or else deselect all options for mouse
            if(inControllerMode && isActiveAndEnabled) {
                ReselectAdventure();
            }
            else {
                for (int i = 0, l = adventureLeaflets.Length; i < l; i++) {
                    adventureLeaflets[i].IsHovered = false;
                    adventureLeaflets[i].IsSelected = false;
                }
            }
            
            isSelectingControlType = true;
            selectedControlTypeIndex = 0;
            selectedPrivacyButtonIndex = 0;

            // Reselect for controller, or else deselect all options for mouse
            if(inControllerMode && isActiveAndEnabled) {
                ReselectHeroNumber();
            }
            else {
                for (int i = 0, l = controlTypeOptions.Length; i < l; i++) {
                    controlTypeOptions[i].IsHovered = false;
                    controlTypeOptions[i].IsSelected = false;
                }
            }

            // Mouse use keeps no EventSystem selection, so stale button focus is removed.
            if(!inControllerMode && isActiveAndEnabled) {
                NonVrUiUtils.ClearCurrentSelectedObject();
            }
        }

        public override void SetAdventureSelectedCallback(Action<LevelSequence.GameType> adventureSelectedCallback)
        {
            this.adventureSelectedCallback = adventureSelectedCallback;
        }

        public override void SetControlTypeSelectedCallback(Action<LevelSequence.ControlType> controlTypeSelectedCallback)
        {
            this.controlTypeSelectedCallback = controlTypeSelectedCallback;
        }

        /// <summary>
        /// True while the control-type page is showing.
        /// </summary>
        public override bool IsSubPageOpen() {
            return currentSubpage != HostGameSubpage.None;
        }

        #endregion

        #region Selection Stuff

        /// <summary>
        /// Handles one navigation step. Any non-zero vertical value switches focus between an
        /// option row and its button, and a horizontal value moves along the focused row. Rounding
        /// turns a stick value such as 0.7 into 1 and 0.3 into 0.
        /// </summary>
        private void HandleNavigateInput(Vector2 input) {
            if (!isActiveAndEnabled) {
                return;
            }

            // Navigation is read as whole steps: rounding counts an axis value past half as -1 or
            // 1, and smaller stick values are 0.
            int horizontalInput = Mathf.RoundToInt(input.x);
            switch (Mathf.RoundToInt(input.y)) {
                case 0:
                    if (horizontalInput != 0) {
                        switch (currentSubpage) {
                            default:
                                if (isSelectingAdventure) {
                                    adventureLeaflets[selectedAdventureIndex].IsHovered = false;

                                    int numberOfAdventures = adventureLeaflets.Length;
                                    int startSelectionIndex = selectedAdventureIndex;
                                    bool isNewSelectionValid = false;
                                    while(!isNewSelectionValid) {
                                        // Adding the count keeps the sum non-negative before the
                                        // modulo. With 4 leaflets at index 0 and input -1, (0 - 1
                                        // + 4) % 4 = 3. The loop skips unavailable leaflets and
                                        // stops once it is back at the start index, so a row with
                                        // no available leaflet leaves the index where it was.
                                        selectedAdventureIndex = (selectedAdventureIndex + horizontalInput + numberOfAdventures) % numberOfAdventures;
                                        if(selectedAdventureIndex == startSelectionIndex || adventureLeaflets[selectedAdventureIndex].IsAvailable) {
                                            isNewSelectionValid = true;
                                        }
                                    }

                                    adventureLeaflets[selectedAdventureIndex].IsHovered = true;
                                }
                                break;
                            case HostGameSubpage.HeroNumber:
                                if (isSelectingControlType) {
                                    controlTypeOptions[selectedControlTypeIndex].IsHovered = false;

                                    int numberOfControlTypes = controlTypeOptions.Length;
                                    int startSelectionIndex = selectedControlTypeIndex;
                                    bool isNewSelectionValid = false;
                                    while(!isNewSelectionValid) {
                                        // Same wrapping step as for leaflets, but it skips
                                        // control-type options whose IsAvailable is false.
                                        selectedControlTypeIndex = (selectedControlTypeIndex + horizontalInput + numberOfControlTypes) % numberOfControlTypes;
                                        if(selectedControlTypeIndex == startSelectionIndex || controlTypeOptions[selectedControlTypeIndex].IsAvailable) {
                                            isNewSelectionValid = true;
                                        }
                                    }

                                    controlTypeOptions[selectedControlTypeIndex].IsHovered = true;
                                }
                                else {

                                    int numberOfButtons = privacyButtons.Length;
                                    int startSelectionIndex = selectedPrivacyButtonIndex;
                                    bool isNewSelectionValid = false;
                                    while(!isNewSelectionValid) {
                                        // Privacy buttons are skipped when not interactable. The
                                        // chosen one becomes the EventSystem selection instead of
                                        // getting a hover flag.
                                        selectedPrivacyButtonIndex = (selectedPrivacyButtonIndex + horizontalInput + numberOfButtons) % numberOfButtons;
                                        if(selectedPrivacyButtonIndex == startSelectionIndex || privacyButtons[selectedPrivacyButtonIndex].interactable) {
                                            isNewSelectionValid = true;
                                        }
                                    }

                                    NonVrUiUtils.SetCurrentSelectedObject(privacyButtons[selectedPrivacyButtonIndex].gameObject);
                                }
                                break;
                        }
                    }
                    break;
                default:
                    switch (currentSubpage) {
                        default:
                            isSelectingAdventure = !isSelectingAdventure;

                            if (isSelectingAdventure) {
                                ReselectAdventure();
                            }
                            else {
                                ReselectAdvancePageButton();
                            }
                            break;
                        case HostGameSubpage.HeroNumber:
                            // Without a chosen control type, the privacy buttons are not
                            // interactable, so the result stays true and focus remains on the
                            // options. For example, if hasSelectedControlType is false the
                            // expression is true whatever the current value.
                            isSelectingControlType = !isSelectingControlType || !hasSelectedControlType;

                            if (isSelectingControlType) {
                                ReselectHeroNumber();
                            }
                            else {
                                ReselectPrivacyButton();
                            }
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// A single-axis selection-change value is handled as a horizontal navigation step.
        /// </summary>
        private void HandleChangeSelectionInput(float input)
        {
            Vector2 horizontalInput = new Vector2(input, 0);
            HandleNavigateInput(horizontalInput);
        }

        /// <summary>
        /// Confirm only acts while focus is on an option row. When focus is on the advance or
        /// privacy button, this method does nothing.
        /// </summary>
        private void HandleConfirmInput() {
            if (!isActiveAndEnabled) {
                return;
            }

            switch (currentSubpage) {
                default:
                    if (isSelectingAdventure) {
                        // submit
                        adventureSelectedCallback?.Invoke(adventureLeaflets[selectedAdventureIndex].GameType);
                        for (int i = 0, l = adventureLeaflets.Length; i < l; i++) {
                            // Marks the confirmed leaflet right away, ahead of any
                            // SetSelectedAdventureType call from the callback's receiver.
                            adventureLeaflets[i].IsSelected = (i == selectedAdventureIndex);
                        }

                        // Locks submit for 0.2 s, so the advance button that gains focus on the
                        // next line cannot submit until then.
                        DisableButtonSubmitForDuration(delayBeforeSubmittingRoomType);

                        ReselectAdvancePageButton();
                    }
                    break;
                case HostGameSubpage.HeroNumber:
                    if (isSelectingControlType) {
                        // submit

                        controlTypeSelectedCallback?.Invoke(controlTypeOptions[selectedControlTypeIndex].ControlType);

                        DisableButtonSubmitForDuration(delayBeforeSubmittingRoomType);

                        // Reapplies the current chosen state. If the callback led to
                        // SetSelectedControlType, the flag is already true here and the privacy
                        // buttons come up enabled.
                        SetWhetherControlTypeChosen(hasSelectedControlType);

                        selectedPrivacyButtonIndex = 0;
                        ReselectPrivacyButton();
                    }
                    break;
            }
        }

        /// <summary>
        /// Moves controller focus to the leaflet row. Clearing the EventSystem selection stops the
        /// advance button from also showing as focused, and only selectedAdventureIndex is hovered.
        /// </summary>
        private void ReselectAdventure()
        {
            isSelectingAdventure = true;
            NonVrUiUtils.ClearCurrentSelectedObjectIfViewActive(this);

            for (int i = 0, l = adventureLeaflets.Length; i < l; i++)
            {
                adventureLeaflets[i].IsHovered = i == selectedAdventureIndex;
            }
        }

        /// <summary>
        /// Moves focus to the advance button and removes every leaflet hover. The null check allows
        /// a layout without that button.
        /// </summary>
        private void ReselectAdvancePageButton()
        {
            isSelectingAdventure = false;
            if (isActiveAndEnabled && advancePageButton != null) {
                NonVrUiUtils.SetCurrentSelectedObject(advancePageButton.gameObject);
            }

            for (int i = 0, l = adventureLeaflets.Length; i < l; i++) {
                adventureLeaflets[i].IsHovered = false;
            }
        }

        /// <summary>
        /// Moves focus to the control-type row. Selection marks are redrawn so that only the option
        /// matching currentControlType appears selected, and only once a type is chosen.
        /// </summary>
        private void ReselectHeroNumber()
        {
            isSelectingControlType = true;
            NonVrUiUtils.ClearCurrentSelectedObjectIfViewActive(this);

            for (int i = 0, l = controlTypeOptions.Length; i < l; i++)
            {
                controlTypeOptions[i].IsHovered = i == selectedControlTypeIndex;
                controlTypeOptions[i].IsSelected = hasSelectedControlType && currentControlType == controlTypeOptions[i].ControlType;
            }
        }

        private void ReselectPrivacyButton()
        {
            // Returns before touching isSelectingControlType, so focus flags stay unchanged while
            // the view is inactive.
            if (!isActiveAndEnabled) {
                return;
            }

            isSelectingControlType = false;

            // If the remembered button is not interactable, focus falls back to the first
            // interactable one. If none is, the index is kept.
            if (!privacyButtons[selectedPrivacyButtonIndex].interactable) {
                for (int i = 0, l = privacyButtons.Length; i < l; i++) {
                    if (privacyButtons[i].interactable) {
                        selectedPrivacyButtonIndex = i;
                        break;
                    }
                }
            }

            NonVrUiUtils.SetCurrentSelectedObject(privacyButtons[selectedPrivacyButtonIndex].gameObject);

            for (int i = 0, l = controlTypeOptions.Length; i < l; i++) {
                controlTypeOptions[i].IsHovered = false;
                controlTypeOptions[i].IsSelected = hasSelectedControlType && currentControlType == controlTypeOptions[i].ControlType;
            }
        }

        /// <summary>
        /// Only one lock is pending at a time. An earlier lock is finished first, which runs its
        /// unlock, and then a new lock starts.
        /// </summary>
        private void DisableButtonSubmitForDuration(float duration) {
            if(buttonLockTweenId > -1) {
                LeanTween.cancel(buttonLockTweenId, true);
            }
            SetWhetherButtonsCanSubmit(false);

            buttonLockTweenId = LeanTween.delayedCall(duration, () =>
            {
                SetWhetherButtonsCanSubmit(true);
            }).id;
        }

        private void SetWhetherButtonsCanSubmit(bool state) {
            for (int i = 0, l = privacyButtons.Length; i < l; i++) {
                privacyButtons[i].CanSubmit = state;
            }
            // The advance button shares the same lock as the privacy buttons.
            advancePageButton.CanSubmit = state;
        }

        #endregion

        #region External Changes to Selection

        /// <summary>
        /// Called from outside with the accepted adventure. It marks the matching leaflet as
        /// selected and disables the advance button for game types barred in the demo.
        /// </summary>
        public override void SetSelectedAdventureType(LevelSequence.GameType gameType) {
            foreach (NonVrMultiplayerAdventureLeaflet leaflet in adventureLeaflets) {
                bool isSelected = leaflet.GameType == gameType;
                leaflet.IsSelected = isSelected;
            }

            bool isAdvanceButtonInteractable = !IsDisallowedInDemo(gameType);
            advancePageButton.interactable = isAdvanceButtonInteractable;
        }

        public override void SetSelectedControlType(LevelSequence.ControlType controlType) {
            currentControlType = controlType;
            SetWhetherControlTypeChosen(true);
        }

        /// <summary>
        /// Applies the chosen or unchosen state to both option marks and privacy buttons, then
        /// shows or hides the buttons. Unchosen makes every privacy button non-interactable and
        /// hidden. Chosen with OneHero enables every button. Chosen with any other type enables all
        /// except the one at publicButtonIndex.
        /// </summary>
        private void SetWhetherControlTypeChosen(bool isChosen) {
            hasSelectedControlType = isChosen;

            for (int i = 0, l = controlTypeOptions.Length; i < l; i++) {
                controlTypeOptions[i].IsSelected = isChosen && controlTypeOptions[i].ControlType == currentControlType;
            }
            for (int i = 0, l = privacyButtons.Length; i < l; i++) {
                bool isInteractable = isChosen && (i != publicButtonIndex || currentControlType == LevelSequence.ControlType.OneHero);
                privacyButtons[i].interactable = isInteractable;
            }

            SetPrivacyButtonsVisibility(isChosen);
        }
        #endregion

        /// <summary>
        /// True only while the view is active, in controller mode, and focus has moved from the
        /// leaflets to the advance button.
        /// </summary>
        public bool IsAdventureChosen() {
            return isActiveAndEnabled ? !isSelectingAdventure && inControllerMode : false;
        }

        #region Sub-page Management

        /// <summary>
        /// Swaps which page is active and records it in currentSubpage. Privacy buttons are redrawn
        /// to match the stored chosen state, and in controller mode focus moves to the newly shown
        /// page's option row.
        /// </summary>
        private void SetHeroCountPageVisibility(bool visible)
        {
            currentSubpage = visible ? HostGameSubpage.HeroNumber : HostGameSubpage.None;
            adventurePage.SetActive(!visible);

            if (controlTypePage != null) {
                controlTypePage.SetActive(visible);
            }

            SetWhetherControlTypeChosen(hasSelectedControlType);

            if(inControllerMode) {
                if(visible) {
                    ReselectHeroNumber();
                }
                else {
                    ReselectAdventure();
                }
            }
        }

        /// <summary>
        /// Goes back to the adventure page with the first available leaflet selected.
        /// ForceUpdateScaleState snaps each leaflet's scale even if its scale state did not change.
        /// The selected adventure is reported through the callback, so the outside matches the
        /// view.
        /// </summary>
        private void ReturnToInitialSelection()
        {
            ResetToFirstAvailableAdventureIndex();

            SetHeroCountPageVisibility(false);
            ReselectAdventure();
            for (int i = 0, l = adventureLeaflets.Length; i < l; i++) {
                bool shouldSelect = i == selectedAdventureIndex;
                adventureLeaflets[i].IsHovered = inControllerMode && shouldSelect;
                adventureLeaflets[i].IsSelected = shouldSelect;
                adventureLeaflets[i].ForceUpdateScaleState();
                if(shouldSelect) {
                    adventureSelectedCallback?.Invoke(adventureLeaflets[i].GameType);
                }
            }
        }

        private void ResetToFirstAvailableAdventureIndex() {
            for (int i = 0, l = adventureLeaflets.Length; i < l; i++) {
                if (adventureLeaflets[i].IsAvailable) {
                    selectedAdventureIndex = i;
                    return;
                }
            }

            // Falls back to 0 when no leaflet is available or the array is empty.
            selectedAdventureIndex = 0;
        }

        /// <summary>
        /// Only leaves the control-type page. On the adventure page it does nothing.
        /// </summary>
        public void StepBackSelection() {
            if (currentSubpage == HostGameSubpage.HeroNumber) {
                SetHeroCountPageVisibility(false);
                ReselectAdventure();
            }
        }

        /// <summary>
        /// Showing reparents the holder under the show anchor. Unity's SetParent keeps the world
        /// position by default, so the holder then slides from where it was to local Y 0 over 0.2
        /// s. Hiding snaps it to the hide anchor with no tween. A previous slide is cancelled first
        /// so two tweens never fight.
        /// </summary>
        private void SetPrivacyButtonsVisibility(bool visible)
        {
            if(privacyButtonsHolder == null) {
                return;
            }

            if (privacyTweenId > -1) {
                LeanTween.cancel(privacyTweenId);
            }
            
            privacyButtonsHolder.SetActive(visible);

            if (visible) {
                privacyButtonsHolder.transform.SetParent(privacyButtonsShowPosition);
                privacyTweenId = LeanTween.moveLocalY(privacyButtonsHolder, 0f, privacyTweenTime).setEaseOutCubic().id;
            }
            else {
                privacyButtonsHolder.transform.SetParent(privacyButtonsHidePosition);
                privacyButtonsHolder.transform.localPosition = Vector3.zero;
            }
        }

        #endregion

    }
}
