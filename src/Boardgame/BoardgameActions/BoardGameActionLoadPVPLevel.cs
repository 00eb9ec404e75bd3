/*
 * Declares a PVP level-loading action whose protected constructor takes a game context and a
 * random seed but uses neither and sets no state.
 */
using System;
using Boardgame.Audio;
using Boardgame.Board;
using Boardgame.BoardEntities;
using Boardgame.BoardPiece;
using Boardgame.Data;
using Boardgame.LevelLoading;
using Utils;
using Object = UnityEngine.Object;

namespace Boardgame.BoardgameActions
{
    public class BoardGameActionLoadPVPLevel : BoardgameAction
    {
        protected BoardGameActionLoadPVPLevel(GameContext gameContext, int randomSeed)
        {
        }
    }
}
