/*
 * Sells a card for a piece at a given cost; any client may send it, out of turn. The seller ID is
 * passed to the base as the piece ID and is also kept in its own field. That field, the card and
 * the cost are serialized and handed to the sell action.
 */
using System.IO;
using Boardgame.BoardgameActions;
using DataKeys;

namespace Boardgame.SerializableEvents
{
	public class SerializableEventSellCard : SerializableEvent
	{
		private AbilityKey card;
		private int sellerPieceId;
		private int cost;

		public override bool IsAllowedOutOfTurn => true;
		public override bool OnlyAllowedToBeSentByMasterClient => false;

		public SerializableEventSellCard() : base(Type.SellCard)
		{
		}

		public SerializableEventSellCard(AbilityKey card, int cost, int sellerPieceId) : base(Type.SellCard, sellerPieceId)
		{
			this.card = card;
			this.cost = cost;
			this.sellerPieceId = sellerPieceId;
		}

		public override void WriteTo(BinaryWriter binaryWriter)
		{
			base.WriteTo(binaryWriter);

			binaryWriter.Write((int)card);
			binaryWriter.Write(sellerPieceId);
			binaryWriter.Write(cost);
		}

		public override void ReadFrom(BinaryReader binaryReader)
		{
			base.ReadFrom(binaryReader);

			card = (AbilityKey)binaryReader.ReadInt32();
			sellerPieceId = binaryReader.ReadInt32();
			cost = binaryReader.ReadInt32();
		}

		public override BoardgameAction CreateBoardgameAction()
		{
			return new BoardgameActionSellCard(gameContext, card, cost, sellerPieceId);
		}
	}
}
