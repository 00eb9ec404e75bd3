/*
 * Runs the non-VR post-game win screen. It fills the screen with the result, earned XP, player
 * name and podiums, then routes gamepad navigation, cancel and party-view input between the
 * podiums, progression, party and play-again setup views. Initialize must run first: it fetches
 * the view from GlobalCanvasSystem and subscribes the input handlers. PrepareAndShowPostGameUI
 * fills the texts and wires the buttons, then calls ShowPostGameUI, which resets the views to the
 * podiums state and sets the global canvas state to Winscreen. The input handlers read flags for
 * controller mode, progression focus and an open party popup to decide what each input acts on.
 */
using Boardgame.Networking;
using Boardgame.NonVR.Ui;
using Fidelity;
using Fidelity.Localization;
using Fidelity.Singleton;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Boardgame.NonVR
{
    public class NonVrPostGameController : PostGameControllerBase
    {
        private bool isInControllerMode;
        private bool isSelectingProgressionView;
        /// <summary>
        /// True while the party popup holds the input. The party toggle, OnPopupClosed and a
        /// successful cancel clear it.
        /// </summary>
        private bool isViewingParty;
        
        /// <summary>
        /// The as cast returns null when the stored base view is not a NonVrWinScreenView.
        /// </summary>
        private NonVrWinScreenView WinScreenView
        {
            get { return winScreenViewBase as NonVrWinScreenView; }
            set { winScreenViewBase = value; }
        }
        
        public override void Initialize()
        {
            var view = GlobalCanvasSystem.GetView(NonVrCanvasId.Winscreen);
            WinScreenView = view.GetComponent<NonVrWinScreenView>();
            WinScreenView.skirmishSetupView.InjectContext(gameContext);
            WinScreenView.hostSetupView.InjectContext(gameContext);
            WinScreenView.skirmishSetupView.heroesSetupUpdated += OnHeroesSetupUpdated;
            WinScreenView.SetupForDemo(gameContext.demoVersionConfig);

            var menuInput = NonVrInput.Instance.InputSystem.Menu;
            menuInput.navigate.performed += HandleNavigateInput;
            menuInput.cancel.performed += HandleCancelInput;
            menuInput.info.performed += HandlePartyViewInput;

            // A change of navigation style either returns the screen to controller selection or
            // clears the selection.
            gameContext.nonVr.Input.NavigationStyleResetsSelection += ResetControllerSelection;
            gameContext.nonVr.Input.NavigationStyleClearsSelection += ExitControllerMode;

            WinScreenView.playerParty.Initialize(gameContext);
        }

        /// <summary>
        /// Axis values are rounded to int, so a deflection past half counts as a move.
        /// </summary>
        private void HandleNavigateInput(Vector2 input)
        {
            if (!WinScreenView.isActiveAndEnabled)
            {
                return;
            }

            int x = Mathf.RoundToInt(input.x);
            int y = Mathf.RoundToInt(input.y);
            bool hasHorizontalMove = x != 0;
            bool hasVerticalMove = y != 0;
            
            // Checks run in priority order: the open party popup first, then the podiums state,
            // then the progression state unless its equip page is open.
            if (isViewingParty)
            {
                // A diagonal input such as (1, -1) only moves the player selection, because the
                // return skips the popup change.
                if (x != 0)
                {
                    WinScreenView.playerParty.ChangePlayerSelectionByDelta(x);
                    return;
                }
                WinScreenView.playerParty.ChangePopupSelectionByDelta(y);
            }
            else if (WinScreenView.winscreenViewPodiumsState.activeInHierarchy)
            {
                if (hasHorizontalMove || hasVerticalMove)
                {
                    WinScreenView.ResetSelectionOnPodiumsState();
                }
            }
            else if (WinScreenView.winscreenViewProgressionState.activeInHierarchy && !WinScreenView.ProgressBarController.IsEquipPageOpen)
            {
                // Each vertical input moves focus to or away from the progression bar, and the bar
                // takes controller input only while it has focus.
                if (hasVerticalMove)
                {
                    isSelectingProgressionView = !isSelectingProgressionView;
                    WinScreenView.ProgressBarController.AllowControllerInput = isSelectingProgressionView;
                }

                if (hasHorizontalMove || hasVerticalMove)
                {
                    if (isSelectingProgressionView)
                    {
                        WinScreenView.ResetSelectionOnProgressionState();
                    }
                    else if (!hasHorizontalMove)
                    {
                        WinScreenView.ResetSelectionOnPodiumsState();
                    }
                }
            }
        }

        private void HandleCancelInput()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }

            if (isViewingParty)
            {
                // The flag is cleared only when the popup actually reports that it closed.
                if (WinScreenView.playerParty.TryClosePopup())
                {
                    isViewingParty = false;
                }
            }
            else if (WinScreenView.winscreenViewProgressionState.activeInHierarchy)
            {
                // In the progression state, cancel only closes an open equip page and has no other
                // effect.
                if (WinScreenView.ProgressBarController.IsEquipPageOpen)
                {
                    WinScreenView.ProgressBarController.HideEquipPage();
                }
            }
            else if (WinScreenView.skirmishSetupView.isActiveAndEnabled || WinScreenView.hostSetupView.isActiveAndEnabled)
            {
                // Back from a setup view returns to the base screen on its progression page.
                OnBackButtonClicked();
            }
        }

        private void ExitControllerMode()
        {
            isInControllerMode = false;
            NonVrUiUtils.ClearCurrentSelectedObjectIfViewActive(WinScreenView);
        }

        private void ResetControllerSelection()
        {
            // Controller mode is recorded even when the view is hidden, so later handling still
            // sees the correct mode.
            isInControllerMode = true;
            if (!WinScreenView.isActiveAndEnabled)
            {
                return;
            }

            if (isViewingParty)
            {
                WinScreenView.playerParty.TryClosePopup();
            }
            
            // Selection goes back to whichever page had focus: the progression bar or the podiums.
            if (isSelectingProgressionView)
            {
                WinScreenView.ResetSelectionOnProgressionState();
            }
            else
            {
                WinScreenView.ResetSelectionOnPodiumsState();
            }
        }

        /// <summary>
        /// The first hero becomes the main hero and the rest fill slots two to four. Unused slots
        /// get a default CharacterSelectData. With two heroes, main is heroes[0], hero2 is
        /// heroes[1], heroes 3 and 4 are defaults, and the piece count is 1. An empty array gives a
        /// default main hero and a piece count of -1.
        /// </summary>
        void OnHeroesSetupUpdated(CharacterSelectData[] heroes)
        {
            gameContext.gameStateMachine.singlePlayerHeroMain = heroes.Length > 0 ? heroes[0] : new CharacterSelectData();

            // Index 0 is never read. The array has four entries so that an index matches its hero
            // number.
            CharacterSelectData[] helpHeroes = new CharacterSelectData[] { new CharacterSelectData(), new CharacterSelectData(), new CharacterSelectData(), new CharacterSelectData() };
            for (int i = 1; i < heroes.Length; i++)
            {
                helpHeroes[i] = heroes[i];
            }

            gameContext.gameStateMachine.singlePlayerHero2 = helpHeroes[1];
            gameContext.gameStateMachine.singlePlayerHero3 = helpHeroes[2];
            gameContext.gameStateMachine.singlePlayerHero4 = helpHeroes[3];
            gameContext.gameStateMachine.singlePlayerPieces = heroes.Length - 1;
        }

        #region Overrides of PostGameController

        public override void SetPlayAgainButton(bool enabled)
        {
            WinScreenView.playAgainButtonHost.enabled = enabled;
            WinScreenView.playAgainButtonHost.gameObject.SetActive(enabled);
        }

        protected override void ShowPostGameUI(bool gameWasWon, int floorIndex , string sceneName)
        {            
            WinScreenView.mainMenuButton.AssignClickCallback(OnQuitGameClicked);
            WinScreenView.adventureDownButtonSkirmish?.AssignClickCallback(() => UpdateAdventureType(-1));
            WinScreenView.adventureUpButtonSkirmish?.AssignClickCallback(() => UpdateAdventureType(1));
            
            // Focus starts off the progression bar, and the bar's controller input is turned off
            // to match.
            isSelectingProgressionView = false;
            WinScreenView.ProgressBarController.AllowControllerInput = isSelectingProgressionView;
            SetViewsToDefault(true);
            
            // The views are reset before the state switch, so the win screen opens on its podiums
            // page.
            GlobalCanvasSystem.SetState(NonVrCanvasState.Winscreen);

            if (WinScreenView.playerParty != null)
            {
                // Removing the callback before adding it keeps it from being registered twice when
                // the screen is shown again.
                WinScreenView.playerParty.RemovePopupClosedCallback(OnPopupClosed);
                WinScreenView.playerParty.SetPopupClosedCallback(OnPopupClosed);
            }

            WinScreenView.defaultSelector.ApplyDefaultSelectable(false);
            WinScreenView.ShowGamepadPrompts(true);
        }

        public override void HidePostGameUI()
        {
            base.HidePostGameUI();
            WinScreenView.adventureDownButtonSkirmish?.AssignClickCallback(null);
            WinScreenView.adventureUpButtonSkirmish?.AssignClickCallback(null);
            WinScreenView.adventureDownButtonSkirmishDemo?.AssignClickCallback(null);
            WinScreenView.adventureUpButtonSkirmishDemo?.AssignClickCallback(null);

            // Moves to character selection only if the win screen is still the current state, so a
            // state set elsewhere is not overwritten.
            if (GlobalCanvasSystem.CurrentState == NonVrCanvasState.Winscreen)
            {
                GlobalCanvasSystem.SetState(NonVrCanvasState.CharacterSelection);
            }
        }

        protected override void UpdateSkirmishPlayersCountText(int playerCount)
        {
            for (int i = 0; i < WinScreenView.skirmishHeroesLabels.Length; i++)
            {
                // The labels list the extra heroes only, so playerCount includes the main hero: a playerCount of 3
                // shows the first two labels.
                WinScreenView.skirmishHeroesLabels[i].SetActive(i < playerCount - 1);
            }
            // The player-count text is optional and is skipped when it is not assigned.
            if (winScreenViewBase.skirmishPlayersText != null)
            {
                winScreenViewBase.skirmishPlayersText.text = playerCount.ToString();
            }
        }

        protected override void OnPlayAgainClicked()
        {
            // Clears the skirmish play-again and main-menu callbacks before the base handler runs.
            WinScreenView.playAgainButtonSkirmish?.AssignClickCallback(null); 
            WinScreenView.mainMenuButton?.AssignClickCallback(null);
            base.OnPlayAgainClicked();
        }

        protected override void OnHostPlayAgainClicked()
        {
            // In PS5 multiplayer a premium check runs first, and HostPlayAgain runs through the
            // PremiumAccess callback. In every other case it runs at once.
            if (MotherbrainGlobalVars.IsRunningOnPlayStation5 && GameHub.GetGameMode == GameHub.GameMode.Multiplayer)
            {
                var ps5Manager = Ps5ManagerFactory.GetOrCreatePs5Manager();
                ps5Manager.CheckPremiumRequest();
                ps5Manager.PremiumAccess = () => HostPlayAgain();
            }
            else
            {
                HostPlayAgain();
            }
        }
        
        private void HostPlayAgain()
        {
            WinScreenView.playAgainButtonHost?.AssignClickCallback(null);
            WinScreenView.mainMenuButton?.AssignClickCallback(null);
            // Calls the base handler directly, which leaves the skirmish button's callback in
            // place. Only the host and main-menu callbacks are cleared.
            base.OnPlayAgainClicked();
        }

        public override void OnHostConfirmedPlayAgain()
        {
        }

        public override void OnOtherPlayerDisconnected()
        {
            // The master client is read again here because master status can pass to this client
            // when another player leaves.
            WinScreenView.UpdatePlayAgainButton(!PhotonNetwork.IsMasterClient);
            RefreshPartyDisplay();
        }

        protected override void OnQuitGameClicked()
        {
            WinScreenView.playAgainButtonHost?.AssignClickCallback(null);
            WinScreenView.playAgainButtonSkirmish?.AssignClickCallback(null);   
            WinScreenView.mainMenuButton?.AssignClickCallback(null);
            base.OnQuitGameClicked();
        }

        protected override void AssignButtonCallbacks(bool assign)
        {
            base.AssignButtonCallbacks(assign);
            // When assign is false, every button callback set in the true branch is cleared again,
            // so the two branches must stay in step.
            if (assign)
            {
                WinScreenView.playAgainButtonHost?.AssignClickCallback(OnHostPlayAgainClicked);
                WinScreenView.playAgainButtonSkirmish?.AssignClickCallback(OnPlayAgainClicked);
                WinScreenView.backButtonHost?.AssignClickCallback(OnBackButtonClicked);
                WinScreenView.backButtonSkirmish?.AssignClickCallback(OnBackButtonClicked);
                WinScreenView.hostSetupView?.SetAdventureSelectedCallback(SetAdventureType);
            }
            else
            {
                WinScreenView.playAgainButtonHost?.AssignClickCallback(null);
                WinScreenView.playAgainButtonSkirmish?.AssignClickCallback(null);
                WinScreenView.backButtonHost?.AssignClickCallback(null);
                WinScreenView.backButtonSkirmish?.AssignClickCallback(null);
                WinScreenView.hostSetupView?.SetAdventureSelectedCallback(null);
            }
        }

        private void OnBackButtonClicked()
        {
            SetViewsToDefault(false);
        }
        protected override void EnablePlayAgainView(bool enable)
        {
            // Opening the play-again view hides the base screen, and closing it shows the base
            // screen on its progression page.
            ShowWinscreenBaseState(!enable, false);
            
            // Skirmish shows its own settings view. Other modes use the base view plus the host
            // game holder.
            if (GameHub.GameModeSkirmish)
            {
                EnableSkirmishSettingsView(enable);
            }
            else
            {
                base.EnablePlayAgainView(enable);
                WinScreenView.hostGameViewHolder.SetActive(enable);
            }

            WinScreenView.ResetSelectionOnPodiumsState();
        }

        protected override void EnableSkirmishSettingsView(bool enable)
        {
            base.EnableSkirmishSettingsView(enable);
            WinScreenView.skirmishViewHolder.SetActive(enable);
        }
        
        /// <summary>
        /// True opens the podiums page and false opens the progression page. Both setup holders and
        /// the demo-complete view are hidden first.
        /// </summary>
        private void SetViewsToDefault(bool startWithPodiums)
        {
            WinScreenView.hostGameViewHolder.SetActive(false);
            WinScreenView.skirmishViewHolder.SetActive(false);
            WinScreenView.demoCompleteView.IsVisible = false;
            ShowWinscreenBaseState(true, startWithPodiums);
        }

        private void ShowWinscreenBaseState(bool show, bool startWithPodiums)
        {
            // The continue handler is added only when the base screen is shown on podiums. In
            // every other case it is removed.
            if (show && startWithPodiums)
            {
                WinScreenView.podiumsViewContinueButton.clickCallback += OnPodiumsViewContinueButton;
                foreach (var winScreenPodium in WinScreenView.podiums)
                {
                    foreach (var child in ((NonVRWinScreenPodium) winScreenPodium).spawnSpot.GetComponentsInChildren<Transform>(true) )
                    {
                        // Layer 2 is Unity's built-in Ignore Raycast layer, so the spawned podium
                        // models do not catch pointer raycasts. The cast throws if a podium is not
                        // a NonVRWinScreenPodium.
                        child.gameObject.layer = 2;
                    }
                }
            }
            else
            {
                WinScreenView.podiumsViewContinueButton.clickCallback -= OnPodiumsViewContinueButton;
            }

            WinScreenView.winscreenViewPodiumsState.SetActive(startWithPodiums);
            WinScreenView.winscreenViewProgressionState.SetActive(!startWithPodiums);
            
            WinScreenView.winscreenBaseView.SetActive(show);
            WinScreenView.ResetSelectionOnPodiumsState();
        }

        private void OnPodiumsViewContinueButton()
        {
            // Continue moves from the podiums page to the progression page, and this call also
            // removes the continue handler.
            ShowWinscreenBaseState(true, false);
        }

        public override void PrepareAndShowPostGameUI(bool gameWasWon, int floorIndex , string sceneName)
        {          
            BumpXPForNewPlayers();
            
            // Adventure choice and extra skirmish players are reset before the adventure type is
            // applied, so each result screen starts from the first adventure type.
            gameTypeIndex = 0;
            skirmishExtraPlayers = 0;
            UpdateAdventureType(0);
            
            if (gameWasWon)
            { 
                winScreenViewBase.titleText.text = Locale.Instance.GetString("Ui/endGame/header/successTitle");
                winScreenViewBase.titleText.color = winScreenViewBase.endOfAdventure;
                winScreenViewBase.titleText.fontMaterial.SetColor(ShaderUtilities.ID_GlowColor, WinScreenView.endOfAdventureGlowColor);
            }
            else
            {
                winScreenViewBase.titleText.text = Locale.Instance.GetString("Ui/endGame/header/defeatTitle");
                winScreenViewBase.titleText.color = winScreenViewBase.defeated;
                winScreenViewBase.titleText.fontMaterial.SetColor(ShaderUtilities.ID_GlowColor, WinScreenView.defeatedGlowColor);
            }

            winScreenViewBase.floorDescriptionText.text = Locale.Instance.GetString("Ui/levels/levelName/" + sceneName);
            winScreenViewBase.floorText.text = string.Format(Locale.Instance.GetString("Ui/endGame/header/floorNo"), floorIndex);

            // With no recorded hero class, a hunter is used so the podiums still have a character.
            if (currentHeroClasses.Count == 0)
            {
                AddCurrentCharacterClass(DataKeys.BoardPieceId.HeroHunter);
            } 
            
            winScreenViewBase.playerNameText.text = PlayerHub.GetFilteredPlayerNickName(PlayerHub.MyPlayerID);
            // A slot of -1 means the player has no slot, and the name keeps its default colour.
            if (PlayerHub.MyPlayerSlot > -1)
            {
                winScreenViewBase.playerNameText.color = CommonRegistry.Instance.colorConfigs.GetColorForPlayerSlot(PlayerHub.MyPlayerSlot);
            }
            // Earned XP is the saved total minus the total at the start of the game. For example,
            // 1500 - 1200 shows 300.
            winScreenViewBase.earnedXPText.text =
                string.Format(Locale.Instance.GetString("Ui/endGame/progression/xpEarned"),
                    gameContext.playerDataController.GetSavedExperience() - gameContext.playerDataController.playSessionData.experienceAtNewGame);

            // Only the master client gets a play-again button, and the non-master state is passed
            // to the button update.
            winScreenViewBase.ShowPlayAgainButton(PhotonNetwork.IsMasterClient);
            WinScreenView.UpdatePlayAgainButton(!PhotonNetwork.IsMasterClient);

            winScreenViewBase.InitPodiumCharacters();
            winScreenViewBase.progressBarController.UpdateRankDisplayFromBeforeNewGame();
            
            AssignButtonCallbacks(true);
            UpdatePodiumInformation(gameWasWon);
            UpdateSkirmishPlayers(0);

            // The UI is shown last, after every text, podium and callback has been set.
            ShowPostGameUI(gameWasWon, floorIndex, sceneName);
        }
        
        protected override void UpdateAdventureGameType(LevelSequence.GameType gameType)
        {
            WinScreenView.skirmishSetupView.SetSelectedSkirmishAdventureType(gameType);
            WinScreenView.hostSetupView.SetSelectedAdventureType(gameType);
        }
        
        protected override void UpdateAdventureNameText(string text)
        {
            if (WinScreenView.skirmishAdventureText != null)
            {
                WinScreenView.skirmishAdventureText.text = text;
            }
        }

        public override void RefreshPartyDisplay(bool forceInstantUpdate = false)
        {
            // Runs safely before Initialize, while the view is still unset.
            if (WinScreenView != null)
            {
                WinScreenView.InitializePlayerInfos(PlayerHub.GetSlotForPlayer(PlayerHub.MyPlayerID));
                WinScreenView.playerParty.RefreshPartyDisplay();
            }
        }

        #endregion

        private void HandlePartyViewInput()
        {
            if (IsViewInactive())
            {
                return;
            }

            // Closing goes through OnPopupClosed so that prompts and selection are restored. The
            // flag is then set to the opposite of its old value.
            bool wasViewingParty = isViewingParty;
            if (wasViewingParty)
            {
                OnPopupClosed();
            }

            isViewingParty = !wasViewingParty;
            // Gamepad prompts are hidden while the party view holds the input.
            WinScreenView.playerParty.SetWhetherSelectedInControllerMode(isViewingParty);
            WinScreenView.ShowGamepadPrompts(!isViewingParty);
        }

        private void OnPopupClosed()
        {
            isViewingParty = false;
            WinScreenView.ShowGamepadPrompts(true);

            // Selection is restored on whichever page is active. Neither page being active leaves
            // the selection as it is.
            if (WinScreenView.winscreenViewPodiumsState.activeInHierarchy)
            {
                WinScreenView.ResetSelectionOnPodiumsState();
            }
            else if (WinScreenView.winscreenViewProgressionState.activeInHierarchy)
            {
                WinScreenView.ResetSelectionOnProgressionState();
            }
        }
        
        private bool IsViewInactive()
        {
            return WinScreenView == null || !WinScreenView.isActiveAndEnabled;
        }
    }
}
