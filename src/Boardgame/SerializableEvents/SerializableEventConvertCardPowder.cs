/*
 * Master-client event that syncs a new card powder total and, optionally, a number of new cards
 * per player. The constructor derives the gainNewCards flag from the card count, and the three
 * values are serialized in a fixed order. CreateBoardgameAction hands them to
 * BoardgameActionConvertCardPowder.
 */
using System.IO;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents
{
public class SerializableEventConvertCardPowder : SerializableEvent {
	private bool gainNewCards;
	private int cardsPerPlayer;
	private float newCardPowderValueBeforeCardSubtraction;
	
	public override bool IsAllowedOutOfTurn {
		get {
			return true;
		}
	}

	public override bool OnlyAllowedToBeSentByMasterClient {
		get {
			return true;
		}
	}

	public SerializableEventConvertCardPowder() : base( Type.ConvertCardPowder, -1 ) {

	}

	public SerializableEventConvertCardPowder(float unsyncedTotalValue, int cardsPerPlayer = 0) : base( Type.ConvertCardPowder, -1 ) {
		this.newCardPowderValueBeforeCardSubtraction = unsyncedTotalValue;
		// Any positive count sets the flag and is kept. For 0 or a negative count the flag is
		// false and cardsPerPlayer stays 0; for example, 3 gives (true, 3) and -2 gives (false,
		// 0).
		this.gainNewCards = cardsPerPlayer > 0;
		if (gainNewCards) {
			this.cardsPerPlayer = cardsPerPlayer;
		}
		
	}


	public override void WriteTo( BinaryWriter binaryWriter ) {
		base.WriteTo( binaryWriter );
		binaryWriter.Write( gainNewCards );
		binaryWriter.Write(newCardPowderValueBeforeCardSubtraction);
		binaryWriter.Write(cardsPerPlayer);
	}


	public override void ReadFrom( BinaryReader binaryReader ) {
		base.ReadFrom( binaryReader );
		gainNewCards = binaryReader.ReadBoolean();
		newCardPowderValueBeforeCardSubtraction = binaryReader.ReadSingle();
		cardsPerPlayer = binaryReader.ReadInt32();
	}


	public override BoardgameAction CreateBoardgameAction()
	{
		return new BoardgameActionConvertCardPowder( gameContext, newCardPowderValueBeforeCardSubtraction, gainNewCards, cardsPerPlayer, RandomSeed);
	}
	public override string ToString() {
		stringBuilder.Clear();
		stringBuilder.Append("SerializableEventConvertCardPowder gainNewCards: ").Append(gainNewCards);
		return stringBuilder.ToString();
	}
}
}
