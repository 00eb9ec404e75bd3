/*
 * Turns SteamVR boolean actions, or keyboard keys when no XR display is running, into a Button
 * bitmask. Reading is lazy: Tick and GetButton both call ReadButtons only when Time.frameCount
 * differs from the frame of the last read, so the mask is built at most once per frame no matter
 * how many callers ask. The previous frame's mask is kept beside the current one so press and
 * release edges can be found. Pressure values are stored per button as 0 or 1 and are rebuilt on
 * each read.
 */
using System.Collections.Generic;
using UnityEngine;
using Prototyping;
using Valve.VR;

namespace Boardgame.SteamVR
{
    /// <summary>
    /// Reads each button's SteamVR action for its hand while an XR device is present, and its
    /// editor key otherwise, as one bitmask per frame. Init and SetHandGestureAsButtonPress do
    /// nothing.
    /// </summary>
    public class SteamVRInput : IRGInputModule, RGInput
    {
        /// <summary>
        /// SteamVR action names. All four face buttons share the skip action and differ only by the
        /// hand they are read from.
        /// </summary>
        public const string skipAction = "Skip";
        public const string indexAction = "GrabPinch";
        public const string gripAction = "GrabGrip";
        public const string thumbstickPosition = "ThumbstickPosition";
         
        /// <summary>
        /// A per-button binding holding the SteamVR action name, the key used when no XR device is
        /// running, and axis fields.
        /// </summary>
        public struct ButtonInfo
        {
            public string unityInputName;
            public KeyCode editorKeyCode;
            public bool isAxis;
            public float axisMaxValue;

            public ButtonInfo(string input, KeyCode kc, bool isAxis = false, float maxVal = 0f)
            {
                unityInputName = input;
                editorKeyCode = kc;
                this.isAxis = isAxis;
                axisMaxValue = maxVal;
            }
        }

        /// <summary>
        /// ReadButtons uses only the action name and editor key of each entry, treating every
        /// button as an on/off press.
        /// </summary>
        public Dictionary<Button, ButtonInfo> buttonMappings = new Dictionary<Button, ButtonInfo>()
        {
            // SteamVR A button
            {Button.A, new ButtonInfo(skipAction, KeyCode.Z)},
            {Button.B, new ButtonInfo(skipAction, KeyCode.X)}, // SteamVR B button
            {Button.X, new ButtonInfo(skipAction, KeyCode.C)}, // SteamVR X button
            {Button.Y, new ButtonInfo(skipAction, KeyCode.V)}, // SteamVR Y button
            
            // SteamVR Left Hand Finger Tracking
            {Button.LeftIndex, new ButtonInfo(indexAction, KeyCode.JoystickButton14, false, 1f)}, // Grip trigger on controller
            {Button.LeftGrip, new ButtonInfo(gripAction, KeyCode.JoystickButton8, false, 1f)}, // Side Trigger on controller
            
            // SteamVR Right Hand Finger Tracking
            {Button.RightIndex, new ButtonInfo(indexAction, KeyCode.JoystickButton13, false, 1f)},// Grip trigger on controller
            {Button.RightGrip, new ButtonInfo(gripAction, KeyCode.JoystickButton9, false, 1f)},// Side Trigger on controller

            // SteamVR Left Hand Thumbstick
            {Button.LeftThumbUp, new ButtonInfo("LeftThumbUp", KeyCode.W, false, 1f)},
            {Button.LeftThumbDown, new ButtonInfo("LeftThumbDown", KeyCode.S, false, -1f)},
            {Button.LeftThumbLeft, new ButtonInfo("LeftThumbLeft", KeyCode.A, false, -1f)},
            {Button.LeftThumbRight, new ButtonInfo("LeftThumbRight", KeyCode.D, false, 1f)},
            {Button.LeftThumbPress, new ButtonInfo("LeftThumbPress", KeyCode.E, false, 0f)},

            // SteamVR Right Hand Thumbstick
            {Button.RightThumbUp, new ButtonInfo("RightThumbUp", KeyCode.UpArrow, false, 1f)},
            {Button.RightThumbDown, new ButtonInfo("RightThumbDown", KeyCode.DownArrow, false, -1f)},
            {Button.RightThumbLeft, new ButtonInfo("RightThumbLeft", KeyCode.LeftArrow, false, -1f)},
            {Button.RightThumbRight, new ButtonInfo("RightThumbRight", KeyCode.RightArrow, false, 1f)},
            {Button.RightThumbPress, new ButtonInfo("RightThumbPress", KeyCode.Keypad9, false, 0f)}
        };
        
        /// <summary>
        /// Bitmasks of held buttons for the previous and the current read, built by ORing each
        /// Button value cast to int, so GetButton isolates a button only if Button values are
        /// distinct bits. currButtonFrame is the frame the current mask belongs to.
        /// </summary>
        private int lastButtonPress, currButtonPress;
        private int currButtonFrame;
        private Dictionary<Button, float> buttonForceMap = new Dictionary<Button, float>();
        
        private bool isEnabled = true;
        
        /// <summary>
        /// Buttons read from the left controller. A mapped button in neither set would be read from
        /// SteamVR_Input_Sources.Any.
        /// </summary>
        readonly HashSet<Button> leftHandButtons = new HashSet<Button>()
        {
            Button.X,
            Button.Y,
            Button.LeftIndex,
            Button.LeftGrip,
            Button.LeftThumbLeft,
            Button.LeftThumbUp,
            Button.LeftThumbDown,
            Button.LeftThumbRight,
            Button.LeftThumbPress,
        };
        readonly HashSet<Button> rightHandButtons = new HashSet<Button>()
        {
            Button.A,
            Button.B,
            Button.RightIndex,
            Button.RightGrip,
            Button.RightThumbLeft,
            Button.RightThumbUp,
            Button.RightThumbDown,
            Button.RightThumbRight,
            Button.RightThumbPress,
        };

		/// <summary>
		/// True if any XR display subsystem is running; a display that is loaded but not running
		/// counts as absent.
		/// </summary>
		private bool XRDeviceIsPresent()
		{
			List<UnityEngine.XR.XRDisplaySubsystem> xrDisplaySubsystems = new List<UnityEngine.XR.XRDisplaySubsystem>();
			SubsystemManager.GetInstances(xrDisplaySubsystems);
			foreach (var xrDisplay in xrDisplaySubsystems)
			{
				if (xrDisplay.running)
					return true;
			}
			
			return false;
		}
		
        public void Init(BaseHandTrackingController handTrackingController)
        {

        }

        /// <summary>
        /// Refreshes the masks at most once per frame; if GetButton already ran earlier in the same
        /// frame, this does nothing.
        /// </summary>
        public void Tick()
        {
            if (Time.frameCount != currButtonFrame)
                ReadButtons();
        }

        /// <summary>
        /// Clears both masks but keeps currButtonFrame, so the masks stay zero for the rest of this
        /// frame. Buttons still held report Began again on the next read.
        /// </summary>
        public void Reset()
        {
            lastButtonPress = 0;
            currButtonPress = 0;
        }

        /// <summary>
        /// The previous mask is saved first, since Began and Released compare the two frames.
        /// </summary>
        private void ReadButtons()
        {
            lastButtonPress = currButtonPress;
            currButtonFrame = Time.frameCount;
            currButtonPress = 0;
            buttonForceMap.Clear();

            bool vr = XRDeviceIsPresent();
            foreach (var mapping in buttonMappings)
            {
                var source = leftHandButtons.Contains(mapping.Key) ? SteamVR_Input_Sources.LeftHand
                    : rightHandButtons.Contains(mapping.Key) ? SteamVR_Input_Sources.RightHand : SteamVR_Input_Sources.Any;
                // With an XR device, the action is read for the mapped hand; otherwise the editor
                // key is polled. Both paths give only a held or not-held state.
                bool isDown = vr ? SteamVR_Input.GetBooleanAction(mapping.Value.unityInputName).GetState(source)
                    : Input.GetKey(mapping.Value.editorKeyCode);
                // Pressure is only ever 0 or 1, mirroring the held state.
                buttonForceMap[mapping.Key] = isDown ? 1f : 0f;
                if (isDown)
                    currButtonPress |= (int)mapping.Key;
            }
        }

        public void SetHandGestureAsButtonPress(int handGestureInputAsButtons)
        {

        }

        /// <summary>
        /// Began is true only on the first frame a button is held, and Released only on the first
        /// frame after it stops. Example: a button held on frames 10 and 11 gives Began on 10,
        /// Holding on 10 and 11, and Released on 12.
        /// </summary>
        public bool GetButton(Button button, ButtonPhase phase)
        {
            if (!isEnabled)
                return false;
            if (Time.frameCount != currButtonFrame)
                ReadButtons();
            bool pressed = (currButtonPress & (int)button) > 0;
            bool lPressed = (lastButtonPress & (int)button) > 0;

            if (phase == ButtonPhase.Began)
                return pressed && !lPressed;
            else if (phase == ButtonPhase.Holding)
                return pressed;
            else if (phase == ButtonPhase.Released)
                return lPressed && !pressed;
            return false;
        }

        /// <summary>
        /// Does not trigger a read and ignores isEnabled, so it returns the values from the last
        /// read; a button that was never read gives 0.
        /// </summary>
        public float GetButtonPressure(Button button)
        {
            if (!buttonForceMap.ContainsKey(button))
            {
                return 0;
            }
            return buttonForceMap[button];
        }

        /// <summary>
        /// Only GetButton checks this flag; Tick and GetButtonPressure do not.
        /// </summary>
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
