/*
 * Event that moves a piece: a player piece to one tile, or an AI piece along a path. The path is
 * kept as a flat int array of x,y pairs and serialized as a count and then each int, followed by
 * the teleport and confirmation flags. IsValidAction checks the array's shape, and
 * CreateBoardgameAction picks a player or an AI move action depending on who controls the piece.
 */
using System.Collections.Generic;
using System.IO;
using Boardgame.BoardgameActions;
using Boardgame.Data;

namespace Boardgame.SerializableEvents
{
public class SerializableEventMove : SerializableEvent {
	/// <summary>
	/// Stored as flat pairs: the path (1,2) then (3,4) is held as [1,2,3,4], and the last pair is
	/// the destination.
	/// </summary>
	int[] moveThroughTiles;
	public bool forceTeleport;
	public bool isComfirmed;

	public IntPoint2D targetTile {
		get {
			// Reads the last two ints, so it throws when the array holds fewer than two; for
			// [1,2,3,4] it returns (3,4).
			return new IntPoint2D( moveThroughTiles[moveThroughTiles.Length - 2], moveThroughTiles[moveThroughTiles.Length - 1]);
		}
	}
	
	public override bool IsAllowedOutOfTurn {
		get {
			return true;
		}
	}

	public override bool OnlyAllowedToBeSentByMasterClient {
		get {
			return false;
		}
	}

	public override bool ValidWhileWaitingForDiceThrow {
		get {
			return true;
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

	public SerializableEventMove() : base( Type.Move, -1 ) {

	}

	public SerializableEventMove( int pieceId, IntPoint2D targetTile, bool forceTeleport = false ) : base( Type.Move, pieceId ) {
		moveThroughTiles = new int[]{targetTile.x, targetTile.y};
		this.forceTeleport = forceTeleport;
		this.isComfirmed = true;
	}
	
	public SerializableEventMove( int pieceId, IntPoint2D targetTile, bool isComfirmed, bool forceTeleport = false ) : base( Type.Move, pieceId ) {
		moveThroughTiles = new int[]{targetTile.x, targetTile.y};
		this.forceTeleport = forceTeleport;
		this.isComfirmed = isComfirmed;
	}

	/// <summary>
	/// Keeps the caller's array itself, not a copy, so later changes to that array show in this
	/// event.
	/// </summary>
	public SerializableEventMove( int pieceId, int[] moveTilesXYPairs ) : base( Type.Move, pieceId ) {
		this.moveThroughTiles = moveTilesXYPairs;
		this.forceTeleport = false;
		isComfirmed = true;
	}

	public override bool CostActionPoint() {
		return true;
	}


	public override void WriteTo( BinaryWriter binaryWriter ) {
		base.WriteTo( binaryWriter );
		// numPairs is the element count, twice the number of pairs, so [1,2,3,4] writes 4 and then
		// the four ints.
		var numPairs = moveThroughTiles.Length;
		binaryWriter.Write( numPairs);
		for ( int i = 0; i < numPairs; i++ ) {
			binaryWriter.Write(moveThroughTiles[i]);
		}
		binaryWriter.Write( forceTeleport );
		binaryWriter.Write( isComfirmed);
	}


	public override void ReadFrom( BinaryReader binaryReader ) {
		base.ReadFrom( binaryReader );
		var numPairs = binaryReader.ReadInt32();
		// A negative count from the stream is rejected before any tiles are read.
		if ( numPairs < 0 ) {
			throw new InvalidDataException( "Invalid tile count: " + numPairs );
		}
		var tiles = new List<int>();
		for ( int i = 0; i < numPairs; i++ ) {
			tiles.Add( binaryReader.ReadInt32() );
		}
		moveThroughTiles = tiles.ToArray();
		forceTeleport = binaryReader.ReadBoolean();
		isComfirmed = binaryReader.ReadBoolean();
	}

	public override bool IsValidAction() {
		// The length must be even. An empty array passes only for a piece not under player
		// control, so [] is valid for an AI piece but not for a player piece.
		return moveThroughTiles.Length % 2 == 0 && ( moveThroughTiles.Length >= 2 || !gameContext.pieceAndTurnController.IsPlayerControlled( pieceId ) );
	}

	public override BoardgameAction CreateBoardgameAction() {
		if ( gameContext.pieceAndTurnController.IsPlayerControlled( pieceId ) ) {
			// A player piece uses only the first pair, even when more were sent.
			return new BoardgameActionPlayerPieceMove( gameContext, pieceId, new IntPoint2D( moveThroughTiles[0], moveThroughTiles[1] ), isComfirmed, RandomSeed );
		} else {
			return new BoardgameActionAIPieceMove( gameContext, pieceId, moveThroughTiles, RandomSeed, forceTeleport );
		}
	}
	
	public override string ToString() {
		stringBuilder.Clear();
		var targetStr = moveThroughTiles.Length >= 2 
			? ", targetTile: " + (moveThroughTiles[moveThroughTiles.Length - 2]).ToString() + ", " + (moveThroughTiles[moveThroughTiles.Length - 1]).ToString() + ")"
			: ", targetTile: none";
		stringBuilder.Append("SerializableEventMove(type: ").Append(type);
		stringBuilder.Append(", pieceId: ").Append(pieceId);
		stringBuilder.Append(", numSteps: ").Append(moveThroughTiles.Length);
		stringBuilder.Append(targetStr);
		return stringBuilder.ToString();
	}
}
}
