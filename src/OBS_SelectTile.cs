/*
 * Onboarding rule for choosing a tile, either a fixed one or a random pick within bounds, together
 * with the tile list it uses. Describe prints the mode in bold and then every tile.
 */
using Onboarding;
using UnityEngine;

/*
Rule for selecting a tile
*/
public class OBS_SelectTile : OBS_BaseClass
{
    public enum SelectOptions
    {
        SelectTile = 0,
        RandomMinMax = 1,
        RandomVisibleMinMax = 2
    }

    public SelectOptions select;
    public Vector2[] tile;

    public override string Describe()
    {
        string tiles = "";
        // An unset array produces an empty tile list instead of an exception.
        if (tile != null)
        {
            for (int i = 0; i < tile.Length; i++)
            {
                // For example, tiles (1,2) and (3,4) produce "Tile <1, 2>, Tile <3, 4>, " with a
                // trailing comma.
                tiles += $"Tile <{tile[i].x}, {tile[i].y}>, ";
            }
        }

        return $"Select tile rule -> <b>{select}</b>" + $"\ntiles: {tiles}";
    }
}
