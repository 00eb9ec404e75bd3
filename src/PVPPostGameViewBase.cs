/*
 * Defines the view contract that PVPPostGameController talks to. The controller assigns the two
 * Action fields as button handlers, then calls Init and the show, stats, podium, win-count,
 * animation and button methods.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Debug = Prototyping.RG;

public abstract class PVPPostGameViewBase : MonoBehaviour
{
    public Action OnPlayAgainClicked;
    public Action OnClickedExit;

    public abstract void Init();
    public abstract void SetStats(PVPPostGameController.PVPPostGameStats stats);
    public abstract void UpdatePodiums(List<WinScreenPodium.PodiumInfo> podiumInfos);
    public abstract void Show();
    public abstract void Hide();
    public abstract void ShowPlayAgainButton(bool show);
    public abstract void UpdateTeamWins(int team1, int team2);
    public abstract void AnimatePodiums();
}
