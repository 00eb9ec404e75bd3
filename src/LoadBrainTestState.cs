/*
 * Starts a brain-test run. On entry it hides the lobby menu, switches VR mode off if it is on,
 * sets the global test flag and loads the TestLobby scene additively. Only the creating or joining
 * states may follow.
 */
using Boardgame;
using UnityEngine.SceneManagement;

public class LoadBrainTestState : GameState
{
    private GameStateMachine gsm;

    public override GameStates GameStateID => GameStates.LoadBrainTestState;

    public override bool AllowedTransitionTo(GameState toState)
    {
        if (!(toState is CreatingGameState))
        {
            return toState is JoiningGameState;
        }

        return true;
    }

    public override void Enter(GameStateMachine gsm)
    {
        this.gsm = gsm;
        gsm.onEnterGameState?.Invoke(GameStateID);
        gsm.lobby.HideMenu();
        if (Prototyping.RG.VrMode)
        {
            Prototyping.RG.SetVrMode(mode: false);
        }

        MotherbrainGlobalVars.isRunningBrainTests = true;
        SceneManager.LoadScene("TestLobby", LoadSceneMode.Additive);
    }
}
