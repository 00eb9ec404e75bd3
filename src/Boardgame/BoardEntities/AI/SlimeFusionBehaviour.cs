using Boardgame.Board;
using Boardgame.Board.HeatMaps;
using Boardgame.Data;
using Boardgame.SerializableEvents;
using Boardgame.Utils;
using Fidelity.UnityMisc;
using DataKeys;

namespace Boardgame.BoardEntities.AI
{
    /// <summary>
    /// A small slime walks next to the nearest visible, unstunned small slime and fuses with it.
    /// This happens only by chance and while fewer than 4 giant slimes exist.
    /// </summary>
    internal class SlimeFusionBehaviour : Behaviour
    {
        private const float fusionChance = 0.19f;
        private const int maxGiantSlimeCount = 4;

        public override void PlanNextAction(BoardQuery boardQuery, PieceAndTurnController pieceAndTurnController,
            BoardModel boardModel)
        {
            // Roll first so that the piece scan below only runs on about 19% of turns.
            if (!GetPassesRandomChance(fusionChance))
            {
                return;
            }


            if (!boardModel.IsVisibleInFogOfWar(boardQuery.piece.gridPos,false))
            { 
 
                Logger.Log("Abort, no players can see me");
                return;
            }

            // Alright, we can slime fuse.. let's look at distance 

            int giantSlimeCount = 0;
            System.Collections.Generic.List<Piece> possibleTargets = new System.Collections.Generic.List<Piece>();

            // Giant slimes are counted on every team, so the cap applies to the whole board.
            foreach (var piece in pieceAndTurnController.Pieces(PieceAndTurnController.SearchPiece.All))
            {
                if (piece.HasPieceType(PieceType.GiantSlime))
                {
                    giantSlimeCount++;
                }

                if (piece.HasPieceType(PieceType.SmallSlime) &&
                    piece != boardQuery.piece &&
                    boardQuery.IsVisible(piece.gridPos) && 
                    !piece.HasEffectState(EffectStateType.Stunned))
                {
                    possibleTargets.Add(piece);
                }
            }

            // The cap is checked after the scan, but no events have been added yet, so returning
            // here leaves the plan empty.
            if (giantSlimeCount >= maxGiantSlimeCount)
            {
                // Too many slimes, abort
                Logger.Log("Too many giant slimes already");
                return;
            }

            var shortestRange = int.MaxValue;
            Piece closestSlime = null;

            for (var i = 0; i < possibleTargets.Count; i++)
            {
                var finalTile = possibleTargets[i].gridPos;
                var distance = boardQuery.GetWalkDistance(finalTile);
                // Strictly less-than keeps the first slime on a tie; a target hidden by fog is
                // never chosen.
                if (distance >= shortestRange || !boardModel.IsVisibleInFogOfWar(finalTile,false))
                {
                    continue;
                }

                //Closer, Visible then this is our winner
                shortestRange = distance;
                closestSlime = possibleTargets[i];
            }

            // We determined the closest slime that is valid target to fuse
            if (closestSlime == null) return;

            // Find a free tile to move to that is adjacent to the schloem

            var moveTo = IntPoint2D.Invalid;
            var moveRange = boardQuery.piece.GetMoveRange();
            boardQuery.validMoves.FindAdjacentMoves(closestSlime.gridPos.min, 
                (tile, move) =>
                {
                    // Returning true moves on to the next adjacent tile; the first tile within
                    // move range stops the search.
                    if (move.distance > moveRange)
                    {
                        return true;
                    }

                    moveTo = tile;
                    return false;
                });

            // There is no tile to fit what I need
            if (moveTo == IntPoint2D.Invalid) { return; }

            // Attempt to walk to unit
            var moveResult = MoveTowardsTile(boardQuery, boardQuery.piece.gridPos, new TileRect(moveTo), moveRange, out _, boardModel, false, false);

            // Skip if we failed to walk (shouldn't happen with good boardquery state)
            if (moveResult == MoveResult.Partial)
            {
                return;
            }

            // The fusion event carries the partner's tile and the tile this slime walks to.
            events.Add(SerializableEvent.CreateSlimeFusion(boardQuery.piece.networkID,
                closestSlime.gridPos.min, moveTo));
            CurrentScore = BehaviourScores.SlimeFusion;
            
        }
    }
}
