/*
 * Sets a visual state flag on a piece; any client may send it, but only in turn, and it counts as
 * a starting action. The flag travels as one int after the base fields, and the receiver builds an
 * action for that piece and flag.
 */
using System.IO;
using Boardgame.BoardgameActions;
using Boardgame.BoardPiece;

namespace Boardgame.SerializableEvents
{
	public class SerializableEventSetVisualStateFlag : SerializableEvent
	{
		public PieceVisualStateFlag flag;

		public override bool IsAllowedOutOfTurn => false;
		public override bool OnlyAllowedToBeSentByMasterClient => false;

		public override bool IsStartingAction
		{
			get { return true; }
		}

		public SerializableEventSetVisualStateFlag() : base(Type.SetVisualStateFlag)
		{
		}

		public SerializableEventSetVisualStateFlag(int pieceId, PieceVisualStateFlag flag)
			: base(Type.SetVisualStateFlag, pieceId)
		{
			this.flag = flag;
		}

		public override void WriteTo(BinaryWriter writer)
		{
			base.WriteTo(writer);
			writer.Write((int)flag);
		}

		public override void ReadFrom(BinaryReader reader)
		{
			base.ReadFrom(reader);
			flag = (PieceVisualStateFlag)reader.ReadInt32();
		}

		public override BoardgameAction CreateBoardgameAction()
		{
			return new BoardgameActionSetVisualStateFlag(gameContext, pieceId, flag);
		}

		public override string ToString()
		{
			// Returns fixed text, without the piece ID or the flag.
			return "SerializableEventSetVisualStateFlag()";
		}
	}
}
