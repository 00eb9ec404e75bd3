/*
 * Stands in for the physical joystick using the keyboard, through the same RetroBoxInputHandler.
 * Each Tick sets each axis to 0, 0.5 or 1 from the arrow or WASD keys, matching the remapped
 * thumbstick range. It reads Z/N as the primary button and X/M as the secondary button, then
 * forwards all three values.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Bowser.RetroBox
{
	public class RetroBoxKeyboardInput
	{
		private RetroBoxInputHandler inputHandler;
		private Vector2 moveInput;
		private bool primaryButton;
		private bool secondaryButton;

		public RetroBoxKeyboardInput(RetroBoxInputHandler inputHandler)
		{
			this.inputHandler = inputHandler;
			moveInput = new Vector2(0.5f, 0.5f);
		}

		public void Tick()
		{
			Keyboard keyboard = Keyboard.current;

			// Left is checked first, so holding both left and right gives 0. Likewise, up wins
			// over down.
			if (keyboard.leftArrowKey.isPressed || keyboard.aKey.isPressed)
			{
				moveInput.x = 0.0f;
			}
			else if (keyboard.rightArrowKey.isPressed || keyboard.dKey.isPressed)
			{
				moveInput.x = 1.0f;
			}
			else
			{
				moveInput.x = 0.5f;
			}

			if (keyboard.upArrowKey.isPressed || keyboard.wKey.isPressed)
			{
				moveInput.y = 1.0f;
			}
			else if (keyboard.downArrowKey.isPressed || keyboard.sKey.isPressed)
			{
				moveInput.y = 0.0f;
			}
			else
			{
				moveInput.y = 0.5f;
			}

			primaryButton = keyboard.zKey.isPressed || keyboard.nKey.isPressed;
			secondaryButton = keyboard.xKey.isPressed || keyboard.mKey.isPressed;

			// All three values are sent every Tick, so a release is reported as 0.5 and false, not
			// skipped.
			inputHandler.OnJoystickInput(moveInput);
			inputHandler.OnPrimaryButton(primaryButton);
			inputHandler.OnSecondaryButton(secondaryButton);
		}
	}
}
