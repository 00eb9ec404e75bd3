using System;
using System.Collections.Generic;
using Boardgame.Board;
using Boardgame.Data;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Calculates the visibility of board tiles for a set of viewers, depending on tile heights and blocking tiles
/// Multithreads tile visibility calculations using the Job System
/// </summary>
public class VisibilityCalculator {
    /// <summary>
    /// Per tile, in row-major order: x holds the FLAG_* bits, y the shortest traced distance to any
    /// viewer that sees the tile, or -1 when no flag is set.
    /// </summary>
    private int2[] visibleTiles;

    /// <summary>
    /// Flags are bit values so that several viewers can OR their results into one tile.
    /// </summary>
    private const int FLAG_VISIBLE = 1;
    private const int FLAG_VISIBLE_IGNOREDARKNESS = 2;
    private const int FLAG_WAKEUPMONSTERS = 4;

    private int boardWidth;
    private int boardHeight;

    /// <summary>
    /// Per tile, in row-major order: x is the height, y is 1 when the tile blocks view, z is 1 for
    /// stairs, and w is unused.
    /// </summary>
    private float4[] boardMap;

    public int VisibleTilesCount => visibleTiles == null ? 0 : visibleTiles.Length;

    public float4 TileToFloat4(float height, bool blocksView, bool isStairs) {
        return new float4(height, blocksView ? 1 : 0, isStairs ? 1 : 0, 0);
    }

    /// <summary>
    /// Packs a viewer into an int3
    /// flag field: 0000 0000 0000 0000 0000 0000 0000 0000
    /// bits 0-7   - ViewDistance
    /// bits 8-15  - ViewDistanceIgnoreDarkness
    /// bit 16     - TriggersMonsters
    /// </summary>
    /// <param name="x">Tile X coordinate</param>
    /// <param name="y">Tile Y coordinate</param>
    /// <param name="viewRange">Tile view range</param>
    /// <param name="viewRangeIgnoreDarkness">Tile view range in darkness</param>
    public static int3 ViewerToInt3(int x, int y, int viewRange, int viewRangeIgnoreDarkness, bool triggersMonster) {
        // Negative ranges are clamped to zero so the shift and OR below cannot spread sign bits
        // into the other fields.
        if(viewRange < 0) viewRange = 0;
        if(viewRangeIgnoreDarkness < 0 ) viewRangeIgnoreDarkness = 0;

        int3 tile = default;
        tile.x = x;
        tile.y = y;

        // Each range has only 8 bits, so values above 255 spill into the next field. For example,
        // a range of 300 ORs bit 8 into the darkness range.
        tile.z = viewRangeIgnoreDarkness << 8;
        tile.z |= viewRange;
        tile.z |= (triggersMonster ? 1 : 0) << 16;
        return tile;
    }

    /// <summary>
    /// Reallocates only when the board size changes, so repeated calls on the same board reuse both
    /// arrays.
    /// </summary>
    public void AllocateTileSetMemory()
    {
        var maxSize = boardWidth * boardHeight;
        if (this.visibleTiles == null || this.visibleTiles.Length != maxSize || this.boardMap == null ||
            this.boardMap.Length != maxSize)
        {
            this.visibleTiles = new int2[maxSize];
            this.boardMap = new float4[maxSize];
        }
    }

    /// <summary>
    /// Starts every tile as unseen (no flags, distance -1) and clears dirty, so queries before the
    /// first Calculate return no visibility and no warning.
    /// </summary>
    public void Initialize(TileSet tileset, List<TileRect> visionBlockingPieces)
    {
        SetTileSet(tileset, visionBlockingPieces);

        for(int i = 0; i < visibleTiles.Length; i++) {
            visibleTiles[i] = new int2(0, -1);
        }

        this.dirty = false;
    }

    /// <summary>
    /// Uses the same range for normal and darkness view, and the viewers never wake monsters.
    /// </summary>
    public void SetupAndCalculate(TileSet tileset, TileRect viewerTile, List<TileRect> blockingPieces, int maxViewDistance = 100, bool canSeeUphill = false) 
    {
        SetTileSet(tileset, blockingPieces);
        SetViewers(viewerTile, maxViewDistance);
        Calculate(canSeeUphill);
    }

    public void SetupAndCalculate(TileSet tileset, int3[] viewers, List<TileRect> blockingPieces, bool canSeeUphill = false)
    {
        SetTileSet(tileset, blockingPieces);
        this.viewers = viewers;
        Calculate(canSeeUphill);
    }

    private int3[] viewers = Array.Empty<int3>();
    private bool dirty = true;

    private void SetTileSet(TileSet tileSet, List<TileRect> blockingPieces) {
        boardWidth = tileSet.Size.x;
        boardHeight = tileSet.Size.y;
        
        AllocateTileSetMemory();

        // Setup simple map of terrain heights and wether it's blocking
        for(int x = 0; x < boardWidth; x++) {
            for(int y = 0; y < boardHeight; y++) {
                Tile tile = tileSet.GetTile(x, y);
                // Rows are y and columns are x, so index = x + width * y. For example, tile (3,2)
                // on a 10-wide board is 23.
                boardMap[x + boardWidth * y] = new float4(tile.height, tile.BlocksView() ? 1 : 0, tile.IsStair() ? 1 : 0, 0);
            }
        }

        // Flag tiles occupied by units as blocking vision
        foreach (TileRect blockingPiece in blockingPieces) {
            for (int y = blockingPiece.min.y; y <= blockingPiece.max.y; y++) {
                for (int x = blockingPiece.min.x; x <= blockingPiece.max.x; x++) {
                    // Only the blocking component is set, so the tile keeps its height and stair
                    // status. Pieces must lie inside the board or the index goes out of range.
                    boardMap[x + boardWidth * y].y = 1;
                }
            }
        }

        dirty = true;
    }

    private void SetViewers(TileRect viewerTile, int viewRange) {
        IntPoint2D size = viewerTile.Size;
        // One viewer for each tile the viewer rect covers, indexed row-major within the rect.
        viewers = new int3[size.x * size.y];
        for(int y = viewerTile.min.y; y <= viewerTile.max.y; y++) {
            for(int x = viewerTile.min.x; x <= viewerTile.max.x; x++) {
                int index = (y - viewerTile.min.y) * size.x + (x - viewerTile.min.x);
                viewers[index] = ViewerToInt3(x, y, viewRange, viewRange, false);
            }
        }
        dirty = true;
    }

    [BurstCompile(FloatMode = FloatMode.Fast)]
    private struct CalculateVisibleTiles : IJobParallelFor {
        [ReadOnly] public NativeArray<float4> boardMap;
        [ReadOnly] public NativeArray<int3> viewers;
        [WriteOnly] public NativeArray<int2> result;

        public int boardWidth;
        public bool canSeeUphill;

        private const float CHARACTER_HEIGHT = 1.4f;
        private const float FLOOR_ALLOWED_YDIFF = 0.2f;
        private const float STAIRS_ADJUSTMENT_HEIGHT = 0.35f;

        /// <summary>
        /// Runs once per board tile. It traces a line from that tile to each viewer and ORs
        /// together the flags of every viewer that can see it.
        /// </summary>
        public void Execute(int index) {
            TileResult traceResult = default;
            
            float div = (float) index / boardWidth;
            // Converts the row-major index back to (x, y). For example, index 23 on a width of 10
            // gives (3, 2).
            var tile = new int2(index % boardWidth, (int) Math.Floor(div));

            int finalViewDistance = 0;
            int viewedTileDistance = int.MaxValue;
            traceResult.distance = -1;

            for(int i = 0; i < viewers.Length; i++) {
                int2 viewerPos = new int2(viewers[i].x, viewers[i].y);
                int2 tilePos = new int2(tile.x, tile.y);


                // The eye sits CHARACTER_HEIGHT above the viewer's tile.
                float viewHeight = boardMap[viewerPos.x + boardWidth * viewerPos.y].x + CHARACTER_HEIGHT;

                var tileData = boardMap[tilePos.x + tilePos.y * boardWidth];
                
                var tileHeight = tileData.x;
                var tileIsStairs = tileData.z > 0.1f;

                // A stair tile counts as 0.35 lower than its stored height, matching the
                // adjustment made inside ProcessTileHeight.
                tileHeight -= tileData.z * STAIRS_ADJUSTMENT_HEIGHT;
                
                // Bresenham's line algorithm

                // If the difference in y is less than the difference in x, it's gonna go "low",
                // and if it isn't then it's gonna go "high",
                // because it's gonna go all the way so it's easiest to just travel in the axis
                // where there are the least amount of steps.
                if(Math.Abs(viewerPos.y - tilePos.y) < Math.Abs(viewerPos.x - tilePos.x)) {
                    traceResult = BresLow(tilePos, viewerPos, viewHeight);
                } else {
                    traceResult = BresHigh(tilePos, viewerPos, viewHeight);
                }

                // Obstacles up to FLOOR_ALLOWED_YDIFF above the eye still allow sight, which
                // absorbs small height differences in the floor.
                float tileDif = traceResult.highestTileAlongPath - FLOOR_ALLOWED_YDIFF;

                bool viewerCanSeeTileWhileTraversingAlongAXIS = tileDif <= viewHeight
                              || (canSeeUphill && tileDif <= tileHeight)
                              || ((tileIsStairs || traceResult.isTopOfStairs) && tileDif <= tileHeight);

                // When seeing uphill is allowed, blockers met along the path are ignored entirely.
                bool tileBlocksView = canSeeUphill ? false : traceResult.visionBlocked;
                
                if (viewerCanSeeTileWhileTraversingAlongAXIS && !tileBlocksView) {
                    int viewRange = (viewers[i].z) & 0xFF;
                    int viewRangeIgnoreDarkness = ((viewers[i].z >> 8) & 0xFF);
                    bool triggersMonsters = ((viewers[i].z >> 16) & 1) != 0;

                    // Distance counts the steps along the major axis, so diagonal lines are no
                    // longer than straight ones. For example, (0,0) to (3,3) gives 3.
                    finalViewDistance |= traceResult.distance <= viewRange ? FLAG_VISIBLE : 0;
                    finalViewDistance |= traceResult.distance <= viewRangeIgnoreDarkness ? FLAG_VISIBLE_IGNOREDARKNESS : 0;
                    finalViewDistance |= triggersMonsters ? FLAG_WAKEUPMONSTERS : 0;
                    // The lowest distance over all viewers that can see the tile is kept.
                    viewedTileDistance = Math.Min(traceResult.distance, viewedTileDistance);
                }
            }
            
            // Mark all visibility statuses
            if (finalViewDistance == 0) {
                // A tile that no viewer can see stores -1, never int.MaxValue.
                viewedTileDistance = -1;
            }
            
            result[index] = new int2(finalViewDistance, viewedTileDistance);
        }

        private struct TileResult {
            public int distance;
            public float highestTileAlongPath;
            public bool visionBlocked;
            public bool isTopOfStairs;
        }
        
        /// <summary>
        /// Bresenham line Low function. Used when the slope is less than or equal to 1.
        /// Iterates through tiles in the x direction.
        /// </summary>
        /// <param name="tileA">First tile</param>
        /// <param name="tileB">Second tile</param>
        /// <param name="viewerHeight">Height of the viewer</param>
        /// <returns>Result of all tiles on line</returns>
        private TileResult BresLow(int2 tileA, int2 tileB, float viewerHeight) {
            // This function is nearly identical to BresHigh. 

            // The only difference is that high utilizes the y-axis as the main axis to traverse along,
            // while low does the opposite: utilizes the x-axis as the main axis to traverse along.

            TileResult traceResult = new TileResult() {
                distance = -1,
                highestTileAlongPath = viewerHeight
            };

            int tileBIterator;
            
            if(tileA.x > tileB.x) {
                traceResult.isTopOfStairs = TileIsTopOfStairs(tileA.x, tileA.y, tileA.x - 1, tileA.y);
                // if tileA is the right of tileB, flip their positions
                // so tileA is the 'origin' and tileB is the 'target'
                var temp = tileA;
                tileA = tileB;
                tileB = temp;

                // After the swap the target is at the end of the loop, so the top-of-stairs
                // exemption is applied at the target column whichever end the loop starts from.
                tileBIterator = tileB.x; // This ends up being the same as tileA.x before the flip
            } else if(tileA.x == tileB.x) {
                // When both tiles share a column, -1 never matches a board column, so no exemption
                // is applied.
                tileBIterator = -1;
            } else {
                traceResult.isTopOfStairs = TileIsTopOfStairs(tileA.x, tileA.y, tileA.x + 1, tileA.y);
                tileBIterator = tileA.x;
            }
            
            
            // Change in X and Y
            int2 delta = tileB - tileA;

            // We deal with the negative slope by flipping it along the 0 slope axis
            int yi = 1;
            if(delta.y < 0) {
                yi = -1;
                delta.y = -delta.y;
            }

            // Initial difference
            int dif = 2 * delta.y - delta.x;

            // y value of the line
            int lineY = tileA.y;

            float highestTileSoFar = viewerHeight;
            int prevX = tileA.x;

            int prevY = tileA.y; // prev tile y

            bool visionBlocked = false;

            // iterate the x value
            for(int x = tileA.x; x <= tileB.x; x++) {
                highestTileSoFar = ProcessTileHeight(x, lineY, prevX, prevY, highestTileSoFar, viewerHeight, (x == tileBIterator && traceResult.isTopOfStairs), ref visionBlocked);

                prevX = x;
                prevY = lineY;
                
                
                // Track difference and take steps
                if(dif > 0) {
                    // This is where the y line has to take a step
                    lineY += yi;
                    dif -= 2 * delta.x;
                }
                dif += 2 * delta.y;
                // Distance starts at -1, so the viewer's own tile counts as 0.
                traceResult.distance++;
            }

            traceResult.visionBlocked = visionBlocked;
            traceResult.highestTileAlongPath = highestTileSoFar;
            return traceResult;
        }
        /// <summary>
        /// Bresenham line High function. Used when the slope >= 1.
        /// Iterates through tiles in the y direction.
        /// </summary>
        /// <param name="tileA">First tile</param>
        /// <param name="tileB">Second tile</param>
        /// <param name="viewerHeight">Height of the viewer</param>
        /// <returns>Result of all tiles on line</returns>
        private TileResult BresHigh(int2 tileA, int2 tileB, float viewerHeight) {
            // For information on what each step does, look at BresLow as it is nearly identical

            TileResult traceResult = new TileResult() {
                distance = -1,
                highestTileAlongPath = viewerHeight
            };

            int tileBIterator;
            
            if(tileA.y > tileB.y) {
                traceResult.isTopOfStairs = TileIsTopOfStairs(tileA.x, tileA.y, tileA.x, tileA.y - 1);
                // if tileA comes before tileB, flip their positions so tileA is the 'origin'
                // and tileB is the 'target'
                var temp = tileA;
                tileA = tileB;
                tileB = temp;

                tileBIterator = tileB.y;
            } else if(tileA.y == tileB.y) {
                tileBIterator = -1;
            } else {
                traceResult.isTopOfStairs = TileIsTopOfStairs(tileA.x, tileA.y, tileA.x, tileA.y + 1);
                tileBIterator = tileA.y;
            }
            
            int2 delta = tileB - tileA;

            int xi = 1;
            if(delta.x < 0) {
                xi = -1;
                delta.x = -delta.x;
            }

            int dif = 2 * delta.x - delta.y;

            // x value of the line
            int lineX = tileA.x;

            float highestTileSoFar = viewerHeight;

            int prevX = tileA.x;
            int prevY = tileA.y;
            
            bool visionBlocked = false;

            // Compute view distance
            for(int y = tileA.y; y <= tileB.y; y++) {
                highestTileSoFar = ProcessTileHeight(lineX, y, prevX, prevY, highestTileSoFar, viewerHeight, (y == tileBIterator && traceResult.isTopOfStairs), ref visionBlocked);

                prevX = lineX;
                prevY = y;
                
                // Track difference and take a step if needed
                if(dif > 0) {
                    lineX += xi;
                    dif -= 2 * delta.y;
                }
                dif += 2 * delta.x;
                traceResult.distance++;
            }

            traceResult.visionBlocked = visionBlocked;
            traceResult.highestTileAlongPath = highestTileSoFar;
            return traceResult;
        }

        /// <summary>
        /// Calculates whether the current tile should be considered the highest tile
        /// a line can have along a path, or whether it should count a less-high tile
        /// traversed earlier and assume the faux staircase up.
        /// This function considers things like whether the previous tile is a staircase,
        /// and whether the current tile is a block or not.
        /// </summary>
        /// <param name="x">X position of curr tile</param>
        /// <param name="y">Y position of curr tile</param>
        /// <param name="prevX">The X position of the last tile that was traversed to reach
        /// the current tile</param>
        /// <param name="prevY">The Y position of the last tile that was traversed to reach
        /// the current tile</param>
        /// <param name="highestSoFar">The highest tile so far along this path</param>
        /// <param name="viewerHeight">The height to compare against depending on whether
        /// this function is being called by BresLow or BresHigh, since those two go along
        /// X and Y axis respectively when traversing</param>
        private float ProcessTileHeight(int x, int y, int prevX, int prevY, float highestSoFar,
            float viewerHeight, bool topOfStairsOverride, ref bool blocksSight) {
            // prevIndex mixes the previous x with the current y, and otherPrevIndex the reverse.
            // These are the two orthogonal tiles around a diagonal step. On a straight step both
            // equal either the current tile or the previous tile.
            int index = x + boardWidth * y;
            int prevIndex = prevX + boardWidth * y;
            int otherPrevIndex = x + boardWidth * prevY;
            int diagPrevIndex = prevX + boardWidth * prevY;
            float4 tileData = boardMap[index];
            float4 prevTileData = boardMap[prevIndex];
            float4 otherPrevTileData = boardMap[otherPrevIndex];
            float4 diagPrevTileData = boardMap[diagPrevIndex];

            float tileHeight = tileData.x;
            
            // A blocking tile is raised by 20, so it stands above any eye height it is compared
            // against.
            tileHeight += tileData.y * 20;
            
            tileHeight -= tileData.z * STAIRS_ADJUSTMENT_HEIGHT;

            // If this tile is 'too tall' and not a stairway, make it a block
            if(prevTileData.y > 0.1f || prevTileData.x > viewerHeight + 2) {
                if (otherPrevTileData.y > 0.1f || otherPrevTileData.x > viewerHeight + 2) {
                    tileHeight += 20;
                }
            }

            if(x != prevX && y != prevY) {
                // A diagonal step from one stair tile to another, passing between two tiles that
                // are not stairs, blocks sight.
                if(diagPrevTileData.z > 0.1f && tileData.z > 0.1f && prevTileData.z < 1 && otherPrevTileData.z < 1) {
                    blocksSight = true;
                }
            }
            
            // If this tile is a stairway and flat tile, make it a block
            // in case the last tile was a stairway hanging over it.
            // Or if this thing is not to be seen across due to it being higher than the previous
            if(tileData.z < 1 && !topOfStairsOverride && tileHeight > viewerHeight - FLOOR_ALLOWED_YDIFF) {
                blocksSight = true;
            }
            
            return math.max(highestSoFar, tileHeight);
        }

        /// <summary>
        /// True when the current tile is an open floor, the next tile is an open stair, and the
        /// floor is not lower than the stair (with a 0.01 tolerance).
        /// </summary>
        private bool TileIsTopOfStairs(int tileX, int tileY, int nextX, int nextY) {
            int currI = tileX + boardWidth * tileY;
            int nextI = nextX + boardWidth * nextY;
            float4 currTile = boardMap[currI];
            float4 nextTile = boardMap[nextI];

            if(currTile.y > 0.1f || currTile.z > 0.1f) {
                return false;
            }
            if(nextTile.y > 0.1f || nextTile.z < 0.1f) {
                return false;
            }
            return currTile.x + 0.01f >= nextTile.x;
        }

    }

    private const int JOB_BATCH_COUNT = 8;

    /// <summary>
    /// Throws before scheduling if any viewer is off the board, because the job reads the viewer's
    /// own tile height without checking bounds.
    /// </summary>
    private void Calculate(bool canSeeUphill = false) {
        foreach (int3 viewer in viewers) {
            if (viewer.x < 0 || viewer.x >= boardWidth || viewer.y < 0 || viewer.y >= boardHeight) {
                throw new Exception($"Viewer {viewer.xy} outside board! (board size is {boardWidth}x{boardHeight})");
            }
        }
        
        // Collect all the data we need to pass to the job system, and allocate it into new native arrays
        CalculateVisibleTiles job = new CalculateVisibleTiles() {
            boardMap = new NativeArray<float4>(boardMap, Allocator.TempJob),
            result = new NativeArray<int2>(visibleTiles, Allocator.TempJob),
            viewers = new NativeArray<int3>(viewers, Allocator.TempJob),
            boardWidth = boardWidth,
            canSeeUphill = canSeeUphill
        };
        
        // Setup job completion and process
        var jobHandle = job.Schedule(visibleTiles.Length, JOB_BATCH_COUNT);
        // The job is completed straight away, so Calculate blocks until every tile has been
        // processed.
        jobHandle.Complete();
        
        for(int i = 0; i < visibleTiles.Length; i++) {
            visibleTiles[i] = job.result[i];
        }
        
        // Dispose of all the allocations
        job.boardMap.Dispose();
        job.result.Dispose();
        job.viewers.Dispose();

        dirty = false;
    }

    private bool IsInsideBoard(IntPoint2D tile) {
        if(tile.x < 0 || tile.x >= boardWidth) { return false; }
        if(tile.y < 0 || tile.y >= boardHeight) { return false; }
        return true;
    }
    private bool IsInsideBoard(int x, int y) {
        if(x < 0 || x >= boardWidth) { return false; }
        if(y < 0 || y >= boardHeight) { return false; }
        return true;
    }

    public int GetViewDistance(IntPoint2D tile) {
        CheckDirty();

        // Tiles no viewer can see also return -1, so callers cannot tell them apart from invalid
        // or off-board tiles.
        if(tile == IntPoint2D.Invalid) { return -1; } // points on board with no visibility can return the same as invalids
        if(!IsInsideBoard(tile)) { return -1; }

        return GetTile(tile.x, tile.y).y;
    }
    /// <summary>
    /// Returns the smallest view distance over the rect's tiles that have one, or -1 when none of
    /// them does.
    /// </summary>
    public int GetViewDistance(TileRect rect) {
        int best = -1;
        foreach(IntPoint2D p in rect.Points) {
            int viewDist = GetViewDistance(p);
            if(viewDist == -1) { continue; }
            if(best == -1) {
                best = viewDist;
                continue;
            }
            best = Mathf.Min(best, viewDist);
        }
        return best;
    }
    public bool HasVisibleNeighbours(IntPoint2D tile) {
        int x = tile.x;
        int y = tile.y;
        return IsVisible(x - 1, y - 1) ||
               IsVisible(x - 1, y) ||
               IsVisible(x - 1, y + 1) ||
               IsVisible(x + 1, y - 1) ||
               IsVisible(x + 1, y) ||
               IsVisible(x + 1, y + 1) ||
               IsVisible(x, y - 1) ||
               IsVisible(x, y + 1);
    }

    public void ForEachVisible(Action<IntPoint2D, int> predicate) {
        CheckDirty();

        for(int i = 0; i < visibleTiles.Length; i++) {
            int x = i % boardWidth;
            // Integer division already floors non-negative values, so the call to FloorToInt has
            // no effect here.
            int y = Mathf.FloorToInt(i / boardWidth);

            if(IsVisible(x, y)) {
                predicate(new IntPoint2D(x, y), visibleTiles[i].y);
            }
        }
    }
    /// <summary>
    /// Only logs a warning. Queries still return the previous results.
    /// </summary>
    private void CheckDirty() {
        if(dirty) {
            Debug.LogWarning(@"  VisibleTiles recalculation needed. You have either updated the viewer position 
                                    or the heightmap without calling Calculate after. 
                                    This will result in old data being queried.");
        }
    }
    private int2 GetTile(int x, int y) {
        return visibleTiles[x + boardWidth * y];
    }

    public bool IsVisible(TileRect rect, bool ignoreDarkness = false) {
        var min = rect.min;
        if(rect.IsOneByOne) {
            return IsVisible(min.x, min.y, ignoreDarkness);
        }
        // Walks every tile in the rect and returns true at the first visible one, skipping the
        // Invalid point.
        for(; min.x <= rect.max.x; min.x++) {
            for(min.y = rect.min.y; min.y <= rect.max.y; min.y++) {
                if(min == IntPoint2D.Invalid) { continue; }
                if(IsVisible(min.x, min.y, ignoreDarkness)) {
                    return true;
                }
            }
        }

        return false;
    }
    public bool IsVisible(IntPoint2D tile, bool ignoreDarkness = false) {
        return IsVisible(tile.x, tile.y, ignoreDarkness);
    }
    public bool IsVisible(int x, int y, bool ignoreDarkness = false) {
        CheckDirty();

        if(!IsInsideBoard(x, y)) { return false; }

        // The darkness query checks only the darkness flag, which uses its own range.
        int mask = ignoreDarkness ? FLAG_VISIBLE_IGNOREDARKNESS : FLAG_VISIBLE;
        return (GetTile(x, y).x & mask) != 0;
    }
    public bool IsWakingUpMonster(int x, int y) {
        CheckDirty();

        if(!IsInsideBoard(x, y)) { return false; }

        return (GetTile(x, y).x & FLAG_WAKEUPMONSTERS) != 0;
    }
}
