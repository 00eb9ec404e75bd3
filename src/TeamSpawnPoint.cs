/*
 * Tags a scene position with a team and draws a 0.25-radius wire gizmo there.
 */
using Boardgame.BoardEntities;
using UnityEngine;

public class TeamSpawnPoint : MonoBehaviour
{
    public Team team;

    private void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position, 0.25f);
    }
}
