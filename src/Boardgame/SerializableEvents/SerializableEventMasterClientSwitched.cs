/*
 * Event sent when the master client changes. Handling it yields no action. Only on the client that
 * is now master does it set awaitingPlayerAction on the shared event queue.
 */
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents {
public class SerializableEventMasterClientSwitched : SerializableEvent {
	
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

	public SerializableEventMasterClientSwitched() : base( Type.MasterClientSwitched, -1 ) {

	}

	public override BoardgameAction CreateBoardgameAction() {
		if( gameContext.networkController.IsMasterClient ) {
			SerializableEventQueue.GetInstance().awaitingPlayerAction = true;
		}

		return null;
	}
}
}
