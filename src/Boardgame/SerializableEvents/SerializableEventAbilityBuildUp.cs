/*
 * Network event that asks for a piece's build-up ability to start. It carries nothing beyond the
 * base fields, and on receipt it becomes a BoardgameActionAbilityBuildUp built from the piece id
 * and the random seed.
 */
using System.IO;
using Boardgame.BoardgameActions;

namespace Boardgame.SerializableEvents
{
public class SerializableEventAbilityBuildUp : SerializableEvent {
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
	
	/// <summary>
	/// The parameterless form starts with pieceId set to -1, so no piece is chosen yet.
	/// </summary>
	public SerializableEventAbilityBuildUp() : base( Type.AbilityBuildUp, -1 ) {

	}

	public SerializableEventAbilityBuildUp( int pieceId ) : base( Type.AbilityBuildUp, pieceId ) {
	}


	public override void WriteTo( BinaryWriter writer ) {
		base.WriteTo( writer );
	}


	public override void ReadFrom( BinaryReader reader ) {
		base.ReadFrom( reader );
	}


	public override BoardgameAction CreateBoardgameAction() {
		return new BoardgameActionAbilityBuildUp( gameContext, pieceId, RandomSeed );
	}
	public override string ToString() {
		return "SerializableEventAbilityBuildUp()";
	}
}
}
