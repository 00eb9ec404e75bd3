/*
 * Drives the non-VR settings screen. Five page controllers, one per SettingsCategory, are shown
 * one at a time by SetActivePage, which also resets the page's default selection. InjectContext
 * must be called with a GameContext to initialize the pages and listen for settings loading; on
 * non-VR platforms it also hooks menu input. Controller input moves between two modes held in
 * inEditMode: false means focus is on the category buttons, and true means it is on the active
 * page's settings. Update fills the help box every frame from the hovered or selected setting.
 */
using UnityEngine;
using Fidelity.Localization;
using Fidelity.Singleton;
using System;
using Boardgame.Ui.LobbyMenu;

namespace Boardgame.NonVR.Ui.Settings
{
    public class NonVrSettingsViewController : MonoBehaviour
    {
        public enum SettingsCategory
        {
            game,
            audio,
            graphics,
            controls,
            accessibility
        }

        /// <summary>
        /// One inspector entry per category. The button switches to that category, and toggleTarget
        /// is shown only while its page is active.
        /// </summary>
        [Serializable]
        public struct PageData
        {
            public SettingsCategory category;
            public NonVrSettingsPageControllerBase page;
            public NonVrButton button;
            public GameObject toggleTarget;
        }

        [SerializeField]
        private NonVrAccessibilitySettingsPageController accessibilitySettingsPageController;
        [SerializeField]
        private NonVrGameSettingsPageController gameSettingsPageController;
        [SerializeField]
        private NonVrAudioSettingsPageController audioSettingsPageController;
        [SerializeField]
        private NonVrControlsSettingsPageController controlsSettingsPageController;
        [SerializeField]
        private NonVrGraphicsSettingsPageController graphicsSettingsPageController;

        [SerializeField]
        private PageData[] pages;
        [SerializeField]
        private LocalizedText pageTitleLocalizedText;
        [SerializeField]
        private GameObject helpBox;
        [SerializeField]
        private LocalizedText helpTitleLocalizedText;
        [SerializeField]
        private LocalizedText helpDescriptionLocalizedText;
        [SerializeField]
        private ControlPromptGlyph helpDescriptionControlPrompt;
        /// <summary>
        /// When false, the help box is always hidden.
        /// </summary>
        [SerializeField]
        private bool showHints = true;
        [SerializeField]
        private DefaultSelection defaultCategorySelector;

        private NonVrInput nonVrInput;
        /// <summary>
        /// True while controller focus is inside the active page's settings, and false while it is
        /// on the category buttons.
        /// </summary>
        private bool inEditMode = false;
        /// <summary>
        /// Set by navigate and trigger input and cleared when the navigation style clears
        /// selection. It decides what submit does.
        /// </summary>
        private bool useController;
        private NonVrUserSettingsController nonVrUserSettings;
        
        private NonVrSettingsPageControllerBase activePage;

        /// <summary>
        /// Reports a page only while editing inside it; category mode, or having no active page,
        /// gives None.
        /// </summary>
        public LobbyMenuController.SettingsSubContent GetCurrentSubContent()
        {
            if (activePage != null && inEditMode)
            {
                switch (activePage.Category)
                {
                    case SettingsCategory.accessibility:
                        return LobbyMenuController.SettingsSubContent.SettingsAccessibility;
                    case SettingsCategory.game:
                        return LobbyMenuController.SettingsSubContent.SettingsGame;
                    case SettingsCategory.audio:
                        return LobbyMenuController.SettingsSubContent.SettingsAudio;
                    case SettingsCategory.controls:
                        return LobbyMenuController.SettingsSubContent.SettingsControls;
                    case SettingsCategory.graphics:
                        return LobbyMenuController.SettingsSubContent.SettingsGraphics;
                    default:
                        return LobbyMenuController.SettingsSubContent.None;
                }
            }
            return LobbyMenuController.SettingsSubContent.None;
        }

        public void SetCurrentSubContent(LobbyMenuController.SettingsSubContent newContent)
        {
            // Edit mode is cleared first, so a page switch or selection restore below runs in
            // category mode. wasEditing keeps the old mode for the dropdown case.
            bool wasEditing = inEditMode;
            inEditMode = false;

            switch (newContent)
            {
                case LobbyMenuController.SettingsSubContent.SettingsAccessibility:
                    SetActivePage(SettingsCategory.accessibility);
                    break;
                case LobbyMenuController.SettingsSubContent.SettingsGame:
                    SetActivePage(SettingsCategory.game);
                    break;
                case LobbyMenuController.SettingsSubContent.SettingsAudio:
                    SetActivePage(SettingsCategory.audio);
                    break;
                case LobbyMenuController.SettingsSubContent.SettingsControls:
                    SetActivePage(SettingsCategory.controls);
                    break;
                case LobbyMenuController.SettingsSubContent.SettingsGraphics:
                    SetActivePage(SettingsCategory.graphics);
                    break;

                default:
                    // Invalid selection, so close the page if one is open and reset selection
                    if (wasEditing && activePage != null && activePage.HasDropdownOpen())
                    {
                        inEditMode = wasEditing;
                        activePage.CloseOpenDropdown();
                    }
                    else
                    {
                        ForceRestoreUiSelection();
                    }
                    break;
            }
        }

        void Start()
        {
            // Hook up all the buttons
            for (int i = 0, n = pages.Length; i < n; ++i)
            {
                PageData page = pages[i];
                // The struct is copied into a fresh local on each pass, so each lambda captures
                // its own category. Plain assignment replaces any earlier click callback on the
                // button.
                page.button.clickCallback = () => SetActivePage(page.category);
            }
        }

        public void InjectContext(GameContext gameContext)
        {
            gameSettingsPageController.Initialize(gameContext);
            audioSettingsPageController.Initialize(gameContext);
            controlsSettingsPageController.Initialize(gameContext);
            graphicsSettingsPageController.Initialize(gameContext);
            accessibilitySettingsPageController.Initialize(gameContext);

            // Hook up listeners
            nonVrUserSettings = gameContext.nonVr.userSettings;
            // Subscribing and then checking AreSettingsLoaded refreshes the visuals whether the
            // settings load later or have already loaded.
            nonVrUserSettings.SettingsLoaded += OnSettingsLoaded;

            // If settings are already loaded, simulate event
            if (nonVrUserSettings.AreSettingsLoaded)
            {
                OnSettingsLoaded(nonVrUserSettings.Current);
            }

            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                nonVrInput = gameContext.nonVr.Input;
                // Hook up UI nav logic
                InputSystem.MenuInputs menu = NonVrInput.Instance.InputSystem.Menu;
                // Each handler checks isActiveAndEnabled itself, so menu input that arrives while
                // this screen is disabled has no effect.
                menu.submit.performed += StartConfirmInput;
                menu.navigate.performed += HandleNavigateAction;
                menu.changeSelection.performed += HandleTriggerAction;
                menu.scroll.performed += HandleScrollInput;

                // Picking the default category button always returns to category mode.
                defaultCategorySelector.onDefaultSelected += ApplyDefaultCategorySelection;

                nonVrInput.NavigationStyleResetsSelection += ForceRestoreUiSelection;
                nonVrInput.NavigationStyleClearsSelection += ExitControllerSelectionMode;
            }
        }

        /// <summary>
        /// Each time the screen is enabled it starts again on the game page and reloads that page's
        /// visuals; inEditMode is not changed here.
        /// </summary>
        void OnEnable()
        {
            // Ensure menu is reset for use
            SetActivePage(SettingsCategory.game);
            gameSettingsPageController.LoadSettingsVisuals();
        }

        private void OnSettingsLoaded(NonVrUserSettings currentSettings)
        {
            // Refresh visuals
            gameSettingsPageController.LoadSettingsVisuals();
            audioSettingsPageController.LoadSettingsVisuals();
            controlsSettingsPageController.LoadSettingsVisuals();
            graphicsSettingsPageController.LoadSettingsVisuals();
            accessibilitySettingsPageController.LoadSettingsVisuals();
        }

        private void HandleNavigateAction(Vector2 input)
        {
            if (isActiveAndEnabled)
            {
                useController = true;
                ChangeSelectedSetting(input);
            }
        }

        private void HandleTriggerAction(float input)
        {
            if (isActiveAndEnabled)
            {
                useController = true;
                EditSelectedSettingValue(input);
            }
        }

        private void StartConfirmInput()
        {
            if (!isActiveAndEnabled || activePage == null)
            {
                return;
            }

            // Mouse submit only resets the page's default selection; button clicks are handled by
            // the buttons themselves.
            if (!useController)
            {
                // Mouse inputs are handled separately because they're inputs only specifically on buttons
                activePage.ResetToDefaultSelection();
            }
            else if (inEditMode)
            {
                activePage.TryToggleSelectedSetting();
            }
            else
            {
                // Entering edit mode first switches to the page whose category button is selected.
                // Only then is the setting selection restored, because SetActivePage would
                // otherwise reset it.
                inEditMode = true;
                // Force the SelectedObject before reapplying the selection
                ForceApplyPageSelection();
                ForceRestoreUiSelection();
            }
        }

        private void ExitControllerSelectionMode()
        {
            useController = false;
        }

        private void ApplyDefaultCategorySelection(GameObject selectedObject)
        {
            inEditMode = false;
        }

        private void ForceApplyPageSelection()
        {
            // If the selected object is not a category button, the active page stays as it was.
            GameObject currentSelection = NonVrUiUtils.GetCurrentSelectedObject();
            for (int i = 0, n = pages.Length; i < n; ++i)
            {
                PageData page = pages[i];
                if (page.button.gameObject != currentSelection)
                {
                    continue;
                }
                SetActivePage(page.category);
                break;
            }
        }

        private void ForceRestoreUiSelection()
        {
            if (!isActiveAndEnabled || activePage == null)
            {
                return;
            }

            // In edit mode the current selection is cleared so that the page can select its own
            // setting again. In category mode the default category button is applied.
            if (inEditMode)
            {
                NonVrUiUtils.ClearCurrentSelectedObject();
                activePage.RestoreSettingSelection();
            }
            else
            {
                defaultCategorySelector.ApplyDefaultSelectable(false);
            }
        }
        
        public void InitializeLanguages(LobbyMenuController lobbyMenuController)
        {
            gameSettingsPageController.InitializeLanguages(lobbyMenuController);
        }

        void Update()
        {
            // Unity's object truth check also treats a destroyed page as absent.
            if (!activePage)
            {
                return;
            }

            // If using mouse, prioritize current mouse hover, otherwise pull the selected element
            Vector3 mousePosition = NonVrInput.MousePosition;
            int overrideIndex = -1;
            // The setting under the mouse comes first; the call may also report a hovered subitem
            // index through overrideIndex.
            NonVrSettingBase hoverSetting = activePage.GetSettingAtPosition(mousePosition, out overrideIndex);
            // With a controller and nothing under the mouse, the selected setting is used instead,
            // along with the index of a highlighted entry in an open dropdown.
            if(useController && hoverSetting == null)
            {
                hoverSetting = activePage.GetSelectedSetting();
                if(hoverSetting is NonVrSettingDropdownBase dropdown && dropdown.TryGetHighlightedSubitemIndex(out int dropdownIndex))
                {
                    overrideIndex = dropdownIndex;
                }
            }

            string localizedString = hoverSetting ? hoverSetting.HelpStringId : null;

            // The box is hidden when no setting is found, when its help id is blank, or when hints
            // are off.
            if (string.IsNullOrWhiteSpace(localizedString) || !showHints)
            {
                helpBox.SetActive(false);
            }
            else
            {
                helpBox.SetActive(true);
                // The label is shown as raw text, while the description goes through localization.
                helpTitleLocalizedText.ShowRawText(hoverSetting.SettingLabel);
                helpDescriptionLocalizedText.ShowString(localizedString);

                // Set Subitem args
                // Use mouse index, the controllerIndex, or current state
                if (overrideIndex < 0)
                {
                    // With no subitem index from the mouse or a dropdown, the setting's stored
                    // state is used; for example, a saved state of 2 shows the help for subitem 2.
                    overrideIndex = nonVrUserSettings.GetState(hoverSetting.type);
                }

                string subitemText = "";
                if (hoverSetting.TryGetSubitemHelpStringId(overrideIndex, out string subItemString))
                {
                    subitemText = subItemString;
                }

                // Template argument 0 of the description gets a blank line followed by the
                // localized subitem text.
                helpDescriptionLocalizedText.SetTemplateArgument(0,"\n\n" + Singleton<Locale>.Instance.GetString(subitemText));
            }
        }

        private void SetActivePage(SettingsCategory activeCategory)
        {
            // Every entry is toggled, and only the ones whose category matches stay shown. If
            // several entries match, the last one becomes activePage.
            for (int i = 0, n = pages.Length; i < n; ++i)
            {
                PageData page = pages[i];
                bool match = activeCategory == page.category;
                page.page.SetActive(match);
                page.toggleTarget.SetActive(match);
                if (match)
                {
                    activePage = page.page;
                }
            }
            if (activePage != null)
            {
                pageTitleLocalizedText.ShowString(activePage.CategoryStringId);
                // Reset the default selected element when switching categories
                activePage.ResetToDefaultSelection();
            }
        }

        private void ChangeSelectedSetting(Vector2 input)
        {
            if (activePage == null)
            {
                return;
            }

            int verticalDelta = 0;

            // Horizontal input, rounded, switches between category and edit mode. For example, x =
            // 0.6 rounds to 1 and switches, while x = 0.4 rounds to 0 and does nothing. An open
            // dropdown in edit mode blocks the switch.
            if (input.x != 0)
            {
                verticalDelta = Mathf.RoundToInt(input.x);
                if (verticalDelta != 0 && !(inEditMode && activePage.HasDropdownOpen()))
                {
                    inEditMode = !inEditMode;
                    ForceRestoreUiSelection();
                }
            }
            else if (inEditMode)
            {
                // Vertical input is used only in edit mode and is negated, so pushing up (y = 1)
                // moves the selection by -1.
                verticalDelta = -Mathf.RoundToInt(input.y);
                activePage.ChangeSelectionByDelta(verticalDelta);
            }
        }

        private void EditSelectedSettingValue(float input)
        {
            if (activePage == null || !inEditMode)
            {
                return;
            }

            // Sometimes the "Navigate" input returns 0.999999 or -0.99999 instead of 1 or -1
            int horizontalDelta = 0;
            // Only the sign is kept: 0.3 becomes 1, -0.99999 becomes -1, and 0 stays 0 and is
            // still passed on.
            if (input > 0)
            {
                horizontalDelta = 1;
            }
            else if (input < 0)
            {
                horizontalDelta = -1;
            }
            activePage.EditSelectedSettingByDelta(horizontalDelta);
        }

        private void HandleScrollInput(float input)
        {
            if (isActiveAndEnabled && activePage != null)
            {
                // The scroll value is passed to the page unchanged.
                activePage.ScrollByDelta(input);
            }
        }
    }
}
