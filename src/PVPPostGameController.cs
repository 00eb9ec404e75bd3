/*
 * Drives the screen shown after a PVP match: it feeds match stats to a view, turns them into
 * podium entries and answers the view's play-again and exit buttons. The constructor wires the
 * view callbacks and initializes the view. Show resets state and displays it, SetStats fills it,
 * and Hide unloads the match scene. A play-again click sends one PlayAgain request per showing,
 * guarded by hasRequestedToStartGame, which Show, Hide, ShowPlayAgainButton and exit all reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.Networking;
using Boardgame.SerializableEvents;
using Prototyping;
using UnityEngine.SceneManagement;

public class PVPPostGameController
{
    private readonly PVPPostGameViewBase view;
    private readonly AvatarController avatarController;
    private readonly SerializableEventQueue serializableEventQueue;
    private readonly INetworkController networkController;
    private Boardgame.GameContext _gameContext;
    private string sceneName;
    /// <summary>
    /// True once this client has sent its play-again request, so repeated clicks send nothing more
    /// until the flag is reset.
    /// </summary>
    private bool hasRequestedToStartGame;

    public PVPPostGameController(PVPPostGameViewBase view, AvatarController avatarController, SerializableEventQueue serializableEventQueue, INetworkController networkController,Boardgame.GameContext gameContext, string sceneName)
    {
        this.view = view;
        this.avatarController = avatarController;
        this.serializableEventQueue = serializableEventQueue;
        this.networkController = networkController;
        _gameContext = gameContext;
        this.sceneName = sceneName;
        view.OnPlayAgainClicked = this.OnPlayAgainClicked;
        view.OnClickedExit = this.OnClickedExit;
        view.Init();

    }

    public void Show()
    {
        hasRequestedToStartGame = false;
        avatarController.ResetAvatarPositionRotationScaleTilt(PlayerHub.MyPlayerSlot, true);
        // Only the master client gets the play-again button; in PVPPostGameView, other clients see
        // the waiting-for-host text instead.
        view.ShowPlayAgainButton(networkController.IsMasterClient);
        view.Show();
        view.AnimatePodiums();
    }

    public void Hide()
    {
        hasRequestedToStartGame = false;
        UnloadLevel();
    }

    public void ShowPlayAgainButton(bool show)
    {
        hasRequestedToStartGame = false;
        view.ShowPlayAgainButton(show);
    }

    private void OnPlayAgainClicked()
    {
        if (!hasRequestedToStartGame)
        {
            hasRequestedToStartGame = true;
            // This is what has to be done by all clients so that the master client knows that
            // everyone wants to start the game over again.
            serializableEventQueue.SendEventRequest(SerializableEvent.CreatePlayAgain());
        }
    }
    private void UnloadLevel()
    {
        // Scans the loaded scenes for sceneName; if none is loaded, the method does nothing.
        bool found = false;
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            var scene = SceneManager.GetSceneAt(i);
            if (scene.name == sceneName && scene.isLoaded)
            {
                found = true;
                break;
            }
        }

        if (found)
        {
            var wasMySceneCurrent = _gameContext.gameStateMachine.levelManager.currentlyLoadedScene == sceneName;
            // After a play again the next level is loaded already and the board state is its own: only the scene goes.
            if (!wasMySceneCurrent)
            {
                MotherbrainSceneUtil.UnloadScene(sceneName);
                return;
            }

            //unload pvp handling
            _gameContext.gameStateMachine.levelManager.UnloadLevel(sceneName, () =>
            {
                // Runs after the level manager finishes unloading and points the state machine's
                // current scene back to BasementFloor.
                if (wasMySceneCurrent)
                {
                    _gameContext.gameStateMachine.currentSceneName = "BasementFloor";
                }
            });
        }
    }

    private void OnClickedExit()
    {
        hasRequestedToStartGame = false;
        // Exiting goes through the static disconnect path with the menu-state context, after the
        // play-again flag is cleared.
        SerializableEventQueue.DisconnectLocalPlayer(Boardgame.BoardgameActions.BoardgameActionOnLocalPlayerDisconnect.DisconnectContext.MenuState);
    }

    public void SetStats(PVPPostGameStats stats)
    {
        view.SetStats(stats);
        var podiumInfos = GetPodiumInfos(stats);
        view.UpdatePodiums(podiumInfos);
        view.UpdateTeamWins(stats.team1Wins, stats.team2Wins);
    }

    public static int GetPodiumSlotForPiece(Team team, int indexInTeam)
    {
        // Team one uses podium slots 0–1 and any other team uses 2–3; for example, team two with
        // index 1 gives slot 3.
        var offset = team == Team.One ? 0 : 2;
        return offset + indexInTeam;
    }

    private static List<WinScreenPodium.PodiumInfo> GetPodiumInfos(PVPPostGameStats stats)
    {
        var result = new List<WinScreenPodium.PodiumInfo>();

        // Builds one podium entry per piece of every player. A player whose team is None is only
        // logged, still gets entries, and lands in the 2–3 slot range.
        foreach (var player in stats.players)
        {
            if (player.team == Team.None)
            {
                RG.LogError($"Unexpected team for player {player.playerAccountID}. Should not be None.");
            }

            foreach (var piece in player.pieces)
            {
                var pieceID = piece.pieceId;
                // The player id comes from the first PlayerHub player with the same account id,
                // falling back to PlayerId.Invalid when none matches.
                result.Add(new WinScreenPodium.PodiumInfo()
                {
                    podiumSlot = GetPodiumSlotForPiece(player.team, piece.indexInTeam),
                    gameWasWon = stats.winningTeam == player.team,
                    prefab = BoardPieceRegistry.Instance.GetPrefab(pieceID),
                    pieceId = pieceID,
                    pieceName = player.nickName,
                    playerColor = TeamData.GetColor(player.team),
                    playerName = player.nickName,
                    playerID = PlayerHub.Players
                        .FirstOrDefault(p => p.AccountId == player.playerAccountID)?.PlayerId
                        ?? PlayerId.Invalid
                });
            }
        }

        // Disclosure for team 1
        // Fill in any missing podium slots on team 1 up to 2 with disclosures (hidden podiums)
        var playersOnTeam1 = PlayerHub.GetPlayersInTeam(Team.One);
        // Piece counts for padding come from PlayerHub's current players and board pieces, not
        // from the stats passed in.
        var team1Pieces = playersOnTeam1.SelectMany(PlayerHub.GetPlayerBoardPieces);
        var team1NumPieces = team1Pieces.Count();
        var podiumsPerTeam = 2;
        // With 1 piece this is 2 - 1 = 1 hidden entry; with 2 or more pieces it is zero or
        // negative, and no padding is added.
        var team1PaddingCount = podiumsPerTeam - team1NumPieces;
        // The Count < 4 test caps the list at four entries, one per podium slot 0–3.
        for (int i = 0; i < team1PaddingCount && result.Count < 4; ++i)
        {
            result.Insert(0, new WinScreenPodium.PodiumInfo() { isHidden = true }); // Team 1 is always on podium indices 0 and 1
        }

        // Disclosure for team 2
        // Fill in any missing podium slots on team 2 up to 2 with disclosures
        var playersOnTeam2 = PlayerHub.GetPlayersInTeam(Team.Two);
        var team2Pieces = playersOnTeam2.SelectMany(PlayerHub.GetPlayerBoardPieces);
        var team2NumPieces = team2Pieces.Count();
        // For example, one team-two piece gives padding 1, and the hidden entry takes slot 2 + 1 +
        // 0 = 3.
        var team2PaddingCount = podiumsPerTeam - team2NumPieces;
        for (int i = 0; i < team2PaddingCount && result.Count < 4; ++i)
        {
            // Hidden entries at team two's free podium slots, so the view hides those podiums.
            result.Add(new WinScreenPodium.PodiumInfo() { isHidden = true, podiumSlot = GetPodiumSlotForPiece(Team.Two, team2NumPieces + i) }); // Team 2 is always on podium indices 2 and 3
        }

        return result;
    }

    /// <summary>
    /// Match results handed to SetStats: the teams, per-player info, the winner, each team's win
    /// count and whether the match ran out of rounds. PVPPostGameView treats a winner of None as a
    /// draw and uses ranOutOfRounds to pick the reason text.
    /// </summary>
    public struct PVPPostGameStats
    {
        public Team myTeam;
        public List<PVPSession.PlayerInfo> players;
        public Team winningTeam;
        public int team1Wins;
        public int team2Wins;
        public bool ranOutOfRounds;
    }
}
