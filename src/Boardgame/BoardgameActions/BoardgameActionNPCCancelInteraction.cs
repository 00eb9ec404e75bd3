/*
 * Asks the NPC controller to cancel the current interaction and passes along the given random
 * seed.
 */
using Boardgame.Sequence;

namespace Boardgame.BoardgameActions
{
    public class BoardgameActionNPCCancelInteraction : BoardgameAction
    {
        public BoardgameActionNPCCancelInteraction(GameContext gameContext, int randomSeed)
        {
            gameContext.npcController.CancelInteraction(randomSeed);
        }
    }
}
