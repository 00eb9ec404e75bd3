/*
 * Shows one level-grid tile for editing. ShowTileData stores a Tile, turns its four wall bits into
 * wall objects that are shown or hidden, tints the base renderer from its type flags and prints
 * its grid coordinates. The four wall booleans mirror those objects. When they change in the
 * inspector, OnValidate writes them back into the wall bits of tile.flags and leaves every other
 * flag as it was. ShowTileData is what sets the stored tile that all the other methods read.
 */
namespace Code.Tools.LevelGridTile
{
    using TMPro;
    using Boardgame.Data;
    using Boardgame;
    using UnityEngine;
    using Tile = Boardgame.Data.Tile;

    [SelectionBase]
    public class GridBuilderTile : MonoBehaviour
    {
        private const int WALL_NORTH = 1;
        private const int WALL_SOUTH = 2;
        private const int WALL_EAST = 4;
        private const int WALL_WEST = 8;
        /// <summary>
        /// Union of the four wall bits (1+2+4+8 = 15); OnValidate clears exactly these bits before
        /// rewriting them.
        /// </summary>
        private const int WALL_DATA_MASK = WALL_NORTH | WALL_SOUTH | WALL_EAST | WALL_WEST;
        private const int WALKABLE = 32;
        private const int BLOCKED_VISION = 64;
        private const int BLOCKED_WALKING = 128;
        private const int EFFECT_TILE = 256;
        private const int FLAG_THRONE_LOCATION = 67108864;
        private const int DIFFERENT_BOSS_ZONE = 134217728;
        private const int NO_DECOR_SPAWN = 1073741824;

        public UnityEngine.Collider rayCastCollider;
        public TextMeshPro coord;
        public GameObject walkNorth;
        public GameObject walkSouth;
        public GameObject walkWest;
        public GameObject walkEast;
        public Renderer baseRenderer;

        public Color walkableColor;
        public Color blockedWalkingColor;
        public Color blockedVisionAndWalkingColor;
        public Color stairColor;

        public Color snakeBossColor;

        public Color throneLocationColor;

        /// <summary>
        /// Shared by the tint branches; the no-decor branch reuses whatever block an earlier branch
        /// made instead of always creating a new one.
        /// </summary>
        private MaterialPropertyBlock propertyBlock;

        /// <summary>
        /// Kept in step with the wall objects both ways: VisualizeWalls sets these from the flags,
        /// and OnValidate pushes them into the objects and the flags.
        /// </summary>
        public bool wallNorth;
        public bool wallSouth;
        public bool wallWest;
        public bool wallEast;

        [HideInInspector]
        public Tile tile;

        void Awake()
        {
            coord.hideFlags = HideFlags.HideInInspector;

            walkNorth.hideFlags = HideFlags.HideInInspector;
            walkSouth.hideFlags = HideFlags.HideInInspector;
            walkWest.hideFlags = HideFlags.HideInInspector;
            walkEast.hideFlags = HideFlags.HideInInspector;
        }

        /// <summary>
        /// Stores the tile first, because VisualizeWalls and VisualizeType read this.tile, not the
        /// parameter.
        /// </summary>
        public void ShowTileData(Tile tile)
        {
            this.tile = tile;
            VisualizeWalls();
            VisualizeType();
            coord.text = $"{tile.gridPos.x},{tile.gridPos.y}";
        }

        /// <summary>
        /// The checks run in order and each match overwrites the colour set before it, so the last
        /// match wins: throne location beats boss zone, which beats no-decor black, and so on. For
        /// flags WALKABLE|EFFECT_TILE (288) the first test fails and the stair test sets
        /// stairColor; adding NO_DECOR_SPAWN then turns the tile black. Flags that match no branch
        /// leave the renderer's current block unchanged.
        /// </summary>
        public void VisualizeType()
        {
            if ((tile.flags & WALKABLE) != 0 && (tile.flags & EFFECT_TILE) == 0) //Walkable Floor
            {
                propertyBlock = new MaterialPropertyBlock();
                propertyBlock.SetColor("_Color", walkableColor);
                baseRenderer.SetPropertyBlock(propertyBlock);
            }
            if ((tile.flags & BLOCKED_WALKING) != 0) //Blocked Floor
            {
                propertyBlock = new MaterialPropertyBlock();
                propertyBlock.SetColor("_Color", blockedWalkingColor);
                baseRenderer.SetPropertyBlock(propertyBlock);
            }
            // Vision blocking alone changes nothing; only together with blocked walking does it
            // replace the blocked-walking colour just applied.
            if ((tile.flags & BLOCKED_VISION) != 0 && (tile.flags & BLOCKED_WALKING) != 0) //Blocked Vision and Walking
            {
                propertyBlock = new MaterialPropertyBlock();
                propertyBlock.SetColor("_Color", blockedVisionAndWalkingColor);
                baseRenderer.SetPropertyBlock(propertyBlock);
            }
            if ((tile.flags & WALKABLE) != 0 && (tile.flags & EFFECT_TILE) != 0) //Stair Floor
            {
                propertyBlock = new MaterialPropertyBlock();
                propertyBlock.SetColor("_Color", stairColor);
                baseRenderer.SetPropertyBlock(propertyBlock);
            }
            if ((tile.flags & NO_DECOR_SPAWN) != 0) //No Decor
            {
                if (propertyBlock == null)
                {
                    propertyBlock = new MaterialPropertyBlock();
                }
                propertyBlock.SetColor("_Color", new Color(0f, 0f, 0f));
                baseRenderer.SetPropertyBlock(propertyBlock);
            }
            if ((tile.flags & DIFFERENT_BOSS_ZONE) != 0) //Snake Boss Zone
            {
                propertyBlock = new MaterialPropertyBlock();
                propertyBlock.SetColor("_Color", snakeBossColor);
                baseRenderer.SetPropertyBlock(propertyBlock);
            }
            if ((tile.flags & FLAG_THRONE_LOCATION) != 0) //Throne location
            {
                propertyBlock = new MaterialPropertyBlock();
                propertyBlock.SetColor("_Color", throneLocationColor);
                baseRenderer.SetPropertyBlock(propertyBlock);
            }
        }
        /// <summary>
        /// Each assignment inside SetActive also updates the matching wall bool, so a later
        /// OnValidate finds the objects and bools already in agreement.
        /// </summary>
        public void VisualizeWalls()
        {

            walkNorth.SetActive(wallNorth = (tile.flags & WALL_NORTH) != 0);
            walkSouth.SetActive(wallSouth = (tile.flags & WALL_SOUTH) != 0);
            walkWest.SetActive(wallWest = (tile.flags & WALL_WEST) != 0);
            walkEast.SetActive(wallEast = (tile.flags & WALL_EAST) != 0);
        }

        /// <summary>
        /// Runs when inspector values change; first it shows or hides each wall object whose state
        /// differs from its bool.
        /// </summary>
        void OnValidate()
        {
            if (walkNorth.activeSelf != wallNorth)
            {
                walkNorth.SetActive(wallNorth);
            }
            if (walkSouth.activeSelf != wallSouth)
            {
                walkSouth.SetActive(wallSouth);
            }
            if (walkWest.activeSelf != wallWest)
            {
                walkWest.SetActive(wallWest);
            }
            if (walkEast.activeSelf != wallEast)
            {
                walkEast.SetActive(wallEast);
            }

            // Rebuilds only the wall bits: flags 37 (WALKABLE|WALL_NORTH|WALL_EAST) with only
            // wallSouth ticked becomes 37 & ~15 = 32, then 32 | 2 = 34.
            var flags = tile.flags;
            var mask = WALL_DATA_MASK;
            flags &= ~mask;
            flags |= wallNorth ? WALL_NORTH : 0;
            flags |= wallSouth ? WALL_SOUTH : 0;
            flags |= wallWest ? WALL_WEST : 0;
            flags |= wallEast ? WALL_EAST : 0;
            tile.flags = flags;
        }
    }
}
