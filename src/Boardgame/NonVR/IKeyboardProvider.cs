/*
 * Keyboard text input: a character event, per-frame backspace and enter flags, and connection
 * state.
 */
using System;
using UnityEngine;

namespace Boardgame.NonVR
{
    public interface IKeyboardProvider
    {
        event Action<char> OnTextInput;
        bool BackspaceKeyWasPressedThisFrame { get; }
        bool EnterKeyWasPressedThisFrame { get; }
        bool IsConnected {get;}
    }
}
