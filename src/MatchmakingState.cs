/*
 * Connects to the lobby to gather room codes. On the first room-code update it hands the
 * matchmaking controller to a new JoiningGameState. Enter configures the controller from the
 * machine's matchmaking settings and subscribes before connecting. Exit unsubscribes, and disposes
 * the controller unless it was handed on.
 */
using System.Collections.Generic;
using Boardgame;
using Boardgame.Networking;
using Photon.Pun;
using Photon.Realtime;

public class MatchMakingState : GameState
{
    private GameStateMachine gsm;

    private bool canGoBackToMenu;

    private MatchmakingController matchmakingController;

    private LobbyMatchmakingController LobbyMatchmakingController => matchmakingController.LobbyMatchmakingController;

    /// <summary>
    /// Set to false once the controller is passed to JoiningGameState, whose Exit then disposes it;
    /// otherwise Exit here disposes it.
    /// </summary>
    private bool shouldDisposeMatchmakingController = true;

    public MatchMakingState(MatchmakingController matchmakingController)
    {
        this.matchmakingController = matchmakingController;
    }

    public override void Enter(GameStateMachine gsm)
    {
        this.gsm = gsm;
        gsm.networkController.IsOfflineMode = false;
        // Clearing the explicit code makes JoiningGameState.JoinRoom use the matchmaking codes.
        gsm.joinRoomCode = "";
        canGoBackToMenu = true;
        // PVP matchmaking passes only the team-select state as allowed; other game types pass
        // null. Results are shuffled.
        LobbyMatchmakingController.SetConfiguration(new LobbyMatchmakingController.Configuration
        {
            matchMakingGameType = gsm.matchMakingGameType,
            matchMakeAnyGame = gsm.matchMakeAnyGame,
            shuffleResults = true,
            allowedGameStates = ((gsm.matchMakingGameType == LevelSequence.GameType.PVP) ? new List<GameStates> { GameStates.TeamSelect } : null)
        });
        LobbyMatchmakingController.OnRoomCodesUpdated += OnMatchmakingRoomCodesUpdated;
        LobbyMatchmakingController.ConnectToLobby();
    }

    public override void Exit(GameStateMachine gsm)
    {
        LobbyMatchmakingController.OnRoomCodesUpdated -= OnMatchmakingRoomCodesUpdated;
        if (shouldDisposeMatchmakingController)
        {
            matchmakingController.Dispose();
        }
    }

    private void OnMatchmakingRoomCodesUpdated()
    {
        // Clearing the flag stops Update and OnDisconnected from going to the menu during the
        // hand-over.
        canGoBackToMenu = false;
        shouldDisposeMatchmakingController = false;
        gsm.GoToState(new JoiningGameState(matchmakingController));
    }

    public override void Update(GameStateMachine gsm)
    {
        gsm.cameraMoveAndScaleControl.Tick();
        gsm.serializableEventQueue.Tick();
        if (gsm.goBackToMenuState && canGoBackToMenu)
        {
            gsm.lobby.HideMenu();
            gsm.GoToState(gsm.menuState);
        }
    }

    public override bool AllowedTransitionTo(GameState toState)
    {
        if (!(toState is MenuState) && !(toState is CreatingGameState))
        {
            return toState is JoiningGameState;
        }

        return true;
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        // Only before the hand-over does a disconnect fire and clear the failure callbacks, clear
        // the room code and return to the menu.
        if (canGoBackToMenu)
        {
            canGoBackToMenu = false;
            gsm.onCreateGameFailure?.Invoke();
            gsm.onJoinedRoomFailure?.Invoke(0);
            gsm.onCreateGameFailure = null;
            gsm.onJoinedRoomFailure = null;
            gsm.joinRoomCode = "";
            gsm.GoToState(gsm.menuState);
        }
    }
}
