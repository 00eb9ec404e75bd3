/*
 * Starting event, costing an action point, for a piece that emerges at a target tile from a given
 * coordinate. The two tiles and a start HP are serialized after the base fields.
 * CreateBoardgameAction builds a BoardgameActionPieceEmerge from the tiles, the seed and
 * abilityKey.
 */
using System.IO;
using Boardgame.BoardgameActions;
using Boardgame.Data;

namespace Boardgame.SerializableEvents {
public class SerializableEventEmerge : SerializableEvent {
	public IntPoint2D targetTile;
	public IntPoint2D coordToInteractFrom;
	public int startHp;
	/// <summary>
	/// WriteTo does not write abilityKey, so a received event always holds this initial Emerge
	/// value, whatever the sender set.
	/// </summary>
	public DataKeys.AbilityKey abilityKey = DataKeys.AbilityKey.Emerge;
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

	public SerializableEventEmerge() : base(Type.Emerge, -1 ) {

	}

	/// <summary>
	/// startHp defaults to -1 when the caller leaves it out.
	/// </summary>
	public SerializableEventEmerge( int pieceId, IntPoint2D targetTile, IntPoint2D coordToInteractFrom, int startHp = -1 ) : base(Type.Emerge, pieceId ) {
		this.targetTile = targetTile;
		this.coordToInteractFrom = coordToInteractFrom;
		this.startHp = startHp;
	}
	public override bool CostActionPoint() {
		return true;
	}


	/// <summary>
	/// The field order is target, interact-from, then start HP, and ReadFrom reads them in the same
	/// order.
	/// </summary>
	public override void WriteTo( BinaryWriter binaryWriter ) {
		base.WriteTo( binaryWriter );
		binaryWriter.Write( targetTile.x );
		binaryWriter.Write( targetTile.y );
		binaryWriter.Write( coordToInteractFrom.x );
		binaryWriter.Write( coordToInteractFrom.y );
		binaryWriter.Write( startHp );
	}


	public override void ReadFrom( BinaryReader binaryReader ) {
		base.ReadFrom( binaryReader );
		targetTile.x = binaryReader.ReadInt32();
		targetTile.y = binaryReader.ReadInt32();
		coordToInteractFrom.x = binaryReader.ReadInt32();
		coordToInteractFrom.y = binaryReader.ReadInt32();
		startHp = binaryReader.ReadInt32();
	}


	public override BoardgameAction CreateBoardgameAction() {
		return new BoardgameActionPieceEmerge( gameContext, pieceId, targetTile, coordToInteractFrom, RandomSeed, abilityKey);
	}
}
}
