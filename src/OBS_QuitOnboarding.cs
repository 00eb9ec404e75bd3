/*
 * Onboarding action with no settings; all it provides is a description saying it quits onboarding.
 */
using Onboarding;

public class OBS_QuitOnboarding : OBS_BaseClass
{
    public override string Describe()
    {
        return "Quit and exit onboarding";
    }
}
