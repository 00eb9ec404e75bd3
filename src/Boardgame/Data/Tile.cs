/*
 * Board tile holding a local position, a grid coordinate and a flags bit field that the query
 * methods read. The low four bits mark sides of the tile that block movement out of it.
 * CanMoveToNeighbour combines those bits with a neighbour's flags, looked up in a tiles[x, y]
 * array, to decide whether a step of at most one tile per axis is possible, including diagonal
 * steps around corners.
 */
using System;
using UnityEngine;

namespace Boardgame.Data
{
    [Serializable]
    public class Tile
    {
        /// <summary>
        /// Bit 31 is the int sign bit, so this constant is negative; the != 0 test still isolates
        /// that one bit.
        /// </summary>
        private const int Tile_Interactable = 1 << 31;
        private const int Tile_Stackable = 1 << 29;
        private const int Tile_Walkable = 1 << 5;
        private const int Tile_BlocksView = 1 << 6;
        private const int Tile_BlocksWalking = 1 << 7;
        private const int Tile_IsStair = 1 << 8;
        private const int Tile_SnakeBoss = 1 << 27;
        private const int Tile_ThronePosition = 1 << 26;

        public Vector3 localPos;
        public IntPoint2D gridPos;

        public int flags;

        public float height => localPos.y;

        public Tile(Tile other)
        {
            this.localPos = other.localPos;
            this.gridPos = other.gridPos;
            this.flags = other.flags;
        }

        /// <summary>
        /// The second argument is stored as gridPos.y; localPos stays zero and flags stays 0, so
        /// every query returns false.
        /// </summary>
        public Tile(int x, int z)
        {
            gridPos = new IntPoint2D(x, z);
        }

        public bool IsInteractable()
        {
            return (flags & Tile_Interactable) != 0;
        }

        public bool IsStackable()
        {
            return (flags & Tile_Stackable) != 0;
        }

        public bool IsWalkable()
        {
            return (flags & Tile_Walkable) != 0;
        }

        public bool BlocksView()
        {
            return (flags & Tile_BlocksView) != 0;
        }

        public bool BlocksWalking()
        {
            return (flags & Tile_BlocksWalking) != 0;
        }

        public bool IsStair()
        {
            return (flags & Tile_IsStair) != 0;
        }

        public bool IsSnakeBoss()
        {
            return (flags & Tile_SnakeBoss) != 0;
        }

        public bool IsThroneLocation()
        {
            return (flags & Tile_ThronePosition) != 0;
        }
        
        /// <summary>
        /// Edges of this tile that cannot be crossed: Up (+y) is bit 0, Down (-y) bit 1, Right (+x)
        /// bit 2 and Left (-x) bit 3.
        /// </summary>
        private const int Tile_BlocksMovementLeft = 1 << 3;
        private const int Tile_BlocksMovementDown = 1 << 1;
        private const int Tile_BlocksMovementRight = 1 << 2;
        private const int Tile_BlocksMovementUp = 1 << 0;
        
        /// <summary>
        /// An offset beyond 1 on either axis throws, and a target outside the array returns false.
        /// An orthogonal step succeeds when this tile's edge on that side is open and the tile
        /// beside it is not null. A diagonal step needs an L-shaped route: across to the horizontal
        /// neighbour and then out through that tile's vertical edge, or up or down to the vertical
        /// neighbour and then out through its horizontal edge. Each leg checks only the tile being
        /// left. An offset of (0,0) returns false.
        /// </summary>
        public bool CanMoveToNeighbour(Tile[,] tiles, IntPoint2D offset)
        {
            var neighbourPosition = gridPos + offset;

            Tile neighboursUp = null;
            Tile neighboursHorizontal = null;
            
            int tilesBlockMovementHorizontal = 0;
            int tilesBlockMovementVertical = 0;

            if (Math.Abs(offset.x) > 1 || Math.Abs(offset.y) > 1)
            {
                throw new ArgumentException("Only offsets with a magnitude of 1 or less along each axis is allowed");
            }
            
            if (neighbourPosition.x < 0 || neighbourPosition.x >= tiles.GetLength(0)) return false;
            if (neighbourPosition.y < 0 || neighbourPosition.y >= tiles.GetLength(1)) return false;

            if (gridPos.x != neighbourPosition.x)
            {
                tilesBlockMovementHorizontal = offset.x < 0
                    ? Tile_BlocksMovementLeft
                    : Tile_BlocksMovementRight;

                if ((flags & tilesBlockMovementHorizontal) == 0)
                {
                    neighboursHorizontal = tiles[neighbourPosition.x, gridPos.y];
                } 
            }

            if (gridPos.y != neighbourPosition.y)
            {
                tilesBlockMovementVertical = offset.y < 0
                    ? Tile_BlocksMovementDown
                    : Tile_BlocksMovementUp;
                
                if ((flags & tilesBlockMovementVertical) == 0)
                {
                    neighboursUp = tiles[gridPos.x, neighbourPosition.y];
                }
            }

            // Example: from (2,2) with offset (1,1), if this tile's Right bit is clear and tile
            // (3,2) has no Up bit, the step is allowed.
            if (neighboursHorizontal != null && offset.y != 0)
            {
                if ((neighboursHorizontal.flags & tilesBlockMovementVertical) == 0)
                {
                    return true;
                }
            }

            if (neighboursUp != null && offset.x != 0)
            {
                if ((neighboursUp.flags & tilesBlockMovementHorizontal) == 0)
                {
                    return true;
                }
            }

            // A diagonal whose two L routes are both closed stops here, so the orthogonal check
            // below cannot accept it.
            if (offset.x != 0 && offset.y != 0) return false;

            return neighboursHorizontal != null || neighboursUp != null;
        }
    }
}
