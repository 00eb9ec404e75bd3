/*
 * Draws a two-team tug-of-war score bar each frame from the PvP session's game stats. Both team
 * panels share one horizontal split point, the leading team gets a "+difference" label, and the
 * round counter is refreshed. Team colours are read once on wake from the PvP configuration
 * singleton. Nothing is updated while there is no room session or PvP session.
 */
using Boardgame.Ui;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Boardgame.NonVR.Ui
{
	public class NonVRPVPScoreBoard : MonoBehaviour
	{
		#region Members

		public GameContext GameContext;

		[SerializeField]
		private TextMeshProUGUI roundsLeftText;

		[SerializeField]
		private RectTransform team1RectTransform;

		[SerializeField]
		private RectTransform team2RectTransform;

		[SerializeField]
		private Image team1BackgroundImage;

		[SerializeField]
		private Image team2BackgroundImage;

		[SerializeField]
		private TMP_Text team1DamageText;

		[SerializeField]
		private TMP_Text team2DamageText;

		#endregion

		private void Awake()
		{
			team1BackgroundImage.color = PVPGameConfiguration.Instance.Team1Color;
			team2BackgroundImage.color = PVPGameConfiguration.Instance.Team2Color;
		}

		private void Update()
		{
			var session = GameContext.gameStateMachine.RoomSession?.PvpSession;

			if (session == null)
				return;

			var stats = session.GameStats;

			// Only the strictly leading team shows its lead. On a tie both labels are hidden, and
			// the trailing team's text holds a negative difference that stays hidden.
			bool team1DamageEnabled = stats.TeamTwoScore < stats.TeamOneScore;
			bool team2DamageEnabled = stats.TeamOneScore < stats.TeamTwoScore;

			float filledAreaProportion = 1f / 2f;

			team1DamageText.text = $"+ {stats.TeamOneScore - stats.TeamTwoScore}";
			team2DamageText.text = $"+ {stats.TeamTwoScore - stats.TeamOneScore}";

			team1DamageText.enabled = team1DamageEnabled;
			team2DamageText.enabled = team2DamageEnabled;

			// Five phantom points per side damp the split so early scores do not push it to an
			// edge. With a score of 3 to 1 the split is (3+5)/(4+10) = 0.571, and at 0 to 0 it is
			// 5/10 = 0.5.
			int virtualScore = 5;

			int totalScore = stats.TeamTwoScore + stats.TeamOneScore;

			if (totalScore + virtualScore > 0)
			{
				filledAreaProportion =
					(stats.TeamOneScore + (float)virtualScore) / (totalScore + (2f * virtualScore));
			}

			// Team 1 fills from the left edge to the split and team 2 from the split to the right
			// edge, so together they always cover the full width.
			team1RectTransform.anchorMin = Vector2.zero;
			team1RectTransform.anchorMax = new Vector2(filledAreaProportion, 1f);

			team2RectTransform.anchorMin = new Vector2(filledAreaProportion, 0f);
			team2RectTransform.anchorMax = Vector2.one;

			roundsLeftText.text =
				$"ROUND {GameContext.pieceAndTurnController.CurrentRound}/{PVPGameConfiguration.Instance.NumberOfRounds}";
		}
	}
}
