/*
 * Finds the board tile under the mouse and asks the line drawing module to show a circle ping at
 * that tile's position. Nothing happens while a grab is in progress or when the board has no tile
 * set. The hovered tile from the desktop input settings is used first. If it is not valid, a
 * physics raycast along the mouse pointer ray against the scene detection layer mask supplies a
 * hit point instead.
 */
using Boardgame.Board;
using Boardgame.NonVR;
using Boardgame.NonVR.Cursor;
using Fidelity;
using Prototyping;
using UnityEngine;

namespace Boardgame.NonVR.Cursor
{
    public static class CirclePingHelper
    {
        public static void TriggerCirclePing(GameContext gameContext)
        {
            if (gameContext.nonVr.settings.desktopInputSettings.IsGrabbing)
            {
                return;
            }

            TileSet tileSet = gameContext.boardModel.tileSet;
            if (tileSet == null)
            {
                return;
            }

            DesktopInputSettings desktopInput = gameContext.nonVr.settings.desktopInputSettings;

            Data.IntPoint2D tileCoord = desktopInput.CurrentTileHover.Data.tile;
            if (!tileCoord.IsValid)
            {
                // We're hovering over something without a valid tile
                // Let's see if there's something under the point we're hovering... 
                if (Physics.Raycast(RG.GetPointerRay(HandType.Mouse),
                        out RaycastHit hit,
                        float.PositiveInfinity,
                        (int)gameContext.nonVr.settings.desktopInputSettings.sceneDetectionLayerMask))
                {
                    tileCoord = tileSet.GetTileCoordinatesAtLocalPos(hit.point);
                    // The hit must land on an existing, walkable tile within 0.5 of that tile's
                    // height, so a hit at y 2.3 over a tile of height 1.0 gives no ping.
                    if (!tileSet.TileExist(tileCoord) || !tileSet.IsTileWalkable(tileCoord) || Mathf.Abs(tileSet.GetTileHeight(tileCoord) - hit.point.y) > 0.5f)
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }

            Vector3 worldPos = tileSet.GetLocalPosForTile(tileCoord);

            gameContext.lineDrawingModule.TriggerCirclePing(worldPos);
        }
    }
}
