/*
 * Advances the NPC interaction through the NPC controller when the action is built, and passes the
 * random seed and the ability key of the traded card.
 */
using Boardgame.Data;
using Boardgame.Sequence;
using DataKeys;
using Prototyping;
using Utils;

namespace Boardgame.BoardgameActions
{
    public class BoardgameActionNPCProgressInteraction : BoardgameAction
    {
        public BoardgameActionNPCProgressInteraction(GameContext gameContext, int randomSeed, AbilityKey tradedCard)
        {
            gameContext.npcController.ProgressInteraction(randomSeed, tradedCard);
        }
    }
}
