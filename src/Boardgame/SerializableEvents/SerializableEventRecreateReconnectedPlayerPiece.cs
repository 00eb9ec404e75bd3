/*
 * Asks peers to rebuild a reconnecting player's piece. It carries the account ID, the player ID,
 * the piece slot and a summoning-sickness flag, and the new network ID goes in as the base piece
 * ID. Any client may send it, out of turn. The fields are written and read in one fixed order
 * after the base fields, and the receiver builds the recreate action from them and RandomSeed.
 */
using System.IO;
using Boardgame.BoardgameActions;
using DataKeys;

namespace Boardgame.SerializableEvents
{
	public class SerializableEventRecreateReconnectedPlayerPiece : SerializableEvent
	{
		private string playerAccountID;
		private PlayerId playerId;
		private int pieceSlot;
		private Data.IntPoint2D spawnPosition;
		private bool applySummoningSickness;

		public SerializableEventRecreateReconnectedPlayerPiece() : base(Type.RecreateReconnectedPlayerPiece)
		{
		}

		public SerializableEventRecreateReconnectedPlayerPiece(string playerAccountID, PlayerId playerId, int newNetworkId, int pieceSlot, bool applySummoningSickness)
			: base(Type.RecreateReconnectedPlayerPiece, newNetworkId)
		{
			this.playerAccountID = playerAccountID;
			this.playerId = playerId;
			this.pieceSlot = pieceSlot;
			this.applySummoningSickness = applySummoningSickness;
		}

		public override bool IsAllowedOutOfTurn => true;

		public override bool OnlyAllowedToBeSentByMasterClient => false;

		public override void WriteTo(BinaryWriter binaryWriter)
		{
			base.WriteTo(binaryWriter);

			// BinaryWriter.Write(string) writes a length prefix and throws on null, so the account
			// ID must be set before the event is sent.
			binaryWriter.Write(playerAccountID);
			binaryWriter.Write(playerId.Value);
			binaryWriter.Write(pieceSlot);
			binaryWriter.Write(applySummoningSickness);
		}

		public override void ReadFrom(BinaryReader binaryReader)
		{
			base.ReadFrom(binaryReader);

			playerAccountID = binaryReader.ReadString();
			playerId = new PlayerId(binaryReader.ReadInt32());
			pieceSlot = binaryReader.ReadInt32();
			applySummoningSickness = binaryReader.ReadBoolean();
		}

		public override BoardgameAction CreateBoardgameAction()
		{
			return new BoardgameActionRecreateReconnectedPlayerPiece(gameContext, playerAccountID, playerId, pieceId, pieceSlot, applySummoningSickness, RandomSeed);
		}
	}
}
