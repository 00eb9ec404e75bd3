/*
 * Applies a visual state flag to one piece. BossTown pieces go through the elven king state switch
 * helper, and all others have the flag set directly. A half-second wait is then queued.
 */
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using Boardgame.Data;
using Boardgame.GameplayEffects;
using Boardgame.Sequence;

namespace Boardgame.BoardgameActions {
    public class BoardgameActionSetVisualStateFlag : BoardgameAction {
        public BoardgameActionSetVisualStateFlag(GameContext gameContext, int pieceId, PieceVisualStateFlag flag) {
            Piece piece = gameContext.pieceAndTurnController.GetPiece(pieceId);
            if (piece.boardPieceId == DataKeys.BoardPieceId.BossTown) {
                ElvenKingSwitchStateHelper.SwitchState(piece, new ElvenKingSwitchStateData(flag));
            }
            else {
                piece.SetPieceVisualStateFlag(flag, true);
            }
            AddSequence(new WaitSequenceNode(0.5f));
        }
    }
}
