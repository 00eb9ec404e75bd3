/*
 * Event that cancels the ability a piece is using and can also move the piece. Only the update
 * flag and the min corner of the new rectangle are sent, so the receiver rebuilds the position
 * from that corner alone.
 */
using System.IO;
using Boardgame.BoardgameActions;
using Boardgame.Data;

namespace Boardgame.SerializableEvents
{
public class SerializableEventCancelUseAbility : SerializableEvent {
	private bool updatePosition;
	private TileRect newPos;
	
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

	public SerializableEventCancelUseAbility() : base( Type.CancelAbility, -1 ) {

	}

	/// <summary>
	/// The base gets -1 and pieceId is set afterwards, so the stored value is the argument.
	/// </summary>
	public SerializableEventCancelUseAbility( int pieceId, bool updatePosition, TileRect newPos ) : base( Type.CancelAbility, -1 ) {
		this.pieceId = pieceId;
		this.updatePosition = updatePosition;
		this.newPos = newPos;
	}


	public override BoardgameAction CreateBoardgameAction() {
		return new BoardgameActionCancelUseAbility( gameContext, pieceId, updatePosition, newPos, RandomSeed );
	}


	public override void WriteTo( BinaryWriter binaryWriter ) {
		base.WriteTo( binaryWriter );
		binaryWriter.Write( updatePosition );
		binaryWriter.Write( newPos.min.x );
		binaryWriter.Write( newPos.min.y );
	}


	public override void ReadFrom( BinaryReader binaryReader ) {
		base.ReadFrom( binaryReader );
		updatePosition = binaryReader.ReadBoolean();
		// Reads min x, then min y, and builds the rectangle with the constant third argument 1; no
		// other part of newPos survives the round trip.
		newPos = new TileRect( binaryReader.ReadInt32(), binaryReader.ReadInt32(), 1 );
	}
}
}
