/*
 * Outlines a bot piece in the bot colour from the outline settings, supplied through
 * SimplePieceOutline's colour hook.
 */
using DataKeys;
using UnityEngine;

namespace Boardgame.NonVR.Effects
{
    public class BotOutline : SimplePieceOutline
    {
        protected override Color GetOutlineColor()
        {
            return gameContext.nonVr.settings.effects.outlines.botColor;
        }
    }
}
