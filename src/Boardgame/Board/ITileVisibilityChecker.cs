/*
 * Answers whether a tile or tile rectangle is visible through fog of war, optionally ignoring
 * darkness.
 */
using UnityEngine;
using Boardgame.BoardEntities;
using Boardgame.Data;
namespace Boardgame.Board
{
    public interface ITileVisibilityChecker
    {
        bool IsVisibleInFogOfWar(int x, int y, bool ignoreDarkness = false);
        bool IsVisibleInFogOfWar(TileRect tileRect, bool ignoreDarkness = false);
    }
}
