/*
 * Bundles the controllers, level manager, state machine and board model that achievement event
 * handlers need; it reaches each handler through the context field of
 * SerializableEventHandlerParameters, with every field fixed at construction.
 */
using Boardgame.LevelLoading;

namespace Boardgame.Achievements
{
	public class AchievementContext
	{
		public readonly AchievementController AchievementController;
		public readonly PieceAndTurnController PieceAndTurnController;
		public readonly LevelManager LevelManager;
		public readonly GameStateMachine GameStateMachine;
		public readonly BoardModel BoardModel;


		public AchievementContext(AchievementController achievementController, PieceAndTurnController pieceAndTurnController, LevelManager levelManager, GameStateMachine gameStateMachine, BoardModel boardModel)
		{
			AchievementController = achievementController;
			PieceAndTurnController = pieceAndTurnController;
			LevelManager = levelManager;
			GameStateMachine = gameStateMachine;
			BoardModel = boardModel;
		}
	}
}
