/*
 * A state with Enter, Exit and a Tick that returns a State, all with protected internal access.
 */
namespace StateMachine
{
    public interface State
    {
        protected internal void Enter();
        protected internal void Exit();
        protected internal State Tick();
    }
}
