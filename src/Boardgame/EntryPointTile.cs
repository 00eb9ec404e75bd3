/*
 * Marks a board tile either as the spawn point for one of four player slots or as a tile that
 * blocks movement, and reads its placement from the transform.
 */
using Boardgame;
using Boardgame.BoardEntities;
using Data;
using UnityEngine;

namespace Boardgame
{
public class EntryPointTile : MonoBehaviour
{
    /// <summary>
    /// Each spawn value equals its player slot index from 0 to 3, and GetAssignedPlayerSlot relies
    /// on that cast.
    /// </summary>
    public enum TileType
    {
        SpawnPlayer1 = 0,
        SpawnPlayer2 = 1,
        SpawnPlayer3 = 2,
        SpawnPlayer4 = 3,
        BlockMovement // for everyone 
    }
	
    public TileType tileType;

    public bool IsPlayerSpawnPoint()
    {
	    return tileType != TileType.BlockMovement;
    }

    public bool IsBlocker()
    {
	    return tileType == TileType.BlockMovement;
    }

    public int GetAssignedPlayerSlot()
    {
	    return (int) tileType;
    }

    /// <summary>
    /// Local position, so the offset is relative to the parent, unlike the world position from
    /// GetPos.
    /// </summary>
    public float GetYOffset()
    {
	    return transform.localPosition.y;
    }

    public Vector3 GetPos()
    {
	    return transform.position;
    }

    public float GetRotationY()
    {
        return transform.eulerAngles.y;
    }
}
}
