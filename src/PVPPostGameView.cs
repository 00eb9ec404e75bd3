/*
 * Renders the post-game screen: per-team win and lose banners, header and reason texts, win
 * counts, a title gradient chosen by the winner, and one podium object per slot. Init forwards its
 * two buttons to the base class actions and places the object. SetStats records the winner, which
 * AnimatePodiums later uses to tween the two podiums.
 */
using System.Collections.Generic;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.NonVR.Ui;
using Fidelity.Localization;
using Prototyping;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;

public class PVPPostGameView : PVPPostGameViewBase
{
	public LocalizedText headerText;
	public LocalizedText reasonText;
	public ClickableButton playAgainButton;
	public ClickableButton exitButton;
	[SerializeField] private TextMeshPro waitingForHostText;
	public TextMeshPro team1Stats;
	public TextMeshPro team2Stats;
	[SerializeField] List<WinScreenPodium> podiums;
	[SerializeField] private TextMeshPro postGameTitleText;
	[SerializeField] private Material[] bannerMaterials;
	public LocalizedText team1Wins;
	public LocalizedText team2Wins;

	[SerializeField] private GameObject team1WinBanner;
	[SerializeField] private GameObject team1LoseBanner;
	[SerializeField] private GameObject team2WinBanner;
	[SerializeField] private GameObject team2LoseBanner;

	[SerializeField] private TMP_ColorGradient[] colorGradientPresets;

	[SerializeField] private Vector3 gameObjectPosition;

	public override void Init()
	{
		// The lambdas read the OnPlayAgainClicked and OnClickedExit fields at click time, so those
		// actions can be assigned before or after Init.
		playAgainButton.clickCallback = () =>
		{
			this.OnPlayAgainClicked();
		};
		exitButton.clickCallback = () =>
		{
			this.OnClickedExit();
		};
		this.gameObject.transform.localPosition = gameObjectPosition;
	}

	public override void Hide()
	{
		gameObject.SetActive(false);
	}

	[SerializeField] private GameObject podium1;
	[SerializeField] private GameObject podium2;
	[SerializeField] private float yWin;
	[SerializeField] private float yLose;

	public Team winningTeam;

	/// <summary>
	/// Moves the winning side's podium by yWin and the other by yLose, linearly over 2 seconds from
	/// their current positions; on a draw neither moves. Each call offsets them again from wherever
	/// they are.
	/// </summary>
	public override void AnimatePodiums()
	{
		if (winningTeam == Team.One)
		{
			Vector3 newWinningPosition = new Vector3(podium1.transform.position.x, podium1.transform.position.y + yWin, podium1.transform.position.z);
			Vector3 newLosingPosition = new Vector3(podium2.transform.position.x, podium2.transform.position.y + yLose, podium2.transform.position.z);
			LeanTween.move(podium1, newWinningPosition, 2.0f).setEase(LeanTweenType.linear);
			LeanTween.move(podium2, newLosingPosition, 2.0f).setEase(LeanTweenType.linear);
		}
		else if (winningTeam == Team.Two)
		{
			Vector3 newWinningPosition = new Vector3(podium2.transform.position.x, podium2.transform.position.y + yWin, podium2.transform.position.z);
			Vector3 newLosingPosition = new Vector3(podium1.transform.position.x, podium1.transform.position.y + yLose, podium1.transform.position.z);
			LeanTween.move(podium2, newWinningPosition, 2.0f).setEase(LeanTweenType.linear);
			LeanTween.move(podium1, newLosingPosition, 2.0f).setEase(LeanTweenType.linear);
		}
	}

	public void RotateTowardsCamera()
	{
		var mainCameraPosition = RG.ActiveCamera.transform.position;
		var directionToCamera = (mainCameraPosition - transform.position);
		// Zeroing y keeps the turn to yaw only. Forward is then set away from the camera, so the
		// camera sits on the object's back side.
		directionToCamera.y = 0;

		transform.forward = -directionToCamera;
	}

	public override void UpdatePodiums(List<WinScreenPodium.PodiumInfo> podiumInfos)
    {
		foreach (var podiumInfo in podiumInfos)
        {
			// podiumSlot indexes the serialized podiums list directly, so it must be below the
			// list's count; hidden entries switch that podium off.
			var podium = podiums[podiumInfo.podiumSlot];
			podium.gameObject.SetActive(!podiumInfo.isHidden);

			if (!podiumInfo.isHidden)
				podium.SetupPodium(podiumInfo);
        }
    }

	public override void UpdateTeamWins(int team1, int team2)
    {
		team1Wins.SetTemplateArgument(0, team1);
		team2Wins.SetTemplateArgument(0, team2);
    }

	public override void SetStats(PVPPostGameController.PVPPostGameStats stats)
	{
		this.winningTeam = stats.winningTeam;

		// The gradient array is indexed by the Team value, so it needs an entry for every value,
		// None included.
		postGameTitleText.colorGradientPreset = this.colorGradientPresets[(int)stats.winningTeam];

		// On a draw the banners are left as they were, and both the localized and raw reason text
		// are cleared.
		if (stats.winningTeam == Team.None)
        {
			headerText.ShowString("PVP/postGame/draw");
			reasonText.ShowString(string.Empty);
			reasonText.ShowRawText(string.Empty);
			return;
        }

		// True exactly when team one won; myTeam is not consulted.
		bool localTeamWins = stats.winningTeam == Team.One;

		team1WinBanner.SetActive(localTeamWins);
		team2LoseBanner.SetActive(localTeamWins);
		team2WinBanner.SetActive(!localTeamWins);
		team1LoseBanner.SetActive(!localTeamWins);

		headerText.ShowString(localTeamWins  ? "PVP/postGame/titleTeam1" : "PVP/postGame/titleTeam2");

		// A true ranOutOfRounds picks the damage reason; otherwise the elimination reason is
		// shown.
		reasonText.ShowString(stats.ranOutOfRounds ? "PVP/postGame/winReason/damage"
			: "PVP/postGame/winReason/elimination");
	}

	public override void Show()
	{
		// Turns to the camera before activating, so the first visible frame already faces it.
		RotateTowardsCamera();
		gameObject.SetActive(true);
	}

	public override void ShowPlayAgainButton(bool show)
	{
		// The play-again button and the waiting-for-host text are always shown opposite each
		// other.
		playAgainButton.gameObject.SetActive(show);
		waitingForHostText.gameObject.SetActive(!show);
	}
}
