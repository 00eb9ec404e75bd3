/*
 * Each frame this reads the current PVP session stats and redraws four things: the lead icon, the
 * score-margin text, a two-part bar split by score share, and a row of round dots tinted by how
 * many rounds remain. Awake must run first. It spaces the dots evenly, hides the dots beyond the
 * configured round count, and captures the default dot tint that later recoloring restores. Update
 * does nothing until a room session with a PVP session exists.
 */
using System.Collections.Generic;
using Boardgame;
using Boardgame.BoardEntities;
using UnityEngine;

public class PVPScoreBoard : MonoBehaviour
{
    public GameContext GameContext;

    [SerializeField]
    private RectTransform team1RectTransform;
    [SerializeField]
    private RectTransform team2RectTransform;
    [SerializeField]
    private TMPro.TMP_Text team1DamageText;
    [SerializeField]
    private TMPro.TMP_Text team2DamageText;
    [SerializeField]
    private List<GameObject> roundsGameObjects;
    [SerializeField]
    private RectTransform team1LeadIcon;
    [SerializeField]
    private RectTransform team2LeadIcon;
    [SerializeField]
    private Color unlitColor = new Color(0.06f,0.06f,0.06f);
    [SerializeField]
    private Color activeRoundColor = Color.white;

    Color defaultColor;

    void Awake()
    {
        // The gap between the first and last dot is divided by NumberOfRounds - 1. For example,
        // dots at x 0 and 10 with 6 rounds give a spacing of 2.
        float spacing = (roundsGameObjects[roundsGameObjects.Count-1].transform.localPosition.x - roundsGameObjects[0].transform.localPosition.x) / (PVPGameConfiguration.Instance.NumberOfRounds - 1);

        for (int i = 0; i < roundsGameObjects.Count; i++)
        {
            GameObject roundObject = roundsGameObjects[i];
            Vector3 pos = roundObject.transform.localPosition;
            // Each dot is placed relative to the first dot's x, so dot i sits at x0 + spacing * i.
            // With the example above, that gives 0, 2, 4 and so on.
            pos.x = roundsGameObjects[0].transform.localPosition.x + (spacing * i);
            roundObject.transform.localPosition = pos;
        }
        
        for (int i = 1; i <= roundsGameObjects.Count; i++)
        {
            // Here i is 1-based, so the parents of dots with a list index of NumberOfRounds or
            // more are hidden. For example, 8 dots and 5 rounds hide the parents of dots 6 to 8.
            roundsGameObjects[i-1].transform.parent.gameObject.SetActive(i <= PVPGameConfiguration.Instance.NumberOfRounds);
        }

        // The first dot's tint at startup becomes the color for rounds still ahead. It is read
        // here, before UpdateRoundsRemainingDots repaints any material.
        defaultColor = roundsGameObjects[0].GetComponent<MeshRenderer>().material.GetColor("_TintColor");
    }

    // Update is called once per frame
    void Update()
    {
        // Returns early while there is no room session or no PVP session.
        if(GameContext.gameStateMachine.RoomSession?.PvpSession == null) return;
        var stats = GameContext.gameStateMachine.RoomSession.PvpSession.GameStats;

        UpdateTeamLeadIcon(stats);
        UpdateScoreText(stats);
        UpdateScoreBar(stats);
        UpdateRoundsRemainingDots();
    }
    void UpdateTeamLeadIcon( PVPSession.GameSessionStats stats)
    {
        team1LeadIcon.gameObject.SetActive(stats.TeamInLead == Team.One);
        team2LeadIcon.gameObject.SetActive(stats.TeamInLead == Team.Two);
    }

    private void UpdateRoundsRemainingDots()
    {
        // The count includes the current round. For example, 5 rounds during round 2 gives 5 - 2 +
        // 1 = 4. When the game is not running, the count is forced to 0, which paints every dot
        // unlit.
        int numberOfRoundsRemaining = PVPGameConfiguration.Instance.NumberOfRounds - GameContext.pieceAndTurnController.CurrentRound + 1;
        if(GameContext.pieceAndTurnController.GameIsRunning == false)
            numberOfRoundsRemaining = 0;
        // Materials are only recolored when the count changes. Because prevNumLit starts at -1,
        // the first call always paints.
        if (numberOfRoundsRemaining != prevNumLit)
        {
            for(int i = 0; i < roundsGameObjects.Count; i++)
            {
                // Dots at index remaining or higher are unlit, the dot at remaining - 1 gets the
                // active color, and lower dots get the default color. With 4 remaining, dots 0 to
                // 2 are default, dot 3 is active and dots 4 and up are unlit.
                if(i > numberOfRoundsRemaining-1)
                    roundsGameObjects[i].GetComponent<MeshRenderer>().material.SetColor("_TintColor",unlitColor);
                else if (i == numberOfRoundsRemaining-1)
                    roundsGameObjects[i].GetComponent<MeshRenderer>().material.SetColor("_TintColor",activeRoundColor);
                else
                    roundsGameObjects[i].GetComponent<MeshRenderer>().material.SetColor("_TintColor",defaultColor);   
            }
            prevNumLit = numberOfRoundsRemaining;
        }
    }

	/// <summary>
	/// Holds the last count painted by UpdateRoundsRemainingDots. The value -1 matches no real
	/// count, so the first call always paints.
	/// </summary>
	private int prevNumLit = -1;
    void UpdateScoreBar( PVPSession.GameSessionStats stats)
    {
        var percentage = .5f;
        float buffer = 5; // We will offset the percentages to have 5 points of damage in treat as the bascially starting
                            // and not desiparte and not faily large vs small percent bars
        var sum = stats.TeamTwoScore + stats.TeamOneScore;
        // Percentage stays 0.5 only when the combined score is -5 or less. Otherwise each side is
        // padded by the buffer: 0 to 0 gives 5/10 = 0.5, and 10 to 0 gives 15/20 = 0.75.
        if(sum + buffer > 0)
            percentage = (float)(stats.TeamOneScore + buffer) / (sum + (buffer*2));

        // Team one spans from the left edge to the split and team two from the split to the right
        // edge, so together the two bars always fill the full width.
        team1RectTransform.anchorMin = Vector2.zero;
        team1RectTransform.anchorMax = new Vector2(percentage,1f);

        team2RectTransform.anchorMin = new Vector2(percentage,0f);
        team2RectTransform.anchorMax = Vector2.one;
    }


    void UpdateScoreText(PVPSession.GameSessionStats stats)
    {
        // Only the leading team's text is enabled and shows its margin. On a tie both texts are
        // hidden. The trailing team's text is still assigned its negative difference, but it stays
        // hidden.
        bool shouldShowTeam1 = stats.TeamTwoScore < stats.TeamOneScore;
        bool shouldShowTeam2 = stats.TeamOneScore < stats.TeamTwoScore;

        team1DamageText.text = "+ "+(stats.TeamOneScore - stats.TeamTwoScore).ToString();
        team2DamageText.text = "+ "+(stats.TeamTwoScore - stats.TeamOneScore).ToString();

        team1DamageText.enabled = shouldShowTeam1;
        team2DamageText.enabled = shouldShowTeam2;
    }
}
