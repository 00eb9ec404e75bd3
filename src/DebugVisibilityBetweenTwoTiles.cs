/*
 * Traces a Bresenham line between two tiles of a TileSet and checks, tile by tile, whether height
 * blocks the line of sight. BresLow steps along x for shallow lines and BresHigh steps along y for
 * steep ones. Both visit tiles in increasing order and pass each one to ProcessTileHeight, which
 * computes an effective height, records it in debugTiles and keeps the running maximum. boardMap
 * must be set before either trace runs.
 */
using System.Collections.Generic;
using System.Linq;
using Boardgame;
using Boardgame.Board;
using Boardgame.Data;
using Unity.Mathematics;
using UnityEngine;
using Color = UnityEngine.Color;

public class DebugVisibilityBetweenTwoTiles : MonoBehaviour
{
    public int maxViewDistance = 30;

    [Header("Need a second gameobject as 'to-tile'. Will try to fetch levelConfig by itself")]
    public LevelConfig levelConfig;

    public GameObject otherNode;

    private struct DebugTileData
    {
        public Tile tile;
        public float height;
    }

    /// <summary>
    /// Every ProcessTileHeight call appends to this list, one entry per tile visited.
    /// </summary>
    private List<DebugTileData> debugTiles = new List<DebugTileData>();

    const float CHARACTER_HEIGHT = 1.4f;
    /// <summary>
    /// Tolerance below the viewer height: a non-stair tile blocks sight once its effective height
    /// exceeds viewerHeight minus this value.
    /// </summary>
    const float FLOOR_ALLOWED_YDIFF = .2f;
    const float STAIRS_ADJUSTMENT_HEIGHT = .35f;

    public bool canSeeUphill;
    private float lastTimeCheck;
    private TileSet boardMap;


    void OnDrawGizmos()
    {
    }


    private struct TileResult
    {
        public bool isVisible;
        public int distance;
        public float highestTileAlongPath;
        public bool visionWasBlocked;
    }

    /// <summary>
    /// Expects |dy| &lt;= |dx|. For example, from (0,0) to (3,1) the delta is (3,1), D starts at
    /// -1, and the tiles visited are (0,0), (1,0), (2,1) and (3,1).
    /// </summary>
    private TileResult BresLow(int2 tileA, int2 tileB, float viewerHeight)
    {
        TileResult result = new TileResult
        {
            isVisible = false,
            distance = -1,
            highestTileAlongPath = viewerHeight
        };

        // Swapping makes x increase, so the same tiles are visited whichever end is the viewer.
        if (tileA.x > tileB.x)
        {
            var swap = tileA;
            tileA = tileB;
            tileB = swap;
        }

        int2 delta = tileB - tileA;
        int yi = 1;
        if (delta.y < 0)
        {
            yi = -1;
            delta.y = -delta.y;
        }

        // D is the doubled error term. When it turns positive, the line has drifted half a tile
        // and y steps by yi.
        int D = 2 * delta.y - delta.x;

        int y = tileA.y;
        float highestSoFar = viewerHeight;
        int prevX = tileA.x;
        int prevY = tileA.y;
        bool visionBlocks = false;

        for (int x = tileA.x; x <= tileB.x; x++)
        {
            highestSoFar = ProcessTileHeight(x, y, prevX, prevY, highestSoFar, viewerHeight, ref visionBlocks);

            //previous values are used to calculate multi-tile block
            prevX = x;
            prevY = y;

            if (D > 0)
            {
                y = y + yi;
                D = D - 2 * delta.x;
            }

            D = D + 2 * delta.y;

            // Starts at -1 and counts every tile including both ends, so it finishes equal to
            // delta.x.
            result.distance++;
        }

        result.visionWasBlocked = visionBlocks;
        result.highestTileAlongPath = highestSoFar;
        return result;
    }

    private TileResult BresHigh(int2 tileA, int2 tileB, float viewerTileHeight)
    {
        TileResult result = new TileResult
        {
            isVisible = true,
            distance = -1, 
            highestTileAlongPath = viewerTileHeight
        };
        if (tileA.y > tileB.y)
        {
            var swap = tileA;
            tileA = tileB;
            tileB = swap;
        }

        int2 delta = tileB - tileA;
        int xi = 1;
        if (delta.x < 0)
        {
            xi = -1;
            delta.x = -delta.x;
        }

        int D = 2 * delta.x - delta.y;

        int x = tileA.x;
        float highestSoFar = viewerTileHeight;
        int prevX = tileA.x;
        int prevY = tileA.y;
        bool visionBlocks = false;

        for (int y = tileA.y; y <= tileB.y; y++)
        {
            highestSoFar = ProcessTileHeight(x, y, prevX, prevY, highestSoFar, viewerTileHeight, ref visionBlocks);

            prevX = x;
            prevY = y;

            if (D > 0)
            {
                x = x + xi;
                D = D - 2 * delta.y;
            }

            D = D + 2 * delta.x;

            result.distance++;
        }

        result.visionWasBlocked = visionBlocks;
        result.highestTileAlongPath = highestSoFar;
        return result;
    }


    /// <summary>
    /// Effective height is the tile height, plus 20 if the tile blocks view and minus 0.35 if it is
    /// a stair. Another 20 is added when both tiles beside a diagonal step, (x, prevY) and (prevX,
    /// y), block view or stand more than 2 above the viewer, so sight cannot slip between two
    /// corners.
    /// </summary>
    float ProcessTileHeight(int x, int y, int prevX, int prevY, float highestSoFar, float viewerHeight, ref bool blocksSight)
    {
        Tile tile = boardMap.GetTile(x, y);
        // On the first tile prevX and prevY equal x and y, so both lookups return the tile itself.
        Tile prevTilesX = boardMap.GetTile(x, prevY);
        Tile prevTilesY = boardMap.GetTile(prevX, y);
        
        float adjustmentForViewBlocking = tile.BlocksView() ? 1f : 0f;

        //If this is a stair, bring it down so that you can view multiple stories without shooting to the top
        float adjustmentForStairs = tile.IsStair() ? 1 : 0;

        float curTileHeight = tile.height;
        curTileHeight += adjustmentForViewBlocking * 20f;
        curTileHeight -= adjustmentForStairs * STAIRS_ADJUSTMENT_HEIGHT;

        if (prevTilesX.BlocksView() || prevTilesX.height > viewerHeight + 2f)
        {
            if (prevTilesY.BlocksView() || prevTilesY.height > viewerHeight + 2f)
            {
                curTileHeight += 20;
            }
        }

        // Stairs never set blocksSight, though their height still feeds the running maximum.
        if (adjustmentForStairs < 1f)
        {
            if (curTileHeight > viewerHeight - FLOOR_ALLOWED_YDIFF)
            {
                blocksSight = true;
            }
        }

        debugTiles.Add(new DebugTileData {tile = tile, height = curTileHeight});
        return Mathf.Max(highestSoFar, curTileHeight);
    }
}
