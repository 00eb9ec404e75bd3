/*
 * Runs the non-VR hero selection screen. Init hooks the menu input actions and navigation-style
 * events once, and ShowCharacterSelect switches the global canvas to character selection, gives
 * the view its cancel and hero-chosen callbacks and, in PVP, starts a countdown. Each chosen hero
 * is sent as a placement request; once the chosen count reaches the per-player hero count, the
 * timer stops and the loading state is cleared. The input handlers send input either to the hero
 * carousel or to the party popup, depending on the shared isViewingParty flag, which several
 * handlers set and ForceResetUiSelection reloads from the popup's visibility. Cancelling leaves
 * the room once the loading canvas finishes its show animation.
 */
using System;
using System.Collections;
using Boardgame.Data;
using DataKeys;
using Boardgame.PlayerData;
using UnityEngine;
using Fidelity.Singleton;
using Fidelity.UnityMisc;

namespace Boardgame.NonVR.Ui
{
    public class NonVrCharacterSelectController : StartupBehaviour, ICharacterSelectController
    {
        private NonVrCharacterSelectView characterSelectView;

        /// <summary>
        /// Set in the constructor, then set again from gameContext in Init.
        /// </summary>
        SerializableEventQueue serializableEventQueue;

        DefaultSelection defaultSelector;
        PlayerDataController playerDataController;
        CharacterSelectView view;
        PVPTimerController timerController;
        Transform handTransform;

        /// <summary>
        /// True while navigate, confirm and cancel input go to the party popup instead of the hero
        /// carousel.
        /// </summary>
        private bool isViewingParty;
        /// <summary>
        /// Stops the input handlers from being subscribed a second time if Init runs again.
        /// </summary>
        private bool inputInitialized;

        /// <summary>
        /// Starts at 1 and is recomputed in ShowCharacterSelect and in every OnSelectHero call.
        /// </summary>
        int heroesPerPlayer = 1;
        /// <summary>
        /// Heroes already picked in the current selection, seeded from heroSelectionOrder; it picks
        /// the prompt text and closes the screen when it reaches heroesPerPlayer.
        /// </summary>
        int currentlyChosenHeroesCount;
        int activeSlotIndex = -1;

        const string defaultActionPrompt = "Ui/characterSelect/title";
        const string firstHeroActionPrompt = "Ui/mainMenu/play/hostGame/SelectFirstHero";
        const string secondHeroActionPrompt = "Ui/mainMenu/play/hostGame/SelectSecondHero";
        /// <summary>
        /// In seconds; used by DisableConfirmSelectionForDuration after the focus moves to the
        /// select button.
        /// </summary>
        const float confirmSelectionDisableDuration = 0.2f;

        /// <summary>
        /// Of its arguments only the event queue is stored, and Init replaces that value.
        /// </summary>
        public NonVrCharacterSelectController(AvatarController avatar, PlayerDataController playerData,
            SerializableEventQueue serializableEventQueue)
        {
            this.serializableEventQueue = serializableEventQueue;
        }

        public override void Init()
        {
            playerDataController = gameContext.playerDataController;
            timerController = gameContext.pvpTimerController;
            serializableEventQueue = gameContext.serializableEventQueue;

            // Input hookup runs only on non-VR platforms and only on the first Init, so
            // characterSelectView stays null on VR.
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform && !inputInitialized)
            {
                GameObject canvasView =
                    GlobalCanvasSystem.GetView(NonVrCanvasId.CharacterSelection);
                characterSelectView = Find.ComponentOnGameObject<NonVrCharacterSelectView>(this, canvasView);

                var menuInputs = NonVrInput.Instance.InputSystem.Menu;
                menuInputs.submit.performed += HandleConfirmInput;
                menuInputs.cancel.performed += HandleCancelInput;
                menuInputs.navigate.performed += HandleNavigateInput;
                menuInputs.info.performed += HandleInfoInput;
                NonVrInput.Instance.NavigationStyleResetsSelection += ForceResetUiSelection;
                NonVrInput.Instance.NavigationStyleClearsSelection += ClearSelections;

                inputInitialized = true;

                PieceAndTurnController.OnMyPieceAddedToTurnQueue += OnMyPieceAddedToTurnQueue;

                characterSelectView.refreshPartyView += OnRefreshPartyView;
                // Pointer navigation shows the select button, and any other style hides it.
                NonVrInput.Instance.NavigationStyleChanged +=
                    (NavigationStyle style) => { characterSelectView.ShowSelectButton(style == NavigationStyle.Pointer); };
            }
        }

        public override void InternalSetup()
        {
        }

        private void OnRefreshPartyView()
        {
            RefreshPartyDisplay();
        }

        void OnMyPieceAddedToTurnQueue()
        {
            characterSelectView.ResetHeroesSelectionView(false);
            RefreshPartyDisplay();
        }

        /// <summary>
        /// Places one piece straight away without changing currentlyChosenHeroesCount or the prompt
        /// text.
        /// </summary>
        public void SelectCharacter(BoardPieceId piece)
        {
            StopTimerAndUnsubscribe();
            gameContext.pieceAndTurnController.RequestPlacePlayerPiece(PlayerHub.MyPlayerID, piece);
            CameraMoveAndScaleControl.instance.AutoTeleportAvatar();
        }

        public void ShowCharacterSelect(IntPoint2D spawnTile,
            float rot,
            int dreadModeId,
            Transform levelSpawnRoot,
            int heroSelectionOrder = 0)
        {

            // A repeat call while already showing returns early, so it neither reinitialises the
            // view nor restarts the PVP timer.
            if (GlobalCanvasSystem.CurrentState == NonVrCanvasState.CharacterSelection)
                return;

            // A non-zero order reopens the screen partway through; for example, 1 makes the prompt
            // ask for the second hero.
            currentlyChosenHeroesCount = heroSelectionOrder;


            gameContext.boardModel.assignedSpawnTile = spawnTile;
            gameContext.boardModel.assignedSpawnRotation = rot;

            // Removes last time's callbacks before adding them again below, so that showing the
            // screen again does not subscribe them twice.
            if (characterSelectView != null)
                characterSelectView.playerPartyView.RemovePopupClosedCallback(OnPopupClosed);

            if (defaultSelector != null)
                defaultSelector.onDefaultSelected -= ApplyDefaultHighlightFromSelector;

            var spawnPos = gameContext.boardModel.GetLocalPosForTile(spawnTile);

            GlobalCanvasSystem.SetState(NonVrCanvasState.CharacterSelection);

            // The selector is taken from the view on each show, so the unsubscribe above targets
            // the instance that was subscribed last time.
            defaultSelector = characterSelectView.defaultSelector;

            characterSelectView.Init(playerDataController,
                gameContext,
                CancelCharacterSelect,
                pieceId => OnSelectHero(pieceId));

            CameraMoveAndScaleControl.instance.AutoTeleportAvatar();

            characterSelectView.playerPartyView.SetPopupClosedCallback(OnPopupClosed);
            RefreshPartyDisplay();

            defaultSelector.onDefaultSelected += ApplyDefaultHighlightFromSelector;

            if(GameHub.GetGameMode == GameHub.GameMode.PVP)
            {
                // The PVP countdown, whose expiry auto-picks the highlighted hero;
                // StopTimerAndUnsubscribe undoes this subscription.
                timerController.StartTimer(PVPGameConfiguration.Instance.HeroSelectionTime);
                timerController.TimerExpired += OnTimerExpired;
                gameContext.tileHighlightController.EnablePVPStartingPositionHighlights(PlayerHub.GetPlayerTeam(PlayerHub.MyPlayerID));
            }

            heroesPerPlayer = GetNumHeroesPerPlayer();
            UpdateActionPromptText();

            // Navigation styles that need an initial selection get confirm turned on and a forced
            // gamepad-style selection.
            if (MotherbrainGlobalVars.IsRunningOnNonVRPlatform &&
                NonVrInput.Instance.CurrentNavigationStyleRequiresInitializedSelection())
            {
                characterSelectView.SetWhetherCanConfirmSelect(true);
                ForceResetUiSelection();
            }
        }

        int GetNumHeroesPerPlayer()
        {
            if (GameHub.GetGameMode == GameHub.GameMode.PVP)
            {
                return PlayerHub.GetExpectedNumberOfPiecesPerPlayerPVP(PlayerHub.MyPlayerID);
            }
            else return GameHub.NumHeroesForControlType;
        }

        /// <summary>
        /// On expiry, the currently highlighted hero is picked as if the player had confirmed it.
        /// </summary>
        void OnTimerExpired()
        {
            OnSelectHero(characterSelectView.CurrentlySelectedHeroId);
        }

        /// <summary>
        /// Example with two heroes per player: the first call takes the count from 0 to 1, which is
        /// below 2, so the prompt changes to the second-hero text; the next call reaches 2 and
        /// closes the menu.
        /// </summary>
        void OnSelectHero(BoardPieceId heroId)
        {
            currentlyChosenHeroesCount++;
            heroesPerPlayer = GetNumHeroesPerPlayer();

            gameContext.pieceAndTurnController.RequestPlacePlayerPiece(PlayerHub.MyPlayerID, heroId);

            // If all heroes have been selected, close the menu.
            if (currentlyChosenHeroesCount >= heroesPerPlayer)
            {
                StopTimerAndUnsubscribe();
                GlobalCanvasSystem.SetLoadingState(false);
                CameraMoveAndScaleControl.instance.AutoTeleportAvatar();
            }
            // Otherwise show the option to select another hero.
            else
                UpdateActionPromptText();
        }

        void UpdateActionPromptText()
        {
            // One-hero (four-player) games always show the generic title, whatever the hero count.
            if (GameHub.ControlType == LevelSequence.ControlType.OneHero)
            {
                characterSelectView.SetActionPromptText(defaultActionPrompt);
                return;
            }

            // Two-hero prompts: a count of 0 asks for the first hero, 1 for the second, and any
            // higher count falls back to the generic title.
            switch (currentlyChosenHeroesCount)
            {
                case 0:
                    characterSelectView.SetActionPromptText(firstHeroActionPrompt);
                    break;
                case 1:
                    characterSelectView.SetActionPromptText(secondHeroActionPrompt);
                    break;
                default:
                    characterSelectView.SetActionPromptText(defaultActionPrompt);
                    break;
            }
        }

        /// <summary>
        /// Returns silently when the view was never found, as happens on VR.
        /// </summary>
        public void RefreshPartyDisplay(bool forceInstantUpdate = false)
        {
            if (characterSelectView == null)
                return;

            // Player infos are rebuilt from this player's slot before the party view is redrawn
            // with the current chosen count.
            characterSelectView.InitializePlayerInfos(PlayerHub.GetSlotForPlayer(PlayerHub.MyPlayerID));
            characterSelectView.playerPartyView.RefreshPartyDisplay(currentlyChosenHeroesCount,
                characterSelectView.CurrentlySelectedHeroId, forceInstantUpdate);
        }

        void OnPopupClosed() { isViewingParty = false; }

        /// <summary>
        /// The completion handler is attached before SetLoadingState is called.
        /// </summary>
        public void CancelCharacterSelect()
        {
            StopTimerAndUnsubscribe();
            GlobalCanvasSystem.GetCanvasData(NonVrCanvasId.Loading).showAnimationComplete +=
                OnLoadingScreenEnabled;
            GlobalCanvasSystem.SetLoadingState(false);
        }

        void OnLoadingScreenEnabled()
        {
            // Detaches itself, so each cancel leads to at most one LeaveRoom call.
            GlobalCanvasSystem.GetCanvasData(NonVrCanvasId.Loading).showAnimationComplete -=
                OnLoadingScreenEnabled;
            if (gameContext.gameStateMachine != null)
                gameContext.gameStateMachine.LeaveRoom(true);
        }

        void StopTimerAndUnsubscribe()
        {
            // A timer is only started in PVP, so only PVP has anything to stop and unsubscribe.
            if (GameHub.GetGameMode == GameHub.GameMode.PVP)
            {
                timerController.StopTimer(true);
                timerController.TimerExpired -= OnTimerExpired;
            }
        }

        void HandleNavigateInput(Vector2 input)
        {
            if (IsViewInactive() || input == Vector2.zero)
                return;

            var inputX = Mathf.RoundToInt(input.x);
            // Fractional stick values are rounded, so deflections past half count as a step; a
            // diagonal of 0.7 counts on both axes.
            var inputY = Mathf.RoundToInt(input.y);

            // In the party popup a horizontal step changes the player and the vertical axis is
            // used only when there is no horizontal step; for example, (0.7, 0.7) rounds to (1, 1)
            // and only changes the player.
            if (isViewingParty)
            {
                if (inputX != 0)
                    characterSelectView.playerPartyView.ChangePlayerSelectionByDelta(inputX);
                else
                    characterSelectView.playerPartyView.ChangePopupSelectionByDelta(inputY);
            }
            else
                characterSelectView.ChangeHeroSelectionByDelta(-inputX);
        }

        bool IsViewInactive()
        {
            return characterSelectView == null || !characterSelectView.isActiveAndEnabled;
        }

        void HandleConfirmInput()
        {
            if (IsViewInactive())
                return;

            // In the popup, confirm is forwarded to it; otherwise, when no hero has been chosen
            // with the gamepad yet, focus moves to the select button and confirming is blocked for
            // 0.2 seconds.
            if (isViewingParty)
                characterSelectView.playerPartyView.HandleConfirmInput();
            else if (!characterSelectView.IsHeroSelectedWithGamepad)
            {
                characterSelectView.AdvanceToSelectButton();
                StartCoroutine(DisableConfirmSelectionForDuration(confirmSelectionDisableDuration));
            }
        }

        IEnumerator DisableConfirmSelectionForDuration(float duration)
        {
            // Confirm is switched off first and switched back on after the wait, even if the view
            // has been hidden in the meantime.
            characterSelectView.SetWhetherCanConfirmSelect(false);
            yield return new WaitForSeconds(duration);
            characterSelectView.SetWhetherCanConfirmSelect(true);
        }

        void HandleCancelInput()
        {
            if (IsViewInactive())
                return;

            // Cancel steps back one level at a time: close the popup, then hide the select button,
            // then leave character selection.
            if (isViewingParty)
            {
                // isViewingParty is cleared only when the popup really closed.
                if (characterSelectView.playerPartyView.TryClosePopup())
                    isViewingParty = false;
            }
            else if (characterSelectView.IsHeroSelectedWithGamepad)
                characterSelectView.ShowSelectButton(false);
            else
                CancelCharacterSelect();
        }

        void HandleInfoInput()
        {
            if (IsViewInactive())
                return;

            // The info button toggles between the party popup and the hero carousel, and hides the
            // select button while the popup is open.
            isViewingParty = !isViewingParty;
            characterSelectView.playerPartyView.SetWhetherSelectedInControllerMode(isViewingParty);
            if (isViewingParty)
                characterSelectView.ShowSelectButton(false);
        }

        void ApplyDefaultHighlight()
        {
            if (IsViewInactive())
                return;

            // The default hero highlight is applied only when input is on the carousel, so it does
            // not take focus from an open popup.
            if (!isViewingParty)
                characterSelectView.ApplyDefaultHeroSelection();
        }

        void ApplyDefaultHighlightFromSelector(GameObject selection)
        {
            ApplyDefaultHighlight();
        }

        void ForceResetUiSelection()
        {
            if (IsViewInactive())
                return;

            // Popup visibility is read before controller mode is switched on, and isViewingParty
            // is then reloaded from the popup's state afterwards.
            var viewingParty = characterSelectView.playerPartyView.IsPopupVisible;
            characterSelectView.SetControllerMode(true);
            characterSelectView.playerPartyView.SetWhetherSelectedInControllerMode(viewingParty);
            isViewingParty = characterSelectView.playerPartyView.IsPopupVisible;
        }

        void ClearSelections()
        {
            // The flag is cleared even when there is no view, so later input starts on the
            // carousel.
            isViewingParty = false;
            if (characterSelectView != null)
            {
                characterSelectView.SetControllerMode(false);
                characterSelectView.playerPartyView.SetWhetherSelectedInControllerMode(false);
            }
        }
    }
}
