/*
 * When a piece ends a move on newPos, this sets off every proximity mine whose 3x3 area around it
 * holds that tile and which has a clear line of sight to it. A mine goes off by having its health
 * set to zero. Mines with a blinking light are switched to fast blinking, and pauseTime gives the
 * caller a delay that grows with the number of such mines.
 */
using Boardgame.Data;
using Boardgame.GameplayEffects;
using Boardgame.Sequence;
using Boardgame.SerializableEvents;
using UnityEngine;

namespace Boardgame.BoardEntities.BoardPieceBehaviourHelpers
{
    public static class ProximityMineHelper
    {
        const int proximityMineRadius = 1;

        public static void OnPieceMoved( PieceAndTurnController pieceAndTurnController, BoardModel boardModel, IntPoint2D newPos, out float pauseTime)
        {
            IntPoint2D blowSize = new IntPoint2D(3, 3);
            TileRect centeredOnMine = new TileRect(new IntPoint2D(0, 0), blowSize);
            pauseTime = 0;
            var i = 0;
            float addedDelay= 0;
            foreach (var piece in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All, false))
            {
                if( !piece.HasPieceType(DataKeys.PieceType.ProximityMine))
                    continue;
                Prototyping.RG.Log($"Found a mine...");
                // Moves the 3x3 rect so that its corner sits one tile down-left of the mine's min
                // tile, which centres it on a one-tile mine.
                centeredOnMine = centeredOnMine.GetMoveTo( new IntPoint2D(piece.gridPos.min.x - 1, piece.gridPos.min.y - 1));
                // The mine is skipped unless DistanceTo gives a negative value for the moved tile.
                if( centeredOnMine.DistanceTo(in newPos) >= 0)
                    continue;
                Prototyping.RG.Log($"Is withing range to explede... are there walls in between?");
                // A clear line between the moved tile and the mine is needed; a wall between them
                // stops the mine from going off.
                if( !boardModel.CanSeeTile(null, newPos , piece.gridPos.min))
                    continue;
                Prototyping.RG.Log($"No walls between. EXPLODE!");
                BlinkingLight blinker = piece.GameObject.GetComponentInChildren<BlinkingLight>();
                if(blinker != null)
                {
                    blinker.blinkFast = true;
                    // Only mines with a blinker add delay: 3.5 s for the first, then 4.0, 4.5 and
                    // so on. The value is overwritten each time, so pauseTime ends as the delay
                    // for the last blinking mine.
                    addedDelay = (4f-0.5f) + 0.5f * i;
                    ++i;
                }
                piece.SetStatAbsoluteValue(Stats.Type.Health, 0);
            }
            pauseTime = addedDelay;
        }
    }
}
