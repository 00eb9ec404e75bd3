/*
 * Chooses what to reset; Everything returns void and ends the chain, while each other call returns
 * OBResetState so more can be added.
 */
using DataKeys;

namespace Onboarding
{
    public interface OBResetState
    {
        void Everything();
        OBResetState EverythingExcept();
        OBResetState Goal();
        OBResetState OverrideMove();
        OBResetState OverrideCard();
        OBResetState SelectedTile();
        OBResetState Text();
        OBResetState Speaking();
    }
}
