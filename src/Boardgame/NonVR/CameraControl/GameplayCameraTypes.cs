/*
 * Defines the vocabulary of the gameplay camera: what it can target, which manual controls are
 * allowed as combinable flags, its focus modes and behaviour states, and how many highlights to
 * show. Two serializable structs hold inspector-editable timing. HighlightAnimationSetting
 * describes one camera move, and FocusBehaviorSettings holds distance limits plus one such setting
 * for each highlighted event.
 */
using System;
using UnityEngine;

namespace Boardgame.NonVR.CameraControl
{
    public enum CameraTargetType
    {
        Character,
        Dice,
        Action,
    }

    /// <summary>
    /// Bit flags are combined with | and tested with &amp;. Bit 0 is unused, so MoveXZ is 2, MoveY
    /// is 4 and Distance is 8, and MoveXYZ is 2 | 4 = 6.
    /// </summary>
    [Flags]
    public enum CameraControlTypes
    {
        None = 0,
        MoveXZ = 1 << 1,
        MoveY = 1 << 2,
        MoveXYZ = MoveXZ | MoveY,
        Distance = 1 << 3,
        RotateAround = 1 << 4,
        SwitchFocus = 1 << 5,
        TiltVertical = 1 << 6,
        /// <summary>
        /// ~0 is -1, with every bit set, so testing any flag against All succeeds, including bits
        /// that no member names.
        /// </summary>
        All = ~0,
    }

    public enum FocusCameraMode
    {
        None,
        FollowTarget,
        FreeTarget,
        FixedAnimation,
        ActionAnimation,
    }

    public enum CameraBehaviorState
    {
        Focus,
        Freedom,
        FixedPosition,
        Cinematic,
    }
    
    public enum ShowHighlightPriorityLevel
    {
        All,          
        MoreImportant,   
        MostImportant,  
        None        
    }

    /// <summary>
    /// Timing for one camera move; animationType picks a LeanTween easing curve.
    /// </summary>
    [Serializable]
    public struct HighlightAnimationSetting
    {
        public float cameraAdjustmentTime;
        public float postAnimationDelay;
        public LeanTweenType animationType;
        public float startDelay;
    }

    [Serializable]
    public struct FocusBehaviorSettings
    {
        public float minDistanceBetweenPiecesOnScreen;
        public float maxDistanceBetweenPiecesOnScreen;
        public float minDistanceForActionAnimation;
        public float lookForRightAngleOffset;
        public HighlightAnimationSetting action;
        public HighlightAnimationSetting move;
        public HighlightAnimationSetting focusHero;
        public HighlightAnimationSetting restoreDistance;
        public HighlightAnimationSetting endGameKey;
        public HighlightAnimationSetting interactableDiscovered;
        public HighlightAnimationSetting openDoor;
        public HighlightAnimationSetting externalAnimationDefaults; // Must be explicitly assigned per external animation; use this only when no value is assigned
        [Tooltip("Tutorial animation")] public HighlightAnimationSetting fixedFocus;
        [Tooltip("Camera view from avatar mask")] public HighlightAnimationSetting fixedPosition;
    }
}
