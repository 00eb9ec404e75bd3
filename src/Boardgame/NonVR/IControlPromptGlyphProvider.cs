/*
 * Gives the glyph strings for an input action and the current controller type.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Boardgame.NonVR
{
    public interface IControlPromptGlyphProvider
    {
        List<string> GetGlyphsForAction(InputActionType action);
        ControllerType GetCurrentControllerType();
    }

}
