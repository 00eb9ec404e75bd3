/*
 * Outlines a die using only the renderer on its own GameObject, since its tag set stays empty,
 * with hover effects off and width 0, assembling when the dice assembly calls OnAssemble.
 */
using System.Collections.Generic;
using static AssembleDice;
using Boardgame.BoardPiece;

namespace Boardgame.NonVR.Effects
{
    public class DiceOutline : BasePieceOutline, IAssembleDiceComponent
    {
        public void OnAssemble(DiceContext diceContext)
        {
            RunAssembleOutline();
        }

        public void OnDisassemble()
        {
        }
        
        private readonly HashSet<BoardPieceTag.Tags> outlineElements = new HashSet<BoardPieceTag.Tags>();
        
        protected override HashSet<BoardPieceTag.Tags> GetOutlineElementsTags() => outlineElements;

        protected override void ProcessAssemblingOutline()
        {
            allowHoverEffect = false;
            lookForRendererOnThisObject = true;
            
            // Later property updates replace this with the default width from settings.
            OutlineWidth = 0.0f;
            
            base.ProcessAssemblingOutline();
        }
    }
}
