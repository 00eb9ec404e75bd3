/*
 * Starting event, costing an action point, that asks for a piece to be despawned at a target tile,
 * acting from a given coordinate. Four ints follow the base fields: the target's x and y, then the
 * interact-from x and y. CreateBoardgameAction passes both tiles and the seed to
 * BoardgameActionDespawnPiece.
 */
using System.IO;
using Boardgame.BoardgameActions;
using Boardgame.Data;

namespace Boardgame.SerializableEvents
{
public class SerializableEventDespawnPiece : SerializableEvent {

	public IntPoint2D targetTile;
	public IntPoint2D coordToInteractFrom;
	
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

	public SerializableEventDespawnPiece() : base( Type.DespawnPiece, -1 ) {

	}

	public SerializableEventDespawnPiece( int pieceId, IntPoint2D targetTile, IntPoint2D coordToInteractFrom) : base( Type.DespawnPiece, pieceId ) {
		this.targetTile = targetTile;
		this.coordToInteractFrom = coordToInteractFrom;
	}
	public override bool CostActionPoint() {
		return true;
	}


	public override void WriteTo( BinaryWriter binaryWriter ) {
		base.WriteTo( binaryWriter );
		binaryWriter.Write( targetTile.x );
		binaryWriter.Write( targetTile.y );
		binaryWriter.Write( coordToInteractFrom.x );
		binaryWriter.Write( coordToInteractFrom.y );

	}


	public override void ReadFrom( BinaryReader binaryReader ) {
		base.ReadFrom( binaryReader );
		// Coordinates are assigned one at a time, in exactly the order WriteTo wrote them;
		// reordering either side swaps the tiles.
		targetTile.x = binaryReader.ReadInt32();
		targetTile.y = binaryReader.ReadInt32();
		coordToInteractFrom.x = binaryReader.ReadInt32();
		coordToInteractFrom.y = binaryReader.ReadInt32();
	}


	public override BoardgameAction CreateBoardgameAction() {
		return new BoardgameActionDespawnPiece( gameContext, pieceId, targetTile, coordToInteractFrom, RandomSeed );
	}
}
}
