/*
 * Whether a highlight applies to the camera or a tile; None is 0.
 */
namespace Boardgame.NonVR
{
    public enum CameraOrTileHighlightContext
    {
        None = 0,
        Camera,
        TileHighlight
    }
}
