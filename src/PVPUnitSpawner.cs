/*
 * Marks a team's width-by-height block of spawn tiles and lists the tiles a piece could occupy.
 */
using System.Collections.Generic;
using UnityEngine;
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.Data;


public class PVPUnitSpawner : MonoBehaviour
{
    public Boardgame.BoardEntities.Team team;
    public int width = 1;
    public int height = 1;
    [Header("Desktop Camera Position")]
    public Boardgame.Data.IntPoint2D focusTile;
    public float yawAngle;
    public float distance;

    private static readonly Vector3 offsetVectorForRoundingBias = new Vector3(0.001f, 0, 0.001f);

    public List<Boardgame.Data.IntPoint2D> GetAllSpawnPoints(BoardModel boardModel)
    {
        var allSpawnPoints = new List<Boardgame.Data.IntPoint2D>();

        // A 0.001 nudge in x and z moves the position off exact tile edges before it is converted
        // to a tile.
        var startPos = transform.position + offsetVectorForRoundingBias;
        var x = boardModel.GetTileCoordinatesAtLocalPos(startPos);

        for (int i = 0; i < width; i++)
        {
            for (int j = 0; j < height; j++)
            {
                var pos = x + new IntPoint2D(i, j);
                // Keeps only tiles that CanPieceMoveToPosition accepts for a one-tile rect; for
                // example, width 2 and height 3 checks six tiles from the corner.
                if (boardModel.CanPieceMoveToPosition(new TileRect(pos), null, false, true))
                {
                    allSpawnPoints.Add(pos);
                }
            }
        }


        return allSpawnPoints;
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = TeamData.GetColor(team);
        var scale = new Vector3(width, 1, height);
        // The box starts at the spawner and spans width by height; centred 0.5 below it, its
        // 1-unit height covers y - 1 to y.
        Gizmos.DrawWireCube(transform.position + new Vector3(0, -0.5f, 0) + scale / 2.0f, scale);
    }
}
