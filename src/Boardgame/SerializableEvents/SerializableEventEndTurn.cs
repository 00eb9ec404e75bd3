/*
 * In-turn event that ends a piece's turn. It has no payload beyond the base fields and becomes a
 * BoardgameActionEndTurn built from the piece id and the seed.
 */
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents
{
public class SerializableEventEndTurn : SerializableEvent {
	
	public override bool IsAllowedOutOfTurn {
		get {
			return false;
		}
	}

	public override bool OnlyAllowedToBeSentByMasterClient {
		get {
			return false;
		}
	}
	
	public SerializableEventEndTurn() : base( Type.EndTurn, -1 ) {

	}

	public SerializableEventEndTurn( int pieceId ) : base( Type.EndTurn, pieceId ) {

	}

	public override BoardgameAction CreateBoardgameAction() {
		return new BoardgameActionEndTurn( gameContext, pieceId, RandomSeed );
	}
	
	public override string ToString() {
		// The reused inherited stringBuilder is cleared so each call starts from empty text.
		stringBuilder.Clear();
		stringBuilder.Append("SerializableEventEndTurn(type: ").Append(type);
		stringBuilder.Append(", pieceId: ").Append(pieceId);
		return stringBuilder.ToString();
	}
}
}
