/*
 * Event for a player who gives up, allowed out of turn. It carries the player id as an int.
 * Handling it removes that player's pieces at once instead of producing an action.
 */
using System.IO;

namespace Boardgame.SerializableEvents
{
public class SerializableEventConcede : SerializableEvent
{
	public PlayerId playerID;
	public override bool IsAllowedOutOfTurn
	{
		get
		{
			return true;
		}
	}

	public override bool OnlyAllowedToBeSentByMasterClient
	{
		get
		{
			return false;
		}
	}

	public SerializableEventConcede() : base( Type.Concede, -1 )
	{

	}

	public SerializableEventConcede( PlayerId playerID ) : base( Type.Concede, -1 )
	{
		this.playerID = playerID;
	}

	public override void WriteTo( BinaryWriter binaryWriter )
	{
		base.WriteTo( binaryWriter );
		binaryWriter.Write( playerID.Value );
	}


	public override void ReadFrom( BinaryReader binaryReader )
	{
		base.ReadFrom( binaryReader );
		playerID = new PlayerId( binaryReader.ReadInt32());
	}


	public override Boardgame.BoardgameActions.BoardgameAction CreateBoardgameAction()
	{
		// Pieces are removed only when the player still has some, so a repeated concede changes
		// nothing. Null is returned in every case.
		if (gameContext.pieceAndTurnController.PlayerHasPieces(playerID))
			gameContext.pieceAndTurnController.RemovePlayerPieces(playerID);
		return null;
	}
}
}
