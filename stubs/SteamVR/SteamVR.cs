// Stand-in for the SteamVR plugin's input (Valve.VR: the runtime's boolean actions): each action the game names is bound
// to a button of the controller in the hand asked for, read from the XR input devices (the simulated controllers here).
using System;
using System.Collections.Generic;
using UnityEngine.XR;

namespace Valve.VR
{
    public enum SteamVR_Input_Sources { Any, LeftHand, RightHand }

    public static class SteamVR_Input
    {
        static readonly Dictionary<string, SteamVR_Action_Boolean> s_Actions = new Dictionary<string, SteamVR_Action_Boolean>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The boolean action of that name (names compared ignoring case, as the plugin does by default).</summary>
        public static SteamVR_Action_Boolean GetBooleanAction(string actionName)
        {
            if (!s_Actions.TryGetValue(actionName, out var action))
                s_Actions[actionName] = action = new SteamVR_Action_Boolean(actionName);
            return action;
        }
    }

    /// <summary>
    /// A boolean action with the runtime's binding for a controller that has a trigger, a grip, two face buttons and a
    /// stick: Skip = either face button, GrabPinch = the trigger, GrabGrip = the grip, ...ThumbUp/Down/Left/Right = the
    /// stick pushed past 0.7 that way, ...ThumbPress = the stick clicked. An action bound to nothing is never on.
    /// </summary>
    public sealed class SteamVR_Action_Boolean
    {
        const float Threshold = 0.7f;
        readonly string m_Name;

        internal SteamVR_Action_Boolean(string name) => m_Name = name;

        public bool GetState(SteamVR_Input_Sources inputSource)
        {
            if (inputSource == SteamVR_Input_Sources.Any)
                return GetState(SteamVR_Input_Sources.LeftHand) || GetState(SteamVR_Input_Sources.RightHand);
            var device = InputDevices.GetDeviceAtXRNode(inputSource == SteamVR_Input_Sources.LeftHand ? XRNode.LeftHand : XRNode.RightHand);
            if (!device.isValid) return false;
            var name = m_Name.ToLowerInvariant();
            if (name == "skip") return Button(device, CommonUsages.primaryButton) || Button(device, CommonUsages.secondaryButton);
            if (name == "grabpinch") return Axis(device, CommonUsages.trigger) > Threshold;
            if (name == "grabgrip") return Axis(device, CommonUsages.grip) > Threshold;
            if (name.EndsWith("thumbpress")) return Button(device, CommonUsages.primary2DAxisClick);
            device.TryGetFeatureValue(CommonUsages.primary2DAxis, out UnityEngine.Vector2 stick);
            if (name.EndsWith("thumbup")) return stick.y > Threshold;
            if (name.EndsWith("thumbdown")) return stick.y < -Threshold;
            if (name.EndsWith("thumbleft")) return stick.x < -Threshold;
            if (name.EndsWith("thumbright")) return stick.x > Threshold;
            return false;
        }

        static bool Button(InputDevice device, InputFeatureUsage<bool> usage) => device.TryGetFeatureValue(usage, out bool value) && value;

        static float Axis(InputDevice device, InputFeatureUsage<float> usage) => device.TryGetFeatureValue(usage, out float value) ? value : 0f;
    }
}
