/*
 * In-turn event, accepted only from the master client, that tells a boss snake piece what to do
 * and which tile to go to. WriteTo and ReadFrom carry the action as an int, then the tile's x and
 * y. CreateBoardgameAction passes both to BoardgameActionBossSnakeMove.
 */
using System.IO;
using Boardgame.BoardgameActions;
using Boardgame.Data;

namespace Boardgame.SerializableEvents
{
public class SerializableEventBossSnakeMove : SerializableEvent {
	private IntPoint2D moveToTile;
	private BoardgameActionBossSnakeMove.SnakeAction action;
	
	public override bool IsAllowedOutOfTurn {
		get {
			return false;
		}
	}

	public override bool OnlyAllowedToBeSentByMasterClient {
		get {
			return true;
		}
	}
	
	public SerializableEventBossSnakeMove() : base( Type.BossSnakeMove, -1 ) {

	}

	public SerializableEventBossSnakeMove( int pieceId, BoardgameActionBossSnakeMove.SnakeAction action, IntPoint2D toTile ) : base( Type.BossSnakeMove, pieceId ) {

		this.moveToTile = toTile;
		this.action = action;
	}
	
	public override void WriteTo( BinaryWriter binaryWriter ) {
		base.WriteTo( binaryWriter );
		binaryWriter.Write( ( int ) action );
		binaryWriter.Write( moveToTile.x );
		binaryWriter.Write( moveToTile.y );
	}


	public override void ReadFrom( BinaryReader binaryReader ) {
		base.ReadFrom( binaryReader );
		action = ( BoardgameActionBossSnakeMove.SnakeAction ) binaryReader.ReadInt32();
		// C# evaluates arguments left to right, so the first int read becomes x and the second
		// becomes y, matching the write order.
		moveToTile = new IntPoint2D( binaryReader.ReadInt32(), binaryReader.ReadInt32() );
	}


	public override BoardgameAction CreateBoardgameAction() {
		return new BoardgameActionBossSnakeMove( gameContext, RandomSeed, pieceId, action, moveToTile );
	}
}
}
