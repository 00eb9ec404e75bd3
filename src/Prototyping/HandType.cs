/*
 * Flag hand kinds; combinations include Dominant = Left | Right = 6 and LaserLeft = 8 | 2 = 10.
 */
using System;

namespace Prototyping
{
    [Flags]
    public enum HandType
    {
        Invalid = 0,
        Left  = 1 << 1,
        Right = 1 << 2,
        Laser = 1 << 3,
        Mouse = 1 << 4,
        Remote = 1 << 5,
        
        Dominant = Left | Right,
        LaserLeft = Laser | Left,
        LaserRight = Laser | Right
    }
}
