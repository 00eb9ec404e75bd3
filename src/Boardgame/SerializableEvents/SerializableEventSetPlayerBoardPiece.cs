/*
 * Assigns a board piece type to a player. The BoardPieceId travels as the base event's int piece
 * ID and is cast back when the action is built, so the player ID is the only extra data. Any
 * client may send it, out of turn.
 */
using System.IO;
using Boardgame.BoardgameActions;
using DataKeys;

namespace Boardgame.SerializableEvents
{
	public class SerializableEventSetPlayerBoardPiece : SerializableEvent
	{
		private PlayerId playerId;

		public override bool IsAllowedOutOfTurn => true;
		public override bool OnlyAllowedToBeSentByMasterClient => false;

		public SerializableEventSetPlayerBoardPiece() : base(Type.SetBoardPieceID)
		{
		}

		public SerializableEventSetPlayerBoardPiece(PlayerId playerId, BoardPieceId pieceId) : base(Type.SetBoardPieceID, (int)pieceId)
		{
			this.playerId = playerId;
		}

		public override void WriteTo(BinaryWriter writer)
		{
			base.WriteTo(writer);
			writer.Write(playerId.Value);
		}

		public override void ReadFrom(BinaryReader reader)
		{
			base.ReadFrom(reader);
			playerId = new PlayerId(reader.ReadInt32());
		}

		public override BoardgameAction CreateBoardgameAction()
		{
			return new BoardGameActionSetPlayerBoardPiece(gameContext, playerId, (BoardPieceId)pieceId,
				RandomSeed);
		}
	}
}
