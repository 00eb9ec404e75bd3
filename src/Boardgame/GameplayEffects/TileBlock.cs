/*
 * Sets or clears the walk-blocking flag on board tiles, while the sequence itself only refreshes
 * fog of war.
 */
using Boardgame.Board;
using Boardgame.BoardEntities;
using Boardgame.Data;
using Boardgame.Sequence;

namespace Boardgame.GameplayEffects
{
    public class TileBlock : GameplaySequence
    {
        public bool shouldBlock;

        internal override ISequenceNode BuildSequence(AbilityContext abilityContext, GameContext gameContext)
        {
            return new LambdaSequenceNode(() =>
            {
                // This node changes no tiles; it only calls UpdateFogOfWar(false).
                gameContext.boardModel.UpdateFogOfWar(false);
            });

        }

        /// <summary>
        /// Tiles that don't exist are ignored. Blocking is refused on a tile that holds a piece,
        /// while unblocking is always applied.
        /// </summary>
        public void SetTileBlock(int x, int y, bool shouldBlock, PieceAndTurnController pieceAndTurnController, BoardModel boardModel)
        {
            if (boardModel.TileExist(x, y))
            {
                if (pieceAndTurnController.FindPieceWithPosition(new IntPoint2D(x, y), PieceAndTurnController.SearchPiece.All) != null & shouldBlock)
                {
                    return;
                }
                
                // The walk-blocking flag is set or cleared.
                boardModel.SetTileFlag(x, y, (byte)TileFlags.BlocksWalking, shouldBlock);
            }
        }

    }
}
