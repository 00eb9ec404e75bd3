/*
 * Event that ends the game, allowed out of turn, carrying one flag for whether the game was won.
 * The flag is written as a bool, read back in ReadFrom and returned by WasGameWon. It is also
 * passed, with the context's game state machine, to BoardgameActionEndGame.
 */
using System.IO;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents
{
public class SerializableEventEndGame : SerializableEvent {
	private bool gameWasWon;
	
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

	/// <summary>
	/// The parameterless form leaves gameWasWon false until ReadFrom sets it.
	/// </summary>
	public SerializableEventEndGame() : base( Type.EndGame, -1 ) {
	}

	public SerializableEventEndGame(bool gameWasWon) : base( Type.EndGame, -1 ) {
		this.gameWasWon = gameWasWon;
	}
	
	public override void WriteTo( BinaryWriter binaryWriter ) {
		base.WriteTo( binaryWriter );
		binaryWriter.Write( gameWasWon );
	}


	public override void ReadFrom( BinaryReader binaryReader ) {
		base.ReadFrom( binaryReader );
		gameWasWon = binaryReader.ReadBoolean();
	}
	
	public override BoardgameAction CreateBoardgameAction() {
		return new BoardgameActionEndGame( gameContext, gameContext.gameStateMachine, gameWasWon, RandomSeed);
	}
	public override string ToString() {
		return "SerializableEventEndGame";
	}
	
	public bool WasGameWon()
	{
		return this.gameWasWon;
	}
}
}
