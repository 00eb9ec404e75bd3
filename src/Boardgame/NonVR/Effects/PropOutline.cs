/*
 * Outlines a prop in the colour the effects settings give for its serialized pieceType.
 */
using DataKeys;
using UnityEngine;

namespace Boardgame.NonVR.Effects
{
    public class PropOutline : SimplePieceOutline
    {
        public BoardPieceId pieceType;
        
        protected override Color GetOutlineColor()
        {
            return gameContext.nonVr.settings.effects.GetPieceOutlineColor(pieceType);
        }
    }
}
