/*
 * Integer grid coordinate used both as a board tile position and as an offset between tiles. It
 * has value equality and hashing so it can key dictionaries, and IntPoint2DComparer uses the same
 * formulas. Static helpers measure distances between tiles, list the tiles on a rectangle's
 * border, and draw a line between two tiles with Bresenham's algorithm, which splits into a
 * shallow and a steep variant. A struct enumerator yields offsets in an outward square spiral
 * around the origin. Clamp and direct field writes change the struct in place, so they affect only
 * the variable they are called on.
 */
using System;
using System.Collections.Generic;
using Boardgame.BoardEntities;
using UnityEngine;

namespace Boardgame.Data
{
    [Serializable]
    public struct IntPoint2D
    {
        [SerializeField]
        public int x;

        [SerializeField]
        public int y;

        /// <summary>
        /// Invalid is (-1,-1), but IsValid calls a point invalid if either component is -1, so (-1,
        /// 5) is also invalid even though it is not equal to Invalid.
        /// </summary>
        public static readonly IntPoint2D Invalid = new IntPoint2D(-1, -1);
        public bool IsValid
        {
            get { return x != IntPoint2D.Invalid.x && y != IntPoint2D.Invalid.y; }
        }
        public IntPoint2D(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
        
        public Vector2 Vector => new Vector2(x, y);

        /// <summary>
        /// Clamps each axis on its own into the inclusive range min..max, in place. Called on a
        /// copy, such as a value returned by a property, the change is lost. Example: (5,-2)
        /// clamped to (0,0)-(3,3) becomes (3,0).
        /// </summary>
        public void Clamp(IntPoint2D min, IntPoint2D max)
        {
            if (x < min.x)
                x = min.x;
            else if (x > max.x)
                x = max.x;
            if (y < min.y)
                y = min.y;
            else if (y > max.y)
                y = max.y;
        }
        
        /// <summary>
        /// Allocates a new 8-element array on every call; the overload below fills an array the
        /// caller supplies instead.
        /// </summary>
        public readonly IntPoint2D[] GetNeighbouringTiles()
        {
            var tiles = new IntPoint2D[8];
            GetNeighbouringTiles(tiles);

            return tiles;
        }

        /// <summary>
        /// Writes the 8 surrounding tiles into indices 0 to 7: the left column (y-1, y, y+1), the
        /// right column in the same order, then the tiles above and below. The array needs at least
        /// 8 slots, and board bounds are not checked, so results can be negative or off the board.
        /// </summary>
        public readonly void GetNeighbouringTiles(IntPoint2D[] array)
        {
            array[0] = new IntPoint2D(x - 1, y - 1);
            array[1] = new IntPoint2D(x - 1, y);
            array[2] = new IntPoint2D(x - 1, y + 1);
            array[3] = new IntPoint2D(x + 1, y - 1);
            array[4] = new IntPoint2D(x + 1, y);
            array[5] = new IntPoint2D(x + 1, y + 1);
            array[6] = new IntPoint2D(x, y + 1);
            array[7] = new IntPoint2D(x, y - 1);
        }

        /// <summary>
        /// Number of king steps between two tiles, which is the larger of the two axis differences;
        /// (0,0) to (3,1) gives 3.
        /// </summary>
        public static int ChessboardDistance(IntPoint2D a, IntPoint2D b)
        {
            return Math.Max(Math.Abs(a.x - b.x), Math.Abs(a.y - b.y));
        }
        
        /// <summary>
        /// Perpendicular distance from p to the infinite line through a and b: the absolute 2D
        /// cross product of (b-a) and (a-p), divided by the length from a to b. Example: a=(0,0),
        /// b=(4,0), p=(1,3) gives |4*(-3) - (-1)*0| / 4 = 3. If a equals b the divisor is zero, so
        /// the float result is infinity or NaN.
        /// </summary>
        public static float DistanceToLine(IntPoint2D a, IntPoint2D b, IntPoint2D p)
        {
            return Mathf.Abs((b.x - a.x) * (a.y - p.y) - (a.x - p.x) * (b.y - a.y)) / IntPoint2D.Distance(a, b);
        }

        /// <summary>
        /// Signed length of the projection of p-a onto the direction from a to b; it is negative
        /// when p lies behind a. The example above gives 1. If a equals b, Unity's normalized
        /// returns the zero vector, so the result is 0.
        /// </summary>
        public static float DistanceAlongLine(IntPoint2D a, IntPoint2D b, IntPoint2D p)
        {
            var d = b - a;
            var pa = p - a;
            return Vector2.Dot(new Vector2(pa.x, pa.y), new Vector2(d.x, d.y).normalized);
        }

        /// <summary>
        /// Orders for AddBorderTiles; Any means the fixed corners-then-edges order.
        /// </summary>
        public enum Sort
        {
            Any = 0,
            DistanceAscending = 1
        }

        /// <summary>
        /// Appends the outline tiles of the inclusive rectangle min..max to list and returns that
        /// same list. The default order is the 4 corners, then the top and bottom edges without
        /// corners, then the left and right edges without corners. Example: min (0,0), max (2,2)
        /// adds (0,0),(0,2),(2,0),(2,2),(1,0),(1,2),(0,1),(2,1). DistanceAscending hands off before
        /// the single-tile case below is checked.
        /// </summary>
        public static List<IntPoint2D> AddBorderTiles(List<IntPoint2D> list, IntPoint2D min, IntPoint2D max, Sort sort = Sort.Any)
        {
            switch (sort)
            {
                case Sort.DistanceAscending:
                    return AddBorderTilesDistanceAscending(list, min, max);
            }

            // Trivial case
            if (min == max)
            {
                list.Add(min);
                return list;
            }

            list.Add(new IntPoint2D(min.x, min.y));
            list.Add(new IntPoint2D(min.x, max.y));
            list.Add(new IntPoint2D(max.x, min.y));
            list.Add(new IntPoint2D(max.x, max.y));

            for (var x = min.x + 1; x < max.x; ++x)
            {
                list.Add(new IntPoint2D(x, min.y));
                list.Add(new IntPoint2D(x, max.y));
            }

            for (var y = min.y + 1; y < max.y; ++y)
            {
                list.Add(new IntPoint2D(min.x, y));
                list.Add(new IntPoint2D(max.x, y));
            }

            return list;
        }

        /// <summary>
        /// Lists the outline starting at the edge midpoints and working outward, with the corners
        /// last; it throws if min and max share an x or a y. Each loop pass moves up to four
        /// cursors one tile: right and left along the bottom edge, each also adding its mirror on
        /// the top edge, and up and down along the left edge, mirrored on the right edge. The loop
        /// ends when no cursor can move without reaching a corner. Example: min (0,0), max (4,2)
        /// gives (2,0),(2,2),(0,1),(4,1), then (3,0),(3,2),(1,0),(1,2), then the 4 corners, 12
        /// tiles in all.
        /// </summary>
        private static List<IntPoint2D> AddBorderTilesDistanceAscending(List<IntPoint2D> list, IntPoint2D min, IntPoint2D max)
        {
            if (min.x == max.x || min.y == max.y)
                throw new ArgumentException("both x and y of min and max must be different");

            // These offsets jump from an edge tile to the matching tile on the opposite edge.
            var offsetUnitX = new IntPoint2D(max.x - min.x, 0);
            var offsetUnitY = new IntPoint2D(0, max.y - min.y);

            // Integer division picks the lower of the two middle tiles when there are two; for x
            // from 0 to 3 it picks 1.
            var midX = new IntPoint2D(((max.x - min.x) / 2) + min.x, min.y);
            var midXUp = midX + new IntPoint2D(1, 0);
            var midXDown = midX - new IntPoint2D(1, 0);

            var midY = new IntPoint2D(min.x, ((max.y - min.y) / 2) + min.y);
            var midYUp = midY + new IntPoint2D(0, 1);
            var midYDown = midY - new IntPoint2D(0, 1);

            list.Add(midX);
            list.Add(midX + offsetUnitY);

            list.Add(midY);
            list.Add(midY + offsetUnitX);

            bool loop = true;
            
            while (loop)
            {
                loop = false;

                if (midXUp.x < max.x)
                {
                    loop = true;
                    list.Add(midXUp);
                    list.Add(midXUp + offsetUnitY);
                    ++midXUp.x;
                }

                if (midXDown.x > min.x)
                {
                    loop = true;
                    list.Add(midXDown);
                    list.Add(midXDown + offsetUnitY);
                    --midXDown.x;
                }

                if (midYUp.y < max.y)
                {
                    loop = true;
                    list.Add(midYUp);
                    list.Add(midYUp + offsetUnitX);
                    ++midYUp.y;
                }

                if (midYDown.y > min.y)
                {
                    loop = true;
                    list.Add(midYDown);
                    list.Add(midYDown + offsetUnitX);
                    --midYDown.y;
                }
            }

            list.Add(new IntPoint2D(min.x, min.y));
            list.Add(new IntPoint2D(min.x, max.y));
            list.Add(new IntPoint2D(max.x, min.y));
            list.Add(new IntPoint2D(max.x, max.y));

            return list;
        }

        /// <summary>
        /// True for the same tile and for each of the 8 tiles around it; (0,0) and (1,-1) are
        /// adjacent, while (0,0) and (2,0) are not.
        /// </summary>
        public static bool AreAdjacent(IntPoint2D a, IntPoint2D b)
        {
            return Math.Abs(a.x - b.x) <= 1 && Math.Abs(a.y - b.y) <= 1;
        }

        public static float Distance(IntPoint2D a, IntPoint2D b)
        {
            int dx = b.x - a.x;
            int dy = b.y - a.y;
            return Mathf.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Computed in int and returned as a float with no square root, which is enough for
        /// comparing distances.
        /// </summary>
        public static float SqrDistance(IntPoint2D a, IntPoint2D b)
        {
            int dx = b.x - a.x;
            int dy = b.y - a.y;
            return dx * dx + dy * dy;
        }

        #region Operators

        public static IntPoint2D operator -(IntPoint2D a)
        {
            return new IntPoint2D(-a.x, -a.y);
        }

        public static IntPoint2D operator -(IntPoint2D a, IntPoint2D b)
        {
            return new IntPoint2D(a.x - b.x, a.y - b.y);
        }

        public static IntPoint2D operator +(IntPoint2D a, IntPoint2D b)
        {
            return new IntPoint2D(a.x + b.x, a.y + b.y);
        }

        public static IntPoint2D operator *(IntPoint2D a, int scale)
        {
            return new IntPoint2D(a.x * scale, a.y * scale);
        }

        /// <summary>
        /// Scales each component, then rounds it with Mathf.RoundToInt, which rounds halves to the
        /// even integer; (3,5) * 0.5 gives (1.5, 2.5), which becomes (2,2).
        /// </summary>
        public static IntPoint2D operator *(IntPoint2D a, float v)
        {
            return new IntPoint2D(Mathf.RoundToInt(a.x * v), Mathf.RoundToInt(a.y * v));
        }

        public static IntPoint2D operator *(float v, IntPoint2D a)
        {
            return new IntPoint2D(Mathf.RoundToInt(a.x * v), Mathf.RoundToInt(a.y * v));
        }

        public static bool operator ==(IntPoint2D a, IntPoint2D b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(IntPoint2D a, IntPoint2D b)
        {
            return a.x != b.x || a.y != b.y;
        }

        public override bool Equals(object obj)
        {
            // Only a boxed IntPoint2D can be equal; any other type, or null, gives false.
            if (obj is IntPoint2D)
            {
                IntPoint2D point = (IntPoint2D)obj;
                return x == point.x && y == point.y;
            }

            return false;
        }

        public readonly bool Equals(IntPoint2D other)
        {
            return other.x == x && other.y == y;
        }

        public readonly bool Equals(int x, int y)
        {
            return this.x == x && this.y == y;
        }

        /// <summary>
        /// Half-open test: x must be in [x, x+width) and y in [y, y+height), so with x=0 and
        /// width=3 a point with x 3 is outside.
        /// </summary>
        public readonly bool Inside(int x, int y, int width, int height)
        {
            return this.x >= x && this.x < x + width && this.y >= y && this.y < y + height;
        }

        /// <summary>
        /// Combines x with y shifted left 16 bits. IntPoint2DComparer uses the same formula, so
        /// both agree with equality; (1,1) hashes to 65537.
        /// </summary>
        public override int GetHashCode()
        {
            return x ^ (y << 16);
        }

        public override string ToString()
        {
            return string.Format("[IntPoint2D[x={0}, y={1}]]", x, y);
        }

        #endregion

        /// <summary>
        /// Returns the signed component with the larger magnitude, and x on a tie: (2,-5) gives -5
        /// and (-3,3) gives -3.
        /// </summary>
        public readonly int LargestComponent()
        {
            return Math.Abs(x) < Math.Abs(y) ? y : x;
        }

        public readonly int LargestAbsoluteComponent()
        {
            return Math.Max(Math.Abs(x), Math.Abs(y));
        }
        /// <summary>
        /// Returns every tile on the line from start to end, both ends included, in order from
        /// start. Shallow lines (|dy| &lt; |dx|) step along x; all others step along y, including
        /// exact diagonals and start == end, which yields one tile. The helpers only step forward,
        /// so when start lies after end on the main axis the endpoints are swapped and the list is
        /// reversed.
        /// </summary>
        public static IntPoint2D[] Bresenhams(IntPoint2D start, IntPoint2D end)
        {
            List<IntPoint2D> line;
            if (Math.Abs(end.y - start.y) < Math.Abs(end.x - start.x))
            {
                if(start.x > end.x)
                {
                    line = BresenhamsLow(end, start);
                    line.Reverse();
                }else
                {
                    line = BresenhamsLow(start, end);
                }
            }else
            {
                if (start.y > end.y)
                {
                    line = BresenhamsHigh(end, start);
                    line.Reverse();
                }else
                {
                    line = BresenhamsHigh(start, end);
                }
            }
            return line.ToArray();
        }

        /// <summary>
        /// Integer Bresenham for shallow lines; it needs start.x &lt;= end.x. D tracks twice the
        /// error, and whenever it is positive, y steps by yi. Example: (0,0) to (4,2) has al (4,2)
        /// and starts with D 0, giving (0,0),(1,0),(2,1),(3,1),(4,2).
        /// </summary>
        private static List<IntPoint2D> BresenhamsLow(IntPoint2D start, IntPoint2D end)
        {
            var retval = new List<IntPoint2D>();
            var al = end - start;
            int yi = 1;
            if (al.y < 0)
            {
                yi = -1;
                al.y = -al.y;
            }
            int D = (2 * al.y) - al.x;
            int y = start.y;
            for (var x = start.x; x <= end.x; ++x)
            {
                retval.Add(new IntPoint2D(x,y));
                if(D > 0)
                {
                    y += yi;
                    D -= (2 * al.x);
                }
                D += (2 * al.y);
            }
            return retval;
        }

        /// <summary>
        /// Same as BresenhamsLow with the axes swapped: it steps y from start.y to end.y, which
        /// needs start.y &lt;= end.y, and moves x by xi whenever D is positive.
        /// </summary>
        private static List<IntPoint2D> BresenhamsHigh(IntPoint2D start, IntPoint2D end)
        {
            var retval = new List<IntPoint2D>();
            var al = end - start;
            int xi = 1;
            if (al.x < 0)
            {
                xi = -1;
                al.x = -al.x;
            }
            int D = (2 * al.x) - al.y;
            int x = start.x;
            for (var y = start.y; y <= end.y; ++y)
            {
                retval.Add(new IntPoint2D(x, y));
                if (D > 0)
                {
                    x += xi;
                    D -= (2 * al.y);
                }
                D += (2 * al.x);
            }
            return retval;
        }

        //Iterates around the tile, growing in circles as it goes.
        public static NearbyTileEnumerable NearbyTileIterator()
        {
            return new NearbyTileEnumerable();
        }

        /// <summary>
        /// The public GetEnumerator returns the struct enumerator, so foreach binds to it without
        /// boxing; the interface versions return it boxed.
        /// </summary>
        public struct NearbyTileEnumerable : IEnumerable<IntPoint2D>
        {
            public NearbyTileEnumerator GetEnumerator()
            {
                return new NearbyTileEnumerator(0);
            }

            IEnumerator<IntPoint2D> IEnumerable<IntPoint2D>.GetEnumerator()
            {
                return GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

        }

        /// <summary>
        /// Yields offsets from the origin in a square spiral. It starts at (0,0), then walks ring 1
        /// from (1,0) through (1,1),(0,1),(-1,1),(-1,0),(-1,-1),(0,-1),(1,-1), then starts ring 2
        /// at (2,-1). MoveNext always returns true, so the sequence never ends and the caller must
        /// stop it.
        /// </summary>
        public struct NearbyTileEnumerator : IEnumerator<IntPoint2D>
        {
            private IntPoint2D current;
            /// <summary>
            /// layer is the radius of the current ring; leg is the side being walked: 0 moves in
            /// +x, 1 in +y, 2 in -x and 3 in -y.
            /// </summary>
            private int layer;
            private int leg;
            public NearbyTileEnumerator(int a)
            {
                // Starts one step left of the origin so that the first MoveNext lands on (0,0).
                current = new IntPoint2D(-1, 0);
                layer = 1;
                leg = 0;
            }

            public IntPoint2D Current { get { return current; } }
            object System.Collections.IEnumerator.Current { get { return Current; } }
            /// <summary>
            /// Each call moves current one tile along the current leg and switches leg when the
            /// moving coordinate reaches plus or minus layer. Finishing leg 3 at y = -layer starts
            /// the next ring with layer + 1.
            /// </summary>
            public bool MoveNext()
            {
                switch (leg)
                {
                    case 0:
                        current.x += 1;
                        if(current.x == layer)
                        {
                            leg += 1;
                        }
                        break;
                    case 1:
                        current.y += 1;
                        if (current.y == layer)
                        {
                            leg += 1;
                        }
                        break;
                    case 2:
                        current.x -= 1;
                        if (-current.x == layer)
                        {
                            leg += 1;
                        }
                        break;
                    case 3:
                        current.y -= 1;
                        if (-current.y == layer)
                        {
                            leg = 0;
                            layer += 1;
                        }
                        break;
                }
                return true;
            }

            public void Reset()
            {
                // Assigning to this restores the starting state in place.
                this = new NearbyTileEnumerator(0);
            }

            public void Dispose()
            {
            }
        }
    }

    /// <summary>
    /// Equality comparer with the same equality and hash rules as IntPoint2D's own members, for
    /// collections given an explicit comparer.
    /// </summary>
    public class IntPoint2DComparer : IEqualityComparer<IntPoint2D>
    {
        public bool Equals(IntPoint2D a, IntPoint2D b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public int GetHashCode(IntPoint2D point)
        {
            return point.x ^ (point.y << 16);
        }
    }

}
