/*
 * Builds the hand menu view at setup, wires its buttons and page controllers, and attaches it to
 * the local avatar's hands and the main camera. Show reparents the view, refreshes header texts,
 * player infos and settings, then displays the menu on the chosen hand and remembers that hand.
 * Visibility is judged from hand orientation against the avatar's up vector and whether grip or
 * index buttons are held. A bitmask of lock ids keeps the menu hidden while any bit is set.
 */
using System;
using Boardgame.SerializableEvents;
using Boardgame.Testing;
using Fidelity.Singleton;
using Photon.Realtime;
using Prototyping;
using UnityEngine;
using Boardgame;
using Boardgame.PrefabRegistries;
using Boardgame.UserAdjustableSettings;
using Fidelity.Localization;

/// <summary>
/// Handling of Hand Menu and all hand menu pages, according to previous designs.
/// </summary>
public class HandMenuController : StartupBehaviour
{
    /// <summary>
    /// False before Setup has created the view.
    /// </summary>
    public bool IsShowing => handMenuView != null && handMenuView.IsShowing;

    /// <summary>
    /// Asks for the party page with the kick highlight. Hide, HideHandMenu and ResetToggleButtons
    /// clear it.
    /// </summary>
    public bool UserReportIntent { get; set; }

    public override void InternalSetup() { }

    private HandMenuView handMenuView;
    public ProgressionView progressionView;

    private Transform cameraTransform;
    

    public HandSettingsPageController settingsPageController;
    public PlayerPageController playerPageController;
    public HelpPageController helpPageController;
    public KickPlayerPageController kickPlayerPageController;
    UserSettingsController userSettingsController;

    /// <summary>
    /// Subscribes to the piece-added event so the menu is reattached once the player gets a piece;
    /// OnDestroy removes the handler.
    /// </summary>
    public override void Init()
    {
        Setup();
        PieceAndTurnController.OnMyPieceAddedToTurnQueue += OnHasPiece;
    }

    /// <summary>
    /// Takes the local player's slot at this moment to pick which avatar hands to attach to.
    /// </summary>
    void Setup()
    {
        AvatarController avatarController = gameContext.avatarController;

        int playerSlot = PlayerHub.MyPlayerSlot;
        Transform handLeft = avatarController.GetLeftHand(playerSlot);
        Transform handRight = avatarController.GetRightHand(playerSlot);

        cameraTransform = Camera.main.transform;

        GameObject controller = Instantiate(PrefabRegistry.Instance.handMenuViewPrefab);

        handMenuView = controller.GetComponent<HandMenuView>();
        // The progression view is initialized before this controller exposes it.
        handMenuView.progressionView.InitProgressionView(gameContext);
        progressionView = handMenuView.progressionView;

        handMenuView.Initialize(handLeft, handRight, cameraTransform);

        // bottom button exit game
        handMenuView.exitPageView.acceptExitButton.clickCallback = LeaveCurrentGame;
        // Rejecting exit only closes the confirmation; accepting leaves the game.
        handMenuView.exitPageView.rejectExitButton.clickCallback = () => 
        { 
            handMenuView.EnableExitPopup(false); 
        };
        handMenuView.exitButton.clickCallback = () => { handMenuView.EnableExitPopup(true); };

        // bottom button hide ui
        handMenuView.showCardsButton.clickCallback = () =>
        {
            // Only allow to hide the hand menu during postgame
            if (gameContext.gameStateMachine.GetCurrentGameState() != GameStates.PostGameState)
            {
                HideHandMenu();
            }
        };

        // Concede sends a request for the local player, except in post-game.
        handMenuView.concedeButton.clickCallback = () =>
        {
            if (gameContext.gameStateMachine.GetCurrentGameState() != GameStates.PostGameState)
            {
                SerializableEvent eventToSend = SerializableEvent.CreateConcede(PlayerHub.MyPlayerID);
                gameContext.serializableEventQueue.SendEventRequest(eventToSend);
            }
        };

        for (int i = 0; i < handMenuView.sideButtons.Length; i++)
        {
            // Copying i gives each callback its own page index instead of the loop's final value.
            int index = i;
            handMenuView.sideButtons[i].clickCallback = () => { handMenuView.SetPage(index); };
        }

        userSettingsController = gameContext.userSettingsController;
        // The kick page controller is created first because the player page controller takes it as
        // an argument.
        kickPlayerPageController = new KickPlayerPageController(handMenuView.KickPlayerPageView, handMenuView, gameContext);
        settingsPageController = new HandSettingsPageController(handMenuView.settingsPage, userSettingsController, gameContext);

        playerPageController = new PlayerPageController(
            handMenuView.playerPage,
            handMenuView, 
            kickPlayerPageController,
            gameContext.serializableEventQueue,
            gameContext.networkController,
            gameContext.voiceSettings,
            gameContext.pieceAndTurnController,
            gameContext.userRestrictions);

        helpPageController = new HelpPageController(handMenuView.helpPage);
    }

    /// <summary>
    /// Reattaches the view, which holds hand and camera transforms, to the current ones for the
    /// local slot.
    /// </summary>
    public void Reparent()
    {
        AvatarController avatarController = gameContext.avatarController;

        int playerSlot = PlayerHub.MyPlayerSlot;
        Transform handLeft = avatarController.GetLeftHand(playerSlot);
        Transform handRight = avatarController.GetRightHand(playerSlot);

        cameraTransform = Camera.main.transform;
        handMenuView.Reparent(handLeft, handRight, cameraTransform);
    }

    /// <summary>
    /// The null-conditional call allows this to run before Setup has created the page controller.
    /// </summary>
    public void ResetToggleButtons()
    {
        playerPageController?.ResetMuteButton();
        UserReportIntent = false;
    }

    /// <summary>
    /// Unlike Hide, this returns quietly when there is no view.
    /// </summary>
    public void HideHandMenu()
    {
        UserReportIntent = false;
        if (handMenuView == null) { return; }

        handMenuView.Hide();
    }

    /// <summary>
    /// Skipped during brain test runs.
    /// </summary>
    void OnHasPiece()
    {
        if (MotherbrainGlobalVars.isRunningBrainTests) { return; }

        Reparent();
    }

    void OnDestroy()
    {
        PieceAndTurnController.OnMyPieceAddedToTurnQueue -= OnHasPiece;
    }

    /// <summary>
    /// Unless already in post-game, logs an end of game with dead and total player piece counts
    /// before leaving the room.
    /// </summary>
    void LeaveCurrentGame()
    {
        handMenuView.Hide();
        if (gameContext.gameStateMachine.GetCurrentGameState() != GameStates.PostGameState)
        {
            MotherTracker.TrackEndOfGame(gameContext.pieceAndTurnController.GetDeadPlayerPieces().Count, gameContext.pieceAndTurnController.GetPlayerPieces().Count, MotherTracker.EndOfGameContext.LeaveGame, DisconnectCause.None);
        }
        gameContext.gameStateMachine.LeaveRoom(true);
    }

    /// <summary>
    /// Bitmask of lock ids; the menu counts as locked while any bit is set.
    /// </summary>
    int lockStateMask; // Any count is locked
    UserSettings.Hand currentHand;

    /// <summary>
    /// Picks the left hand when its right axis points along the avatar's up vector (dot above 0.6,
    /// about 53 degrees if both are unit length) and neither left grip nor left index is held.
    /// Otherwise it picks the right hand.
    /// </summary>
    public UserSettings.Hand GetHandToShowAt()
    {
        int playerSlot = PlayerHub.MyPlayerSlot;

        Transform leftHandTransform = gameContext.avatarController.GetLeftHand(playerSlot);
        Vector3 upVector = gameContext.avatarController.GetUpVectorForAvatar(playerSlot);
        bool leftHandVisible = Vector3.Dot(leftHandTransform.right, upVector) > 0.6f;
        bool leftGrip = Prototyping.RG.GetButton(Prototyping.Button.LeftGrip, Prototyping.ButtonPhase.Holding);
        bool leftPress = Prototyping.RG.GetButton(Prototyping.Button.LeftIndex, Prototyping.ButtonPhase.Holding);

        if (leftHandVisible && !leftGrip && !leftPress)
        {
            return UserSettings.Hand.LeftHand;
        }
        return UserSettings.Hand.RightHand;
    }

    /// <summary>
    /// Resets the view to page 0 before showing it.
    /// </summary>
    public void ShowPartyView(UserSettings.Hand handToUse, bool useCharacterSelectTransform)
    {
        handMenuView.SetPage(0);
        Show(handToUse, useCharacterSelectTransform);
    }

    public void Show(UserSettings.Hand handToUse, bool useCharacterSelectTransform)
    {
        // Need to reparent after the state machine has de/in-stantiated the game instance
        Reparent(); // Deprecated add piece callbacks
        UpdateTextComponents();

        // currentHand drives CanBeVisible, IsOpenOnLeft and IsOpenOnRight.
        currentHand = handToUse;
        handMenuView.Show(handToUse, gameContext.gameStateMachine, useCharacterSelectTransform);

        // Set visual highlights
        playerPageController.showKickButtonHighlight = UserReportIntent;

        // Build Player views
        playerPageController.RefreshAllPlayerInfos();

        // Update settings page
        settingsPageController.UpdateSettings();
    }

    /// <summary>
    /// Texts are filled only when the local player has a slot; with a slot of -1 the old texts
    /// stay.
    /// </summary>
    private void UpdateTextComponents()
    {
        if (PlayerHub.MyPlayerSlot > -1)
        {
            handMenuView.nameText.text = PlayerHub.GetFilteredPlayerNickName(PlayerHub.MyPlayerID);
            handMenuView.nameText.color = CommonRegistry.Instance.colorConfigs.GetColorForPlayerSlot(PlayerHub.MyPlayerSlot, 0, false);
            handMenuView.floorDescription.text = Singleton<Locale>.Instance.GetString("Ui/levels/levelName/" + gameContext.gameStateMachine.currentSceneName);
            // The floor index is inserted into a localized format string.
            handMenuView.floorText.text = string.Format(Singleton<Locale>.Instance.GetString("Ui/endGame/header/floorNo"), gameContext.gameStateMachine.currentFloorIndex);
            handMenuView.rankText.text = $"{gameContext.playerDataController.GetRankFromNewGame()}";
            handMenuView.rankDescription.text = Singleton<Locale>.Instance.GetString("Ui/ranks/rankName/rank" + gameContext.playerDataController.GetRankFromNewGame().ToString());
        }
    }

    public void Tick()
    {
        handMenuView.Tick();
    }

    public void Hide()
    {
        UserReportIntent = false;
        handMenuView.Hide();
    }

    public bool CanBeVisible()
    {
        // Always false during onboarding or while locked.
        if (gameContext.levelManager.IsOnboarding || IsLocked) { return false; }

        Vector3 upVector = gameContext.avatarController.GetUpVectorForAvatar(PlayerHub.MyPlayerSlot);

        int playerSlot = PlayerHub.MyPlayerSlot;
        Transform leftHandTransform = gameContext.avatarController.GetLeftHand(playerSlot);
        Transform rightHandTransform = gameContext.avatarController.GetRightHand(playerSlot);
        bool leftHandVisible = Vector3.Dot(leftHandTransform.right, upVector) > 0.6f;
        bool leftGrip = RG.GetButton(Button.LeftGrip, ButtonPhase.Holding);
        bool leftPress = RG.GetButton(Button.LeftIndex, ButtonPhase.Holding);

        // The right hand is tested against its negated right axis, mirroring the left hand.
        bool rightHandVisible = Vector3.Dot(-rightHandTransform.right, upVector) > 0.6f;
        bool rightGrip = RG.GetButton(Button.RightGrip, ButtonPhase.Holding);
        bool rightPress = RG.GetButton(Button.RightIndex, ButtonPhase.Holding);

        // While the menu is shown, only the current hand's pose counts, so lowering the left hand
        // hides a left menu even if the right hand is raised. While hidden, either hand in pose is
        // enough.
        if (handMenuView.IsShowing && currentHand == UserSettings.Hand.LeftHand)
        {
            return leftHandVisible && !leftGrip && !leftPress;
        }
        else if (handMenuView.IsShowing && currentHand == UserSettings.Hand.RightHand)
        {
            return rightHandVisible && !rightGrip && !rightPress;
        }


        return (leftHandVisible && !leftGrip && !leftPress || rightHandVisible && !rightGrip && !rightPress);
    }

    public bool IsLocked => lockStateMask != 0;

    /// <summary>
    /// Adds only missing bits and hides a showing menu. With mask 0b01, Lock(0b10) gives 0b11;
    /// calling Lock(0b01) again changes nothing.
    /// </summary>
    public void Lock(int id)
    {
        if ((lockStateMask & id) != id)
        {
            lockStateMask = lockStateMask | id;
            RG.Log("[HandMenuController] Lock: " + lockStateMask);

            if (handMenuView.IsShowing)
            {
                Hide();
            }
        }
    }

    /// <summary>
    /// Clears bits with XOR only when all of id's bits are set, so unlocking an id that is not held
    /// leaves the mask alone. With mask 0b11, Unlock(0b10) leaves 0b01, which is still locked.
    /// </summary>
    public void Unlock(int id)
    {
        if ((lockStateMask & id) == id)
        {
            lockStateMask = lockStateMask ^ id;
            RG.Log("[HandMenuController] Unlock: " + lockStateMask);
        }
    }

    /// <summary>
    /// Both checks depend on the currentHand that Show last set.
    /// </summary>
    public bool IsOpenOnLeft()
    {
        return handMenuView.IsShowing && currentHand == UserSettings.Hand.LeftHand;
    }

    public bool IsOpenOnRight()
    {
        return handMenuView.IsShowing && currentHand == UserSettings.Hand.RightHand;
    }
}
