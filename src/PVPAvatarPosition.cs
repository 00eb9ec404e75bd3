/*
 * Shows this team avatar spot in the editor as a team-coloured wire sphere of radius 1.25.
 */
using Boardgame.BoardEntities;
using UnityEngine;

public class PVPAvatarPosition : MonoBehaviour
{
    public Team team;

    private void OnDrawGizmos()
    {
        Gizmos.color = TeamData.GetColor(team);
        Gizmos.DrawWireSphere(transform.position, 1.25f);
    }
}
