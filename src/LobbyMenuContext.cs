/*
 * Serves as the lobby menu's context by forwarding each request to the shared GameContext. It
 * starts quick-play, private, hosted, offline and tutorial games through the game state machine,
 * reads dread levels and account data, and toggles the basement, crossplay, AR and modding menus.
 * Every new level sequence is built from the stored configuration with one seed read from config
 * at construction.
 */
using System;
using System.Collections.Generic;
using Boardgame;
using Boardgame.Networking;
using Boardgame.Ui.LobbyMenu;
using Boardgame.UserAdjustableSettings;

public class LobbyMenuContext : LobbyMenu.ILobbyMenuContext
{
    private GameContext gameContext;
    private LevelSequenceConfiguration levelSequenceConfig;
    /// <summary>
    /// Read once from config key levelRandomSeed, with -1 when absent, and passed to every new
    /// level sequence this class builds.
    /// </summary>
    private int levelSequenceRandomSeed;
    private IDreadLevelsProvider dreadLevelsProvider;

    public LobbyMenuContext(GameContext gameContext, LevelSequenceConfiguration levelSequenceConfig)
    {
        this.gameContext = gameContext;
        this.levelSequenceConfig = levelSequenceConfig;
        // Dread levels are looked up through the game data API, which acts as the provider.
        this.dreadLevelsProvider = gameContext.gameDataAPI;
        this.levelSequenceRandomSeed = AlmeTo.Config.Int("levelRandomSeed", -1);
    }

    public DreadModel GetDreadModel()
    {
        return gameContext.dreadModel;
    }

    /// <summary>
    /// Walks the provider's dread levels for the given config with a callback that returns false
    /// for each one and records any entry whose DreadLevel equals id, so a later match overwrites
    /// an earlier one. If nothing matched it throws instead of returning null.
    /// </summary>
    public DreadLevelsData GetDreadDTO(int id, GameConfigType config)
    {
        DreadLevelsData dreadDTO = null;
        bool found = false;

        dreadLevelsProvider.FindDreadLevels(config, (DreadLevelsData dto) =>
        {
            if (dto.DreadLevel == id)
            {
                dreadDTO = dto;
                found = true;
            }

            return false;
        });

        if (!found)
        {
            throw new Exception($"Cannot find a dread level with ID {id}");
        }

        return dreadDTO;
    }

    public bool GetHasUnlockedAnyDread()
    {
        return gameContext.playerDataController.HasUnlockedAnyDread();
    }

    public bool IsBasementShowing => gameContext.basement.activeSelf;

    /// <summary>
    /// In debug offline mode the sequence goes straight to a local game with zero single-player
    /// pieces; otherwise it is marked with SetIsSinglePlayerExperience(-1) and handed to
    /// matchmaking. Neither path passes a success callback.
    /// </summary>
    public void QuickPlay(LevelSequence.GameType gameType, LevelSequence.ControlType controlType, bool matchMakeAnyGame, Action onError)
    {
        if (gameContext.gameStateMachine.debugOfflineMode)
        {
            var levelSeq = levelSequenceConfig.GetNewLevelSequence(this.levelSequenceRandomSeed, gameType, controlType);
            gameContext.gameStateMachine.singlePlayerPieces = 0;
            gameContext.gameStateMachine.CreateOfflineGame(levelSeq, null, onError);
        }
        else
        {
            var levelSeq = levelSequenceConfig.GetNewLevelSequence(this.levelSequenceRandomSeed, gameType, controlType);
            levelSeq.SetIsSinglePlayerExperience(-1);
            Action<string> onSuccess = null;
            gameContext.gameStateMachine.MatchMaking(gameType, matchMakeAnyGame, levelSeq, onSuccess, onError);
        }
    }

    public void JoinPrivateGame(string code, Action<short> onError)
    {
        // The avatar is reset before the join request is sent.
        this.gameContext.avatarController.ResetAvatarPositionRotationScaleTilt(0);

        Action<string> onSuccess = null;
        gameContext.gameStateMachine.JoinGame(null, code, onSuccess, onError);
    }

    /// <summary>
    /// The piece count and the three extra heroes are written onto the state machine before
    /// CreateOfflineGame is called, and loadFromSave is passed along with them.
    /// </summary>
    public void StartOfflineMode(int numberOfPieces, CharacterSelectData hero2, CharacterSelectData hero3, CharacterSelectData hero4, bool loadFromSave, LevelSequence.GameType gameType, LevelSequence.ControlType controlType, Action onError)
    {
        var levelSequence = levelSequenceConfig.GetNewLevelSequence(this.levelSequenceRandomSeed, gameType, controlType);
        
        this.gameContext.gameStateMachine.singlePlayerPieces = numberOfPieces;
        this.gameContext.gameStateMachine.singlePlayerHero2 = hero2;
        this.gameContext.gameStateMachine.singlePlayerHero3 = hero3;
        this.gameContext.gameStateMachine.singlePlayerHero4 = hero4;

        this.gameContext.gameStateMachine.CreateOfflineGame(levelSequence, null, onError, loadFromSave);
    }

    /// <summary>
    /// heroes[0] becomes the main hero and the rest fill hero slots 2 to 4, with unused slots left
    /// as default CharacterSelectData, so heroes must hold one to four entries. With three heroes
    /// the count passed is 2, hero2 and hero3 are heroes[1] and heroes[2], and hero4 is the
    /// default. The controlType argument is ignored and OneHero is passed on instead.
    /// </summary>
    public void StartOfflineMode(CharacterSelectData[] heroes, bool loadFromSave, LevelSequence.GameType gameType, LevelSequence.ControlType controlType, Action onError)
    {
        this.gameContext.gameStateMachine.singlePlayerHeroMain = heroes[0];

        CharacterSelectData[] extraHeroes = new CharacterSelectData[]
        {
            new CharacterSelectData(), new CharacterSelectData(), new CharacterSelectData(), new CharacterSelectData()
        };

        for (int i = 1; i < heroes.Length; ++i)
        {
            extraHeroes[i] = heroes[i];
        }

        StartOfflineMode(heroes.Length - 1, extraHeroes[1], extraHeroes[2], extraHeroes[3], loadFromSave, gameType, LevelSequence.ControlType.OneHero, onError);
    }

    /// <summary>
    /// Loading from the active save reuses its stored level sequence unchanged; otherwise a new
    /// sequence is built and marked with SetIsSinglePlayerExperience(-1). publicGame only chooses
    /// between CreateGameMode.Public and CreateGameMode.Private.
    /// </summary>
    public void HostGame(bool publicGame, LevelSequence.GameType gameType, LevelSequence.ControlType controlType, Action onError, bool loadFromActiveSave)
    {
        LevelSequence levelSequence;
        if(loadFromActiveSave)
        {
            levelSequence = SaveGameManager.instance.activeSave.LevelSequence;
        }
        else
        {
            levelSequence = levelSequenceConfig.GetNewLevelSequence(this.levelSequenceRandomSeed, gameType, controlType);
            levelSequence.SetIsSinglePlayerExperience(-1);
        }
        
        Action<string> onSuccess = null;

        if(publicGame)
        {
            gameContext.gameStateMachine.CreateGame(levelSequence, onSuccess, onError, CreateGameMode.Public, loadFromActiveSave);
        }
        else
        {
            gameContext.gameStateMachine.CreateGame(levelSequence, onSuccess, onError, CreateGameMode.Private, loadFromActiveSave);
        }
    }

    public void RunTutorial(Action onError)
    {
        // The tutorial is a single-level sequence named Onboarding, run offline with zero
        // single-player pieces.
        LevelSequence levelSequence = LevelSequenceConfiguration.GetNewSingleLevelSequence("Onboarding");

        this.gameContext.gameStateMachine.singlePlayerPieces = 0;

        this.gameContext.gameStateMachine.CreateOfflineGame(levelSequence, null, onError);
    }

    public void SetGoBackToMenuState(bool goBackToMenuState)
    {
        gameContext.gameStateMachine.goBackToMenuState = goBackToMenuState;
    }

    public void ShowBasement(bool show)
    {
        // The basement background shows only while AR is off, whatever is passed.
        gameContext.ShowBasementBackground(show && !gameContext.arController.IsAREnabled());
    }

    public void ToggleCrossplay(bool enabled)
    {
        gameContext.SetCrossplayState(enabled);
    }

    public void SetAREnabled(bool enabled, LobbyMenuController lobbyMenuController)
    {
        gameContext.arController.LobbyMenuController = lobbyMenuController;
        // Enabling takes effect only when AR is currently off; if AR is already on, the call
        // turns it off.
        var enableAR = enabled && !gameContext.arController.IsAREnabled();
        this.gameContext.arController.SetAREnabled(enableAR);
        // The tracked value is the one applied, not the one requested.
        MotherTracker.TrackARSettingChanged(enableAR);
    }

    public List<DreadLevelsData> GetDreadLevels(GameConfigType config)
    {
        throw new Exception("Figure out how deal with dread level settings " +
                $"for specific config within UI, Right now it uses: >{GameConfigType.Elven}< config");
    }

    public string GetAccountName()
    {
        return gameContext.playerDataController.GetAccountName();
    }

    public string GetAccountID()
    {
        return gameContext.playerDataController.GetAccountID();
    }

    public IUserSettingsController GetUserSettingsController()
    {
        return gameContext.userSettingsController;
    }

    public VersionValidation.IVersionValidator GetVersionValidator()
    {
        return gameContext.versionValidator;
    }

    public void ShowModdingMenu()
    {
        gameContext.moddingController.ActivateModsMenu();
    }

    public void HideModdingMenu()
    {
        gameContext.moddingController.DeactivateModsMenu();
    }
}
