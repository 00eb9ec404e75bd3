/*
 * A settings page for the non-VR UI. It builds one row per setting type in a category's display
 * order, keeps each row in step with the user settings controller, and lets the player move a
 * selection, edit values and scroll with a gamepad or pointer. Initialize(GameContext) must run
 * before LoadSettingsVisuals, because loading reads the default definitions, the prefab registry
 * and the current settings that it stores. The settings list holds the active rows in the
 * hierarchy and is pruned before most lookups, so selection indices refer to visible rows only.
 * Subclasses supply the category and a RefreshView that runs every frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Fidelity.Localization;
using Boardgame.UserAdjustableSettings;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using Fidelity.Localization;

namespace Boardgame.NonVR.Ui.Settings
{
    /// <summary>
    /// Abstract base for one category page. Concrete pages give the Category used to pick the
    /// display order and a RefreshView called from Update and from SetActive.
    /// </summary>
    public abstract class NonVrSettingsPageControllerBase : MonoBehaviour
    {
        /// <summary>
        /// Save callbacks are static and shared by every page, so each save call passes the same
        /// delegates.
        /// </summary>
        private static readonly Action OnSaveSettingsSuccess = () => Prototyping.RG.Log(LogCategory, $"VR User settings saved.");
        private static readonly Action OnSaveSettingsFailure = () => Prototyping.RG.LogError($"Failed to save VR user settings in {nameof(NonVrSettingsPageControllerBase)}.");

	    private const string LogCategory = nameof(NonVrSettingsPageControllerBase);
	    
	    public abstract NonVrSettingsViewController.SettingsCategory Category { get; }
	    public string CategoryStringId => categoryStringId;
        /// <summary>
        /// Counts fall back to 0 while the lists are unassigned, which makes the selection checks
        /// treat an unloaded page as empty.
        /// </summary>
        private int TotalSettingCount => settings?.Count ?? 0;
        private int NonVrSettingCount => nonVrSettingButtons?.Count ?? 0;
        /// <summary>
        /// Any label or state name containing this slash is treated as a localization id and looked
        /// up through Locale; text without it is shown as written.
        /// </summary>
        private const string localizedTextDetection = "/";
        /// <summary>
        /// Holds ResetToDefaultSettings as a delegate so the same instance is added to each reset
        /// button's Clicked event.
        /// </summary>
        private Action onSettingsReset;
        [SerializeField]
        private string categoryStringId = null;
        [SerializeField]
        private Transform settingsParent = null;
        [SerializeField]
        private ScrollRect scrollRect = null;

        protected GameContext gameContext;
        private UserSettingsController userVrSettingsController;
        /// <summary>
        /// Rows currently active in the hierarchy. It is refilled from children and then pruned by
        /// ClearSettings, so indices into it can shift when rows are shown or hidden.
        /// </summary>
        private IReadOnlyList<NonVrSettingBase> settings;
        /// <summary>
        /// Maps each left/right row to the pair of actions run when its value steps down or up.
        /// Kept so the page can unsubscribe those rows on reload and on destroy.
        /// </summary>
        private IDictionary<NonVrSettingLeftRight, (Action leftAct, Action rightAct)> actionsByLeftRightSetting;
        /// <summary>
        /// Rows instantiated by LoadNonVrUserSettings. They are destroyed and rebuilt on every
        /// load, and UpdateVisuals searches them by setting type.
        /// </summary>
        private List<NonVrSettingBase> nonVrSettingButtons;
        private List<GameObject> nonVrSettingSpacers;
        /// <summary>
        /// Dropdowns found under this page while it is enabled. OnDisable uses this set to remove
        /// the callbacks that OnEnable added.
        /// </summary>
        private readonly HashSet<NonVrSettingDropdownBase> dropDownButtons = new HashSet<NonVrSettingDropdownBase>();
        private NonVrUserSettingsController settingsController;
        private NonVrUserDefaultSettings defaultNonVrSettings;
        private NonVrSettingDropdownBase activeDropdown;
        private GraphicRaycaster dropdownRaycaster;
        private RectTransform scrollHolderRect;
        private RectTransform scrollViewRect;
        /// <summary>
        /// Last valid option index under the pointer in an open dropdown. -1 means none has been
        /// seen yet.
        /// </summary>
        private int lastHoveredSubitemIndex = -1;
        /// <summary>
        /// Index into settings of the row that gamepad navigation treats as selected.
        /// </summary>
        private int selectedSettingIndex;
        /// <summary>
        /// Set by Initialize(GameContext). UpdateAllVisuals does nothing until then.
        /// </summary>
        private bool initialized;
        private const float autoScrollTargetSizePadding = 80f; //Add additional bottom and top space above objects so it will guarantee to be visible
        private const float manualScrollSpeedFactor = 0.4f;
        private bool isActive;
        /// <summary>
        /// Guards the parameterless Initialize, which both Awake and SetActive call, so child
        /// lookups run only once.
        /// </summary>
        private bool isInitialized;
        
        protected abstract void RefreshView();

        /// <summary>
        /// Unity calls Awake before any SetActive call, so the scroll rects are cached early.
        /// </summary>
        protected virtual void Awake()
        {
            Initialize();
        }

        /// <summary>
        /// Caches the setting rows and the RectTransforms of the scroll content and viewport that
        /// ScrollToObject and ScrollByDelta measure.
        /// </summary>
        private void Initialize()
        {
            if (isInitialized)
            {
                return;
            }

            isInitialized = true;
            settings = GetComponentsInChildren<NonVrSettingBase>();
            scrollHolderRect = settingsParent.GetComponent<RectTransform>();
            scrollViewRect = scrollRect.GetComponent<RectTransform>();
        }

        /// <summary>
        /// Wires the page to the game context and subscribes to setting changes and navigation
        /// style changes. OnDestroy removes both subscriptions.
        /// </summary>
        public virtual void Initialize(GameContext gameContext)
        {
            this.gameContext = gameContext;
            userVrSettingsController = gameContext.userSettingsController;
            onSettingsReset = ResetToDefaultSettings;
            defaultNonVrSettings = gameContext.nonVr.settings.RuntimeDefaultGraphicsSettings;
            settingsController = gameContext.nonVr.userSettings;
            settingsController.SettingChanged += OnSettingChanged;
            Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.NavigationStyleChanged += OnNavigationStyleChanged;
            initialized = true;
        }

        /// <summary>
        /// On a switch between pointer and gamepad, refreshes every row, force-closes an open
        /// dropdown, and for pointer drops the highlighted selection and resets the index to 0.
        /// </summary>
        private void OnNavigationStyleChanged(NavigationStyle navigationStyle)
        {
			// Refresh only while visible. Hidden pages get a full refresh from SetActive when they
			// are shown.
			if ( gameObject.activeInHierarchy ) {
				UpdateAllVisuals();
			}

            // Close any dropdowns on navigation style change.
            if (activeDropdown != null)
            {
                // Force-closing should raise the dropdown's closed callback, and OnDropdownClosed
                // then clears activeDropdown.
                activeDropdown.ForceCloseDropdown();
            }

            if (navigationStyle == NavigationStyle.Pointer)
            {
                TryHideCurrentSettingSelection();
                selectedSettingIndex = 0;
            }
        }

		/// <summary>
		/// Includes inactive children so dropdowns on hidden rows are also hooked. The set is
		/// cleared first so a re-enable does not keep stale entries.
		/// </summary>
		protected virtual void OnEnable()
		{
			NonVrSettingDropdownBase[] dropdownsInScene = gameObject.GetComponentsInChildren<NonVrSettingDropdownBase>(true);
			dropDownButtons.Clear();
			foreach (NonVrSettingDropdownBase dropdown in dropdownsInScene)
			{
				if (dropdown == null)
				{
					continue;
				}
				dropdown.openedCallback += OnDropdownOpened;
				dropdown.closedCallback += OnDropdownClosed;
				dropDownButtons.Add(dropdown);
			}
		}

		/// <summary>
		/// Unhooks the callbacks added in OnEnable and clears the visual selection so it does not
		/// stay highlighted while hidden.
		/// </summary>
		protected virtual void OnDisable()
        {
			TryHideCurrentSettingSelection();
	        foreach (NonVrSettingDropdownBase dropdown in dropDownButtons)
	        {
		        if (dropdown == null)
		        {
			        continue;
		        }

		        dropdown.openedCallback -= OnDropdownOpened;
		        dropdown.closedCallback -= OnDropdownClosed;
	        }

	        dropDownButtons.Clear();
        }

        private void TryHideCurrentSettingSelection()
        {
	        NonVrSettingBase selectedSetting = GetSelectedSetting();
	        if (selectedSetting != null)
	        {
		        selectedSetting.ForceShowAsDeselected();
	        }
        }

        /// <summary>
        /// Remembers the open dropdown and its raycaster so GetSettingAtPosition can hit-test the
        /// open list before the page.
        /// </summary>
        private void OnDropdownOpened(NonVrSettingDropdownBase dropdown)
        {
	        activeDropdown = dropdown;
	        dropdownRaycaster = dropdown.GetComponentInChildren<GraphicRaycaster>();
        }

        /// <summary>
        /// The raycaster lookup includes inactive children so the comparison still matches when the
        /// closing list's objects are already inactive.
        /// </summary>
        private void OnDropdownClosed(NonVrSettingDropdownBase dropdown)
        {
            if (dropdownRaycaster == dropdown.GetComponentInChildren<GraphicRaycaster>(true))
            {
	            dropdownRaycaster = null;
            }

            if (activeDropdown == dropdown)
            {
	            activeDropdown = null;
	            // With a gamepad, focus returns to the selected row after the list closes. Pointer
	            // users keep no selection.
	            if (NonVrInput.IsGamepad)
	            {
		            RestoreSettingSelection();
	            }
            }
        }

        /// <summary>
        /// Rebuilds all rows. Handlers on the old left/right rows are removed before their map
        /// entries are dropped, so destroyed rows do not keep calling back into this page.
        /// </summary>
        public virtual void LoadSettingsVisuals()
        {
            if (actionsByLeftRightSetting != null)
            {
                foreach (KeyValuePair<NonVrSettingLeftRight, (Action leftAct, Action rightAct)> action in actionsByLeftRightSetting)
                {
                    action.Key.ValueChanged -= OnVrSettingLeftRightValueChanged;
                }
                actionsByLeftRightSetting.Clear();
            }
            else
            {
                actionsByLeftRightSetting = new Dictionary<NonVrSettingLeftRight, (Action leftAct, Action rightAct)>();
            }
            LoadNonVrUserSettings(out IReadOnlyDictionary<NonVrSettingLeftRight, (Action leftAct, Action rightAct)> newActionsByLeftRightSetting);
            AddSettingsVisuals(newActionsByLeftRightSetting);
        }

        /// <summary>
        /// Subscribes each new left/right row and records its actions. Dictionary.Add throws if a
        /// row is already in the map, so this relies on the map having been cleared first.
        /// </summary>
        protected void AddSettingsVisuals(IReadOnlyDictionary<NonVrSettingLeftRight, (Action leftAct, Action rightAct)> newActionsByLeftRightSetting)
        {
            foreach (KeyValuePair<NonVrSettingLeftRight, (Action leftAct, Action rightAct)> newActionPair in newActionsByLeftRightSetting)
            {
                newActionPair.Key.ValueChanged += OnVrSettingLeftRightValueChanged;
                actionsByLeftRightSetting.Add(newActionPair);
            }
        }

        /// <summary>
        /// Mirrors the subscriptions made in Initialize(GameContext) and AddSettingsVisuals.
        /// </summary>
        private void OnDestroy()
        {
            settingsController.SettingChanged -= OnSettingChanged;
            Fidelity.Singleton.SingleInstanceBehavior<NonVrInput>.Instance.NavigationStyleChanged -= OnNavigationStyleChanged;
            foreach (KeyValuePair<NonVrSettingLeftRight, (Action leftAct, Action rightAct)> action in actionsByLeftRightSetting)
            {
                action.Key.ValueChanged -= OnVrSettingLeftRightValueChanged;
            }
        }

        /// <summary>
        /// RefreshView runs every frame while the component is enabled.
        /// </summary>
        private void Update()
        {
	        RefreshView();
        }

        protected UserSettingsController UserVrSettingsController => userVrSettingsController;

        /// <summary>
        /// Shows or hides the page. isActive is set first because UpdateAllVisuals and
        /// UpdateVisuals do nothing while it is false.
        /// </summary>
        public void SetActive(bool active)
        {
            isActive = active;
            if (active)
            {
                Initialize();
                RefreshView();
            }
			// The object is activated before selection is reset, because GetSelectedSetting prunes
			// settings to rows active in the hierarchy and would find none on an inactive page.
			gameObject.SetActive(active);
            if (active)
            {
                ResetToDefaultSelection();
                if (settingsController?.Current != null)
                {
                    UpdateAllVisuals(settingsController.Current, reloadLocalizations: true);
                }
            }
            // Scroll position is set to 0 on both show and hide. In Unity's ScrollRect, 0 is the
            // bottom of the content.
            scrollRect.verticalNormalizedPosition = 0f;
        }

        /// <summary>
        /// Finds the setting row under the pointer, hit-testing NonVrInput.MousePosition with the
        /// global canvas raycaster. If a UIOverlay-tagged object is hit, nothing is returned. An
        /// open dropdown is tested first, and its hovered option index is reported through
        /// hoveredSubitemIndex.
        /// </summary>
        public NonVrSettingBase GetSettingAtPosition(Vector3 screenPoint, out int hoveredSubitemIndex)
        {
            hoveredSubitemIndex = -1;

            // Without an event system or global raycaster no hit test is possible, so the result
            // is null with index -1.
            if (EventSystem.current == null || GlobalCanvasSystem.GraphicRaycaster == null)
            {
                return null;
            }

            PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
            pointerEventData.position = NonVrInput.MousePosition;

            List<RaycastResult> results = new List<RaycastResult>();
            GlobalCanvasSystem.GraphicRaycaster.Raycast(pointerEventData, results);

            int raycastCount = results.Count;
            for (int i = 0; i < raycastCount; i++)
            {
                // There's an overlay on top of the settings and blocks the RayCast from hitting them, so if it hits, skip hit detection.
                if (results[i].gameObject.tag == "UIOverlay")
                {
                    return null;
                }
            }

            // Check the drop down if it's open first.
            if (dropdownRaycaster != null)
            {
	            // The open list is raycast separately. Its options may extend beyond the row,
	            // where the global raycast would not map them back to a setting.
	            List<RaycastResult> raycastResults = new List<RaycastResult>();
                dropdownRaycaster.Raycast(pointerEventData, raycastResults);
                int hitCount = raycastResults.Count;
                for (int i = 0; i < hitCount; i++)
                {
	                GameObject hitObject = raycastResults[i].gameObject;
                    NonVrSettingBase potentialSetting = hitObject.GetComponentInParent<NonVrSettingBase>();
                    if (VerifySettingExistsOnPage(potentialSetting))
                    {
                        NonVrDropdownContentItem dropdownItem = hitObject.GetComponentInParent<NonVrDropdownContentItem>();
                        var hoveredItemIndex = activeDropdown.GetOptionItemIndex(dropdownItem);
                        // A hit on the list that is not an option item returns the last valid
                        // option index instead of -1. For example, after hovering option 2, moving
                        // over a gap between options still reports 2.
                        if (hoveredItemIndex < 0)
                        {
                            hoveredSubitemIndex = lastHoveredSubitemIndex;
                        }
                        else
                        {
                            hoveredSubitemIndex = hoveredItemIndex;
	                        lastHoveredSubitemIndex = hoveredItemIndex;
                        }
                        return potentialSetting;
                    }
                }
            }

            // When no open dropdown was hit, the first global hit whose parent chain contains a
            // row on this page wins, in the order the raycaster sorted the results.
            for (int i = 0; i < raycastCount; i++)
            {
                NonVrSettingBase potentialSetting = results[i].gameObject.GetComponentInParent<NonVrSettingBase>();
                if (VerifySettingExistsOnPage(potentialSetting))
                {
                    return potentialSetting;
                }
            }

            return null;
        }

        /// <summary>
        /// Refreshes settings to the active rows, then checks membership by reference. A null
        /// candidate matches nothing because the pruned list holds no nulls.
        /// </summary>
        private bool VerifySettingExistsOnPage(NonVrSettingBase potentialSetting)
        {
	        ClearSettings();
            for (int i = 0, iCount = settings.Count; i < iCount; i++)
            {
                if (settings[i] == potentialSetting)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs the left action for a negative step and the right action for zero or a positive
        /// step. Setting types equal to None or numbered above 900 also trigger an immediate save
        /// to storage.
        /// </summary>
        private void OnVrSettingLeftRightValueChanged(NonVrSettingLeftRight sender, int ordinalChange)
        {
            (Action leftAct, Action rightAct) actions = actionsByLeftRightSetting[sender];
            (ordinalChange < 0 ? actions.leftAct : actions.rightAct).Invoke();
            if (sender.type == NonVrSettingType.None || (int) sender.type > 900)
	        {
		        SaveVrSettings();
            }
        }

        /// <summary>
        /// Persists user settings through the controller from the context. Subclasses may override
        /// this with a different save path.
        /// </summary>
        protected virtual void SaveVrSettings()
        {
            UserVrSettingsController.SaveUserSettingsToStorage(OnSaveSettingsSuccess,
		        OnSaveSettingsFailure);
        }

        /// <summary>
        /// Text for a 0 to 1 value, produced by PercentageStrings.
        /// </summary>
        protected static string GetPercentageValueText(float normalizedPercentage)
        {
            return PercentageStrings.GetString(normalizedPercentage);
        }

        protected static string GetVisibilityValueText(bool visible)
        {
            string stringId = visible ? "Ui/mainMenu/settings/game/basementShowButtonLabel" : "Ui/mainMenu/settings/game/basementHideButtonLabel";
            return Fidelity.Singleton.Singleton<Locale>.Instance.GetString(stringId);
        }

        protected static string GetAvailabilityValueText(bool isEnabled)
        {
	        string stringId = isEnabled ? "Ui/mainMenu/settings/onTitle" : "Ui/mainMenu/settings/offTitle";
	        return Fidelity.Singleton.Singleton<Locale>.Instance.GetString(stringId);
        }

        /// <summary>
        /// Destroys the rows and spacers from any earlier load and creates new ones in the
        /// category's display order. Each row is filled from its definition and the current state.
        /// The left/right actions it builds are returned through the out parameter for
        /// AddSettingsVisuals to subscribe.
        /// </summary>
        private void LoadNonVrUserSettings(out IReadOnlyDictionary<NonVrSettingLeftRight, (Action leftAct, Action rightAct)> newActionsByLeftRightSetting)
        {
            if (nonVrSettingButtons == null)
            {
                nonVrSettingButtons = new List<NonVrSettingBase>();
            }
            for (int i = 0; i < nonVrSettingButtons.Count; i++)
            {
                Destroy(nonVrSettingButtons[i].gameObject);
            }
            nonVrSettingButtons.Clear();

            if (nonVrSettingSpacers == null)
            {
                nonVrSettingSpacers = new List<GameObject>();
            }
            for (int i = 0; i < nonVrSettingSpacers.Count; i++)
            {
                Destroy(nonVrSettingSpacers[i]);
            }
            nonVrSettingSpacers.Clear();

            NonVrSettingsDisplayOrderList settingsOrder = defaultNonVrSettings.GetSettingsOrder(Category);

            Dictionary<NonVrSettingLeftRight, (Action, Action)> newActionsByLeftRight = new Dictionary<NonVrSettingLeftRight, (Action, Action)>();

            // Each iteration declares its own settingType, so every lambda created below captures
            // that row's type rather than the loop's final value.
            for (int i = 0; i < settingsOrder.Count; i++)
            {
                NonVrSettingType settingType = settingsOrder[i];
                NonVrSettingDefinition settingDefinition = defaultNonVrSettings.GetSettingDefinition(settingType);

                // Rows are skipped when IsSettingSupported rejects the platform list or when the
                // definition is marked for development builds only.
                if (!IsSettingSupported(settingDefinition.excludeOnPlatforms) || settingDefinition.developmentBuildOnly)
				{
					continue;
				}

				if (settingDefinition.buttonType == UserSettingButtonType.Spacer)
				{
					// Spacers only get parented and named. They are not NonVrSettingBase rows, so
					// they are never selectable or updated.
					GameObject spacer = Instantiate(gameContext.nonVr.prefabRegistry.GetSettingSpacer());
					SetupSettingObject(spacer, settingType);
					nonVrSettingSpacers.Add(spacer);
				}
				else
				{
					NonVrSettingBase settingObject = Instantiate(gameContext.nonVr.prefabRegistry.GetSettingButton(settingDefinition.buttonType));
					SetupSettingObject(settingObject.gameObject, settingType);
					settingObject.SetHelpStringId(settingDefinition.helpStringId);
					settingObject.SetSubitemHelpStringIds(settingDefinition.subitemHelpStringIds);
					settingObject.type = settingType;

					string labelStringId = settingDefinition.labelStringId;
					if (labelStringId.Contains(localizedTextDetection))
					{
						labelStringId = Fidelity.Singleton.Singleton<Locale>.Instance.GetString(labelStringId);
					}
					settingObject.SetLabelText(labelStringId);

					switch (settingDefinition.buttonType)
					{
						case UserSettingButtonType.DropDown:
							SetupDropDownSettingButton((NonVrSettingDropdown) settingObject, settingDefinition, true);
							break;

						case UserSettingButtonType.LeftRight:
							NonVrSettingLeftRight settingButton = (NonVrSettingLeftRight) settingObject;
							// The current state indexes statesNames directly. For example, state 1
							// with names Low, Medium, High shows Medium.
							string valueLabelText = settingDefinition.statesNames[settingsController.Current.GetState(settingType)];
							if (valueLabelText.Contains(localizedTextDetection))
							{
								valueLabelText = Fidelity.Singleton.Singleton<Locale>.Instance.GetString(valueLabelText);
							}
							settingButton.SetValueText(valueLabelText);

							// Stores the step-down and step-up actions for this row, which
							// OnVrSettingLeftRightValueChanged picks from by the sign of the
							// change.
							newActionsByLeftRight.Add(settingButton, (() => LeftAction(settingType), () => RightAction(settingType)));
							break;

						case UserSettingButtonType.Slider:
							NonVrSettingSlider settingSlider = (NonVrSettingSlider) settingObject;
							ApplySliderSetup(settingSlider);
							// The slider range is set before the initial value, so the state is
							// applied within the range from ApplySliderSetup.
							settingSlider.Initialize(settingsController.Current.GetState(settingType));
							// The setting changes only when a drag ends, not on every intermediate
							// value.
							settingSlider.EndDragging += (int newState) => OnSliderValueChanged(settingType, newState);
							break;

						case UserSettingButtonType.Button:
							NonVrSettingButton settingFixedButton = (NonVrSettingButton) settingObject;
							string buttonLabelText = settingDefinition.statesNames[settingsController.Current.GetState(settingType)];
							settingFixedButton.SetButtonText(buttonLabelText);
							// Every button row gets the reset handler, whatever its label.
							settingFixedButton.Clicked += onSettingsReset;
							break;
						case UserSettingButtonType.ControlMapping:
							NonVrSettingControlMapping settingControlMapping = (NonVrSettingControlMapping) settingObject;
							InputActionType action = settingsController.Current.GetAction(settingType);
							bool whetherRequiresHold = settingsController.Current.GetWhetherInputHeld(settingType);
							settingControlMapping.SetAction(action);
							settingControlMapping.SetWhetherRequiresHold(whetherRequiresHold);
							break;
					}

					nonVrSettingButtons.Add(settingObject);
				}

            }

            newActionsByLeftRightSetting = newActionsByLeftRight;

            // Applies visibility rules and current values to the new rows. This does nothing if
            // the page is not active.
            UpdateAllVisuals(settingsController.Current);
        }

        /// <summary>
        /// Parents the object under the scroll content and names it after the enum value, for
        /// example Setting_InfoPanelSize.
        /// </summary>
        private void SetupSettingObject(GameObject settingObject, NonVrSettingType settingType)
	    {
		    settingObject.transform.localScale = settingsParent.transform.lossyScale;
            settingObject.transform.SetParent(settingsParent);
	        settingObject.name = "Setting_" + settingType;
	    }

        /// <summary>
        /// Fills a dropdown with localized option texts and sizes it to the longest one. If
        /// initialize is true, it also applies the stored state and hooks value changes.
        /// Relocalization passes false so the listener is not added a second time.
        /// </summary>
        private void SetupDropDownSettingButton(NonVrSettingDropdown settingDropDown, NonVrSettingDefinition settingDefinition, bool initialize)
        {
            settingDropDown.ClearOptions();

            List<string> options = new List<string>();
            for (int i = 0; i < settingDefinition.statesNames.Length; i++)
            {
                string optionName = settingDefinition.statesNames[i];
                if (optionName.Contains(localizedTextDetection))
                {
                    optionName = Fidelity.Singleton.Singleton<Locale>.Instance.GetString(optionName);

                    // An empty lookup result falls back to the raw id, so the option is never
                    // blank.
                    if (string.IsNullOrEmpty(optionName))
                    {
                        optionName = settingDefinition.statesNames[i];
                    }
                }
                options.Add(optionName);
            }

            string longestOptionText = "";
            for (int i = 0; i < options.Count; i++)
            {
                if (options[i].Length > longestOptionText.Length)
                {
                    longestOptionText = options[i];
                }
            }

            // Width is given as a character count. For example, options Low, Medium and High give
            // 6.
            settingDropDown.SetWidth(longestOptionText.Length);

            for (int i = 0; i < options.Count; i++)
            {
                settingDropDown.AddOption(options[i]);
            }

            if (initialize)
            {
                int state = settingsController.Current.GetState(settingDefinition.type);
                // A stored state beyond the options, such as 4 with three options, is reset to 0
                // and written back through SetState.
                if (settingDropDown.OptionsCount <= state)
                {
                    state = 0;
                    settingsController.SetState(settingDefinition.type, state);
                }
                settingDropDown.SetCurrentState(state);
                settingDropDown.GetDropdownEvent().AddListener((int newState) => OnDropDownListValueChanged(settingDefinition.type, newState));
            }
        }

        /// <summary>
        /// True only on a non-VR platform when the selected platform is not in the list. A null
        /// list also yields false, which hides that row.
        /// </summary>
        private bool IsSettingSupported(MotherbrainPlatform[] unsupportedPlatforms)
        {
            if (unsupportedPlatforms == null || !MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                return false;
            }
            else
            {
                for (int i = 0; i < unsupportedPlatforms.Length; ++i)
                {
                    if (MotherbrainGlobalVars.SelectedPlatform == unsupportedPlatforms[i])
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Hides a row while the current navigation style is in its definition's excluded list.
        /// </summary>
        private bool ShouldSettingBeShown(NonVrSettingDefinition settingDefinition)
        {
            for (int i = 0; i < settingDefinition.excludedNavigationStyles.Count; i++)
            {
                if (NonVrInput.CurrentNavigationStyle == settingDefinition.excludedNavigationStyles[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Refreshes the row for a changed setting. Changes that arrive before settings are loaded
        /// are logged and ignored.
        /// </summary>
        private void OnSettingChanged(NonVrSetting setting)
        {
            if (!gameContext.nonVr.userSettings.AreSettingsLoaded)
            {
                Debug.LogError("Changing setting before loading them is disallowed");
                return;
            }

            UpdateVisuals(setting.type);
        }

        /// <summary>
        /// Refreshes every row that matches a user setting type while the page is active. It then
        /// re-reads the rows from the hierarchy, which by default skips inactive objects, so rows
        /// just hidden by navigation style drop out of settings.
        /// </summary>
        private void UpdateAllVisuals(NonVrUserSettings userSettings, bool reloadLocalizations = false)
        {
			if ( !isActive ) {
				return;
			}
            for (int i = 0; i < userSettings.settings.Count; i++)
            {
                UpdateVisuals(userSettings.settings[i].type, reloadLocalizations);
            }
            settings = GetComponentsInChildren<NonVrSettingBase>();
        }

        /// <summary>
        /// Public refresh that also reloads localized texts. It does nothing before
        /// Initialize(GameContext).
        /// </summary>
        public void UpdateAllVisuals()
        {
	        if (!initialized)
	        {
		        return;
	        }
            UpdateAllVisuals(settingsController.Current, reloadLocalizations: true);
        }

        /// <summary>
        /// Updates the first row of the given type: its visibility, optionally its label, then its
        /// value by row kind. Each handled kind returns after one row, so a duplicate row of the
        /// same type is left as it was.
        /// </summary>
        private void UpdateVisuals(NonVrSettingType effectType, bool reloadLocalizations = false)
        {
            if (nonVrSettingButtons == null)
            {
                Debug.LogWarning("Settings are not loaded yet!");
                return;
            }
			if ( !isActive ) {
				return;
			}

            for (int i = 0; i < nonVrSettingButtons.Count; i++)
            {
                if (nonVrSettingButtons[i].type != effectType)
                {
                    continue;
                }
                NonVrSettingDefinition definition = defaultNonVrSettings.GetSettingDefinition(effectType);
                // Visibility is recomputed on every update, so switching navigation style can show
                // or hide a row.
                nonVrSettingButtons[i].gameObject.SetActive(ShouldSettingBeShown(definition));

                if (reloadLocalizations)
                {
                    string newLabelText = definition.labelStringId;
                    if (newLabelText.Contains(localizedTextDetection))
                    {
                        string originalText = newLabelText;
                        newLabelText = Fidelity.Singleton.Singleton<Locale>.Instance.GetString(newLabelText);

                        // A missing translation keeps the id as the label rather than showing
                        // empty text.
                        if (string.IsNullOrEmpty(newLabelText))
                        {
                            newLabelText = originalText;
                        }
                    }
                    nonVrSettingButtons[i].SetLabelText(newLabelText);
                }

                if (nonVrSettingButtons[i] is NonVrSettingLeftRight)
                {
                    NonVrSettingLeftRight settingLeftRightButton = (NonVrSettingLeftRight) nonVrSettingButtons[i];
                    // The controller supplies the state name, which is localized when it contains
                    // the slash marker.
                    string newValueText = settingsController.GetStateName(settingLeftRightButton.type);
                    if (newValueText.Contains(localizedTextDetection))
                    {
                        newValueText = Fidelity.Singleton.Singleton<Locale>.Instance.GetString(newValueText);
                    }

                    settingLeftRightButton.SetValueText(newValueText);
                    return;
                }

                if (nonVrSettingButtons[i] is NonVrSettingDropdown)
                {
                    NonVrSettingDropdown settingDropDownButton = (NonVrSettingDropdown) nonVrSettingButtons[i];

                    if (reloadLocalizations)
                    {
                        // Rebuilds the option texts in the current language without adding another
                        // change listener.
                        SetupDropDownSettingButton(settingDropDownButton, definition, initialize: false);
                    }

                    settingDropDownButton.SetCurrentState(settingsController.GetState(settingDropDownButton.type));
                    return;
                }

                if (nonVrSettingButtons[i] is NonVrSettingSlider)
                {
                    NonVrSettingSlider settingSlider = (NonVrSettingSlider) nonVrSettingButtons[i];
                    int newValue = settingsController.GetState(settingSlider.type);
                    settingSlider.SetValue(newValue);
                    return;
                }

                if (nonVrSettingButtons[i] is NonVrSettingControlMapping)
                {
                    NonVrSettingControlMapping settingsControlMapping = (NonVrSettingControlMapping) nonVrSettingButtons[i];
                    InputActionType newAction = settingsController.GetAction(settingsControlMapping.type);
                    settingsControlMapping.SetAction(newAction);
                    return;
                }

                // A row of another kind, such as a plain button, only gets its visibility and
                // label updated.
                break;
            }
        }

        private void LeftAction(NonVrSettingType effectType)
        {
            // false steps the state backward and true steps it forward. How the ends of the range
            // are handled is up to the controller.
            settingsController.SwitchSettingState(effectType, false);
        }

        private void RightAction(NonVrSettingType effectType)
        {
            settingsController.SwitchSettingState(effectType, true);
        }

        private void OnDropDownListValueChanged(NonVrSettingType effectType, int newState)
        {
            settingsController.SetState(effectType, newState);
        }

        /// <summary>
        /// For None or types numbered above 900, the end of a drag only saves settings to storage
        /// and does not call SetState.
        /// </summary>
        private void OnSliderValueChanged(NonVrSettingType effectType, int newState)
        {
	        if (effectType == NonVrSettingType.None || (int) effectType > 900)
	        {
		        SaveVrSettings();
		        return;
	        }
            settingsController.SetState(effectType, newState);
        }

        /// <summary>
        /// InfoPanelSize uses the range 50 to 100. Every other slider uses 0 to 100.
        /// </summary>
        private void ApplySliderSetup(NonVrSettingSlider slider)
        {
            if (slider.type == NonVrSettingType.InfoPanelSize)
            {
                slider.Setup(50, 100);
            }
            else
            {
                slider.Setup(0, 100);
            }
        }

        /// <summary>
        /// Resets each active row's setting to its default, except the VR user settings, language,
        /// audio input source and the reset button itself. Sliders are set directly when the
        /// returned default is not negative, and then every row is refreshed.
        /// </summary>
        protected virtual void ResetToDefaultSettings()
        {
            ClearSettings();
            for (int i = 0, iCount = settings.Count; i < iCount; i++)
            {
                NonVrSettingBase settingBase = settings[i];
                NonVrSettingType settingType = settingBase.type;
                if (vrSettingTypes.Contains(settingType) || settingType == NonVrSettingType.VRUserSetting_Language
	                || settingType == NonVrSettingType.AudioInputSource || settingType == NonVrSettingType.ResetToDefaultButton)
                {
                    continue;
                }
                settingsController.ResetSetting(settingType, out int defaultValue);
                if (settingBase is NonVrSettingSlider slider && defaultValue >= 0)
                {
                    slider.SetValue(defaultValue);
                }
            }

            UpdateAllVisuals();
            Prototyping.RG.Log(LogCategory, $"{Category} settings reset to defaults.");
        }
        /// <summary>
        /// VR-side settings that a reset from this page leaves unchanged.
        /// </summary>
        private readonly HashSet<NonVrSettingType> vrSettingTypes = new HashSet<NonVrSettingType>()
        {
	        NonVrSettingType.VRUserSetting_Language,
            NonVrSettingType.VRUserSetting_ShowBasement,
            NonVrSettingType.VRUserSetting_ShowRoomCode,
            NonVrSettingType.VRUserSetting_VolumeMusic,
            NonVrSettingType.VRUserSetting_VolumeSfx,
            NonVrSettingType.VRUserSetting_VolumeVoiceChat,
        };

        /// <summary>
        /// Prunes settings to the active rows, then returns the row at selectedSettingIndex, or
        /// null when the index is outside 0 to count minus 1.
        /// </summary>
        public NonVrSettingBase GetSelectedSetting()
        {
            ClearSettings();
            if (selectedSettingIndex >= 0 && selectedSettingIndex < TotalSettingCount)
            {
                if (TotalSettingCount > 0
	                && selectedSettingIndex < TotalSettingCount)
                {
                    return settings[selectedSettingIndex];
                }

                if (NonVrSettingCount > 0)
                {
                    return nonVrSettingButtons[selectedSettingIndex - TotalSettingCount];
                }

                return null;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Moves the selection by changeDelta with wraparound, skipping rows whose type is not
        /// selectable, then focuses the row and scrolls to it. Nothing happens while a dropdown is
        /// active or when no rows exist.
        /// </summary>
        public void ChangeSelectionByDelta(int changeDelta)
        {
            if (changeDelta == 0 || activeDropdown != null || TotalSettingCount == 0)
            {
                return;
            }

            NonVrSettingBase currentSelectedSetting = GetSelectedSetting();
            
            NonVrSettingBase nextSetting = null;
            bool foundSelectableTarget = false;
            // For example, with 5 rows at index 4 and delta 1, the index becomes (4+1+5)%5 = 0. At
            // index 0 with delta -1 it becomes 4. Adding the count keeps the sum from going
            // negative for steps down to minus the count. The loop also stops on coming back to
            // the starting row.
            while (!foundSelectableTarget)
            {
				// since you can select back from the landing page to the currently selected setting, we have to check that this doesn't loop around
	            selectedSettingIndex = (selectedSettingIndex + changeDelta + TotalSettingCount) % TotalSettingCount;
	            nextSetting = GetSelectedSetting();
	            if (nextSetting == currentSelectedSetting || NonVrUserSettings.IsSettingTypeSelectable(nextSetting.type))
	            {
		            foundSelectableTarget = true;
	            }
            }
            

            // Rows inactive in the hierarchy are neither focused nor scrolled to.
            if (nextSetting == null || !nextSetting.gameObject.activeInHierarchy)
            {
                return;
            }

            NonVrUiUtils.SetCurrentSelectedObject(nextSetting.gameObject);
            ScrollToObject(nextSetting.gameObject);
        }

        /// <summary>
        /// Selects the first selectable row from the top. If none is selectable, index 0 is used,
        /// and focus is then applied through RestoreSettingSelection.
        /// </summary>
        public void ResetToDefaultSelection()
        {
            selectedSettingIndex = 0;
            bool foundSelectableTarget = false;
            while (!foundSelectableTarget)
            {
	            if (selectedSettingIndex >= TotalSettingCount)
	            {
					// just default to the first element if the user doesnt have any selectable settings
		            selectedSettingIndex = 0;
		            foundSelectableTarget = true;
	            }
				else if (GetSelectedSetting() != null && NonVrUserSettings.IsSettingTypeSelectable(GetSelectedSetting().type))
				{
					foundSelectableTarget = true;
				}
				else
				{
					selectedSettingIndex++;
				}
            }
			RestoreSettingSelection();
        }

        /// <summary>
        /// Gives focus to the selected row and scrolls it into view. Nothing happens when the index
        /// points at no row.
        /// </summary>
        public void RestoreSettingSelection()
        {
            NonVrSettingBase selectedSetting = GetSelectedSetting();
            if (selectedSetting != null)
            {
                NonVrUiUtils.SetCurrentSelectedObject(selectedSetting.gameObject);
                ScrollToObject(selectedSetting.gameObject);
            }
        }

        /// <summary>
        /// Steps the selected row's value. Left/right rows and sliders take the delta, and closed
        /// dropdowns step their choice. An open dropdown and any other kind of row are ignored.
        /// </summary>
        public void EditSelectedSettingByDelta(int changeDelta)
        {
            NonVrSettingBase setting = GetSelectedSetting();
            if (setting != null)
            {
                NonVrSettingLeftRight settingTarget = setting as NonVrSettingLeftRight;
                if (settingTarget != null)
                {
                    settingTarget.ChangeValueByDelta(changeDelta);
                    return;
                }

                NonVrSettingSlider settingSlider = setting as NonVrSettingSlider;
                if (settingSlider != null)
                {
                    settingSlider.ChangeValue(changeDelta);
                    return;
                }

                NonVrSettingDropdownBase settingDropdown = setting as NonVrSettingDropdownBase;
                if (settingDropdown != null)
                {
                    if (!settingDropdown.IsOpen)
                    {
                        settingDropdown.ChangeValueByDelta(changeDelta);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Activates the selected row. A closed dropdown opens, a button is clicked, and control
        /// mappings and sliders do nothing. A left/right row is stepped forward by one through
        /// EditSelectedSettingByDelta.
        /// </summary>
        public void TryToggleSelectedSetting()
        {
            NonVrSettingBase selectedSetting = GetSelectedSetting();

            NonVrSettingDropdownBase settingDropdown = selectedSetting as NonVrSettingDropdownBase;
            if (settingDropdown != null)
            {
                if (!settingDropdown.IsOpen)
                {
                    settingDropdown.SelectDropdown();
                }
                return;
            }

            NonVrSettingButton settingButton = selectedSetting as NonVrSettingButton;
            if (settingButton != null)
            {
                settingButton.SimulateClick();
                return;
            }

            if (selectedSetting as NonVrSettingControlMapping != null)
            {
                return;
            }

            if (selectedSetting as NonVrSettingSlider != null)
            {
                return;
            }

            EditSelectedSettingByDelta(1);
        }

        /// <summary>
        /// Scrolls only when the target, padded by 80 on each side, extends past the viewport. The
        /// overshoot is divided by the scrollable range, which is the content height minus the
        /// viewport height. For example, with content 1000 and viewport 400 the range is 600, and a
        /// padded bottom 120 below the viewport lowers the position by 0.2, clamped to 0 to 1.
        /// </summary>
        private void ScrollToObject(GameObject target)
        {
            //change to world space
            Vector3[] fourCornersArray = new Vector3[4];
            scrollHolderRect.GetWorldCorners(fourCornersArray);
            float scrollHolderBottom = fourCornersArray[0].y;
            float scrollHolderTop = fourCornersArray[2].y;

            scrollViewRect.GetWorldCorners(fourCornersArray);
            float scrollViewBottom = fourCornersArray[0].y;
            float scrollViewTop = fourCornersArray[2].y;
            float scrollViewHeight = scrollViewTop - scrollViewBottom;

            RectTransform targetRect = target.GetComponent<RectTransform>();
            targetRect.GetWorldCorners(fourCornersArray);

            float targetBottom = fourCornersArray[0].y - autoScrollTargetSizePadding;
            float targetTop = fourCornersArray[2].y + autoScrollTargetSizePadding;
            bool isBelowView = targetBottom < scrollViewBottom;
            bool isAboveView = targetTop > scrollViewTop;
            bool needScroll = isBelowView || isAboveView;
            if (needScroll)
            {
                float diff;
                float currentyNormalized = scrollRect.verticalNormalizedPosition;
                diff = isBelowView ? targetBottom - scrollViewBottom : targetTop - scrollViewTop;
                float normalizedDiff = currentyNormalized + diff / (scrollHolderTop - scrollHolderBottom - scrollViewHeight);
                scrollRect.verticalNormalizedPosition = Mathf.Clamp(normalizedDiff, 0, 1);
            }
        }

        /// <summary>
        /// Scrolls by a raw delta scaled by 0.4 over the scrollable range. For example, a delta of
        /// 100 with a range of 600 moves the position by about 0.067, clamped to 0 to 1.
        /// </summary>
        public void ScrollByDelta(float delta)
        {
            Vector3[] fourCornersArray = new Vector3[4];
            scrollHolderRect.GetWorldCorners(fourCornersArray);
            float scrollHolderBottom = fourCornersArray[0].y;
            float scrollHolderTop = fourCornersArray[2].y;

            scrollViewRect.GetWorldCorners(fourCornersArray);
            float scrollViewBottom = fourCornersArray[0].y;
            float scrollViewHeight = fourCornersArray[2].y - scrollViewBottom;

            float currentyNormalized = scrollRect.verticalNormalizedPosition;
            scrollRect.verticalNormalizedPosition = Mathf.Clamp(currentyNormalized + delta * manualScrollSpeedFactor / (scrollHolderTop - scrollHolderBottom - scrollViewHeight), 0, 1);
        }

        /// <summary>
        /// activeDropdown may still be set while its list reports closed, so both conditions are
        /// checked.
        /// </summary>
        public bool HasDropdownOpen()
        {
            return activeDropdown != null && activeDropdown.IsOpen;
        }

        public void CloseOpenDropdown()
        {
            if (HasDropdownOpen())
            {
                activeDropdown.ForceCloseDropdown();
            }
        }
        
        /// <summary>
        /// Replaces settings with a new list of the non-null rows active in the hierarchy. A null
        /// list becomes an empty one, so later Count reads do not need their own null check.
        /// </summary>
        private void ClearSettings()
        {
            List<NonVrSettingBase> activeSettings = new List<NonVrSettingBase>();
            if (settings == null)
            {
                settings = activeSettings;
                return;
            }

            foreach (var setting in settings)
            {
                if (setting != null && setting.gameObject.activeInHierarchy)
                {
                    activeSettings.Add(setting);
                }
            }
            settings = activeSettings;
        }
    }
}
