/*
 * A serializable set of default key bindings for the trailer camera tools, grouped under inspector
 * headers for GUI, targets, field of view, rotation speed, smoothing and offsets. It only stores
 * KeyCodes and reads no input itself.
 */
namespace TrailerTools
{
    using System;
    using UnityEngine;

    [Serializable]
    public class TrailerKeybinds
    {
        [Header("GUI")]
        public KeyCode openGUI = KeyCode.L;

        /// <summary>
        /// Has the same default key as resetTarget. VFXcontrolVFX also reads Alpha1 to Alpha5 for
        /// its test effects, which overlaps this binding and the Alpha3 and Alpha4 offset keys.
        /// </summary>
        public KeyCode resetAll = KeyCode.Alpha1;

        [Header("Targets")]
        public KeyCode nextTarget = KeyCode.T;

        public KeyCode previousTarget = KeyCode.R;

        public KeyCode resetTarget = KeyCode.Alpha1;

        [Header("Field of View")]
        public KeyCode increaseFov = KeyCode.K;

        public KeyCode decreaseFov = KeyCode.Comma;

        public KeyCode resetFov = KeyCode.I;

        [Header("Rotation Speed")]
        public KeyCode increaseRotationSpeed = KeyCode.U;

        public KeyCode decreaseRotationSpeed = KeyCode.J;

        public KeyCode resetRotationSpeed = KeyCode.O;

        [Header("Movement Smooth Time")]
        public KeyCode increaseMovementSmoothing = KeyCode.G;

        public KeyCode decreaseMovementSmoothing = KeyCode.B;

        /// <summary>
        /// T is also the default for nextTarget.
        /// </summary>
        public KeyCode resetMovementSmoothing = KeyCode.T;

        [Header("Rotation Smooth Time")]
        public KeyCode increaseRotationSmoothing = KeyCode.H;

        public KeyCode decreaseRotationSmoothing = KeyCode.N;

        public KeyCode resetRotationSmoothing = KeyCode.Y;

        [Header("Position Offset")]
        public KeyCode localOffsetUp = KeyCode.W;

        public KeyCode localOffsetDown = KeyCode.S;

        public KeyCode localOffsetLeft = KeyCode.A;

        public KeyCode localOffsetRight = KeyCode.D;

        /// <summary>
        /// Forward and back offsets sit on the number row (3 and 4), apart from the W/A/S/D offset
        /// keys.
        /// </summary>
        public KeyCode localOffsetBackw = KeyCode.Alpha4;

        public KeyCode localOffsetForw = KeyCode.Alpha3;

        public KeyCode localOffsetReset = KeyCode.Z;

        [Header("Rotation Offset")]
        public KeyCode localNegativePitchRotation = KeyCode.UpArrow;

        public KeyCode localNegativeYawRotation = KeyCode.RightArrow;

        public KeyCode localPositivePitchRotation = KeyCode.DownArrow;

        public KeyCode localPositiveYawRotation = KeyCode.LeftArrow;

        public KeyCode localeRotationReset = KeyCode.KeypadPlus;
    }
}
