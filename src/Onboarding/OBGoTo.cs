/*
 * Fluent transition to one named state or several; each call returns OBGoTo.
 */
namespace Onboarding
{
    public interface OBGoTo
    {
        OBGoTo State( string state );
        OBGoTo States( params string[] states );
    }
}
