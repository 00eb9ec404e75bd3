/*
 * Event that ends a piece's current action. It has no payload of its own and becomes a
 * BoardgameActionEndAction built from the piece id and the seed.
 */
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents
{
public class SerializableEventEndAction : SerializableEvent {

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

	public SerializableEventEndAction() : base( Type.EndAction, -1 ) {

	}

	public SerializableEventEndAction( int pieceId ) : base( Type.EndAction, pieceId ) {

	}

	public override BoardgameAction CreateBoardgameAction() {
		return new Boardgame.BoardgameActions.BoardgameActionEndAction( gameContext, pieceId, RandomSeed );
	}
	public override string ToString() {
		// The inherited stringBuilder is reused, so it is cleared first to drop text left from an
		// earlier call.
		stringBuilder.Clear();
		stringBuilder.Append( "SerializableEventEndAction(type: " ).Append( type );
		stringBuilder.Append( ", pieceId: " ).Append( pieceId ).Append(")");
		return stringBuilder.ToString();
	}
}
}
