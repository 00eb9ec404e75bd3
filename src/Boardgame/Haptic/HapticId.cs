/*
 * Identifiers for haptic patterns, including per-platform button, menu and trigger variants.
 */
using UnityEngine;
using UnityEngine.Assertions;

namespace Boardgame.Haptic
{
    public enum HapticId
    {
        /// <summary>
        /// Values are implicit ordinals from None = 0, so inserting a member renumbers every one
        /// after it; TriggerPulse2 is 28.
        /// </summary>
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
        ButtonClick_Default,
        ButtonClick_PS5,
        ButtonUnClick_Default,
        ButtonUnClick_PS5,
        UIClick,
        UIToggle,
        UICancel,
        UIHoverStarted,
        haptic_Xbox_PrimaryPulse_Soft,
        haptic_ps5_Sine,
        CardDrag,
        CardDragBoth,
        MenuButtonPs5,
        MenuButtonXbox,
        DefaultButtonUI,
        DefaultButtonUIPS5,
        KnobStep2,
        TriggerPulse2,
    }
}
