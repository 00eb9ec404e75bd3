/*
 * Starting event, costing an action point, for a piece that burrows into a target tile from a
 * given coordinate. The two tiles, a start HP and an optional piece id follow the base fields on
 * the wire. CreateBoardgameAction builds a BoardgameActionPieceBurrow from the tiles, the optional
 * piece and the seed.
 */
using System.IO;
using Boardgame.BoardgameActions;
using Boardgame.Data;

namespace Boardgame.SerializableEvents
{
public class SerializableEventBurrow : SerializableEvent {
	public IntPoint2D targetTile;
	public IntPoint2D coordToInteractFrom;
	public int startHp;
	public DataKeys.BoardPieceId optionalPiece;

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

	public override bool IsStartingAction {
		get {
			return true;
		}
	}

	public SerializableEventBurrow() : base( Type.Burrow, -1 ) {

	}

	/// <summary>
	/// startHp defaults to -1 and optionalPiece defaults to None when the caller leaves them out.
	/// </summary>
	public SerializableEventBurrow( int pieceId, IntPoint2D targetTile, IntPoint2D coordToInteractFrom, int startHp = -1, DataKeys.BoardPieceId optionalPiece = DataKeys.BoardPieceId.None) : base( Type.Burrow, pieceId ) {
		this.targetTile = targetTile;
		this.coordToInteractFrom = coordToInteractFrom;
		this.startHp = startHp;
		this.optionalPiece = optionalPiece;
	}
	public override bool CostActionPoint() {
		return true;
	}


	/// <summary>
	/// The order is target x, target y, interact-from x, interact-from y, start HP, then the
	/// optional piece as an int. ReadFrom mirrors this exactly, so a new field must be added at the
	/// same position in both.
	/// </summary>
	public override void WriteTo( BinaryWriter binaryWriter ) {
		base.WriteTo( binaryWriter );
		binaryWriter.Write( targetTile.x );
		binaryWriter.Write( targetTile.y );
		binaryWriter.Write( coordToInteractFrom.x );
		binaryWriter.Write( coordToInteractFrom.y );
		binaryWriter.Write( startHp );
		binaryWriter.Write(( int ) optionalPiece);
	}


	public override void ReadFrom( BinaryReader binaryReader ) {
		base.ReadFrom( binaryReader );
		targetTile.x = binaryReader.ReadInt32();
		targetTile.y = binaryReader.ReadInt32();
		coordToInteractFrom.x = binaryReader.ReadInt32();
		coordToInteractFrom.y = binaryReader.ReadInt32();
		startHp = binaryReader.ReadInt32();
		optionalPiece = (DataKeys.BoardPieceId) binaryReader.ReadInt32();
	}


	public override BoardgameAction CreateBoardgameAction() {
		return new BoardgameActionPieceBurrow( gameContext, pieceId, targetTile, coordToInteractFrom, RandomSeed, optionalPiece);
	}
}
}
