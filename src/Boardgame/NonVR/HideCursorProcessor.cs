/*
 * Bool input processor registered with the Input System before the first scene loads so bindings
 * can reference it. It logs each value and returns it unchanged.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Boardgame.NonVR
{
    public class HideCursorProcessor : InputProcessor<bool>
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Initialize()
        {
            UnityEngine.InputSystem.InputSystem.RegisterProcessor<HideCursorProcessor>();
        }

        public bool OnPressed = true;

        public override bool Process(bool value, InputControl control)
        {
            Debug.Log($"HideCursorProcessor: {value}");
            return value;
        }
    }
}
