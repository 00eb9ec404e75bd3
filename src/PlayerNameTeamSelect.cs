/*
 * Drives one player's name entry in team selection: the name text switches between two
 * inspector-set colours on highlight, and the host crown object is shown only for the host.
 */
using Boardgame.BoardEntities;
using TMPro;
using UnityEngine;

public class PlayerNameTeamSelect : MonoBehaviour
{
    [SerializeField] private TMP_Text playerNameText;
    [SerializeField] private Color textColorHighlighted;
    [SerializeField] private Color textColorNotHighlighted;
    [SerializeField] private GameObject hostCrown;

    #region Set player name data

    public void SetPlayerNameColorHighlight(bool isHighlighted)
    {
        if (isHighlighted)
        {
            playerNameText.color = textColorHighlighted;
        }
        else
        {
            playerNameText.color = textColorNotHighlighted;
        }
    }

    public void SetPlayerNameText(string aName)
    {
        playerNameText.text = aName;
    }

    public void ToggleHostCrown(bool isHost)
    {
        hostCrown.SetActive(isHost);
    }

    #endregion
}
