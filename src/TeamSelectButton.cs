/*
 * Fills the first inactive player-name sign under this team button with a player's name, highlight
 * and host crown, then activates it; when every sign is already active, nothing is shown.
 */
using Boardgame.BoardEntities;
using System.Collections.Generic;

public class TeamSelectButton : ClickableButton
{
    public Team team;
    public List<PlayerNameTeamSelect> playerNameSigns;

    public void AddPlayer(string name, bool isMe, bool isMasterClient)
    {
        foreach (var playerName in playerNameSigns)
        {
            if (!playerName.gameObject.activeSelf)
            {
                playerName.SetPlayerNameColorHighlight(isMe);
                playerName.ToggleHostCrown(isMasterClient);
                playerName.gameObject.SetActive(true);
                playerName.SetPlayerNameText(name);
                break;
            }
        }
    }
}
