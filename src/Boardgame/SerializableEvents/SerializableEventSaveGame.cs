/*
 * A payload-free event, master client only and accepted out of turn, that each receiver turns into
 * a save-game action built without the game context or a seed.
 */
using Boardgame.BoardgameActions;
using DataKeys;

namespace Boardgame.SerializableEvents
{
	public class SerializableEventSaveGame : SerializableEvent
	{
		public override bool IsAllowedOutOfTurn => true;
		public override bool OnlyAllowedToBeSentByMasterClient => true;

		public SerializableEventSaveGame() : base(Type.SaveGame)
		{
		}

		public override BoardgameAction CreateBoardgameAction()
		{
			return new BoardgameActionSaveGame();
		}
	}
}
