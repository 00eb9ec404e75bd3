/*
 * Contract for the lobby menu's view. Menu code pushes text and toggle states into it and
 * registers callbacks. Every button press comes back as a LobbyMenu.ButtonId through one callback,
 * a dread pick comes back as an index plus a GameConfigType, and news has a separate parameterless
 * callback. The caller also drives which main content, sub-content, settings tab, inventory tab
 * and shop tab is shown, and reads these back.
 */
using Boardgame;
using Boardgame.Ui.LobbyMenu;
using Boardgame.UserAdjustableSettings;
using UnityEngine;

public interface ILobbyMenuView
{
    int NumDreadButtons { get; }
    bool IsProgressionPopupOpen { get; }
    bool IsErrorPopupOpen { get; }
    bool IsDoublesExplanationPopupOpen { get; }

    void PopulateDreadButton(int index, DreadLevelsData dreadDTO, GameConfigType configType);
    void SetAccountDetails(string accountId, string accountName);
    /// <summary>
    /// A single callback serves every button, so the receiver tells the buttons apart by the
    /// ButtonId it is given.
    /// </summary>
    void SetButtonCallBack(System.Action<LobbyMenu.ButtonId> callback);
    /// <summary>
    /// The int is the dread button index, the same index that PopulateDreadButton takes.
    /// </summary>
    void SetDreadButtonCallback(System.Action<int, GameConfigType> selectDreadCallback);
    void SetNewsButtonCallback(System.Action callback);
    void ShowNewsReadState(bool state);
    void SetErrorText(string text);
    void SetPopupErrorText(string text);
    void SetDoublesExplanationPopupVisiblity(bool visible);
    void SetWhetherInPopupContext(bool inPopupContext);
    void SetMusicVolText(string text);
    void SetRoomCode(string s);
    void SetSelectedDread(string title, string description);
    void SetSoundVolText(string text);
    void UpdateBasementStateText(bool useAR, bool showBasement);
    void UpdateToggleTableTiltButton(bool isToggledOn);
    void UpdateToggleUseVignetteButton(bool isToggledOn);
    void UpdateToggleCrossplayButton(bool isToggledOn);
    void SetVersionText(string text);
    void SetVoiceVolText(string text);
    void SetSelectedLanguageText(string text, string locale);
    void SetSelectedHostAdventureText(string text);
    void SetSelectedHostControlText(string text);
    void PopSelectedHostControlText();
    void SetSelectedHostPrivacyText(string text);
    void PopSelectedHostPrivacyText();
    void PopSelectedSavePrivacyText();
    void SetSelectedSkirmishAdventureText(string text);
    void SetSelectedSkirmishPlayersText(string text);
    void SetSelectedAdventureType(LevelSequence.GameType gameType);
    void SetSelectedControlType(LevelSequence.ControlType controlType);
    void SetSelectedQuickPlayAdventureText(string text);
    void SetSelectedHero2Text(string text);
    void SetSelectedHero3Text(string text);
    void SetSelectedHero4Text(string text);
    void SetSelectedSaveControlText(string text);
    void SetSelectedSavePrivacyText(string text);
    void SetSavePrivacyArrowsActive(bool active);
    /// <summary>
    /// Takes the metadata collector and a slot number instead of ready-made text, and showPrivacy
    /// decides whether privacy is part of what is shown.
    /// </summary>
    void SetSelectedSaveSlotMetaDataText(SaveFileMetaDataCollector metaDataCollector, int saveSlot, bool showPrivacy);
    
    void ShowActiveNavButton(LobbyMenuController.MenuContent content);
    void ShowMainContent(LobbyMenuController.MenuContent mainContent);
    /// <summary>
    /// Takes a relative step, not a target page, so the current page decides where the view ends
    /// up.
    /// </summary>
    void ChangeMainContent(int pageDelta);
    LobbyMenuController.MenuContent GetMainContent();
    LobbyMenuController.MenuSubContent GetSubContent();
    LobbyMenuController.InventorySubContent GetInventorySubContent();
    LobbyMenuController.SettingsSubContent GetSettingsSubContent();
    bool IsSubContentBlockingExit();
    /// <summary>
    /// isUserInput defaults to true, so a switch made by code has to pass false explicitly to be
    /// told apart from a user's.
    /// </summary>
    void ShowSubContent(LobbyMenuController.MenuSubContent subContent, bool isUserInput = true);
    /// <summary>
    /// Returns a bool, so the caller learns whether the exit from the sub-content happened.
    /// </summary>
    bool TryExitSubContent();
    void HidePopups();
    
    /// <summary>
    /// isUserInput defaults to true here as well, the same as in ShowSubContent.
    /// </summary>
    void ShowSettingsSubContentTab(LobbyMenuController.SettingsSubContent settingsSubContent, bool isUserInput = true);
    void TryInitiate();
    void EnableJoinGameButton(bool enabled);
    void ShowInventorySubContentTab(LobbyMenuController.InventorySubContent content);
    void ShowShopSubContentTab(LobbyMenuController.ShopSubContent content);
    
    void HideView();
    void ShowView();
    void AppendValidationWarning(string warningIfInvalid);
    void SetMultiplayerVisiblityState(bool state);
}
