using UnityEngine;
using UnityEngine.Assertions;

namespace Boardgame.Haptic
{
    /// <summary>
    /// Named haptic patterns; None is the default.
    /// </summary>
    public enum HapticId
    {
        None,
        DefaultClickButton,
        DefaultHoverButton,
        StartTurn,
        DiceFeedback,
        CardFeedback,
        PieceFeedback,
        DownedHMDVibrate,
        AdvancedHoverButton,
        AdvancedClickButton,
        AdvancedStartTurn,
    }
}
