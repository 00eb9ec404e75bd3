/*
 * Pause menu view that shows one sub-view at a time (cosmetics, settings, help, bug report, quit),
 * listed in the serialized subViewsData. currentSubViewType tracks which sub-view is open;
 * ShowSubView switches between them, and TryToExit steps back one level at a time. Each enable
 * resets to the default sub-view, sets the exit labels for onboarding or a normal game, and runs
 * the callbacks the controller registered. The controller assigns the button callbacks; disabling
 * the view runs the close button's callback.
 */
using System;
using TMPro;
using Boardgame.Ui.LobbyMenu;
using Boardgame.NonVR.Ui.Cosmetics;
using Boardgame.NonVR.Ui.Settings;
using UnityEngine;
using UnityEngine.UI;
using Prototyping;
using Fidelity.Localization;

namespace Boardgame.NonVR.Ui
{
    public class NonVrPauseMenuView : MonoBehaviour
    {
        public enum PauseMenuSubView
        {
            None,
            Cosmetics,
            Settings,
            Help,
            ReportBug,
            Quit
        }


        [Header("Resume")]
        [SerializeField] internal NonVrButton closeMenuButton;

        [Header("Cosmetics")]
        [SerializeField] internal NonVrCosmeticsViewController cosmeticsViewController;
        [SerializeField] internal NonVrButton showCosmeticsViewButton;
        [SerializeField] internal GameObject cosmeticsViewButtonLock;

        [Header("Settings")]
        [SerializeField] internal NonVrSettingsViewController settingsViewController;

        [Header("Help")] 
        public BaseHelpPageView helpPageView;
        
        [Header("Report Bug")]
        [SerializeField] private string reportBugDefaultText = "Ui/handMenu/ReportBugDialogText";
        [SerializeField] private string reportBugSendingText = "Ui/bugReport/sending";
        [SerializeField] private string reportBugConfirmText = "Ui/handMenu/ReportBugConfirmDialogText";
        [SerializeField] private string cancelReportBugDefaultLabel = "Ui/tooltips/cancel";
        [SerializeField] private string cancelReportBugBackLabel = "Ui/tooltips/back";
        [SerializeField] internal NonVrButton showReportBugPageButton;
        [SerializeField] internal LocalizedText reportBugPageText;
        [SerializeField] internal NonVrButton confirmReportBugButton;
        [SerializeField] internal NonVrButton cancelReportBugButton;
        /// <summary>
        /// Collected once in Awake, including inactive children, so label changes reach every
        /// localized text under the button.
        /// </summary>
        private LocalizedText[] cancelReportBugButtonLocalizers;

        [Header("Quit Game")]
        [SerializeField] private string exitButtonDefaultLabel = "Ui/endGame/leaveGameButtonLabel";
        [SerializeField] private string exitButtonOnboardingLabel = "Ui/onboarding/skipButtonLabel";
        [SerializeField] internal NonVrButton showExitPageButton;
        private LocalizedText[] showExitPageButtonLocalizers;
        [SerializeField] internal NonVrButton acceptExitButton;
        private LocalizedText[] acceptExitButtonLocalizers;
        [SerializeField] internal NonVrButton rejectExitButton;
        
        [Header("Shared")]
        [SerializeField] internal VersionText versionNumber;
        [SerializeField] private GameObject defaultSubView;
        [SerializeField] private PauseMenuSubView defaultSubViewType;
        /// <summary>
        /// Starts at None until the first ShowSubView.
        /// </summary>
        private PauseMenuSubView currentSubViewType;
        [SerializeField] private DefaultSelection defaultSelector;

        [Space]
        [SerializeField] private SubViewData[] subViewsData;

        [Header("Player and Floor Info")]
        [SerializeField] private TMP_Text playerNameText;
        [SerializeField] private LocalizedText floorNameLocalizer;
        [SerializeField] private LocalizedText floorNumberLocalizer;

        private const string tutorialFloorLabel = "Ui/mainMenu/help/tutorialButtonLabel";
        
        

        private Action onEnableCallback;

        void Awake()
        {
            showExitPageButtonLocalizers = showExitPageButton.GetComponentsInChildren<LocalizedText>(true);
            acceptExitButtonLocalizers = acceptExitButton.GetComponentsInChildren<LocalizedText>(true);

            cancelReportBugButtonLocalizers = cancelReportBugButton.GetComponentsInChildren<LocalizedText>(true);
            
            for (int i = 0, count = subViewsData.Length; i < count; i++)
            {
                // Copies the entry on each loop, so each lambda opens its own view type.
                SubViewData thisMapping = subViewsData[i];
                thisMapping.navigationButton.clickCallback += () => ShowSubView(thisMapping.viewType);
            }
        }

        internal void Hide()
        {
            ShowDefaultSubView();
            gameObject.SetActive(false);
        }

        void OnDisable()
        {
            // Disabling the menu by any route runs the same close logic as the resume button.
            closeMenuButton.clickCallback?.Invoke();
        }

        void OnEnable()
        {
            ShowDefaultSubView();

            //unlock cosmetics button
            showCosmeticsViewButton.interactable = true;
            cosmeticsViewButtonLock.SetActive(false);

            // During onboarding, both exit buttons show the skip label.
            string exitButtonLabel = GameHub.IsOnboarding ? exitButtonOnboardingLabel : exitButtonDefaultLabel;
            for (int i = 0, count = showExitPageButtonLocalizers.Length; i < count; i++)
            {
                showExitPageButtonLocalizers[i].ShowString(exitButtonLabel);
            }

            for (int i = 0, count = acceptExitButtonLocalizers.Length; i < count; i++)
            {
                acceptExitButtonLocalizers[i].ShowString(exitButtonLabel);
            }
            
            // Runs last, after the default sub-view and the labels are set.
            onEnableCallback?.Invoke();
        }

        public void AssignOnEnableCallback(Action response)
        {
            // Adds to any earlier callbacks instead of replacing them.
            onEnableCallback += response;
        }

        public void ShowDefaultSubView()
        {
            // Turns each mapped object on only if it is the default, then ShowSubView updates the
            // tracked type and the selection.
            for (int i = 0, count = subViewsData.Length; i < count; i++)
            {
                SubViewData thisMapping = subViewsData[i];
                thisMapping.viewObject.SetActive(thisMapping.viewType == defaultSubViewType);
            }
            ShowSubView(defaultSubViewType);
        }

        public void ShowSubView(PauseMenuSubView newSubViewType)
        {
            // A type that is not mapped falls back to the defaultSubView object, so the starting
            // None hides that object when it is not mapped itself.
            SubViewData currentSubView = GetSubViewData(currentSubViewType);
            currentSubView.viewObject.SetActive(false);

            SubViewData newSubView = GetSubViewData(newSubViewType);
            newSubView.viewObject.SetActive(true);
            currentSubViewType = newSubView.viewType;

            ResetSelection();
        }

        private SubViewData GetSubViewData(PauseMenuSubView newSubViewType)
        {
            for (int i = 0, count = subViewsData.Length; i < count; i++)
            {
                SubViewData thisMapping = subViewsData[i];
                if (thisMapping.viewType == newSubViewType)
                {
                    return thisMapping;
                }
            }

            return new SubViewData() { viewObject = defaultSubView, viewType = defaultSubViewType };
        }

        /// <summary>
        /// Returns true only when no sub-view is open. Otherwise it steps back one level and
        /// returns false. For example, in Settings with sub-content open, the first call closes the
        /// sub-content and the second returns to the default sub-view.
        /// </summary>
        public bool TryToExit() 
        {
            switch (currentSubViewType)
            {
                case PauseMenuSubView.None: 
                    return true;
                case PauseMenuSubView.Cosmetics: 
                {
                    if (cosmeticsViewController.IsViewingSubContent())
                    {
                        cosmeticsViewController.CloseSubContent();
                    }
                    else
                    {
                        ShowDefaultSubView();
                    }
                    return false;
                }
                case PauseMenuSubView.Settings: 
                {
                    if (settingsViewController.GetCurrentSubContent() != LobbyMenuController.SettingsSubContent.None)
                    {
                        settingsViewController.SetCurrentSubContent(LobbyMenuController.SettingsSubContent.None);
                    }
                    else
                    {
                        ShowDefaultSubView();
                    }
                    return false;
                }
                default :
                    ShowDefaultSubView();
                    return false;
            }
        }

        public void ResetSelection()
        {
            // Sets the default selection only while the menu is active and the canvas is in the
            // Pause state.
            if (isActiveAndEnabled == true && GlobalCanvasSystem.CurrentState == NonVrCanvasState.Pause)
            {
                defaultSelector.ApplyDefaultSelectable(false);
            }
        }
        
        public void ClearSelectionIfAble()
        {
            // ReportBug and Quit clear the selection even when the menu is not active; None clears
            // it only while active.
            if ((isActiveAndEnabled == true && currentSubViewType == PauseMenuSubView.None) ||
                currentSubViewType == PauseMenuSubView.ReportBug ||
                currentSubViewType == PauseMenuSubView.Quit)
            {
                NonVrUiUtils.ClearCurrentSelectedObject();
            }
        }

        /// <summary>
        /// true shows the sending text, changes cancel to "back" and locks confirm; false restores
        /// the default text and labels.
        /// </summary>
        public void ShowBugReportStatus(bool submitted)
        {
            reportBugPageText.ShowString(submitted ? reportBugSendingText : reportBugDefaultText);

            string cancelLabel = submitted ? cancelReportBugBackLabel : cancelReportBugDefaultLabel;
            for (int i = 0, count = cancelReportBugButtonLocalizers.Length; i < count; i++)
            {
                cancelReportBugButtonLocalizers[i].ShowString(cancelLabel);
            }
            
            confirmReportBugButton.interactable = !submitted;
        }

        public void ShowBugReportSendComplete()
        {
            reportBugPageText.ShowString(reportBugConfirmText);
            // Moves selection back to the default, since the confirm button is still locked after
            // sending.
            defaultSelector.ApplyDefaultSelectable(false);
        }

        public void AppendToVersion(string append)
        {
            versionNumber.AppendToVersion(append);
        }

        public void SetAccountDetails(string accountId, string accountName)
        {
            // The name is colored with the local player's slot color.
            int slot = PlayerHub.GetSlotForPlayer(PlayerHub.MyPlayerID);
            playerNameText.text = accountName;
            playerNameText.color = CommonRegistry.Instance.colorConfigs.GetColorForPlayerSlot(slot);
        }

        public void SetFloorInformation(string sceneName, int floorNumber)
        {
            // The localization key is built from the scene name, except during onboarding, which
            // shows the tutorial label. The floor number fills template argument 0.
            string floorName = GameHub.IsOnboarding ? tutorialFloorLabel : $"Ui/levels/levelName/{sceneName}";
            floorNameLocalizer.ShowString(floorName);
            floorNumberLocalizer.SetTemplateArgument(0, floorNumber);
        }

        [Serializable]
        public struct SubViewData
        {
            public PauseMenuSubView viewType;
            public GameObject viewObject;
            public NonVrButton navigationButton;
        }
    }
}
