/*
 * Initial state: each frame it only ticks the camera control, and the menu state is the only
 * target it allows.
 */
using Boardgame;

public class EnterState : GameState
{
    public override GameStates GameStateID => GameStates.EnterState;

    public override bool AllowedTransitionTo(GameState toState)
    {
        return toState is MenuState;
    }

    public override void Update(GameStateMachine gsm)
    {
        gsm.cameraMoveAndScaleControl.Tick();
    }
}
