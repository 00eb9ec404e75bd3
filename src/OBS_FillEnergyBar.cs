/*
 * Onboarding action with no settings of its own; all it provides is its description text.
 */
using Onboarding;

public class OBS_FillEnergyBar : OBS_BaseClass
{
    public override string Describe()
    {
        return "Fill Players Energy!";
    }
}
