/*
 * Drives a menu attached to the hand. HandMenuView places itself on a chosen hand or the camera
 * and switches between tab pages. HandSettingsPage writes the settings text, and
 * HandSettingsPageController wires that page's buttons to UserSettingsController.
 * KickPlayerPageController binds the kick, ban and report actions for one chosen player.
 * Initialize must run before Show, Hide or Tick, because it builds the animated button array and
 * the ViewHelper they use. Each settings button follows the same path: change the setting, redraw
 * its text from the controller's value, then save to storage.
 */
using System;
using Boardgame;
using Boardgame.Networking;
using Boardgame.PlayerData;
using Boardgame.SerializableEvents;
using Boardgame.Ui;
using Boardgame.Ui.LobbyMenu;
using Boardgame.UserAdjustableSettings;
using Fidelity.Localization;
using Fidelity.Singleton;
using Photon.Pun;
using Photon.Realtime;
using Prototyping;
using TMPro;
using UnityEngine;


/// <summary>
/// Keeps pages, side buttons and header in step through currentPage, which indexes both pages and
/// animatedButtons, so sideButtons must be ordered to match pages.
/// </summary>
public class HandMenuView : MonoBehaviour
{
    public bool IsShowing { get; private set; }
    public ClickableButton helpButton;
    public ClickableButton progressButton;
    public ClickableButton exitButton;
    public ClickableButton sendBugReportButton;
    public ClickableButton[] sideButtons;
    public ClickableButton showCardsButton;
    public ClickableButton concedeButton;

    public GameObject[] pages;
    public GameObject exitPage;
    public GameObject kickPage;
    public HandMenuPlayerInfo[] playerInfos;

    /// <summary>
    /// Index of the visible page. It also picks which side button Show selects and which title
    /// UpdateHeaderText writes.
    /// </summary>
    private int currentPage;

    private Transform leftTransform;
    private Transform rightTransform;
    private Transform camTransform;

    /// <summary>
    /// Set only by Show; while it is null, Tick does nothing.
    /// </summary>
    private Transform followTransform;
    private ViewHelper viewHelper;

    [SerializeField] private HandMenuConfig config;
    private AnimatedButton[] animatedButtons;
    
    [Header("Pages")]
    public HandSettingsPage settingsPage;
    public PlayerPageView playerPage;
    public BaseHelpPageView helpPage;
    public KickPlayerPageView KickPlayerPageView;
    public ProgressionView progressionView;
    public ExitPageView exitPageView;

    public TextMeshPro pageTitleText;

    [Header("Text")]
    public TextMeshPro nameText;
    public TextMeshPro rankText;
    public TextMeshPro rankDescription;
    public TextMeshPro floorText;
    public TextMeshPro floorDescription;

    /// <summary>
    /// Stores the hand and camera transforms only; the menu does not move until Show picks one of
    /// them as followTransform.
    /// </summary>
    public void Reparent(Transform leftHandTransform, Transform rightHandTransform, Transform cameraTransform)
    {
        leftTransform = leftHandTransform;
        rightTransform = rightHandTransform;
        camTransform = cameraTransform;
    }
    
    public void Initialize(Transform leftHandTransform, Transform rightHandTransform, Transform cameraTransform)
    {
        Reparent(leftHandTransform, rightHandTransform, cameraTransform);
        currentPage = 0;
        
        // Leaves only the first page active, so the visible page matches currentPage = 0.
        for (int i = 0; i < pages.Length; i++)
        {
            if (i == 0)
            {
                pages[i].SetActive(true);
            }
            else
            {
                pages[i].SetActive(false);
            }
        }
        
        // Filled before the Hide call below, which unselects every entry and needs this array to
        // exist.
        animatedButtons = new AnimatedButton[sideButtons.Length];
        for (int i = 0; i < sideButtons.Length; i++)
        {
            animatedButtons[i] = sideButtons[i].GetComponent<AnimatedButton>();
        } 
        
        UpdateHeaderText();
        // Hide runs before viewHelper is created; this works because Hide never touches
        // viewHelper.
        this.Hide();
        viewHelper = new ViewHelper(this.transform);
    }

    /// <summary>
    /// Picks the transform to follow and its offsets from config, then places the menu. It sets
    /// which buttons are visible for the game mode and state, and reselects the side button of the
    /// current page.
    /// </summary>
    public void Show(UserSettings.Hand preferredHand, GameStateMachine gsm, bool useCharacterSelectTransform)
    {

        Vector3 positionOffset;
        Quaternion rotationOffset;
        float scale;
        
        // The left hand uses the character-select offsets when asked. Otherwise its rotation
        // depends on state: the post-game rotation in PostGameState, and the card rotation in any
        // other state. The right hand ignores useCharacterSelectTransform. The camera uses the
        // desktop scale.
        switch (preferredHand)
        {
            case UserSettings.Hand.LeftHand:
                followTransform = leftTransform;
                
                positionOffset = useCharacterSelectTransform
                    ? config.positionOffsetLeftHandCharacterSelect
                    : config.positionOffsetLeftHand;

                rotationOffset = useCharacterSelectTransform
                    ? Quaternion.Euler(config.rotationOffsetLeftHandCharacterSelect)
                    : (gsm.GetCurrentGameState() == GameStates.PostGameState
                        ? Quaternion.Euler(config.rotationOffsetLeftHand)
                        : Quaternion.Euler(config.cardRotationOffsetLeftHand));

                scale = config.scale;
                break;
            case UserSettings.Hand.RightHand:
                followTransform = rightTransform;
                
                rotationOffset = (gsm.GetCurrentGameState() == GameStates.PostGameState
                    ? Quaternion.Euler(config.rotationOffsetRightHand)
                    : Quaternion.Euler(config.cardRotationOffsetRightHand));

                positionOffset = config.positionOffsetRightHand;
                scale = config.scale;
                break;
            case UserSettings.Hand.Camera:
                followTransform = camTransform;
                positionOffset = config.positionOffsetCamera;
                rotationOffset = Quaternion.Euler(config.rotationOffsetCamera);
                scale = config.desktopScale;
                break;
            default:
                // Any Hand value other than the three handled throws, so the menu is never placed
                // without a follow target.
                throw new ArgumentOutOfRangeException();
        }


        viewHelper.UpdateTransformOnShow(followTransform, positionOffset, rotationOffset, scale);
        
        bool isOnlineGame = GameHub.GetGameMode == GameHub.GameMode.PVP;
        showCardsButton.gameObject.SetActive(gsm.GetCurrentGameState() != GameStates.PostGameState);
        // Number of pieces the local player holds. Concede is offered only in a PVP game, outside
        // the post-game state, while this count is above zero.
        int localPlrCount = gsm.pieceAndTurnController.GetPlayerPieces(PlayerHub.MyPlayerID).Count;
        concedeButton.gameObject.SetActive( isOnlineGame && gsm.GetCurrentGameState()  != GameStates.PostGameState && localPlrCount > 0);
        // The help and progression tabs are hidden in PVP games.
        helpButton.gameObject.SetActive(!isOnlineGame);
        progressButton.gameObject.SetActive(!isOnlineGame);
        showCardsButton.gameObject.SetActive(true);
        
        IsShowing = true;
        gameObject.SetActive(true);
        
        // Relies on sideButtons and pages sharing indexes. currentPage survives Hide, so reopening
        // the menu restores the last tab.
        animatedButtons[currentPage].Select();
    }

    /// <summary>
    /// Closes both popups and unselects every side button before deactivating, so the next Show
    /// starts with no popup open.
    /// </summary>
    public void Hide()
    {
        EnableExitPopup(false);
        EnableKickoutPopup(false);
        
        for (int i = 0; i < animatedButtons.Length; i++)
        {
            animatedButtons[i].UnSelect();
        }
        
        gameObject.SetActive(false);
        IsShowing = false;
    }

    /// <summary>
    /// Call each frame. Once Show has chosen a follow target, this keeps the menu on it through
    /// ViewHelper.
    /// </summary>
    public void Tick()
    {
        if (followTransform == null)
        {
            return;
        }

        viewHelper.UpdateTransformWhileActive();
    }

    /// <summary>
    /// Returns early for the current page, so clicking the active tab changes nothing. An index
    /// outside pages throws.
    /// </summary>
    public void SetPage(int index)
    {
        if (currentPage==index) return;
        
        // Unselects every side button except the target's.
        for (int i = 0; i < animatedButtons.Length; i++)
        {
            if (i != index)
            {
                animatedButtons[i].UnSelect();
            }
        }

        // Deactivates the old page before activating the new one and storing the index, so only
        // one page is active at a time.
        pages[currentPage].SetActive(false);
        pages[index].SetActive(true);
        currentPage = index;
        
        UpdateHeaderText();
    }

    /// <summary>
    /// Maps currentPage to the title: 0 shows no title, 1 a fixed text, and 2 to 4 the localized
    /// tab names. Every other index, such as 5, gets the party tab name.
    /// </summary>
    public void UpdateHeaderText()
    {
        if (currentPage == 0) 
        {
            pageTitleText.text = "";
        }
        else if (currentPage == 1)
        {
            pageTitleText.text = "Shop";
        }
        else if (currentPage == 2)
        {
            pageTitleText.text = Locale.Instance.GetString("Ui/mainMenu/tabs/settings");
        }
        else if (currentPage == 3)
        {
            pageTitleText.text = Locale.Instance.GetString("Ui/mainMenu/tabs/help");
        }
        else if (currentPage == 4)
        {
            pageTitleText.text = Locale.Instance.GetString("Ui/mainMenu/tabs/progression");
        }
        else
        {
            pageTitleText.text = Locale.Instance.GetString("Ui/handMenu/tabs/party");
        }
    }

    public void EnableKickoutPopup(bool enable)
    {
        kickPage.SetActive(enable);
    }

    /// <summary>
    /// The exit button is hidden while the exit popup is open and shown again when it closes.
    /// </summary>
    public void EnableExitPopup(bool enable)
    {
        exitPage.SetActive(enable);
        exitButton.gameObject.SetActive(!enable);
    }
}

/// <summary>
/// A passive view that only writes text and toggles objects; HandSettingsPageController assigns the
/// button callbacks and decides what to show.
/// </summary>
public class HandSettingsPage : MonoBehaviour
{
    [Header("Header Buttons")]
    public ClickableButton[] headerButtons;
    [Header("Settings Pages")]
    public GameObject[] pages;

    [Header("Game Settings")]
    public ClickableButton restoreDefaults;
    
    [Space(10)]
    public TextMeshPro basementVisibilityValueText;
    public TextMeshPro basementDescriptionText;
    public ClickableButton previousBasementState;
    public ClickableButton nextBasementState;
    
    [Space(10)]
    public TextMeshPro tableTiltEnabledValueText;
    public TextMeshPro tableDescriptionText;
    public ClickableButton previousEnableTableTiltState;
    public ClickableButton nextEnableTableTiltState;
    
    [Space(10)]
    public GameObject privacySetting;
    public TextMeshPro privacyValueText;
    public TextMeshPro privacyDescriptionText;
    public ClickableButton previousPrivacyState;
    public ClickableButton nextPrivacyState;
    
    
    [Header("Audio Settings")]
    public TextMeshPro musicVolumeText;
    public TextMeshPro sfxVolumeText;
    public TextMeshPro voiceChatVolumeText;

    public ClickableButton musicIncrease;
    public ClickableButton musicDecrease;
    
    public ClickableButton sfxIncrease;
    public ClickableButton sfxDecrease;
    
    public ClickableButton voiceIncrease;
    public ClickableButton voiceDecrease;
    
    public ClickableButton resetAudioDefaults;
    
    [Header("Other Settings")]
    public ClickableButton resetOtherDefaults;
    public TextMeshPro vignetteDescriptionText;
    public TextMeshPro vignetteValueText;
    public ClickableButton previousVignetteState;
    public ClickableButton nextVignetteState;

    
    /// <summary>
    /// Index into pages of the visible settings sub-page.
    /// </summary>
    private int currentPage;
    
    /// <summary>
    /// Re-evaluated on each enable. The privacy row appears only for the master client of a
    /// one-hero game that is neither skirmish nor PVP.
    /// </summary>
    private void OnEnable()
    {
        privacySetting.SetActive(!GameHub.GameModeSkirmish && 
                                 GameHub.ControlType == LevelSequence.ControlType.OneHero && 
                                 !GameHub.GetISPVP &&
                                 PhotonNetwork.IsMasterClient);
    }

    /// <summary>
    /// AR takes precedence: with useAR true, the AR texts are shown and showBasement is ignored.
    /// </summary>
    public void ShowBasement(bool useAR, bool showBasement)
    {
        if (useAR)
        {
            basementDescriptionText.text = Locale.Instance.GetString("Ui/mainMenu/settings/game/basementAR");
            basementVisibilityValueText.text = Locale.Instance.GetString("Ui/mainMenu/settings/game/basementARButtonLabel");
            return;
        }
        
        if (showBasement)
        {
            basementDescriptionText.text = Locale.Instance.GetString("Ui/mainMenu/settings/game/basementVisible");
            basementVisibilityValueText.text = Locale.Instance.GetString("Ui/mainMenu/settings/game/basementShowButtonLabel");
        } 
        else if(!showBasement)
        {
            basementDescriptionText.text = Locale.Instance.GetString("Ui/mainMenu/settings/game/basementInvisible");
            basementVisibilityValueText.text = Locale.Instance.GetString("Ui/mainMenu/settings/game/basementHideButtonLabel");
        }
    }
    
    public void TiltTable(bool value)
    {
        if (value)
        {
            tableDescriptionText.text = Locale.Instance.GetString("Ui/mainMenu/settings/game/tableTiltEnabled");
            tableTiltEnabledValueText.text = Locale.Instance.GetString("Ui/mainMenu/settings/game/tableTiltEnableButtonLabel");
        } else
        {
            tableDescriptionText.text = Locale.Instance.GetString("Ui/mainMenu/settings/game/tableTiltDisabled");
            tableTiltEnabledValueText.text = Locale.Instance.GetString("Ui/mainMenu/settings/game/tableTiltDisableButtonLabel");
        }
    }

    /// <summary>
    /// Only Public and Private are handled; any other value leaves both texts unchanged.
    /// </summary>
    public void ShowPrivacy(LobbyMenu.PrivacyType privacy)
    {
        switch (privacy)
        {
            case LobbyMenu.PrivacyType.Public:
                privacyValueText.text = Locale.Instance.GetString("Ui/mainMenu/play/hostGame/PublicLabel");
                privacyDescriptionText.text = Locale.Instance.GetString("Ui/handMenu/settings/gamePrivacyPublicDescription");
                break;
            case LobbyMenu.PrivacyType.Private:
                privacyValueText.text = Locale.Instance.GetString("Ui/mainMenu/play/hostGame/PrivateLabel");
                privacyDescriptionText.text = Locale.Instance.GetString("Ui/handMenu/settings/gamePrivacyPrivateDescription");
                break;
        }
    }
    
    /// <summary>
    /// Reuses the table-tilt enable and disable labels for the value text.
    /// </summary>
    public void UpdateUseVignette(bool value)
    {
        if (value)
        {
            vignetteDescriptionText.text = Locale.Instance.GetString("Quartz/mainMenu/settings/other/vignetteEnabled");
            vignetteValueText.text = Locale.Instance.GetString("Ui/mainMenu/settings/game/tableTiltEnableButtonLabel");
        } else
        {
            vignetteDescriptionText.text = Locale.Instance.GetString("Quartz/mainMenu/settings/other/vignetteDisabled");
            vignetteValueText.text = Locale.Instance.GetString("Ui/mainMenu/settings/game/tableTiltDisableButtonLabel");
        }
    }
    
    /// <summary>
    /// Formats a volume for display through PercentageStrings; all three volume rows share it.
    /// </summary>
    private string GetVolumeText(float value)
    {
        return Boardgame.PercentageStrings.GetString(value);
    }

    public void MusicChange(float value)
    {
        musicVolumeText.text = GetVolumeText(value);
    }

    public void OnSFXChange(float value)
    {
        sfxVolumeText.text = GetVolumeText(value);
    }

    public void OnVoiceChange(float value)
    {
        voiceChatVolumeText.text = GetVolumeText(value);
    }

    /// <summary>
    /// Shows only the first sub-page at start, matching currentPage = 0.
    /// </summary>
    public void Start()
    {
        currentPage = 0;
        
        for (int i = 0; i < pages.Length; i++)
        {
            if (i == 0)
            {
                pages[i].SetActive(true);
            }
            else
            {
                pages[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Same early return as HandMenuView.SetPage; an index outside pages throws.
    /// </summary>
    public void SetPage(int index)
    {
        if(currentPage == index) return;
        
        pages[currentPage].SetActive(false);
        pages[index].SetActive(true);
        currentPage = index;
    }
}

/// <summary>
/// Connects HandSettingsPage buttons to UserSettingsController and the game context. It holds no
/// setting values itself and reads them back from the controller after each change.
/// </summary>
public class HandSettingsPageController
{
    private const string LOG_CAT = "HandSettingsPageController";
    private HandSettingsPage view;
    private readonly UserSettingsController userSettingsController;
    private readonly GameContext gameContext;

    public HandSettingsPageController(HandSettingsPage view, UserSettingsController usersettingsController, GameContext gameContext)
    {
        this.view = view;
        this.userSettingsController = usersettingsController;
        this.gameContext = gameContext;

        for (var i = 0; i < view.headerButtons.Length; i++)
        {
            // Copy of the loop index. The for-loop variable is shared by all iterations, so
            // capturing i directly would make every header button call SetPage with
            // headerButtons.Length.
            var index = i;
            view.headerButtons[i].clickCallback = (() => {
                view.SetPage(index);
            });
        }

        SetupGameButtons();
        SetupVolumeButtons();
    }
    
    /// <summary>
    /// Redraws every row from the current settings. UpdateShowBasement also applies the basement
    /// background, so this does more than change text.
    /// </summary>
    public void UpdateSettings()
    {
        UpdateMusic();
        UpdateSFX();
        UpdateVoiceChat();
        UpdatePrivacyText();
        UpdateShowBasement();
        UpdateTableTilt();
        UpdateUseVignette();
    }
    
    /// <summary>
    /// A visible room is shown as Public and a hidden one as Private. Without a room, it logs and
    /// leaves the text as it was.
    /// </summary>
    private void UpdatePrivacyText()
    {
        Room currentRoom = PhotonNetwork.CurrentRoom;
        if (currentRoom == null)
        {
            RG.LogError("Tried to update PhotonNetwork room privacy display in the hand menu without an active room");
            return;
        }

        view.ShowPrivacy(currentRoom.IsVisible ? LobbyMenu.PrivacyType.Public : LobbyMenu.PrivacyType.Private);
    }
    
    /// <summary>
    /// Changes text only, unlike UpdateShowBasement, which also changes the background.
    /// </summary>
    public void UpdateBasementStateText()
    {
        view.ShowBasement(userSettingsController.UseAR, userSettingsController.ShowBasement);
    }

    private void UpdateShowBasement()
    {
        view.ShowBasement(userSettingsController.UseAR, userSettingsController.ShowBasement);
        // The background is shown only when the user wants the basement and AR is off.
        gameContext.ShowBasementBackground(userSettingsController.ShowBasement && CanBasementBeShown());
    }
    
    private bool CanBasementBeShown() => !gameContext.arController.IsAREnabled();
    
    private void UpdateTableTilt()
    {
        view.TiltTable(userSettingsController.TiltTable);
    }
    
    /// <summary>
    /// Touches the AR controller only when entering or leaving AR, that is, when the previous
    /// basement state was AR or the current one is. It registers this controller with the AR
    /// controller before switching.
    /// </summary>
    private void UpdateAREnabled()
    {
        if (userSettingsController.LastBasementState == UserSettings.BasementState.AR || userSettingsController.UseAR)
        {
            gameContext.arController.HandMenuController = this;
            gameContext.arController.SetAREnabled(userSettingsController.UseAR);
            
            MotherTracker.TrackARSettingChanged(userSettingsController.UseAR);
        }
    }


    private void UpdateUseVignette()
    {
        view.UpdateUseVignette(userSettingsController.UseVignette);
    }
    
    private void UpdateMusic()
    {
        view.MusicChange(userSettingsController.MusicVolume);
    }

    private void UpdateSFX()
    {
        view.OnSFXChange(userSettingsController.SFXVolume);
    }

    private void UpdateVoiceChat()
    {
        view.OnVoiceChange(userSettingsController.VoiceChatVolume);
    }

    private void SetupGameButtons()
    {
        // Reset redraws only the game rows it affects, then saves.
        view.restoreDefaults.clickCallback = (() =>
        {
            userSettingsController.ResetGameDefaults();
            UpdateTableTilt();
            UpdateShowBasement();
            SaveSettings();
        });
        
        view.previousBasementState.clickCallback = (() =>
        {
            userSettingsController.PreviousBasementState();
            UpdateShowBasement();
            // AR is applied after the basement text and background have been updated from the new
            // state.
            UpdateAREnabled();
            
            SaveSettings(); 
        });
        
        view.nextBasementState.clickCallback = (() =>
        {
            userSettingsController.NextBasementState();
            UpdateShowBasement();
            UpdateAREnabled();
            
            SaveSettings(); 
        });
        
        // Table tilt has two states, so both arrows simply toggle it.
        void ToggleEnableTableTilt()
        {
            userSettingsController.ToggleTableTilt();
            UpdateTableTilt();
            
            SaveSettings(); 
        }
        
        view.previousEnableTableTiltState.clickCallback = ToggleEnableTableTilt;
        view.nextEnableTableTiltState.clickCallback = ToggleEnableTableTilt;
        
        // Flips room visibility for the master client of a game that is neither PVP nor skirmish;
        // each guard logs an error when it trips.
        void ToggleGamePrivacy()
        {
            if (GameHub.GetISPVP)
            {
                RG.LogError("Tried to update PhotonNetwork room privacy in a PVP game");
                return;
            }
            
            if (GameHub.GameModeSkirmish)
            {
                RG.LogError("Tried to update PhotonNetwork room privacy in a Skirmish game");
                return;
            }
            
            if (!PhotonNetwork.IsMasterClient)
            {
                RG.LogError("Tried to update PhotonNetwork room privacy without being master client");
                return;
            }
            
            if (GameHub.ControlType == LevelSequence.ControlType.TwoHeroes)
            {
                RG.LogError("Tried to update PhotonNetwork room privacy in a Doubles game");
            }
            
            Room currentRoom = PhotonNetwork.CurrentRoom;
            if (currentRoom == null)
            {
                RG.LogError("Tried to update PhotonNetwork room privacy without an active room");
                return;
            }

            // Toggles Photon room visibility directly; the displayed text is then read back from
            // the room.
            currentRoom.IsVisible = !currentRoom.IsVisible;
            UpdatePrivacyText();
        }
        
        view.previousPrivacyState.clickCallback = ToggleGamePrivacy;
        view.nextPrivacyState.clickCallback = ToggleGamePrivacy;
        
        view.resetOtherDefaults.clickCallback = (() =>
        {
            userSettingsController.ResetOtherDefaults();
            UpdateUseVignette();
            SaveSettings();
        });
        
        // The vignette is either on or off, so both arrows toggle it.
        view.previousVignetteState.clickCallback = (() =>
        {
            ToggleEnableVignetteClick();
        });
        
        view.nextVignetteState.clickCallback = (() =>
        {
            ToggleEnableVignetteClick();
        });
    }
    
    private void SetupVolumeButtons()
    {
        // Each volume button changes the value in UserSettingsController, redraws its percentage
        // from the stored value, and saves.
        view.musicIncrease.clickCallback = (() =>
        {
            userSettingsController.IncreaseMusicVolume();
            UpdateMusic();
            SaveSettings();
        });
        
        view.musicDecrease.clickCallback = (() =>
        {
            userSettingsController.DecreaseMusicVolume();
            UpdateMusic();
            SaveSettings();
        });
        
        view.sfxIncrease.clickCallback = (() =>
        {
            userSettingsController.IncreaseSFXVolume();
            UpdateSFX();
            SaveSettings();
        });
        
        view.sfxDecrease.clickCallback = (() =>
        {
            userSettingsController.DecreaseSFXVolume();
            UpdateSFX();
            SaveSettings();
        });
        
        view.voiceIncrease.clickCallback = (() =>
        {
            userSettingsController.IncreaseVoiceChatVolume();
            UpdateVoiceChat();
            SaveSettings();
        });
        
        view.voiceDecrease.clickCallback = (() =>
        {
            userSettingsController.DecreaseVoiceChatVolume();
            UpdateVoiceChat();
            SaveSettings();
        });
        
        // Resets all three volumes and redraws each one before saving.
        view.resetAudioDefaults.clickCallback = (() =>
        {
            userSettingsController.ResetAudioDefaults();
            UpdateMusic();
            UpdateSFX();
            UpdateVoiceChat();
            SaveSettings();
        });
    }
    
    /// <summary>
    /// Called after every change. Success and failure are only logged; the view is not reverted
    /// when a save fails.
    /// </summary>
    private void SaveSettings()
    {
        userSettingsController.SaveUserSettingsToStorage(
            () => { RG.Log(LOG_CAT, "User settings saved."); },
            () => { RG.LogError("Failed to save user settings in HandSettingsPageController"); }
        );
    }

    /// <summary>
    /// Shared by both vignette arrows.
    /// </summary>
    void ToggleEnableVignetteClick()
    {
        userSettingsController.ToggleUseVignette();
        UpdateUseVignette();
        SaveSettings();
    }
}

/// <summary>
/// Binds the kick popup's buttons to the player chosen in Show. Kick requests go through the
/// serializable event queue, and reports go through UserReportingController.
/// </summary>
public class KickPlayerPageController
{
    private readonly KickPlayerPageView view;
    private readonly HandMenuView handMenuView;
    private readonly SerializableEventQueue eventQueue;
    private readonly INetworkController networkController;
    private readonly UserReportingController userReporting;
    private readonly PlayerDataController playerData;

    public KickPlayerPageController(KickPlayerPageView view, HandMenuView handMenuView, GameContext gameContext)
    {
        this.view = view;
        this.handMenuView = handMenuView;
        eventQueue = gameContext.serializableEventQueue;
        networkController = gameContext.networkController;
        userReporting = gameContext.userReporting;
        playerData = gameContext.playerDataController;
    }

    /// <summary>
    /// Reassigns the callbacks on every call, replacing the previous player's, so each closure
    /// targets the playerToKickID and playerToKickNickName of the latest Show.
    /// </summary>
    public void Show(PlayerId playerToKickID, string playerToKickNickName)
    {
        view.SetupAndShowView(playerToKickNickName, networkController.IsMasterClient);
        
        view.cancelButton.clickCallback = (() =>
        {
            handMenuView.EnableKickoutPopup(false);
        });

        view.kickButton.clickCallback = (() =>
        {
            // Only queues a request; the popup closes right away without waiting for a result.
            eventQueue.SendEventRequest(new SerializableEventKickPlayer(playerToKickID, KickPlayerMode.Kick));
            handMenuView.EnableKickoutPopup(false);
        });
        
        view.kickAndBanButton.clickCallback = (() =>
        {
            eventQueue.SendEventRequest(new SerializableEventKickPlayer(playerToKickID, KickPlayerMode.KickAndBanByMasterClient));
            handMenuView.EnableKickoutPopup(false);
        });

        view.reportUserButton.clickCallback =(() => { view.ShowUserReportPage(); });
        // Cancel returns to the main page and sends nothing. Any other type shows the sending
        // state and files a report about the player.
        view.userReportSelected =(reportType =>
        {
            if (reportType == UserReportType.Cancel)
            {
                view.ShowMainPage();
            }
            else
            {
                view.ShowSendingReportState();
            }
            if (reportType == UserReportType.Cancel) return;

            // The report pairs the local account with the target's account, backend id and
            // platform, looked up by PlayerId.
            var data = new UserReportData
            {
                sourceUserAccountId = playerData.GetAccountID(),
                sourceUserAccountName = playerData.GetAccountName(),
                sourceUserPlatform = MotherbrainGlobalVars.SelectedPlatform.ToString(),
                reportedUserAccountName = playerToKickNickName,
                reportedUserAccountId = PlayerHub.GetAccountIDForPlayer(playerToKickID),
                reportType = reportType.ToString(),
                reportedUserBackendId = PlayerHub.GetPlayerBackendId(playerToKickID),
                reportedUserPlatform = PlayerHub.GetPlayerPlatform(playerToKickID).ToString(),
            };

            userReporting.Report(data);
        });
    }
}
