/*
 * Moves a PVP piece to a target tile. It queues a snap of the piece's game object to the world
 * center of the moved rect, then a sequence that updates the board position to the rect's min
 * corner.
 */
using Boardgame.BoardEntities;
using Boardgame.Sequence;
using Boardgame.Data;
using UnityEngine;

namespace Boardgame.BoardgameActions {
    public class BoardgameActionPlacePVPUnit : BoardgameAction {
        private GameObject gameObject;
        private Piece piece;

        public BoardgameActionPlacePVPUnit(GameContext gameContext, int pieceId, IntPoint2D targetTile, int randomSeed) {
            piece = gameContext.pieceAndTurnController.GetPiece(pieceId);
            gameObject = piece.GameObject;

            TileRect moveRect = piece.gridPos.GetMoveTo(targetTile);
            AddSequence(SnapToWorldSequenceNode.Create(gameObject, moveRect.GetWorldCenter(gameContext.boardModel)));

            AddSequence(new UpdatePiecePositionSequence(pieceId, moveRect.min, randomSeed, gameContext));
        }
    }
}
