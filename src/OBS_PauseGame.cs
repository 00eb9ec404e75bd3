/*
 * Onboarding step that chooses whether to pause or resume the game; Resume takes the value 1.
 */
using Onboarding;

public class OBS_PauseGame : OBS_BaseClass
{
    public enum Action
    {
        Pause =0,
        Resume
    }

    public Action action;
}
