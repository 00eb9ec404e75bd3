/*
 * Onboarding action with no settings; all it provides is a description of starting the game.
 */
using Onboarding;

public class OBS_StartGame : OBS_BaseClass
{
    public override string Describe()
    {
        return "Start the game!";
    }
}
