using Boardgame;
using Boardgame.BoardPiece;
using System.Collections.Generic;
using UnityEngine;
#if UNITY_EDITOR
#endif

namespace Boardgame.NonVR.Effects
{
    public abstract class SimplePieceOutline : BasePieceOutline
    {
        private static readonly HashSet<BoardPieceTag.Tags> OutlineElements = new HashSet<BoardPieceTag.Tags>
        {
            BoardPieceTag.Tags.BodyRenderer,
        };
        
        protected abstract Color GetOutlineColor();

        protected override HashSet<BoardPieceTag.Tags> GetOutlineElementsTags()
        {
              return OutlineElements;
        }

        protected override void ProcessAssemblingOutline()
        {
            OutlineColor = GetOutlineColor();
            
            base.ProcessAssemblingOutline();
        }
    }
}
