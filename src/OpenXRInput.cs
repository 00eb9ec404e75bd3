/*
 * Reads XR controller state each frame into a button bitmask and a per-button pressure map, and
 * answers press queries by comparing this frame's mask with the last one. Three mapping tables tie
 * each Button to a hand, an XR feature and an editor key: digital buttons, triggers and grips read
 * as axes, and thumbstick directions read from one component of a 2D axis. When hand tracking is
 * on, HandTrackingInput may supply digital, trigger and grip values instead. ReadInput runs at
 * most once per frame, started by Tick or by the first GetButton call. Outside VR mode, editor
 * keys stand in for the devices.
 */
using Prototyping;
using Prototyping.Internals;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

public class OpenXRInput : IRGInputModule, RGInput
{

    private enum Hand
    {
        LEFT = 0,
        RIGHT = 1
    }

    private enum VectorAxis
    {
        X = 0,
        Y = 1
    }

    /// <summary>
    /// One mapping holds the hand to read, the XR feature, the key used outside VR mode, the value
    /// that counts as a full press, and which vector component to use for 2D axes.
    /// </summary>
    private struct InputInfo<T>
    {
        public Hand hand;
        public InputFeatureUsage<T> unityInputFeature;
        public KeyCode editorKeyCode;
        /// <summary>
        /// Divisor for the raw value in HandleAxisValue. A negative value makes the negative half
        /// of the axis count as pressed.
        /// </summary>
        public float axisMaxValue;
        public VectorAxis vectorAxis;

        public InputInfo(Hand hand, InputFeatureUsage<T> input, KeyCode kc, float maxVal = 0f, VectorAxis vectorAxis = VectorAxis.X)
        {
            this.hand = hand;
            this.unityInputFeature = input;
            this.editorKeyCode = kc;
            this.axisMaxValue = maxVal;
            this.vectorAxis = vectorAxis;
        }
    }

    private readonly Dictionary<Button, InputInfo<bool>> buttonMappings = new Dictionary<Button, InputInfo<bool>>
    {
        { Button.A, new InputInfo<bool>(Hand.RIGHT, CommonUsages.primaryButton, KeyCode.Z) },
        { Button.B, new InputInfo<bool>(Hand.RIGHT, CommonUsages.secondaryButton, KeyCode.X) },
        { Button.X, new InputInfo<bool>(Hand.LEFT, CommonUsages.primaryButton, KeyCode.C) },
        { Button.Y, new InputInfo<bool>(Hand.LEFT, CommonUsages.secondaryButton, KeyCode.V) },
        { Button.LeftThumbPress, new InputInfo<bool>(Hand.LEFT, CommonUsages.primary2DAxisClick, KeyCode.Delete) },
        { Button.RightThumbPress, new InputInfo<bool>(Hand.RIGHT, CommonUsages.primary2DAxisClick, KeyCode.End) }
    };

    private readonly Dictionary<Button, InputInfo<float>> axisMappings = new Dictionary<Button, InputInfo<float>>
    {
        { Button.LeftIndex, new InputInfo<float>(Hand.LEFT, CommonUsages.trigger, KeyCode.Z, 1f) },
        { Button.LeftGrip, new InputInfo<float>(Hand.LEFT, CommonUsages.grip, KeyCode.X, 1f) },
        { Button.RightIndex, new InputInfo<float>(Hand.RIGHT, CommonUsages.trigger, KeyCode.C, 1f) },
        { Button.RightGrip, new InputInfo<float>(Hand.RIGHT, CommonUsages.grip, KeyCode.V, 1f) }
    };
    /// <summary>
    /// Each thumbstick direction reads one component of primary2DAxis. With a max of -1, a stick at
    /// y = -0.8 gives 0.8 for ThumbDown, and ThumbUp gets -0.8 clamped to 0.
    /// </summary>
    private readonly Dictionary<Button, InputInfo<Vector2>> axis2DMappings = new Dictionary<Button, InputInfo<Vector2>>
    {
        { Button.LeftThumbUp, new InputInfo<Vector2>(Hand.LEFT, CommonUsages.primary2DAxis, KeyCode.W, 1f, VectorAxis.Y) },
        { Button.LeftThumbDown, new InputInfo<Vector2>(Hand.LEFT, CommonUsages.primary2DAxis, KeyCode.S, -1f, VectorAxis.Y) },
        { Button.LeftThumbLeft, new InputInfo<Vector2>(Hand.LEFT, CommonUsages.primary2DAxis, KeyCode.A, -1f, VectorAxis.X) },
        { Button.LeftThumbRight, new InputInfo<Vector2>(Hand.LEFT, CommonUsages.primary2DAxis, KeyCode.D, 1f, VectorAxis.X) },
        { Button.RightThumbUp, new InputInfo<Vector2>(Hand.RIGHT, CommonUsages.primary2DAxis, KeyCode.UpArrow, 1f, VectorAxis.Y) },
        { Button.RightThumbDown, new InputInfo<Vector2>(Hand.RIGHT, CommonUsages.primary2DAxis, KeyCode.DownArrow, -1f, VectorAxis.Y) },
        { Button.RightThumbLeft, new InputInfo<Vector2>(Hand.RIGHT, CommonUsages.primary2DAxis, KeyCode.LeftArrow, -1f, VectorAxis.X) },
        { Button.RightThumbRight, new InputInfo<Vector2>(Hand.RIGHT, CommonUsages.primary2DAxis, KeyCode.RightArrow, 1f, VectorAxis.X) }
    };

    /// <summary>
    /// Button bitmasks: Button values are cast to int and OR-ed, so each Button acts as a bit flag.
    /// lastButtonPress is the previous read's mask and currButtonPress this read's.
    /// handGestureButtonPress holds bits set from outside for the next read.
    /// </summary>
    private int lastButtonPress = 0, handGestureButtonPress = 0, currButtonPress = 0;
    /// <summary>
    /// Frame number of the last read, which guards against reading twice in one frame.
    /// </summary>
    private int currButtonFrame;
    private Dictionary<Button, float> buttonForceMap = new Dictionary<Button, float>();
    /// <summary>
    /// Reused device list, cleared before each lookup rather than allocated per mapping.
    /// </summary>
    private List<InputDevice> sources = new List<InputDevice>();

    private bool isEnabled = true;

    private readonly HandTrackingInput handTrackingInput = new HandTrackingInput();

    public void Init(BaseHandTrackingController handTrackingController)
    {
        handTrackingInput.Init(handTrackingController);
    }

    /// <summary>
    /// Reads at most once per frame. GetButton does the same check, so whichever runs first in a
    /// frame does the read.
    /// </summary>
    public void Tick()
    {
        if (Time.frameCount != currButtonFrame)
            ReadInput();
    }

    public void Reset()
    {
        lastButtonPress = 0;
        currButtonPress = 0;
        handGestureButtonPress = 0;
        handTrackingInput.Reset();
    }

    /// <summary>
    /// Bits set here are OR-ed into the next ReadButtons result and then cleared, so they count as
    /// pressed for one read.
    /// </summary>
    public void SetHandGestureAsButtonPress(int handGestureInputAsButtons)
    {
        handGestureButtonPress = handGestureInputAsButtons;
    }

    /// <summary>
    /// Shifts current into last before clearing, which lets GetButton detect Began and Released
    /// edges. The pressure map is rebuilt from scratch.
    /// </summary>
    private void ReadInput()
    {
        lastButtonPress = currButtonPress;
        currButtonFrame = Time.frameCount;
        currButtonPress = 0;
        buttonForceMap.Clear();

        ReadButtons();
        ReadAxes();
        ReadAxes2D();
    }

    /// <summary>
    /// Returns the first device at the node, or a default InputDevice when none is present.
    /// </summary>
    public InputDevice GetDeviceAtNode(XRNode node)
    {
        List<InputDevice> devices = new List<InputDevice>();
        InputDevices.GetDevicesAtXRNode(node, devices);
        if (devices.Count > 0)
            return devices[0];
        else
            return new InputDevice();
    }

    private void ReadButtons()
    {
        foreach (KeyValuePair<Button, InputInfo<bool>> mapping in buttonMappings)
        {
            sources.Clear();
            GetSources(mapping.Value.hand, sources);

            // Hand tracking takes over a mapping only when it reports a value. Otherwise the
            // controllers or editor keys are read.
            if (MotherbrainGlobalVars.IsUsingHandTracking() && handTrackingInput.TryGetButton(mapping.Key, out var isPressed))
            {
                HandleButtonPress(mapping.Key, isPressed);
            }
            else
            {
                // With several devices on one hand, each writes the pressure map in turn, so the
                // last device's value is kept, while any pressed device sets the bit.
                foreach (InputDevice source in sources)
                {
                    bool down;
                    if (RG.VrMode)
                    {
                        source.TryGetFeatureValue(mapping.Value.unityInputFeature, out down);
                    }
                    else
                    {
                        down = Input.GetKey(mapping.Value.editorKeyCode);
                    }
                    HandleButtonPress(mapping.Key, down);
                }
            }
        }

        // Gesture bits are merged after all controller buttons and cleared, so they last a single
        // read.
        currButtonPress |= handGestureButtonPress;
        handGestureButtonPress = 0;
    }

    private void ReadAxes()
    {
        foreach (KeyValuePair<Button, InputInfo<float>> mapping in axisMappings)
        {
            sources.Clear();
            GetSources(mapping.Value.hand, sources);

            if (MotherbrainGlobalVars.IsUsingHandTracking() && handTrackingInput.TryGetButton(mapping.Key, out var isPressed))
            {
                HandleButtonPress(mapping.Key, isPressed);
            }
            else
            {
                foreach (InputDevice source in sources)
                {
                    if (RG.VrMode)
                    {
                        source.TryGetFeatureValue(mapping.Value.unityInputFeature, out float axisValue);
                        HandleAxisValue(mapping.Key, axisValue, mapping.Value.axisMaxValue);
                    }
                    else
                    {
                        // Outside VR, the key gives full or zero pressure, not a graded value.
                        HandleButtonPress(mapping.Key, Input.GetKey(mapping.Value.editorKeyCode));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Thumbstick directions are never taken from hand tracking, only from devices or keys.
    /// </summary>
    private void ReadAxes2D()
    {
        foreach (KeyValuePair<Button, InputInfo<Vector2>> mapping in axis2DMappings)
        {
            sources.Clear();
            GetSources(mapping.Value.hand, sources);

            foreach (InputDevice source in sources)
            {
                if (RG.VrMode)
                {
                    source.TryGetFeatureValue(mapping.Value.unityInputFeature, out Vector2 vecValue);
                    float axisValue = mapping.Value.vectorAxis == VectorAxis.X ? vecValue.x : vecValue.y;
                    HandleAxisValue(mapping.Key, axisValue, mapping.Value.axisMaxValue);
                }
                else
                {
                    HandleButtonPress(mapping.Key, Input.GetKey(mapping.Value.editorKeyCode));
                }
            }
        }
    }

    private void GetSources(Hand hand, List<InputDevice> sources)
    {
        if (hand == Hand.LEFT)
            InputDevices.GetDevicesAtXRNode(XRNode.LeftHand, sources);
        else
            InputDevices.GetDevicesAtXRNode(XRNode.RightHand, sources);
    }

    /// <summary>
    /// Digital input gives pressure 1 or 0. A press sets the button's bit, and a release leaves the
    /// mask alone because it was cleared at the start of the read.
    /// </summary>
    private void HandleButtonPress(Button button, bool isDown)
    {
        buttonForceMap[button] = isDown ? 1f : 0f;
        if (isDown)
            currButtonPress |= (int)button;
    }

    /// <summary>
    /// Divides by axisMaxValue, clamps to 0..1, and counts as pressed above 0.7. For example, a
    /// trigger at 0.75 sets the bit, while 0.6 only records pressure.
    /// </summary>
    private void HandleAxisValue(Button axis, float axisValue, float axisMaxValue)
    {
        float axisPercentage = axisValue / axisMaxValue;
        axisPercentage = Mathf.Clamp01(axisPercentage);
        buttonForceMap[axis] = axisPercentage;
        if (axisPercentage > 0.7f)
        {
            currButtonPress |= (int)axis;
        }
    }

    /// <summary>
    /// Returns false for everything while disabled. Began means set now but not in the last read,
    /// Released means set in the last read but not now, and Holding means set now. Any other phase
    /// gives false.
    /// </summary>
    public bool GetButton(Button button, ButtonPhase phase)
    {
        if (!isEnabled)
            return false;
        // If no read has run this frame, a full read is done now, as Tick would.
        if (Time.frameCount != currButtonFrame)
            ReadInput();

        bool isDown = (currButtonPress & (int)button) > 0;
        bool wasDown = (lastButtonPress & (int)button) > 0;

        if (phase == ButtonPhase.Began)
            return isDown && !wasDown;
        else if (phase == ButtonPhase.Holding)
            return isDown;
        else if (phase == ButtonPhase.Released)
            return wasDown && !isDown;

        return false;
    }

    /// <summary>
    /// Pressure from the latest read, or 0 for buttons not read.
    /// </summary>
    public float GetButtonPressure(Button button)
    {
        return buttonForceMap.ContainsKey(button) ? buttonForceMap[button] : 0f;
    }

    public void SetEnabled(bool enabled)
    {
        isEnabled = enabled;
    }

    public bool GetEnabled()
    {
        return isEnabled;
    }

    /// <summary>
    /// The editor key for a digital button, or the default KeyCode (None) when the button is not in
    /// buttonMappings.
    /// </summary>
    public KeyCode GetButtonKey(Button button)
    {
        KeyCode result = new KeyCode();
        if (buttonMappings.ContainsKey(button))
            result = buttonMappings[button].editorKeyCode;
        return result;
    }

    /// <summary>
    /// Same lookup over the trigger and grip table. Thumbstick keys are not covered.
    /// </summary>
    public KeyCode GetAxisKey(Button button)
    {
        KeyCode result = new KeyCode();
        foreach (KeyValuePair<Button, InputInfo<float>> mapping in axisMappings)
        {
            if (mapping.Key.Equals(button))
            {
                result = mapping.Value.editorKeyCode;
                break;
            }
        }
        return result;
    }
}
