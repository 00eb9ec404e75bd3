/*
 * View contract for tile effects: it adds, removes, shows or hides one effect layer on one tile,
 * or clears them all.
 */
using Boardgame.Board;
using Boardgame.Data;

namespace Boardgame
{
    public interface ITileEffectsView
    {
        void AddLayer(IntPoint2D tile, TileEffect type);
        void Clear();
        void HideTile(IntPoint2D tile, TileEffect type);
        void RemoveLayer(IntPoint2D tile, TileEffect type);
        void ShowTile(IntPoint2D tile, TileEffect type);
    }
}
