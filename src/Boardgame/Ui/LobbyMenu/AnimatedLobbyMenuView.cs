/*
 * Runs the lobby main menu in the scene by switching groups of tagged objects on and off for each
 * menu page, firing triggers on two Animators for the box sub-content and the settings tabs, and
 * writing labels, localized strings and selection highlights. The lobby controller drives it
 * through the ILobbyMenuView methods, and button clicks flow back out through the two stored
 * callbacks. The current main page, box sub-content and settings tab live in fields that gate
 * repeated or mid-animation requests. TryInitiate has to run before the other calls, because it
 * fetches the controller, wires every button and builds the page map that ShowMainContent relies
 * on.
 */
using static Boardgame.LevelSequence;
using Boardgame.Networking;
using Fidelity.Localization;
using System;
using System.Collections.Generic;
using Boardgame.Ui;
using TMPro;
using Unity.Mathematics;
using UnityEngine;

namespace Boardgame.Ui.LobbyMenu
{
    /// <summary>
    /// This is an alternative to the M0 Lobby main menu. This flips the toggle on/off for various animations.
    ///
    /// This script is managed by the LobbyMenu via an AnimatedLobbyMenu View. This class is effectively the Controller in a MVC pattern.
    /// </summary>
    public class AnimatedLobbyMenuView : MonoBehaviour, ILobbyMenuView
    {
        /// <summary>
        /// Trigger names passed to Animator.SetTrigger and ResetTrigger, so each must match a
        /// trigger parameter name in the animator controllers exactly; a mismatch makes the call do
        /// nothing. The box animator uses the first four, and the settings animator uses
        /// SHOW_SETTINGS and BACK_TO_IDLE.
        /// </summary>
        public const string HOST_ANIMATION_TRIGGER = "ShowCardButtons";
        public const string JOIN_ANIMATION_TRIGGER = "ShowPaper";
        public const string DREADSELECT_ANIMATION_TRIGGER = "ShowDreadBox";
        public const string SHOW_SETTINGS_ANIMATION_TRIGGER = "ShowSettings";
        public const string BACK_TO_IDLE_ANIMATION_TRIGGER = "BackToIdle";

        /// <summary>
        /// Set at the end of the first TryInitiate call, so the button wiring and page-map building
        /// run only once and later calls only reset the view to the Play page.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Groups every tagged object by the menu page it belongs to. It is filled once in
        /// TryInitiate, and ToggleMainContent activates or deactivates a whole list at a time, so a
        /// page with no tagged objects shows nothing and raises no error.
        /// </summary>
        Dictionary<LobbyMenuController.MenuContent, List<LobbyMenuContentTag>> pageItems =
            new Dictionary<LobbyMenuController.MenuContent, List<LobbyMenuContentTag>>();

        /// <summary>
        /// Resting scale of the host control text. The pop tween grows it to twice this value (1.4)
        /// and then sets it back to exactly 0.7. The half time is the length of each of the two
        /// tweens, so a full pop lasts 0.2 seconds.
        /// </summary>
        private readonly float selectedHostControlTextScale = 0.7f;
        private readonly float selectedHostControlTextPopHalfTime = 0.1f;
        
        private readonly float selectedHostPrivacyTextScale = 0.7f;
        private readonly float selectedHostPrivacyTextPopHalfTime = 0.1f;

        private readonly float selectedSavePrivacyTextScale = 0.7f;
        private readonly float selectedSavePrivacyTextPopHalfTime = 0.1f;

        /// <summary>
        /// Taken from the same GameObject in TryInitiate and null until then. ShowMainContent reads
        /// it for the HostGame, Skirmish and adventure-select pages, so those calls need
        /// TryInitiate to have run first.
        /// </summary>
        private LobbyMenuController lobbyMenuController;

        [SerializeField] private Animator boxAnimator;
        [SerializeField] private Animator settingsAnimator;

        [SerializeField] private TextMeshPro roomCodeText;
        [SerializeField] private TextMeshPro versionText;

        [SerializeField] private ClickableButton joinGameButton;

        [SerializeField] private TextMeshPro errorText;

        [SerializeField] private GameObject mainMenuContentHolder;

        /// <summary>
        /// Upper bound for the index that PopulateDreadButton accepts; that method indexes the
        /// array without a check.
        /// </summary>
        public int NumDreadButtons => selectableDreadLevelButtons.Length;

        [SerializeField] private Material mainMenuHover;

        [Header("Dread (Deprecated)")]
        [SerializeField] private LobbyDreadLevelButton selectedDreadLevelButton;
        [SerializeField] private LobbyDreadLevelButton[] selectableDreadLevelButtons;


        [Header("Settings")]

        [SerializeField] private TextMeshPro musicVolText;
        [SerializeField] private TextMeshPro soundVolText;
        [SerializeField] private TextMeshPro voiceVolText;

        [SerializeField] private string basementARStringId = "";
        [SerializeField] private string toggleBasementOffStringId = "";
        [SerializeField] private string toggleBasementOnStringId = "";
        [SerializeField] private LocalizedText toggleBasementButtonLocalizedText;
        [SerializeField] private string basementVisibleDescriptionStringId = "";
        [SerializeField] private string basementHiddenDescriptionStringId = "";
        [SerializeField] private string basementARDescriptionStringId = "";
        [SerializeField] private LocalizedText basementDescriptionLocalizedText;

        [SerializeField] private string toggleTableTiltOffStringId = "";
        [SerializeField] private string toggleTableTiltOnStringId = "";
        [SerializeField] private LocalizedText toggleTableTiltButtonLocalizedText;
        [SerializeField] private string tableTiltEnabledDescriptionStringId = "";
        [SerializeField] private string tableTiltDisabledDescriptionStringId = "";
        [SerializeField] private LocalizedText tableTiltDescriptionLocalizedText;

        [SerializeField] private string toggleVignetteOffStringId = "";
        [SerializeField] private string toggleVignetteOnStringId = "";
        [SerializeField] private LocalizedText toggleVignetteButtonLocalizedText;
        [SerializeField] private string vignetteEnabledDescriptionStringId = "";
        [SerializeField] private string vignetteDisabledDescriptionStringId = "";
        [SerializeField] private LocalizedText vignetteDescriptionLocalizedText;

        [SerializeField] private SideAnimatedButtons sideButtons;

        [SerializeField] private LocalizedText accountIdLocalizedText;
        [SerializeField] private LocalizedText accountNameLocalizedText;

        [SerializeField] private SettingsSelector settingsSelector;

        [SerializeField] private LocalizedText selectedLanguageLocalizedText;

        [SerializeField] private ClickableButton hostSettingsPublicButton;
        [SerializeField] private ClickableButton hostSettingsPrivateButton;

        [SerializeField] private MenuItemSelectedEffect singlesModeButtonSelectionEffect;
        [SerializeField] private MenuItemSelectedEffect doublesModeButtonSelectionEffect;

        [SerializeField] private LocalizedText hostCampaignSelectTitle;
        [SerializeField] private LocalizedText skirmishCampaignSelectTitle;
        [SerializeField] private LocalizedText quickplayCampaignSelectTitle;
        [SerializeField] private MenuItemSelectedEffect[] hostCampaignButtonSelectionEffects;
        [SerializeField] private MenuItemSelectedEffect[] skirmishCampaignButtonSelectionEffects;
        [SerializeField] private MenuItemSelectedEffect[] quickplayCampaignButtonSelectionEffects;
        
        [SerializeField] private LocalizedText toggleCrossplayButtonLocalizedText;
        [SerializeField] private LocalizedText crossplayStateDescriptionLocalizedText;

        [SerializeField] private string toggleCrossplayDisabledStringId;
        [SerializeField] private string toggleCrossplayEnabledStringId;
        [SerializeField] private string crossplayEnabledDescriptionStringId;
        [SerializeField] private string crossplayDisabledDescriptionStringId;

        [Header("Game Setup")]
        [SerializeField] private TextMeshPro selectedHostAdventureText;
        [SerializeField] private TextMeshPro selectedHostControlText;
        [SerializeField] private TextMeshPro selectedHostPrivacyText;
        [SerializeField] private TextMeshPro selectedSavePrivacyText;

        [SerializeField] private TextMeshPro selectedSkirmishAdventureText;
        [SerializeField] private TextMeshPro selectedSkirmishPlayersText;
        [SerializeField] private TextMeshPro selectedHero2Text;
        [SerializeField] private TextMeshPro selectedHero3Text;
        [SerializeField] private TextMeshPro selectedHero4Text;

        [SerializeField] private TextMeshPro selectedQuickPlayAdventureText;

        [SerializeField] private TextMeshPro hostGameNewDescriptionText;

        [SerializeField] private TextMeshPro hostGameContinueDescriptionText;

        [SerializeField] private TextMeshPro singlePlayerGameNewDescriptionText;

        [SerializeField] private TextMeshPro singlePlayerGameContinueDescriptionText;

        [Header("SaveText")]
        [SerializeField] private TextMeshPro saveAdventureText;
        [SerializeField] private TextMeshPro saveSlotText;
        [SerializeField] private TextMeshPro saveControlText;
        [SerializeField] private TextMeshPro savePrivacyText;
        [SerializeField] private TextMeshPro saveFloorText;
        [SerializeField] private TextMeshPro savePlayTimeText;
        [SerializeField] private GameObject saveControlGameObject;
        [SerializeField] private GameObject savePrivacyGameObject;
        [SerializeField] private GameObject saveSelectButtonGameObject;
        [SerializeField] private GameObject[] savePlayerNameplate;
        [SerializeField] private TextMeshPro[] saveHeroText;
        [SerializeField] private SavedGamePanel saveGamePanel;

        /// <summary>
        /// Every LobbyMenuButton under this object, inactive ones included, collected on the first
        /// TryInitiate call.
        /// </summary>
        private LobbyMenuButton[] buttons;

        /// <summary>
        /// Receives the id of any wired LobbyMenuButton that is clicked. While it is unset, clicks
        /// are dropped by the null-conditional invoke in InternalButtonClickCallback.
        /// </summary>
        private Action<LobbyMenu.ButtonId> buttonCallback;

        private Action<int, GameConfigType> selectDreadCallback;

        private LobbyMenuController.MenuSubContent currentSubContent;

        private LobbyMenuController.SettingsSubContent currentSettingsSubContent;

        /// <summary>
        /// Starts at Play so the first ShowMainContent call first hides the Play page's objects,
        /// which TryInitiate has already deactivated.
        /// </summary>
        private LobbyMenuController.MenuContent currentMainContent = LobbyMenuController.MenuContent.Play;

        /// <summary>
        /// This view has no popups, so all three flags are always false.
        /// </summary>
        public bool IsProgressionPopupOpen => false;
        public bool IsErrorPopupOpen => false;
        public bool IsDoublesExplanationPopupOpen => false;

        public void ShowMainContent(LobbyMenuController.MenuContent mainContent)
        {
            // Hide previous main content
            if (currentMainContent != LobbyMenuController.MenuContent.None)
            {
                // Deactivates every object tagged for the page being left before the new page's
                // objects are activated.
                ToggleMainContent(currentMainContent, false);
            }

            // Reset any sub-context because it may not be a valid content for this main content
            if (currentSubContent != LobbyMenuController.MenuSubContent.None)
            {
                // isUserInput false skips the mid-animation guard in ShowSubContent, so the box is
                // always sent back to idle and currentSubContent ends at None.
                ShowSubContent(LobbyMenuController.MenuSubContent.None, false);
            }
            if (currentSettingsSubContent != LobbyMenuController.SettingsSubContent.None)
            {
                // Likewise forces the settings animator back to idle and records None, whatever
                // state the settings animator is in.
                ShowSettingsSubContentTab(LobbyMenuController.SettingsSubContent.None, false);
            }

            // Show selected main content
            ToggleMainContent(mainContent, true);
            currentMainContent = mainContent;

            // Only Play, Shop, Settings and Help move the side-button highlight, so sub-pages such
            // as HostAdventureSelect keep the highlight of the page they were opened from.
            ShowActiveNavButton(currentMainContent);

            // If game started via protocol, let the normal invite flow happen

            bool hasActivityIntent = false;

            // On PlayStation 5 a pending activity intent makes the HostGame and Skirmish pages
            // skip the saved-game panel and go straight to adventure selection.
            if (MotherbrainGlobalVars.IsRunningOnPlayStation5)
            {
                IPs5Manager ps5Manager = Ps5ManagerFactory.GetOrCreatePs5Manager();

                hasActivityIntent = ps5Manager.HasActivityIntent();
            }

            // HostGame and Skirmish work as entry points. If a save exists for that mode and no
            // activity intent is pending, the save-game settings tab opens. Otherwise the method
            // calls itself for the matching adventure-select page.
            if (mainContent == LobbyMenuController.MenuContent.HostGame ||
                mainContent == LobbyMenuController.MenuContent.Skirmish)
            {
                bool isHostGame = mainContent == LobbyMenuController.MenuContent.HostGame;

                if (lobbyMenuController.SaveFileExists(isHostGame) && !hasActivityIntent)
                {
                    ShowSubContent(LobbyMenuController.MenuSubContent.None, isUserInput:true);
                    // After the resets above, currentSettingsSubContent is None, so the tab-to-tab
                    // guard in ShowSettingsSubContentTab is skipped and the show-settings trigger
                    // fires right away.
                    ShowSettingsSubContentTab(LobbyMenuController.SettingsSubContent.SaveGameSettings, isUserInput: true);
                }
                else
                {
                    if (MotherbrainGlobalVars.IsRunningOnPlayStation5)
                    {
                        IPs5Manager ps5Manager = Ps5ManagerFactory.GetOrCreatePs5Manager();
                        // The intent is cleared here because it has now been used to pick the
                        // adventure-select path, so later visits to this page check for a save
                        // file again.
                        ps5Manager.ResetActivityIntent();
                    }
                    // The nested call hides the HostGame or Skirmish objects it has just shown,
                    // sets currentMainContent to the select page and runs that page's case in the
                    // switch below. After it returns, the outer switch matches no case for
                    // HostGame or Skirmish.
                    ShowMainContent(isHostGame
                        ? LobbyMenuController.MenuContent.HostAdventureSelect
                        : LobbyMenuController.MenuContent.SkirmishAdventureSelect);
                    if (!isHostGame)
                    {
                        // Skirmish choices are reset each time adventure selection is opened
                        // without a save. The host path keeps its earlier choices.
                        lobbyMenuController.ResetSkirmishSettings();
                        ShowSettingsSubContentTab(LobbyMenuController.SettingsSubContent.None);

                    }
                }
            }

            // Refreshes the selection state for pages that show a choice; pages without a case
            // here only have their objects toggled.
            switch (mainContent)
            {
                case LobbyMenuController.MenuContent.HostAdventureSelect:
                    foreach (var button in hostCampaignButtonSelectionEffects)
                    {
                        button.IsSelected = false;
                    }

                    // GameTypeIndex picks both the title key and the highlighted button. For
                    // example, index 2 shows the ratKing title key and selects element 2. Values
                    // outside 0 to 5 fall back to the "any" key, but the index into the effects
                    // array is used unchecked, so it must be below that array's length.
                    var hostLevelSelectTitleKey = lobbyMenuController.GameTypeIndex switch
                    {
                        0 => "Ui/adventureSelect/any",
                        1 => "Lore/adventure/blackSarcophagus/title",
                        2 => "Lore/adventure/ratKing/title",
                        3 => "Lore/adventure/rootsOfEvil/title",
                        4 => "Lore/adventure/CurseofTheSerpent/title",
                        5 => "Lore/adventure/MadElvenKing/title",
                        _ => "Ui/adventureSelect/any"
                    };
                    hostCampaignSelectTitle.ShowString(hostLevelSelectTitleKey);
                    // Every button is cleared first, so exactly one effect is left selected.
                    hostCampaignButtonSelectionEffects[lobbyMenuController.GameTypeIndex].IsSelected = true;

                    break;
                case LobbyMenuController.MenuContent.QuickplayAdventureSelect:
                    foreach (var button in quickplayCampaignButtonSelectionEffects)
                    {
                        button.IsSelected = false;
                    }
                
                    // Same index-to-title mapping and the same indexing precondition as on the
                    // host page, applied to the quickplay buttons.
                    var quickplayLevelSelectTitleKey = lobbyMenuController.GameTypeIndex switch
                    {
                        0 => "Ui/adventureSelect/any",
                        1 => "Lore/adventure/blackSarcophagus/title",
                        2 => "Lore/adventure/ratKing/title",
                        3 => "Lore/adventure/rootsOfEvil/title",
                        4 => "Lore/adventure/CurseofTheSerpent/title",
                        5 => "Lore/adventure/MadElvenKing/title",
                        _ => "Ui/adventureSelect/any"
                    };
                    quickplayCampaignSelectTitle.ShowString(quickplayLevelSelectTitleKey);
                    quickplayCampaignButtonSelectionEffects[lobbyMenuController.GameTypeIndex].IsSelected = true;
                    break;
                case LobbyMenuController.MenuContent.SkirmishAdventureSelect:
                    foreach (var button in skirmishCampaignButtonSelectionEffects)
                    {
                        button.IsSelected = false;
                    }

                    // Same mapping for the skirmish buttons. This page also closes any open
                    // settings tab afterwards.
                    var skirmishLevelSelectTitleKey = lobbyMenuController.GameTypeIndex switch
                    {
                        0 => "Ui/adventureSelect/any",
                        1 => "Lore/adventure/blackSarcophagus/title",
                        2 => "Lore/adventure/ratKing/title",
                        3 => "Lore/adventure/rootsOfEvil/title",
                        4 => "Lore/adventure/CurseofTheSerpent/title",
                        5 => "Lore/adventure/MadElvenKing/title",
                        _ => "Ui/adventureSelect/any"
                    };
                    skirmishCampaignSelectTitle.ShowString(skirmishLevelSelectTitleKey);
                    skirmishCampaignButtonSelectionEffects[lobbyMenuController.GameTypeIndex].IsSelected = true;
                    ShowSettingsSubContentTab(LobbyMenuController.SettingsSubContent.None);

                    break;
                case LobbyMenuController.MenuContent.HostSettings:
                    // Both privacy buttons start disabled and both mode highlights start cleared.
                    // SetSelectedControlType is what re-enables the private button and marks the
                    // chosen mode.
                    hostSettingsPublicButton.ButtonDisabled = true;
                    hostSettingsPrivateButton.ButtonDisabled = true;
                    singlesModeButtonSelectionEffect.IsSelected = false;
                    doublesModeButtonSelectionEffect.IsSelected = false;

                    break;
            }
        }

        public void ChangeMainContent(int pageDelta)
        {
            // Legacy, no longer uses pages
        }

        public LobbyMenuController.MenuContent GetMainContent()
        {
            return currentMainContent;
        }

        public LobbyMenuController.MenuSubContent GetSubContent()
        {
            return currentSubContent;
        }
        /// <summary>
        /// No inventory tabs in this view, so this always reports None.
        /// </summary>
        public LobbyMenuController.InventorySubContent GetInventorySubContent()
        {
            return LobbyMenuController.InventorySubContent.None;
        }
        public LobbyMenuController.SettingsSubContent GetSettingsSubContent()
        {
            return currentSettingsSubContent;
        }

        /// <summary>
        /// Exiting is never blocked by this view's sub-content.
        /// </summary>
        public bool IsSubContentBlockingExit()
        {
            return false;
        }

        /// <summary>
        /// Plays the box animation for a sub-content. A call that asks for the current value
        /// changes nothing.
        /// </summary>
        public void ShowSubContent(LobbyMenuController.MenuSubContent subContent, bool isUserInput = true)
        {

            if (subContent == currentSubContent)
            {
                return;
            }
            //Reset all the triggers
            boxAnimator.ResetTrigger(BACK_TO_IDLE_ANIMATION_TRIGGER);
            // Clears triggers left pending by an earlier call, so a trigger that was not yet
            // consumed cannot fire after the new request.
            boxAnimator.ResetTrigger(HOST_ANIMATION_TRIGGER);
            boxAnimator.ResetTrigger(JOIN_ANIMATION_TRIGGER);
            boxAnimator.ResetTrigger(DREADSELECT_ANIMATION_TRIGGER);

            // Leaving a sub-content that is open. The layer 0 state tells whether the box has
            // settled in one of its four idle poses.
            if (currentSubContent != LobbyMenuController.MenuSubContent.None)
            {

                AnimatorStateInfo currentAnimatorState = boxAnimator.GetCurrentAnimatorStateInfo(0);

                // A user request that arrives while the box is still animating is not queued. The
                // box is sent back to idle, currentSubContent becomes None and the requested
                // content is dropped, so the user has to choose again once the box settles. Calls
                // with isUserInput false skip this guard.
                if (!currentAnimatorState.IsName("MenuBox_OpenIdle") &&
                    !currentAnimatorState.IsName("MenuBox_ShowPaperIdle") &&
                    !currentAnimatorState.IsName("MenuBox_DreadIdle") &&
                    !currentAnimatorState.IsName("MenuBox_HostGameCard_Idle") &&
                    isUserInput)
                {
                    currentSubContent = LobbyMenuController.MenuSubContent.None;
                    boxAnimator.SetTrigger(BACK_TO_IDLE_ANIMATION_TRIGGER);
                    return;
                }

                // From a settled pose, BackToIdle and the new content's trigger are both left set.
                // Which transitions they drive is up to the box animator controller.
                boxAnimator.SetTrigger(BACK_TO_IDLE_ANIMATION_TRIGGER);
            }

            switch (subContent)
            {
                case LobbyMenuController.MenuSubContent.None:
                    boxAnimator.SetTrigger(BACK_TO_IDLE_ANIMATION_TRIGGER);
                    break;
                case LobbyMenuController.MenuSubContent.HostGame:
                    boxAnimator.SetTrigger(HOST_ANIMATION_TRIGGER);
                    break;
                case LobbyMenuController.MenuSubContent.JoinGame:
                    boxAnimator.SetTrigger(JOIN_ANIMATION_TRIGGER);
                    break;
                case LobbyMenuController.MenuSubContent.SelectDread:
                    boxAnimator.SetTrigger(DREADSELECT_ANIMATION_TRIGGER);
                    break;
            }

            // Recorded even though the animation may still be running; the same-value check above
            // compares against this field.
            currentSubContent = subContent;
        }

        /// <inheritdoc cref="ILobbyMenuView.TryExitSubContent" />
        public bool TryExitSubContent()
        {
            // Always reports success. The sub-content is closed through the user-input path, so
            // mid-animation it ends as None.
            ShowSubContent(LobbyMenuController.MenuSubContent.None);
            return true;
        }

        /// <inheritdoc cref="ILobbyMenuView.HidePopups" />
        public void HidePopups()
        {
            // Not used
        }

        /// <inheritdoc cref="ILobbyMenuView.SetErrorText" />
        public void SetErrorText(string text)
        {
            errorText.text = text;
        }

        /// <inheritdoc cref="ILobbyMenuView.SetPopupErrorText" />
        public void SetPopupErrorText(string text)
        {
            // Not used
        }

        /// <inheritdoc cref="ILobbyMenuView.SetDoublesExplanationPopupVisiblity" />
        public void SetDoublesExplanationPopupVisiblity(bool visible)
        {
            // Not used
        }

        /// <inheritdoc cref="ILobbyMenuView.SetWhetherInPopupContext" />
        public void SetWhetherInPopupContext(bool inPopupContext)
        {
            // Not used
        }

        /// <inheritdoc cref="ILobbyMenuView.SetVersionText" />
        public void SetVersionText(string text)
        {
            versionText.text = text;
        }

        /// <inheritdoc cref="ILobbyMenuView.SetButtonCallBack" />
        public void SetButtonCallBack(Action<LobbyMenu.ButtonId> callback)
        {
            buttonCallback = callback;
        }

        /// <summary>
        /// Stored for InternalDreadButtonClickCallback, which every dread button's click closure
        /// calls.
        /// </summary>
        public void SetDreadButtonCallback(Action<int, GameConfigType> selectDreadCallback)
        {
            this.selectDreadCallback = selectDreadCallback;
        }

        /// <inheritdoc cref="ILobbyMenuView.SetNewsButtonCallback" />
        public void SetNewsButtonCallback(Action callback)
        {
            // Not used
        }

        /// <inheritdoc cref="ILobbyMenuView.ShowNewsReadState" />
        public void ShowNewsReadState(bool state)
        {
            // Not used
        }

        public void SetRoomCode(string s)
        {
            roomCodeText.text = s;
        }

        /// <summary>
        /// Overwrites the click callback that TryInitiate set on this button. The new closure
        /// captures this DTO's dread level and config type. The index is not checked against
        /// NumDreadButtons.
        /// </summary>
        public void PopulateDreadButton(int index, DreadLevelsData dreadDTO, GameConfigType configType)
        {
            LobbyDreadLevelButton dreadButton = selectableDreadLevelButtons[index];

            dreadButton.SetTitleText(dreadDTO.Name);
            dreadButton.SetDescriptionText(dreadDTO.Description);
            dreadButton.dreadId = dreadDTO.DreadLevel;
            dreadButton.button.clickCallback = () => InternalDreadButtonClickCallback(dreadDTO.DreadLevel, configType);
        }

        /// <summary>
        /// Sets the selected difficulty button at the top of the screen.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="description"></param>
        public void SetSelectedDread(string title, string description)
        {
            selectedDreadLevelButton.SetTitleText(title);
            selectedDreadLevelButton.SetDescriptionText(description);
        }

        /// <inheritdoc cref="ILobbyMenuView.ShowSettingsSubContentTab" />
        public void ShowSettingsSubContentTab(LobbyMenuController.SettingsSubContent settingsSubContent, bool isUserInput = true)
        {
            //If it's as the same, ignore.
            if (settingsSubContent == currentSettingsSubContent)
            {
                return;
            }
            //Make sure that back to idle is the highest priority, stop any other animation from playing.
            settingsAnimator.ResetTrigger(BACK_TO_IDLE_ANIMATION_TRIGGER);

            // The guard applies only when switching from one open tab straight to another. Opening
            // a tab from None, or closing to None, always goes through.
            if (currentSettingsSubContent != LobbyMenuController.SettingsSubContent.None && settingsSubContent != LobbyMenuController.SettingsSubContent.None)
            {
                // A user switch requested before the settings animator has reached its shown idle
                // state is dropped, and the current tab stays recorded. This differs from
                // ShowSubContent, which resets to None in the same situation.
                if (!settingsAnimator.GetCurrentAnimatorStateInfo(0).IsName("MenuBox_SettingsButton_ShowIdle") &&
                    isUserInput)
                {
                    return;
                }

                settingsAnimator.SetTrigger(BACK_TO_IDLE_ANIMATION_TRIGGER);
            }

            switch (settingsSubContent)
            {
                case LobbyMenuController.SettingsSubContent.None:
                    // A show trigger still pending from a fast open-then-close is cleared, so
                    // closing cannot be followed by a late reopen.
                    settingsAnimator.ResetTrigger(SHOW_SETTINGS_ANIMATION_TRIGGER);
                    settingsAnimator.SetTrigger(BACK_TO_IDLE_ANIMATION_TRIGGER);
                    break;
                case LobbyMenuController.SettingsSubContent.SettingsAudio:
                    settingsAnimator.SetTrigger(SHOW_SETTINGS_ANIMATION_TRIGGER);
                    // The selector state chooses which settings page the shared settings animation
                    // reveals.
                    settingsSelector.currentState = SettingsSelector.ActiveState.AudioSettings;
                    break;
                case LobbyMenuController.SettingsSubContent.SettingsGame:
                    settingsAnimator.SetTrigger(SHOW_SETTINGS_ANIMATION_TRIGGER);
                    settingsSelector.currentState = SettingsSelector.ActiveState.GameSettings;
                    break;
                case LobbyMenuController.SettingsSubContent.SettingsLanguage:
                    settingsAnimator.SetTrigger(SHOW_SETTINGS_ANIMATION_TRIGGER);
                    settingsSelector.currentState = SettingsSelector.ActiveState.LanguageSettings;
                    break;
                case LobbyMenuController.SettingsSubContent.SettingsOther:
                    settingsAnimator.SetTrigger(SHOW_SETTINGS_ANIMATION_TRIGGER);
                    settingsSelector.currentState = SettingsSelector.ActiveState.OtherSettings;
                    break;
                case LobbyMenuController.SettingsSubContent.SettingsHostGame:
                    settingsAnimator.SetTrigger(SHOW_SETTINGS_ANIMATION_TRIGGER);
                    settingsSelector.currentState = SettingsSelector.ActiveState.HostGameSettings;
                    break;
                case LobbyMenuController.SettingsSubContent.SettingsSkirmish:
                    settingsAnimator.SetTrigger(SHOW_SETTINGS_ANIMATION_TRIGGER);
                    settingsSelector.currentState = SettingsSelector.ActiveState.SkirmishSettings;
                    break;
                case LobbyMenuController.SettingsSubContent.SettingsQuickPlay:
                    // The quick play tab opens a main page instead of a settings panel. The nested
                    // call resets the settings tab to None, but the assignment at the end of this
                    // method then records SettingsQuickPlay.
                    ShowMainContent(LobbyMenuController.MenuContent.QuickplayAdventureSelect);
                    break;
                case LobbyMenuController.SettingsSubContent.SaveGameSettings:
                    settingsAnimator.SetTrigger(SHOW_SETTINGS_ANIMATION_TRIGGER);
                    settingsSelector.currentState = SettingsSelector.ActiveState.SaveGameSettings;
                    // Only the save-game tab also calls ShowSettings on the selector after setting
                    // its state.
                    settingsSelector.ShowSettings();
                    break;
            }

            currentSettingsSubContent = settingsSubContent;
        }

        /// <inheritdoc cref="ILobbyMenuView.UpdateBasementStateText" />
        public void UpdateBasementStateText(bool useAR, bool showBasement)
        {
            // AR mode overrides the basement choice: the AR strings are shown whatever
            // showBasement is.
            if (useAR)
            {
                basementDescriptionLocalizedText.ShowString(basementARDescriptionStringId);
                toggleBasementButtonLocalizedText.ShowString(basementARStringId);
            }
            else
            {
                if (showBasement)
                {
                    basementDescriptionLocalizedText.ShowString(basementVisibleDescriptionStringId);
                    toggleBasementButtonLocalizedText.ShowString(toggleBasementOnStringId);
                }
                else if (!showBasement)
                {
                    basementDescriptionLocalizedText.ShowString(basementHiddenDescriptionStringId);
                    toggleBasementButtonLocalizedText.ShowString(toggleBasementOffStringId);
                }
            }

        }

        /// <inheritdoc cref="ILobbyMenuView.UpdateToggleCrossplayButton" />
        public void UpdateToggleCrossplayButton(bool crossplayEnabled)
        {
            if (toggleCrossplayButtonLocalizedText != null && crossplayStateDescriptionLocalizedText != null)
            {
                // When crossplay is enabled, the button shows the string id named for disabling
                // and the description shows the enabled text; when it is disabled, the reverse.
                toggleCrossplayButtonLocalizedText.ShowString(crossplayEnabled ? toggleCrossplayDisabledStringId : toggleCrossplayEnabledStringId);
                crossplayStateDescriptionLocalizedText.ShowString(crossplayEnabled ? crossplayEnabledDescriptionStringId : crossplayDisabledDescriptionStringId);
            }
            else
            {
                // Platforms whose scene lacks either crossplay text only get a warning naming the
                // platform, and no text is changed.
                Prototyping.RG.LogWarn($"toggle Crossplay Button is not used on '{MotherbrainGlobalVars.SelectedPlatform}' platform");
            }
        }

        /// <inheritdoc cref="ILobbyMenuView.UpdateToggleTableTiltButton" />
        public void UpdateToggleTableTiltButton(bool isToggledOn)
        {
            // No null check here, so both table tilt texts must be assigned on every platform
            // where this is called.
            toggleTableTiltButtonLocalizedText.ShowString(isToggledOn ? toggleTableTiltOnStringId : toggleTableTiltOffStringId);
            tableTiltDescriptionLocalizedText.ShowString(
                isToggledOn ? tableTiltEnabledDescriptionStringId : tableTiltDisabledDescriptionStringId);
        }

        /// <inheritdoc cref="ILobbyMenuView.UpdateToggleUseVignetteButton" />
        public void UpdateToggleUseVignetteButton(bool isToggledOn)
        {
            // Same optional-reference handling as the crossplay toggle: if either vignette text is
            // missing, a warning is logged instead.
            if (toggleVignetteButtonLocalizedText != null && vignetteDescriptionLocalizedText != null)
            {
                toggleVignetteButtonLocalizedText.ShowString(isToggledOn ? toggleVignetteOnStringId : toggleVignetteOffStringId);
                vignetteDescriptionLocalizedText.ShowString(isToggledOn ? vignetteEnabledDescriptionStringId : vignetteDisabledDescriptionStringId);
            }
            else
            {
                Prototyping.RG.LogWarn($"toggle Vignette Button is not used on '{MotherbrainGlobalVars.SelectedPlatform}' platform");
            }
        }

        public void Update()
        {
            // Polls the box animator every frame until startup time has been recorded. After that,
            // this check is the only work Update does.
            if (!StartupTimeTracker.HasBeenTracked)
            {
                // The first frame the box reaches its open idle state counts as the lobby being
                // ready.
                if (boxAnimator.GetCurrentAnimatorStateInfo(0).IsName("MenuBox_OpenIdle"))
                {
                    StartupTimeTracker.TrackStartupTimeOnce("VR Lobby Ready");
                }
            }
        }

        public void ShowActiveNavButton(LobbyMenuController.MenuContent content)
        {
            // Maps each top-level page to a side-button slot: Play 0, Shop 1, Settings 2, Help 3.
            // Other content leaves the highlight as it was.
            switch (content)
            {
                case LobbyMenuController.MenuContent.Play:
                    sideButtons.CurrentlySelected(0);
                    break;
                case LobbyMenuController.MenuContent.Shop:
                    sideButtons.CurrentlySelected(1);
                    break;
                case LobbyMenuController.MenuContent.Settings:
                    sideButtons.CurrentlySelected(2);
                    break;
                case LobbyMenuController.MenuContent.Help:
                    sideButtons.CurrentlySelected(3);
                    break;
            }
        }

        public void TryInitiate()
        {
            // Runs on every call, so the controller reference and the default side-button id are
            // refreshed even after initialization.
            lobbyMenuController = GetComponent<LobbyMenuController>();

            sideButtons.InitWithDefaultId();

            if (!_isInitialized)
            {
                // Passing true includes inactive children, so buttons on pages that are currently
                // hidden are wired too.
                buttons = gameObject.GetComponentsInChildren<LobbyMenuButton>(true);

                for (int i = 0; i < buttons.Length; ++i)
                {
                    var button = buttons[i].ClickableButton;
                    // Copied into a local inside the loop so each closure captures its own button
                    // id rather than the shared loop variable.
                    var buttonId = buttons[i].buttonId;
                    button.clickCallback = () => InternalButtonClickCallback(buttonId);
                }

                // Buttons wired here all report the Elven config type. PopulateDreadButton later
                // replaces a button's callback with one carrying the DTO's config type.
                GameConfigType configType = GameConfigType.Elven;

                for (int i = 0; i < selectableDreadLevelButtons.Length; ++i)
                {
                    // Each closure is given its own copy of the serialized dread id.
                    int dreadID = selectableDreadLevelButtons[i].dreadId;
                    selectableDreadLevelButtons[i].button.clickCallback = () => InternalDreadButtonClickCallback(dreadID, configType);
                }

                // Inactive objects are included here too, so every page's objects end up in the
                // map regardless of their scene state.
                LobbyMenuContentTag[] items = gameObject.GetComponentsInChildren<LobbyMenuContentTag>(true);

                for (int i = 0; i < items.Length; ++i)
                {
                    // Do nothing with Pareas tab -- it's always active
                    if (items[i].TryGetComponent(out LobbyMenuButton button) && button.buttonId == LobbyMenu.ButtonId.PareaTab)
                    {
                        continue;
                    }

                    // Several objects can share one content tag; they are appended to the same
                    // list and toggled together.
                    LobbyMenuController.MenuContent content = items[i].contentTag;
                    if (!pageItems.ContainsKey(content))
                    {
                        pageItems[content] = new List<LobbyMenuContentTag>();
                    }
                    pageItems[content].Add(items[i]);
                    // Every tagged object starts hidden. The first call does not show any page, so
                    // nothing from the map is visible until ShowMainContent is called.
                    items[i].gameObject.SetActive(false);
                }

                _isInitialized = true;
            }
            else
            {
                // Later calls reset the view to the Play page, which also resets sub-content and
                // settings tabs.
                ShowMainContent(LobbyMenuController.MenuContent.Play);
            }
        }

        private void ToggleMainContent(LobbyMenuController.MenuContent content, bool active)
        {
            // Content with no tagged objects is skipped without error.
            if (pageItems.TryGetValue(content, out var contentItems))
            {
                for (int i = 0; i < contentItems.Count; i++)
                {
                    contentItems[i].gameObject.SetActive(active);
                }
            }
        }

        public void SetMusicVolText(string text)
        {
            musicVolText.text = text;
        }

        public void SetSoundVolText(string text)
        {
            soundVolText.text = text;
        }

        public void SetAccountDetails(string accountId, string accountName)
        {
            // Each value fills template argument 0 of its localized text, so the localized
            // template decides how the id and name are framed.
            accountIdLocalizedText.SetTemplateArgument(0, accountId);
            accountNameLocalizedText.SetTemplateArgument(0, accountName);
        }

        public void SetVoiceVolText(string text)
        {
            voiceVolText.text = text;
        }

        private void InternalButtonClickCallback(LobbyMenu.ButtonId buttonId)
        {
            // Forwards clicks from every wired menu button to the single registered callback.
            buttonCallback?.Invoke(buttonId);
        }

        /// <inheritdoc cref="ILobbyMenuView.EnableJoinGameButton" />
        public void EnableJoinGameButton(bool enabled)
        {
            // Inverts the flag because the button exposes a disabled property.
            joinGameButton.ButtonDisabled = !enabled;
        }

        public void SetSelectedLanguageText(string text, string locale)
        {
            // The raw language name is shown with the font of the locale passed in rather than the
            // current UI locale, and Refresh redraws it with that font.
            selectedLanguageLocalizedText.OverrideFontWithLocale(locale);

            selectedLanguageLocalizedText.ShowRawText(text);
            selectedLanguageLocalizedText.Refresh();
        }

        public void SetSelectedHostAdventureText(string text)
        {
            selectedHostAdventureText.text = text;
            // Replaces the localized title key set by ShowMainContent with this raw text, so the
            // title follows the latest selection until the page is shown again.
            hostCampaignSelectTitle.ShowRawText(text);
        }


        public void SetSelectedHostControlText(string text)
        {
            selectedHostControlText.text = text;
        }

        /// <summary>
        /// Pops the text making it bigger, creates feedback to the player.
        /// </summary>
        public void PopSelectedHostControlText()
        {
            //currently popping the text. Pop halfTime is the time to run 0.5 of the pop.
            LeanTween.scale(selectedHostControlText.gameObject, selectedHostControlTextScale * 2 * Vector3.one, selectedHostControlTextPopHalfTime);
            LeanTween.delayedCall(selectedHostControlTextPopHalfTime, () =>
            {
                //resize
                LeanTween.scale(selectedHostControlText.gameObject, selectedHostControlTextScale * Vector3.one, selectedHostControlTextPopHalfTime);
            });
        }

        public void SetSelectedHostPrivacyText(string text)
        {
            selectedHostPrivacyText.text = text;
        }

        /// <summary>
        /// Pops the text making it bigger, creates feedback to the player.
        /// </summary>
        public void PopSelectedHostPrivacyText()
        {
            //currently popping the text. Pop halfTime is the time to run 0.5 of the pop.
            LeanTween.scale(selectedHostPrivacyText.gameObject, selectedHostPrivacyTextScale * 2 * Vector3.one, selectedHostPrivacyTextPopHalfTime);
            LeanTween.delayedCall(selectedHostPrivacyTextPopHalfTime, () =>
            {
                //resize
                LeanTween.scale(selectedHostPrivacyText.gameObject, selectedHostPrivacyTextScale * Vector3.one, selectedHostPrivacyTextPopHalfTime);
            });
        }

        /// <summary>
        /// Pops the text making it bigger, creates feedback to the player.
        /// </summary>
        public void PopSelectedSavePrivacyText()
        {
            //currently popping the text. Pop halfTime is the time to run 0.5 of the pop.
            LeanTween.scale(selectedSavePrivacyText.gameObject, selectedSavePrivacyTextScale * 2 * Vector3.one, selectedSavePrivacyTextPopHalfTime);
            LeanTween.delayedCall(selectedSavePrivacyTextPopHalfTime, () =>
            {
                //resize
                LeanTween.scale(selectedSavePrivacyText.gameObject, selectedSavePrivacyTextScale * Vector3.one, selectedSavePrivacyTextPopHalfTime);
            });
        }

        public void SetSelectedSkirmishAdventureText(string text)
        {
            selectedSkirmishAdventureText.text = text;
            // Also overwrites the skirmish select page title with this raw text.
            skirmishCampaignSelectTitle.ShowRawText(text);
        }

        public void SetSelectedSkirmishPlayersText(string text)
        {
            selectedSkirmishPlayersText.text = text;
        }

        public void SetSelectedHero2Text(string text)
        {
            selectedHero2Text.text = text;
            // The parent object, not the text, is hidden when the text is empty. A null text is
            // not equal to "", so it leaves the parent active.
            selectedHero2Text.transform.parent.gameObject.SetActive(text != "");
        }

        public void SetSelectedHero3Text(string text)
        {
            selectedHero3Text.text = text;
            selectedHero3Text.transform.parent.gameObject.SetActive(text != "");
        }

        public void SetSelectedHero4Text(string text)
        {
            selectedHero4Text.text = text;
            selectedHero4Text.transform.parent.gameObject.SetActive(text != "");
        }

        private void InternalDreadButtonClickCallback(int dreadID, GameConfigType configType)
        {
            // Dread clicks reach the controller only once SetDreadButtonCallback has been called;
            // before that they are dropped.
            selectDreadCallback?.Invoke(dreadID, configType);
        }

        // ILobbyMenuView implementation
        void ILobbyMenuView.ShowInventorySubContentTab(LobbyMenuController.InventorySubContent content)
        {
            // Not used
        }

        void ILobbyMenuView.ShowShopSubContentTab(LobbyMenuController.ShopSubContent content)
        {
            // Not used
        }

        public void HideView()
        {
            // Hides the whole menu. The recorded main, sub-content and settings state and the
            // animators are left unchanged, so ShowView brings back the same screen.
            mainMenuContentHolder.SetActive(false);
        }

        public void ShowView()
        {
            mainMenuContentHolder.SetActive(true);
        }

        public void SetSelectedQuickPlayAdventureText(string text)
        {
            selectedQuickPlayAdventureText.text = text;
            // Also overwrites the quickplay select page title with this raw text.
            quickplayCampaignSelectTitle.ShowRawText(text);
        }

        public void SetSelectedSaveControlText(string text)
        {
            saveControlText.text = text;
        }

        public void SetSelectedSavePrivacyText(string text)
        {
            savePrivacyText.text = text;
        }

        public void SetSavePrivacyArrowsActive(bool active)
        {
            // Transform.Find with a plain name searches only direct children, so both arrow
            // objects must be immediate children with these exact names; a missing one yields null
            // and the SetActive call throws.
            savePrivacyGameObject.transform.Find("ChangePrivacyDown").gameObject.SetActive(active);
            savePrivacyGameObject.transform.Find("ChangePrivacyUp").gameObject.SetActive(active);
        }

        /// <inheritdoc cref="ILobbyMenuView.SetSelectedSaveSlotMetaDataText" />
        public void SetSelectedSaveSlotMetaDataText(SaveFileMetaDataCollector metaDataCollector, int saveSlot, bool showPrivacy)
        {
            // The privacy flag handed to the panel is worked out from the metadata's game mode
            // (true for every mode except Skirmish), not taken from the showPrivacy argument.
            saveGamePanel.ShowSaveData(metaDataCollector, saveSlot, metaDataCollector.gameMode != GameHub.GameMode.Skirmish);
        }

        public void SetSelectedAdventureType(GameType gameType)
        {
            // Only the three adventure-select pages react. On any other page the call does
            // nothing, so highlights are updated only while a select page is showing.
            switch (currentMainContent)
            {
                case LobbyMenuController.MenuContent.HostAdventureSelect:
                    {
                        // Each named game type maps to a fixed slot from 1 to 5 and anything else
                        // to slot 0, so each effects array needs at least six elements.
                        var selectedCampaignButton = gameType switch
                        {
                            GameType.ElvenQueen => hostCampaignButtonSelectionEffects[1],
                            GameType.RatKing => hostCampaignButtonSelectionEffects[2],
                            GameType.Forest => hostCampaignButtonSelectionEffects[3],
                            GameType.Desert => hostCampaignButtonSelectionEffects[4],
                            GameType.Town => hostCampaignButtonSelectionEffects[5],
                            _ => hostCampaignButtonSelectionEffects[0]
                        };

                        // All highlights are cleared before the chosen one is set, leaving exactly
                        // one selected.
                        foreach (var button in hostCampaignButtonSelectionEffects)
                        {
                            button.IsSelected = false;
                        }

                        selectedCampaignButton.IsSelected = true;
                    }
                    break;
                case LobbyMenuController.MenuContent.SkirmishAdventureSelect:
                    {
                        // Same type-to-slot mapping applied to the skirmish buttons.
                        var selectedCampaignButton = gameType switch
                        {
                            GameType.ElvenQueen => skirmishCampaignButtonSelectionEffects[1],
                            GameType.RatKing => skirmishCampaignButtonSelectionEffects[2],
                            GameType.Forest => skirmishCampaignButtonSelectionEffects[3],
                            GameType.Desert => skirmishCampaignButtonSelectionEffects[4],
                            GameType.Town => skirmishCampaignButtonSelectionEffects[5],
                            _ => skirmishCampaignButtonSelectionEffects[0]
                        };

                        foreach (var button in skirmishCampaignButtonSelectionEffects)
                        {
                            button.IsSelected = false;
                        }

                        selectedCampaignButton.IsSelected = true;
                    }
                    break;
                case LobbyMenuController.MenuContent.QuickplayAdventureSelect:
                    {
                        // Same type-to-slot mapping applied to the quickplay buttons.
                        var selectedCampaignButton = gameType switch
                        {
                            GameType.ElvenQueen => quickplayCampaignButtonSelectionEffects[1],
                            GameType.RatKing => quickplayCampaignButtonSelectionEffects[2],
                            GameType.Forest => quickplayCampaignButtonSelectionEffects[3],
                            GameType.Desert => quickplayCampaignButtonSelectionEffects[4],
                            GameType.Town => quickplayCampaignButtonSelectionEffects[5],
                            _ => quickplayCampaignButtonSelectionEffects[0]
                        };

                        foreach (var button in quickplayCampaignButtonSelectionEffects)
                        {
                            button.IsSelected = false;
                        }

                        selectedCampaignButton.IsSelected = true;
                    }
                    break;
            }
        }

        public void SetSelectedControlType(ControlType controlType)
        {
            // Public hosting is disabled only for TwoHeroes, while private is always enabled,
            // undoing the blanket disable done when the host settings page opened.
            hostSettingsPublicButton.ButtonDisabled = (controlType == ControlType.TwoHeroes);
            hostSettingsPrivateButton.ButtonDisabled = false;
            // A control type that is neither OneHero nor TwoHeroes leaves both mode highlights
            // cleared.
            singlesModeButtonSelectionEffect.IsSelected = (controlType == ControlType.OneHero);
            doublesModeButtonSelectionEffect.IsSelected = (controlType == ControlType.TwoHeroes);
        }

        public void AppendValidationWarning(string warningIfInvalid)
        {
            // Not used
        }

        public void SetMultiplayerVisiblityState(bool state)
        {
            // Not used
        }
    }
}
