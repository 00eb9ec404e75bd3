using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Boardgame.BoardEntities;
using DataKeys;
using UnityEngine;

namespace Boardgame.Data
{
    //A struct which describes a rectangle on the game board. 
    public readonly struct TileRect : IGameStateSerializable
    {
        public readonly IntPoint2D min;
        public readonly IntPoint2D max;
        
        /// <summary>
        /// Size is inclusive on both ends, so a rect with min (2,3) and max (4,3) has size (3,1).
        /// </summary>
        public IntPoint2D Size => new IntPoint2D(max.x - min.x + 1, max.y - min.y + 1);
        
        /// <summary>
        /// Set only by the constructors; the position-and-size constructor derives it from size, so
        /// FromMinMax with min equal to max also gives true.
        /// </summary>
        public bool IsOneByOne { get; }
        
        public bool IsInvalid => Equals(Invalid);

        public static TileRect Invalid => new TileRect(IntPoint2D.Invalid, IntPoint2D.Invalid);

        /// <summary>
        /// The third argument is a side length, not a max coordinate: TileRect(2, 3, 2) covers
        /// (2,3) to (3,4).
        /// </summary>
        public TileRect(int x, int y, int size = 1) : this(new IntPoint2D(x, y), new IntPoint2D(size, size))
        {
        }

        public TileRect(IntPoint2D position)
        {
            min = position;
            max = position;
            IsOneByOne = true;
        }

        public TileRect(IntPoint2D position, IntPoint2D size)
        {
            min = position;
            // max is inclusive, hence the minus one: position (5,5) with size (2,3) gives max
            // (6,7). A size of zero or less yields max below min, so the rect holds no tiles.
            max.x = min.x + size.x - 1;
            max.y = min.y + size.y - 1;
            IsOneByOne = size.x == 1 && size.y == 1;
        }

        /// <summary>
        /// Adds one per axis to turn the inclusive max back into a size, so min (1,1) and max (3,2)
        /// gives size (3,2).
        /// </summary>
        public static TileRect FromMinMax(IntPoint2D min, IntPoint2D max) => new TileRect(min, max - min + new IntPoint2D(1, 1));

        /// <summary>
        /// Keeps this rect's size and places its min corner on the given tile.
        /// </summary>
        public TileRect GetMoveTo(IntPoint2D tile) => new TileRect(tile, Size);
        
        public bool ContainsTile(IntPoint2D tile) => 
            tile.x >= min.x &&
            tile.y >= min.y &&
            max.x >= tile.x &&
            max.y >= tile.y;

        /// <summary>
        /// Returns the X distance between this tile rectangle and the given tile.
        /// </summary>
        public int DistanceToX(in IntPoint2D tile)
        {
            // Distances count the empty tiles in between: a tile directly next to the rect returns
            // 0, one tile further returns 1.
            if (tile.x < min.x)
                return min.x - tile.x - 1;
            if (tile.x > max.x)
                return tile.x - max.x - 1;

            // tile is inside the tile rect's x axis
            return Math.Min(min.x - tile.x, tile.x - max.x) - 1;
        }

        /// <summary>
        /// Same rules as DistanceToX on the Y axis: 0 when the tile touches the rect's row range
        /// from outside.
        /// </summary>
        public int DistanceToY(in IntPoint2D tile)
        {
            if (tile.y < min.y)
                return min.y - tile.y - 1;
            if (tile.y > max.y)
                return tile.y - max.y - 1;

            // tile is inside the tile rect's Y axis
            return Math.Min(min.y - tile.y, tile.y - max.y) - 1;
        }

        /// <summary>
        /// Returns the X distance between this tile rectangle and the other tile rectangle.
        /// The distance is -1 if the tile rects intersect.
        /// </summary>
        public int DistanceToX(in TileRect other)
        {
            // Counts free tiles between the two X ranges, so touching ranges give 0 and
            // overlapping ranges give -1.
            if (max.x < other.min.x)
                return other.min.x - max.x - 1;
            if (min.x > other.max.x)
                return min.x - other.max.x - 1;
            return -1;
        }

        public int DistanceToY(in TileRect other)
        {
	        if (max.y < other.min.y)
		        return other.min.y - max.y - 1;
	        if (min.y > other.max.y)
		        return min.y - other.max.y - 1;
	        return -1;
        }

        /// <summary>
        /// Chebyshev-style distance: the larger of the two axis gaps, so a diagonal neighbour also
        /// counts as distance 0.
        /// </summary>
        public int DistanceTo(in IntPoint2D tile) => Math.Max(DistanceToX(in tile), DistanceToY(in tile));

        /// <summary>
        /// Calculates the rect-distance to the other rectangle; i.e. the distance of the two rectangles when they are not adjacent, 0 when they are adjacent,
        /// and -1 (which is less than 0) when they intersect
        /// </summary>
        public int DistanceTo(in TileRect other) => Math.Max(DistanceToX(in other), DistanceToY(in other));

        /// <summary>
        /// True when the rects share no tile; touching rects are still disjoint.
        /// </summary>
        public bool IsDisjoint(in TileRect other) => max.x < other.min.x ||
                                                     max.y < other.min.y ||
                                                     other.max.x < min.x ||
                                                     other.max.y < min.y;

        /// <summary>
        /// Distance 0 includes diagonal corner contact, not only edge contact.
        /// </summary>
        public bool IsAdjacent(in TileRect other) => DistanceTo(in other) == 0;

        public bool IsAdjacent(IntPoint2D tile)
        {
            TileRect tileRect = new TileRect(tile);
            return DistanceTo(in tileRect) == 0;
        }  

        /// <summary>
        /// Finds the tiles that are adjacent to the other tile rects.
        /// The tile rects must be adjacent, otherwise this method will not find any tile rects.
        /// </summary>
        public void GetAdjacentTiles(in TileRect other, List<IntPoint2D> list)
        {
            IntPoint2D tile;
            // Walks the ring one tile outside this rect, corners included; corner tiles are
            // visited by both loops, so the list can receive the same tile twice. The list is
            // appended to, never cleared.
            for (int x = min.x - 1; x <= max.x + 1; ++x)
            {
                tile = new IntPoint2D(x, min.y - 1);
                if (other.ContainsTile(tile))
	                list.Add(tile);

                tile = new IntPoint2D(x, max.y + 1);
                if (other.ContainsTile(tile))
	                list.Add(tile);
            }
            for (int y = min.y - 1; y <= max.y + 1; ++y)
            {
                tile = new IntPoint2D(min.x - 1, y);
                if (other.ContainsTile(tile))
	                list.Add(tile);

                tile = new IntPoint2D(max.x + 1, y);
                if (other.ContainsTile(tile))
	                list.Add(tile);
            }
        }

        /// <summary>
        /// Grows every side by grow, so the size grows by twice grow: a 1x1 at (3,3) grown by (1,1)
        /// becomes 3x3 from (2,2).
        /// </summary>
        public TileRect Grow(IntPoint2D grow) => new TileRect(min - grow, Size + grow * 2);
		
        public bool Equals(TileRect other) => min == other.min && max == other.max;

        /// <summary>
        /// Weighted sum so that swapping min and max gives a different hash in most cases.
        /// </summary>
        public override int GetHashCode() => min.GetHashCode() + max.GetHashCode() * 19;

        public override string ToString() => $"[TileRect min:<{min.x}, {min.y}>, max: <{max.x}, {max.y}>]";

        /// <summary>
        /// Writes min.x, min.y, max.x, max.y in this order; Deserialize reads the same order and
        /// both must change together.
        /// </summary>
        public void SerializeTo(GameStateBinaryWriter binaryWrites)
        {
            binaryWrites.Write(min.x);
            binaryWrites.Write(min.y);
            binaryWrites.Write(max.x);
            binaryWrites.Write(max.y);
        }

        public static TileRect Deserialize(BinaryReader binaryReader)
        {
            int minX = binaryReader.ReadInt32();
            int minY = binaryReader.ReadInt32();
            int maxX = binaryReader.ReadInt32();
            int maxY = binaryReader.ReadInt32();

            // Rebuilt through FromMinMax so IsOneByOne is derived again rather than stored in the
            // stream.
            return FromMinMax(new IntPoint2D(minX, minY), new IntPoint2D(maxX, maxY));
        }

		public static bool operator ==(TileRect a, TileRect b) => a.min == b.min && a.max == b.max;
		public static bool operator !=(TileRect a, TileRect b) => !(a==b);

        /// <summary>
        /// Throws InvalidCastException when obj is a non-null object of another type.
        /// </summary>
        public override bool Equals(object obj) => obj != null && this == (TileRect) obj; // Check for null first because we are value type

		/// <summary>
		/// Struct enumerable and enumerator let foreach run over the tiles without heap allocation.
		/// </summary>
		public PointsEnumerable Points => new PointsEnumerable(this);
        public readonly struct PointsEnumerable : IEnumerable<IntPoint2D>
        {
            private readonly TileRect tileRect;

            public PointsEnumerable(TileRect tileRect)
            {
                this.tileRect = tileRect;
            }
            public PointsEnumerator GetEnumerator() => new PointsEnumerator(tileRect);

            IEnumerator<IntPoint2D> IEnumerable<IntPoint2D>.GetEnumerator() => GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
        public struct PointsEnumerator : IEnumerator<IntPoint2D>
        {
            private IntPoint2D current;
            private readonly TileRect tileRect;
            
            public PointsEnumerator(TileRect tileRect)
            {
                // Starts one tile left of min so the first MoveNext lands exactly on min.
                current = tileRect.min - new IntPoint2D(1, 0);
                this.tileRect = tileRect;
            }
            /// <summary>
            /// Row-major order: x runs from min.x to max.x, then y steps up one row.
            /// </summary>
            public bool MoveNext()
            {
                current.x++;
                if (current.x > tileRect.max.x)
                {
                    current.x = tileRect.min.x;
                    current.y++;
                }
                // Once past max.y it keeps returning false.
                return current.y <= tileRect.max.y;
            }
            public IntPoint2D Current => current;
            IntPoint2D IEnumerator<IntPoint2D>.Current => Current;
            object IEnumerator.Current => Current;

            bool IEnumerator.MoveNext() => MoveNext();
            void IEnumerator.Reset() => this = new PointsEnumerator(tileRect);
            void IDisposable.Dispose() {}
        }

        /// <summary>
        /// array must hold at least eight entries. Each neighbour keeps this rect's size and is
        /// offset by one tile from min in each of the eight directions.
        /// </summary>
        public void GetNeighbouringTiles(TileRect[] array)
        {
            array[0] = GetMoveTo(new IntPoint2D(min.x - 1, min.y - 1));
            array[1] = GetMoveTo(new IntPoint2D(min.x - 1, min.y));
            array[2] = GetMoveTo(new IntPoint2D(min.x - 1, min.y + 1));
            array[3] = GetMoveTo(new IntPoint2D(min.x + 1, min.y - 1));
            array[4] = GetMoveTo(new IntPoint2D(min.x + 1, min.y));
            array[5] = GetMoveTo(new IntPoint2D(min.x + 1, min.y + 1));
            array[6] = GetMoveTo(new IntPoint2D(min.x, min.y + 1));
            array[7] = GetMoveTo(new IntPoint2D(min.x, min.y - 1));
        }

        public TileRect[] GetNeighbouringTiles()
        {
            var array = new TileRect[8];
            GetNeighbouringTiles(array);
            return array;
        }

        public Vector3 GetWorldCenter(BoardModel boardModel)
        {
            var worldMin = boardModel.GetLocalPosForTile(min);
            var worldMax = boardModel.GetLocalPosForTile(max);
            // Midpoint of the local positions of the min and max tiles, i.e. the centre of a
            // multi-tile rect.
            return worldMin + (worldMax - worldMin) * 0.5f;
        }
        
        /// <summary>
        /// Determines if the <param name="other"/> tile rect is adjacent, and action can be performed in terms of layout and walkable state
        /// </summary>
        /// <param name="other">target tile rect to calculate should be adjacent</param>
        /// <param name="pieceAndTurnController">is needed to determine if there is a magic wall on the adjacent tile from the "other" tile rect</param>
        /// <param name="boardModel">is used to determine walkable state</param>
        /// <returns>true if adjacent and action can be performed</returns>
        public bool IsAdjacentActionPossible(TileRect other, PieceAndTurnController pieceAndTurnController, BoardModel boardModel, bool checkWalkable = true)
        {
            // Signed gap between the rects' edges on each axis; 0 means the ranges overlap, so
            // unlike DistanceTo an adjacent tile gives 1 here.
            var outDeltaX = 0;
            var outDeltaY = 0;
            
            if (other.max.x < min.x)
                outDeltaX = other.max.x - min.x;
            else if (other.min.x > max.x)
                outDeltaX = other.min.x - max.x;

            if (other.max.y < min.y)
                outDeltaY = other.max.y - min.y;
            else if (other.min.y > max.y)
                outDeltaY = other.min.y - max.y;
            
            var absDeltaX = Math.Abs(outDeltaX);
            var absDeltaY = Math.Abs(outDeltaY);

            // A gap of more than one tile on either axis rules out adjacency.
            if (absDeltaX > 1 || absDeltaY > 1)
            {
                return false;
            }

            // is adjacent, if deltaX is 1 then deltaY is 0
            // if deltaY is 1 then deltaX is 0
            // this assumption is correct if the method is called from an Ability object
            if (absDeltaX == 1 && outDeltaY == 0 || absDeltaY == 1 && outDeltaX == 0)
            {
                // is straight adjacent, no magic wall could exist here so it's a valid action
                return true;
            }

            // is diagonal adjacent, create two points which are adjacent on the edge rects of the character
            // those are the actual tiles that are considered as adjacent
            // we need to check if a magic wall is placed on one of those tiles
            // in that case, the adjacent, targeted tile is not considered as walkable
            
            IntPoint2D edgeCharTilePoint;
            // The corner tile of this rect nearest the target diagonal.
            edgeCharTilePoint.x = outDeltaX < 0 ? min.x : max.x;
            edgeCharTilePoint.y = outDeltaY < 0 ? min.y : max.y;
            
            var nextToAdjacentTilePoint = edgeCharTilePoint;
            // One candidate steps sideways along X and the other along Y; these are the two tiles
            // a diagonal move passes between.
            edgeCharTilePoint.x += outDeltaX;
            nextToAdjacentTilePoint.y += outDeltaY;
            // now both tiles point to the be checked tile positions
            
            var isAdjacentTileBlocked = false;
            var isNextToAdjacentTileBlocked = false;

            // Without a board model neither tile counts as blocked, so any diagonal neighbour
            // passes.
            if (boardModel != null)
            {
				// With checkWalkable false, walkability is ignored and only magic walls can block.
				isAdjacentTileBlocked = !boardModel.IsWalkable(edgeCharTilePoint) && checkWalkable;
				isNextToAdjacentTileBlocked =
					!boardModel.IsWalkable(nextToAdjacentTilePoint) && checkWalkable;
				
				// if not blocked per default, maybe a wall exists
				if (!isAdjacentTileBlocked)
				{
					// A tile that is walkable can still be blocked by a magic wall piece on it.
					var pieceAtEdgeChar = pieceAndTurnController.FindPieceWithPosition(edgeCharTilePoint, PieceAndTurnController.SearchPiece.All);

					// only if that particular position exists, and the piece is a MagicWall
					isAdjacentTileBlocked = pieceAtEdgeChar != null &&
					                        pieceAtEdgeChar.HasPieceType(PieceType.MagicWall);
				}
				
				if (!isNextToAdjacentTileBlocked)
				{
					var pieceAtNextTilePosition = pieceAndTurnController.FindPieceWithPosition(nextToAdjacentTilePoint, PieceAndTurnController.SearchPiece.All);
					// only if that particular position exists, and the piece is a MagicWall
					isNextToAdjacentTileBlocked = pieceAtNextTilePosition != null &&
					                        pieceAtNextTilePosition.HasPieceType(PieceType.MagicWall);
				}
            }
            
            // only if both tiles are blocked, the target tile is not adjacent
            return !isAdjacentTileBlocked || !isNextToAdjacentTileBlocked;
        }
    }
}
