/*
 * Fills one debug marker from a TileSet tile: coordinate and view-distance labels, a collider
 * indicator, letter codes for selected flags and the wall markers. It also records whether the
 * tile is walkable. A negative view distance deactivates the whole marker, which is how callers
 * hide it.
 */
namespace Code.Tools.VisibleTilesDebugger
{
    using Boardgame.Board;
    using Boardgame.Data;
    using TMPro;
    using UnityEngine;

    [SelectionBase]
    public class DebugTileInfo : MonoBehaviour
    {
        private const int WALL_NORTH = 1;
        private const int WALL_SOUTH = 2;
        private const int WALL_EAST = 4;
        private const int WALL_WEST = 8;
        private const int WALKABLE = 32;
        /// <summary>
        /// Matches when either bit of 192 (128 + 64) is set.
        /// </summary>
        private const int OBSTACLE = 192;
        private const int NO_COLLIDER = 268435456;
        private const int NO_DECOR_SPAWN = 1073741824;

        public TextMeshPro coord;
        public TextMeshPro moveRange;
        public TextMeshPro visionRange;
        public TextMeshPro flags;
        public GameObject haveCollider;
        public GameObject missingCollider;
        public GameObject walkNorth;
        public GameObject walkSouth;
        public GameObject walkWest;
        public GameObject walkEast;

        /// <summary>
        /// Set on each SetTile from the WALKABLE bit; DebugVisibleTiles reads it to hide markers
        /// for non-walkable tiles.
        /// </summary>
        public bool isWalkable;

        void Awake()
        {
            coord.hideFlags = HideFlags.HideInInspector;
            moveRange.hideFlags = HideFlags.HideInInspector;
            visionRange.hideFlags = HideFlags.HideInInspector;

            walkNorth.hideFlags = HideFlags.HideInInspector;
            walkSouth.hideFlags = HideFlags.HideInInspector;
            walkWest.hideFlags = HideFlags.HideInInspector;
            walkEast.hideFlags = HideFlags.HideInInspector;
        }

        public void SetTile(TileSet tileSet, IntPoint2D tile, int viewDistance)
        {
            // For a coordinate outside the set, resets the labels and wall markers before the
            // shared steps below run.
            if (!tileSet.TileExist(tile))
            {
                isWalkable = false;
                visionRange.text = "";
                coord.text = "n/a";
                walkNorth.SetActive(false);
                walkSouth.SetActive(false);
                walkWest.SetActive(false);
                walkEast.SetActive(false);
                moveRange.text = "";
            }

            gameObject.name = $"tile {tile}";

            // Callers pass -1, for example for an origin outside the grid, and that hides the
            // marker.
            var active = viewDistance >= 0;
            gameObject.SetActive(active);

            moveRange.text = "";
            visionRange.text = $"{viewDistance}";
            coord.text = $"{tile.x},{tile.y}";

            var tileData = tileSet.GetTile(tile);
            var flags = tileData.flags;
            var flagsText = "";

            // Exactly one of the two collider indicators is active at a time.
            var noCollider = (flags & NO_COLLIDER) != 0;
            haveCollider.SetActive(!noCollider);
            missingCollider.SetActive(noCollider);

            // Letters are appended in a fixed order, so a tile with both the no-decor bit and an
            // obstacle bit shows DO.
            if ((flags & NO_DECOR_SPAWN) != 0)
            {
                flagsText += "D";
            }

            if ((flags & OBSTACLE) != 0)
            {
                flagsText += "O";
            }

            isWalkable = (flags & WALKABLE) != 0;

            this.flags.text = flagsText;

            walkNorth.SetActive((flags & WALL_NORTH) != 0);
            walkSouth.SetActive((flags & WALL_SOUTH) != 0);
            walkWest.SetActive((flags & WALL_WEST) != 0);
            walkEast.SetActive((flags & WALL_EAST) != 0);
        }
    }
}
