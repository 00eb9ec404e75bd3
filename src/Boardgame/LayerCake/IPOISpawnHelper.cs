/*
 * Picks piece ids for the level exit, entrance and end chest, given whether the exit or entrance
 * is invisible.
 */
using DataKeys;
using Boardgame.BoardEntities;

namespace Boardgame.LayerCake
{
    public interface IPOISpawnHelper
    {
        BoardPieceId GetLevelExit(bool levelExitIsInvisible);
        BoardPieceId GetLevelEntrance(bool levelEntranceIsInvisible);
        BoardPieceId GetEndChest();
    }
}
