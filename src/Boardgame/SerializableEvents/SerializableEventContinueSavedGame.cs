/*
 * Variant of the start-new-game event, tagged ContinueGame. It reuses the inherited fields and
 * serialization but builds a BoardGameActionContinueSavedGame, and it also passes the context's
 * level manager.
 */
using System;

namespace Boardgame.SerializableEvents
{
public class SerializableEventContinueSavedGame : SerializableEventStartNewGame {

	public SerializableEventContinueSavedGame() : base(Type.ContinueGame) {
		
	}

	public SerializableEventContinueSavedGame(LevelSequence levelSequence) : base(levelSequence, Type.ContinueGame)
	{
		
	}

	public override Boardgame.BoardgameActions.BoardgameAction CreateBoardgameAction() {
		return new BoardgameActions.BoardGameActionContinueSavedGame( gameContext, aiDirectorBinaryState, levelSequence, staticBoardPieceIDs, piecesToSpawnOnFirstLevel, gameContext.levelManager, RandomSeed );
	}
}
}
