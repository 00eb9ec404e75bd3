/// <summary>
/// A minimal game state that allows a transition to any other state.
/// </summary>
public class TestingEnterState : GameState
{
    public override bool AllowedTransitionTo(GameState toState)
    {
        return true;
    }
}
