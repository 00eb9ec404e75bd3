/*
 * Master-client event that ends the round. It carries no piece and no payload, and it becomes a
 * BoardgameActionEndRound built from the context and the seed.
 */
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents
{
public class SerializableEventEndRound : SerializableEvent {
	public override bool IsAllowedOutOfTurn {
		get {
			return true;
		}
	}

	public override bool OnlyAllowedToBeSentByMasterClient {
		get {
			return true;
		}
	}

	public SerializableEventEndRound() : base( Type.EndRound, -1 ) {

	}

	public override BoardgameAction CreateBoardgameAction() {
		return new BoardgameActionEndRound( gameContext, RandomSeed );
	}

	public override string ToString() {
		// Cleared first because the inherited stringBuilder is reused across calls.
		stringBuilder.Clear();
		stringBuilder.Append("SerializableEventEndRound(type: ").Append(type);
		stringBuilder.Append(", pieceId: ").Append(pieceId);
		return stringBuilder.ToString();
	}
}
}
