/*
 * Flag set of controller buttons and thumbstick directions. Values start at 1 << 1 = 2, so buttons
 * combine with OR, e.g. A | LeftGrip = 2 | 64 = 66, and Invalid (0) means no button.
 */
using System;

namespace Prototyping
{
    [Flags]
    public enum Button
    {
        Invalid            = 0,
        A = 1 << 1,
        B = 1 << 2,
        X = 1 << 3,
        Y = 1 << 4,
        LeftIndex = 1 << 5,
        LeftGrip = 1 << 6,
        RightIndex = 1 << 7,
        RightGrip = 1 << 8,
        LeftThumbLeft = 1 << 9,
        LeftThumbUp   = 1 << 10,
        LeftThumbDown = 1 << 11,
        LeftThumbRight = 1 << 12,
        RightThumbLeft = 1 << 13,
        RightThumbUp = 1 << 14,
        RightThumbDown = 1 << 15,
        RightThumbRight = 1 << 16,
        LeftThumbPress = 1 << 17,
        RightThumbPress = 1 << 18
    }
}
