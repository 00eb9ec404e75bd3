/*
 * When constructed, has the piece-and-turn controller refresh its enemies-near-exit effects.
 */
namespace Boardgame.BoardgameActions
{
    public class BoardgameActionOnActionBegin : BoardgameAction
    {
        public BoardgameActionOnActionBegin(GameContext gameContext, int pieceId)
        {
            gameContext.pieceAndTurnController.UpdateEnemiesNearExitEffects();
        }
    }
}
