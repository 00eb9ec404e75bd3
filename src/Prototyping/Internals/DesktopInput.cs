/*
 * Polls Unity's legacy Input and turns the buttonMappings table into a bitmask of pressed buttons
 * plus a pressure value for each button. ReadButtons keeps the previous frame's mask, so GetButton
 * can tell the Began, Holding and Released phases apart by comparing the two masks. Tick and
 * GetButton both refresh lazily, keyed on Time.frameCount, so the first caller in a frame reads
 * the input and later callers reuse it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Prototyping.Internals
{
    public class DesktopInput : IRGInputModule
    {
        /// <summary>
        /// Each (int)Button is ORed into one mask, so buttons that share bits cannot be told apart.
        /// Thumb up and down share one axis with opposite signs of axisMaxValue, so each counts
        /// only in its own direction. Keyboard keys are read only for entries that are not axes.
        /// </summary>
        public Dictionary<Button, ButtonInfo> buttonMappings = new Dictionary<Button, ButtonInfo>() {
            { Button.B, new ButtonInfo("Rift_B", KeyCode.C, false, 0f)},
            { Button.RightIndex, new ButtonInfo("Rift_Right_IndexTrigger", KeyCode.Alpha2, true, 1f) },
            { Button.RightGrip, new ButtonInfo("Rift_Right_HandTrigger", KeyCode.RightAlt, true, 1f) },

            { Button.RightThumbUp, new ButtonInfo("Rift_Right_ThumbY", KeyCode.UpArrow, true, -1f) },
            { Button.RightThumbDown, new ButtonInfo("Rift_Right_ThumbY", KeyCode.DownArrow, true, 1f) },
            { Button.RightThumbLeft, new ButtonInfo("Rift_Right_ThumbX", KeyCode.LeftArrow, true, -1f) },
            { Button.RightThumbRight, new ButtonInfo("Rift_Right_ThumbX", KeyCode.RightArrow, true, 1f) },
            { Button.RightThumbPress, new ButtonInfo("Rift_Right_ThumbPress", KeyCode.RightControl, false, 0f) },
        };

        public struct ButtonInfo {
            public string unityInputName;
            public KeyCode editorKeyCode;
            public bool isAxis;
            /// <summary>
            /// Divisor that scales an axis reading so that full deflection in the wanted direction
            /// gives 1; a negative value selects the negative direction.
            /// </summary>
            public float axisMaxValue;

            public ButtonInfo(string input, KeyCode kc, bool isAxis = false, float maxVal = 0f)
            {
                this.unityInputName = input;
                this.editorKeyCode = kc;
                this.isAxis = isAxis;
                this.axisMaxValue = maxVal;
            }
        }

        /// <summary>
        /// Masks of pressed buttons for the previous and the current read.
        /// </summary>
        int lastButtonPress = 0;
        int currButtonPress = 0;

        /// <summary>
        /// Frame number of the last read; it starts at 0.
        /// </summary>
        int currButtonFrame = 0;

        Dictionary<Button, float> buttonForceMap = new Dictionary<Button, float>();

        bool isEnabled = true;

        public void Init(BaseHandTrackingController handTrackingController)
        {
        }
        public void Tick()
        {
            if (Time.frameCount != currButtonFrame)
            {
                ReadButtons();
            }
        }
        public void Reset()
        {
            // currButtonFrame is left unchanged, so the next read happens on the next frame. A
            // button still held then reports Began again, because the previous mask is empty.
            lastButtonPress = 0;
            currButtonPress = 0;
        }
        public void SetHandGestureAsButtonPress(int handGestureInputAsButtons)
        {
        }

        void ReadButtons()
        {
            // The previous mask must be saved before the current one is cleared, or Began and
            // Released could never be detected.
            lastButtonPress = currButtonPress;

            currButtonFrame = Time.frameCount;
            currButtonPress = 0;
            buttonForceMap.Clear();

            foreach (var kvp in buttonMappings)    
            {
                int buttonEnum = (int)kvp.Key;

                if (kvp.Value.isAxis)
                {
                    // Rift_Right_ThumbY at -0.8 gives 0.8 for ThumbUp (max -1), while ThumbDown
                    // (max 1) gets -0.8, which Clamp01 turns into 0.
                    float axisForce = Input.GetAxis(kvp.Value.unityInputName) / kvp.Value.axisMaxValue;
                    axisForce = Mathf.Clamp01(axisForce);

                    buttonForceMap[kvp.Key] = axisForce;
                    // The pressure is stored even below the 0.7 press threshold.
                    if (axisForce > 0.7f)
                    {
                        currButtonPress |= buttonEnum;
                    }
                }
                else
                {
                    // Either the named Unity button or its fallback key counts as pressed.
                    bool buttonPressed = Input.GetButton(kvp.Value.unityInputName) || Input.GetKey(kvp.Value.editorKeyCode);

                    buttonForceMap[kvp.Key] = buttonPressed ? 1f : 0f;

                    if (buttonPressed)
                    {
                        currButtonPress |= buttonEnum;
                    }
                }
            }
        }

        public bool GetButton(Button button, ButtonPhase phase)
        {
            // While disabled every phase reads false, but GetButtonPressure still returns the last
            // values read.
            if (!isEnabled)
                return false;

            if (Time.frameCount != currButtonFrame)
            {
                ReadButtons();
            }
            // Began is true only on the first frame of a press, and Released only on the first
            // frame after it ends.
            bool pressedThisFrame = (currButtonPress & (int)button) > 0;
            bool pressedLastframe = (lastButtonPress & (int)button) > 0;

            if (phase == ButtonPhase.Began)
                return pressedThisFrame && !pressedLastframe;
            else if (phase == ButtonPhase.Holding)
                return pressedThisFrame;
            else if (phase == ButtonPhase.Released)
                return (pressedLastframe && !pressedThisFrame);

            return false;
        }

        public float GetButtonPressure(Button button)
        {
            // Buttons absent from buttonMappings, such as LeftGrip, always read 0 here and never
            // read as pressed in GetButton.
            if (!buttonForceMap.ContainsKey(button)) return 0;
            return buttonForceMap[button];
        }

        public void SetEnabled(bool enabled)
        {
            isEnabled = enabled;
        }
        public bool GetEnabled()
        {
            return isEnabled;
        }


    }
}
