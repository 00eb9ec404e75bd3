/*
 * Collects the lobby menu's shared vocabulary. ILobbyMenuContext is the only path from menu code
 * to the game: starting quick play, private, hosted, offline or tutorial games, toggling basement,
 * AR and crossplay, and reading dread levels, account data, user settings and the version
 * validator. PageId and ButtonId number the pages and buttons, and PrivacyType holds the host
 * privacy choice. DummyLobbyMenuContext implements the context with empty actions and fixed return
 * values.
 */
using System;
using System.Collections.Generic;
using Boardgame.UserAdjustableSettings;
using UnityEngine;
using Photon.Pun;
using PlayFab.ClientModels;
using Fidelity.Localization;
using Fidelity.Singleton;
using Fidelity.UnityMisc;
using Fidelity.VersionInfo;
using Prototyping;
using VersionValidation;
using Debug = UnityEngine.Debug;

namespace Boardgame.Ui.LobbyMenu
{
    /// <summary>
    /// This static class holds only nested types, so they are named LobbyMenu.X from outside, as
    /// ILobbyMenuView does with LobbyMenu.ButtonId.
    /// </summary>
    public static class LobbyMenu
    {
        /// <summary>
        /// The game-start calls return nothing and take an onError callback, so a failure is
        /// reported through that callback and not through a return value.
        /// </summary>
        public interface ILobbyMenuContext
        {
            void QuickPlay(LevelSequence.GameType gameType, LevelSequence.ControlType controlType, bool matchMakeAnyGame, Action onError);
            /// <summary>
            /// Unlike the other start calls, onError here receives a short, whose meaning is set by
            /// the implementing class.
            /// </summary>
            void JoinPrivateGame(string code, Action<short> onError);
            /// <summary>
            /// publicGame picks a public or a private room; loadFromActiveSave asks the host call
            /// to resume from the active save.
            /// </summary>
            void HostGame(bool publicGame, LevelSequence.GameType gameType, LevelSequence.ControlType controlType, Action onError, bool loadFromActiveSave);
            /// <summary>
            /// There are two offline overloads: this one takes a piece count plus three separate
            /// hero choices, and the next takes an array of heroes.
            /// </summary>
            void StartOfflineMode(int numberOfPieces, CharacterSelectData hero2, CharacterSelectData hero3, CharacterSelectData hero4, bool loadFromSave,
                                  LevelSequence.GameType gameType, LevelSequence.ControlType controlType, Action onError);
            void StartOfflineMode(CharacterSelectData[] heros, bool loadFromSave,
                                  LevelSequence.GameType gameType, LevelSequence.ControlType controlType, Action onError);
            void RunTutorial(Action onError);
            void SetGoBackToMenuState(bool goBackToMenuState);
            
            void ShowBasement(bool show);
            void ToggleCrossplay(bool enabled);
            /// <summary>
            /// Besides the flag, the call receives the LobbyMenuController, so the implementation
            /// can act on that controller.
            /// </summary>
            void SetAREnabled(bool enabled, LobbyMenuController lobbyMenuController);
            bool IsBasementShowing { get; }
            
            DreadModel GetDreadModel();
            /// <summary>
            /// Returns a single dread level, chosen by id within one GameConfigType, while
            /// GetDreadLevels returns every level of a config.
            /// </summary>
            DreadLevelsData GetDreadDTO(int id, GameConfigType config);
            bool GetHasUnlockedAnyDread();
            List<DreadLevelsData> GetDreadLevels(GameConfigType config);

            string GetAccountName();
            string GetAccountID();

            IUserSettingsController GetUserSettingsController();
            IVersionValidator GetVersionValidator();

            void ShowModdingMenu();
            void HideModdingMenu();
        }
        
        /// <summary>
        /// Page numbers are explicit and run without gaps from 0 to 12.
        /// </summary>
        public enum PageId
        {
            Splash  = 0,
            Multiplayer = 1,
            JoinGame = 2,
            Error = 3,
            HostGame = 4,
            SinglePlayer = 5,
            Bestiary = 6,
            IAP = 7,
            Settings = 8,
            ThinkingL = 9,
            ThinkingR = 10,
            DreadSelect = 11,
            Help = 12,
        }
        
        /// <summary>
        /// Values are explicit, and the ordering follows the numbers only in part: see the notes on
        /// the gaps and outliers below.
        /// </summary>
        public enum ButtonId
        {
            Multiplayer = 0,
            SinglePlayer = 1,
            Bestiary = 2,
            IAP = 3,
            Settings = 4,
            QuickPlay = 5,
            ShowJoinGame = 6,
            ShowHostGame = 7,
            StartPublicGame = 8,
            StartPrivateGame = 9,
            StartTutorial = 10,
            
            /// <summary>
            /// Code0 to Code9 are consecutive, from 11 to 20, so digit d is the value 11 + d; for
            /// example, Code7 is 18.
            /// </summary>
            Code0 = 11,
            Code1 = 12,
            Code2 = 13,
            Code3 = 14,
            Code4 = 15,
            Code5 = 16,
            Code6 = 17,
            Code7 = 18,
            Code8 = 19,
            Code9 = 20,
            CodeClear = 21,
            JoinGame = 22,
            SettingsNextBackgroundState = 23,
            SettingsToggleTableTilt = 24,
            Back = 25,
            StartSinglePlayer1 = 26,
            OpenDread = 27,
            Help = 28,
            DreadListUp = 29,
            DreadListDown = 30,
            SettingsVolMusicUp = 31,
            SettingsVolMusicDown = 32,
            SettingsVolVoiceUp = 33,
            SettingsVolVoiceDown = 34,
            SettingsVolSFXUp = 35,
            SettingsVolSFXDown = 36,
            SettingsGame = 37,
            SettingsLanguage = 38,
            SettingsAudio = 39,
            SettingsOther = 40,
            CloseNumpad = 41,
            SinglePlayer3r = 42,
            SinglePlayer4p = 43,
            ShowBasic = 44,
            ShowInterface = 45,
            ShowCombat = 46,
            Progression = 47,
            Inventory = 48,
            InventorySub = 49,
            InventoryBack = 50,
            ShopSub = 51,
            ShopBack = 52,
            SettingsChangeLanguageDown = 53,
            SettingsChangeLanguageUp = 54,
            SettingsConfirmLanguageChange = 55,
            BackToMenuState = 56,
            SettingsChangeAdventureDown = 57,
            SettingsChangeAdventureUp = 58,
            SettingsChangePrivacyDown = 59,
            
            /// <summary>
            /// These two entries sit between SettingsChangePrivacyDown (59) and
            /// SettingsChangePrivacyUp (62), so the two privacy buttons are not adjacent in value.
            /// </summary>
            Temp_HostRatKingModule = 60,
            Temp_SkirmishRatKingModule = 61,
    
            SettingsChangePrivacyUp = 62,
            ConfirmHostButton = 63,
            ConfirmSkirmishButton = 64,
            SettingsChangeSkirmishDown = 65,
            SettingsChangeSkirmishUp = 66,
            SettingsChangeHero2Down = 67,
            SettingsChangeHero2Up = 68,
            SettingsChangeHero3Down = 69,
            SettingsChangeHero3Up = 70,
            SettingsChangeHero4Down = 71,
            SettingsChangeHero4Up = 72,
            ConfirmQuickPlaySettings = 73,
            SettingsChangePrivacyPublic = 74,
            SettingsChangePrivacyPrivate = 75,
            LoadSaveSettings = 76,
            ShowSkirmishSettings = 77,
            StartSavedGame = 78,
            SaveLeft = 79,
            SaveRight = 80,
            ShowHostGamePage = 81,
            ShowQuitGamePage = 82,
            QuitGame = 83,
            
            HelpBasics = 84,
            HelpCards = 85,
            HelpInterface = 86,
            HelpControls = 87,

            AcceptGDPR = 88,

            CloseError = 89,
            PareaTab = 90,
            PareaVisit = 91,

            NewsPrevious = 92,
            NewsNext = 93,

            SettingsChangeControlDown = 94,
            SettingsChangeControlUp = 95,
            SettingsSetControlOneHero = 96,
            SettingsSetControlTwoHeroes = 97,
            CloseDoublesExplanationPopup = 98,
            /// <summary>
            /// No member has the value 99; numbering resumes at 100 with the PVP buttons.
            /// </summary>
            PVPQuickPlay = 100,
            PVPHostPrivate = 101,
            PVPHostPublic = 102,
            
            SettingsPreviousBackgroundState = 103,
            BackToHostFileSelect = 104,
            BackToSkirmishFileSelect = 105,
            NewHostedGame = 106,
            NewSkirmishGame = 107,
            AdventureRandom = 108,
            AdventureBlackSargophogus = 109,
            AdventureRatKing = 110,
            AdventureForest = 111,
            AdventureDesert = 112,
            AdventureTown = 113,
            StartPublicHost = 114,
            StartPrivateHost = 115,
            GoToHostSettings = 116,
            GoToSkirmishSettings = 117,
            SettingsToggleCrossplayAvailability = 118,
            SettingsToggleVignette = 119,
            /// <summary>
            /// None is -1 and is the only negative value, so it cannot clash with a real button
            /// even though it is listed last.
            /// </summary>
            None = -1,
        }

        /// <summary>
        /// Public is 0, so a default PrivacyType is Public.
        /// </summary>
        public enum PrivacyType
        {
            Public = 0,
            Private = 1
        }
        
        /// <summary>
        /// The action methods of this context have empty bodies. The getters return fixed values or
        /// new objects, and only ShowBasement changes any state.
        /// </summary>
        public class DummyLobbyMenuContext : ILobbyMenuContext
        {
            public void QuickPlay(LevelSequence.GameType gameType, LevelSequence.ControlType controlType, bool matchMakeAnyGame, Action onError)
            {
                
            }

            public void JoinPrivateGame(string code, Action<short> onError)
            {

            }

            public void HostGame(bool publicGame, LevelSequence.GameType gameType,
                LevelSequence.ControlType controlType, Action onError, bool loadFromActiveSave)
            {
            }

            public void StartOfflineMode(int numberOfPieces, CharacterSelectData hero2, CharacterSelectData hero3, CharacterSelectData hero4, bool loadFromSave,
                LevelSequence.GameType gameType, LevelSequence.ControlType controlType, Action onError)
            {
            }
            
            public void StartOfflineMode(CharacterSelectData[] heros, bool loadFromSave,
                LevelSequence.GameType gameType, LevelSequence.ControlType controlType, Action onError)
            {
            }

            public void RunTutorial(Action onError)
            {
            }

            public void SetGoBackToMenuState(bool goBackToMenuState)
            {
            }
            
            /// <summary>
            /// This is the only state in the class; IsBasementShowing reads it, and it starts
            /// false.
            /// </summary>
            private bool isBasementShowing = false;
            public void ShowBasement(bool show)
            {
                // Sets true whatever is passed, so IsBasementShowing becomes true after the
                // first call and stays so.
                isBasementShowing = true;
            }

            public void SetAREnabled(bool enabled, LobbyMenuController lobbyMenuController)
            {
            }

            public void ToggleCrossplay(bool enabled)
            {
            }

            public bool IsBasementShowing => isBasementShowing;

            /// <summary>
            /// Creates a new DreadModel on every call, so changes made to one result do not show up
            /// in the next.
            /// </summary>
            public DreadModel GetDreadModel()
            {
                return new DreadModel();
            }

            /// <summary>
            /// Ignores both id and config. Every call creates a new DreadLevelsData through
            /// ScriptableObject.CreateInstance and sets only its Name and Description, to fixed
            /// text.
            /// </summary>
            public DreadLevelsData GetDreadDTO(int id, GameConfigType config)
            {
                DreadLevelsData data = ScriptableObject.CreateInstance<DreadLevelsData>();
                data.Name = "dummy name";
                data.Description = "dummy description";
                return data;
            }

            /// <summary>
            /// Always returns true, so a caller that checks for unlocked dread sees some as
            /// unlocked.
            /// </summary>
            public bool GetHasUnlockedAnyDread()
            {
                return true;
            }

            public List<DreadLevelsData> GetDreadLevels(GameConfigType config)
            {
                throw new Exception("Figure out how deal with dread level settings " +
                    $"for specific config within UI, Right now it uses: >{GameConfigType.Elven}< config");
            }

            public string GetAccountName()
            {
                return "Dummy Account Name";
            }

            public string GetAccountID()
            {
                return string.Empty;
            }

            /// <summary>
            /// Returns a new DummyUserSettingsController on every call, so no settings are kept
            /// between calls.
            /// </summary>
            public IUserSettingsController GetUserSettingsController()
            {
                return new DummyUserSettingsController();
            }

            /// <summary>
            /// Builds a MockVersionValidator with false; what that flag selects is defined by
            /// MockVersionValidator.
            /// </summary>
            public IVersionValidator GetVersionValidator()
            {
                return new MockVersionValidator(false);
            }

            public void ShowModdingMenu()
            {
            }

            public void HideModdingMenu()
            {
            }
        }
    }
}
