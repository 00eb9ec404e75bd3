/*
 * Shows or hides a piece highlight and replaces the renderers it uses.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Boardgame.BoardPiece
{
    public interface IPieceHighlight
    {
        void UpdateHightLightRenderers(List<Renderer> renderers);
        void ShowHighlight(bool highlight);
    }
}
