/*
 * ScriptableObject asset that stores a level's tile grid as a flat, serializable array, together
 * with its zones, placeholder objects and static board pieces. To2DArray and Set2DArray convert
 * between the flat array and an [x, y] grid using index sizeY * x + y. CreateTileSet builds a
 * TileSet from that grid, centred on the origin.
 */
using Boardgame;
using Boardgame.BoardEntities.Abilities;
using Boardgame.Board;
using Boardgame.Data;
using Boardgame.LayerCake;
using UnityEngine;

[CreateAssetMenu(fileName = "LevelGrid_SCENENAME", menuName = "LevelGrid")]
public class LevelGrid : ScriptableObject
{
    public const float tileSize = 1f;

    public IntPoint2D gridSize => new IntPoint2D(this.sizeX, this.sizeY);
    /// <summary>
    /// Centres the grid: with sizeX 10, offsetX is -5 + 0.5 = -4.5, so tile centres run from -4.5
    /// to 4.5.
    /// </summary>
    public float offsetX => (float)-this.sizeX * 1f / 2f + 0.5f;
    public float offsetZ => (float)-this.sizeY * 1f / 2f + 0.5f;
    public Vector2 offset => new Vector2(offsetX, offsetZ);

    public static Vector2 OffsetFromSize (IntPoint2D size)
    {
        float offsetX = (float)-size.x * LevelGrid.tileSize / 2f + 0.5f;
        float offsetY = (float)-size.y * LevelGrid.tileSize / 2f + 0.5f;
        return new Vector2(offsetX, offsetY);
    }

    [SerializeField]
    public string createdFromScene;
    [SerializeField]
    public Tile[] tilesArray;
    [SerializeField]
    public Zone[] zones;
    [SerializeField]
    public LevelPlaceHolderObject[] placeHolderObjects;
    [SerializeField]
    public LevelStaticBoardPiece[] staticBoardPieces;
    [SerializeField]
    public int sizeX;
    [SerializeField]
    public int sizeY;

    public TileSet CreateTileSet()
    {
        Tile[,] tiles2DArray = To2DArray();
        Vector3 offset = new Vector3(offsetX, 0f, offsetZ);
        return new TileSet(tiles2DArray, offset, 1f, 1.25f);
    }

    public Tile[,] To2DArray()
    {
        Tile[,] tiles = new Tile[this.sizeX, this.sizeY];
        for (int x = 0; x < this.sizeX; x++)
        {
            for (int y = 0; y < this.sizeY; y++)
            {
                // Needs tilesArray.Length >= sizeX * sizeY. Each result is a new Tile built from
                // the stored one; with sizeY 4, tile (2,3) reads index 11.
                tiles[x, y] = new Tile(this.tilesArray[this.sizeY * x + y]);
            }
        }
        return tiles;
    }

    /// <summary>
    /// Stores the caller's Tile objects themselves, so the flag bits cleared below also change the
    /// grid that was passed in. Null cells stay null.
    /// </summary>
    public void Set2DArray(Tile[,] tiles)
    {
        sizeX = tiles.GetLength(0);
        sizeY = tiles.GetLength(1);
        tilesArray = new Tile[sizeX * sizeY];
        for (int i = 0; i < sizeX; i++)
        {
            for (int j = 0; j < sizeY; j++)
            {
                if (tiles[i, j] != null)
                {
                    tiles[i, j].flags &= int.MaxValue; // Looks weird, but it is just to clear the sign bit
                    tiles[i, j].flags &= ~0x20000000; // Clear bit 29
                }
                this.tilesArray[tiles.GetLength(1) * i + j] = tiles[i, j];
            }
        }
    }
}
