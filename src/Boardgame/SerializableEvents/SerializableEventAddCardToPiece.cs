/*
 * Network event that gives an ability card to a piece. The card key, the replenishable flag and
 * the card source are written after the base fields. CreateBoardgameAction turns them into a
 * BoardgameActionAddCardToPiece and passes true as its last argument.
 */
using System;
using System.IO;
namespace Boardgame.SerializableEvents
{
public class SerializableEventAddCardToPiece : SerializableEvent {
	public DataKeys.AbilityKey card;
	/// <summary>
	/// Holds false when the parameterless constructor is used and nothing has been read yet.
	/// </summary>
	public bool isReplenishable = false;
	public MotherTracker.Context cardSource;
	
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

	public SerializableEventAddCardToPiece() : base( Type.AddCardToPiece, -1 ) {

	}

	public SerializableEventAddCardToPiece( DataKeys.AbilityKey card, int pieceId,bool isReplenishable, MotherTracker.Context cardSource) : base( Type.AddCardToPiece, pieceId ) {
		this.card = card;
		this.isReplenishable = isReplenishable;
		this.cardSource = cardSource;
	}


	public override void WriteTo( BinaryWriter binaryWriter ) {
		base.WriteTo( binaryWriter );
		// Both enums go over the wire as 32-bit ints. ReadFrom must read the same three values in
		// the same order: card, flag, source.
		binaryWriter.Write( ( int ) card );
		binaryWriter.Write( isReplenishable );
		binaryWriter.Write( (int)cardSource);
	}


	public override void ReadFrom( BinaryReader binaryReader ) {
		base.ReadFrom( binaryReader );
		card = ( DataKeys.AbilityKey ) binaryReader.ReadInt32();
		isReplenishable = binaryReader.ReadBoolean();
		cardSource = (MotherTracker.Context)binaryReader.ReadInt32();
	}


	public override Boardgame.BoardgameActions.BoardgameAction CreateBoardgameAction() {
		return new BoardgameActionAddCardToPiece( gameContext, card, pieceId, RandomSeed, isReplenishable, cardSource, true );
	}
}
}
