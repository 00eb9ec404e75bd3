/*
 * Network event that adds gold to one piece. The amount is one int written after the base fields,
 * and it goes with the piece id and random seed to BoardgameActionAddGoldToPiece.
 */
using System;
using System.IO;

namespace Boardgame.SerializableEvents
{
public class SerializableEventAddGoldToPiece : SerializableEvent {
	public int goldAmount;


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

	public SerializableEventAddGoldToPiece() : base( Type.AddGoldToPiece, -1 ) {

	}

	public SerializableEventAddGoldToPiece( int goldAmount, int pieceId ) : base( Type.AddGoldToPiece, pieceId ) {
		this.goldAmount = goldAmount;
	}


	public override void WriteTo( BinaryWriter binaryWriter ) {
		base.WriteTo( binaryWriter );
		// The amount is written as it is, with no check on its sign, so any int the sender chose
		// reaches the action.
		binaryWriter.Write( goldAmount );
	}


	public override void ReadFrom( BinaryReader binaryReader ) {
		base.ReadFrom( binaryReader );
		goldAmount = binaryReader.ReadInt32();
	}


	public override Boardgame.BoardgameActions.BoardgameAction CreateBoardgameAction() {
		return new BoardgameActionAddGoldToPiece( gameContext, goldAmount, pieceId, RandomSeed );
	}
}
}
