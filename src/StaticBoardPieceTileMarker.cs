/*
 * Shows the object's position as a 0.25-unit wire sphere gizmo in editor views.
 */
using UnityEngine;
using Boardgame;

public class StaticBoardPieceTileMarker : MonoBehaviour
{
    void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position, 0.25f);
    }
}
