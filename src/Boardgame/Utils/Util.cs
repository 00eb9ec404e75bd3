/*
 * Fills every cell of a two-dimensional array with one value, row by row; an array with a
 * zero-length dimension is left untouched.
 */
using UnityEngine;
using Boardgame.BoardEntities;
using Boardgame.Data;

namespace Boardgame.Utils
{
    public static class Util
    {
        public static void Memset<T>(this T[,] dst, T value)
        {
            int dim1 = dst.GetLength(0);
            int dim2 = dst.GetLength(1);
            for (int r = 0; r < dim1; ++r)
            {
                for (int c = 0; c < dim2; ++c)
                {
                    dst[r, c] = value;
                }
            }
        }
    }
}
