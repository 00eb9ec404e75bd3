/*
 * Input source that is enabled, disabled and updated against an InputSystem.
 */
using UnityEngine;

namespace Boardgame.NonVR
{
    public interface IInputProvider
    {
        void Enable(InputSystem inputSystem);
        void Disable(InputSystem inputSystem);
        void Update(InputSystem inputSystem);
    }
}
