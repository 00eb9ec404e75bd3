/*
 * Builds a board's Tile grid from the scene. It casts a ray straight down from height 100 above
 * each cell, one world unit per cell, shifted by offset, and sorts the cell by the physics layer
 * it hits. Both builders run two passes: the first creates tiles with a ground position and base
 * flags, and the second adds N, S, E and W side flags once every tile exists, because each side
 * test reads a neighbour's flags. CreateTilesFromRaycasts fills every cell and marks cells with no
 * ground; CreateTilesFromRaycastFlagData leaves such cells null and also handles stairs.
 */
using UnityEngine;
using Boardgame.Data;

using System.Collections.Generic;
using System.Text;
using System;

namespace Boardgame {

    public static class GridBuilder {

        /// <summary>
        /// Rays test layers 10, 17 and 11. A hit on 11 or 17 is cast again against layer 10 alone,
        /// so the tile takes the ground height under the object, while its base flags still come
        /// from the first hit.
        /// </summary>
        public static Tile[,] CreateTilesFromRaycasts( IntPoint2D gridSize, Vector2 offset ) {
            Tile[,] tileArr = new Tile[ gridSize.x, gridSize.y ];

            List< IntPoint2D > noColliderList = new List< IntPoint2D > ();
            for (int y = 0; y < gridSize.y; y++) {
                for (int x = 0; x < gridSize.x; x++) {
                    if(x == gridSize.x) {
                        x = 0;
                        y++;
                    }
                    Tile t = new Tile(x, y);

                    // Cell (x, y) is sampled at world (x + offset.x, y + offset.y); for example,
                    // offset (0.5, 0.5) puts cell (2, 3) at (2.5, 3.5).
                    Vector3 pos = new Vector3(x * 1.0f + offset.x, 100, y * 1.0f + offset.y);

                    // Raycast to find height of the ground
                    RaycastHit hit;
                    var ray = new Ray(pos, new Vector3(0, -1, 0));
                    Physics.Raycast(ray, out hit, Mathf.Infinity, (1 << 10 | 1 << 17 | (1 << 11)));
                    int flags = 0;
                    // With no ground, the tile keeps height 0 and gets no Walkable flag, so the
                    // side pass below skips it.
                    if(hit.transform == null){
                        flags |= TileFlags.MissingColllider;
                        noColliderList.Add(new IntPoint2D(x, y));
                        pos.y = 0.0f;
                    }else{
                        switch (hit.transform.gameObject.layer)
                        {
                            case 11: 
                                flags |= TileFlags.BlocksWalking | TileFlags.BlocksVision;
                                Physics.Raycast(ray, out hit, Mathf.Infinity, (1 << 10));
                                break;
                            // Layer 17 adds no flags, so such tiles get neither Walkable nor any
                            // blocking flag.
                            case 17: 
                                Physics.Raycast(ray, out hit, Mathf.Infinity, (1 << 10));
                                break;
                            default:
                                flags |= TileFlags.Walkable;
                                break;
                        }
                        pos = hit.point;
                    }

                    t.localPos = pos;

                    // Border tiles get the outward side flag. Because of the else-if, tiles in a
                    // grid one cell wide get only W, and in a grid one cell tall only S.
                    if (x == 0) { flags |= TileFlags.W; }
                    else if (x == gridSize.x - 1) { flags |= TileFlags.E; }

                    if (y == 0) { flags |= TileFlags.S; }
                    else if (y == gridSize.y - 1) { flags |= TileFlags.N; }

                    t.flags = flags;
                    tileArr[x, y] = t;
                }
            }


            if(noColliderList.Count > 0){
                StringBuilder sb = new StringBuilder();
                sb.Append( string.Format( "No collider found for {0} tile(s): ", noColliderList.Count ) );
                sb.Append( string.Format( "({0},{1})", noColliderList[0].x, noColliderList[0].y ) );
                for( int i = 1; i < noColliderList.Count; i++ ) {
                    sb.Append( string.Format( " ({0},{1})", noColliderList[i].x, noColliderList[i].y ) );
                }
                Debug.LogWarning( sb.ToString() );
            }


            // Runs only after every tile has its base flags, since it reads neighbours on all four
            // sides. It only ORs in side flags, so the visiting order does not change the result.
            for (int y = 0; y < gridSize.y; y++) {
                for (int x = 0; x < gridSize.x; x++) {
                    Tile t = tileArr[x, y];
                    // Only walkable tiles get side flags here. A side is closed when the neighbour
                    // is not walkable, or when a one-unit horizontal ray from one unit above the
                    // tile hits layer 10 or 17.
                    if ((t.flags & TileFlags.Walkable) != 0)
                    {
                        Vector3 rayFrom;
                        bool rayBlocked;
                        RaycastHit rh;
                        // With the edge tiles, we just shoot a ray in from the edges
                        if (y - 1 >= 0)
                        {
                            rayFrom = t.localPos;
                            rayFrom.y += 1;
                            rayBlocked = Physics.Raycast(new Ray(rayFrom, new Vector3(0, 0, -1)), out rh, 1.0f, 1 << 10 | 1 << 17);
                            if ((tileArr[x, y - 1].flags & TileFlags.Walkable) == 0 || rayBlocked) { t.flags |= TileFlags.S; }
                        }
                        if (y + 1 < gridSize.y)
                        {
                            rayFrom = t.localPos;
                            rayFrom.y += 1;
                            rayBlocked = Physics.Raycast(new Ray(rayFrom, new Vector3(0, 0, 1)), out rh, 1.0f, 1 << 10 | 1 << 17);
                            if ((tileArr[x, y + 1].flags & TileFlags.Walkable) == 0 || rayBlocked) { t.flags |= TileFlags.N; }
                        }
                        if (x - 1 >= 0)
                        {
                            rayFrom = t.localPos;
                            rayFrom.y += 1;
                            rayBlocked = Physics.Raycast(new Ray(rayFrom, new Vector3(-1, 0, 0)), out rh, 1.0f, 1 << 10 | 1 << 17);
                            if ((tileArr[x - 1, y].flags & TileFlags.Walkable) == 0 || rayBlocked) { t.flags |= TileFlags.W; }
                        }
                        if (x + 1 < gridSize.x)
                        {
                            rayFrom = t.localPos;
                            rayFrom.y += 1;
                            rayBlocked = Physics.Raycast(new Ray(rayFrom, new Vector3(1, 0, 0)), out rh, 1.0f, 1 << 10 | 1 << 17);
                            if ((tileArr[x + 1, y].flags & TileFlags.Walkable) == 0 || rayBlocked) { t.flags |= TileFlags.E; }
                        }
                    }
                }
            }

            return tileArr;
        }

         /// <summary>
         /// Cells whose ray hits nothing stay null in the returned array, so callers must check for
         /// null. Layer 19 counts as walkable stairs, and layer 17 marks a tile as MoveBlocker
         /// instead of leaving it unflagged.
         /// </summary>
         public static Tile[,] CreateTilesFromRaycastFlagData(IntPoint2D gridSize, Vector2 offset) {
            Tile[,] tileArr = new Tile[ gridSize.x, gridSize.y ];

            int debugTileCount = 0;
            for (int y = 0; y < gridSize.y; y++) {
                for (int x = 0; x < gridSize.x; x++) {
                    if(x == gridSize.x) {
                        x = 0;
                        y++;
                    }
                    Tile t = new Tile(x, y);
                    Vector3 pos = new Vector3(x * 1.0f + offset.x, 100, y * 1.0f + offset.y);
                    // Raycast to find height of the ground

                    var ray = new Ray(pos, new Vector3(0, -1, 0));
    
                    LayerMask stairs = 1 << 19;
                    LayerMask walkable = 1 << 10;
                    LayerMask block = 1 << 11;
                    LayerMask platform = 1 << 17;

                    LayerMask mask = stairs | walkable | block | platform;

                    RaycastHit h;
                  
                    if(Physics.Raycast(ray, out h, Mathf.Infinity, mask)){
                        // The height comes from this single hit, so a blocking or platform object
                        // puts the tile at the point where the ray meets that object.
                        t.localPos = h.point;
                        debugTileCount++;
                        switch (h.transform.gameObject.layer) {
                            // Grounds
                            case (10): 
                                t.flags |= (TileFlags.Walkable);
                                break;
                            case (11):
                                t.flags |= (TileFlags.BlocksWalking | TileFlags.BlocksVision);
                                break;
                             case (17):
                                t.flags |= (TileFlags.MoveBlocker);
                                break;
                            // Special stairs
                            case (19): 
                                t.flags |= (TileFlags.Walkable);
                                t.flags |= (TileFlags.Stair);
                                break;
                            default: 
                                t.flags |= (TileFlags.BlocksWalking | TileFlags.BlocksVision);
                                break;
                        }
                        tileArr[x, y] = t;
                    }
                }
            }

            for (int y = 0; y < gridSize.y; y++)
            {
                for (int x = 0; x < gridSize.x; x++)
                {
                    Tile t = tileArr[x, y];
                    if (t != null){
                        // Only tiles without BlocksWalking or BlocksVision get side flags, which
                        // includes walkable, stair and MoveBlocker tiles.
                        if((t.flags & (TileFlags.BlocksWalking | TileFlags.BlocksVision)) != 0){
                            continue;
                        }
                        
                        bool withinBoundsTop = t.gridPos.y+1 < tileArr.GetLength(1);
                        bool withinBoundsBottom = t.gridPos.y-1 >= 0;
                        bool withinBoundsRight = t.gridPos.x+1 < tileArr.GetLength(0);
                        bool withinBoundsLeft = t.gridPos.x-1 >= 0;

                        // A side is closed when it leaves the grid, when the neighbour cell had no
                        // ground, or when the neighbour is a MoveBlocker; a BlocksWalking
                        // neighbour alone leaves it open. For example, in a 3x3 grid a tile at
                        // grid position (0, 2) gets W and N from the bounds alone.
                        int edgeFlags = 0;
                        // top
                        if(withinBoundsTop){
                            Tile nextTile = tileArr[t.gridPos.x, t.gridPos.y+1];
                            bool exists = nextTile != null;
                            bool moveBlocker = exists && ((nextTile.flags & TileFlags.MoveBlocker) != 0);
                            if(!exists || exists && moveBlocker){
                                edgeFlags |= TileFlags.N;
                            }
                        }else{
                            edgeFlags |= TileFlags.N;
                        }
                        // bottom
                        if(withinBoundsBottom){
                            Tile nextTile = tileArr[t.gridPos.x, t.gridPos.y-1];
                            bool exists = nextTile != null;
                            bool moveBlocker = exists && ((nextTile.flags & TileFlags.MoveBlocker) != 0);
                            if(!exists || exists && moveBlocker){
                                edgeFlags |= TileFlags.S;
                            }
                        }else{
                            edgeFlags |= TileFlags.S;
                        }
                        // right
                        if(withinBoundsRight){
                            Tile nextTile = tileArr[t.gridPos.x+1, t.gridPos.y];
                            bool exists = nextTile != null;
                            bool moveBlocker = exists && ((nextTile.flags & TileFlags.MoveBlocker) != 0);
                            if(!exists || (exists && moveBlocker)){
                                edgeFlags |= TileFlags.E;
                            }
                        } else {
                            edgeFlags |= TileFlags.E;
                        }
                        //left
                        if(withinBoundsLeft){
                            Tile nextTile = tileArr[ t.gridPos.x - 1, t.gridPos.y];
                            bool exists = nextTile != null;
                            bool moveBlocker = exists && ((nextTile.flags & TileFlags.MoveBlocker) != 0);
                            if(!exists || (exists && moveBlocker)){
                                edgeFlags |= TileFlags.W;
                            }
                        }else{
                            edgeFlags |= TileFlags.W;
                        }
                        t.flags |= edgeFlags;
                    }
                }
            }
            return tileArr;
        }

    }
}
