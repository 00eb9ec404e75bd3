/*
 * Event sent when a level ends, allowed out of turn from any client. It carries only the base
 * fields, and handling it yields no action because CreateBoardgameAction returns null.
 */
namespace Boardgame.SerializableEvents
{
	public class SerializableEventEndLevel : SerializableEvent 
	{
		public override bool IsAllowedOutOfTurn {
			get { return true; }
		}
		public override bool OnlyAllowedToBeSentByMasterClient {
			get { return false; }
		}

		/// <param name="senderPieceID">The id of the last player piece to exit a level.</param>
		public SerializableEventEndLevel(int senderPieceID) : base(Type.EndLevel, senderPieceID){}

		public SerializableEventEndLevel() : base(Type.EndLevel, -1){}


		public override BoardgameActions.BoardgameAction CreateBoardgameAction()
		{
			return null;
		}
	}
}
