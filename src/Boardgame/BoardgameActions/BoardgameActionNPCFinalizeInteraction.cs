/*
 * Finalizes the NPC interaction through the NPC controller as soon as the action is built, and
 * passes the seed along.
 */
namespace Boardgame.BoardgameActions
{
    public class BoardgameActionNPCFinalizeInteraction: BoardgameAction
    {
        public BoardgameActionNPCFinalizeInteraction(GameContext gameContext, int randomSeed)
        {
            gameContext.npcController.FinalizeInteraction(randomSeed);
        }
    }
}
