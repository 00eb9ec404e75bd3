/*
 * Reports backspace and enter presses on the current keyboard and forwards its typed characters as
 * OnTextInput events. If no keyboard exists when the provider is constructed, it listens for
 * device changes. It attaches to text input once a keyboard appears and then stops listening.
 */
using System;
using UnityEngine.InputSystem;

namespace Boardgame.NonVR
{
    public class UnityKeyboardProvider : IKeyboardProvider
    {
        /// <summary>
        /// Set once the text handler is attached, so each instance attaches it at most once.
        /// </summary>
        private bool wasKeyboardCallbackAttached;

        public event Action<char> OnTextInput;

        /// <summary>
        /// Both key checks return false when no keyboard is connected rather than reading a null
        /// device.
        /// </summary>
        public bool BackspaceKeyWasPressedThisFrame =>
            IsConnected && CurrentKeyboard.backspaceKey.wasPressedThisFrame;

        public bool EnterKeyWasPressedThisFrame => IsConnected && CurrentKeyboard.enterKey.wasPressedThisFrame;
        public bool IsConnected => CurrentKeyboard != null;
        private Keyboard CurrentKeyboard => Keyboard.current;

        public UnityKeyboardProvider()
        {
            if (IsConnected)
            {
                wasKeyboardCallbackAttached = true;
                CurrentKeyboard.onTextInput += CallOnTextInput;
            }
            else
            {
                UnityEngine.InputSystem.InputSystem.onDeviceChange += OnDeviceChange;
            }
        }

        private void OnDeviceChange(InputDevice device, InputDeviceChange change)
        {
            if (device is not Keyboard)
                return;

            // Any keyboard device change triggers the check, but attachment happens only when a
            // current keyboard exists.
            if (!wasKeyboardCallbackAttached && Keyboard.current != null)
            {
                wasKeyboardCallbackAttached = true;
                CurrentKeyboard.onTextInput += CallOnTextInput;
                UnityEngine.InputSystem.InputSystem.onDeviceChange -= OnDeviceChange;
            }
        }

        private void CallOnTextInput(char text)
        {
            OnTextInput?.Invoke(text);
        }
    }
}
