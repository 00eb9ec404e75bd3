/*
 * Event for a player's piece missing its turn. It has no payload beyond the base event, and it
 * blocks user actions until it completes. IsValidAction checks against the live game state that
 * the piece exists and belongs to a player, and only then is a BoardgameActionPlayerMissTurn built
 * from pieceId and RandomSeed.
 */
using System.IO;
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents {
    public class SerializableEventPlayerMissTurn : SerializableEvent {
        public override bool IsAllowedOutOfTurn => false;
        public override bool OnlyAllowedToBeSentByMasterClient => false;
        public override bool ValidWhileWaitingForDiceThrow => false;
        public override bool BlockUserActionsUntilComplete => true;
        
        public override bool IsStartingAction => true;
        
        public SerializableEventPlayerMissTurn() : base(Type.PlayerMissTurn, -1) {
        }

        public SerializableEventPlayerMissTurn(int pieceId) : base(Type.PlayerMissTurn, pieceId) {
        }

        public override void WriteTo(BinaryWriter binaryWriter) {
            base.WriteTo(binaryWriter);
        }

        public override void ReadFrom(BinaryReader binaryReader) {
            base.ReadFrom(binaryReader);
        }

        /// <summary>
        /// Reads gameContext.pieceAndTurnController, so gameContext must be set before this is
        /// called.
        /// </summary>
        public override bool IsValidAction() {
            // SearchPiece.All widens the lookup beyond the default search; an id not found there
            // makes the event invalid.
            if (!gameContext.pieceAndTurnController.TryGetPiece(pieceId, out Piece piece, PieceAndTurnController.SearchPiece.All)) {
                return false;
            }

            // A piece that exists but is not a player piece, for example an enemy, also makes the
            // event invalid.
            if (!piece.IsPlayer()) {
                return false;
            }
            
            return true;
        }

        public override BoardgameAction CreateBoardgameAction() {
            return new BoardgameActionPlayerMissTurn(gameContext, pieceId, RandomSeed);
        }
        
        public override string ToString() {
            stringBuilder.Clear();
            stringBuilder.Append("SerializableEventPlayerMissTurn(type: ").Append(type);
            stringBuilder.Append(", pieceId: ").Append(pieceId);
            return stringBuilder.ToString();
        }
    }
}
