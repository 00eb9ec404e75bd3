/*
 * Holds one current State and enters the initial one on construction; each Tick asks it for a
 * successor and, if one is returned, exits the current state and then enters the successor.
 */
namespace StateMachine
{
    public class StateMachine
    {
        private State currentState;

        public StateMachine(State initialState)
        {
            currentState = initialState;
            initialState.Enter();
        }

        public void Tick()
        {
            var nextState = currentState.Tick();
            if (nextState != null)
            {
                currentState.Exit();

                currentState = nextState;

                nextState.Enter();
            }
        }
    }
}
