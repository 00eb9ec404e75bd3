/*
 * Fluent goal routing that names the success state and one or more failure states.
 */
namespace Onboarding
{
    public interface OBGoal
    {
        OBGoal GoOnSuccess( string state );
        OBGoal GoOnFail( string state );
        OBGoal GoOnFail( params string[] states );
    }
}
