/*
 * Maps Rift controller inputs, or keyboard keys when VR mode is off, to Button values and tracks
 * press state per frame. ReadButtons samples every mapping once per frame into a bit mask plus a
 * 0-to-1 pressure per button. It keeps the previous mask so GetButton can report press and release
 * edges. Tick, or the first GetButton call of a frame, triggers the read. SetEnabled(false) makes
 * GetButton return false, while GetButtonPressure still returns the last sample.
 */
using Boardgame;
using UnityEngine;
using System.Collections.Generic;

namespace Prototyping.Internals
{
  public class RiftInput : IRGInputModule, RGInput
  {
    public struct ButtonInfo
    {
      /// <summary>
      /// Name of the Unity input axis or button read in VR mode.
      /// </summary>
      public string unityInputName;
      /// <summary>
      /// Key read instead when VR mode is off.
      /// </summary>
      public KeyCode editorKeyCode;
      public bool isAxis;
      /// <summary>
      /// Divisor that turns the raw axis value into pressure; a negative value selects the negative
      /// half of an axis.
      /// </summary>
      public float axisMaxValue;
      public ButtonInfo(string input, KeyCode kc, bool isAxis = false, float maxVal = 0)
      {
        this.unityInputName = input;
        this.editorKeyCode = kc;
        this.isAxis = isAxis;
        this.axisMaxValue = maxVal;
      }
    }

    public Dictionary<Button,ButtonInfo> buttonMappings;

    int lastButtonPress;
    int currButtonPress;
    int currButtonFrame;
    Dictionary<Button, float> buttonForceMap;
    bool isEnabled;

    public void Init(BaseHandTrackingController handTrackingController)
    {
    }

    public void Tick()
    {
      if (Time.frameCount != currButtonFrame)
        ReadButtons();
    }

    public void Reset()
    {
      lastButtonPress = 0;
      currButtonPress = 0;
    }

    public void SetHandGestureAsButtonPress(int handGestureInputAsButtons)
    {
    }


    void ReadButtons()
    {
      // The old mask must be saved before clearing, or Began and Released could never be detected.
      lastButtonPress = currButtonPress;
      currButtonFrame = Time.frameCount;
      currButtonPress = 0x0;
      buttonForceMap.Clear();

      foreach (var kvp in buttonMappings)
      {
        int buttonEnum = (int)kvp.Key;
        // When VR mode is off, axis mappings fall to the key branch, so their pressure there is
        // only 0 or 1.
        if (kvp.Value.isAxis && RG.VrMode)
        {
          // Example: thumbstick Y at -0.8 under LeftThumbDown (max -1) gives 0.8, above 0.7, so
          // the button counts as pressed. The same stick at +0.5 gives -0.5, which is clamped to
          // 0.
          float buttonForce = Input.GetAxis(kvp.Value.unityInputName) / kvp.Value.axisMaxValue;
          buttonForce = Mathf.Clamp01(buttonForce);
          buttonForceMap[kvp.Key] = buttonForce;
          // Triggers and sticks count as pressed only above 0.7 pressure, though smaller pressures
          // are still reported.
          if (buttonForce > 0.7f)
            currButtonPress |= buttonEnum;
        }
        else
        {
          bool isDown = RG.VrMode ? Input.GetButton(kvp.Value.unityInputName) : Input.GetKey(kvp.Value.editorKeyCode);
          buttonForceMap[kvp.Key] = isDown ? 1.0f : 0.0f;
          if (isDown)
            currButtonPress |= buttonEnum;
        }
      }
    }

    public bool GetButton(Button button, ButtonPhase phase)
    {
      if (!isEnabled)
        return false;
      if( Time.frameCount != currButtonFrame)
        ReadButtons();
      // Each Button value is used as a bit mask against the current and previous masks.
      bool pressed = (currButtonPress & (int) button) > 0;
      bool pressedLastFrame = (lastButtonPress & (int) button) > 0;

      // Began and Released are one-frame edges. Began holds only on the first frame the bit is
      // set, and Released only on the first frame after it clears.
      if (phase == ButtonPhase.Began)
        return pressed && !pressedLastFrame;
      else if (phase == ButtonPhase.Holding)
        return pressed;
      else if (phase == ButtonPhase.Released)
        return pressedLastFrame && !pressed;
      else
        return false;
    }

    public float GetButtonPressure(Button button)
    {
      // Nothing is read here; this returns the latest ReadButtons value, or 0 for a button that
      // has never been read.
      if (!buttonForceMap.ContainsKey(button))
        return 0;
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

    public RiftInput()
    {
      buttonMappings = new Dictionary<Button, ButtonInfo>();

      buttonMappings.Add(Button.A, new ButtonInfo("Rift_A", KeyCode.Z));
      buttonMappings.Add(Button.B, new ButtonInfo("Rift_B", KeyCode.X));
      buttonMappings.Add(Button.X, new ButtonInfo("Rift_X", KeyCode.C));
      buttonMappings.Add(Button.Y, new ButtonInfo("Rift_Y", KeyCode.V));
      buttonMappings.Add(Button.LeftIndex, new ButtonInfo("Rift_Left_IndexTrigger", KeyCode.LeftControl, true, 1.0f));
      buttonMappings.Add(Button.LeftGrip, new ButtonInfo("Rift_Left_HandTrigger", KeyCode.LeftAlt, true, 1.0f));

      buttonMappings.Add(Button.RightIndex, new ButtonInfo("Rift_Right_IndexTrigger", KeyCode.RightControl, true, 1.0f));
      buttonMappings.Add(Button.RightGrip, new ButtonInfo("Rift_Right_HandTrigger", KeyCode.RightAlt, true, 1.0f));

      buttonMappings.Add(Button.LeftThumbUp, new ButtonInfo("Rift_Left_ThumbY", KeyCode.W, true, 1.0f));
      // Two stick directions share one axis; the sign of the max value splits it into two buttons.
      buttonMappings.Add(Button.LeftThumbDown, new ButtonInfo("Rift_Left_ThumbY", KeyCode.S, true, -1.0f));
      buttonMappings.Add(Button.LeftThumbLeft, new ButtonInfo("Rift_Left_ThumbX", KeyCode.A, true, -1.0f));
      buttonMappings.Add(Button.LeftThumbRight, new ButtonInfo("Rift_Left_ThumbX", KeyCode.D, true, 1.0f));
      buttonMappings.Add(Button.LeftThumbPress, new ButtonInfo("Rift_Left_ThumbPress", KeyCode.Delete));

      buttonMappings.Add(Button.RightThumbUp, new ButtonInfo("Rift_Right_ThumbY", KeyCode.UpArrow, true, 1.0f));
      buttonMappings.Add(Button.RightThumbDown, new ButtonInfo("Rift_Right_ThumbY", KeyCode.DownArrow, true, -1.0f));
      buttonMappings.Add(Button.RightThumbLeft, new ButtonInfo("Rift_Right_ThumbX", KeyCode.LeftArrow, true, -1.0f));
      buttonMappings.Add(Button.RightThumbRight, new ButtonInfo("Rift_Right_ThumbX", KeyCode.RightArrow, true, 1.0f));
      buttonMappings.Add(Button.RightThumbPress, new ButtonInfo("Rift_Right_ThumbPress", KeyCode.End));

      buttonForceMap = new Dictionary<Button, float>();
      isEnabled = true;
    }
  }
}
