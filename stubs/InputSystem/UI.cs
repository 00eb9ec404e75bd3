// Stand-in for the Unity Input System package's UI input module (InputSystemUIInputModule): moves, submits and cancels the
// event system's selection from input actions, as the package does for Unity UI; the pointer is driven by the player's typed input.
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem
{
    /// <summary>A reference to an action of an action asset.</summary>
    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.action = action;
            reference.name = action?.ToString();
            return reference;
        }
    }
}

namespace UnityEngine.InputSystem.UI
{
    /// <summary>
    /// Each frame (the event system's update) the move action sends a move to the selected object, once on press and then
    /// repeated while held (after moveRepeatDelay, every moveRepeatRate seconds); a press of the submit or cancel action sends
    /// a submit or cancel to it. Actions that are disabled (their map is off) send nothing.
    /// </summary>
    public class InputSystemUIInputModule : BaseInputModule
    {
        public InputActionReference move { get; set; }
        public InputActionReference submit { get; set; }
        public InputActionReference cancel { get; set; }
        public float moveRepeatDelay { get; set; } = 0.5f;
        public float moveRepeatRate { get; set; } = 0.1f;

        MoveDirection m_LastMove = MoveDirection.None;
        float m_NextMoveTime;
        int m_MovesInRow;
        bool m_SubmitDown, m_CancelDown;

        public override void Process()
        {
            var selected = eventSystem != null ? eventSystem.currentSelectedGameObject : null;
            var moveAction = move != null ? move.action : null;
            var v = moveAction != null && moveAction.enabled ? moveAction.ReadValue<Vector2>() : Vector2.zero;
            var dir = DetermineMoveDirection(v.x, v.y);
            float now = Time.unscaledTime;
            if (dir == MoveDirection.None) m_MovesInRow = 0;
            else if (dir != m_LastMove || now >= m_NextMoveTime)
            {
                if (dir != m_LastMove) m_MovesInRow = 0;
                if (selected != null)
                    ExecuteEvents.Execute(selected, new AxisEventData(eventSystem) { moveDir = dir, moveVector = v }, ExecuteEvents.moveHandler);
                m_NextMoveTime = now + (m_MovesInRow++ == 0 ? moveRepeatDelay : moveRepeatRate);
            }
            m_LastMove = dir;

            if (Pressed(submit, ref m_SubmitDown) && selected != null) ExecuteEvents.Execute(selected, new BaseEventData(eventSystem), ExecuteEvents.submitHandler);
            if (Pressed(cancel, ref m_CancelDown) && selected != null) ExecuteEvents.Execute(selected, new BaseEventData(eventSystem), ExecuteEvents.cancelHandler);
        }

        // True on the frame the action's button goes down.
        static bool Pressed(InputActionReference reference, ref bool wasDown)
        {
            var action = reference != null ? reference.action : null;
            bool down = action != null && action.enabled && action.ReadValue<float>() >= 0.5f;
            bool pressed = down && !wasDown;
            wasDown = down;
            return pressed;
        }
    }
}
