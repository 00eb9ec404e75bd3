/*
 * Holds public fields for a gizmo's radius, fill and line colours, world position and connected
 * pieces.
 */
using Boardgame.BoardEntities;
using UnityEngine;

public class AIDirectorPlayerBlobGizmo : MonoBehaviour
{
    public float GizmoRadius;
    public Color GizmoColor, GizmoLineColor;
    public Vector3 worldPosition;
    public Piece[] connectedNodes;
}
