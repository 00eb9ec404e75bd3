/*
 * Declares the input contract that RG exposes: button state by phase, button pressure, and an
 * enable switch. GetDeviceAtNode has a default body returning a default InputDevice value, so
 * implementations may omit it.
 */
using System.Runtime.CompilerServices;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Modding;
using Boardgame.SteamVR;
using JetBrains.Annotations;
using Photon.Pun;
using Photon.Realtime;
using Prototyping.Internals;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.XR;

namespace Prototyping
{
	public interface RGInput
	{
        InputDevice GetDeviceAtNode(XRNode node)
        {
	        return default;
        }
		bool GetButton(Button button, ButtonPhase phase);
		float GetButtonPressure(Button button);
		void SetEnabled(bool enabled);
		bool GetEnabled();
	}
}
