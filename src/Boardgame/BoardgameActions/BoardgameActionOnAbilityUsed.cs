/*
 * Takes a seed, a piece id, an ability key and two tiles when constructed, but its own constructor
 * adds no sequence and calls nothing.
 */
using Boardgame.Data;
using DataKeys;

namespace Boardgame.BoardgameActions
{
    public class BoardgameActionOnAbilityUsed : BoardgameAction
    {
        public BoardgameActionOnAbilityUsed(GameContext gameContext, int randomSeed, int pieceId, AbilityKey abilityKey,
            IntPoint2D interactFrom, IntPoint2D targetTile)
        {
        }
    }
}
