/*
 * Asset pairing one board piece id with the game object used for it.
 */
using UnityEngine;

public class BoardPieceMapping : ScriptableObject
{
    public DataKeys.BoardPieceId boardPieceId;
    public GameObject asset;
}
