/*
 * Fluent wait conditions: a number of seconds, text box dismissal, end of the player turn, or
 * speaking finished.
 */
namespace Onboarding
{
    public interface OBWait
    {
        OBWait ForSeconds( float s );
        OBWait TextBoxDismissed();
        OBWait EndOfPlayerTurn();
        OBWait SpeakingFinished();
    }
}
