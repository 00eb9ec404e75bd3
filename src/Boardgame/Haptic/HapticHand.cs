/*
 * Which hand a haptic effect targets, Unspecified being the default.
 */
using UnityEngine;

namespace Boardgame.Haptic
{
    public enum HapticHand
    {
        Unspecified,
        LeftHand,
        RightHand
    }
}
