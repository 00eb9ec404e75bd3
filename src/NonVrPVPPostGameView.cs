/*
 * Fills the post-match screen of a team match: a result header, each team's player names and win
 * counts, and either the play-again button or the waiting message. Show and Hide only switch the
 * global canvas state, and Init routes both buttons to the base class events.
 */
using System.Collections.Generic;
using Boardgame.NonVR.Ui;
using TMPro;
using UnityEngine;

public class NonVrPVPPostGameView : PVPPostGameViewBase
{
    [SerializeField]
    private NonVrButton leaveGame;

    [SerializeField]
    private NonVrButton playAgain;

    [SerializeField]
    private TextMeshProUGUI waitingForHostText;

    [SerializeField]
    private TextMeshProUGUI headerText;

    [SerializeField]
    private TextMeshProUGUI team1Stats;

    [SerializeField]
    private TextMeshProUGUI team2Stats;

    public override void Hide()
    {
        GlobalCanvasSystem.SetState(NonVrCanvasState.Loading);
    }

    public override void Init()
    {
        // The lambdas read the events when the button is clicked, not when they are bound.
        playAgain.clickCallback = () => { OnPlayAgainClicked.Invoke(); };
        leaveGame.clickCallback = () => { OnClickedExit.Invoke(); };
    }

    public override void UpdatePodiums(List<WinScreenPodium.PodiumInfo> podiumInfos)
    {
        
    }

    public override void AnimatePodiums()
    {
        
    }

    public override void SetStats(PVPPostGameController.PVPPostGameStats stats)
    {
        // A winning team of None means a draw, and this is checked before the winner is compared
        // with the local team.
        if (stats.winningTeam == Boardgame.BoardEntities.Team.None)
        {
            headerText.text = "Draw!";
        }
        else if (stats.myTeam == stats.winningTeam)
        {
            headerText.text = "Victory!";
        }
        else
        {
            headerText.text = "Defeat..";
        }

        if (stats.ranOutOfRounds)
        {
            // The round-limit note goes in front of the result, which gives for example "\nRan out
            // of rounds\nVictory!".
            headerText.text = headerText.text.Insert(0, "\nRan out of rounds\n");
        }

        string teamOneText = "TEAM ONE \n";
        string teamTwoText = "TEAM TWO \n";
        

        // Names are listed one per line under their team header, and players with no team are left
        // out. Two players named A and B with 3 wins give "TEAM ONE \nA\nB\n\nWins:3".
        foreach (var player in stats.players)
        {
            switch (player.team)
            {
                case Boardgame.BoardEntities.Team.One:
                    teamOneText += player.nickName;
                    teamOneText += "\n";
                    break;
                case Boardgame.BoardEntities.Team.Two:
                    teamTwoText += player.nickName;
                    teamTwoText += "\n";
                    break;
                case Boardgame.BoardEntities.Team.None:
                    break;
            }
        }
        
        teamOneText += "\nWins:" + stats.team1Wins;
        teamTwoText += "\nWins:" + stats.team2Wins;
        
        team1Stats.text = teamOneText;
        team2Stats.text = teamTwoText;
    }

    public override void Show()
    {
        GlobalCanvasSystem.SetState(NonVrCanvasState.PVPPostGame);
    }

    public override void ShowPlayAgainButton(bool show)
    {
        // The play-again button and the waiting text are shown in turn, never together.
        playAgain.gameObject.SetActive(show);
        waitingForHostText.gameObject.SetActive(!show);
    }

    public override void UpdateTeamWins(int team1, int team2)
    {
        
    }
}
