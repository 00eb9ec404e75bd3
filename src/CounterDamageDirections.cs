/*
 * Bit flags for the eight directions, combinable within one byte; for example, Front | Right is 5.
 */
using System;

[Flags]
public enum CounterDamageDirections : byte
{
    None = 0,
    All = 255,
    Front = 1,
    FrontRight = 2,
    Right = 4,
    BackRight = 8,
    Back = 16,
    BackLeft = 32,
    Left = 64,
    FrontLeft = 128,
}
