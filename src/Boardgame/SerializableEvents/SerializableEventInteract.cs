/*
 * Starting event, costing an action point, for a piece that interacts with a target tile from a
 * given coordinate. It is refused while a dice throw is awaited and blocks user actions until it
 * completes. The two tiles and a validity flag follow the base fields on the wire.
 * CreateBoardgameAction passes all three, with the seed, to BoardgameActionPieceInteract.
 */
using System.IO;
using Boardgame.BoardgameActions;
using Boardgame.Data;

namespace Boardgame.SerializableEvents
{
public class SerializableEventInteract : SerializableEvent {

	public IntPoint2D targetTile;
	public IntPoint2D coordToInteractFrom;
	/// <summary>
	/// Starts as true and is never changed by this class. Whatever value the sender's field holds
	/// is written and reproduced on the receiver.
	/// </summary>
	public bool isValidInteraction = true;
	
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
	public override bool ValidWhileWaitingForDiceThrow {
		get {
			return false;
		}
	}

	public override bool BlockUserActionsUntilComplete {
		get {
			return true;
		}
	}

	public override bool IsStartingAction {
		get {
			return true;
		}
	}

	public SerializableEventInteract() : base( Type.Interact, -1 ) {

	}

	public SerializableEventInteract( int pieceId, IntPoint2D targetTile, IntPoint2D coordToInteractFrom ) : base(
		Type.Interact, pieceId
	) {
		this.targetTile = targetTile;
		this.coordToInteractFrom = coordToInteractFrom;
	}
	public override bool CostActionPoint() {
		return true;
	}


	/// <summary>
	/// The order is target x, target y, interact-from x, interact-from y, then the flag; ReadFrom
	/// must read in the same order.
	/// </summary>
	public override void WriteTo( BinaryWriter binaryWriter ) {
		base.WriteTo( binaryWriter );
		binaryWriter.Write( targetTile.x );
		binaryWriter.Write( targetTile.y );
		binaryWriter.Write( coordToInteractFrom.x );
		binaryWriter.Write( coordToInteractFrom.y );
		binaryWriter.Write( isValidInteraction );
	}


	public override void ReadFrom( BinaryReader binaryReader ) {
		base.ReadFrom( binaryReader );
		targetTile.x = binaryReader.ReadInt32();
		targetTile.y = binaryReader.ReadInt32();
		coordToInteractFrom.x = binaryReader.ReadInt32();
		coordToInteractFrom.y = binaryReader.ReadInt32();
		isValidInteraction = binaryReader.ReadBoolean();
	}


	public override BoardgameAction CreateBoardgameAction() {
		return new BoardgameActionPieceInteract( gameContext, pieceId, targetTile, coordToInteractFrom, isValidInteraction, RandomSeed );
	}
	public override string ToString() {
		stringBuilder.Clear();
		stringBuilder.Append("SerializableEventInteract(type: ").Append(type);
		stringBuilder.Append(", pieceId: ").Append(pieceId);
		// isValidInteraction is left out here, so two events that differ only in that flag print
		// the same.
		stringBuilder.Append(", targetTile: ").Append(targetTile);
		stringBuilder.Append(", coordToInteractFrom: ").Append(coordToInteractFrom);
		return stringBuilder.ToString();
	}
}
}
