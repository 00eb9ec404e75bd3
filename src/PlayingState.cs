/*
 * Runs an active match. On entry it checks the connection, sets the FFR level to High, starts
 * level audio, and records the floor and scene. In PVP it also hooks the turn timer. Each frame
 * ticks the event queue and the hand, menu and HUD controllers; in PVP it also handles team-chat
 * toggles, turn-time warnings and AI behaviour. Other players joining or leaving, master-client
 * changes and disconnects become avatar setup, queued events or a move toward reconnect. Exit
 * removes the PVP timer hook and team chat, lowers the FFR level and hides the hand menu and
 * cards.
 */
using Boardgame;
using Boardgame.Networking;
using Boardgame.Rendering;
using Boardgame.SerializableEvents;
using Boardgame.Testing;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

public class PlayingState : GameState
{
    private GameStateMachine gsm;

    private bool playedTurnTimeRunningOutWarning1;

    private bool playedTurnTimeRunningOutWarning2;

    public override GameStates GameStateID => GameStates.PlayingState;

    public override bool AllowedTransitionTo(GameState toState)
    {
        // Returns true for the menu, post-game, playing, shopping, team-select, reconnect and PVP
        // post-game states, and false for any other target.
        if (!(toState is MenuState) && !(toState is PostGameState) && !(toState is PlayingState) && !(toState is ShoppingState) && !(toState is TeamSelectState) && !(toState is ReconnectState))
        {
            return toState is PvpPostGameState;
        }

        return true;
    }

    /// <summary>
    /// Brain tests keep time running; every other run lets the machine set timescale to zero.
    /// </summary>
    public override bool AllowSetTimescaleToZero
    {
        get
        {
            if (MotherbrainGlobalVars.isRunningBrainTests)
            {
                return false;
            }

            return true;
        }
    }

    public override void Enter(GameStateMachine gsm)
    {
        // Cleared first, so even an entry without a connection drops the group launch intent.
        MotherbrainGlobalVars.HasAutoStartLoadLevelIntent = false;
        this.gsm = gsm;
        // Exit unsubscribes under the same game-mode check, so subscribe and unsubscribe stay
        // paired only while the mode is unchanged.
        if (GameHub.GetGameMode == GameHub.GameMode.PVP)
        {
            gsm.turnTimerController.TimerExpired += OnTurnTimerExpired;
            playedTurnTimeRunningOutWarning1 = false;
            playedTurnTimeRunningOutWarning2 = false;
        }

        gsm.onEnterGameState?.Invoke(GameStateID);
        // Without a connection, reconnect handling starts before any audio, floor or server update
        // runs.
        if (!gsm.networkController.Connected)
        {
            SerializableEventQueue.DisconnectLocalPlayer(Boardgame.BoardgameActions.BoardgameActionOnLocalPlayerDisconnect.DisconnectContext.ReconnectState);
            return;
        }

        gsm.ffrController.SetFFRLevel(FFRLevel.High);
        UpdateAudio();
        gsm.currentFloorIndex = gsm.levelManager.CurrentFloorIndex();
        gsm.currentSceneName = gsm.levelManager.GetCurrentLevelObject().levelDefinition.sceneName;
        MotherTracker.motherTrackerData.floorIndex = gsm.currentFloorIndex;
        gsm.UpdateServerProperties();
        // The first-game preference is written for every game except onboarding, and saved at
        // once.
        if (!GameHub.IsOnboarding)
        {
            PlayerPrefs.SetInt("FirstGamePlayed", 1);
            PlayerPrefs.Save();
        }
    }

    private void OnTurnTimerExpired()
    {
        // When time runs out on the local player's turn, a pending dice roll is auto-rolled; with
        // no roll pending, the turn ends. The out-of-time sound plays whether or not it is this
        // player's turn.
        if (gsm.pieceAndTurnController.IsMyTurn())
        {
            if (gsm.diceRollingController.WaitingForDiceRoll)
            {
                gsm.diceRollingController.AutoRoll();
            }
            else
            {
                gsm.pieceAndTurnController.EndLocalPlayerTurn();
            }
        }

        MotherbrainAudio.PVPPlayTurnTimeRanOut(-1);
    }

    private void UpdateAudio()
    {
        int currentLevelIndex = gsm.levelManager.GetLevelSequence().CurrentLevelIndex;
        MotherbrainAudio.SetCurrentAdventureConfig(GameHub.GameType);
        MotherbrainAudio.UpdateCurrentState(currentLevelIndex);
        // The music argument is the level index plus PlayerHub's current room code; for example,
        // index 2 and code 40 give 42.
        MotherbrainAudio.PlayOnStateEnterMusicAndAmbience(currentLevelIndex + PlayerHub.GetCurrentRoomCode());
    }

    public override void Update(GameStateMachine gsm)
    {
        gsm.serializableEventQueue.Tick();
        gsm.cardHandController.Tick();
        gsm.handMenuController.Tick();
        gsm.hudController?.Tick();
        if (GameHub.GetGameMode == GameHub.GameMode.PVP)
        {
            if (Prototyping.RG.Input.GetButton(Prototyping.Button.Y, Prototyping.ButtonPhase.Began))
            {
                gsm.serializableEventQueue.SendEventRequest(SerializableEvent.CreateEnablePVPTeamChat(!gsm.voiceSettings.IsPlayerInTeamChat(), PlayerHub.GetPlayerTeam(PlayerHub.MyPlayerID)));
            }

            gsm.turnTimerController.Tick();
            // Both warning flags reset while time left is above the first threshold, so each turn
            // can play them again. With thresholds of 10 and 5, time 12 resets the flags, 10 plays
            // the first warning once, and 5 plays the second once.
            if (gsm.turnTimerController.TimeLeft > PVPGameConfiguration.Instance.TurnTimeRunningOutWarning1)
            {
                playedTurnTimeRunningOutWarning1 = false;
                playedTurnTimeRunningOutWarning2 = false;
            }

            if (gsm.turnTimerController.IsTimerRunning)
            {
                if (!playedTurnTimeRunningOutWarning1 && gsm.turnTimerController.TimeLeft <= PVPGameConfiguration.Instance.TurnTimeRunningOutWarning1)
                {
                    playedTurnTimeRunningOutWarning1 = true;
                    MotherbrainAudio.PVPPlayTurnTimeRunningOutWarning1(-1);
                }

                if (!playedTurnTimeRunningOutWarning2 && gsm.turnTimerController.TimeLeft <= PVPGameConfiguration.Instance.TurnTimeRunningOutWarning2)
                {
                    MotherbrainAudio.PVPPlayTurnTimeRunningOutWarning2(-1);
                    playedTurnTimeRunningOutWarning2 = true;
                }
            }

            gsm.RoomSession.PlayerAIBehaviourController?.Tick();
        }

        // Camera move-and-scale ticks only when the non-VR platform flag is off; the other states
        // tick it every frame.
        if (!MotherbrainGlobalVars.IsRunningOnNonVRPlatform)
        {
            gsm.cameraMoveAndScaleControl.Tick();
        }
    }

    public override void OnOtherPlayerJoinedGame(PlayerId newPlayerID, int playerSlot)
    {
        gsm.avatars.SetupAvatarsForNewPlayer(newPlayerID, playerSlot);
    }

    public override void OnOtherPlayerLeftGame(PlayerId playerID, int playerSlot)
    {
        Prototyping.RG.Log("Connection", $"Other player {playerID} with slot {playerSlot} left the game");
        // A player who leaves is turned into a queued disconnect event with the play-state
        // context.
        SerializableEvent serializableEvent = SerializableEvent.CreateOnOtherPlayerDisconnect(Boardgame.BoardgameActions.BoardgameActionOnOtherPlayerDisconnect.DisconnectState.PlayState, playerID);
        gsm.serializableEventQueue.SendEventRequest(serializableEvent);
    }

    public override void OnMasterClientChanged(NetworkPlayer newMasterClient)
    {
        // Only marks the queue as awaiting master-client recovery; no state change happens here.
        gsm.serializableEventQueue.masterClientAwaitingRecovery = true;
    }

    public override void Exit(GameStateMachine gsm)
    {
        if (GameHub.GetGameMode == GameHub.GameMode.PVP)
        {
            gsm.turnTimerController.TimerExpired -= OnTurnTimerExpired;
            gsm.turnTimerController.StopTimer(false, true);
            // Leaving team chat and hiding its info restores the default voice room before the
            // next state.
            if (gsm.voiceSettings.IsPlayerInTeamChat())
            {
                gsm.voiceSettings.GoToDefaultChatRoom();
            }

            GameUI.ShowTeamChatInfo(show: false);
            gsm.avatars.ShowHands(show: true);
        }

        gsm.handMenuController.HideHandMenu();
        gsm.ffrController.SetFFRLevel(FFRLevel.Low);
        gsm.cardHandController.HideCardHandAndCardInHand();
    }

    public override void OnDisconnected(DisconnectCause disconnectCause)
    {
        // The end of the game is tracked as a disconnect, with the dead and total player-piece
        // counts, before reconnect handling starts.
        MotherTracker.TrackEndOfGame(gsm.pieceAndTurnController.GetDeadPlayerPieces().Count, gsm.pieceAndTurnController.GetPlayerPieces().Count, MotherTracker.EndOfGameContext.Disconnect, disconnectCause);
        SerializableEventQueue.DisconnectLocalPlayer(Boardgame.BoardgameActions.BoardgameActionOnLocalPlayerDisconnect.DisconnectContext.ReconnectState);
    }
}
