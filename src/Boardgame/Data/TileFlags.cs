/*
 * Bit masks for per-tile data; the low masks use bits 0 to 8 and the high ones bits 25 to 31, so
 * no two overlap.
 */
using UnityEngine;
using Boardgame.LayerCake;
using Boardgame.BoardEntities;
using Boardgame.BoardEntities.Abilities;

namespace Boardgame.Data
{
    /// <summary>
    /// Tile bit flags. Bits 0 to 3 are wall directions and bit 4 marks a move blocker.
    /// </summary>
    public static class TileFlags
    {
        public const int N = 1 << 0;
        public const int S = 1 << 1;
        public const int E = 1 << 2;
        public const int W = 1 << 3;

        public const int MoveBlocker          = 1 << 4;
        public const int Walkable             = 1 << 5;
        public const int BlocksVision         = 1 << 6;
        public const int BlocksWalking        = 1 << 7;
        public const int Stair                = 1 << 8;
        /// <summary>
        /// Both bits together, 64 | 128 = 192; a test against this mask is nonzero if either bit is
        /// set.
        /// </summary>
        public const int BlocksVisionAndWalking = BlocksVision | BlocksWalking;

        /// <summary>
        /// 0x80000000 exceeds int.MaxValue, so unchecked stores it as the sign bit, -2147483648;
        /// test it with != 0, not &gt; 0.
        /// </summary>
        public const int Interactable         = unchecked ((int)0x80000000);
        public const int Door                 = 0x40000000;

        public const int InteractableStackable          = 0x20000000;
        public const int MissingColllider               = 0x10000000;
        public const int SnakeBoss                      = 0x08000000;
        public const int ThroneLocation                 = 0x04000000;
        public const int LevelMerchant                  = 0x02000000;
    }
}
