/*
 * Carries arcade-style input from its sources to game logic. RetroBoxInputState is a plain
 * snapshot of joystick axes and two buttons, and its ToString prints the axes to two decimals.
 * RetroBoxInputHandler stores five callbacks given by SetListeners and forwards each On... call to
 * the matching one. Stop clears all five by setting them to null.
 */
using System;
using UnityEngine;


namespace Bowser.RetroBox
{
	public class RetroBoxInputState
	{
		public float joystickX;
		public float joystickY;
		public bool primaryButton;
		public bool secondaryButton;

		public override string ToString()
		{
			return $"[RBInput J=({joystickX:n2},{joystickY:n2}) P={primaryButton}, B={secondaryButton}]";
		}
	}

	public class RetroBoxInputHandler
	{
		private Action onActiveInputStart;
		private Action onActiveInputEnd;
		private Action<Vector2> onJoystickInput;
		private Action<bool> onPrimaryButton;
		private Action<bool> onSecondaryButton;

		public void Stop()
		{
			SetListeners(null, null, null, null, null);
		}

		public void SetListeners(Action onActiveInputStart, Action onActiveInputEnd, Action<Vector2> onJoystickInput, Action<bool> onPrimaryButton, Action<bool> onSecondaryButton)
		{
			this.onActiveInputStart = onActiveInputStart;
			this.onActiveInputEnd = onActiveInputEnd;
			this.onJoystickInput = onJoystickInput;
			this.onPrimaryButton = onPrimaryButton;
			this.onSecondaryButton = onSecondaryButton;

		}

		/// <summary>
		/// Each forwarding method calls Invoke with no null check, so listeners must be set through
		/// SetListeners before input arrives and not cleared by Stop.
		/// </summary>
		public void OnActiveInputStart()
		{
			onActiveInputStart.Invoke();
		}

		public void OnActiveInputEnd()
		{
			onActiveInputEnd.Invoke();
		}
		public void OnJoystickInput(Vector2 axisInput)
		{
			onJoystickInput.Invoke(axisInput);
		}

		public void OnPrimaryButton(bool isDown)
		{
			onPrimaryButton.Invoke(isDown);
		}

		public void OnSecondaryButton(bool isDown)
		{
			onSecondaryButton.Invoke(isDown);
		}
	}
}
