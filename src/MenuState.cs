/*
 * Main menu state. On entry it shows the lobby, clears reconnect data and the event queue, drops
 * any connection and resets the game hub, unless a brain test or the auto-start tutorial redirects
 * it first. Update watches for a pending group launch and starts the join once a room code exists.
 * Exit saves player data, resets session controllers and the hub, and destroys the local
 * multiplayer card handler on the GameLogic object.
 */
using System;
using Boardgame;
using Boardgame.Cards;
using Boardgame.SerializableEvents;
using Boardgame.Testing;
using Fidelity.Singleton;
using Fidelity.UnityMisc;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuState : GameState
{
    private GameStateMachine gsm;

    /// <summary>
    /// True only after Enter passes the test and tutorial redirects, and false again in Exit.
    /// </summary>
    private bool allowSetTimescaleToZero;

    public override GameStates GameStateID => GameStates.MenuState;

    public override bool AllowSetTimescaleToZero => allowSetTimescaleToZero;

    public override bool AllowedTransitionTo(GameState toState)
    {
        if (!(toState is JoiningGameState) && !(toState is CreatingGameState) && !(toState is MatchMakingState) && !(toState is LoadBrainTestState))
        {
            return toState is PVPQuickPlayState;
        }

        return true;
    }

    public override void Enter(GameStateMachine gsm)
    {
        this.gsm = gsm;
        gsm.onEnterGameState?.Invoke(GameStateID);
        gsm.lobby.EnableUserInput();
        if (ShouldShowPVPTutorialSelection())
        {
            gsm.pvpTutorialSelectionPresenter.Show();
        }
        else
        {
            gsm.lobby.Show();
        }

        gsm.reconnectController.Clear();
        SerializableEventQueue.ClearEventQueue();
        // Lobby audio is skipped only when both the non-VR platform flag and the auto-start
        // tutorial flag are set.
        if (!MotherbrainGlobalVars.IsRunningOnNonVRPlatform || !MotherbrainGlobalVars.HasAutoStartTutorial)
        {
            UpdateAudio();
        }

        allowSetTimescaleToZero = false;
        // Any live connection is dropped, so an online create or join that follows starts by
        // connecting.
        if (gsm.networkController.Connected)
        {
            gsm.networkController.Disconnect();
        }

        // A test configuration that is already set goes straight to the test loader. Otherwise the
        // command-line arguments decide, and only a testing client is redirected.
        if (MotherbrainGlobalVars.isRunningBrainTests)
        {
            if (TestSuite.testConfiguration != null)
            {
                gsm.GoToState(gsm.loadBrainTestState);
                return;
            }

            TestConfig testConfig = TestConfig.ParseCommandLineArgs(Environment.GetCommandLineArgs());
            if (testConfig.isTestingClient)
            {
                TestSuite.testConfiguration = testConfig;
                gsm.GoToState(gsm.loadBrainTestState);
                return;
            }
        }

        // The tutorial builds a single-level Onboarding sequence and creates an offline game. It
        // returns before timescale is allowed or the hub is reset.
        if (MotherbrainGlobalVars.HasAutoStartTutorial)
        {
            LevelSequence newSingleLevelSequence = LevelSequenceConfiguration.GetNewSingleLevelSequence("Onboarding");
            gsm.singlePlayerPieces = 0;
            gsm.CreateOfflineGame(newSingleLevelSequence, null, null);
            return;
        }

        allowSetTimescaleToZero = true;
        // Messages flagged for the menu are shown once, for four and eight seconds, and their
        // flags are cleared so they do not show again on the next entry.
        if (GameHub.showKickedMessageInMenu)
        {
            MotherbrainAudio.PlayerKicked();
            GameUI.ShowCameraMessage(string.Format(Singleton<Fidelity.Localization.Locale>.Instance.GetString("Ui/player/connection/kicked"), gsm.playerDataController.GetPlayerNickName()), 4f);
            GameHub.showKickedMessageInMenu = false;
        }

        if (GameHub.showNoTeamChosenMessageInMenu)
        {
            GameUI.ShowCameraMessage(Singleton<Fidelity.Localization.Locale>.Instance.GetString("PVP/player/connection/kickedNoTeamChosen"), 8f);
            GameHub.showNoTeamChosenMessageInMenu = false;
        }

        GameHub.Reset();
        GameHub.SetGameMode(GameHub.GameMode.None);
    }

    private void UpdateAudio()
    {
        MotherbrainAudio.SetCurrentStateToLobby();
        MotherbrainAudio.PlayOnStateEnterMusicAndAmbience(-1);
        MotherbrainAudio.PlayOnStateEnterSound(-1);
    }

    private bool ShouldShowPVPTutorialSelection()
    {
        return false;
    }

    public override void Update(GameStateMachine gsm)
    {
        gsm.cameraMoveAndScaleControl.Tick();
        // A group launched in the lounge starts its adventure once its room code is known: the room of that code is
        // joined, and the first of the group to come hosts it (JoiningGameState.OnJoinRoomFailed).
        if (MotherbrainGlobalVars.HasAutoStartLoadLevelIntent && gsm.playWithFriendsController.CheckState(out string roomCode))
        {
            MotherbrainGlobalVars.HasAutoStartLoadLevelIntent = false;
            gsm.JoinGame(gsm.playWithFriendsController.GetPendingJoinLevelSequence(), roomCode, null, null);
        }
    }

    public override void Exit(GameStateMachine gsm)
    {
        gsm.voiceSettings.ResetVoiceSettings();
        gsm.handMenuController.ResetToggleButtons();
        gsm.playerDataController.ResetPlayerProgressCollector();
        // Both save callbacks only log, so a failed save does not block leaving the menu.
        gsm.playerDataController.SavePlayerDataToStorage(delegate
        {
            Prototyping.RG.Log("Player data saved successfully.");
        }, delegate
        {
            Prototyping.RG.Log("Player data save failed.");
        });
        gsm.lobby.DisableUserInput();
        // Clearing the request here keeps the next state from reading a stale back-to-menu request
        // as a cancel.
        gsm.goBackToMenuState = false;
        allowSetTimescaleToZero = false;
        NetworkIDController.Init();
        GameHub.Reset();
        UnityEngine.Object.Destroy(Find.ComponentOrCreate<LocalMultiplayerCardHandler>(GameObject.Find("/GameLogic")));
    }
}
