/*
 * Queues a single node that animates the PVP coin flip for the starting team, with 0.5f passed to
 * the node.
 */
using Boardgame;
using Boardgame.BoardEntities;
using Boardgame.BoardgameActions;
using Boardgame.Sequence;

public class BoardgameActionPVPCoinFlipStartMatch : BoardgameAction
{
    public BoardgameActionPVPCoinFlipStartMatch(GameContext gameContext, Team startingTeam, int randomSeed = -1)
    {
        AddSequence(new LambdaSequenceNode(0.5f, () => gameContext.pvpShopController.AnimateCoinFlip(startingTeam)));
    }
}
