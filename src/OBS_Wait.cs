/*
 * Onboarding step that holds execution until a WaitFor condition is met, with one numeric value.
 * Describe shows both in bold rich-text tags and always labels the value as a duration.
 */
using Onboarding;

public class OBS_Wait : OBS_BaseClass
{
    public enum WaitFor
    {
        FixedSeconds = 0,
        TextBoxDismissed = 1,
        DiceRollComplete = 2,
        Input = 3,
        EndOfPlayerTurn = 4,
        SpeakingFinished = 5
    }

    public WaitFor wait;
    public float value;

    public override string Describe()
    {
        return $"Hold execution until: <b>{wait}</b>,\nduration: <b>{value}</b>";
    }
}
