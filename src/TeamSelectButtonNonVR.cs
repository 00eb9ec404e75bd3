using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// One team column in the lobby; its name signs act as a fixed pool of slots.
/// </summary>
public class TeamSelectButtonNonVR : MonoBehaviour
{
    public Boardgame.BoardEntities.Team team;

    public List<TextMeshProUGUI> playerNameSigns;

    public void AddPlayer(string name, bool isMe)
    {
        // Fills the first inactive sign in list order. If every sign is already active, the name
        // is silently dropped.
        foreach (var sign in playerNameSigns)
        {
            // This uses activeSelf, so a sign's own state decides whether it is free, even when a
            // parent is inactive.
            if (!sign.gameObject.activeSelf)
            {
                // Set color yellow if this is us
                if (isMe)
                {
                    sign.color = Color.yellow;
                }
                else
                {
                    sign.color = Color.white;
                }

                sign.text = name;
                sign.gameObject.SetActive(true);
                return;
            }
        }
    }
}
