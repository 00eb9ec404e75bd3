/*
 * Fluent state setup: a platform restriction and an editor section name chain, and Reset hands
 * over an OBResetState.
 */
namespace Onboarding
{
    public interface OBState
    {
        OBState OnlyForPlatform( States.Platform p );
        OBState AddEditorMeta( string sectionName );
        OBResetState Reset();
    }
}
