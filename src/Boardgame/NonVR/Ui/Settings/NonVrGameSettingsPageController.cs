/*
 * Game settings page with four left-right rows (room privacy, room code, basement, crossplay) and
 * a language dropdown filled from the lobby menu. Each row maps both arrows to one toggle. A
 * toggle changes the user setting and then pushes the new value into the game context. RefreshView
 * rewrites the value labels from the current Photon room and the user settings. Language switching
 * only works after InitializeLanguages has received a non-null lobby controller.
 */
using System;
using System.Collections.Generic;
using Fidelity;
using Fidelity.Localization;
using Localization;
using Photon.Pun;
using Boardgame.Ui.LobbyMenu;
using UnityEngine;
using Fidelity.Singleton;

#pragma warning disable 0649
namespace Boardgame.NonVR.Ui.Settings
{
    public class NonVrGameSettingsPageController : NonVrSettingsPageControllerBase
    {
        [SerializeField]
        private NonVrSettingLeftRight roomPrivacySetting;
        [SerializeField] private NonVrSettingLeftRight showRoomCodeSetting;
        [SerializeField] private NonVrSettingLeftRight showBasementSetting;
        [SerializeField] private NonVrSettingDropdownLocale selectLanguageSetting;
        [SerializeField] private NonVrSettingLeftRight crossplayStateSetting;

        private LobbyMenuController lobbyMenuController;

        public override NonVrSettingsViewController.SettingsCategory Category => NonVrSettingsViewController.SettingsCategory.game;

        public override void Initialize(GameContext gameContext)
        {
            base.Initialize(gameContext);
        }

        public override void LoadSettingsVisuals()
        {
            base.LoadSettingsVisuals();
            AddLeftRightSettingsVisuals();
        }

        private void AddLeftRightSettingsVisuals()
        {
            // Both arrows call the same toggle because each of these settings has two states, so
            // moving left or right flips it.
            var visualsDictionary = new Dictionary<NonVrSettingLeftRight, (Action leftAction, Action rightAction)>
            {
                { roomPrivacySetting, (ToggleGamePrivacy, ToggleGamePrivacy) },
                { showRoomCodeSetting, (ToggleShowRoomCode, ToggleShowRoomCode) },
                { showBasementSetting, (ToggleShowBasement, ToggleShowBasement) },
                {crossplayStateSetting, (ToggleCrossplay, ToggleCrossplay)}
            };

            // The privacy switch is shown only to the master client of a multiplayer one-hero
            // game, because only the room owner may change visibility.
            roomPrivacySetting.gameObject.SetActive(GameHub.GetGameMode == GameHub.GameMode.Multiplayer && GameHub.ControlType == LevelSequence.ControlType.OneHero && PhotonNetwork.IsMasterClient);

            AddSettingsVisuals(visualsDictionary);
        }

        /// <summary>
        /// With a null controller nothing changes: the old options stay, and ChangeLanguage stays a
        /// no-op if no controller was stored earlier.
        /// </summary>
        public void InitializeLanguages(LobbyMenuController lobbyMenuController)
        {
            if (lobbyMenuController != null)
            {
                this.lobbyMenuController = lobbyMenuController;
                // Clearing first keeps the dropdown options and the locale list built from this
                // call's languages only, in the order they are added.
                selectLanguageSetting.ClearOptions();

                List<LocalizedLanguageName> languages = lobbyMenuController.GetAllLanguageOptions();
                int length = languages.Count;
                for (int i = 0; i < length; i++)
                {
                    selectLanguageSetting.AddOption(languages[i]);
                }

                // Setup ties the dropdown to this page and selects the lobby's current locale
                // index.
                selectLanguageSetting.Setup(this, lobbyMenuController.GetCurrentLocaleIndex());
            }
        }

        public void ChangeLanguage(string locale)
        {
            if (lobbyMenuController != null)
            {
                lobbyMenuController.ChangeToNewLanguage(locale);
                UpdateAllVisuals(); // Language affects text content for this settings page, so all visuals need to be updated.
            }
        }

        protected override void RefreshView()
        {
            var currentRoom = PhotonNetwork.CurrentRoom;
            // Without a current room the privacy label keeps its previous text.
            if (currentRoom != null)
            {
                var localize = Singleton<Locale>.Instance;
                string roomTypeText =
                    localize.GetString(currentRoom.IsVisible
                        ? "Ui/mainMenu/play/hostGame/PublicLabel"
                        : "Ui/mainMenu/play/hostGame/PrivateLabel");
                roomPrivacySetting.SetValueText(roomTypeText);
            }

            // The crossplay row is shown only on PlayStation 5 and only outside the playing state;
            // it is re-evaluated on every refresh.
            bool isCrossplayStateSettingVisible = MotherbrainGlobalVars.IsRunningOnPlayStation5 && GameHub.GameState != GameStates.PlayingState;
            EnableCrossplayStateSetting(isCrossplayStateSettingVisible);

            showBasementSetting.SetValueText(GetVisibilityValueText(UserVrSettingsController.ShowBasement));
            showRoomCodeSetting.SetValueText(GetVisibilityValueText(UserVrSettingsController.ShowRoomCode));
            crossplayStateSetting.SetValueText(GetAvailabilityValueText(UserVrSettingsController.CrossplayEnabled));
        }

        private void ToggleGamePrivacy()
        {
            var room = PhotonNetwork.CurrentRoom;
            if (room != null)
            {
                // The change is made directly on the Photon room; RefreshView reads IsVisible back
                // to choose the public or private label.
                room.IsVisible = !room.IsVisible;
            }
        }

        private void ToggleShowBasement()
        {
            UserVrSettingsController.ToggleShowBasement();
            // Applied right away so the basement background matches the new setting without
            // waiting for a refresh.
            UpdateBasementState();
        }

        private void UpdateBasementState()
        {
            gameContext.ShowBasementBackground(UserVrSettingsController.ShowBasement);
        }

        private void ToggleShowRoomCode()
        {
            UserVrSettingsController.ToggleShowRoomCode();
            UpdateRoomCodeState();
        }

        private void ToggleCrossplay()
        {
            UserVrSettingsController.ToggleCrossplay();
            bool isEnabled = UserVrSettingsController.CrossplayEnabled;
            UpdateCrossplayState(isEnabled);
        }

        private void UpdateRoomCodeState()
        {
            bool showRoomCode = UserVrSettingsController.ShowRoomCode;
            // Copies the value read from UserVrSettingsController onto
            // gameContext.userSettingsController.
            gameContext.userSettingsController.ShowRoomCode = showRoomCode;
            NonVrCanvasState currentState = GlobalCanvasSystem.CurrentState;
            // Room-code signs are rebuilt only in the pause, playing and character-selection
            // canvas states; in other states only the setting is stored.
            if (currentState == NonVrCanvasState.Pause || GlobalCanvasSystem.CurrentState == NonVrCanvasState.Playing || currentState == NonVrCanvasState.CharacterSelection)
            {
                gameContext.gameStateMachine.UpdateRoomCodeSigns();
            }
        }

        private void UpdateCrossplayState(bool isEnabled)
        {
            // Both the settings controller and the game context receive the value, so the setting
            // and the running crossplay state stay in step.
            gameContext.userSettingsController.CrossplayEnabled = isEnabled;
            gameContext.SetCrossplayState(isEnabled);
        }

        protected override void ResetToDefaultSettings()
        {
            // Defaults are restored and saved first; then basement, room code and crossplay are
            // re-applied from the reset values before the base reset runs.
            UserVrSettingsController.ResetGameDefaults();
            SaveVrSettings();
            UpdateBasementState();
            UpdateRoomCodeState();
            UpdateCrossplayState(UserVrSettingsController.CrossplayEnabled);
            base.ResetToDefaultSettings();
        }

        private void EnableCrossplayStateSetting(bool enable)
        {
            crossplayStateSetting.gameObject.SetActive(enable);
        }
    }
}
