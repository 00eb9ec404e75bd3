/*
 * Input action phases: Idle, Started or Active; Idle is the default.
 */
namespace Boardgame.InputActions
{
    public enum ActionPhase
    {
        Idle,
        Started,
        Active
    }
}
