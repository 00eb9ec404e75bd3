/*
 * Requests a slime fusion by a piece onto a target tile, made from a given tile. Any client may
 * send it, only in turn, and it is a starting action that costs an action point. Both tiles are
 * sent as four ints, x then y for the target and then for the interaction tile. The receiver
 * builds the fusion action from them and RandomSeed.
 */
using System.IO;
using Boardgame.Data;
using Boardgame.BoardgameActions;
using Boardgame.BoardPiece;
using Prototyping;

namespace Boardgame.SerializableEvents
{
	public class SerializableEventSlimeFusion : SerializableEvent
	{
		/// <summary>
		/// Both tiles start as IntPoint2D.Invalid, and ReadFrom overwrites their x and y fields in
		/// place.
		/// </summary>
		public IntPoint2D targetTile = IntPoint2D.Invalid;
		public IntPoint2D coordToInteractFrom = IntPoint2D.Invalid;

		public override bool IsAllowedOutOfTurn => false;
		public override bool OnlyAllowedToBeSentByMasterClient => false;
		public override bool IsStartingAction
		{
			get { return true; }
		}

		public SerializableEventSlimeFusion() : base(Type.SlimeFusion)
		{
		}

		public SerializableEventSlimeFusion(int pieceId, IntPoint2D targetTile, IntPoint2D coordToInteractFrom)
			: base(Type.SlimeFusion, pieceId)
		{
			this.targetTile = targetTile;
			this.coordToInteractFrom = coordToInteractFrom;
		}

		public override bool CostActionPoint()
		{
			return true;
		}

		public override void WriteTo(BinaryWriter binaryWriter)
		{
			base.WriteTo(binaryWriter);

			binaryWriter.Write(targetTile.x);
			binaryWriter.Write(targetTile.y);
			binaryWriter.Write(coordToInteractFrom.x);
			binaryWriter.Write(coordToInteractFrom.y);
		}

		public override void ReadFrom(BinaryReader binaryReader)
		{
			base.ReadFrom(binaryReader);

			targetTile.x = binaryReader.ReadInt32();
			targetTile.y = binaryReader.ReadInt32();
			coordToInteractFrom.x = binaryReader.ReadInt32();
			coordToInteractFrom.y = binaryReader.ReadInt32();
		}

		public override BoardgameAction CreateBoardgameAction()
		{
			return new BoardgameActionPieceSlimeFusion(gameContext, pieceId, targetTile, coordToInteractFrom, RandomSeed);
		}

		public override string ToString()
		{
			// Clears the inherited stringBuilder first so earlier text is not kept, then lists the
			// type, piece and both tiles.
			stringBuilder.Clear();
			stringBuilder.Append("SerializableEventSlimeFusion(type: ").Append(type);
			stringBuilder.Append(", pieceId: ").Append(pieceId);
			stringBuilder.Append(", targetTile: ").Append(targetTile);
			stringBuilder.Append(", coordToInteractFrom: ").Append(coordToInteractFrom).Append(")");
			return stringBuilder.ToString();
		}
	}
}
