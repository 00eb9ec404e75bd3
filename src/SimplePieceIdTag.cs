/*
 * Exposes a serialized board piece id through the read-only Id, tagging an object with a piece.
 */
using UnityEngine;
using DataKeys;

public class SimplePieceIdTag : MonoBehaviour
{
    [SerializeField]
    private BoardPieceId id;

    public BoardPieceId Id => id;
}
