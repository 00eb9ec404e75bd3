/*
 * Runs the lobby menu by turning button presses and input events into page changes, settings edits
 * and game starts. Awake wires the controller to an ILobbyMenuView on the same object, and
 * SetLobbyContext supplies the context that does the actual hosting, joining, offline starts and
 * tutorial. On non-VR platforms, input events only set per-frame flags; Update reads them in a
 * fixed priority order and then clears them. OnEnable starts a coroutine that waits for version
 * validation, checks reachability and then news. Adventure, control, privacy, skirmish and hero
 * choices are kept as wrapped indexes and copied to the view after each change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boardgame.Networking;
using Boardgame.NonVR;
using static Boardgame.NonVR.InputSystem;
using Boardgame.NonVR.Ui;
using Boardgame.NonVR.Ui.Settings;
using Boardgame.UserAdjustableSettings;
using DataKeys;
using Fidelity;
using Fidelity.Localization;
using Fidelity.Singleton;
using Localization;
using NewsFlash;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using VersionValidation;

namespace Boardgame.Ui.LobbyMenu
{
    /// <summary>
    /// The inspector sets the serialized localization keys and the page view references; the lobby
    /// context is replaced at runtime through SetLobbyContext.
    /// </summary>
    public class LobbyMenuController : MonoBehaviour
    {
        /// <summary>
        /// Position in the six-entry adventure list that ApplyAdventureType reads: 0 is "any" (a
        /// random concrete adventure), and 1 to 5 are fixed adventures.
        /// </summary>
        public int GameTypeIndex
        {
            get
            {
                return this.gameTypeIndex;
            }
        }

        /// <summary>
        /// Fetches the settings controller only if SetLobbyContext has not already done so, then
        /// looks up the views and registers every callback and input handler. The input
        /// subscriptions have no matching unsubscribe in OnDisable, so the handlers check
        /// isActiveAndEnabled themselves.
        /// </summary>
        private void Awake()
        {
            // If SetLobbyContext ran first, this block is skipped. Otherwise the settings come
            // from whatever context is assigned now, which is the DummyLobbyMenuContext from the
            // field initializer until SetLobbyContext replaces it.
            if (this.userSettingsController == null)
            {
                this.userSettingsController = this.lobbyMenuContext.GetUserSettingsController();
                this.selectableLanguagesController = new SelectableLanguagesController(this.userSettingsController.GetSelectableLanguages(), this.userSettingsController.LanguageLocaleCode);
            }
            // This validator is used only until SetLobbyContext assigns the context's validator;
            // StatusCheckSequence waits on whichever one is assigned when it runs.
            if (this.versionValidator == null)
            {
                this.versionValidator = new MockVersionValidator(false);
            }
            // The view must sit on this same GameObject. The news view is searched with
            // includeInactive true, so a disabled news panel under this object is still found.
            this.view = base.GetComponent<ILobbyMenuView>();
            this.newsFlashView = base.GetComponentInChildren<INewsFlashView>(true);
            // The view reports every button as a LobbyMenu.ButtonId, and ButtonCallback routes
            // each one.
            this.view.SetButtonCallBack(new Action<LobbyMenu.ButtonId>(this.ButtonCallback));
            this.view.SetDreadButtonCallback(new Action<int, GameConfigType>(this.OnSelectDread));
            this.view.SetNewsButtonCallback(new Action(this.TryForceShowNewsScreen));

            // The help page controller exists only when the inspector assigns a help view.
            if (this.helpPageView != null)
            {
                this.helpPageController = new HelpPageController(this.helpPageView);
            }

            if (this.skirmishSetupView != null)
            {
                // The skirmish setup view pushes its hero list here, so a ConfirmSkirmishButton
                // press starts with the latest party.
                this.skirmishSetupView.heroesSetupUpdated += this.UpdateSkirmishPartyHeros;
            }

            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                // These handlers only record the input in fields; Update acts on them once per
                // frame and then resets them.
                MenuInputs menu = SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.Menu;
                menu.submit.performed += this.HandleSubmitInput;
                menu.cancel.performed += this.HandleCancelInput;
                menu.changeTab.performed += this.HandleChangeTabInput;
                menu.info.performed += this.HandleShowNewsInput;
                menu.changeSelection.performed += this.HandleChangeNewsPageInput;
                SingleInstanceBehavior<NonVrInput>.Instance.InputSystem.Common.pause.performed += this.HandleToggleQuitInput;
            }

            if (MotherbrainGlobalVars.IsRunningOnPlayStation5)
            {
                // The PS5 manager calls back into ValidateVersion and ShowErrorMessage, so its
                // version and error paths reuse this controller's checks and error display.
                IPs5Manager instance = Ps5ManagerFactory.GetOrCreatePs5Manager();
                instance.ValidateVersion = new Action<Action>(this.ValidateVersion);
                instance.ShowErrorMessage = new Action<string>(this.ShowErrorMessage);
            }
        }

        private void HandleCancelInput()
        {
            // Input events still arrive while the menu is disabled, so a press is recorded only
            // while this component is active and enabled.
            if (base.isActiveAndEnabled)
            {
                this.inputCancelPressed = true;
            }
        }

        private void HandleSubmitInput()
        {
            if (base.isActiveAndEnabled)
            {
                this.inputConfirmPressed = true;
            }
        }

        private void HandleChangeTabInput(float input)
        {
            if (base.isActiveAndEnabled)
            {
                // The cast truncates toward zero: an axis value of 1.0 gives 1, -1.0 gives -1, and
                // 0.6 gives 0, which Update treats as "no tab change".
                this.inputChangeTabValue = (int)input;
            }
        }

        private void HandleShowNewsInput()
        {
            if (base.isActiveAndEnabled)
            {
                this.inputShowNewsPressed = true;
            }
        }

        private void HandleChangeNewsPageInput(float input)
        {
            if (base.isActiveAndEnabled)
            {
                // The axis value is reduced to its sign, so any push moves exactly one page. An
                // input of exactly 0 leaves the value at the 0 it was reset to in Update.
                if (input < 0f)
                {
                    this.inputChangeNewsPageValue = -1;
                    return;
                }
                if (input > 0f)
                {
                    this.inputChangeNewsPageValue = 1;
                }
            }
        }

        private void HandleToggleQuitInput()
        {
            if (base.isActiveAndEnabled)
            {
                this.inputToggleQuitPressed = true;
            }
        }

        private void ShowPreviousLanguage()
        {
            // Only refreshes the language label from the current selection; the selection itself
            // is moved by the language button cases in ButtonCallback.
            this.UpdateLanguageSettingsView();
        }

        private void ShowNextLanguage()
        {
            this.UpdateLanguageSettingsView();
        }

        /// <summary>
        /// Stores the chosen id on the shared dread model, so OnEnable can show the same dread
        /// again on the next enable.
        /// </summary>
        private void OnSelectDread(int dreadId, GameConfigType configType)
        {
            Debug.Log("Select dread with ID: " + dreadId);
            this.lobbyMenuContext.GetDreadModel().DreadModeId = dreadId;
            DreadLevelsData dreadDTO = this.lobbyMenuContext.GetDreadDTO(dreadId, configType);
            this.view.SetSelectedDread(dreadDTO.Name, dreadDTO.Description);
        }

        /// <summary>
        /// The view initializes first, because the calls below write into it. The news or main page
        /// is skipped when a level load is already queued to start automatically.
        /// </summary>
        private void OnEnable()
        {
            this.view.TryInitiate();

            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                base.StartCoroutine(this.StatusCheckSequence());
            }

            if (MotherbrainGlobalVars.HasAutoStartLoadLevelIntent == false)
            {
                this.ShowNewsScreenOrMainContent();
            }

            // The dread label is always resolved with the Elven config here, matching the config
            // ButtonCallback uses when it fills the dread buttons.
            GameConfigType gameConfigType = GameConfigType.Elven;
            DreadLevelsData dreadDTO = this.lobbyMenuContext.GetDreadDTO(this.lobbyMenuContext.GetDreadModel().DreadModeId, gameConfigType);
            this.view.SetSelectedDread(dreadDTO.Name, dreadDTO.Description);
            this.ShowBasement();
            this.lobbyMenuContext.ShowModdingMenu();
        }

        private void OnDisable()
        {
            this.lobbyMenuContext.HideModdingMenu();
        }

        /// <summary>
        /// At most one of the branches below acts per frame, checked in this order: the news
        /// overlay, the quit toggle, show-news, cancel, and then tab change. The flags are cleared
        /// on every platform at the end of the frame, so a press never carries over to the next
        /// frame.
        /// </summary>
        private void Update()
        {
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                MenuContent mainContent = this.view.GetMainContent();
                MenuSubContent subContent = this.view.GetSubContent();
                InventorySubContent inventorySubContent = this.view.GetInventorySubContent();
                LobbyMenuController.SettingsSubContent settingsSubContent = this.view.GetSettingsSubContent();
                // While news is showing, it takes all the input: cancel closes it, and any other
                // frame passes the page delta (often 0) to the news view.
                if (NewsFlashWrapper.IsNewsVisible())
                {
                    if (this.inputCancelPressed)
                    {
                        NewsFlashWrapper.HideNews();
                        this.ReturnToMenuContent();
                    }
                    else
                    {
                        this.newsFlashView.ChangePageByDelta(this.inputChangeNewsPageValue);
                    }
                }
                else if (this.inputToggleQuitPressed)
                {
                    // Pause works as a toggle: on the quit page it goes back to the page that was
                    // open before, and anywhere else it opens the quit page.
                    if (mainContent == MenuContent.QuitGame)
                    {
                        this.TryReturnToPreviousMenuContent();
                    }
                    else
                    {
                        this.ShowMainContent(MenuContent.QuitGame);
                    }
                }
                else if (this.inputShowNewsPressed && mainContent == MenuContent.Play && subContent == MenuSubContent.None)
                {
                    this.TryForceShowNewsScreen();
                }
                else if (this.inputCancelPressed)
                {
                    // These four sub pages are the only ones that turn a cancel on the Play page
                    // into "leave the sub page" instead of "open the quit page".
                    bool isPlaySubPageOpen = subContent == MenuSubContent.JoinGame || subContent == MenuSubContent.HostGame || subContent == MenuSubContent.QuickPlay || subContent == MenuSubContent.Skirmish;
                    bool isProgressionPopupOpen = this.view.IsProgressionPopupOpen;
                    // These comparisons rely on None being the first value of each sub-content
                    // enum, so any open tab counts as greater than None.
                    bool hasInventorySubContent = inventorySubContent > InventorySubContent.None;
                    bool hasSettingsSubContent = settingsSubContent > LobbyMenuController.SettingsSubContent.None;
                    if (mainContent == MenuContent.QuitGame)
                    {
                        this.TryReturnToPreviousMenuContent();
                    }
                    else if (mainContent == MenuContent.Play && !isPlaySubPageOpen)
                    {
                        this.ShowMainContent(MenuContent.QuitGame);
                    }
                    else if (mainContent != MenuContent.Shop && (mainContent != MenuContent.Settings || hasSettingsSubContent) && mainContent != MenuContent.Help && (mainContent != MenuContent.Progression || isProgressionPopupOpen) && (mainContent != MenuContent.Inventory || hasInventorySubContent))
                    {
                        // The doubles popup is closed here on any page that reaches this point,
                        // not only on Progression.
                        if (mainContent == MenuContent.Progression && isProgressionPopupOpen || this.view.IsDoublesExplanationPopupOpen)
                        {
                            this.view.HidePopups();
                        }
                        else if (mainContent == MenuContent.Inventory && hasInventorySubContent)
                        {
                            this.view.ShowInventorySubContentTab(InventorySubContent.None);
                        }
                        else if (mainContent == MenuContent.Settings && hasSettingsSubContent)
                        {
                            this.view.ShowSettingsSubContentTab(LobbyMenuController.SettingsSubContent.None, true);
                        }
                        else if (mainContent == MenuContent.Play && isPlaySubPageOpen)
                        {
                            // The view can refuse to leave a sub page; the main page changes only
                            // when it agrees.
                            if (this.view.TryExitSubContent())
                            {
                                this.ShowMainContent(MenuContent.Play);
                            }
                        }
                        else if (mainContent == MenuContent.HostGame || mainContent == MenuContent.Skirmish)
                        {
                            this.view.ShowSubContent(MenuSubContent.None, true);
                            this.ShowMainContent(MenuContent.Play);
                        }
                        else if (mainContent == MenuContent.Loading || mainContent == MenuContent.Error)
                        {
                            // The context is told to go back to the menu state first, so leaving
                            // the Loading or Error page also backs out of whatever the context
                            // started.
                            this.lobbyMenuContext.SetGoBackToMenuState(true);
                            this.TryReturnToPreviousMenuContent();
                        }
                    }
                    else
                    {
                        this.ShowMainContent(MenuContent.Play);
                    }
                }
                else if (this.inputChangeTabValue != 0 && mainContent != MenuContent.QuitGame && mainContent != MenuContent.Error)
                {
                    this.ChangeMainContent(this.inputChangeTabValue);
                }

                // Re-evaluated every frame because news and popups can open or close outside this
                // method.
                this.UpdateWhetherInPopupContext();
            }

            this.inputCancelPressed = false;
            this.inputConfirmPressed = false;
            this.inputShowNewsPressed = false;
            this.inputToggleQuitPressed = false;
            this.inputChangeTabValue = 0;
            this.inputChangeNewsPageValue = 0;
        }

        /// <summary>
        /// Remembers the page being left, so TryReturnToPreviousMenuContent can go back to it.
        /// Showing the page that is already open makes previous and current the same.
        /// </summary>
        public void ShowMainContent(MenuContent newContent)
        {
            this.previousMenuContent = this.view.GetMainContent();
            this.view.ShowMainContent(newContent);
        }

        private void ChangeMainContent(int pageDelta)
        {
            this.previousMenuContent = this.view.GetMainContent();
            this.view.ChangeMainContent(pageDelta);
        }

        /// <summary>
        /// Only the five top-level tabs listed here are valid return targets; any other remembered
        /// page falls back to Play. For example, if the quit page was opened from Shop, cancel
        /// leads to Play rather than Shop.
        /// </summary>
        private void TryReturnToPreviousMenuContent()
        {
            bool isReturnTargetPage = this.previousMenuContent == MenuContent.Play || this.previousMenuContent == MenuContent.Progression || this.previousMenuContent == MenuContent.Inventory || this.previousMenuContent == MenuContent.Help || this.previousMenuContent == MenuContent.Settings;
            this.ShowMainContent(isReturnTargetPage ? this.previousMenuContent : MenuContent.Play);
        }

        /// <summary>
        /// Validation runs at most once for each component instance because of
        /// versionValidationComplete, while reachability is checked again on each enable.
        /// Multiplayer stays visible only if validation succeeded.
        /// </summary>
        private IEnumerator StatusCheckSequence()
        {
            if (!this.versionValidationComplete)
            {
                yield return this.CheckVersionValidation();
            }
            this.CheckInternetConnectivity();
            this.view.SetMultiplayerVisiblityState(this.versionValidationSuccess);
            yield return this.CheckNews();
            yield break;
        }

        private IEnumerator CheckVersionValidation()
        {
            // Waits one frame at a time while the validator is still working or has no result yet;
            // the loop ends only once both conditions clear.
            while (this.versionValidator.IsValidating || !this.versionValidator.HasResult)
            {
                yield return null;
            }
            this.versionValidationComplete = true;
            VersionValidationResult versionValidationResult = this.versionValidator.GetValidationResult();
            this.versionValidationSuccess = !versionValidationResult.updateNeeded;
            // The warning text is looked up on every run but shown only when an update is needed,
            // together with the update-required error.
            string @string = Singleton<Locale>.Instance.GetString(this.updateNeededWarningLocalizationKey);
            if (!this.versionValidationSuccess)
            {
                this.view.AppendValidationWarning(@string);
                this.OnValidationError();
            }
            yield break;
        }

        private bool CheckInternetConnectivity()
        {
            // NetworkReachability has NotReachable as its lowest value, so "greater" means
            // reachable through either a carrier network or a local network. A failed check shows
            // a popup but blocks nothing by itself; callers decide from the return value.
            this.internetConnected = (Application.internetReachability > NetworkReachability.NotReachable);
            if (!this.internetConnected)
            {
                this.OnPopupError(this.noInternetLocalizationKey);
            }
            return this.internetConnected;
        }

        private IEnumerator CheckNews()
        {
            yield return null;
            yield break;
        }

        /// <summary>
        /// Decision order: if news is not ready or was already closed, go to Play. Before the first
        /// game is played, go to Play and only mark whether unread news exists. While news is still
        /// loading, hide the menu and wait. If there is unread news and lobby news is enabled, show
        /// the news. Otherwise go to Play.
        /// </summary>
        private void ShowNewsScreenOrMainContent()
        {
            // The preference is read with a default of 0, so a player who has never finished a
            // game counts as not having played.
            bool hasPlayedFirstGame = PlayerPrefs.GetInt("FirstGamePlayed", 0) != 0;
            if (NewsFlashWrapper.IsInitialized && !this.newsWindowHasBeenClosed)
            {
                if (!hasPlayedFirstGame)
                {
                    // The marker shows "read" only when no unread news exists, so it keeps
                    // signalling unread items without opening the news window.
                    this.view.ShowNewsReadState(!NewsFlashWrapper.UnreadNewsExists);
                    this.ShowMainContent(MenuContent.Play);
                    return;
                }
                if (NewsFlashWrapper.IsLoading)
                {
                    this.view.HideView();
                    base.StartCoroutine(this.ShowNewsAfterLoadingFinish(false));
                    return;
                }
                else if (NewsFlashWrapper.UnreadNewsExists && MotherbrainGlobalVars.showNewsFlashInLobby)
                {
                    this.view.HideView();
                    NewsFlashWrapper.ShowNews();
                }
                else
                {
                    this.ShowMainContent(MenuContent.Play);
                }
                this.view.ShowNewsReadState(true);
                return;
            }
            else
            {
                this.view.ShowNewsReadState(true);
                this.ShowMainContent(MenuContent.Play);
            }
        }

        /// <summary>
        /// Explicitly opening news clears the closed flag first, so ShowNewsAfterLoadingFinish does
        /// not drop the request. When news is not initialized, nothing happens and the menu stays
        /// visible.
        /// </summary>
        private void TryForceShowNewsScreen()
        {
            if (NewsFlashWrapper.IsInitialized)
            {
                this.newsWindowHasBeenClosed = false;
                this.view.HideView();
                if (NewsFlashWrapper.IsLoading)
                {
                    base.StartCoroutine(this.ShowNewsAfterLoadingFinish(true));
                    return;
                }
                this.view.ShowNewsReadState(true);
                NewsFlashWrapper.ShowNews();
            }
        }

        /// <summary>
        /// Shows the news loading screen, then waits until loading ends. The closed flag is checked
        /// afterwards because the player can close the window during the wait through the delegate
        /// registered in SetLobbyContext. Without forceShow, a load that brings no unread news goes
        /// straight back to the menu.
        /// </summary>
        private IEnumerator ShowNewsAfterLoadingFinish(bool forceShow = false)
        {
            NewsFlashWrapper.ShowLoadingScreen();
            yield return new WaitUntil(() => !NewsFlashWrapper.IsLoading);
            if (!this.newsWindowHasBeenClosed)
            {
                if (NewsFlashWrapper.UnreadNewsExists || forceShow)
                {
                    NewsFlashWrapper.ShowNews();
                }
                else
                {
                    NewsFlashWrapper.HideNews();
                    this.view.ShowView();
                    this.ReturnToMenuContent();
                }
                this.view.ShowNewsReadState(true);
            }
            yield break;
        }

        /// <summary>
        /// Shows the current page again, or Play if the current page is None or Loading. This also
        /// sets previousMenuContent to the page being shown.
        /// </summary>
        private void ReturnToMenuContent()
        {
            MenuContent mainContent = this.view.GetMainContent();
            if (mainContent == MenuContent.None || mainContent == MenuContent.Loading)
            {
                mainContent = MenuContent.Play;
            }
            this.ShowMainContent(mainContent);
        }

        private void UpdateWhetherInPopupContext()
        {
            // News counts as a popup only after NewsFlashWrapper is initialized; error and doubles
            // popups are taken from the view.
            bool inPopupContext = (NewsFlashWrapper.IsInitialized && NewsFlashWrapper.IsNewsVisible()) || this.view.IsErrorPopupOpen || this.view.IsDoublesExplanationPopupOpen;
            this.view.SetWhetherInPopupContext(inPopupContext);
        }

        /// <summary>
        /// Steps the basement state in the given direction, then refreshes the display. The AR
        /// branch updates AR and skips ShowBasement, while the other path shows or hides the
        /// basement.
        /// </summary>
        private void HandleBackground(LobbyMenu.ButtonId backgroundState)
        {
            if (backgroundState == LobbyMenu.ButtonId.SettingsNextBackgroundState)
            {
                this.userSettingsController.NextBasementState();
            }
            else if (backgroundState == LobbyMenu.ButtonId.SettingsPreviousBackgroundState)
            {
                this.userSettingsController.PreviousBasementState();
            }
            if (this.userSettingsController.LastBasementState == UserSettings.BasementState.AR || this.userSettingsController.UseAR)
            {
                this.UpdateBasementStateText();
                this.UpdateAREnabled();
                return;
            }
            this.UpdateBasementStateText();
            this.ShowBasement();
        }

        private void ShowBasement()
        {
            this.lobbyMenuContext.ShowBasement(this.userSettingsController.ShowBasement);
        }

        private void UpdateAREnabled()
        {
            this.lobbyMenuContext.SetAREnabled(this.userSettingsController.UseAR, this);
        }

        /// <summary>
        /// Fills the view's buttons from dreadLevelsStartIndex onward. This requires at least
        /// dreadLevelsStartIndex + NumDreadButtons levels; the DreadListDown case keeps the start
        /// index within that range.
        /// </summary>
        public void PopulateDreadButtons(GameConfigType configType)
        {
            List<DreadLevelsData> dreadLevels = this.lobbyMenuContext.GetDreadLevels(configType);
            Debug.Log("Num dreads: " + dreadLevels.Count);
            int numDreadButtons = this.view.NumDreadButtons;
            int buttonIndex = 0;
            for (int i = this.dreadLevelsStartIndex; i < this.dreadLevelsStartIndex + numDreadButtons; i++)
            {
                this.view.PopulateDreadButton(buttonIndex, dreadLevels[i], configType);
                buttonIndex++;
            }
        }

        /// <summary>
        /// Replaces the dummy context and reloads every dependency from it. Calling this before
        /// Awake makes Awake keep these objects instead of the dummy context's.
        /// </summary>
        public void SetLobbyContext(LobbyMenu.ILobbyMenuContext context)
        {
            this.lobbyMenuContext = context;
            this.UpdateAccountDetails();
            this.userSettingsController = context.GetUserSettingsController();
            if (this.selectableLanguagesController == null)
            {
                this.selectableLanguagesController = new SelectableLanguagesController(this.userSettingsController.GetSelectableLanguages(), this.userSettingsController.LanguageLocaleCode);
            }
            else
            {
                // A later context reuses the language controller and resets it to the new list and
                // saved locale, so the language selection always matches the settings controller
                // in use.
                this.selectableLanguagesController.Reset(this.userSettingsController.GetSelectableLanguages(), this.userSettingsController.LanguageLocaleCode);
            }
            if (NewsFlashWrapper.IsInitialized)
            {
                // The close delegate marks news as closed, so any pending
                // ShowNewsAfterLoadingFinish stops, and then brings the menu back.
                NewsFlashWrapper.SetNewsFlashView(this.newsFlashView, delegate()
                {
                    this.newsWindowHasBeenClosed = true;
                    NewsFlashWrapper.HideNews();
                    this.view.ShowView();
                    this.ReturnToMenuContent();
                });
            }
            // Replaces the validator but leaves versionValidationComplete as it is, so a finished
            // validation is not repeated for the new one.
            this.versionValidator = context.GetVersionValidator();
            this.ShowBasement();
        }

        public void InitProgressionView(GameContext gameContext)
        {
            if (this.progressionView != null)
            {
                this.progressionView.InitProgressionView(gameContext);
                this.progressBarController.Init(gameContext, this.progressionView);
            }
        }

        public bool SaveFileExists(bool isMultiplayer)
        {
            // GetFirstOccupiedSaveSlot returns -1 when no slot is occupied. Its argument is the
            // negated multiplayer flag, the same convention ShowSaveFromSlot's offset uses.
            return SaveGameManager.instance.GetFirstOccupiedSaveSlot(!isMultiplayer) != -1;
        }

        public void ResetSkirmishSettings()
        {
            // Two extra players means three in total, which UpdateSkirmishPlayers below shows as
            // "3".
            this.skirmishExtraPlayers = 2;
            this.gameTypeIndex = this.GetDefaultGameTypeIndex();
            this.UpdateAdventureType(0);
            this.UpdateSkirmishPlayers(0);
            this.view.ShowSettingsSubContentTab(LobbyMenuController.SettingsSubContent.SettingsSkirmish, true);
        }

        /// <summary>
        /// Routes each view button. While acceptUserInput is false, every button is ignored except
        /// BackToMenuState, which still tells the context to go back to the menu state.
        /// </summary>
        private void ButtonCallback(LobbyMenu.ButtonId buttonId)
        {
            // Dread listing and paging always use the Elven config.
            GameConfigType configType = GameConfigType.Elven;
            if (!this.acceptUserInput && buttonId == LobbyMenu.ButtonId.BackToMenuState)
            {
                this.lobbyMenuContext.SetGoBackToMenuState(true);
            }
            if (!this.acceptUserInput)
            {
                return;
            }
            switch (buttonId)
            {
                case LobbyMenu.ButtonId.Multiplayer:
                    this.ShowMainContent(MenuContent.Play);
                    return;
                case LobbyMenu.ButtonId.BackToMenuState:
                    this.TryReturnToPreviousMenuContent();
                    return;
                case LobbyMenu.ButtonId.Progression:
                    this.ShowMainContent(MenuContent.Progression);
                    return;
                case LobbyMenu.ButtonId.Inventory:
                    this.ShowMainContent(MenuContent.Inventory);
                    return;
                case LobbyMenu.ButtonId.IAP:
                    this.ShowMainContent(MenuContent.Shop);
                    return;
                case LobbyMenu.ButtonId.OpenDread:
                    this.PopulateDreadButtons(configType);
                    this.view.ShowSubContent(MenuSubContent.SelectDread, true);
                    return;
                case LobbyMenu.ButtonId.ShowJoinGame:
                    // CheckIfCanPlayOnline runs the delegate only when the online checks pass;
                    // otherwise the delegate is dropped and the error shown during the check is
                    // all the player sees.
                    this.CheckIfCanPlayOnline(delegate()
                    {
                        this.view.ShowSettingsSubContentTab(LobbyMenuController.SettingsSubContent.None, true);
                        this.view.ShowSubContent(MenuSubContent.JoinGame, true);
                        this.ClearRoomCode();
                    });
                    return;
                case LobbyMenu.ButtonId.BackToHostFileSelect:
                    if (this.SaveFileExists(true))
                    {
                        this.ShowMainContent(MenuContent.HostGame);
                        return;
                    }
                    this.ShowMainContent(MenuContent.Play);
                    return;
                case LobbyMenu.ButtonId.BackToSkirmishFileSelect:
                    if (this.SaveFileExists(false))
                    {
                        this.ShowMainContent(MenuContent.Skirmish);
                        return;
                    }
                    this.ShowMainContent(MenuContent.Play);
                    return;
                case LobbyMenu.ButtonId.NewHostedGame:
                    this.CheckIfCanPlayOnline(delegate()
                    {
                        this.ShowMainContent(MenuContent.HostAdventureSelect);
                    });
                    return;
                case LobbyMenu.ButtonId.NewSkirmishGame:
                    this.ShowMainContent(MenuContent.SkirmishAdventureSelect);
                    this.ResetSkirmishSettings();
                    this.view.ShowSettingsSubContentTab(LobbyMenuController.SettingsSubContent.None, true);
                    return;
                case LobbyMenu.ButtonId.AdventureRandom:
                    this.SetAdventureType(LevelSequence.GameType.Invalid);
                    return;
                case LobbyMenu.ButtonId.AdventureBlackSargophogus:
                    this.SetAdventureType(LevelSequence.GameType.ElvenQueen);
                    return;
                case LobbyMenu.ButtonId.AdventureRatKing:
                    this.SetAdventureType(LevelSequence.GameType.RatKing);
                    return;
                case LobbyMenu.ButtonId.AdventureForest:
                    this.SetAdventureType(LevelSequence.GameType.Forest);
                    return;
                case LobbyMenu.ButtonId.AdventureDesert:
                    this.SetAdventureType(LevelSequence.GameType.Desert);
                    return;
                case LobbyMenu.ButtonId.AdventureTown:
                    this.SetAdventureType(LevelSequence.GameType.Town);
                    return;
                case LobbyMenu.ButtonId.GoToHostSettings:
                    this.ShowMainContent(MenuContent.HostSettings);
                    return;
                case LobbyMenu.ButtonId.GoToSkirmishSettings:
                    this.ShowMainContent(MenuContent.SkirmishSettings);
                    return;
                case LobbyMenu.ButtonId.ShowHostGame:
                    this.CheckIfCanPlayOnline(delegate()
                    {
                        this.view.ShowSubContent(LobbyMenuController.MenuSubContent.None, true);
                        this.gameTypeIndex = this.GetDefaultGameTypeIndex();
                        this.UpdateAdventureType(0);
                        this.SetControlType(LevelSequence.ControlType.OneHero);
                        this.SetPrivacyType(LobbyMenu.PrivacyType.Public);
                        this.view.ShowSettingsSubContentTab(LobbyMenuController.SettingsSubContent.SettingsHostGame, true);
                    });
                    return;
                case LobbyMenu.ButtonId.Settings:
                    this.ShowMainContent(MenuContent.Settings);
                    this.UpdateSettings();
                    return;
                case LobbyMenu.ButtonId.Help:
                    this.ShowMainContent(MenuContent.Help);
                    this.UpdateAccountDetails();
                    return;
                case LobbyMenu.ButtonId.PareaTab:
                    this.ShowMainContent(MenuContent.Parea);
                    return;
                case LobbyMenu.ButtonId.QuickPlay:
                    this.CheckIfCanPlayOnline(delegate()
                    {
                        this.ShowQuickPlayView();
                    });
                    return;
                case LobbyMenu.ButtonId.Code0:
                case LobbyMenu.ButtonId.Code1:
                case LobbyMenu.ButtonId.Code2:
                case LobbyMenu.ButtonId.Code3:
                case LobbyMenu.ButtonId.Code4:
                case LobbyMenu.ButtonId.Code5:
                case LobbyMenu.ButtonId.Code6:
                case LobbyMenu.ButtonId.Code7:
                case LobbyMenu.ButtonId.Code8:
                case LobbyMenu.ButtonId.Code9:
                {
                    // The digit is the button's position in codeToIntMap, so Code7 appends 7. A
                    // button missing from the map appends nothing.
                    for (int i = 0; i < this.codeToIntMap.Length; i++)
                    {
                        if (this.codeToIntMap[i] == buttonId)
                        {
                            this.AppendRoomCode(i);
                            break;
                        }
                    }
                    return;
                }
                case LobbyMenu.ButtonId.CodeClear:
                    this.ClearRoomCode();
                    return;
                case LobbyMenu.ButtonId.JoinGame:
                    this.CheckIfCanPlayOnline(delegate()
                    {
                        this.JoinGame(true);
                    });
                    return;
                case LobbyMenu.ButtonId.StartPublicGame:
                    this.CheckIfCanPlayOnline(delegate()
                    {
                        this.HostGame(true, this.gameType, LevelSequence.ControlType.OneHero, false);
                    });
                    return;
                case LobbyMenu.ButtonId.StartPublicHost:
                    this.CheckIfCanPlayOnline(delegate()
                    {
                        this.SetPrivacyType(LobbyMenu.PrivacyType.Public);
                        this.HostGame(true, this.gameType, this.controlType, false);
                    });
                    return;
                case LobbyMenu.ButtonId.StartPrivateHost:
                    this.CheckIfCanPlayOnline(delegate()
                    {
                        this.SetPrivacyType(LobbyMenu.PrivacyType.Private);
                        this.HostGame(false, this.gameType, this.controlType, false);
                    });
                    return;
                case LobbyMenu.ButtonId.StartPrivateGame:
                    // On non-VR platforms, the first attempt to start a private two-hero game only
                    // shows the doubles explanation and returns. ShowDoublesExplanationPopup
                    // records that it was shown, so the next press starts the game.
                    if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform && this.controlType == LevelSequence.ControlType.TwoHeroes && this.HasNotExplainedDoubles())
                    {
                        this.ShowDoublesExplanationPopup();
                        return;
                    }
                    this.TryCloseDoublesExplanationPopup();
                    this.CheckIfCanPlayOnline(delegate()
                    {
                        this.HostGame(false, this.gameType, this.controlType, false);
                    });
                    return;
                case LobbyMenu.ButtonId.Temp_HostRatKingModule:
                    this.HostGame(false, LevelSequence.GameType.RatKing, this.controlType, false);
                    return;
                case LobbyMenu.ButtonId.Temp_SkirmishRatKingModule:
                    // Starts an offline Rat King game directly with two extra players and default
                    // character data, skipping the online checks and the demo check.
                    this.lobbyMenuContext.StartOfflineMode(2, new CharacterSelectData(), new CharacterSelectData(), new CharacterSelectData(), false, LevelSequence.GameType.RatKing, LevelSequence.ControlType.OneHero, delegate()
                    {
                        this.OnError(this.genericErrorLocalizationKey);
                    });
                    return;
                case LobbyMenu.ButtonId.Back:
                    // A one-shot backButtonAction takes priority over the default and is cleared
                    // after it runs. The default goes to the Play page unless the view says the
                    // open sub page blocks leaving.
                    if (this.backButtonAction == null)
                    {
                        if (this.view.IsSubContentBlockingExit())
                        {
                            return;
                        }
                        this.DefaultBackButtonAction();
                        return;
                    }
                    else
                    {
                        this.backButtonAction();
                        this.backButtonAction = null;
                        return;
                    }
                case LobbyMenu.ButtonId.SettingsNextBackgroundState:
                    this.UpdateSettings(buttonId);
                    return;
                case LobbyMenu.ButtonId.SettingsToggleCrossplayAvailability:
                    this.UpdateSettings(buttonId);
                    return;
                case LobbyMenu.ButtonId.SettingsPreviousBackgroundState:
                    this.UpdateSettings(buttonId);
                    return;
                case LobbyMenu.ButtonId.SettingsToggleTableTilt:
                    this.UpdateSettings(buttonId);
                    return;
                case LobbyMenu.ButtonId.SettingsToggleVignette:
                    this.UpdateSettings(buttonId);
                    return;
                case LobbyMenu.ButtonId.StartTutorial:
                    this.RunTutorial();
                    return;
                case LobbyMenu.ButtonId.StartSinglePlayer1:
                    this.StartSinglePlayerWithRandomPieces(0, LevelSequence.GameType.ElvenQueen, false);
                    return;
                case LobbyMenu.ButtonId.DreadListUp:
                    // Example: with 10 levels and 4 buttons, the start index can go from 0 to 6.
                    // Up stops at 0, and Down stops once start plus 4 reaches 10.
                    if (this.dreadLevelsStartIndex <= 0)
                    {
                        return;
                    }
                    this.dreadLevelsStartIndex--;
                    this.PopulateDreadButtons(configType);
                    return;
                case LobbyMenu.ButtonId.DreadListDown:
                    if (this.dreadLevelsStartIndex + this.view.NumDreadButtons >= this.lobbyMenuContext.GetDreadLevels(configType).Count)
                    {
                        return;
                    }
                    this.dreadLevelsStartIndex++;
                    this.PopulateDreadButtons(configType);
                    return;
                case LobbyMenu.ButtonId.SettingsVolMusicUp:
                    // Each volume change updates its label and saves at once, so no separate save
                    // step is needed.
                    this.userSettingsController.IncreaseMusicVolume();
                    this.view.SetMusicVolText(this.GetVolumeText(this.userSettingsController.MusicVolume));
                    this.SaveSettings();
                    return;
                case LobbyMenu.ButtonId.SettingsVolMusicDown:
                    this.userSettingsController.DecreaseMusicVolume();
                    this.view.SetMusicVolText(this.GetVolumeText(this.userSettingsController.MusicVolume));
                    this.SaveSettings();
                    return;
                case LobbyMenu.ButtonId.SettingsVolVoiceUp:
                    this.userSettingsController.IncreaseVoiceChatVolume();
                    this.view.SetVoiceVolText(this.GetVolumeText(this.userSettingsController.VoiceChatVolume));
                    this.SaveSettings();
                    return;
                case LobbyMenu.ButtonId.SettingsVolVoiceDown:
                    this.userSettingsController.DecreaseVoiceChatVolume();
                    this.view.SetVoiceVolText(this.GetVolumeText(this.userSettingsController.VoiceChatVolume));
                    this.SaveSettings();
                    return;
                case LobbyMenu.ButtonId.SettingsVolSFXUp:
                    this.userSettingsController.IncreaseSFXVolume();
                    this.view.SetSoundVolText(this.GetVolumeText(this.userSettingsController.SFXVolume));
                    this.SaveSettings();
                    return;
                case LobbyMenu.ButtonId.SettingsVolSFXDown:
                    this.userSettingsController.DecreaseSFXVolume();
                    this.view.SetSoundVolText(this.GetVolumeText(this.userSettingsController.SFXVolume));
                    this.SaveSettings();
                    return;
                case LobbyMenu.ButtonId.SettingsChangeLanguageDown:
                    this.selectableLanguagesController.ChangeToPreviousLanguage();
                    this.UpdateLanguageSettingsView();
                    return;
                case LobbyMenu.ButtonId.SettingsChangeLanguageUp:
                    this.selectableLanguagesController.ChangeToNextLanguage();
                    this.UpdateLanguageSettingsView();
                    return;
                case LobbyMenu.ButtonId.SettingsConfirmLanguageChange:
                    this.ConfirmLanguageSelection();
                    return;
                case LobbyMenu.ButtonId.SinglePlayer3r:
                    this.StartSinglePlayerWithRandomPieces(2, LevelSequence.GameType.ElvenQueen, false);
                    return;
                case LobbyMenu.ButtonId.SinglePlayer4p:
                    this.StartSinglePlayerWithRandomPieces(3, LevelSequence.GameType.RatKing, false);
                    return;
                case LobbyMenu.ButtonId.SettingsAudio:
                    this.view.ShowSettingsSubContentTab(LobbyMenuController.SettingsSubContent.SettingsAudio, true);
                    return;
                case LobbyMenu.ButtonId.SettingsGame:
                    this.view.ShowSettingsSubContentTab(LobbyMenuController.SettingsSubContent.SettingsGame, true);
                    return;
                case LobbyMenu.ButtonId.SettingsOther:
                    this.view.ShowSettingsSubContentTab(LobbyMenuController.SettingsSubContent.SettingsOther, true);
                    return;
                case LobbyMenu.ButtonId.SettingsLanguage:
                    // Opening the language tab resets the pending selection to the saved locale,
                    // which discards any browsing that was never confirmed.
                    this.selectableLanguagesController.SetDefaultLocale(this.userSettingsController.LanguageLocaleCode);
                    this.selectableLanguagesController.ResetCurrentLanguageToDefault();
                    this.UpdateLanguageSettingsView();
                    this.view.ShowSettingsSubContentTab(LobbyMenuController.SettingsSubContent.SettingsLanguage, true);
                    return;
                case LobbyMenu.ButtonId.CloseNumpad:
                    this.ShowMainContent(MenuContent.Play);
                    return;
                case LobbyMenu.ButtonId.InventorySub:
                    this.view.ShowInventorySubContentTab(LobbyMenuController.InventorySubContent.Items);
                    return;
                case LobbyMenu.ButtonId.InventoryBack:
                    this.view.ShowInventorySubContentTab(LobbyMenuController.InventorySubContent.None);
                    return;
                case LobbyMenu.ButtonId.ShopSub:
                    this.view.ShowShopSubContentTab(LobbyMenuController.ShopSubContent.Something);
                    return;
                case LobbyMenu.ButtonId.ShopBack:
                    this.view.ShowShopSubContentTab(LobbyMenuController.ShopSubContent.None);
                    return;
                case LobbyMenu.ButtonId.SettingsChangeAdventureDown:
                    this.UpdateAdventureType(-1);
                    return;
                case LobbyMenu.ButtonId.SettingsChangeAdventureUp:
                    this.UpdateAdventureType(1);
                    return;
                case LobbyMenu.ButtonId.SettingsChangeControlDown:
                    this.UpdateControlType(-1);
                    return;
                case LobbyMenu.ButtonId.SettingsChangeControlUp:
                    this.UpdateControlType(1);
                    return;
                case LobbyMenu.ButtonId.SettingsSetControlOneHero:
                    this.SetControlType(LevelSequence.ControlType.OneHero);
                    return;
                case LobbyMenu.ButtonId.SettingsSetControlTwoHeroes:
                    this.SetControlType(LevelSequence.ControlType.TwoHeroes);
                    return;
                case LobbyMenu.ButtonId.SettingsChangePrivacyDown:
                    this.UpdatePrivacyType(-1);
                    return;
                case LobbyMenu.ButtonId.SettingsChangePrivacyUp:
                    this.UpdatePrivacyType(1);
                    return;
                case LobbyMenu.ButtonId.SettingsChangePrivacyPublic:
                    this.SetPrivacyType(LobbyMenu.PrivacyType.Public);
                    return;
                case LobbyMenu.ButtonId.SettingsChangePrivacyPrivate:
                    this.SetPrivacyType(LobbyMenu.PrivacyType.Private);
                    return;
                case LobbyMenu.ButtonId.ConfirmHostButton:
                    this.CheckIfCanPlayOnline(delegate
                    {
                        this.HostGame(this.privacyType == LobbyMenu.PrivacyType.Public, this.gameType, this.controlType, false);
                    });
                    return;
                case LobbyMenu.ButtonId.SettingsChangeSkirmishDown:
                    this.UpdateSkirmishPlayers(-1);
                    return;
                case LobbyMenu.ButtonId.SettingsChangeSkirmishUp:
                    this.UpdateSkirmishPlayers(1);
                    return;
                case LobbyMenu.ButtonId.ConfirmSkirmishButton:
                    this.StartSinglePlayer(this.skirmishHeroesListCache, this.gameType, false);
                    return;
                case LobbyMenu.ButtonId.SinglePlayer:
                    // Four default entries, one per party position, which the skirmish setup view
                    // can later replace through UpdateSkirmishPartyHeros.
                    this.skirmishHeroesListCache = new[]
                    {
                    new CharacterSelectData(),
                    new CharacterSelectData(),
                    new CharacterSelectData(),
                    new CharacterSelectData()
                    };
                    this.multiplayerSave = false;
                    // The remainder keeps a found slot within 0 to 2, and ShowSaveFromSlot adds
                    // the single-player offset of 3. For example, a first occupied slot of 4
                    // becomes 1, and slot 4 is loaded again.
                    this.saveSlot = SaveGameManager.instance.GetFirstOccupiedSaveSlot(true) % 3;
                    if (this.saveSlot == -1)
                    {
                        this.saveSlot = 0;
                    }
                    this.ShowSaveFromSlot(this.saveSlot);
                    this.ShowMainContent(MenuContent.Skirmish);
                    this.view.ShowSubContent(MenuSubContent.None, true);
                    return;
                case LobbyMenu.ButtonId.ShowSkirmishSettings:
                    this.ShowSkirmishView();
                    return;
                case LobbyMenu.ButtonId.LoadSaveSettings:
                    // The -1 "none found" result falls back to slot 0. As in the SinglePlayer
                    // case, this result is folded into 0..2.
                    this.saveSlot = SaveGameManager.instance.GetFirstOccupiedSaveSlot(!this.multiplayerSave) % 3;
                    if (this.saveSlot == -1)
                    {
                        this.saveSlot = 0;
                    }
                    this.UpdateControlType(0);
                    this.UpdatePrivacyType(0);
                    this.ShowSaveFromSlot(this.saveSlot);
                    this.view.ShowSettingsSubContentTab(LobbyMenuController.SettingsSubContent.SaveGameSettings, true);
                    return;
                case LobbyMenu.ButtonId.StartSavedGame:
                    // Only a save that ShowSaveFromSlot actually loaded can be started.
                    // Multiplayer saves are hosted privately, and single-player saves start
                    // offline with the current extra player count.
                    if (SaveGameManager.instance.activeSave == null)
                    {
                        return;
                    }
                    if (this.multiplayerSave)
                    {
                        this.CheckIfCanPlayOnline(delegate()
                        {
                            this.HostGame(false, this.gameType, this.controlType, true);
                        });
                        return;
                    }
                    this.StartSinglePlayerWithRandomPieces(this.skirmishExtraPlayers, this.gameType, true);
                    return;
                case LobbyMenu.ButtonId.SaveRight:
                    // Moving from slot 2 gives (3 % 3 + 3) % 3 = 0, which wraps to the first slot.
                    this.saveSlot = (this.saveSlot + 1) % 3;
                    this.saveSlot = (this.saveSlot % 3 + 3) % 3;
                    this.ShowSaveFromSlot(this.saveSlot);
                    return;
                case LobbyMenu.ButtonId.SaveLeft:
                    this.saveSlot = (this.saveSlot - 1) % 3;
                    // The second line is needed because C# keeps the sign of the remainder. From
                    // slot 0, (0 - 1) % 3 is -1, and (-1 + 3) % 3 gives 2.
                    this.saveSlot = (this.saveSlot % 3 + 3) % 3;
                    this.ShowSaveFromSlot(this.saveSlot);
                    return;
                case LobbyMenu.ButtonId.SettingsChangeHero2Down:
                    this.UpdateHeroSelect(2, -1);
                    return;
                case LobbyMenu.ButtonId.SettingsChangeHero2Up:
                    this.UpdateHeroSelect(2, 1);
                    return;
                case LobbyMenu.ButtonId.SettingsChangeHero3Down:
                    this.UpdateHeroSelect(3, -1);
                    return;
                case LobbyMenu.ButtonId.SettingsChangeHero3Up:
                    this.UpdateHeroSelect(3, 1);
                    return;
                case LobbyMenu.ButtonId.SettingsChangeHero4Down:
                    this.UpdateHeroSelect(4, -1);
                    return;
                case LobbyMenu.ButtonId.SettingsChangeHero4Up:
                    this.UpdateHeroSelect(4, 1);
                    return;
                case LobbyMenu.ButtonId.ConfirmQuickPlaySettings:
                    this.CheckIfCanPlayOnline(delegate()
                    {
                        this.QuickPlay(this.gameType, LevelSequence.ControlType.OneHero, this.matchMakeAnyGame);
                    });
                    return;
                case LobbyMenu.ButtonId.ShowHostGamePage:
                    this.CheckIfCanPlayOnline(delegate()
                    {
                        this.multiplayerSave = true;
                        // Hosting uses the multiplayer group, where ShowSaveFromSlot adds no
                        // offset.
                        this.saveSlot = SaveGameManager.instance.GetFirstOccupiedSaveSlot(!this.multiplayerSave);
                        if (this.saveSlot == -1)
                        {
                            this.saveSlot = 0;
                        }
                        this.ShowSaveFromSlot(this.saveSlot);
                        this.ShowMainContent(MenuContent.HostGame);
                        this.view.ShowSubContent(MenuSubContent.None, true);
                    });
                    return;
                case LobbyMenu.ButtonId.CloseDoublesExplanationPopup:
                    this.TryCloseDoublesExplanationPopup();
                    return;
                case LobbyMenu.ButtonId.ShowQuitGamePage:
                    this.ShowMainContent(MenuContent.QuitGame);
                    return;
                case LobbyMenu.ButtonId.QuitGame:
                    this.QuitGame();
                    return;
                case LobbyMenu.ButtonId.PVPQuickPlay:
                    // The PVP buttons go straight to the context without the online check that the
                    // other multiplayer buttons run.
                    this.QuickPlay(LevelSequence.GameType.PVP, this.controlType, false);
                    return;
                case LobbyMenu.ButtonId.PVPHostPrivate:
                    this.HostGame(false, LevelSequence.GameType.PVP, this.controlType, false);
                    return;
                case LobbyMenu.ButtonId.PVPHostPublic:
                    this.HostGame(true, LevelSequence.GameType.PVP, this.controlType, false);
                    return;
            }
        }

        /// <summary>
        /// Blocks only when a finished result says an update is needed. While validation is still
        /// running or has no result, the action goes ahead without waiting.
        /// </summary>
        private void ValidateVersion(Action onSuccess)
        {
            if (!this.versionValidator.IsValidating && this.versionValidator.HasResult)
            {
                if (this.versionValidator.GetValidationResult().updateNeeded)
                {
                    this.OnValidationError();
                    return;
                }
                onSuccess();
                return;
            }
            else
            {
                onSuccess();
            }
        }

        private void CheckIfCanPlayOnline(Action onSuccess)
        {
            // On PS5, the platform premium check takes over from the reachability and version
            // checks, and the manager is given the success action to run.
            if (MotherbrainGlobalVars.IsRunningOnPlayStation5)
            {
                IPs5Manager ps5Manager = Ps5ManagerFactory.GetOrCreatePs5Manager();
                ps5Manager.CheckPremiumRequest();
                ps5Manager.OnSuccessCanPlayOnline = onSuccess;
                return;
            }
            // If the network is unreachable, a popup is shown and onSuccess is dropped.
            if (this.CheckInternetConnectivity())
            {
                this.ValidateVersion(onSuccess);
            }
        }

        /// <summary>
        /// Non-VR platforms show the error as a popup over the current page; other platforms switch
        /// to the full error page.
        /// </summary>
        private void ShowErrorMessage(string localizationKey)
        {
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                this.OnPopupError(localizationKey);
                return;
            }
            this.OnError(localizationKey);
        }

        public void LaunchPhoneBook()
        {
        }

        /// <summary>
        /// The three slots shown per group map onto manager slots 0 to 2 for multiplayer and 3 to 5
        /// for single player. The label shows saveSlot + 1 (from the field, which every caller here
        /// passes as slot). A slot without a save shows empty metadata and leaves the control type
        /// unchanged.
        /// </summary>
        private void ShowSaveFromSlot(int slot)
        {
            int slotOffset = this.multiplayerSave ? 0 : 3;
            SaveGameManager.instance.LoadFromSlot(slot + slotOffset);
            if (SaveGameManager.instance.activeSave == null)
            {
                this.view.SetSelectedSaveSlotMetaDataText(new SaveFileMetaDataCollector(), this.saveSlot + 1, this.multiplayerSave);
                return;
            }
            SaveFileMetaDataCollector metaDataFromSaveFile = SaveGameManager.instance.activeSave.GetMetaDataFromSaveFile();
            // A loaded save sets the control type. The privacy arrows stay active only for
            // one-hero saves, since ApplyControlType forces two-hero games to private.
            this.SetControlType(metaDataFromSaveFile.controlType);
            this.view.SetSavePrivacyArrowsActive(metaDataFromSaveFile.controlType == LevelSequence.ControlType.OneHero);
            this.view.SetSelectedSaveSlotMetaDataText(metaDataFromSaveFile, this.saveSlot + 1, this.multiplayerSave);
        }

        private string GetVolumeText(float volume)
        {
            return PercentageStrings.GetString(volume);
        }

        private void DefaultBackButtonAction()
        {
            this.ButtonCallback(LobbyMenu.ButtonId.Multiplayer);
        }

        /// <summary>
        /// Adds one decimal digit while the code is shorter than five characters; the join button
        /// is enabled from two digits on. For example, pressing 4, 2 and then 7 gives "427", and a
        /// sixth press is ignored.
        /// </summary>
        private void AppendRoomCode(int i)
        {
            if (this.currentRoomCode.Length < 5)
            {
                this.currentRoomCode += i;
                this.view.SetRoomCode(this.currentRoomCode);
            }
            this.view.EnableJoinGameButton(this.currentRoomCode.Length >= 2);
        }

        /// <summary>
        /// Clearing also disables the join button, since an empty code is below the two-character
        /// minimum.
        /// </summary>
        private void ClearRoomCode()
        {
            this.currentRoomCode = "";
            this.view.SetRoomCode("");
            this.view.EnableJoinGameButton(false);
        }

        public void QuickPlay(LevelSequence.GameType gameType, LevelSequence.ControlType controlType, bool matchMakeAnyGame)
        {
            if (this.IsDisallowedInDemo(gameType))
            {
                return;
            }
            // The loading page is shown before the request; a failure replaces it with the quick
            // play error page through the callback.
            this.ShowMainContent(MenuContent.Loading);
            this.lobbyMenuContext.QuickPlay(gameType, controlType, matchMakeAnyGame, delegate()
            {
                this.OnError(this.quickplayFailedLocalizationKey);
            });
        }

        /// <summary>
        /// With showError false, no failure callback is passed, so a failed join shows no error
        /// text from this controller.
        /// </summary>
        private void JoinGame(bool showError = true)
        {
            this.ShowMainContent(MenuContent.Loading);
            if (showError)
            {
                this.lobbyMenuContext.JoinPrivateGame(this.currentRoomCode, delegate(short error)
                {
                    this.OnJoinGameError(this.currentRoomCode, error);
                });
                return;
            }
            this.lobbyMenuContext.JoinPrivateGame(this.currentRoomCode, null);
        }

        public void JoinGame(string roomCode, bool showError = true)
        {
            // Stores the code without the length limits of AppendRoomCode, then joins with it.
            this.currentRoomCode = roomCode;
            this.JoinGame(showError);
        }

        /// <summary>
        /// Switches to the loading page, then asks the context to host. A failure reported through
        /// the callback replaces loading with the host error page.
        /// </summary>
        public void HostGame(bool publicGame, LevelSequence.GameType gameType, LevelSequence.ControlType controlType, bool loadFromSave)
        {
            if (this.IsDisallowedInDemo(gameType))
            {
                return;
            }
            this.ShowMainContent(MenuContent.Loading);
            this.lobbyMenuContext.HostGame(publicGame, gameType, controlType, delegate()
            {
                this.OnError(this.hostGameFailedLocalizationKey);
            }, loadFromSave);
        }

        private bool HasNotExplainedDoubles()
        {
            // Reads with a default of 0, so a player who never saw the explanation gets the popup
            // once.
            return PlayerPrefs.GetInt("DoublesModeExplained", 0) == 0;
        }

        private void ShowDoublesExplanationPopup()
        {
            if (this.HasNotExplainedDoubles())
            {
                // The flag is saved before the popup opens, so it counts as explained even if the
                // game closes while the popup is showing.
                PlayerPrefs.SetInt("DoublesModeExplained", 1);
                PlayerPrefs.Save();
                this.view.SetDoublesExplanationPopupVisiblity(true);
            }
        }

        private void TryCloseDoublesExplanationPopup()
        {
            if (this.view.IsDoublesExplanationPopupOpen)
            {
                this.view.SetDoublesExplanationPopupVisiblity(false);
            }
        }

        /// <summary>
        /// Passes fresh CharacterSelectData for every extra hero, so the heroes are not taken from
        /// the player's selection. The control type is always one hero.
        /// </summary>
        private void StartSinglePlayerWithRandomPieces(int extraPlayers, LevelSequence.GameType gameType, bool loadFromSave)
        {
            if (this.IsDisallowedInDemo(gameType))
            {
                return;
            }
            this.ShowMainContent(MenuContent.Loading);
            this.lobbyMenuContext.StartOfflineMode(extraPlayers, new CharacterSelectData(), new CharacterSelectData(), new CharacterSelectData(), loadFromSave, gameType, LevelSequence.ControlType.OneHero, delegate()
            {
                this.OnError(this.genericErrorLocalizationKey);
            });
        }

        /// <summary>
        /// Same as the random variant, but uses the hero choices made through UpdateHeroSelect.
        /// </summary>
        private void StartSinglePlayerWithSelectedPieces(int extraPlayers, LevelSequence.GameType gameType, bool loadFromSave)
        {
            if (this.IsDisallowedInDemo(gameType))
            {
                return;
            }
            this.ShowMainContent(MenuContent.Loading);
            this.lobbyMenuContext.StartOfflineMode(extraPlayers, this.heroTwoSelect, this.heroThreeSelect, this.heroFourSelect, loadFromSave, gameType, LevelSequence.ControlType.OneHero, delegate()
            {
                this.OnError(this.genericErrorLocalizationKey);
            });
        }

        public void SetDemoConfig(DemoVersionConfiguration newDemoConfig)
        {
            this.demoConfig = newDemoConfig;
        }

        private bool IsDisallowedInDemo(LevelSequence.GameType gameType)
        {
            return false;
        }

        private int GetDefaultGameTypeIndex()
        {
            // Non-VR starts at index 1 (a fixed first adventure), while VR starts at 0, the random
            // "any" entry.
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Uses the hero array and the current control type directly; unlike the helpers above, no
        /// demo check is made.
        /// </summary>
        public void StartSinglePlayer(CharacterSelectData[] heros, LevelSequence.GameType gameType, bool loadFromSave)
        {
            this.ShowMainContent(MenuContent.Loading);
            this.lobbyMenuContext.StartOfflineMode(heros, loadFromSave, gameType, this.controlType, delegate()
            {
                this.OnError(this.genericErrorLocalizationKey);
            });
        }

        public void RunTutorial()
        {
            this.ShowMainContent(MenuContent.Loading);
            this.lobbyMenuContext.RunTutorial(delegate()
            {
                this.OnError(this.tutorialFailedLocalizationKey);
            });
        }

        /// <summary>
        /// Replaces the current page with the error page, so cancel there goes through the
        /// Loading/Error branch in Update.
        /// </summary>
        private void OnError(string errorLocalizationKey)
        {
            this.ShowMainContent(MenuContent.Error);
            string @string = Singleton<Locale>.Instance.GetString(errorLocalizationKey);
            this.view.SetErrorText(@string);
        }

        /// <summary>
        /// Only sets the popup text, and the current page stays as it is.
        /// </summary>
        private void OnPopupError(string errorLocalizationKey)
        {
            string @string = Singleton<Locale>.Instance.GetString(errorLocalizationKey);
            this.view.SetPopupErrorText(@string);
        }

        /// <summary>
        /// A required update uses the popup on non-VR platforms and the full error page elsewhere,
        /// the same split as ShowErrorMessage.
        /// </summary>
        private void OnValidationError()
        {
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                this.OnPopupError(this.updateNeededLocalizationKey);
                return;
            }
            this.OnError(this.updateNeededLocalizationKey);
        }

        private void OnJoinGameError(string roomCode, short errorCode)
        {
            this.ShowMainContent(MenuContent.Error);
            // The base message is formatted with the room code, and any PVP-specific reason is
            // appended after it.
            string errorText = Singleton<Locale>.Instance.Format(this.joinGameFailedLocalizationKey, new object[]
            {
            roomCode
            });
            string stringOverride;
            if (this.TryGetMessageOverride(errorCode, out stringOverride))
            {
                errorText += Singleton<Locale>.Instance.GetString(stringOverride);
            }
            this.view.SetErrorText(errorText);
        }

        /// <summary>
        /// Gives a message key only in PVP mode and only for the two Photon error codes for a
        /// closed game or a full game. Every other case returns false with an empty key.
        /// </summary>
        private bool TryGetMessageOverride(short errorCode, out string key)
        {
            key = string.Empty;
            if (!MotherbrainGlobalVars.IsRunningPVP)
            {
                return false;
            }
            if (errorCode != ErrorCode.GameClosed)
            {
                if (errorCode == ErrorCode.GameFull)
                {
                    key = "PVP/mainMenu/play/error/gameFull";
                    return true;
                }
            }
            else
            {
                key = "PVP/mainMenu/play/error/gameClosed";
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handles the settings toggle buttons; each case changes the setting, refreshes its
        /// control, and saves at once.
        /// </summary>
        private void UpdateSettings(LobbyMenu.ButtonId setting)
        {
            switch (setting)
            {
                case LobbyMenu.ButtonId.SettingsNextBackgroundState:
                    this.HandleBackground(LobbyMenu.ButtonId.SettingsNextBackgroundState);
                    this.SaveSettings();
                    break;
                case LobbyMenu.ButtonId.SettingsPreviousBackgroundState:
                    this.HandleBackground(LobbyMenu.ButtonId.SettingsPreviousBackgroundState);
                    this.SaveSettings();
                    break;
                case LobbyMenu.ButtonId.SettingsToggleTableTilt:
                    this.userSettingsController.ToggleTableTilt();
                    this.UpdateTableTiltButton();
                    this.SaveSettings();
                    break;
                case LobbyMenu.ButtonId.SettingsToggleVignette:
                    this.userSettingsController.ToggleUseVignette();
                    this.UpdateUseVignetteButton();
                    this.SaveSettings();
                    break;
                case LobbyMenu.ButtonId.SettingsToggleCrossplayAvailability:
                    this.userSettingsController.ToggleCrossplay();
                    this.UpdateCrossplayAvailabilityButton();
                    this.SaveSettings();
                    break;
            }
        }

        /// <summary>
        /// Refreshes every settings control from the stored settings; ButtonCallback calls this
        /// when the Settings page opens.
        /// </summary>
        private void UpdateSettings()
        {
            this.UpdateAudioSettings();
            this.UpdateBasementStateText();
            this.ShowBasement();
            this.UpdateTableTiltButton();
            this.UpdateUseVignetteButton();
            this.UpdateLanguageSettingsView();
            this.UpdateCrossplayAvailabilityButton();
        }

        private void ResetSelectedLanguageToSavedLanguage()
        {
            this.selectableLanguagesController.SetDefaultLocale(this.userSettingsController.LanguageLocaleCode);
            this.selectableLanguagesController.ResetCurrentLanguageToDefault();
        }

        /// <summary>
        /// Saving reports through callbacks that only log; a failed save leaves the in-memory
        /// settings changed anyway.
        /// </summary>
        private void SaveSettings()
        {
            this.userSettingsController.SaveUserSettingsToStorage(delegate()
            {
                Prototyping.RG.Log("LobbyMenuController", "User settings saved.");
            }, delegate()
            {
                Prototyping.RG.LogError("Failed to save user settings in LobbyMenuController");
            });
        }

        public void UpdateShowBasement()
        {
            this.ShowBasement();
        }

        public void UpdateBasementStateText()
        {
            this.view.UpdateBasementStateText(this.userSettingsController.UseAR, this.userSettingsController.ShowBasement);
        }

        private void UpdateTableTiltButton()
        {
            this.view.UpdateToggleTableTiltButton(this.userSettingsController.TiltTable);
        }

        private void UpdateUseVignetteButton()
        {
            this.view.UpdateToggleUseVignetteButton(this.userSettingsController.UseVignette);
        }

        /// <summary>
        /// Crossplay is passed on to the context as well as the view, so the networking side
        /// follows the setting.
        /// </summary>
        private void UpdateCrossplayAvailabilityButton()
        {
            this.lobbyMenuContext.ToggleCrossplay(this.userSettingsController.CrossplayEnabled);
            this.view.UpdateToggleCrossplayButton(this.userSettingsController.CrossplayEnabled);
        }

        private void UpdateAudioSettings()
        {
            this.view.SetSoundVolText(this.GetVolumeText(this.userSettingsController.SFXVolume));
            this.view.SetVoiceVolText(this.GetVolumeText(this.userSettingsController.VoiceChatVolume));
            this.view.SetMusicVolText(this.GetVolumeText(this.userSettingsController.MusicVolume));
        }

        public int GetCurrentLocaleIndex()
        {
            return this.selectableLanguagesController.GetCurrentLocaleIndex();
        }

        /// <summary>
        /// Applies and saves the locale only when the language controller recognizes it; otherwise
        /// nothing changes.
        /// </summary>
        public void ChangeToNewLanguage(string locale)
        {
            if (this.selectableLanguagesController.ChangeToLanguageByLocale(locale))
            {
                this.ConfirmLanguageSelection();
                this.UpdateLanguageSettingsView();
            }
        }

        private void UpdateLanguageSettingsView()
        {
            Localization.LocalizedLanguageName currentlySelectedLanguage = this.selectableLanguagesController.GetCurrentlySelectedLanguage();
            this.view.SetSelectedLanguageText(currentlySelectedLanguage.languageName, currentlySelectedLanguage.locale);
        }

        /// <summary>
        /// Stores the pending locale in the settings, saves them, and then refreshes all localized
        /// text so the change shows at once.
        /// </summary>
        private void ConfirmLanguageSelection()
        {
            string locale = this.selectableLanguagesController.GetCurrentlySelectedLanguage().locale;
            this.userSettingsController.LanguageLocaleCode = locale;
            this.SaveSettings();
            this.UpdateAllLocalizedTextsInScene();
        }

        public List<Localization.LocalizedLanguageName> GetAllLanguageOptions()
        {
            return this.selectableLanguagesController.GetAllLanguageOptions();
        }

        /// <summary>
        /// Refreshes LocalizedText in each root of the active scene, then under this object's own
        /// root, which need not belong to the active scene. On non-VR platforms, the pause canvas
        /// settings pages also redraw their visuals.
        /// </summary>
        private void UpdateAllLocalizedTextsInScene()
        {
            Prototyping.RG.Log("LobbyMenuController", "Updating all LocalizedText instances in scene");
            List<GameObject> sceneRoots = new List<GameObject>();
            SceneManager.GetActiveScene().GetRootGameObjects(sceneRoots);
            for (int i = 0; i < sceneRoots.Count; i++)
            {
                this.ApplyLocaleUpdate(sceneRoots[i], false);
            }
            if (base.transform != null)
            {
                this.ApplyLocaleUpdate(base.transform.root.gameObject, true);
                if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
                {
                    GameObject canvasGO = SingleInstanceBehavior<GlobalCanvasSystem>.Instance.GetCanvasGO(NonVrCanvasId.Pause);
                    if (canvasGO != null)
                    {
                        NonVrSettingsPageControllerBase[] settingsPages = canvasGO.GetComponentsInChildren<NonVrSettingsPageControllerBase>(true);
                        int j = 0;
                        int settingsPageCount = settingsPages.Length;
                        while (j < settingsPageCount)
                        {
                            settingsPages[j].UpdateAllVisuals();
                            j++;
                        }
                    }
                }
            }
        }

        private void ApplyLocaleUpdate(GameObject target, bool log = false)
        {
            // includeInactive is true, so hidden panels also pick up the new language before they
            // are next shown.
            LocalizedText[] localizedTexts = target.GetComponentsInChildren<LocalizedText>(true);

            foreach (LocalizedText localizedText in localizedTexts)
            {
                localizedText.Refresh();
            }
        }

        private void UpdateAccountDetails()
        {
            string accountID = this.lobbyMenuContext.GetAccountID();
            string accountName = this.lobbyMenuContext.GetAccountName();
            this.view.SetAccountDetails(accountID, accountName);
        }

        public void SetRoomCode(string roomCode)
        {
            // A null or whitespace value clears the code. A new value replaces the current one
            // only while the current code has fewer than five characters, and then the join button
            // is updated as in AppendRoomCode.
            if (string.IsNullOrWhiteSpace(roomCode))
            {
                this.ClearRoomCode();
            }
            else if (this.currentRoomCode.Length < 5)
            {
                this.currentRoomCode = roomCode;
                this.view.SetRoomCode(this.currentRoomCode);
            }
            this.view.EnableJoinGameButton(this.currentRoomCode.Length >= 2);
        }

        /// <summary>
        /// Wraps the index within 0 to 5 in both directions. For example, from 0 an increment of -1
        /// gives (-1 % 6 + 6) % 6 = 5, and an increment of 0 just reapplies the current index.
        /// </summary>
        private void UpdateAdventureType(int increment)
        {
            this.gameTypeIndex += increment;
            this.gameTypeIndex = (this.gameTypeIndex % 6 + 6) % 6;
            this.ApplyAdventureType();
        }

        /// <summary>
        /// Does not wrap, so the caller must pass 0 to 5. Any other value leaves gameType unchanged
        /// and sets empty titles.
        /// </summary>
        private void ChangeToAdventureType(int adventure)
        {
            this.gameTypeIndex = adventure;
            this.ApplyAdventureType();
        }

        /// <summary>
        /// Maps a game type to its list position. Invalid and any type not in the list go to 0, the
        /// random "any" entry.
        /// </summary>
        public void SetAdventureType(LevelSequence.GameType newType)
        {
            int adventureIndex;
            switch (newType)
            {
                case LevelSequence.GameType.ElvenQueen:
                    adventureIndex = 1;
                    break;
                case LevelSequence.GameType.RatKing:
                    adventureIndex = 2;
                    break;
                case LevelSequence.GameType.Forest:
                    adventureIndex = 3;
                    break;
                case LevelSequence.GameType.Desert:
                    adventureIndex = 4;
                    break;
                case LevelSequence.GameType.Town:
                    adventureIndex = 5;
                    break;
                default:
                    adventureIndex = 0;
                    break;
            }
            this.gameTypeIndex = adventureIndex;
            this.ApplyAdventureType();
        }

        private void ApplyAdventureType()
        {
            string adventureTitle = "";
            if (this.gameTypeIndex == 0)
            {
                // Index 0 draws a new random adventure each time it is applied and turns on
                // matchMakeAnyGame, so quick play can match any adventure. The view receives
                // Invalid for this entry instead of the drawn type.
                this.gameType = this.GetRandomGameType();
                adventureTitle = Singleton<Locale>.Instance.GetString("Ui/adventureSelect/any");
                this.matchMakeAnyGame = true;
            }
            else if (this.gameTypeIndex == 1)
            {
                this.gameType = LevelSequence.GameType.ElvenQueen;
                adventureTitle = Singleton<Locale>.Instance.GetString("Lore/adventure/blackSarcophagus/title");
                this.matchMakeAnyGame = false;
            }
            else if (this.gameTypeIndex == 2)
            {
                this.gameType = LevelSequence.GameType.RatKing;
                adventureTitle = Singleton<Locale>.Instance.GetString("Lore/adventure/ratKing/title");
                this.matchMakeAnyGame = false;
            }
            else if (this.gameTypeIndex == 3)
            {
                this.gameType = LevelSequence.GameType.Forest;
                adventureTitle = Singleton<Locale>.Instance.GetString("Lore/adventure/rootsOfEvil/title");
                this.matchMakeAnyGame = false;
            }
            else if (this.gameTypeIndex == 4)
            {
                this.gameType = LevelSequence.GameType.Desert;
                adventureTitle = Singleton<Locale>.Instance.GetString("Lore/adventure/CurseofTheSerpent/title");
                this.matchMakeAnyGame = false;
            }
            else if (this.gameTypeIndex == 5)
            {
                this.gameType = LevelSequence.GameType.Town;
                adventureTitle = Singleton<Locale>.Instance.GetString("Lore/adventure/MadElvenKing/title");
                this.matchMakeAnyGame = false;
            }
            this.view.SetSelectedHostAdventureText(adventureTitle);
            this.view.SetSelectedSkirmishAdventureText(adventureTitle);
            this.view.SetSelectedQuickPlayAdventureText(adventureTitle);
            this.view.SetSelectedAdventureType((this.gameTypeIndex == 0) ? LevelSequence.GameType.Invalid : this.gameType);
        }

        private void UpdateControlType(int increment)
        {
            this.controlIndex += increment;
            // Wraps in both directions over the two-entry array, so both increments just toggle
            // between one and two heroes.
            this.controlIndex = (this.controlIndex % this.controlTypes.Length + this.controlTypes.Length) % this.controlTypes.Length;
            this.controlType = this.controlTypes[this.controlIndex];
            this.ApplyControlType();
        }

        public void SetControlType(LevelSequence.ControlType control)
        {
            // The enum value is used as the array index, which assumes the enum numbers match the
            // order of controlTypes.
            this.controlIndex = (int)control;
            this.controlType = control;
            this.ApplyControlType();
        }

        private void ApplyControlType()
        {
            // The key is built from the enum name, such as
            // "Ui/mainMenu/play/hostGame/TwoHeroesLabelN" for the host label and the same name
            // without the trailing N for the save page.
            this.view.SetSelectedHostControlText(Singleton<Locale>.Instance.GetString(string.Format("Ui/mainMenu/play/hostGame/{0}LabelN", this.controlType)));
            this.view.SetSelectedSaveControlText(Singleton<Locale>.Instance.GetString(string.Format("Ui/mainMenu/play/hostGame/{0}Label", this.controlType)));
            // Two heroes cannot be public: choosing two heroes while public switches privacy to
            // private. UpdatePrivacyType and SetPrivacyType keep the same rule from the other
            // side, and their call back here ends because the control type is then one hero.
            if (this.controlType == LevelSequence.ControlType.TwoHeroes && this.privacyType == LobbyMenu.PrivacyType.Public)
            {
                this.SetPrivacyType(LobbyMenu.PrivacyType.Private);
                this.view.PopSelectedHostPrivacyText();
                this.view.PopSelectedSavePrivacyText();
            }
            this.view.SetSelectedControlType(this.controlType);
        }

        private void UpdatePrivacyType(int increment)
        {
            this.privacyIndex += increment;
            // Wraps in both directions over the two-entry privacy array, in the same way as the
            // control index.
            this.privacyIndex = (this.privacyIndex % this.privacyTypes.Length + this.privacyTypes.Length) % this.privacyTypes.Length;
            this.privacyType = this.privacyTypes[this.privacyIndex];
            this.view.SetSelectedHostPrivacyText(Singleton<Locale>.Instance.GetString(string.Format("Ui/mainMenu/play/hostGame/{0}Label", this.privacyType)));
            this.view.SetSelectedSavePrivacyText(Singleton<Locale>.Instance.GetString(string.Format("Ui/mainMenu/play/hostGame/{0}Label", this.privacyType)));
            // Choosing public while two heroes is selected falls back to one hero. For example,
            // with TwoHeroes and Private, an increment of 1 wraps to Public and resets the control
            // to OneHero.
            if (this.privacyType == LobbyMenu.PrivacyType.Public && this.controlType == LevelSequence.ControlType.TwoHeroes)
            {
                this.SetControlType(LevelSequence.ControlType.OneHero);
                this.view.PopSelectedHostControlText();
            }
        }

        private void SetPrivacyType(LobbyMenu.PrivacyType privacy)
        {
            // The enum value is used as the array index, which assumes the enum numbers match the
            // order of privacyTypes.
            this.privacyIndex = (int)privacy;
            this.privacyType = privacy;
            this.view.SetSelectedHostPrivacyText(Singleton<Locale>.Instance.GetString(string.Format("Ui/mainMenu/play/hostGame/{0}Label", this.privacyType)));
            this.view.SetSelectedSavePrivacyText(Singleton<Locale>.Instance.GetString(string.Format("Ui/mainMenu/play/hostGame/{0}Label", this.privacyType)));
            if (this.privacyType == LobbyMenu.PrivacyType.Public && this.controlType == LevelSequence.ControlType.TwoHeroes)
            {
                this.SetControlType(LevelSequence.ControlType.OneHero);
                this.view.PopSelectedHostControlText();
            }
        }

        private void UpdateSkirmishPlayers(int increment)
        {
            // Keeps 0 to 3 extra players and shows the total including the first player. For
            // example, 3 + 1 wraps to 0 and shows "1", with every extra hero label blanked.
            this.skirmishExtraPlayers += increment;
            this.skirmishExtraPlayers = (this.skirmishExtraPlayers % 4 + 4) % 4;
            this.view.SetSelectedSkirmishPlayersText((this.skirmishExtraPlayers + 1).ToString());
            if (this.skirmishExtraPlayers < 1)
            {
                this.view.SetSelectedHero2Text("");
            }
            else
            {
                // An increment of 0 only redraws a hero slot that is in use, keeping its current
                // choice.
                this.UpdateHeroSelect(2, 0);
            }
            if (this.skirmishExtraPlayers < 2)
            {
                this.view.SetSelectedHero3Text("");
            }
            else
            {
                this.UpdateHeroSelect(3, 0);
            }
            if (this.skirmishExtraPlayers < 3)
            {
                this.view.SetSelectedHero4Text("");
                return;
            }
            this.UpdateHeroSelect(4, 0);
        }

        private void UpdateHeroSelect(int hero, int increment)
        {
            // Choice 0 is "random", and choice i is hero i - 1 in the global hero list. The names
            // are rebuilt on every call so they follow the current language.
            List<BoardPieceId> allHeroBoardPieceIds = MotherbrainGlobalVars.GetAllHeroBoardPieceIds();
            int choiceCount = allHeroBoardPieceIds.Count + 1;
            string[] heroChoiceNames = new string[choiceCount];
            heroChoiceNames[0] = Singleton<Locale>.Instance.GetString("Ui/mainMenu/play/settings/pieceSettingRandom");
            for (int i = 0; i < allHeroBoardPieceIds.Count; i++)
            {
                heroChoiceNames[i + 1] = MotherbrainLocalization.GetHeroTitle(allHeroBoardPieceIds[i]);
            }
            if (hero == 2)
            {
                this.heroTwoIndex += increment;
                this.heroTwoIndex = (this.heroTwoIndex % choiceCount + choiceCount) % choiceCount;
                if (this.heroTwoIndex == 0)
                {
                    this.heroTwoSelect.ResetBoardPiece();
                }
                else
                {
                    this.heroTwoSelect.SetBoardPiece(allHeroBoardPieceIds[this.heroTwoIndex - 1]);
                }
                this.view.SetSelectedHero2Text(heroChoiceNames[this.heroTwoIndex]);
                return;
            }
            if (hero == 3)
            {
                this.heroThreeIndex += increment;
                this.heroThreeIndex = (this.heroThreeIndex % choiceCount + choiceCount) % choiceCount;
                if (this.heroThreeIndex == 0)
                {
                    this.heroThreeSelect.ResetBoardPiece();
                }
                else
                {
                    this.heroThreeSelect.SetBoardPiece(allHeroBoardPieceIds[this.heroThreeIndex - 1]);
                }
                this.view.SetSelectedHero3Text(heroChoiceNames[this.heroThreeIndex]);
                return;
            }
            // Any hero number other than 2 or 3 edits the fourth hero.
            this.heroFourIndex += increment;
            this.heroFourIndex = (this.heroFourIndex % choiceCount + choiceCount) % choiceCount;
            if (this.heroFourIndex == 0)
            {
                this.heroFourSelect.ResetBoardPiece();
            }
            else
            {
                this.heroFourSelect.SetBoardPiece(allHeroBoardPieceIds[this.heroFourIndex - 1]);
            }
            this.view.SetSelectedHero4Text(heroChoiceNames[this.heroFourIndex]);
        }

        /// <summary>
        /// Resets to the default adventure and two extra players before opening the skirmish
        /// settings tab. Apart from also clearing the sub page, it matches ResetSkirmishSettings.
        /// </summary>
        public void ShowSkirmishView()
        {
            this.skirmishExtraPlayers = 2;
            this.view.ShowSubContent(LobbyMenuController.MenuSubContent.None, true);
            this.gameTypeIndex = this.GetDefaultGameTypeIndex();
            this.UpdateAdventureType(0);
            this.UpdateSkirmishPlayers(0);
            this.view.ShowSettingsSubContentTab(LobbyMenuController.SettingsSubContent.SettingsSkirmish, true);
        }

        /// <summary>
        /// Like ShowSkirmishView, but with a given adventure index, which must be 0 to 5 because
        /// ChangeToAdventureType does not wrap.
        /// </summary>
        public void ShowSpecificSkirmishView(int adventureID)
        {
            this.skirmishExtraPlayers = 2;
            this.view.ShowSubContent(LobbyMenuController.MenuSubContent.None, true);
            this.gameTypeIndex = adventureID;
            this.ChangeToAdventureType(adventureID);
            this.UpdateSkirmishPlayers(0);
            this.view.ShowSettingsSubContentTab(LobbyMenuController.SettingsSubContent.SettingsSkirmish, true);
        }

        /// <summary>
        /// The VR variant only selects the adventure and opens no tabs.
        /// </summary>
        public void ShowSpecificSkirmishViewVR(int adventureID)
        {
            this.gameTypeIndex = adventureID;
            this.ChangeToAdventureType(adventureID);
        }

        public void ShowQuickPlayView()
        {
            this.view.ShowSubContent(LobbyMenuController.MenuSubContent.None, true);
            this.gameTypeIndex = this.GetDefaultGameTypeIndex();
            this.UpdateAdventureType(0);
            this.view.ShowSettingsSubContentTab(LobbyMenuController.SettingsSubContent.SettingsQuickPlay, true);
        }

        private void UpdateSkirmishPartyHeros(CharacterSelectData[] skirmishHeroes)
        {
            // Stores the array reference itself, so later changes the setup view makes to that
            // array also reach the next skirmish start.
            this.skirmishHeroesListCache = skirmishHeroes;
        }

        public LevelSequence.GameType GetRandomGameType()
        {
            LevelSequence.GameType[] gameTypes = new LevelSequence.GameType[]
            {
            LevelSequence.GameType.ElvenQueen,
            LevelSequence.GameType.RatKing,
            LevelSequence.GameType.Forest,
            LevelSequence.GameType.Desert,
            LevelSequence.GameType.Town
            };
            // The int overload of Random.Range excludes its upper bound, so one of the five
            // concrete adventures is picked with equal chance.
            return gameTypes[UnityEngine.Random.Range(0, gameTypes.Length)];
        }

        private void QuitGame()
        {
            Prototyping.RG.Log("[LobbyMenuController] - Shutting down application");
            // Only non-VR platforms shut down here. The handler is subscribed before the loading
            // screen is requested, so the quit runs after its show animation finishes.
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
            {
                GlobalCanvasSystem.GetCanvasData(NonVrCanvasId.Loading).showAnimationComplete += this.OnShowLoadingComplete;
                MotherbrainSteamManager.Shutdown();
                PhotonNetwork.Disconnect();
                GlobalCanvasSystem.SetLoadingState(false, true);
            }
        }

        private void OnShowLoadingComplete()
        {
            // Unsubscribes before quitting, so the handler cannot run a second time.
            GlobalCanvasSystem.GetCanvasData(NonVrCanvasId.Loading).showAnimationComplete -= this.OnShowLoadingComplete;
            Application.Quit();
        }

        /// <summary>
        /// Same limit as the literal 5 in AppendRoomCode and SetRoomCode.
        /// </summary>
        public const int maxRoomCodeLength = 5;

        [Space]
        [Header("Localization")]
        [SerializeField]
        private string tutorialFailedLocalizationKey = "Ui/mainMenu/play/error/errorTutorialNotStarted";

        [SerializeField]
        private string genericErrorLocalizationKey = "Ui/mainMenu/play/error/errorSomethingWentWrong";

        [SerializeField]
        private string hostGameFailedLocalizationKey = "Ui/mainMenu/play/error/errorNotCreatedText";

        [SerializeField]
        private string joinGameFailedLocalizationKey = "Ui/mainMenu/play/error/errorNotJoinedText";

        [SerializeField]
        private string quickplayFailedLocalizationKey = "Ui/mainMenu/play/error/errorQuickplayStartFailed";

        [SerializeField]
        private string updateNeededLocalizationKey = "Ui/versionControl/updateRequiredText";

        [SerializeField]
        private string updateNeededWarningLocalizationKey = "Ui/versionControl/versionNumberWarning";

        [SerializeField]
        private string noInternetLocalizationKey = "Ui/errors/noInternetNoMultiplayer";

        public ProgressionViewBase progressionView;

        public ProgressBarControllerBase progressBarController;

        /// <summary>
        /// When false, ButtonCallback ignores every button except BackToMenuState, which still
        /// signals the context.
        /// </summary>
        public bool acceptUserInput;

        private HelpPageController helpPageController;

        /// <summary>
        /// The room code digits typed so far, with no separators; its length decides whether the
        /// join button is enabled.
        /// </summary>
        private string currentRoomCode = "";

        /// <summary>
        /// A digit's index in this array is the digit the button types, so the order must stay
        /// Code0 through Code9.
        /// </summary>
        private LobbyMenu.ButtonId[] codeToIntMap = new LobbyMenu.ButtonId[]
        {
        LobbyMenu.ButtonId.Code0,
        LobbyMenu.ButtonId.Code1,
        LobbyMenu.ButtonId.Code2,
        LobbyMenu.ButtonId.Code3,
        LobbyMenu.ButtonId.Code4,
        LobbyMenu.ButtonId.Code5,
        LobbyMenu.ButtonId.Code6,
        LobbyMenu.ButtonId.Code7,
        LobbyMenu.ButtonId.Code8,
        LobbyMenu.ButtonId.Code9
        };

        private IUserSettingsController userSettingsController;

        private SelectableLanguagesController selectableLanguagesController;

        private const string LOG_CAT = "LobbyMenuController";

        private const string PREF_ID_FIRSTGAME = "FirstGamePlayed";

        private const string PREF_ID_DOUBLESEXPLAINED = "DoublesModeExplained";

        private INewsFlashView newsFlashView;

        /// <summary>
        /// Set when the player closes the news window, which stops delayed news from reopening it;
        /// TryForceShowNewsScreen clears it.
        /// </summary>
        private bool newsWindowHasBeenClosed;

        private IVersionValidator versionValidator;

        /// <summary>
        /// Set once validation has produced a result, so later enables skip the wait in
        /// StatusCheckSequence.
        /// </summary>
        private bool versionValidationComplete;

        private bool versionValidationSuccess;

        private bool internetConnected;

        private DemoVersionConfiguration demoConfig;

        [Space]
        [Header("Page Views")]
        public BaseSkirmishSetupViewController skirmishSetupView;

        public BaseMultiplayerSetupViewController hostSetupView;

        public BaseMultiplayerSetupViewController quickplaySetupView;

        public BaseHelpPageView helpPageView;

        public ILobbyMenuView view;

        /// <summary>
        /// Starts as a dummy context so calls made before SetLobbyContext have something to call.
        /// </summary>
        private LobbyMenu.ILobbyMenuContext lobbyMenuContext = new LobbyMenu.DummyLobbyMenuContext();

        /// <summary>
        /// The per-frame input flags set by the handlers; Update resets them all at the end of
        /// every frame.
        /// </summary>
        private bool inputCancelPressed;

        private bool inputConfirmPressed;

        private bool inputShowNewsPressed;

        private bool inputToggleQuitPressed;

        private int inputChangeTabValue;

        private int inputChangeNewsPageValue;

        /// <summary>
        /// A one-shot override for the Back button, run once and then cleared in ButtonCallback.
        /// </summary>
        private Action backButtonAction;

        /// <summary>
        /// First level shown on the dread buttons, kept between 0 and level count minus button
        /// count by the paging cases.
        /// </summary>
        private int dreadLevelsStartIndex;

        /// <summary>
        /// The page open before the last ShowMainContent or ChangeMainContent call, used as the
        /// return target.
        /// </summary>
        private LobbyMenuController.MenuContent previousMenuContent;

        /// <summary>
        /// The adventure passed to hosting, quick play and skirmish starts, derived from
        /// gameTypeIndex by ApplyAdventureType.
        /// </summary>
        private LevelSequence.GameType gameType = LevelSequence.GameType.ElvenQueen;

        private int gameTypeIndex;

        private int controlIndex;

        private LevelSequence.ControlType controlType;

        /// <summary>
        /// Must follow the enum order because SetControlType casts the enum to an index into this
        /// array.
        /// </summary>
        private LevelSequence.ControlType[] controlTypes = new LevelSequence.ControlType[]
        {
        LevelSequence.ControlType.OneHero,
        LevelSequence.ControlType.TwoHeroes
        };

        private int privacyIndex;

        private LobbyMenu.PrivacyType privacyType;

        /// <summary>
        /// Must follow the enum order because SetPrivacyType casts the enum to an index into this
        /// array.
        /// </summary>
        private LobbyMenu.PrivacyType[] privacyTypes = new LobbyMenu.PrivacyType[]
        {
        LobbyMenu.PrivacyType.Public,
        LobbyMenu.PrivacyType.Private
        };

        /// <summary>
        /// Players added to the first one, 0 to 3, as kept by UpdateSkirmishPlayers.
        /// </summary>
        private int skirmishExtraPlayers;

        /// <summary>
        /// Each hero slot pairs the selection data with its index into the "random plus heroes"
        /// list built in UpdateHeroSelect.
        /// </summary>
        private CharacterSelectData heroTwoSelect = new CharacterSelectData();

        private int heroTwoIndex;

        private CharacterSelectData heroThreeSelect = new CharacterSelectData();

        private int heroThreeIndex;

        private CharacterSelectData heroFourSelect = new CharacterSelectData();

        private int heroFourIndex;

        private bool matchMakeAnyGame;

        /// <summary>
        /// Slot index 0 to 2 within the current save group; ShowSaveFromSlot adds the group offset.
        /// </summary>
        private int saveSlot;

        /// <summary>
        /// Chooses the save group: true uses manager slots 0 to 2 and hosts online, and false uses
        /// slots 3 to 5 and starts offline.
        /// </summary>
        private bool multiplayerSave;

        /// <summary>
        /// The hero list that ConfirmSkirmishButton passes to StartSinglePlayer, filled by the
        /// SinglePlayer button and by the skirmish setup view.
        /// </summary>
        private CharacterSelectData[] skirmishHeroesListCache;

        /// <summary>
        /// None must stay first because Update treats any value greater than None as an open tab.
        /// </summary>
        public enum InventorySubContent
        {
            None,
            Items
        }

        public enum MenuContent
        {
            None,
            Play,
            Shop,
            Settings,
            Help,
            Loading,
            Error,
            Progression,
            Inventory,
            Skirmish,
            HostGame,
            QuitGame,
            Parea,
            HostAdventureSelect,
            SkirmishAdventureSelect,
            HostSettings,
            QuickplayAdventureSelect,
            SkirmishSettings
        }

        public enum MenuSubContent
        {
            None,
            HostGame,
            JoinGame,
            Skirmish,
            SelectDread,
            QuickPlay,
            AdeventureSelect
        }

        /// <summary>
        /// None must stay first because Update treats any value greater than None as an open
        /// settings tab.
        /// </summary>
        public enum SettingsSubContent
        {
            None,
            SettingsGame,
            SettingsLanguage,
            SettingsAudio,
            SettingsOther,
            SettingsHostGame,
            SettingsSkirmish,
            SettingsQuickPlay,
            SaveGameSettings,
            SettingsControls,
            SettingsGraphics,
            SettingsAccessibility
        }

        public enum ShopSubContent
        {
            None,
            Something
        }
    }
}
